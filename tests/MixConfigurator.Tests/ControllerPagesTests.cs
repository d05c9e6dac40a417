using System;
using System.Windows.Forms;
using MixConfigurator.Modules;
using Xunit;
using Module = MixConfigurator.Modules.Module;

namespace MixConfigurator.Tests
{
    // FCU, FCU18, TP, FP and AAC20 pages read from the device stand-in over Modbus TCP, the module built as the TCP scan builds it.
    public class ControllerPagesTests
    {
        [Fact]
        public void FcuShowsTheResponseDelayOfTheDevice()
        {
            using (var standIn = new TcpStandIn("110", "5.2"))
            {
                standIn.Set(17, 1); standIn.Set(18, 8);     // STOP_BITS, DATA_BITS as a device holds them
                standIn.Set(20, 33);                        // REPLY_DELAY
                Assert.Equal("33", standIn.ReadAndShow(110, "response"));
            }
        }

        [Fact]
        public void FcuReloadSettingsWritesTheNewBaudRateBeforeTheReload()
        {
            using (var standIn = new TcpStandIn("110", "5.2"))
            {
                standIn.Set(17, 1);                         // STOP_BITS
                Module fcu = standIn.Read(110);
                TextBox baudrate = (TextBox)TcpStandIn.Find(fcu, "baudrate");
                // Type raises OnEnter and OnLeave around the text change, as a user edit does, so
                // the page takes 960 as an edited value before the click.
                TcpStandIn.Type(baudrate, "960");
                // The click asks a question while Online mode is off; pressing "Yes" on that box
                // should make the page write before it reloads.
                TcpStandIn.ClosingMessageBoxes(() => TcpStandIn.Raise(TcpStandIn.Find(fcu, "reloadSettings"), "OnClick"), "Yes");   // Online mode is off: write first
                TcpStandIn.Wait(() => !fcu.IsBusy && standIn.Lines.Exists(l => l.Contains("FC100")), 10000);
                int write = standIn.Lines.FindIndex(l => l.Contains("FC16 0x0010 x1 = 960"));
                // InRange fails if the FC16 write of 960 to register 0x0010 (16) was never logged
                // (index -1) or was logged after the FC100 request.
                Assert.InRange(write, 0, standIn.Lines.FindIndex(l => l.Contains("FC100 sub 0x00")));
            }
        }

        [Fact]
        public void Fcu18SubtypeOpensTheFcu18PageWithTheDeviceCounters()
        {
            using (var standIn = new TcpStandIn("110", "5.2"))
            {
                standIn.Set(5, 4321);                       // ERROR_FRAMES_COUNTER (low word); the data bits are the stand-in's 8
                // Only the subtype passed to the tag differs from a plain type-110 tag, and it
                // alone yields ModuleFCU18.
                Assert.IsType<ModuleFCU18>(new TcpModuleTag(1, 110, standIn.Tcp, ModuleFCU18.getSubtypeValue(), 0).module);
                Assert.Equal(new[] { "4321", "5.2" }, standIn.ReadAndShow(110, ModuleFCU18.getSubtypeValue(), "ERROR_FRAMES_COUNTER", "FirmwareVersion"));

                standIn.Set(16, 960);                       // BOUD_RATE; a user baud rate that is no number leaves it
                Module fcu18 = standIn.Read(110, ModuleFCU18.getSubtypeValue());
                // "abc" is not a number, so the write must leave register 16 at 960; Get reads it
                // back with FC3.
                TcpStandIn.Type((TextBox)TcpStandIn.Find(fcu18, "baudrate"), "abc");
                fcu18.WriteToDevice();
                TcpStandIn.Wait(() => !fcu18.IsBusy, 10000);
                Assert.Equal(960, standIn.Get(16));
            }
        }

        [Fact]
        public void TpShowsTheExitEditTimeOfTheDevice()
        {
            using (var standIn = new TcpStandIn("112", "5.2"))
            {
                standIn.Set(0xDF, 17);                      // DEVICE_EXIT_EDIT_TIME
                Assert.Equal("17", standIn.ReadAndShow(112, "deviceExitEditTimeTextBox"));
            }
        }

        [Fact]
        public void TpShowsTheDeviceSettingsAndOnlineModeWritesNoneOfThem()
        {
            using (var standIn = new TcpStandIn("112", "5.2"))
            {
                standIn.Set(0x641, 2);                      // FAN_MODE; DEVICE_CONFIGURATION (0xCC) stays 0, the page builds 9
                Module tp = standIn.Read(112);
                Assert.Equal(2, ((ComboBox)TcpStandIn.Find(tp, "fanModeComboBox")).SelectedIndex);
                ((CheckBox)TcpStandIn.Find(tp, "onlineSwitch")).Checked = true;
                TcpStandIn.Wait(() => tp.Status == "Online", 10000);   // after the round's write
                // Stopping the workers and waiting for idle ensures no online round is still
                // writing when the registers are read back.
                tp.StopWorkers();
                TcpStandIn.Wait(() => !tp.IsBusy, 10000);
                Assert.Equal(2, standIn.Get(0x641));
                Assert.Equal(0, standIn.Get(0xCC));
            }
        }

        [Fact]
        public void FpShowsTheResponseDelayOfTheDevice()
        {
            using (var standIn = new TcpStandIn("113", "5.2"))
            {
                standIn.Set(20, 45);                        // REPLY_DELAY
                Assert.Equal("45", standIn.ReadAndShow(113, "rs485ResponseDelayTextBox"));
            }
        }

        [Fact]
        public void FpPanelAndKeypadSwitchesBothReachTheDeviceConfiguration()
        {
            using (var standIn = new TcpStandIn("113", "5.2"))
            {
                Module fp = standIn.Read(113);              // DEVICE_CONFIGURATION (0xCC) 0: both switches on
                ((CheckBox)TcpStandIn.Find(fp, "devicePanelModeSwitch")).Checked = false;   // bit 11
                ((CheckBox)TcpStandIn.Find(fp, "keypadModeSwitch")).Checked = false;        // bit 12, on the keypad tab
                fp.WriteToDevice();
                TcpStandIn.Wait(() => !fp.IsBusy, 10000);
                // Unchecking sets bit 11 (0x0800) and bit 12 (0x1000): 0x0800 + 0x1000 = 0x1800,
                // or 6144.
                Assert.Equal(0x1800, standIn.Get(0xCC));
            }
        }

        [Fact]
        public void Aac20ShowsTheResponseDelayOfTheDevice()
        {
            using (var standIn = new TcpStandIn("100", "5.2"))
            {
                standIn.Set(0x88, 1); standIn.Set(0x89, 8); standIn.Set(9, 1); standIn.Set(10, 8);   // stop and data bits of both lines
                standIn.Set(0x8B, 66);                      // RESPONSE_DELAY
                Assert.Equal("66", standIn.ReadAndShow(100, "response"));
            }
        }
    }
}
