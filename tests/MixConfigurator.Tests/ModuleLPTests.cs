using System.Windows.Forms;
using Xunit;
using Module = MixConfigurator.Modules.Module;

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

        // A write takes the humidity setting into its own register, not into the setpoint's.
        [Fact]
        public void WritingKeepsTheHumidityAndSetpointSettingsApart()
        {
            using (TcpStandIn standIn = new TcpStandIn("eldaLio-B-LP", "5.2"))
            {
                standIn.Set(17, 1);
                standIn.Set(18, 8);
                standIn.Set(28, 1);                         // humidity sensor present
                standIn.Set(1512, 1);                       // SETPOINT_CONFIGURATION: active; HUMIDITY_CONFIGURATION (316) 0: not active
                // Read builds the LP as the TCP scan does and reads every page before the write.
                Module lp = standIn.Read(Devices.GetDeviceId("eldaLio-B-LP"));
                lp.WriteToDevice();
                // The write ends with a read back; this waits up to 20 s, pumping the UI, until
                // both are done.
                TcpStandIn.Wait(() => !lp.IsBusy, 20000);
                // Each box must show its own register after the read back, not the other's value.
                Assert.Equal(1, ((ComboBox)TcpStandIn.Find(lp, "HUMIDITY_ACTIVE")).SelectedIndex);
                Assert.Equal(0, ((ComboBox)TcpStandIn.Find(lp, "SETPOINT_ACTIVE")).SelectedIndex);
            }
        }
    }
}
