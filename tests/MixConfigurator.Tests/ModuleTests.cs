/*
 * These tests drive modules against stubs/DeviceStandIn, started under mono on a free loopback
 * Modbus TCP port, or against a TCP link that was never opened. Probe subclasses Module8I to reach
 * its register dictionary and its controls. Run starts a read or write on the calling thread and
 * pumps Windows Forms messages until the module raises OperationCompleted. The checks cover page
 * reads, writes of changed registers while blocked ones keep their values, the failure path, word
 * conversions for each register size, and saving and loading configuration files. Some tests use
 * TcpStandIn instead of StartDevice.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MixConfigurator.Communication;
using MixConfigurator.Modules;
using Xunit;
using Module = MixConfigurator.Modules.Module;

// WinForms under Mono (libgdiplus, pango, the X11 driver) must not be driven from two test threads at once: tests that
// build controls in parallel crash natively or leave Invoke/Post messages unpumped. So the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MixConfigurator.Tests
{
    public class ModuleTests
    {
        /// <summary>Module8I as the tags build it, with its registers in reach of the test.</summary>
        class Probe : Module8I
        {
            public Probe(byte addr, TCP tcp) : base(addr, tcp) { }
            /// <summary>
            /// Gives the test direct get and set access to a register entry by name, bypassing the
            /// page controls.
            /// </summary>
            public Reg this[string name] { get { return registers[name]; } set { registers[name] = value; } }
            public void Set(string name, object value, RegisterStatus status)
            {
                // The entry is read, changed and stored back under its name, so the change lands
                // in the dictionary whatever kind of type Reg is.
                Reg r = registers[name]; r.value = value; r.status = status; registers[name] = r;
            }
            /// <summary>
            /// Searches nested controls of the page for the first match by name; indexing [0]
            /// throws if no control has that name.
            /// </summary>
            public string Text(string control) { return GetControls().Controls.Find(control, true)[0].Text; }
        }

        /// <summary>Runs one read or write and pumps the UI thread until the module reports the end.</summary>
        static void Run(Module m, Action<Module> start)
        {
            var old = SynchronizationContext.Current;
            // With a WindowsFormsSynchronizationContext current, anything the module posts through
            // the context lands in this thread's message queue, which the loop below pumps with
            // DoEvents.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            bool done = false;
            EventHandler h = (s, e) => done = true;
            // Subscribing before start means a completion raised quickly, even inside start, is
            // still seen.
            m.OperationCompleted += h;
            try
            {
                start(m);
                var watch = Stopwatch.StartNew();
                // Polls every 5 ms and gives up after 20 s; the assert below then fails the test.
                while (!done && watch.ElapsedMilliseconds < 20000) { Application.DoEvents(); Thread.Sleep(5); }
                Assert.True(done, "the read/write did not end");
            }
            finally
            {
                // The handler is removed and the previous context restored in finally, so a failed
                // run leaves neither behind for later tests.
                m.OperationCompleted -= h;
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The device stand-in for an eldaLio-B-8I with firmware 5.2 on a loopback Modbus TCP port, and a link to it.</summary>
        static Process StartDevice(out TCP tcp)
        {
            int port = FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe");
            var device = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --type eldaLio-B-8I --version 5.2 --tcp " + port)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            tcp = new TCP();
            Assert.True(tcp.Open("127.0.0.1", port) && tcp.tcpPortOpen, tcp.tcpStatus);
            // The stand-in's memory starts at zero; a real 8I holds 1 stop bit and 8 data bits (registers 136, 137).
            Assert.True(tcp.SendFc16(1, 136, 2, new short[] { 1, 8 }), tcp.tcpStatus);
            return device;
        }

        [Fact]
        public void ReadsEveryPageOfAModuleBuiltByItsTagAndShowsIt()
        {
            TCP tcp;
            using (Process device = StartDevice(out tcp))
            {
                try
                {
                    // Unit 1 with type code 81 must make the tag build a Module8I, as the IsType
                    // check asserts.
                    Module m = new TcpModuleTag(1, 81, tcp).module;
                    Assert.IsType<Module8I>(m);
                    Run(m, x => x.StartReading());
                    Assert.Equal("Read successful", m.Status);
                    Assert.Equal("5.2", m.GetControls().Controls.Find("FirmwareVersion", true)[0].Text);
                }
                finally { tcp.Close(); device.Kill(); }
            }
        }

        [Fact]
        public void WritesChangedRegistersReadsThemBackAndLeavesBlockedOnesAlone()
        {
            TCP tcp;
            using (Process device = StartDevice(out tcp))
            {
                try
                {
                    var m = new Probe(1, tcp);
                    Run(m, x => x.StartReading());
                    // Page controls are numbered from zero and registers from one: DI1Counter
                    // shows DI2_COUNTER, and the file test below finds DI3_COUNTER in DI2Counter.
                    m.Set("DI2_COUNTER", 70000u, Module.RegisterStatus.Changed);   // u32: two registers
                    m.Set("RESPONSE_DELAY", (ushort)7, Module.RegisterStatus.Changed);
                    m.GetControls().Controls.Find("DI1Counter", true)[0].Text = "70000";
                    m.GetControls().Controls.Find("response", true)[0].Text = "7";
                    Run(m, x => x.WriteToDevice());
                    Assert.Equal("Write successful", m.Status);
                    // A successful write returns the register's status from Changed to Unblocked.
                    Assert.Equal(Module.RegisterStatus.Unblocked, m["DI2_COUNTER"].status);

                    // A Blocked register must survive the read with its local 5, while the
                    // Unblocked RESPONSE_DELAY has its local 9 replaced by the device's 7.
                    m.Set("DI2_COUNTER", 5u, Module.RegisterStatus.Blocked);      // the user is typing in it
                    m.Set("RESPONSE_DELAY", (ushort)9, Module.RegisterStatus.Unblocked);
                    Run(m, x => x.StartReading());
                    Assert.Equal(5u, m["DI2_COUNTER"].value);
                    Assert.Equal(Module.RegisterStatus.Blocked, m["DI2_COUNTER"].status);
                    Assert.Equal((ushort)7, m["RESPONSE_DELAY"].value);          // the device kept what was written
                    Assert.Equal("7", m.Text("response"));
                }
                finally { tcp.Close(); device.Kill(); }
            }
        }

        [Fact]
        public void AFailedReadIsReportedAndShowsNothing()
        {
            // The link was never opened, so the read must fail; Status then starts with "Error
            // reading" and the firmware label shows "?.?".
            var m = new Probe(1, new TCP());   // never opened
            Run(m, x => x.StartReading());
            Assert.StartsWith("Error reading", m.Status);
            Assert.Equal("?.?", m.Text("FirmwareVersion"));
        }

        [Fact]
        public void EachRegisterSizeConvertsBothWays()
        {
            short[] w = Module.ToWords(Module.RegisterSize.u32, 70000u);
            // 70000 = 1 × 65536 + 4464, so u32 yields the words {4464, 1}, low word first.
            Assert.Equal(new short[] { 4464, 1 }, w);                          // low word first
            Assert.Equal(70000u, Module.FromWords(Module.RegisterSize.u32, w));
            // ToWords takes strings and booleans as well as numbers: "-70000" round-trips through
            // s32, and true becomes the u16 value 1.
            Assert.Equal(-70000, Module.FromWords(Module.RegisterSize.s32, Module.ToWords(Module.RegisterSize.s32, "-70000")));
            Assert.Equal((ushort)65535, Module.FromWords(Module.RegisterSize.u16, Module.ToWords(Module.RegisterSize.u16, 65535)));
            Assert.Equal((short)-5, Module.FromWords(Module.RegisterSize.s16, Module.ToWords(Module.RegisterSize.s16, "-5")));
            Assert.Equal(21.5f, Module.FromWords(Module.RegisterSize.flt, Module.ToWords(Module.RegisterSize.flt, "21.5")));
            Assert.Equal("eldaLio", Module.FromWords(Module.RegisterSize.str, Module.ToWords(Module.RegisterSize.str, "eldaLio")));
            Assert.Equal((ushort)1, Module.FromWords(Module.RegisterSize.u16, Module.ToWords(Module.RegisterSize.u16, true)));
        }

        [Fact]
        public void ALoadedFileMarksWritableRegistersChangedWithTheTypesThePagesUnbox()
        {
            // GetTempFileName creates an empty file; the finally deletes it whether or not the
            // asserts pass.
            string path = Path.GetTempFileName();
            try
            {
                var saved = new Probe(1, new TCP());
                // DIi_COUNTER gets 123450 + i, so DI3_COUNTER holds 123453.
                for (int i = 1; i <= 8; i++) saved.Set("DI" + i + "_COUNTER", 123450u + (uint)i, Module.RegisterStatus.Unblocked);
                saved.Set("PARITY_BITS", (ushort)2, Module.RegisterStatus.Unblocked);
                saved.Set("MODULE_TYPE_VERSION", (ushort)0x3451, Module.RegisterStatus.Unblocked);
                saved.SaveToFile(path);

                var loaded = new Probe(1, new TCP());
                // A fresh Probe on an unopened link shows that loading a file needs no device.
                loaded.LoadFromFile(path);
                Assert.Equal(123453u, loaded["DI3_COUNTER"].value);
                Assert.Equal(2, loaded["PARITY_BITS"].value);
                Assert.Equal(Module.RegisterStatus.Changed, loaded["PARITY_BITS"].status);
                Assert.Equal((ushort)0, loaded["MODULE_TYPE_VERSION"].value);   // not kept in files
                Assert.Equal("123453", loaded.Text("DI2Counter"));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void AFileLoadedOfflineIsShownAndWrittenAndAWrongFileIsRefused()
        {
            string path = Path.GetTempFileName();
            using (var standIn = new TcpStandIn("83", "5.2"))
            {
                try
                {
                    standIn.Set(137, 8); standIn.Set(139, 77);        // DATA_BITS, RESPONSE_DELAY
                    Module page = standIn.Read(83);                   // 4I4O-H, its updateControlsWithDataFromFile is the base's
                    // The file keeps RESPONSE_DELAY 77; the device is then changed to 12 and read,
                    // so the 77 shown after loading can only come from the file.
                    page.SaveToFile(path);
                    standIn.Set(139, 12);
                    Run(page, x => x.StartReading());
                    page.LoadFromFile(path);
                    Assert.Equal("77", TcpStandIn.Find(page, "response").Text);
                    // Writing after the load must send the file's 77 back to register 139.
                    Run(page, x => x.WriteToDevice());
                    Assert.Equal(77, standIn.Get(139));

                    File.WriteAllText(path, "not a configuration");
                    // A file that is not a configuration throws InvalidDataException, and the page
                    // keeps showing 77.
                    Assert.Throws<InvalidDataException>(() => page.LoadFromFile(path));
                    Assert.Equal("77", TcpStandIn.Find(page, "response").Text);
                }
                finally { File.Delete(path); }
            }
        }

        [Fact]
        public void AFileLoadedIntoAnIpModuleKeepsDhcpOnAndLeavesTheMacAddress()
        {
            string path = Path.GetTempFileName();
            using (var standIn = new TcpStandIn("92", "7.0"))
            {
                try
                {
                    Module page = standIn.Read(92);                   // 4O-H-IP, DHCP on is "2"
                    ((CheckBox)TcpStandIn.Find(page, "DHCP")).Checked = true;
                    // DHCP is checked and written first, so the saved file holds DHCP on.
                    Run(page, x => x.WriteToDevice());
                    page.SaveToFile(path);
                    page.LoadFromFile(path);
                    Run(page, x => x.WriteToDevice());
                    Assert.EndsWith(".set DHCP 2 -> 2", standIn.Lines.FindLast(l => l.Contains(".set DHCP")));
                    Assert.DoesNotContain(standIn.Lines, l => l.Contains(".set MAC"));  // the MAC address is the device's own
                }
                finally { File.Delete(path); }
            }
        }
    }
}
