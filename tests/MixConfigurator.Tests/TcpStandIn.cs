using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MixConfigurator.Communication;
using MixConfigurator.Modules;
using Xunit;
using Module = MixConfigurator.Modules.Module;
using Timer = System.Windows.Forms.Timer;

namespace MixConfigurator.Tests
{
    /// <summary>stubs/DeviceStandIn serving Modbus TCP on a loopback port, and a TCP link to it; or any program on loopback.</summary>
    internal sealed class TcpStandIn : IDisposable
    {
        private static int nextPort = 15020 + Process.GetCurrentProcess().Id % 1000 * 20;
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        private static readonly string Exe = Path.Combine(Root, "stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe");
        private readonly Process process;
        public readonly TCP Tcp = new TCP();
        public readonly int Port;
        /// <summary>The lines the program printed so far (the stand-in: one per served request).</summary>
        public readonly List<string> Lines = new List<string>();

        public TcpStandIn(string type, string version) : this(NewPort(), type, version) { }

        private TcpStandIn(int port, string type, string version)
            : this("mono", string.Format("{0} --type {1} --version {2} --tcp {3}", Exe, type, version, port), "tcp listening")
        {
            Port = port;
            Assert.True(Tcp.Open("127.0.0.1", port, false), Tcp.tcpStatus);
        }

        /// <summary>Stores a register value in the stand-in (FC16) before the module reads it.</summary>
        public void Set(ushort address, short value)
        {
            Assert.True(Tcp.SendFc16(1, address, 1, new short[] { value }), Tcp.tcpStatus);
        }

        /// <summary>Starts stubs/DeviceStandIn with the arguments and waits until it prints ready.</summary>
        public static TcpStandIn Start(string arguments, string ready)
        {
            return new TcpStandIn("mono", Exe + " " + arguments, ready);
        }

        /// <summary>Starts a program and waits until it prints a line containing ready (its output is dropped); Dispose ends it.</summary>
        public TcpStandIn(string file, string arguments, string ready)
        {
            process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            ManualResetEvent started = new ManualResetEvent(false);
            DataReceivedEventHandler read = (s, e) => { if (e.Data != null && e.Data.Contains(ready)) started.Set(); };
            process.OutputDataReceived += read;
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Lines) Lines.Add(e.Data); };
            process.ErrorDataReceived += read;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!started.WaitOne(10000))
            {
                Dispose();
                throw new Exception(file + " " + arguments + " did not start");
            }
        }

        /// <summary>A loopback port of this test run (derived from the process id).</summary>
        public static int NewPort()
        {
            return Interlocked.Increment(ref nextPort);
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

        /// <summary>Runs the action, closing each message box it shows (or pressing its answer button); returns the caption of the last one.</summary>
        public static string ClosingMessageBoxes(Action action, string answer = null)
        {
            string shown = null;
            using (Timer closer = new Timer { Interval = 100 })
            {
                closer.Tick += (s, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainWindow));
                    if (box != null)
                    {
                        shown = box.Text;
                        Button button = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == answer);
                        if (button != null) button.PerformClick();
                        else box.Close();
                    }
                };
                closer.Start();
                action();
            }
            return shown;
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

        /// <summary>Raises the control's event through its On… method (OnClick, OnEnter, …), as a user's action does.</summary>
        public static void Raise(Control control, string onEvent)
        {
            control.GetType().GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>Enters the box, sets its text and leaves it, as a user typing into it does.</summary>
        public static void Type(TextBox box, string text)
        {
            Raise(box, "OnEnter");
            box.Text = text;
            Raise(box, "OnLeave");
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
