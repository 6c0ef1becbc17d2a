/*
 * Sends adb a reboot into the chosen mode and returns what adb printed.
 */
namespace AdbInterface.AdbCommands
{
    /// <summary>
    /// Reboots the phone into a special mode.
    /// </summary>
    public class Reboot : AdbCommand
    {
        public enum SpecialRebootType
        {
            Download
        }

        SpecialRebootType rebootType;

        public Reboot(SpecialRebootType rebootType) {
            this.rebootType = rebootType;
        }

        public override object Run(AdbInterface adbInterface) {
            // The enum name, lowercased, becomes adb's argument: Download gives "reboot download".
            return adbInterface.Run("reboot " + rebootType.ToString().ToLower());
        }
    }
}
