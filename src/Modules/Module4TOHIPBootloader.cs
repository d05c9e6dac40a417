/*
 * Specializes the bootloader module for 4TO-H-IP hardware. The USB constructor starts the
 * inherited updater worker, while the BACnet constructor only passes its arguments to the base.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class Module4TOHIPBootloader : BootloaderModule
    {
        public Module4TOHIPBootloader(USB usb) : base(usb)
        {
            // The worker argument is the same text that getStaticString returns.
            updater.RunWorkerAsync("4TO-H-IP");
        }
        public Module4TOHIPBootloader(BacNode node, BacnetClient comm) : base(node, comm) { }
        public static byte getId()
        {
            return 0xE1;
        }
        public override string getName()
        {
            return "4TO-H-IP Bootloader";
        }
        public static string getStaticString()
        {
            return "4TO-H-IP";
        }
    }
}
