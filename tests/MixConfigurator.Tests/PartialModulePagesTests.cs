using Xunit;

namespace MixConfigurator.Tests
{
    public class PartialModulePagesTests
    {
        [Fact]
        public void Module4U4OShowsTheWatchdogAndFirmwareOfTheDevice()
        {
            using (var standIn = new TcpStandIn("85", "6.1"))
            {
                // 0x8C is register 140.
                standIn.Set(0x8C, 345);     // WATCHDOG_TIME_CFG
                Assert.Equal(new[] { "345", "6.1" }, standIn.ReadAndShow(85, 0, "watchdog", "FirmwareVersion"));
            }
        }

        [Fact]
        public void Module4U4AShowsTheAnalogOutputValueOfTheDevice()
        {
            using (var standIn = new TcpStandIn("86", "5.2"))
            {
                // 0x78 is register 120; the page's AO0Value control, counted from 0, shows it.
                standIn.Set(0x78, 4321);    // AO1_VALUE
                Assert.Equal("4321", standIn.ReadAndShow(86, "AO0Value"));
            }
        }

        [Fact]
        public void Module2DShowsTheWatchdogAndFirmwareOfTheDevice()
        {
            using (var standIn = new TcpStandIn("115", "4.3"))
            {
                // The 2D and 2D1B pages read their watchdog from register 21 and use upper-case
                // control names.
                standIn.Set(21, 900);       // WATCHDOG
                Assert.Equal(new[] { "900", "4.3" }, standIn.ReadAndShow(115, 0, "WATCHDOG", "FIRMWARE_VERSION"));
            }
        }

        [Fact]
        public void Module2D1BShowsTheWatchdogOfTheDevice()
        {
            using (var standIn = new TcpStandIn("114", "5.2"))
            {
                standIn.Set(21, 777);       // WATCHDOG
                Assert.Equal("777", standIn.ReadAndShow(114, "WATCHDOG"));
            }
        }

        [Fact]
        public void ModuleMIX18ShowsTheOutputWatchdogOfTheDevice()
        {
            using (var standIn = new TcpStandIn("50", "5.2"))
            {
                standIn.Set(140, 1234);     // WATCHDOG-DO (page 1)
                Assert.Equal("1234", standIn.ReadAndShow(50, "watchdog_do"));
            }
        }
    }
}
