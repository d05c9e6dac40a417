/*
 * Bootloader module tagged "FP". The USB constructor starts the base class's updater worker with
 * that tag, while the BACnet constructor only forwards to the base; static members return its id
 * 241 and the short name.
 */
using System.Windows.Forms;
using System.IO.BACnet;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules
{
    public class ModuleFPBootloader : BootloaderModule
    {
        public ModuleFPBootloader(USB usb)
            : base(usb)
        {
            updater.RunWorkerAsync("FP");
        }

        public ModuleFPBootloader(BacNode node, BacnetClient comm, bool ipModule = false)
            : base(node, comm)
        {
        }

        public static byte getId()
        {
            return 241;
        }

        public override string getName()
        {
            return "FP Bootloader";
        }

        public static string getStaticString()
        {
            return "FP";
        }

      
    }
}
