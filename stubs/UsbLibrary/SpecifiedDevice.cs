// Stands in for UsbLibrary.SpecifiedDevice of the outside USB HID component (see UsbHidPort.cs):
// report I/O on a device file. Reports are 65 bytes both ways ([0] = report id 0) and follow each
// other as a plain byte stream. A reader thread gathers whole input reports into a queue.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace UsbLibrary
{
    public class SpecifiedDevice : IDisposable
    {
        private const int ReportLength = 65;
        private readonly FileStream input;   // read by the reader thread only
        private readonly FileStream output;  // written by SendData only
        private readonly BlockingCollection<byte[]> reports = new BlockingCollection<byte[]>();
        private readonly Thread reader;
        private volatile bool closing;

        public int OutputReportLength { get { return ReportLength; } }
        public int InputReportLength { get { return ReportLength; } }

        private SpecifiedDevice(FileStream input, FileStream output)
        {
            this.input = input;
            this.output = output;
            reader = new Thread(ReadReports) { IsBackground = true, Name = "HID reports" };
            reader.Start();
        }

        /// <summary>Opens the device file at path; null when it does not open.</summary>
        public static SpecifiedDevice FindSpecifiedDevice(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            try
            {
                FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, ReportLength);
                MakeRaw(input);
                return new SpecifiedDevice(input, new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, ReportLength));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Writes one output report (shorter arrays are padded with zeros).</summary>
        public void SendData(byte[] data)
        {
            byte[] report = new byte[ReportLength];
            Array.Copy(data, report, Math.Min(data.Length, ReportLength));
            output.Write(report, 0, report.Length);
            output.Flush();
        }

        /// <summary>Next input report, or null when none comes within timeout milliseconds.</summary>
        public byte[] ReadData(int timeout)
        {
            byte[] report;
            return reports.TryTake(out report, timeout) ? report : null;
        }

        /// <summary>Drops the input reports received so far.</summary>
        public void DiscardInput()
        {
            byte[] report;
            while (reports.TryTake(out report)) { }
        }

        private void ReadReports()
        {
            byte[] report = new byte[ReportLength];
            int got = 0;
            try
            {
                while (!closing)
                {
                    int n = input.Read(report, got, ReportLength - got);
                    if (n <= 0)
                    {
                        // tty read timed out (VTIME): a half report left over is dropped, so that framing resyncs
                        got = 0;
                        continue;
                    }
                    got += n;
                    if (got == ReportLength)
                    {
                        reports.Add(report);
                        report = new byte[ReportLength];
                        got = 0;
                    }
                }
            }
            catch (Exception)
            {
                // device closed or gone
            }
        }

        public void Dispose()
        {
            closing = true;
            reader.Join(500);
            input.Dispose();
            output.Dispose();
        }

        // On a tty (the stand-in's pty) set raw mode without echo, and let read return after 0.1 s without
        // data so that the reader thread sees Dispose. A /dev/hidraw file is not a tty: nothing to do.
        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);

        private static void MakeRaw(FileStream stream)
        {
            const int ccOffset = 17, VTIME = 5, VMIN = 6; // struct termios of Linux: 4 flag words, c_line, c_cc[32]
            if (Environment.OSVersion.Platform != PlatformID.Unix)
                return;
            int fd = stream.SafeFileHandle.DangerousGetHandle().ToInt32();
            byte[] termios = new byte[256];
            if (tcgetattr(fd, termios) != 0)
                return;
            cfmakeraw(termios);
            termios[ccOffset + VTIME] = 1;
            termios[ccOffset + VMIN] = 0;
            tcsetattr(fd, 0, termios);
        }
    }
}
