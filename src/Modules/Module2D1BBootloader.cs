/*
 * Bootloader module for the 2D1B device. Its constructor starts the inherited updater worker with
 * "2D1B", and its static members expose id 0xf2 and that short name.
 */
using MixConfigurator.Communication;

namespace MixConfigurator.Modules
{
    public class Module2D1BBootloader : BootloaderModule
    {
        public Module2D1BBootloader(USB usb)
            : base(usb)
        {
            updater.RunWorkerAsync("2D1B");
        }

        public static byte getId()
        {
            return 0xf2;
        }

        public override string getName()
        {
            return "2D1B Bootloader";
        }

        public static string getStaticString()
        {
            return "2D1B";
        }
    }
}
