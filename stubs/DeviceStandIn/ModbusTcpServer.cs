// Part of the device stand-in (stubs/DeviceStandIn), which stands in for one eldaLio I/O module.
// Modbus TCP server on 127.0.0.1:PORT: MBAP [transaction id][protocol 0][length][unit] + PDU, as
// src/Communication/TCP.cs builds and parses it (its CheckResponse compares the MBAP length with the buffer size
// it expects, so each reply PDU has exactly the size TCP.cs expects). Clients are served one thread each.
// A unit that is not the module's address (nor the bridge's unit 1) gets exception 0x0B (gateway target failed).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    class ModbusTcpServer
    {
        readonly Device module; readonly Bridge bridge; readonly int port;

        public ModbusTcpServer(int port, Device module, Bridge bridge) { this.port = port; this.module = module; this.bridge = bridge; }

        public void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Device.Log("tcp listening on 127.0.0.1:" + port);
            var t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    var ct = new Thread(() => Serve(c)) { IsBackground = true };
                    ct.Start();
                }
            }) { IsBackground = true };
            t.Start();
        }

        static bool ReadExactly(Stream s, byte[] buf, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        void Serve(TcpClient client)
        {
            string peer = client.Client.RemoteEndPoint.ToString();
            Device.Log("tcp client connected " + peer);
            try
            {
                using (client)
                {
                    NetworkStream s = client.GetStream();
                    byte[] head = new byte[7];
                    while (ReadExactly(s, head, 7))
                    {
                        int length = (head[4] << 8) | head[5];
                        if (length < 2 || length > 260) { Device.Log("tcp bad MBAP length " + length + ", closing"); break; }
                        byte[] pdu = new byte[length - 1];
                        if (!ReadExactly(s, pdu, pdu.Length)) break;
                        byte unit = head[6];
                        Device dev = Bridge.Route(unit, module, bridge);
                        byte[] resp;
                        string what;
                        if (dev == null)
                        {
                            resp = Device.Exception(pdu[0], 0x0B);
                            what = "FC" + pdu[0] + " not my unit -> exception 11";
                        }
                        else
                        {
                            resp = dev.HandlePdu(pdu);
                            what = dev.Describe(pdu, resp);
                        }
                        Device.Log("tcp unit " + unit + " " + what);
                        if (resp == null) continue;
                        byte[] frame = new byte[7 + resp.Length];
                        frame[0] = head[0]; frame[1] = head[1];   // transaction id echoed
                        frame[4] = (byte)((resp.Length + 1) >> 8); frame[5] = (byte)(resp.Length + 1);
                        frame[6] = unit;
                        Array.Copy(resp, 0, frame, 7, resp.Length);
                        s.Write(frame, 0, frame.Length);
                        s.Flush();
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            Device.Log("tcp client closed " + peer);
        }
    }
}
