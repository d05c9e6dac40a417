/*
 * Represents the 24I-IP bootloader; only the USB constructor starts the inherited updater worker,
 * while the BACnet constructor just passes its arguments to the base.
 */
namespace MixConfigurator.Modules.IOModules.MIXModules
{
    public class ModuleMAX24IPBootloader : BootloaderModule
    {
        public ModuleMAX24IPBootloader(MixConfigurator.Communication.USB usb) : base(usb)
        {
            // The argument is the same text that getStaticString returns, so change both together.
            updater.RunWorkerAsync("24I-IP");
        }

        public ModuleMAX24IPBootloader(BacNode node, System.IO.BACnet.BacnetClient comm) : base(node, comm) { }

        public static byte getId() { return 227; }
        public override string getName() { return "24I-IP Bootloader"; }
        public static string getStaticString() { return "24I-IP"; }
    }
}
