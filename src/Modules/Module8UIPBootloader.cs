/*
 * Bootloader module for the 8U-IP: the USB constructor starts the inherited updater at once with
 * the "8U-IP" tag, while the BACnet constructor starts nothing.
 */
using MixConfigurator.Communication;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public class Module8UIPBootloader : BootloaderModule
    {
        public Module8UIPBootloader(USB usb) : base(usb)
        {
            updater.RunWorkerAsync("8U-IP");
        }

        public Module8UIPBootloader(BacNode node, System.IO.BACnet.BacnetClient comm) : base(node, comm)
        {
        }

        /// <summary>
        /// Because this is static and uses "new", only calls made through this type return 222.
        /// </summary>
        public static new byte getId()
        {
            return 222;
        }

        public override string getName()
        {
            return "8U-IP Bootloader";
        }

        public static new string getStaticString()
        {
            return "8U-IP";
        }
    }
}
