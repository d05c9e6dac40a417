/*
 * Bootloader module with id 220 and name "4O-H-IP"; only the USB constructor starts the inherited
 * updater, while the BACnet constructor just runs the base setup.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public class Module4OHIPBootloader : BootloaderModule
    {
        public Module4OHIPBootloader(USB usb) : base(usb)
        {
            // The argument repeats getStaticString's text, so the two must be changed together.
            updater.RunWorkerAsync("4O-H-IP");
        }

        public Module4OHIPBootloader(BacNode node, BacnetClient comm) : base(node, comm)
        {
        }

        public static byte getId()
        {
            return 220;
        }

        public override string getName()
        {
            return "4O-H-IP Bootloader";
        }

        public static string getStaticString()
        {
            return "4O-H-IP";
        }
    }
}
