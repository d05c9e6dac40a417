using System;
using UsbLibrary;

namespace MixConfigurator.Communication
{
    /// <summary>
    /// A module on USB, spoken to with HID reports through UsbLibrary.UsbHidPort.
    /// One report = 65 bytes, both directions:
    ///   [0] = report id 0, [1] = command, [2] = payload length, [3..] = payload, rest zero.
    /// Command 1: Modbus PDU (FC + data as in TCP.cs, no address, no CRC). The response report has
    ///   [1] = 1, [2] = length, [3..] = response PDU (an exception is FC|0x80, code).
    /// Command 3: start firmware upload. Command 4: firmware chunk, [2] = 32, [3..6] = offset Int32 LE,
    ///   [7..38] = data. Command 17: finish upload. These three get no response.
    /// The device file is Properties.Settings.Default.UsbDevicePath.
    /// </summary>
    public class USB
    {
        public UsbHidPort usbHidPort;
        public string usbStatus;
        public byte? moduleType;      // low byte of register 0, read at Open
        public ushort moduleSubtype;  // register 49 (SUBTYPE of LP modules), read at Open
        private const int responseTimeout = 1000;
        private const byte commandModbus = 1;
        private const int maxPayload = 62;         // 65 - report id, command, length
        private const ushort maxReadRegisters = 30;  // FC3 response: FC, byte count, 2 * 30
        private const ushort maxWriteRegisters = 28; // FC16 request: FC, start, count, byte count, 2 * 28

        public USB()
        {
            usbHidPort = new UsbHidPort();
        }

        /// <summary>
        /// Determine whether the USB device is open
        /// </summary>
        public bool usbPortOpen
        {
            get { return this.usbHidPort.SpecifiedDevice != null; }
        }

        #region USB_functions
        public bool Open()
        {
            string path = Properties.Settings.Default.UsbDevicePath;
            this.usbHidPort.DevicePath = path;
            if (!this.usbHidPort.CheckDevicePresent())
            {
                this.usbStatus = "USB device " + path + " not found";
                return false;
            }

            short[] values = new short[1];
            if (!SendFc3(0, 1, ref values))
            {
                string error = this.usbStatus;
                Close();
                this.usbStatus = "Error opening USB device " + path + ": " + error;
                return false;
            }
            this.moduleType = (byte)(values[0] & 0xFF);
            this.moduleSubtype = SendFc3(49, 1, ref values) ? (ushort)values[0] : (ushort)0;

            this.usbStatus = "USB device " + path + " opened successfully";
            return true;
        }

        public bool Close()
        {
            try
            {
                this.usbHidPort.CloseDevice();
            }
            catch (Exception exp)
            {
                ErrorLogger.LogErrorFile(exp.ToString());
                this.usbStatus = "Error closing USB device: " + exp.Message;
                return false;
            }
            this.usbStatus = "USB device closed successfully";
            return true;
        }

        private void SendReport(byte command, byte[] payload)
        {
            byte[] report = new byte[usbHidPort.SpecifiedDevice.OutputReportLength];
            report[1] = command;
            report[2] = (byte)payload.Length;
            Array.Copy(payload, 0, report, 3, payload.Length);
            usbHidPort.SpecifiedDevice.SendData(report);
        }

        /// <summary>
        /// Sends a Modbus PDU in a command-1 report and returns the response PDU, or null (usbStatus says why).
        /// </summary>
        private byte[] Request(byte[] pdu, string errorText)
        {
            if (!usbPortOpen)
            {
                this.usbStatus = "USB port not open";
                return null;
            }
            byte[] report;
            try
            {
                usbHidPort.SpecifiedDevice.DiscardInput();
                SendReport(commandModbus, pdu);
                report = usbHidPort.SpecifiedDevice.ReadData(responseTimeout);
            }
            catch (Exception e)
            {
                ErrorLogger.LogErrorFile(e.ToString());
                this.usbStatus = errorText + e.Message;
                return null;
            }
            if (report == null)
            {
                this.usbStatus = errorText + "Timeout";
                return null;
            }
            if (report[1] != commandModbus || report[2] < 1 || report[2] > maxPayload)
            {
                this.usbStatus = "Response error";
                return null;
            }
            byte[] response = new byte[report[2]];
            Array.Copy(report, 3, response, 0, response.Length);
            if (response[0] == (pdu[0] | 0x80))
            {
                this.usbStatus = "Response error: exception " + (response.Length > 1 ? response[1] : 0);
                return null;
            }
            if (response[0] != pdu[0])
            {
                this.usbStatus = "Response error";
                return null;
            }
            return response;
        }

