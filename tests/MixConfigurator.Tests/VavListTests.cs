using System;
using System.Diagnostics;
using System.IO;
using System.IO.BACnet;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MixConfigurator.Modules;
using MixConfigurator.Settings;
using Xunit;

namespace MixConfigurator.Tests
{
    public class VavListTests
    {
        /// <summary>Sends Who-Is on a loopback BACnet/IP port and returns the first device that answers.</summary>
        static BacNode Discover(BacnetClient client, string model)
        {
            BacNode node = null;
            ManualResetEvent found = new ManualResetEvent(false);
            // The handler builds a node from the answering address and device id, and tags it with
            // the given model name.
            client.OnIam += (s, adr, id, maxApdu, seg, vendor) => { node = new BacNode(adr, id) { deviceName = model }; found.Set(); };
            client.Start();
            // Up to 50 Who-Is requests, 200 ms apart (about 10 seconds), stopping as soon as an
            // I-Am sets the event.
            for (int i = 0; i < 50 && !found.WaitOne(200); i++) client.WhoIs();
            Assert.NotNull(node);
            return node;
        }

        [Fact]
        public void ModeAndSettingParameterReachTheStandInsObjects()
        {
            // The port spreads over 47900 to 47949 by process id, e.g. pid 1234 gives 47934,
            // staying clear of the 47960 used by the other test.
            int port = 47900 + Process.GetCurrentProcess().Id % 50;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe");
            using (Process standIn = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --type VAV14 --bacnet-ip " + port) { UseShellExecute = false, RedirectStandardOutput = true }))
            using (BacnetClient client = new BacnetClient(new BacnetIpUdpProtocolTransport(port, "127.0.0.1")))
            {
                try
                {
                    BacNode node = Discover(client, "VAV14");
                    // Both modules share one node and client and differ only by the number passed
                    // (1 and 2).
                    ModuleVAV14 vav = new ModuleVAV14(node, client, 1);
                    vav.SetMode(Module.DamperCommand.DAMPER_COMMAND_SET_FLOW, 250f);
                    Assert.True(vav.SetSettingParameter(SettingsParameters.KFactor, 12.5f));

                    // The mode set with DAMPER_COMMAND_SET_FLOW must read back as "User flow", and
                    // its 250 as the SetFlow parameter.
                    Assert.Equal("User flow", vav.GetMode());
                    Assert.Equal(250f, vav.GetSettingParameter(SettingsParameters.SetFlow));
                    Assert.Equal(12.5f, vav.GetSettingParameter(SettingsParameters.KFactor));

                    // the list sorted by a column: ticking a row selects the device shown in that row
                    ModuleVAV14 second = new ModuleVAV14(node, client, 2);
                    using (VavListWindow window = new VavListWindow(new System.Collections.Generic.List<IListable> { vav, second }))
                    {
                        window.RefreshRows();
                        // The grid is a private field, so reflection is needed to sort it and tick
                        // a cell as a user would.
                        DataGridView grid = (DataGridView)typeof(VavListWindow).GetField("grid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
                        // After the descending sort, row 0 is expected to hold the second module,
                        // so ticking must follow the row's device rather than its original list
                        // position.
                        grid.Sort(grid.Columns["Position"], System.ComponentModel.ListSortDirection.Descending);
                        grid.Rows[0].Cells["Selected"].Value = true;
                        Assert.True(second.IsChecked());
                        Assert.False(vav.IsChecked());
                    }
                }
                finally
                {
                    standIn.Kill();
                }
            }
        }

        [Fact]
        public void AnErrorAnswerIsShownNotSwallowed()
        {
            // A device that refuses every write.
            using (BacnetClient device = new BacnetClient(new BacnetIpUdpProtocolTransport(47960, "127.0.0.1")))
            using (BacnetClient client = new BacnetClient(new BacnetIpUdpProtocolTransport(47960, "127.0.0.1")))
            {
                // The device answers Who-Is with an I-Am for id 4712 and rejects every
                // WriteProperty with write-access-denied.
                device.OnWhoIs += (s, adr, lo, hi) => s.Iam(4712);
                device.OnWritePropertyRequest += (s, adr, id, obj, prop, idx, values, prio) =>
                    s.ErrorResponse(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, id, BacnetErrorClasses.ERROR_CLASS_PROPERTY, BacnetErrorCodes.ERROR_CODE_WRITE_ACCESS_DENIED);
                device.Start();
                ModuleVAV14 vav = new ModuleVAV14(Discover(client, "VAV14"), client, 1);
                // Checking the module makes ForChecked include it.
                vav.SetChecked(true);

                // A direct call must throw, and the message must carry the BACnet error class and
                // code.
                Exception e = Assert.Throws<Exception>(() => vav.SetMeasuredFlow(100f));
                Assert.Equal("Error from device: ERROR_CLASS_PROPERTY - ERROR_CODE_WRITE_ACCESS_DENIED", e.Message);

                string shown = null;
                using (VavListWindow window = new VavListWindow(new System.Collections.Generic.List<IListable> { vav }))
                {
                    // The WinForms timer ticks while the box shown by ForChecked runs its message
                    // loop. It records the box title and closes it so the call can return.
                    System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
                    closer.Tick += (s, a) =>
                    {
                        // The list window and main window are excluded, so only the error box is
                        // matched.
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is VavListWindow) && !(f is MainWindow));
                        if (box != null) { shown = box.Text; box.Close(); }
                    };
                    closer.Start();
                    window.ForChecked(d => d.SetMeasuredFlow(100f));
                    closer.Stop();
                }
                // The title "VAV list" shows the error reached the user rather than being
                // swallowed.
                Assert.Equal("VAV list", shown);
            }
        }
    }
}
