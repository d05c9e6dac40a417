/*
 * Describes the bootloader form of a MIX18-IP module, built from a USB link or a BACnet node and
 * client, with a fixed id, display name and type string.
 */
using MixConfigurator.Communication;
using MixConfigurator.Modules;
using System.IO.BACnet;

namespace MixConfigurator.Modules.IOModules.MIXModules
{
    public class ModuleMIX18IPBootloader : BootloaderModule
    {
        public ModuleMIX18IPBootloader(USB usb) : base(usb)
        {
            // Only the USB path starts the base updater worker, passing the same text that
            // getStaticString returns.
            updater.RunWorkerAsync("MIX18-IP");
        }

        public ModuleMIX18IPBootloader(BacNode node, BacnetClient comm) : base(node, comm)
        {
        }

        /// <summary>
        /// Static members can't be overridden, so this hides the base method and returns 180 only
        /// when called through this type.
        /// </summary>
        public new static byte getId() { return 180; }

        public override string getName() { return "MIX18-IP Bootloader"; }

        public new static string getStaticString() { return "MIX18-IP"; }
    }
}
