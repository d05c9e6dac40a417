/*
 * Defines a bootloader module with id 221 that can be built over USB or from a BACnet node and
 * client.
 */
using System.IO.BACnet;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules {
    public class Module4I4OHIPBootloader : BootloaderModule {

        public Module4I4OHIPBootloader(USB usb): base(usb) {
            // Only the USB constructor starts the inherited updater, passing the same text that
            // getStaticString returns.
            updater.RunWorkerAsync("4I4O-H-IP");
        }

        public Module4I4OHIPBootloader(BacNode node, BacnetClient comm): base(node, comm) {
        }

        public static byte getId() {
            return 221;
        }

        public override string getName() {
            return "4I4O-H-IP Bootloader";
        }

        public static string getStaticString() {
            return "4I4O-H-IP";
        }
    }
}
