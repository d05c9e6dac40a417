/*
 * Describes the 4O-H bootloader module, which can be built over USB or over a BACnet node, and
 * gives it a fixed id and names.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class Module4OHBootloader : BootloaderModule
    {
        public Module4OHBootloader(USB usb) : base(usb)
        {
            // Only the USB constructor starts the base updater worker, passing "4O-H" as its
            // argument.
            updater.RunWorkerAsync("4O-H");
        }

        public Module4OHBootloader(BacNode node, BacnetClient comm, bool ipModule = false) : base(node, comm)
        {
        }

        /// <summary>
        /// Static methods can't be overridden, so `new` hides the base `getId`, and a call made
        /// through the base type still gets the base value.
        /// </summary>
        public new static byte getId()
        {
            return 210;
        }

        public override string getName()
        {
            return "4O-H Bootloader";
        }

        public static string getStaticString()
        {
            return "4O-H";
        }
    }
}
