using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MixConfigurator.Communication;
using MixConfigurator.Modules;
using Xunit;
using Module = MixConfigurator.Modules.Module;

namespace MixConfigurator.Tests
{
    /// <summary>stubs/DeviceStandIn serving Modbus TCP on a loopback port, and a TCP link to it.</summary>
    internal sealed class TcpStandIn : IDisposable
    {
        private static int nextPort = 15020 + Process.GetCurrentProcess().Id % 1000 * 20;
        private readonly Process process;
        public readonly TCP Tcp = new TCP();
        public readonly int Port;

        public TcpStandIn(string type, string version)
        {
            int port = Port = Interlocked.Increment(ref nextPort);
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            string exe = Path.Combine(root, "stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe");
            process = Process.Start(new ProcessStartInfo("mono", string.Format("{0} --type {1} --version {2} --tcp {3}", exe, type, version, port))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            Wait(() => Listening(port), 10000);
            Assert.True(Tcp.Open("127.0.0.1", port, false), Tcp.tcpStatus);
        }

        /// <summary>Stores a register value in the stand-in (FC16) before the module reads it.</summary>
        public void Set(ushort address, short value)
        {
            Assert.True(Tcp.SendFc16(1, address, 1, new short[] { value }), Tcp.tcpStatus);
        }

        private static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static void Wait(Func<bool> done, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>Builds the module of the type (and subtype) as the TCP scan does, reads every page and returns the text of
        /// the control found by name, or held in the module's field of that name.</summary>
        public string ReadAndShow(short type, string control, int subType = 0)
        {
            return ReadAndShow(type, subType, control)[0];
        }

        /// <summary>The same for several controls of one page read.</summary>
        public string[] ReadAndShow(short type, int subType, params string[] controls)
        {
            Module module = Read(type, subType);
            return Array.ConvertAll(controls, control => Find(module, control).Text);
        }

        /// <summary>The module of the type as the TCP scan builds it, every page read.</summary>
        public Module Read(short type, int subType = 0)
        {
            Module module = new TcpModuleTag(1, type, Tcp, subType, 0).module;
            Assert.NotNull(module);
            module.StartReading();
            Wait(() => !module.IsBusy, 20000);
            return module;
        }

        /// <summary>The control of the page found by name, or held in the module's field of that name.</summary>
        public static Control Find(Module module, string control)
        {
            Control[] found = module.GetControls().Controls.Find(control, true);
            if (found.Length > 0) return found[0];
            return (Control)module.GetType().GetField(control, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
        }

        /// <summary>A register value the stand-in holds.</summary>
        public short Get(ushort address)
        {
            short[] value = new short[1];
            Assert.True(Tcp.SendFc3(1, address, 1, ref value), Tcp.tcpStatus);
            return value[0];
        }

        public void Dispose()
        {
            Tcp.Close();
            if (!process.HasExited) process.Kill();
            process.Dispose();
        }
    }
}
