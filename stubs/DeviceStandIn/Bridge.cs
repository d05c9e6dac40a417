// Part of the device stand-in (stubs/DeviceStandIn), which stands in for one eldaLio I/O module.
// With --bridge it also stands in for the eldaLio Bridge gateway at Modbus unit 1, with the handshake that
// src/Communication/EldalioBridgeHandshake.cs performs: register 0 reads 0x7F, registers 1..8 hold the AES-128
// (zero key, zero IV, PKCS7) encryption of a random 8-byte secret, and an FC16 to registers 9..12 must carry
// the secret. The result is printed.
using System;
using System.IO;
using System.Security.Cryptography;

namespace DeviceStandIn
{
    class Bridge : Device
    {
        public const byte UNIT = 1;
        readonly byte[] secret = new byte[8];

        public Bridge() : base(0x7F, 0, "eldaLio Bridge", false, UNIT)
        {
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(secret);
            byte[] coded = Encrypt(secret);   // 16 bytes
            for (int i = 0; i < 8; i++)
                SetRegister((ushort)(1 + i), (ushort)((coded[2 * i] << 8) | coded[2 * i + 1]));
        }

        static byte[] Encrypt(byte[] plain)
        {
            using (var aes = new AesManaged())
            {
                aes.KeySize = 128; aes.Key = new byte[16]; aes.IV = new byte[16];
                aes.Mode = CipherMode.CBC; aes.Padding = PaddingMode.PKCS7;
                var ms = new MemoryStream();
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    cs.Write(plain, 0, plain.Length);
                return ms.ToArray();
            }
        }

        public override byte[] HandlePdu(byte[] pdu)
        {
            byte[] resp = base.HandlePdu(pdu);
            if (pdu.Length >= 5 && pdu[0] == 16 && resp != null && resp[0] == 16)
            {
                int start = (pdu[1] << 8) | pdu[2], count = (pdu[3] << 8) | pdu[4];
                if (start <= 9 && start + count >= 13)
                {
                    bool match = true;
                    for (int i = 0; i < 4; i++)
                    {
                        ushort v = GetRegister((ushort)(9 + i));
                        if (v != (ushort)((secret[2 * i] << 8) | secret[2 * i + 1])) match = false;
                    }
                    Log("bridge handshake: secret " + (match ? "matched" : "did NOT match"));
                }
            }
            return resp;
        }

        /// <summary>Which device answers a unit: the bridge at unit 1 (when present), else the module at its address.</summary>
        public static Device Route(byte unit, Device module, Bridge bridge)
        {
            if (bridge != null && unit == UNIT) return bridge;
            return unit == module.Address ? module : null;
        }
    }
}
