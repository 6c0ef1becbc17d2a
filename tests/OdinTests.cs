/*
 * Drives the flashing tool end to end against a phone program started by these tests. Phone gives
 * each test a fresh folder, points PHONE_DIR at it and, when asked, starts the adb server and the
 * phone program, undoing all of it on Dispose. The tests check results through that folder: the
 * images the phone writes there and the mode file it reads. Every test that starts the tool waits
 * for its windows to vanish before ending, so the next test's driver cannot attach to a leftover
 * one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AdbInterface.AdbCommands;
using SuperOneClick.AndroidDevices.Samsung.Common.Odin3;
using Xunit;

namespace Odin3Driver.Tests
{
    /// <summary>
    /// The phone's folder, named in PHONE_DIR for the tool; when running, also the adb server and
    /// the phone stand-in, both stopped on Dispose.
    /// </summary>
    class Phone : IDisposable
    {
        /// <summary>
        /// One adb wrapper is shared by all tests and passed to each flash run.
        /// </summary>
        public static readonly AdbInterface.AdbInterface Adb = new AdbInterface.AdbInterface();
        /// <summary>
        /// Static, so images made in one run all differ from one another.
        /// </summary>
        static readonly Random random = new Random();
        /// <summary>
        /// A new random folder under the temp path for each Phone.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Process phone;

        public Phone(bool running) {
            Directory.CreateDirectory(Path.Combine(Dir, "images"));
            // Set on this process, so programs it starts afterwards, such as the phone program,
            // inherit it.
            Environment.SetEnvironmentVariable("PHONE_DIR", Dir);
            if (running) {
                Adb.Run("start-server");
                phone = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "phone")) { UseShellExecute = false });
                // Blocks until adb reports the device, so no test starts before the phone is
                // visible.
                new WaitForDevice().Run(Adb);
            }
        }

        /// <summary>Writes an image of random bytes and returns its path.</summary>
        public string Image(string name) {
            // 100000 random bytes, so a wrong or partial copy fails the byte comparison.
            byte[] bytes = new byte[100000];
            random.NextBytes(bytes);
            string path = Path.Combine(Dir, "images", name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public void Dispose() {
            if (phone != null) {
                // Waiting for exit makes sure the phone program is gone before the server is
                // killed and its folder deleted.
                phone.Kill();
                phone.WaitForExit();
                Adb.Run("kill-server");
            }
            // Recursive, so images and anything the phone wrote go too.
            Directory.Delete(Dir, true);
        }
    }

    public class OdinTests
    {
        /// <summary>
        /// Polls up to 200 times at 100 ms, about 20 seconds, then asserts once more so a late
        /// success still passes and a timeout fails the test.
        /// </summary>
        static void WaitFor(Func<bool> condition) {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>Waits until the tool's windows are gone, so the next driver finds its own.</summary>
        static void WaitUntilToolEnds() {
            WaitFor(() => Win32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Button", "Start") == IntPtr.Zero);
        }

        /// <summary>
        /// Close alone does not wait for the tool to go away.
        /// </summary>
        static void Close(OdinWindowDriver odin) {
            odin.Close();
            WaitUntilToolEnds();
        }

        [Fact]
        public void FlashLeavesTheImagesOnThePhoneAndBootsIt() {
            using (Phone phone = new Phone(true)) {
                string pda = phone.Image("pda image.tar"), csc = phone.Image("csc.tar");

                // Only the PDA and CSC slots get files; PIT, BOOTLOADER and PHONE stay unset.
                object result = new OdinFlash(new OdinOptions(false, true, true, false, false, false), new OdinFiles(null, null, pda, null, csc)).Run(Phone.Adb);

                // Run returns object, so a boxed true is compared.
                Assert.Equal(true, result);
                // "device" means adb sees the phone running normally again after the flash.
                Assert.Equal("device", Phone.Adb.Run("get-state").Trim());
                WaitUntilToolEnds();
                // The phone stores each flashed image under its slot's name, so the unset PIT slot
                // leaves no file.
                Assert.Equal(File.ReadAllBytes(pda), File.ReadAllBytes(Path.Combine(phone.Dir, "PDA")));
                Assert.Equal(File.ReadAllBytes(csc), File.ReadAllBytes(Path.Combine(phone.Dir, "CSC")));
                Assert.False(File.Exists(Path.Combine(phone.Dir, "PIT")));
            }
        }

        [Fact]
        public void FlashThrowsAndClosesTheToolWhenAFileIsNotTakenOrThePhoneIsNotSeen() {
            OdinOptions options = new OdinOptions(false, true, true, false, false, false);
            // The "Open" dialog reads quotes as delimiters, so the slot shows another path.
            OdinFlash flash = new OdinFlash(options, new OdinFiles(null, null, "/images/pda\"1.tar", null, null));

            // No Phone exists here, so the failure comes from the file step alone.
            Assert.Equal("Odin files could not be set!", Assert.Throws<Exception>(() => flash.Run(Phone.Adb)).Message);
            WaitUntilToolEnds();

            // No phone answers the reboot, so the tool never shows one.
            using (new Phone(false)) {
                // This path is accepted, so the failure moves on to the device check.
                flash = new OdinFlash(options, new OdinFiles(null, null, "/images/pda.tar", null, null));

                Assert.Equal("Phone was not seen in download mode!", Assert.Throws<Exception>(() => flash.Run(Phone.Adb)).Message);
                WaitUntilToolEnds();
            }
        }

        [Fact]
        public void SetOptionsSetsEachCheckbox() {
            OdinWindowDriver odin = new OdinWindowDriver();
            try {
                // Arguments map in order to Repartition, AutoReboot, FResetTime, FlashLock,
                // PhoneEFSClear and PhoneBootloaderUpdate, as the asserts below show.
                Assert.True(odin.setOptions(new OdinOptions(true, false, true, false, false, true)));

                Assert.True(odin.Repartition);
                Assert.False(odin.AutoReboot);
                Assert.True(odin.FResetTime);
                Assert.False(odin.FlashLock);
                Assert.False(odin.PhoneEFSClear);
                Assert.True(odin.PhoneBootloaderUpdate);
            } finally {
                Close(odin);
            }
        }

        [Fact]
        public void SetFilesFillsTheGivenSlotsAndFailsOnALeftoverOne() {
            OdinWindowDriver odin = new OdinWindowDriver();
            try {
                Assert.True(odin.setFiles(new OdinFiles("/images/a.pit", null, "/images/my pda.tar", null, "/images/csc.tar")));

                Assert.Equal("/images/a.pit", odin.PITFile);
                // Slots given null read back as an empty string.
                Assert.Equal("", odin.BOOTLOADERFile);
                Assert.Equal("/images/my pda.tar", odin.PDAFile);
                Assert.Equal("", odin.PHONEFile);
                Assert.Equal("/images/csc.tar", odin.CSCFile);

                // The PIT slot keeps its file from before.
                Assert.False(odin.setFiles(new OdinFiles(null, "/images/boot.tar", "/images/my pda.tar", null, "/images/csc.tar")));
                // The driver refuses an empty path rather than clearing a slot.
                Assert.Equal("Value cannot be null or empty", Assert.Throws<Exception>(() => odin.PHONEFile = "").Message);
            } finally {
                Close(odin);
            }
        }

        [Fact]
        public void IsDeviceConnectedOnlyInDownloadMode() {
            using (new Phone(true)) {
                OdinWindowDriver odin = new OdinWindowDriver();
                try {
                    // The phone starts in normal mode, where the tool does not see it.
                    Assert.False(odin.IsDeviceConnected());

                    new Reboot(Reboot.SpecialRebootType.Download).Run(Phone.Adb);

                    // The reboot takes time, so the check is polled.
                    WaitFor(odin.IsDeviceConnected);
                } finally {
                    Close(odin);
                }
            }
        }

        [Fact]
        public void RunMakesTheToolFlashAndCloseEndsIt() {
            using (Phone phone = new Phone(false)) {
                // Marks the phone folder as in download mode; no phone program runs and no reboot
                // is sent.
                File.WriteAllText(Path.Combine(phone.Dir, "mode"), "download");
                string bootloader = phone.Image("boot.tar");
                OdinWindowDriver odin = new OdinWindowDriver();
                odin.setFiles(new OdinFiles(null, bootloader, null, null, null));

                odin.Run();

                string flashed = Path.Combine(phone.Dir, "BOOTLOADER");
                // The file can exist before it is fully written, so its length must also reach the
                // source image's before the bytes are compared.
                WaitFor(() => File.Exists(flashed) && new FileInfo(flashed).Length == new FileInfo(bootloader).Length);
                Assert.Equal(File.ReadAllBytes(bootloader), File.ReadAllBytes(flashed));
                Close(odin);
            }
        }
    }
}
