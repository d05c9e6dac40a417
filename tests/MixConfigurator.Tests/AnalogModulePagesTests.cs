using System.Windows.Forms;
using MixConfigurator.Modules;
using Xunit;
using Module = MixConfigurator.Modules.Module;

namespace MixConfigurator.Tests
{
    // The pages of the IP variants, 4TO-H and MG-IP, built as the Modbus TCP scan builds them, show what the device
    // stand-in holds after a page read (Module.StartReading).
    public class AnalogModulePagesTests
    {
        /// <summary>Stores the registers (address, value pairs) in the stand-in, reads every page and returns the control's text.</summary>
        private static string Shown(string type, string version, string control, params short[] registers)
        {
            using (var standIn = new TcpStandIn(type, version))
            {
                standIn.Set(137, 8);    // DATA_BITS: the RS485 page shows 7 or 8 data bits
                for (int i = 0; i < registers.Length; i += 2)
                    standIn.Set((ushort)registers[i], registers[i + 1]);
                return standIn.ReadAndShow(short.Parse(type), control);
            }
        }

        [Fact]
        public void Module4U4OHIPShowsTheFreeModbusTcpSockets()
        {
            Assert.Equal("3/4", Shown("95", "6.1", "FREE_MODBUS_TCP_SOCKETS_COUNTER", 292, 3));
        }

        [Fact]
        public void Module4U4AHIPShowsTheBacnetDeviceIdOfTheDevice()
        {
            Assert.Equal("65538", Shown("96", "6.1", "BacnetId", 133, 2, 134, 1));   // BACNET_DEVICE_ID_LO, _HI
        }

        [Fact]
        public void Module4TOHShowsTheResponseDelay()
        {
            Assert.Equal("25", Shown("87", "5.2", "response", 139, 25));
        }

        [Fact]
        public void Module4TOHKeepsTheOutputValueWhenTheTypedOneIsNoWholeNumber()
        {
            using (var standIn = new TcpStandIn("87", "5.2"))
            {
                standIn.Set(137, 8); standIn.Set(0x78, 40);            // DATA_BITS, TO1_VALUE
                Module page = standIn.Read(87);
                TcpStandIn.Type((TextBox)TcpStandIn.Find(page, "AO0Value"), "12.5");
                page.WriteToDevice();
                TcpStandIn.Wait(() => !page.IsBusy, 10000);
                Assert.Equal(40, standIn.Get(0x78));
            }
        }

        [Fact]
        public void Module4TOHIPShowsTheIpAddressOfTheDeviceConsole()
        {
            Assert.Equal("192.168.1.123", Shown("97", "5.2", "IP"));
        }

        [Fact]
        public void ModuleMIX18IPShowsTheTransmittedFrames()
        {
            Assert.Equal("4242", Shown("52", "5.2", "TRANSMITTED_FRAME_COUNTER", 7, 4242));
        }

        [Fact]
        public void ModuleMGIPShowsTheResponseDelay()
        {
            Assert.Equal("40", Shown("59", "5.2", "response", 139, 40));
        }
    }
}
