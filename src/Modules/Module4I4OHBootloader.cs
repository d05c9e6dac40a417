/*
 * Bootloader module for the 4I4O-H device, built over USB or a BACnet node, exposing its id, name
 * and identifier string.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;
namespace MixConfigurator.Modules
{
    public class Module4I4OHBootloader : BootloaderModule
    {
        public Module4I4OHBootloader(USB usb) : base(usb)
        {
            // Only the USB constructor starts the inherited updater worker, passing the device
            // label.
            updater.RunWorkerAsync("4I4O-H");
        }

        public Module4I4OHBootloader(BacNode node, BacnetClient comm, bool ipModule = false)
            : base(node, comm)
        {
        }

        public static byte getId()
        {
            return 211;
        }

        public override string getName()
        {
            return "4I4O-H Bootloader";
        }

        public static string getStaticString()
        {
            return "4I40-H";
        }
    }
}
