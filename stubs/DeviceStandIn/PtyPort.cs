// Part of the device stand-in (stubs/DeviceStandIn), which stands in for one eldaLio I/O module.
// One end of a socat pty pair (stubs/serial/pty-pair.sh), which stands in for the serial / USB cable.
// Opened with plain FileStreams (socat has made the pty raw, echo off), one for reading and one for writing;
// a thread reads and hands each chunk to the link, with the time it arrived.
using System;
using System.IO;
using System.Threading;

namespace DeviceStandIn
{
    class PtyPort
    {
        readonly string path;
        FileStream input, output;

        public PtyPort(string path) { this.path = path; }

        public void Open()
        {
            input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        }

        /// <summary>Starts the reader thread: onData(buffer, count) per chunk.</summary>
        public void StartReading(Action<byte[], int> onData, string label)
        {
            var t = new Thread(() =>
            {
                byte[] buf = new byte[4096];
                bool told = false;   // a closed pty (socat gone) is reported once, then polled slowly
                while (true)
                {
                    int n;
                    try { n = input.Read(buf, 0, buf.Length); }
                    catch (IOException e)
                    {
                        if (!told) Device.Log(label + " read error (pty closed?): " + e.Message);
                        told = true; Thread.Sleep(200); continue;
                    }
                    if (n <= 0) { Thread.Sleep(200); continue; }
                    told = false;
                    onData(buf, n);
                }
            }) { IsBackground = true };
            t.Start();
        }

        public void Write(byte[] data)
        {
            lock (output) { output.Write(data, 0, data.Length); output.Flush(); }
        }
    }
}
