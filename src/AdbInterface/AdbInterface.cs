using System.Diagnostics;

namespace AdbInterface
{
    /// <summary>
    /// Runs the adb program, which must be on the PATH.
    /// </summary>
    public class AdbInterface
    {
        /// <summary>
        /// Runs adb with the given arguments, waits for it to end and returns what it printed.
        /// </summary>
        public string Run(string arguments) {
            ProcessStartInfo psi = new ProcessStartInfo("adb", arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;

            using (Process adb = Process.Start(psi)) {
                string output = adb.StandardOutput.ReadToEnd();
                adb.WaitForExit();
                return output;
            }
        }
    }
}
