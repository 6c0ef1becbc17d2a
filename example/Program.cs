using System;
using SuperOneClick.AndroidDevices.Samsung.Common.Odin3;

namespace Example
{
    /// <summary>
    /// Flashes the images given as PIT, BOOTLOADER, PDA, PHONE and CSC paths; an empty argument
    /// leaves that slot unset.
    /// </summary>
    class Program
    {
        static void Main(string[] args) {
            OdinOptions options = new OdinOptions(false, true, true, false, false, false);
            OdinFiles files = new OdinFiles(args[0], args[1], args[2], args[3], args[4]);

            try {
                Console.WriteLine(new OdinFlash(options, files).Run(new AdbInterface.AdbInterface()));
            } catch (Exception e) {
                Console.WriteLine(e.Message);
            }
        }
    }
}
