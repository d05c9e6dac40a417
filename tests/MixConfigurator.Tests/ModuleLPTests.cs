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

namespace MixConfigurator.Tests
{
    public class ModuleLPTests
    {
        // An LP built by its TcpModuleTag on the device stand-in over Modbus TCP: a read of the pages shows the
        // stand-in's registers (REFRESH_TIME written beforehand, firmware 5.2 in register 0).
        [Fact]
        public void ReadingThePagesShowsTheStandInRegisters()
        {
            int port = FreePort();
            Process standIn = StartStandIn("--type eldaLio-B-LP --version 5.2 --tcp " + port);
            try
            {
                TCP tcp = new TCP();
                Assert.True(tcp.Open("127.0.0.1", port, false), tcp.tcpStatus);
                // The stand-in's memory starts at zero; a real LP holds 1 stop bit and 8 data bits (registers 17, 18).
                Assert.True(tcp.SendFc16(1, 17, 2, new short[] { 1, 8 }));
                Assert.True(tcp.SendFc16(1, 216, 1, new short[] { 7 }));

                Module module = new TcpModuleTag(1, (short)Devices.GetDeviceId("eldaLio-B-LP"), tcp).module;
                Assert.IsType<ModuleLP>(module);
                ManualResetEvent done = new ManualResetEvent(false);
                module.OperationCompleted += (s, e) => done.Set();
                module.StartReading();
                DateTime end = DateTime.Now.AddSeconds(30);
                while (!done.WaitOne(10) && DateTime.Now < end)
                    Application.DoEvents(); // the worker shows the pages on this (UI) thread
                Assert.True(done.WaitOne(0), "read did not finish: " + module.Status);

                Control.ControlCollection controls = module.GetControls().Controls;
                Assert.Equal("7", controls.Find("REFRESH_TIME", true)[0].Text);
                Assert.Equal("5.2", controls.Find("FirmwareVersion", true)[0].Text);
                tcp.Close();
            }
            finally
            {
                if (!standIn.HasExited)
                    standIn.Kill();
            }
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static Process StartStandIn(string args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "MixConfigurator.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string exe = Path.Combine(dir, "stubs", "DeviceStandIn", "bin", "Debug", "net48", "DeviceStandIn.exe");
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            ManualResetEvent listening = new ManualResetEvent(false);
            p.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            listening.WaitOne(15000);
            return p;
        }
    }
}
