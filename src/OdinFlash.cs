/*
 * Runs one flash through the external tool. Run starts an OdinWindowDriver, applies the options
 * and files to its window, reboots the phone over adb into download mode, waits for the tool to
 * report a port, then presses Start and runs WaitForDevice. The driver is closed on every exit
 * path after it is created.
 */
using System;
using AdbInterface;
using AdbInterface.AdbCommands;

namespace SuperOneClick.AndroidDevices.Samsung.Common.Odin3
{
    public class OdinFlash : AdbCommand
    {
        OdinOptions options;
        OdinFiles files;

        public OdinFlash(OdinOptions options, OdinFiles files) {
            this.options = options;
            this.files = files;
        }

        public override object Run(AdbInterface.AdbInterface adbInterface) {
            OdinWindowDriver odin = new OdinWindowDriver();

            // These two checks sit outside the try block, so each closes the driver itself before
            // throwing.
            if (!odin.setOptions(options)) {
                odin.Close();
                throw new Exception("Odin options could not be set!");
            }

            if (!odin.setFiles(files)) {
                odin.Close();
                throw new Exception("Odin files could not be set!");
            }

            try {
                //Reboot phone into download mode
                new Reboot(Reboot.SpecialRebootType.Download).Run(adbInterface);

                //wait for reboot
                System.Threading.Thread.Sleep(5000);

                //wait up to a minute for phone to connect
                DateTime deadline = DateTime.UtcNow.AddMinutes(1);
                // Polls every 100 ms; once a minute has passed since the 5-second pause, it
                // throws, and the finally block still closes the window.
                while (!odin.IsDeviceConnected()) {
                    if (DateTime.UtcNow > deadline) {
                        throw new Exception("Phone was not seen in download mode!");
                    }
                    System.Threading.Thread.Sleep(100);
                }

                //Start flashing
                odin.Run();

                new WaitForDevice().Run(adbInterface);
            } finally {
                odin.Close();
            }

            return true;
        }
    }
}
