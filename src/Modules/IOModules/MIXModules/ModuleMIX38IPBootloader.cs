using System.IO.BACnet;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules.IOModules.MIXModules
{
    /// <summary>
    /// Module for bootloader of MIX38-IP.
    /// </summary>
    public class ModuleMIX38IPBootloader : BootloaderModule
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="usb">USB for access.</param>
        public ModuleMIX38IPBootloader(USB usb)
            : base(usb)
        {
            // Only the USB constructor starts the updater. Its argument must stay equal to
            // getStaticString.
            this.updater.RunWorkerAsync("MIX38-IP");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node">Node for access.</param>
        /// <param name="comm">BacnetClient for access.</param>
        public ModuleMIX38IPBootloader(BacNode node, BacnetClient comm)
            : base(node, comm)
        {

        }

        /// <summary>
        /// Get module type as numeric value.
        /// </summary>
        /// <returns>Module ID.</returns>
        public new static byte getId()
        {
            // Differs from ModuleMIX38IP's id 53, while both classes return "MIX38-IP" from
            // getStaticString.
            return 181;
        }

        /// <summary>
        /// Get string representation of module.
        /// </summary>
        /// <returns>Module as string.</returns>
        public override string getName()
        {
            return "MIX38-IP Bootloader";
        }

        /// <summary>
        /// Get static string for this module.
        /// </summary>
        public new static string getStaticString()
        {
            // Shared with ModuleMIX38IP, so this string alone cannot tell bootloader from module.
            return "MIX38-IP";
        }
    }
}
