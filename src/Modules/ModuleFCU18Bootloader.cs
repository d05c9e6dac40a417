/*
 * Bootloader module for the FCU18, built from either a USB link or a BACnet node and client, and
 * exposing a fixed id, a display name and a short string.
 */
using System.IO.BACnet;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public class ModuleFCU18Bootloader : BootloaderModule
    {
        public ModuleFCU18Bootloader(MixConfigurator.Communication.USB usb)
            : base(usb)
        {
            // Only the USB constructor starts the base updater, passing it the same text that
            // getStaticString returns.
            updater.RunWorkerAsync("FCU18");
        }

        public ModuleFCU18Bootloader(BacNode node, BacnetClient comm)
            : base(node, comm)
        {

        }

        public static byte getId()
        {
            return 238;
        }

        public override string getName()
        {
            return "FCU18 Bootloader";
        }

        public static string getStaticString()
        {
            return "FCU18";
        }
    }
}
