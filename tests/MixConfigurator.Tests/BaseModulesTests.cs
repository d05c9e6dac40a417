using System;
using System.Windows.Forms;
using MixConfigurator.Modules;
using MixConfigurator.Modules.IOModules.MAXModules;
using MixConfigurator.Modules.IOModules.MIXModules;
using SFAR.LED;
using Xunit;
using Module = MixConfigurator.Modules.Module;

namespace MixConfigurator.Tests
{
    // The bases of the *IP modules on a Modbus TCP link to the device stand-in: a register set through a Modbus write
    // shows on the first page after a page read (Module.StartReading).
    public class BaseModulesTests
    {
        [Fact]
        public void Module4I4OHPageShowsTheInputStates()
        {
            // 0x0005 has bits 0 and 2 set, so DI0 and DI2 are lit and DI1 and DI3 are not.
            Assert.True(ReadsPage(typeof(Module4I4OH), 83, new short[] { 0x0005 }, 15, c =>
                Led(c, "DI0State") && !Led(c, "DI1State") && Led(c, "DI2State") && !Led(c, "DI3State")));
        }

        [Fact]
        public void ModuleMAX12OHPageShowsTheOutputStates()
        {
            // 0x0A05 has bits 0, 2, 9 and 11 set, so DO0, DO9 and DO11 are checked and DO1 and
            // DO10 are not.
            Assert.True(ReadsPage(typeof(ModuleMAX12OH), 88, new short[] { 0x0A05 }, 17, c =>
                Button(c, "DO0State") && !Button(c, "DO1State") && Button(c, "DO9State") && !Button(c, "DO10State") && Button(c, "DO11State")));
        }

        [Fact]
        public void ModuleMAX24IPageShowsInputsOfBothRegisters()
        {
            // These are two registers at 15 and 16. Bit 0 of the first gives DI0; bit 7 of the
            // second gives DI 16 + 7 = 23, so DI22 stays off.
            Assert.True(ReadsPage(typeof(ModuleMAX24I), 89, new short[] { 0x0001, 0x0080 }, 15, c =>
                Led(c, "DI0State") && !Led(c, "DI1State") && !Led(c, "DI22State") && Led(c, "DI23State")));
        }

        /// <summary>
        /// Find(...)[0] throws when no control has the name; a control of another type gives a null
        /// reference.
        /// </summary>
        static bool Led(Control c, string name) { return (c.Controls.Find(name, true)[0] as LED).Active; }

        static bool Button(Control c, string name) { return (c.Controls.Find(name, true)[0] as CheckBox).Checked; }

        // Starts the stand-in of the given type, writes values at start, builds the module as TcpModuleTag does and reads page 0.
        static bool ReadsPage(Type moduleType, int deviceType, short[] values, ushort start, Func<Control, bool> shown)
        {
            using (TcpStandIn standIn = new TcpStandIn(deviceType.ToString(), "5.2"))
            {
                // FC16 goes to unit 1, the same unit the module is built with below.
                Assert.True(standIn.Tcp.SendFc16(1, start, (ushort)values.Length, values), standIn.Tcp.tcpStatus);
                Module module = (Module)Activator.CreateInstance(moduleType, new object[] { (byte)1, standIn.Tcp });
                try
                {
                    Control page = module.GetControls();
                    // The page must not already show the expected state, so a pass proves the
                    // values came from the read.
                    Assert.False(shown(page));
                    module.StartReading();
                    TcpStandIn.Wait(() => !module.IsBusy, 10000);
                    return shown(page);
                }
                finally
                {
                    module.StopWorkers();
                }
            }
        }
    }
}
