/*
 * Identifies the FCU bootloader module by id, display name and key, and starts the inherited
 * updater only when connected over USB.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class ModuleFCUBootloader : BootloaderModule
    {
        public ModuleFCUBootloader(USB usb)
            : base(usb)
        {
            // Passes the same key that getStaticString returns; the BACnet constructor starts
            // nothing.
            updater.RunWorkerAsync("FCU");
        }
        public ModuleFCUBootloader(BacNode node, BacnetClient comm)
            : base(node, comm)
        {

        }

        public static new byte getId()
        {
            return 238;
        }

        public override string getName()
        {
            return "FCU Bootloader";
        }

        public static new string getStaticString()
        {
            return "FCU";
        }
    }
}
