/*
 * Holds the five paths that OdinWindowDriver.setFiles loads into the tool; a null or empty path
 * leaves that slot untouched.
 */
namespace SuperOneClick.AndroidDevices.Samsung.Common.Odin3
{
    public class OdinFiles
    {
        public string PIT, BOOTLOADER, PDA, PHONE, CSC;

        public OdinFiles(string PIT, string BOOTLOADER, string PDA, string PHONE, string CSC) {
            this.PIT = PIT;
            this.BOOTLOADER = BOOTLOADER;
            this.PDA = PDA;
            this.PHONE = PHONE;
            this.CSC = CSC;
        }
    }
}
