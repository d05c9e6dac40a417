/*
 * Bootloader module for the 4U4A-H-IP model: the USB constructor starts the inherited updater
 * worker, while the BACnet constructor only passes its node and client to the base class.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public class Module4U4AHIPBootloader : BootloaderModule
    {
        public Module4U4AHIPBootloader(USB usb) : base(usb)
        {
            // The worker argument is the same text that getStaticString returns.
            updater.RunWorkerAsync("4U4A-H-IP");
        }

        public Module4U4AHIPBootloader(BacNode node, BacnetClient comm) : base(node, comm)
        {
        }

        public static byte getId()
        {
            return 224;
        }

        public override string getName()
        {
            return "4U4A-H-IP Bootloader";
        }

        public static string getStaticString()
        {
            return "4U4A-H-IP";
        }
    }
}
