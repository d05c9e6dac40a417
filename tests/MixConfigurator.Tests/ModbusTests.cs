using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using MixConfigurator.Communication;
using Xunit;

namespace MixConfigurator.Tests
{
    /// <summary>A socat pty pair, optionally with the device stand-in serving one end (needs LD_PRELOAD of the serial shim, tests/run.sh).</summary>
    internal sealed class PtyPair : IDisposable
    {
        /// <summary>
        /// Paths of the two links socat creates; the test process id in the names keeps runs of
        /// separate processes apart.
        /// </summary>
        public readonly string Near, Far;
        private readonly Process socat;
        private Process standIn;
        /// <summary>
        /// Filled by a background reader thread, so each access locks it.
        /// </summary>
        public readonly List<string> StandInLog = new List<string>();

        public PtyPair(string name)
        {
            Near = "/tmp/tty" + name + Process.GetCurrentProcess().Id + "a";
            Far = "/tmp/tty" + name + Process.GetCurrentProcess().Id + "b";
            socat = Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", Near, Far));
            // Returns once both links exist, or after 10 seconds; a timeout is not reported here.
            Wait(() => File.Exists(Near) && File.Exists(Far));
        }

        /// <summary>Starts stubs/DeviceStandIn on the far end with the given arguments (the link option comes last).</summary>
        public void StartStandIn(string arguments)
        {
            // The directory five levels above the test output directory is taken as the repository
            // root.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            standIn = Start("mono", string.Format("{0} {1} {2}", Path.Combine(root, "stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe"), arguments, Far), true);
            // The thread keeps this local reference, so it goes on reading the same process
            // whatever the field later holds.
            Process p = standIn;
            new Thread(() =>
            {
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    Console.WriteLine(line);
                    lock (StandInLog) StandInLog.Add(line);
                }
            }) { IsBackground = true }.Start();
        }

        public bool StandInPrinted(string text)
        {
            lock (StandInLog) return StandInLog.Exists(line => line.Contains(text));
        }

        public static void Wait(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Checks every 100 ms and gives up silently after 10 seconds; callers assert
            // afterwards.
            while (!done() && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(100);
        }

        /// <summary>Starts socat, or the stand-in (its output read; it keeps the serial shim, which its MS/TP link needs).</summary>
        private static Process Start(string file, string arguments, bool standIn = false)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = standIn };
            // socat runs without the preloaded shim from the test environment.
            if (!standIn) info.EnvironmentVariables.Remove("LD_PRELOAD");
            return Process.Start(info);
        }

        public void Dispose()
        {
            foreach (Process p in new[] { standIn, socat })
                if (p != null && !p.HasExited)
                    p.Kill();
            File.Delete(Near);   // socat, killed, leaves its links
            File.Delete(Far);
        }
    }

    public class ModbusTests
    {
        [Fact]
        public void ReadsAndWritesRegistersOfTheStandInOverRtu()
        {
            using (PtyPair pty = new PtyPair("MbRtu"))
            {
                pty.StartStandIn("--type eldaLio-B-8I --version 5.2 --address 7 --rtu");
                Modbus mb = new Modbus();
                Assert.True(mb.Open(pty.Near, 19200, Parity.None, 8, System.IO.Ports.StopBits.One), mb.modbusStatus);
                short[] values = new short[2];
                PtyPair.Wait(() => mb.SendFc3(7, 0, 1, ref values));
                // Register 0 must hold 52 in its high byte and 81 in its low byte: (52 << 8) | 81
                // = 13393.
                Assert.Equal((52 << 8) | 81, values[0]);

                // Two registers from 300 are written with FC16 and read back with FC3; -5 must
                // round-trip as a signed 16-bit value.
                Assert.True(mb.SendFc16(7, 300, 2, new short[] { 1234, -5 }), mb.modbusStatus);
                Assert.True(mb.SendFc3(7, 300, 2, ref values), mb.modbusStatus);
                Assert.Equal(new short[] { 1234, -5 }, values);

                // past the end of the register space: exception response 2
                Assert.False(mb.SendFc3(7, 0xFFFF, 2, ref values));
                Assert.Equal("Response error: exception 2", mb.modbusStatus);
                mb.Close();
            }
        }

        // A fake peer answers two reads of register 0 with 0x1234: first with the right CRC, then with a corrupted one.
        [Fact]
        public void CorruptedCrcFailsTheRead()
        {
            using (PtyPair pty = new PtyPair("MbCrc"))
            {
                Thread peer = new Thread(() =>
                {
                    // The same pty is opened twice, once to read and once to write, with
                    // FileShare.ReadWrite so the second open is allowed.
                    using (FileStream input = new FileStream(pty.Far, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (FileStream output = new FileStream(pty.Far, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    {
                        for (int corrupt = 0; corrupt < 2; corrupt++)
                        {
                            byte[] request = new byte[8];
                            // Read may return fewer bytes than asked for, so the loop gathers the
                            // full 8-byte request before answering.
                            for (int got = 0; got < 8; )
                                got += input.Read(request, got, 8 - got);
                            // An FC3 reply made of the request's address, function 3, byte count
                            // 2, the value bytes 0x12 and 0x34, and two CRC bytes filled in below.
                            byte[] response = { request[0], 3, 2, 0x12, 0x34, 0, 0 };
                            // XOR with 0 leaves the first reply's CRC intact; XOR with 1 flips the
                            // lowest bit of the second.
                            ushort crc = (ushort)(Modbus.Crc16(response, 5) ^ corrupt);
                            // The CRC is sent low byte first.
                            response[5] = (byte)crc;
                            response[6] = (byte)(crc >> 8);
                            output.Write(response, 0, response.Length);
                            output.Flush();
                        }
                    }
                });
                peer.Start();
                Modbus mb = new Modbus();
                Assert.True(mb.Open(pty.Near, 9600, Parity.None, 8, System.IO.Ports.StopBits.One), mb.modbusStatus);
                short[] values = new short[1];

                Assert.True(mb.SendFc3(1, 0, 1, ref values), mb.modbusStatus);
                Assert.Equal(0x1234, values[0]);
                Assert.False(mb.SendFc3(1, 0, 1, ref values));
                Assert.Equal("Response error: wrong CRC", mb.modbusStatus);
                mb.Close();
                // Waits at most 5 seconds, so a peer stuck on a read cannot hang the test.
                peer.Join(5000);
            }
        }
    }
}
