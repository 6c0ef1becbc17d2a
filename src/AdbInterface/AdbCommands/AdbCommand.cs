namespace AdbInterface.AdbCommands
{
    /// <summary>
    /// A command run against the phone through adb.
    /// </summary>
    public abstract class AdbCommand
    {
        public abstract object Run(AdbInterface adbInterface);
    }
}
