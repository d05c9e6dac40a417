/*
 * Identifies the 8U bootloader by a fixed id and name; the USB constructor starts the inherited
 * updater worker right away, while the BACnet constructor starts nothing.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class Module8UBootloader : BootloaderModule
    {
        public Module8UBootloader(USB usb)
            : base(usb)
        {
            // The argument matches the value getStaticString returns.
            updater.RunWorkerAsync("8U");
        }

        public Module8UBootloader(BacNode node, BacnetClient comm, bool ipModule = false)
            : base(node, comm)
        {
        }

        public static byte getId()
        {
            return 0xD4;
        }

        public override string getName()
        {
            return "8U Bootloader";
        }

        public static string getStaticString()
        {
            return "8U";
        }
    }
}
