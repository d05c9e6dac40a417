/*
 * Extends ModuleVAV14 with constructors that also set `isIpModule`; the BacNode-based ones also
 * set `isBacnetModule` and copy the node's `device_id` into `bacnetId`. It hides the base static
 * name and id with its own values.
 */
using MixConfigurator.Communication;
using System;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class ModuleVAV14IP: ModuleVAV14, IListable
    {
        public ModuleVAV14IP(byte addr, Modbus mb) : base(addr, mb) { }

        public ModuleVAV14IP(USB usb) : base(usb){ }

        public ModuleVAV14IP(byte addr, TCP tcp) : base(addr, tcp) { }

        /// <summary>
        /// A one-argument call `new ModuleVAV14IP(usb)` binds to the USB-only overload above,
        /// because C# prefers the candidate that needs no default parameters. That path leaves
        /// `isIpModule` as the base set it.
        /// </summary>
        public ModuleVAV14IP(USB usb, Boolean ipModule = true) : base(usb)
        {
            isIpModule = ipModule;
        }

        public ModuleVAV14IP(byte addr, TCP tcp, Boolean ipModule = true) : base(addr, tcp)
        {
            isIpModule = ipModule;
        }

        public ModuleVAV14IP(BacNode type, BacnetClient comm, Boolean ipModule = true) : base(type, comm,false)
        {
            isIpModule = ipModule;
            isBacnetModule = true;
            bacnetId = type.device_id;
        }

        /// <summary>
        /// This position-taking overload always marks the module as both IP and BACnet.
        /// </summary>
        public ModuleVAV14IP(BacNode node, BacnetClient comm, int position) : base(node, comm, position) {
            isIpModule = true;
            isBacnetModule = true;
            bacnetId = node.device_id;
        }

        /// <summary>
        /// Because this is static and hidden with `new`, callers get "VAV14IP" only when they name
        /// this type; calls made through ModuleVAV14 still reach the base method.
        /// </summary>
        public static new string getStaticString()
        {
            return "VAV14IP";
        }

        public new static byte getId()
        {
            return 0;
        }

    }
}
