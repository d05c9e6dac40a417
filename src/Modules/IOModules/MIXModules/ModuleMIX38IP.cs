using System.IO.BACnet;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules.IOModules.MIXModules
{
    /// <summary>
    /// Module for input/output module: MIX38-IP.
    /// </summary>
    public class ModuleMIX38IP : ModuleMIX18IP
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="usb">USB to access.</param>
        public ModuleMIX38IP(USB usb)
            : base(usb, 12, 8, 6, 12)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="addr">Address on bus.</param>
        /// <param name="tcp">TCP to access.</param>
        public ModuleMIX38IP(byte addr, TCP tcp)
            : base(addr, tcp, 12, 8, 6, 12)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bn">BacNode to access.</param>
        /// <param name="comm">BacnetClient for access.</param>
        public ModuleMIX38IP(BacNode bn, BacnetClient comm)
            : base(bn, comm, 12, 8, 6, 12, true, true)
        {

        }

        /// <summary>
        /// Get module type as numeric value.
        /// </summary>
        /// <returns>Module ID.</returns>
        public new static byte getId()
        {
            // This static method is hidden with new, so a call made through the base type returns
            // the base value, not 53.
            return 53;
        }

        /// <summary>
        /// Get string representation of module.
        /// </summary>
        /// <returns>Module as string.</returns>
        public override string getName()
        {
            // Same text as getStaticString. ModuleMIX38IPBootloader returns the same static
            // string, so only the id separates the two.
            return "MIX38-IP";
        }

        /// <summary>
        /// Get static string for this module.
        /// </summary>
        public new static string getStaticString()
        {
            // Must stay equal to the string ModuleMIX38IPBootloader returns from getStaticString.
            return "MIX38-IP";
        }
    }
}
