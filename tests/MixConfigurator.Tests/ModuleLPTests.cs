using Xunit;

namespace MixConfigurator.Tests
{
    public class ModuleLPTests
    {
        // An LP built by its TcpModuleTag on the device stand-in over Modbus TCP: a read of the pages shows the
        // stand-in's registers (REFRESH_TIME written beforehand, firmware 5.2 in register 0).
        [Fact]
        public void ReadingThePagesShowsTheStandInRegisters()
        {
            using (TcpStandIn standIn = new TcpStandIn("eldaLio-B-LP", "5.2"))
            {
                // The stand-in's memory starts at zero; a real LP holds 1 stop bit and 8 data bits (registers 17, 18).
                standIn.Set(17, 1);
                standIn.Set(18, 8);
                standIn.Set(216, 7);
                Assert.Equal(new[] { "7", "5.2" }, standIn.ReadAndShow(Devices.GetDeviceId("eldaLio-B-LP"), 0, "REFRESH_TIME", "FirmwareVersion"));
            }
        }
    }
}
