using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FCU_Updater.Helpers;
using MixConfigurator.Modules;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace MixConfigurator.Tests
{
    /// <summary>BACnet/IP and MS/TP through the main window, against stubs/DeviceStandIn.</summary>
    public class BacnetTests
    {
        /// <summary>Connects a main window on the link (port: the UDP port or the serial port), runs join (if given) once it is
        /// connected, runs the test on the first device it lists and closes the window, which disconnects.</summary>
        static void Connected(string link, string port, Action<MainWindow, ModuleTag> test, Action join = null)
        {
            using (MainWindow window = new MainWindow())
            {
                try
                {
                    Assert.NotEqual(IntPtr.Zero, window.Handle);   // made by Show in the program; the I-Am answers are shown through it
                    window.linkComboBox.SelectedItem = link;
                    window.ipPortTextBox.Text = port;
                    ((TextBox)typeof(MainWindow).GetField("portTextBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window)).Text = port;
                    window.Connect();
                    join?.Invoke();
                    TcpStandIn.Wait(() => window.deviceList.Items.Count > 0, 10000);
                    test(window, (ModuleTag)window.deviceList.Items[0]);
                }
                finally
                {
                    window.Close();
                }
            }
        }

        /// <summary>The same on BACnet/IP, against the stand-in started with the arguments on a UDP port of its own.</summary>
        static void ConnectedOverIp(string standIn, Action<MainWindow, ModuleTag> test)
        {
            int port = TcpStandIn.NewPort();
            using (TcpStandIn.Start(standIn + " --bacnet-ip " + port, "BACnet IP: device"))
                Connected("BACnet/IP", port.ToString(), test);
        }

        /// <summary>Opens the device's page as a click in the list does and waits for its read.</summary>
        static void Open(MainWindow window, ModuleTag tag)
        {
            window.deviceList.SelectedItem = tag;
            TcpStandIn.Wait(() => !tag.module.IsBusy, 20000);
            Assert.Equal("Read successful", tag.module.Status);
        }

        [Fact]
        public void BacnetIpConnectListsTheDeviceAndItsPageReadsIt()
        {
            ConnectedOverIp("--type TP --version 4.7 --device-id 4711", (window, tag) =>
            {
                Assert.Equal("TP (4711:127.0.0.1)", tag.ToString());
                Open(window, tag);
                Assert.Equal("4.7", TcpStandIn.Find(tag.module, "deviceFirmwareVersionLabel").Text);

                // a write leaves the baud rate that the page shows a tenth of (3840) as the device holds it
                tag.module.WriteToDevice();
                TcpStandIn.Wait(() => !tag.module.IsBusy, 20000);
                Assert.Equal("38400", TcpStandIn.Find(tag.module, "rs485ActualBaudrateTextBox").Text);

                // an IP address this computer does not have: the error is shown and written to the error log
                string log = Path.Combine(PathHelper.AppPath, "Firmware/logFile.txt");
                File.Delete(log);
                window.ipTextBox.Text = "192.0.2.1";
                Assert.Equal("Connection", TcpStandIn.ClosingMessageBoxes(window.Connect));
                Assert.Contains(window.toolStripStatusLabel1.Text, File.ReadAllText(log));
            });
        }

        [Fact]
        public void FcuPageOverBacnetIpPreparesReloadSettings()
        {
            ConnectedOverIp("--type eldaLio-B-FCU", (window, tag) =>
            {
                Open(window, tag);
                ((ModuleFCU)tag.module).prepare_reload();
            });
        }

        [Fact]
        public void MstpConnectListsTheDeviceAndItsPageReadsIt()
        {
            // The device joins the line after the window, at MAC 0: its I-Am comes once the window (MAC 1, its own device id) has
            // polled it into the token ring, which it closes by polling MAC 1 first; so the window's model read is answered at once.
            using (PtyPair pty = new PtyPair("Mstp"))
                Connected("BACnet MS/TP", pty.Near, (window, tag) =>
                {
                    Assert.Equal("8I (826000:0)", tag.ToString());
                    Open(window, tag);
                    Assert.Equal("38400", TcpStandIn.Find(tag.module, "baudrateBacnet").Text);
                }, () => pty.StartStandIn("--type eldaLio-B-8I --version 5.6 --mac 0 --mstp"));
        }

        [Fact]
        public void Module4TOHTakesPwm01HzAndAFractionalCovIncrement()
        {
            ConnectedOverIp("--type eldaLio-B-4TO-H-IP --version 5.6", (window, tag) =>
            {
                Open(window, tag);
                using (Timer picker = new Timer { Interval = 10 })      // picks "PWM 0.1Hz" before the OK is pressed
                {
                    picker.Tick += (s, e) => { foreach (AOConfig dialog in Application.OpenForms.OfType<AOConfig>()) dialog.comboBox1.SelectedIndex = 3; };
                    picker.Start();
                    TcpStandIn.ClosingMessageBoxes(() => TcpStandIn.Raise(TcpStandIn.Find(tag.module, "AO0Cfg"), "OnClick"), "OK");
                }
                Assert.Equal("PWM 0.1Hz", TcpStandIn.Find(tag.module, "AO0CfgLbl").Text);

                // the COV increment is a REAL: 0.5 reaches the device and is read back as such
                TcpStandIn.Type((TextBox)TcpStandIn.Find(tag.module, "ACI1"), "0.5");
                tag.module.WriteToDevice();
                TcpStandIn.Wait(() => !tag.module.IsBusy, 20000);
                tag.module.StartReading();
                TcpStandIn.Wait(() => !tag.module.IsBusy, 20000);
                Assert.Equal("0.5", TcpStandIn.Find(tag.module, "ACI1").Text);

                // and so it is in a configuration file loaded and written
                string path = Path.GetTempFileName();
                try
                {
                    tag.module.SaveToFile(path);
                    TcpStandIn.Type((TextBox)TcpStandIn.Find(tag.module, "ACI1"), "2");
                    tag.module.LoadFromFile(path);
                    tag.module.WriteToDevice();
                    TcpStandIn.Wait(() => !tag.module.IsBusy, 20000);
                    Assert.Equal("0.5", TcpStandIn.Find(tag.module, "ACI1").Text);
                }
                finally { File.Delete(path); }
            });
        }

        [Fact]
        public void ChangedBacnetIdIsTheDevicesNewId()
        {
            ConnectedOverIp("--type TP --device-id 4711", (window, tag) =>
            {
                Open(window, tag);
                Assert.True(window.ChangeDeviceBacnetId(true, 4712));
                TcpStandIn.Wait(() => window.deviceList.Items.Count > 0, 10000);
                Assert.Equal("TP (4712:127.0.0.1)", window.deviceList.Items[0].ToString());
            });
        }
    }
}
