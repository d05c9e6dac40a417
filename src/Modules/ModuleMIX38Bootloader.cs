/*
 * Defines the MIX38 bootloader variant of BootloaderModule, mirroring the MIX18 one with its own
 * id, name and updater argument.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class ModuleMIX38Bootloader : BootloaderModule
    {
        public ModuleMIX38Bootloader(USB usb)
            : base(usb)
        {
            // The base constructor has finished here, so updater is set; the string equals
            // getStaticString().
            updater.RunWorkerAsync("MIX38");
        }

        /// <summary>
        /// This BACnet path discards ipModule and leaves the updater idle.
        /// </summary>
        public ModuleMIX38Bootloader(BacNode node, BacnetClient comm, bool ipModule = false) : base(node, comm) { }

        public static byte getId()
        {
            return 179;
        }

        public override string getName()
        {
            return "MIX38 Bootloader";
        }

        public static string getStaticString()
        {
            return "MIX38";
        }
    }
}
