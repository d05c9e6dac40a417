/*
 * Declares the 12O-H bootloader module, which reports a fixed id, display name and identifier
 * string.
 */
using System.IO.BACnet;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules {
    public class ModuleMAX12OHBootloader : BootloaderModule {
        public ModuleMAX12OHBootloader(USB usb) : base(usb) {
            // Only the USB constructor starts the inherited updater, passing the same string that
            // getStaticString returns.
            updater.RunWorkerAsync("12O-H");
        }

        public ModuleMAX12OHBootloader(BacNode node, BacnetClient comm, bool ipModule = false) : base(node, comm) { }
        public static byte getId() {
            return 0xd8;
        }

        public override string getName() {
            return "12O-H Bootloader";
        }

        public static string getStaticString() {
            return "12O-H";
        }
    }
}
