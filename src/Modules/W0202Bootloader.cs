/*
 * Bootloader module for W0202 that reports its name, id and key string, and starts its inherited
 * updater once constructed.
 */
namespace MixConfigurator.Modules
{
    public class W0202Bootloader : BootloaderModule
    {
        public W0202Bootloader(Communication.USB usb) : base(usb)
        {
            // Construction starts the update work at once, passing the same key string that
            // getStaticString returns.
            updater.RunWorkerAsync("W0202");
        }

        public static byte getId()
        {
            return 208;
        }

        public override string getName()
        {
            return "W0202 Bootloader";
        }

        public static string getStaticString()
        {
            return "W0202";
        }
    }
}
