using System.Reflection;
using System.Windows.Forms;
using MixConfigurator.Modules;
using Xunit;
using Module = MixConfigurator.Modules.Module;

namespace MixConfigurator.Tests
{
    // FCU, FCU18, TP, FP and AAC20 pages read from the device stand-in over Modbus TCP, the module built as the TCP scan builds it.
    public class ControllerPagesTests
    {
        /// <summary>Builds the module as the main window does (type, and register 49 as subtype for 110), reads every page
        /// and returns the text of the control found by name, or held in the module's field of that name.</summary>
        private static string ReadAndShow(TcpStandIn standIn, short type, int subType, string control)
        {
            Module module = new TcpModuleTag(1, type, standIn.Tcp, subType, 0).module;
            Assert.NotNull(module);
            module.StartReading();
            TcpStandIn.Wait(() => !module.IsBusy, 20000);
            Assert.Equal("Read successful", module.Status);
            Control[] found = module.GetControls().Controls.Find(control, true);
            if (found.Length > 0) return found[0].Text;
            return ((Control)module.GetType().GetField(control, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module)).Text;
        }

        [Fact]
        public void FcuShowsTheResponseDelayOfTheDevice()
        {
            using (var standIn = new TcpStandIn("110", "5.2"))
            {
                standIn.Set(17, 1); standIn.Set(18, 8);     // STOP_BITS, DATA_BITS as a device holds them
                standIn.Set(20, 33);                        // REPLY_DELAY
                Assert.Equal("33", ReadAndShow(standIn, 110, 0, "response"));
            }
        }

        [Fact]
        public void Fcu18SubtypeOpensTheFcu18PageWithTheDeviceCounters()
        {
            using (var standIn = new TcpStandIn("110", "5.2"))
            {
                standIn.Set(17, 1); standIn.Set(18, 8);
                standIn.Set(5, 4321);                       // ERROR_FRAMES_COUNTER (low word)
                Assert.IsType<ModuleFCU18>(new TcpModuleTag(1, 110, standIn.Tcp, ModuleFCU18.getSubtypeValue(), 0).module);
                Assert.Equal("4321", ReadAndShow(standIn, 110, ModuleFCU18.getSubtypeValue(), "ERROR_FRAMES_COUNTER"));
            }
        }

        [Fact]
        public void TpShowsTheExitEditTimeOfTheDevice()
        {
            using (var standIn = new TcpStandIn("112", "5.2"))
            {
                standIn.Set(0xDF, 17);                      // DEVICE_EXIT_EDIT_TIME
                Assert.Equal("17", ReadAndShow(standIn, 112, 0, "deviceExitEditTimeTextBox"));
            }
        }

        [Fact]
        public void FpShowsTheResponseDelayOfTheDevice()
        {
            using (var standIn = new TcpStandIn("113", "5.2"))
            {
                standIn.Set(20, 45);                        // REPLY_DELAY
                Assert.Equal("45", ReadAndShow(standIn, 113, 0, "rs485ResponseDelayTextBox"));
            }
        }

        [Fact]
        public void Aac20ShowsTheResponseDelayOfTheDevice()
        {
            using (var standIn = new TcpStandIn("100", "5.2"))
            {
                standIn.Set(0x88, 1); standIn.Set(0x89, 8); standIn.Set(9, 1); standIn.Set(10, 8);   // stop and data bits of both lines
                standIn.Set(0x8B, 66);                      // RESPONSE_DELAY
                Assert.Equal("66", ReadAndShow(standIn, 100, 0, "response"));
            }
        }
    }
}
