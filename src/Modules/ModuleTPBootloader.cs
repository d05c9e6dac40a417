/*
 * Bootloader module for the TP device, where only the USB constructor starts the inherited updater
 * worker, passing the same "TP" string that getStaticString returns.
 */
using MixConfigurator;
using MixConfigurator.Communication;
using MixConfigurator.Modules;
using System;
using System.IO.BACnet;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public class ModuleTPBootloader : BootloaderModule
    {
        /// <summary>
        /// Flashing starts inside the constructor, so the base constructor must already have
        /// created updater.
        /// </summary>
        public ModuleTPBootloader(USB usb) : base(usb)
        {
            // start flashing thread
            updater.RunWorkerAsync("TP");
        }

        /// <summary>
        /// The updater is not started on this BACnet path.
        /// </summary>
        public ModuleTPBootloader(BacNode node, BacnetClient comm, bool ipModule = false)
            : base(node, comm) { }

        public static byte getId()
        {
            return 0xF0;
        }

        public override string getName()
        {
            return "TP Bootloader";
        }

        public static String getStaticString() { return "TP"; }
    }

    
}
