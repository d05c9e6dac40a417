/*
 * Names the 2D bootloader module, gives it id 0xF3, and starts its firmware upgrade as soon as it
 * is constructed.
 */
using System.Windows.Forms;
using System.Timers;
using MixConfigurator.Communication;
using MixConfigurator.Widgets;
using MixConfigurator.Widgets.Components;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class Module2DBootloader : BootloaderModule
    {

        public Module2DBootloader(USB usb)
            : base(usb)
        {
            // "2D" reaches updater_DoWork as the device name for the firmware lookup.
            updater.RunWorkerAsync("2D");
        }

        public static new byte getId()
        {
            return 0xF3;
        }

        public override string getName()
        {
            return "2D Bootloader";
        }

        public static string getStaticString()
        {
            return "2D";
        }
    }
}
