/*
 * Bootloader wrapper for the 4U4O-H module. The USB constructor starts the inherited updater
 * worker at once with the module string; the BACnet constructor only hands node and client to the
 * base, ignoring ipModule.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class Module4U4OBootloader : BootloaderModule
    {
        public Module4U4OBootloader(USB usb) : base(usb)
        {
            updater.RunWorkerAsync("4U4O-H");
        }

        public Module4U4OBootloader(BacNode node, BacnetClient comm, bool ipModule = false) : base(node, comm)
        {
        }

        public static byte getId()
        {
            return 213;
        }

        public override string getName()
        {
            return "4U4O-H Bootloader";
        }

        public static string getStaticString()
        {
            return "4U40-H";
        }
    }
}
