/*
 * A module type that keeps all ModuleAAC20 behaviour over Modbus, TCP, USB or BACnet links, and
 * adds only a fixed id and display name.
 */
using System.IO.BACnet;


namespace MixConfigurator.Modules
{
    public class ModuleAAC20LCD : ModuleAAC20
    {

        public ModuleAAC20LCD(byte addr, Communication.Modbus mb)
            : base(addr, mb)
        {
        }

        public ModuleAAC20LCD(byte addr, Communication.TCP tcp)
            : base(addr, tcp)
        {
        }

        public ModuleAAC20LCD(Communication.USB usb)
            : base(usb)
        {
        }

        public ModuleAAC20LCD(BacNode bn, BacnetClient comm)
            : base(bn, comm)
        {
        }

        /// <summary>
        /// Static, so the id can be read without building a module or opening a connection.
        /// </summary>
        public static byte getId()
        {
            return 101;
        }

        public override string getName()
        {
            return "AAC20-LCD";
        }

        /// <summary>
        /// Returns the same text as getName, without needing an instance.
        /// </summary>
        public static string getStaticString()
        {
            return "AAC20-LCD";
        }

    }

}
