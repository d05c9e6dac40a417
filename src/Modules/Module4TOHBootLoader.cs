/*
 * Represents the 4TO-H bootloader, built either over USB or from a BACnet node and client, and
 * reports a fixed id byte and name strings.
 */
using System.IO.BACnet;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules
{
    public class Module4TOHBootLoader : BootloaderModule
    {

        public Module4TOHBootLoader(USB usb) : base(usb)
        {
            // Only the USB constructor starts the inherited updater at construction, passing the
            // short name string as its argument.
            updater.RunWorkerAsync("4TO-H");
        }

        public Module4TOHBootLoader(BacNode node, BacnetClient comm, bool ipModule = false) : base(node, comm)
        {
        }

        public static byte getId()
        {
            return 0xd7;
        }

        public override string getName()
        {
            return "4TO-H Bootloader";
        }

        public static string getStaticString()
        {
            return "4TO-H";
        }

    }
}
