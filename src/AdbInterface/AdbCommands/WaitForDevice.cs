namespace AdbInterface.AdbCommands
{
    /// <summary>
    /// Returns once adb sees the phone.
    /// </summary>
    public class WaitForDevice : AdbCommand
    {
        public override object Run(AdbInterface adbInterface) {
            return adbInterface.Run("wait-for-device");
        }
    }
}
