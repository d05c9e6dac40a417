// Part of the device stand-in (stubs/DeviceStandIn), which stands in for one eldaLio I/O module.
// USB HID link on a pty (stands in for the module's USB HID interface): a plain stream of 65-byte reports,
// [0]=report id 0, [1]=command, [2]=payload length, [3..]=payload, rest zero (see /work/contracts.md).
//   command 1: Modbus PDU -> answered with a report [1]=1, [2]=len, [3..]=response PDU
//   command 3: start firmware upload; 4: chunk [2]=32, [3..6]=offset Int32 LE, [7..38]=data; 17: finish,
//   which prints the received image's size and CRC-32 (of the bytes up to the highest offset written).
// Commands 3/4/17 are not answered.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace DeviceStandIn
{
    class UsbHidLink
    {
        public const int REPORT = 65;
        readonly PtyPort port; readonly Device device; readonly string path;
        readonly List<byte> buffer = new List<byte>();
        byte[] image = new byte[0];
        int imageSize, chunks;

        public UsbHidLink(string path, Device device) { this.path = path; this.device = device; port = new PtyPort(path); }

        public void Start()
        {
            port.Open();
            Device.Log("usb on " + path + (device.Bootloader ? " (bootloader)" : ""));
            port.StartReading(OnData, "usb");
        }

        void OnData(byte[] data, int n)
        {
            lock (buffer)
            {
                for (int i = 0; i < n; i++) buffer.Add(data[i]);
                while (buffer.Count >= REPORT)
                {
                    byte[] report = buffer.GetRange(0, REPORT).ToArray();
                    buffer.RemoveRange(0, REPORT);
                    Handle(report);
                }
            }
        }

        void Handle(byte[] r)
        {
            switch (r[1])
            {
                case 1:
                    {
                        int len = Math.Min((int)r[2], REPORT - 3);
                        byte[] pdu = new byte[len];
                        Array.Copy(r, 3, pdu, 0, len);
                        byte[] resp = device.HandlePdu(pdu);
                        if (resp != null && resp.Length > REPORT - 3) resp = Device.Exception(pdu[0], 3);  // does not fit a report
                        Device.Log("usb " + device.Describe(pdu, resp));
                        if (resp == null) return;
                        byte[] o = new byte[REPORT];
                        o[1] = 1; o[2] = (byte)resp.Length;
                        Array.Copy(resp, 0, o, 3, resp.Length);
                        port.Write(o);
                        return;
                    }
                case 3:
                    image = new byte[0]; imageSize = 0; chunks = 0;
                    Device.Log("usb upload start" + (device.Bootloader ? "" : " (not in bootloader mode)"));
                    return;
                case 4:
                    {
                        int len = Math.Min((int)r[2], REPORT - 7);
                        int offset = BitConverter.ToInt32(r, 3);
                        if (offset < 0 || offset > 16 * 1024 * 1024) { Device.Log("usb chunk with bad offset " + offset + ", dropped"); return; }
                        if (offset + len > image.Length) Array.Resize(ref image, Math.Max(offset + len, image.Length * 2));
                        Array.Copy(r, 7, image, offset, len);
                        imageSize = Math.Max(imageSize, offset + len);
                        chunks++;
                        Device.Log(string.Format("usb chunk @0x{0:X4} x{1}", offset, len));
                        return;
                    }
                case 17:
                    {
                        byte[] img = new byte[imageSize];
                        Array.Copy(image, img, imageSize);
                        string sha;
                        using (var h = SHA256.Create()) sha = BitConverter.ToString(h.ComputeHash(img)).Replace("-", "").ToLowerInvariant();
                        int trimmed = imageSize;
                        while (trimmed > 0 && img[trimmed - 1] == 0) trimmed--;   // BootloaderModule pads to 256 with zeros
                        Device.Log(string.Format("upload done: {0} bytes crc32 {1:x8} sha256 {2} ({3} chunks; without trailing zero bytes: {4} bytes crc32 {5:x8})",
                            imageSize, Checksums.Crc32(img, imageSize), sha, chunks, trimmed, Checksums.Crc32(img, trimmed)));
                        return;
                    }
                default:
                    Device.Log("usb unknown command " + r[1] + ", ignored");
                    return;
            }
        }
    }
}
