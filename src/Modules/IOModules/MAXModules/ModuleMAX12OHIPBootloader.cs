using System.IO.BACnet;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules.IOModules.MAXModules
{
    /// <summary>
    /// Module class for bootloader of 12O-H-IP.
    /// </summary>
    public class ModuleMAX12OHIPBootloader : BootloaderModule
    {
        /// <summary>
        /// Constructor for module class.
        /// </summary>
        /// <param name="usb">USB for access.</param>
        public ModuleMAX12OHIPBootloader(USB usb)
            : base(usb)
        {
            // Only the USB constructor starts the updater, with the same string getStaticString
            // returns. The BACnet constructor does not start it.
            updater.RunWorkerAsync("12O-H-IP");
        }

        /// <summary>
        /// Constructor for module class.
        /// </summary>
        /// <param name="node">BacNode for access.</param>
        /// <param name="comm">BacnetClient for access.</param>
        public ModuleMAX12OHIPBootloader(BacNode node, BacnetClient comm, bool ipModule = false)
            : base(node, comm)
        {

        }

        /// <summary>
        /// Get module type as numeric value.
        /// </summary>
        /// <returns>Module ID.</returns>
        public new static byte getId()
        {
            // Static methods marked new hide the base version. The type named at the call decides
            // which value is returned, not the runtime type.
            return 226;
        }

        /// <summary>
        /// Get string representation of module.
        /// </summary>
        /// <returns>Module as string.</returns>
        public override string getName()
        {
            return "12O-H-IP Bootloader";
        }

        /// <summary>
        /// Get static string for this module.
        /// </summary>
        public new static string getStaticString()
        {
            // Has no " Bootloader" suffix, unlike getName.
            return "12O-H-IP";
        }
    }
}
