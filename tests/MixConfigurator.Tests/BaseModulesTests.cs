using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MixConfigurator.Communication;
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
            Assert.True(ReadsPage(typeof(Module4I4OH), 83, new short[] { 0x0005 }, 15, c =>
                Led(c, "DI0State") && !Led(c, "DI1State") && Led(c, "DI2State") && !Led(c, "DI3State")));
        }

        [Fact]
        public void ModuleMAX12OHPageShowsTheOutputStates()
        {
            Assert.True(ReadsPage(typeof(ModuleMAX12OH), 88, new short[] { 0x0A05 }, 17, c =>
                Button(c, "DO0State") && !Button(c, "DO1State") && Button(c, "DO9State") && !Button(c, "DO10State") && Button(c, "DO11State")));
        }

        [Fact]
        public void ModuleMAX24IPageShowsInputsOfBothRegisters()
        {
            Assert.True(ReadsPage(typeof(ModuleMAX24I), 89, new short[] { 0x0001, 0x0080 }, 15, c =>
                Led(c, "DI0State") && !Led(c, "DI1State") && !Led(c, "DI22State") && Led(c, "DI23State")));
        }

        static bool Led(Control c, string name) { return (c.Controls.Find(name, true)[0] as LED).Active; }

        static bool Button(Control c, string name) { return (c.Controls.Find(name, true)[0] as CheckBox).Checked; }

        // Starts the stand-in of the given type, writes values at start, builds the module as TcpModuleTag does and reads page 0.
        static bool ReadsPage(Type moduleType, int deviceType, short[] values, ushort start, Func<Control, bool> shown)
        {
            int port = FreePort();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "MixConfigurator.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe --type {0} --tcp {1}", deviceType, port));
            psi.WorkingDirectory = root;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process standIn = Process.Start(psi))
            {
                ManualResetEvent listening = new ManualResetEvent(false);
                standIn.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
                standIn.BeginOutputReadLine();
                TCP tcp = new TCP();
                Module module = null;
                try
                {
                    Assert.True(listening.WaitOne(10000), "stand-in not listening");
                    Assert.True(tcp.Open("127.0.0.1", port, false), tcp.tcpStatus);
                    Assert.True(tcp.SendFc16(1, start, (ushort)values.Length, values), tcp.tcpStatus);
                    module = (Module)Activator.CreateInstance(moduleType, new object[] { (byte)1, tcp });
                    Control page = module.GetControls();
                    Assert.False(shown(page));
                    module.StartReading();
                    Stopwatch sw = Stopwatch.StartNew();
                    while (!shown(page) && sw.ElapsedMilliseconds < 10000)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    return shown(page);
                }
                finally
                {
                    if (module != null)
                        module.StopWorkers();
                    tcp.Close();
                    standIn.Kill();
                }
            }
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
