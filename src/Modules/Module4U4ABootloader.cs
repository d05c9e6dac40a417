using MixConfigurator.Communication;
using System.IO.BACnet;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Bootloader for uid 214
    /// </summary>
    public class Module4U4ABootloader : BootloaderModule
    {
        public Module4U4ABootloader(USB usb) : base(usb)
        {
            // Starts the updater as soon as a USB-based instance is built, passing the same text
            // getStaticString returns; keep the two in step.
            updater.RunWorkerAsync("4U4A-H");
        }

        /// <param name="node">A node on the network we want to connect to.</param>
        /// <param name="comm">Communication medium that the node resides on. E.g., COM1</param>
        public Module4U4ABootloader(BacNode node, BacnetClient comm, bool ipModule = false) : base(node, comm)
        {

        }

        /// <summary>
        /// Hides the base getId, so only calls made through Module4U4ABootloader return 214.
        /// </summary>
        public static new byte getId()
        {
            return 214;
        }
        public override string getName()
        {
            return "4U4A-H Bootloader";
        }
        public static string getStaticString()
        {
            return "4U4A-H";
        }
    }
}
