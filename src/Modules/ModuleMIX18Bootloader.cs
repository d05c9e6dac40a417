/*
 * Defines the MIX18 bootloader variant of BootloaderModule. A USB-connected instance starts the
 * inherited updater as soon as it is built; a BACnet-connected one does not.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class ModuleMIX18Bootloader : BootloaderModule
    {
        public ModuleMIX18Bootloader(USB usb)
            : base(usb)
        {
            // Runs after the base constructor, so updater must already exist; the argument matches
            // getStaticString().
            updater.RunWorkerAsync("MIX18");
        }

        /// <summary>
        /// ipModule is accepted but never forwarded, and no update starts here.
        /// </summary>
        public ModuleMIX18Bootloader(BacNode node, BacnetClient comm, bool ipModule = false) : base(node, comm) { }

        public static byte getId()
        {
            return 178;
        }

        public override string getName()
        {
            return "MIX18 Bootloader";
        }

        public static string getStaticString()
        {
            return "MIX18";
        }
    }

}
