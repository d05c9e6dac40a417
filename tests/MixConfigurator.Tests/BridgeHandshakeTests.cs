/*
 * Checks that TCP.Open unlocks an eldaLio Bridge. A thread on a loopback listener plays the Bridge
 * and records the block written to it, and the test passes only if that block equals the plain
 * bytes it handed out AES-coded. Close ends the peer's read loop, so its record is complete after
 * Join.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using MixConfigurator.Communication;
using Xunit;

namespace MixConfigurator.Tests
{
    public class BridgeHandshakeTests
    {
        // A loopback eldaLio Bridge: unit 1 answers 0x7F at register 0, a coded block at 1..8, and takes the decoded block at 9..12.
        [Fact]
        public void OpenUnlocksTheBridgeWithTheDecodedRegisters()
        {
            byte[] secret = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] coded;
            using (AesManaged aes = new AesManaged { KeySize = 128, Key = new byte[16], IV = new byte[16] })
            {
                // AesManaged defaults to CBC with PKCS7 padding, so the 8 secret bytes become one
                // 16-byte block, which fills the 8 registers at 1..8.
                coded = aes.CreateEncryptor().TransformFinalBlock(secret, 0, secret.Length);
            }
            byte[] written = null;
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread peer = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream s = client.GetStream();
                    byte[] req = new byte[260];
                    int n;
                    while ((n = s.Read(req, 0, req.Length)) > 0)
                    {
                        // The offsets follow Modbus TCP: the unit is at 6, the function at 7, and
                        // start and count are big-endian at 8..11; a write's data follows its byte
                        // count at 13.
                        int start = (req[8] << 8) | req[9], count = (req[10] << 8) | req[11];
                        byte[] pdu;
                        if (req[7] == 3)
                        {
                            pdu = new byte[2 + count * 2];
                            pdu[0] = 3; pdu[1] = (byte)(count * 2);
                            // Register 0 reads as 0x007F, since Modbus sends the high byte first.
                            if (start == 0) pdu[3] = 0x7F;
                            else Array.Copy(coded, 0, pdu, 2, 16);
                        }
                        else
                        {
                            written = new byte[count * 2];
                            Array.Copy(req, 13, written, 0, written.Length);
                            pdu = new byte[] { 16, req[8], req[9], req[10], req[11] };
                        }
                        byte[] resp = new byte[7 + pdu.Length];
                        // The reply keeps the transaction id, and byte 5 gives the length after
                        // the header's first six bytes, which is the unit byte plus the PDU.
                        resp[0] = req[0]; resp[1] = req[1]; resp[5] = (byte)(pdu.Length + 1); resp[6] = req[6];
                        pdu.CopyTo(resp, 7);
                        s.Write(resp, 0, resp.Length);
                    }
                }
            });
            peer.Start();

            TCP tcp = new TCP();
            Assert.True(tcp.Open("127.0.0.1", port), tcp.tcpStatus);
            tcp.Close();
            peer.Join(5000);
            listener.Stop();

            Assert.Equal(secret, written);
        }
    }
}
