/*
 * Describes the bootloader module for the 8I-IP device, with ID byte 0xdb. Created over USB, it
 * starts the inherited updater at once; created over BACnet, it only passes its arguments to the
 * base.
 */
using MixConfigurator.Communication;
using System;

namespace MixConfigurator.Modules
{
    public class Module8IIPBootloader : BootloaderModule
    {
        public Module8IIPBootloader(USB usb) : base(usb)
        {
            // The argument is the same text that getStaticString returns.
            updater.RunWorkerAsync("8I-IP");
        }

        public Module8IIPBootloader(BacNode node, System.IO.BACnet.BacnetClient comm) : base(node, comm) { }

        /// <summary>
        /// Static, so the ID can be read before any instance exists.
        /// </summary>
        public static byte getId()
        {
            return 0xdb;
        }

        public override String getName()
        {
            return "8I-IP Bootloader";
        }

        public static String getStaticString()
        {
            return "8I-IP";
        }
    }
}