        private static string StripLineBreaks(string text)
        {
            if (text == null)
                return null;

            return text.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
        #endregion USB_functions

        // implementation for FC3 - Read Holding Registers (in pieces that fit a report)
        public bool SendFc3(UInt16 start, UInt16 registers, ref Int16[] values)
        {
            for (int done = 0; done < registers; done += maxReadRegisters)
            {
                ushort count = (ushort)Math.Min(maxReadRegisters, registers - done);
                ushort first = (ushort)(start + done);
                byte[] pdu = { 3, (byte)(first >> 8), (byte)first, (byte)(count >> 8), (byte)count };
                byte[] response = Request(pdu, "Error in read event: ");
                if (response == null)
                    return false;
                if (response.Length != 2 + 2 * count || response[1] != 2 * count)
                {
                    this.usbStatus = "Response error";
                    return false;
                }
                for (int i = 0; i < count; i++)
                    values[done + i] = (Int16)((response[2 + 2 * i] << 8) | response[3 + 2 * i]);
            }
            usbStatus = "Read successful";
            return true;
        }

        // implementation for FC16 - Write Multiple Registers (in pieces that fit a report)
        public bool SendFc16(UInt16 start, UInt16 registers, Int16[] values)
        {
            for (int done = 0; done < registers; done += maxWriteRegisters)
            {
                ushort count = (ushort)Math.Min(maxWriteRegisters, registers - done);
                ushort first = (ushort)(start + done);
                byte[] pdu = new byte[6 + 2 * count];
                pdu[0] = 16;
                pdu[1] = (byte)(first >> 8);
                pdu[2] = (byte)first;
                pdu[3] = (byte)(count >> 8);
                pdu[4] = (byte)count;
                pdu[5] = (byte)(count * 2);
                for (int i = 0; i < count; i++)
                {
                    pdu[6 + 2 * i] = (byte)(values[done + i] >> 8); //hi
                    pdu[7 + 2 * i] = (byte)values[done + i]; //lo
                }
                if (Request(pdu, "Error in write event: ") == null)
                    return false;
            }
            usbStatus = "Write successful";
            return true;
        }

        // implementation for FC90 - Factory defaults
        public bool SendFc90()
        {
            if (Request(new byte[] { 90 }, "Error in write event: ") == null)
                return false;
            usbStatus = "Write successful";
            return true;
        }

        public bool SendFc100_Reset()
        {
            if (Request(new byte[] { 100, 0x00 }, "Error in write event: ") == null)
                return false;
            usbStatus = "Write successful";
            return true;
        }

        public string FC_SFAR_CMD_CONSOLE_GET(string key)
        {
            return SendConsole(string.Format(".get {0}\n", StripLineBreaks(key)));
        }

        public string FC_SFAR_CMD_CONSOLE_SET(string key, string value)
        {
            return SendConsole(string.Format(".set {0} {1}\n", StripLineBreaks(key), StripLineBreaks(value)));
        }

        // FC115 console: the ASCII line after the FC; the reply text follows FC and one byte
        private string SendConsole(string line)
        {
            byte[] msg = System.Text.Encoding.ASCII.GetBytes(line);
            if (msg.Length + 1 > maxPayload)
            {
                this.usbStatus = "Console command too long";
                return null;
            }
            byte[] pdu = new byte[msg.Length + 1];
            pdu[0] = 115;
            msg.CopyTo(pdu, 1);
            byte[] response = Request(pdu, "Error in write event: ");
            if (response == null)
                return null;
            if (response.Length < 2)
            {
                this.usbStatus = "Response error";
                return null;
            }
            usbStatus = "Console command successful";
            return System.Text.Encoding.Default.GetString(response, 2, response.Length - 2);
        }

        /// <summary>
        /// Reads count bytes of the registers from register address on, low byte of each register first
        /// (ReadDevice(0, 2) gives [module type, firmware version]). Throws when the device does not answer.
        /// </summary>
        public byte[] ReadDevice(ushort address, ushort count)
        {
            short[] values = new short[(count + 1) / 2];
            if (!SendFc3(address, (ushort)values.Length, ref values))
                throw new Exception(usbStatus);
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
                bytes[i] = (byte)(values[i / 2] >> (i % 2 == 0 ? 0 : 8));
            return bytes;
        }

        /// <summary>
        /// Sends a report with a bare command (3 = start firmware upload, 17 = finish); no response.
        /// </summary>
        public void SendSpecialNoResponse(byte command)
        {
            SendReport(command, new byte[0]);
        }

        /// <summary>
        /// Sends a whole output report as it is (firmware chunk, [1] = 4); no response.
        /// </summary>
        public void SendUpdateNoResponse(byte[] report)
        {
            usbHidPort.SpecifiedDevice.SendData(report);
        }
    }
}
