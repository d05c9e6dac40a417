// Part of the device stand-in (stubs/DeviceStandIn), which stands in for one eldaLio I/O module.
// Modbus RTU slave on a pty: frames [addr][PDU][CRC16 lo][CRC16 hi]. A frame ends when its expected length is
// reached (FC3/4/6: 8 bytes, FC16/91: 9 + bytecount), or, for the other function codes, as soon as the bytes
// so far carry a valid CRC; a silence of 3.5 characters or more (here 50 ms, to be safe on a loaded machine)
// drops what is left. Frames with a bad CRC are dropped; only the own address (and broadcast 0, without reply)
// is answered. With --bridge, unit 1 is the bridge, as on TCP.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DeviceStandIn
{
    class ModbusRtuLink
    {
        const int SILENCE_MS = 50;
        readonly PtyPort port; readonly Device module; readonly Bridge bridge; readonly string path;
        readonly List<byte> buffer = new List<byte>();
        DateTime lastByte = DateTime.MinValue;

        public ModbusRtuLink(string path, Device module, Bridge bridge)
        {
            this.path = path; this.module = module; this.bridge = bridge; port = new PtyPort(path);
        }

        public void Start()
        {
            port.Open();
            Device.Log("rtu on " + path);
            port.StartReading(OnData, "rtu");
            var t = new Thread(SilenceWatch) { IsBackground = true };
            t.Start();
        }

        void OnData(byte[] data, int n)
        {
            lock (buffer)
            {
                for (int i = 0; i < n; i++) buffer.Add(data[i]);
                lastByte = DateTime.UtcNow;
                TakeFrames();
            }
        }

        void SilenceWatch()
        {
            while (true)
            {
                Thread.Sleep(10);
                lock (buffer)
                {
                    if (buffer.Count == 0 || (DateTime.UtcNow - lastByte).TotalMilliseconds < SILENCE_MS) continue;
                    byte[] rest = buffer.ToArray();
                    buffer.Clear();
                    if (rest.Length >= 4 && CrcOk(rest, rest.Length)) Serve(rest);
                    else Device.Log("rtu dropped " + rest.Length + " bytes (bad CRC / incomplete frame)");
                }
            }
        }

        static int ExpectedLength(List<byte> b)
        {
            if (b.Count < 2) return -1;
            switch (b[1])
            {
                case 3: case 4: case 6: return 8;
                case 16: case 91: return b.Count >= 7 ? 9 + b[6] : -1;
                default: return 0;   // unknown: end by CRC or silence
            }
        }

        static bool CrcOk(byte[] f, int len)
        {
            ushort crc = Checksums.Crc16(f, 0, len - 2);
            return f[len - 2] == (byte)crc && f[len - 1] == (byte)(crc >> 8);
        }

        void TakeFrames()
        {
            while (buffer.Count >= 4)
            {
                int exp = ExpectedLength(buffer);
                if (exp < 0) return;
                if (exp > 0)
                {
                    if (buffer.Count < exp) return;
                    byte[] f = buffer.GetRange(0, exp).ToArray();
                    buffer.RemoveRange(0, exp);
                    if (CrcOk(f, f.Length)) Serve(f);
                    else Device.Log("rtu dropped frame with bad CRC (" + f.Length + " bytes)");
                    continue;
                }
                byte[] all = buffer.ToArray();
                if (!CrcOk(all, all.Length)) return;   // wait for more bytes or for silence
                buffer.Clear();
                Serve(all);
            }
        }

        void Serve(byte[] frame)
        {
            byte unit = frame[0];
            byte[] pdu = new byte[frame.Length - 3];
            Array.Copy(frame, 1, pdu, 0, pdu.Length);
            Device dev = unit == 0 ? module : Bridge.Route(unit, module, bridge);
            if (dev == null) { Device.Log("rtu unit " + unit + " FC" + pdu[0] + ": not my address, ignored"); return; }
            byte[] resp = dev.HandlePdu(pdu);
            Device.Log("rtu unit " + unit + " " + dev.Describe(pdu, resp) + (unit == 0 ? " (broadcast, no reply)" : ""));
            if (resp == null || unit == 0) return;
            byte[] outFrame = new byte[resp.Length + 3];
            outFrame[0] = unit;
            Array.Copy(resp, 0, outFrame, 1, resp.Length);
            ushort crc = Checksums.Crc16(outFrame, 0, resp.Length + 1);
            outFrame[resp.Length + 1] = (byte)crc; outFrame[resp.Length + 2] = (byte)(crc >> 8);
            port.Write(outFrame);
        }
    }
}
