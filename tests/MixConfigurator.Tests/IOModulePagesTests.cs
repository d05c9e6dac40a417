using MixConfigurator.Modules;
using Xunit;

namespace MixConfigurator.Tests
{
    // The pages of 8I-IP, 8U, 8U-IP, 4O-H, 4O-H-IP, 4I4O-H-IP, 12O-H-IP and 24I-IP, built as the Modbus TCP scan builds
    // them, show what the device stand-in holds (a register, or a console setting of the IP tab) after a page read.
    public class IOModulePagesTests
    {
        /// <summary>Stores a console setting (key, or null) and a register (address, value; -1 for none) in the stand-in,
        /// reads every page and returns the control's text.</summary>
        private static string Shown(string type, string control, string key, string setting, int address = -1, short value = 0)
        {
            using (var standIn = new TcpStandIn(type, "7.1"))
            {
                standIn.Set(137, 8);    // DATA_BITS: the RS485 page shows 7 or 8 data bits
                if (address >= 0)
                    standIn.Set((ushort)address, value);
                if (key != null)
                    Assert.NotNull(standIn.Tcp.FC_SFAR_CMD_CONSOLE_SET(1, key, setting));
                return standIn.ReadAndShow(short.Parse(type), control);
            }
        }

        [Fact]
        public void Module8IIPShowsTheHttpPortOfTheDeviceConsole()
        {
            Assert.Equal("8088", Shown("91", "HP", "HP", "8088"));
        }

        [Fact]
        public void Module8UShowsTheVoltageOfTheFirstInput()
        {
            Assert.Equal("1234 mV", Shown("84", "UI0Voltage", null, null, 0x56, 1234));    // UI1 voltage
        }

        [Fact]
        public void Module8UIPShowsTheModbusTcpPortOfTheDeviceConsole()
        {
            Assert.Equal("1502", Shown("94", "MP", "MP", "1502"));
        }

        [Fact]
        public void Module4OHShowsTheWatchdogTime()
        {
            Assert.Equal("321", Shown("82", "watchdog", null, null, 140, 321));    // WATCHDOG_TIME_CFG
        }

        [Fact]
        public void Module4OHIPShowsTheModbusTcpTimeoutOfTheDeviceConsole()
        {
            Assert.Equal("2500", Shown("92", "CT", "CT", "2500"));
        }

        [Fact]
        public void Module4I4OHIPShowsTheRs485TimeoutOfTheDeviceConsole()
        {
            Assert.Equal("750", Shown("93", "RT", "RT", "750"));
        }

        [Fact]
        public void ModuleMAX12OHIPShowsTheBacnetPortOfTheDeviceConsole()
        {
            Assert.Equal("47809", Shown("98", "BP", "BP", "47809"));
        }

        [Fact]
        public void ModuleMAX24IPShowsTheModbusAddressOfTheDevice()
        {
            Assert.Equal("7", Shown("99", "deviceModbusAddress", null, null, 1, 7));    // MODBUS_DEVICE_ADDRESS
            Assert.Equal("1234", Shown("99", "BacnetId", null, null, 133, 1234));      // BACNET_DEVICE_ID_LO, on the IP tab
        }
    }
}
