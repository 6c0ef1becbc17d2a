/*
 * Carries six checkbox states that OdinWindowDriver.setOptions writes to the tool's matching
 * checkboxes and then reads back to confirm.
 */
namespace SuperOneClick.AndroidDevices.Samsung.Common.Odin3
{
    public class OdinOptions
    {
        /// <summary>
        /// Each field maps to the same-named driver property; true means checked.
        /// </summary>
        public bool Repartition, AutoReboot, FResetTime, FlashLock, PhoneEFSClear, PhoneBootloaderUpdate;

        public OdinOptions(bool Repartition, bool AutoReboot, bool FResetTime, bool FlashLock, bool PhoneEFSClear, bool PhoneBootloaderUpdate) {
            this.Repartition = Repartition;
            this.AutoReboot = AutoReboot;
            this.FResetTime = FResetTime;
            this.FlashLock = FlashLock;
            this.PhoneEFSClear = PhoneEFSClear;
            this.PhoneBootloaderUpdate = PhoneBootloaderUpdate;
        }
    }
}
