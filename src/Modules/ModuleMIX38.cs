/*
 * Defines the MIX38 as a ModuleMIX18 that supplies the fixed values 12, 8, 6 and 12 to the base
 * for every transport (Modbus, TCP, USB, BACnet), with its own id and name.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
        public class ModuleMIX38 : ModuleMIX18
    {
        /// <summary>
        /// Only this path omits the final boolean, so the matching base overload supplies it.
        /// </summary>
        public ModuleMIX38(byte addr, Modbus mb)
            : base(addr, mb, 12, 8, 6, 12, true)
        {
        }

        public ModuleMIX38(byte addr, TCP tcp)
            : base(addr, tcp, 12, 8, 6, 12, true, false)
        {
        }

        public ModuleMIX38(USB usb)
            : base(usb, 12, 8, 6, 12, true, false)
        {
        }

        /// <summary>
        /// Unlike the other paths, the fifth value comes from the caller's ipModule rather than
        /// fixed true.
        /// </summary>
        public ModuleMIX38(BacNode type, BacnetClient comm, bool ipModule = false)
               : base(type, comm, 12, 8, 6, 12, ipModule, false)
        {
        }

        public static byte getId()
        {
            return 51;
        }

        public override string getName() { return "MIX38"; }

        public static string getStaticString() { return "MIX38"; }
    }
}
