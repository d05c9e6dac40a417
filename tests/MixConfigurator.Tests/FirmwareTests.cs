/*
 * Tests the firmware side of the configurator against a Python HTTP server that serves a stub
 * update-server directory on loopback. Two tests go through WithUpdateServer: a startup software
 * check that must raise a popup, and a menu-driven download into the local firmware store.
 * WithUpdateServer points the UpdateServer setting at the local server and clears the store before
 * and after, so each run starts from the same state. A third test writes its own firmwares.xml
 * into the store and queries the newest-firmware lookups without any server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVMEMEX.ModulyModbus.Konfigurator;
using FCU_Updater.Helpers;
using Xunit;

namespace MixConfigurator.Tests
{
    public class FirmwareTests
    {
        /// <summary>
        /// The local firmware store under the application path; the download test expects files
        /// here and the lookup test writes firmwares.xml here.
        /// </summary>
        static readonly string Store = Path.Combine(PathHelper.AppPath, "Firmware");
        /// <summary>
        /// The files the stub server offers; their names decide what clean deletes from the store,
        /// and the download test compares them byte for byte.
        /// </summary>
        static readonly string Served = Path.Combine(TcpStandIn.Root, "stubs/update-server/eldaLio-Configurator/firmware/files");

        /// <summary>Serves stubs/update-server on loopback with the UpdateServer setting pointed at it and runs the test with an
        /// empty firmware store; afterwards the files of the update server leave the store, the popups close and the setting
        /// is restored.</summary>
        static void WithUpdateServer(Action test)
        {
            int port = TcpStandIn.NewPort();
            string setting = Properties.Settings.Default.UpdateServer;
            Action clean = () =>
            {
                // Only the served file names and firmwares.xml are deleted, so anything else
                // already in the store is kept.
                foreach (string file in Directory.GetFiles(Served).Select(Path.GetFileName).Concat(new[] { "firmwares.xml" }))
                    File.Delete(Path.Combine(Store, file));
                // ToList copies the open forms first, because disposing a popup removes it from
                // Application.OpenForms while the loop would still be enumerating it.
                foreach (TaskbarNotifier popup in Application.OpenForms.OfType<TaskbarNotifier>().ToList())
                    popup.Dispose();
            };
            // Cleaning before the server starts gives the test an empty store even when an earlier
            // run left files behind.
            clean();
            // The constructor returns only after the server prints Serving HTTP, so the setting
            // below never points at a port that is not answering yet; leaving the using block
            // kills the server after the final cleanup.
            using (new TcpStandIn("python3", string.Format("-u -m http.server --bind 127.0.0.1 {0} --directory {1}/stubs/update-server", port, TcpStandIn.Root), "Serving HTTP"))
            {
                Properties.Settings.Default["UpdateServer"] = "http://127.0.0.1:" + port;
                try
                {
                    test();
                }
                finally
                {
                    // Restored in finally so a failed assertion does not leave later tests pointed
                    // at a server that has been stopped.
                    Properties.Settings.Default["UpdateServer"] = setting;
                    clean();
                }
            }
        }

        // The program is started (its Main, in this domain) and its main window closed once the check's popup shows.
        [Fact]
        public void SoftwareCheckAtStartUpFindsTheNewerVersionAndTheNewFirmwares()
        {
            WithUpdateServer(() =>
            {
                // Stays null unless a visible popup appears within 10 seconds, and the NotNull
                // assertion then fails.
                string[] shown = null;
                Stopwatch watch = Stopwatch.StartNew();
                // A WinForms timer ticks on this thread, so it fires only while ExecuteAssembly
                // below is pumping messages.
                using (Timer poll = new Timer { Interval = 100 })
                {
                    poll.Tick += (s, e) =>
                    {
                        TaskbarNotifier popup = Application.OpenForms.OfType<TaskbarNotifier>().FirstOrDefault(f => f.Visible);
                        // Polling continues until a popup is visible or 10 seconds have passed; on
                        // timeout the main window is still closed so the program can end.
                        if (popup == null && watch.ElapsedMilliseconds < 10000) return;
                        poll.Stop();
                        if (popup != null)
                            shown = Array.ConvertAll(new[] { "title", "content" }, f => (string)typeof(TaskbarNotifier).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup));
                        foreach (MainWindow window in Application.OpenForms.OfType<MainWindow>().ToList())
                            window.Close();
                    };
                    poll.Start();
                    // Blocks until the program's Main returns, which the tick handler brings about
                    // by closing every MainWindow.
                    AppDomain.CurrentDomain.ExecuteAssembly(typeof(MainWindow).Assembly.Location);
                }
                Assert.NotNull(shown);
                Assert.Equal("New software and firmware", shown[0]);
                Assert.Contains("There are also 30 new firmwares", shown[1]);   // 32 files, MIX18 and MIX38 counted once
            });
        }

        [Fact]
        public void DownloadNewestFirmwaresStoresTheServedFiles()
        {
            WithUpdateServer(() =>
            {
                using (MainWindow window = new MainWindow())
                {
                    ((ToolStripMenuItem)window.MainMenuStrip.Items[1]).DropDownItems[0].PerformClick();   // Firmware > Download Newest Firmwares
                    // Pumps events while the status still reads Downloading firmwares..., for at
                    // most 20 seconds.
                    TcpStandIn.Wait(() => window.toolStripStatusLabel1.Text != "Downloading firmwares...", 20000);
                    Assert.Equal("Firmware store updated", window.toolStripStatusLabel1.Text);
                }
                // Every served file must have arrived in the store with identical bytes.
                foreach (string file in Directory.GetFiles(Served))
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(Store, Path.GetFileName(file))));
            });
        }

        [Fact]
        public void FirmwareStoreGivesNewestFirmwareForModuleAndNothingForUnknownModule()
        {
            // No server is involved here: the lookups read only the firmwares.xml written below.
            string store = Path.Combine(PathHelper.AppPath, "Firmware");
            Directory.CreateDirectory(store);
            string xml = Path.Combine(store, "firmwares.xml");
            File.WriteAllText(xml, "<firmwares>"
                + "<module><name>8I</name><version>5.2</version><reqversion>0.0</reqversion><url>/fw/8I_5.2.bin</url><changesurl>/fw/8I.txt</changesurl></module>"
                + "<module><name>MIX18</name><version>3.9</version><reqversion>1.0</reqversion><url>/fw/MIX18B.bin</url><changesurl>/fw/b.txt</changesurl></module>"
                + "<module><name>MIX18</name><version>5.3</version><reqversion>2.0</reqversion><url>/fw/MIX18C.bin</url><changesurl>/fw/c.txt</changesurl></module>"
                + "</firmwares>");
            try
            {
                Assert.Equal("5.2", firmwareUpdater.newestFirmwareVersionFor("8I", new Version("5.0")));
                Assert.Equal("/fw/8I_5.2.bin", firmwareUpdater.newestFirmwareFileFor("8I", new Version("1.0"), true));
                // MIX18: firmware 4.x runs on the C processor, a bootloader 1.5 is a B processor
                Assert.Equal("/fw/MIX18C.bin", firmwareUpdater.newestFirmwareFileFor("MIX18", new Version("4.2"), false));
                // With the flag true and version 1.5, the 3.9 entry (reqversion 1.0) is expected
                // rather than 5.3 (reqversion 2.0).
                Assert.Equal("3.9", firmwareUpdater.newestFirmwareVersionFor("MIX18", new Version("1.5"), true));
                Assert.Equal("/fw/MIX18B.bin", firmwareUpdater.newestFirmwareFileFor("MIX18", new Version("1.5"), true));
                // A module absent from the file yields version 0.0 and an empty file path.
                Assert.Equal("0.0", firmwareUpdater.newestFirmwareVersionFor("4TO-H", new Version("5.0")));
                Assert.Equal(string.Empty, firmwareUpdater.newestFirmwareFileFor("4TO-H", new Version("5.0"), true));
            }
            finally
            {
                // Only firmwares.xml is removed; the store directory stays.
                File.Delete(xml);
            }
        }
    }
}
