using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Threading;

namespace MixConfigurator.Communication
{
    /* This class handles the secure handshake procedure between MixConfigurator and eldaLio Bridge gateway

        Protocol used:

            1. eldaLio bridge gateway is identified with FC3 reading register 0x0000 (length 1),
               the response must contain a single 0x7F

            2. Coded information is read with FC3 (register 0x0001, length 0x0008)

            3. The response is decrypted with AES 128, IV = 0x000... by default

            4. The decrypted information is written back with FC16 to registers 0x0009 - 0x000C (4 registers)
     */

    static class EldalioBridgeHandshake
    {
        private static readonly byte[] sharedKey = new byte[]{ 
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        private const byte BRIDGE_MAC_ADDRESS = 0x01;

        /// <summary>
        /// Connects to unit 1 only. A device that does not answer as the bridge is left alone, so
        /// other devices open without a handshake.
        /// </summary>
        public static void Perform(TCP modbus)
        {
            if (!IsDeviceEldalioBridge(modbus, BRIDGE_MAC_ADDRESS))
                return;

            byte[] codedMessage;

            // The four steps must run in this order. The registers written back are derived from
            // the coded block just read.
            AskForCodedRegisters(modbus, BRIDGE_MAC_ADDRESS, out codedMessage);

            byte[] decodedBytes;
            DecodeEldalioBridgeMessage(codedMessage, null, out decodedBytes);

            SendDecodedRegisters(modbus, BRIDGE_MAC_ADDRESS, decodedBytes);

            // wait for a second because next request after Fc16 write is most likely to fail
            // as the FPGA decoding phase might not be complete yet
            Thread.Sleep(1000);
        }

        private static bool IsDeviceEldalioBridge(TCP modbus, byte macAddress)
        {
            try
            {
                short[] buffer = new short[1];
                modbus.SendFc3(macAddress, 0x0000, 0x0001, ref buffer);

                // Only the low byte of the register is compared. Whatever the high byte holds,
                // 0x7F in the low byte identifies the bridge.
                if (((byte)buffer[0]) == 0x7F)
                    return true; // returned 0x7F -> correct unit

                return false;
            }
            catch (Exception)
            {
                // Any failure during identification counts as "not a bridge" instead of aborting
                // the connection.
                return false;
            }
        }

        private static void AskForCodedRegisters(TCP modbus, byte macAddress, out byte[] codedMessage)
        {
            // get 16 bytes of data

            short[] buffer = new short[8];
            modbus.SendFc3(macAddress, 0x0001, 0x0008, ref buffer);

            List<byte> codedMessageList = new List<byte>();

            // Each register is split high byte first, so the 8 registers become the 16-byte block
            // AES decrypts. For example, 0x1234 gives 0x12 then 0x34.
            for (int i = 0; i < buffer.Length; i++)
            {
                short val = buffer[i];

                codedMessageList.Add((byte)(val >> 8));
                codedMessageList.Add((byte)val);
            }

            codedMessage = codedMessageList.ToArray();
        }

        private static void DecodeEldalioBridgeMessage(byte[] codedMessage, byte[] initializationVector, out byte[] decodedMessage)
        {
            // decode with AES 128 using defined shared key

            AesManaged aesProvider = new AesManaged();

            aesProvider.KeySize = 128;

            aesProvider.Key = sharedKey;

            // A null vector falls back to a zeroed 16-byte IV, as step 3 of the protocol
            // describes.
            aesProvider.IV = new byte[16];
            if (initializationVector != null)
                aesProvider.IV = initializationVector;

            MemoryStream decodedStream = new MemoryStream();
            CryptoStream decryptor = new CryptoStream(decodedStream, aesProvider.CreateDecryptor(), CryptoStreamMode.Write);

            decryptor.Write(codedMessage, 0, codedMessage.Length);
            // Closing flushes the final block through the decryptor and removes the default
            // padding. Reading the stream before this would return incomplete data.
            decryptor.Close();

            decodedMessage = decodedStream.ToArray();
        }

        private static void SendDecodedRegisters(TCP modbus, byte macAddress, byte[] decodedBytes)
        {
            // build register array (8 bytes to 4 registers)

            short[] decoded = new short[4];

            // Only the first 8 decrypted bytes are used, paired high byte first into the 4
            // registers written at 0x0009.
            for (int i = 0; i < 4; i++)
            {
                short val = (short)(decodedBytes[2 * i] << 8);
                // Adding the unsigned low byte to the shifted high byte rebuilds the bit pattern.
                // For example, 0xAB and 0xCD give 0xABCD, which is negative as a short.
                val += decodedBytes[2 * i + 1];

                decoded[i] = val;
            }

            // send response

            modbus.SendFc16(macAddress, 0x0009, 0x0004, decoded);
        }
    }
}
