using System;
using System.Diagnostics;
using System.IO.Ports;

namespace MixConfigurator.Communication
{
    /// <summary>
    /// Modbus RTU over a serial port. A frame is [address][PDU][CRC16 lo][CRC16 hi], the PDU being
    /// the same function code and data as TCP.cs sends after the MBAP header.
    /// </summary>
    public class Modbus
    {
        public enum StopBits { StopBits_1, StopBits_2, StopBits_1andHalf, StopBits_2andHalf }

        private SerialPort serialPort;
        public string modbusStatus;
        public byte? moduleType; // Module type.
        private const int responseTimeout = 1000; // ms until the whole response is in
        private const int frameGap = 50;          // ms of silence that ends a frame of unknown length

        public Modbus()
        {
            serialPort = new SerialPort();
        }

        /// <summary>
        /// Determine whether the serial port is open
        /// </summary>
        public bool serialPortOpen
        {
            get { return this.serialPort.IsOpen; }
        }

        #region RTU_functions
        public bool Open(string portName, int baudRate, Parity parity, int dataBits, System.IO.Ports.StopBits stopBits)
        {
            if (this.serialPort.IsOpen)
                Close();

            try
            {
                this.serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
                this.serialPort.ReadTimeout = frameGap;
                this.serialPort.WriteTimeout = responseTimeout;
                this.serialPort.Open();
            }
            catch (Exception exp)
            {
                ErrorLogger.LogErrorFile(exp.ToString());
                this.modbusStatus = "Error opening " + portName + ": " + exp.Message;
                return false;
            }
            this.modbusStatus = portName + " opened successfully";
            return true;
        }

        public bool Close()
        {
            try
            {
                if (this.serialPort.IsOpen)
                    this.serialPort.Close();
            }
            catch (Exception exp)
            {
                ErrorLogger.LogErrorFile(exp.ToString());
                this.modbusStatus = "Error closing " + serialPort.PortName + ": " + exp.Message;
                return false;
            }
            this.modbusStatus = serialPort.PortName + " closed successfully";
            return true;
        }

        /// <summary>
        /// CRC-16 of Modbus RTU (polynomial 0xA001, start 0xFFFF).
        /// </summary>
        internal static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        private void BuildMessage(byte address, byte type, ushort start, ushort registers, ref byte[] message)
        {
            // Slave address                              -1 byte
            message[0] = address;
            // Modbus function code                       -1 byte
            message[1] = type;
            // Reference number of first register to read -2 byte
            message[2] = (byte)(0xFF & (start >> 8));
            message[3] = (byte)(0xFF & (start >> 0));
            // Number of registers to read                -2 byte
            message[4] = (byte)(0xFF & (registers >> 8));
            message[5] = (byte)(0xFF & (registers >> 0));
            AddCrc(ref message);
        }

        private void BuildMessage(byte address, byte type, ref byte[] message)
        {
            message[0] = address;
            message[1] = type;
            AddCrc(ref message);
        }

        private static void AddCrc(ref byte[] message)
        {
            ushort crc = Crc16(message, message.Length - 2);
            message[message.Length - 2] = (byte)(crc & 0xFF); // Lo
            message[message.Length - 1] = (byte)(crc >> 8);   // Hi
        }

        private void SendFrame(byte[] message)
        {
            serialPort.DiscardInBuffer();
            serialPort.Write(message, 0, message.Length);
        }

        /// <summary>
        /// Reads one response frame. expectedLength is its length when the request tells it (exception
        /// responses are 5 bytes); 0 when not known, then the frame ends with a pause in the data.
        /// </summary>
        private byte[] GetResponse(int expectedLength)
        {
            byte[] buffer = new byte[256];
            int received = 0;
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < responseTimeout && received < buffer.Length)
            {
                int n;
                try
                {
                    n = serialPort.Read(buffer, received, buffer.Length - received);
                }
                catch (TimeoutException)
                {
                    n = 0;
                }
                received += n;
                if (received >= 2 && (buffer[1] & 0x80) != 0 && received >= 5)
                    break; // exception response: address, FC|0x80, code, CRC
                if (expectedLength > 0 && received >= expectedLength)
                    break;
                if (expectedLength <= 0 && n == 0 && received >= 4)
                    break; // a pause after a frame
            }
            if (received == 0)
                throw new TimeoutException("No response");
            byte[] response = new byte[received];
            Array.Copy(buffer, response, received);
            return response;
        }

        /// <summary>
        /// Checks the CRC, the address and the function code of a response; sets modbusStatus when wrong.
        /// </summary>
        private bool CheckResponse(byte[] response, byte address, byte type, int expectedLength)
        {
            if (response.Length < 4 || Crc16(response, response.Length - 2) != (ushort)(response[response.Length - 2] | (response[response.Length - 1] << 8)))
            {
                this.modbusStatus = "Response error: wrong CRC";
                return false;
            }
            if (response[0] != address)
            {
                this.modbusStatus = "Response error: wrong address " + response[0];
                return false;
            }
            if (response[1] == (type | 0x80))
            {
                this.modbusStatus = "Response error: exception " + response[2];
                return false;
            }
            if (response[1] != type || (expectedLength > 0 && response.Length != expectedLength))
            {
                this.modbusStatus = "Response error";
                return false;
            }
            return true;
        }

        private byte[] Request(byte[] message, int expectedLength, string errorText)
        {
            try
            {
                SendFrame(message);
                byte[] response = GetResponse(expectedLength);
                return CheckResponse(response, message[0], message[1], expectedLength) ? response : null;
            }
            catch (Exception e)
            {
                ErrorLogger.LogErrorFile(e.ToString());
                this.modbusStatus = errorText + e.Message;
                return null;
            }
        }

        private static string StripLineBreaks(string text)
        {
            if (text == null)
                return null;

            return text.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
        #endregion RTU_functions

        // implementation for FC3 - Read Holding Registers
        public bool SendFc3(byte address, UInt16 start, UInt16 registers, ref Int16[] values)
        {
            if (this.serialPort.IsOpen)
            {
                byte[] message = new byte[8];
                BuildMessage(address, 3, start, registers, ref message);

                //Function 3 response: address, FC, byte count, 2 * registers, CRC
                byte[] response = Request(message, 5 + 2 * registers, "Error in read event: ");
                if (response == null)
                    return false;

                //Return requested register values:
                for (int i = 0; i < registers; i++)
                {
                    values[i] = response[2 * i + 3];
                    values[i] = (Int16)(values[i] << 8);
                    values[i] += response[2 * i + 4];
                }
                modbusStatus = "Read successful";
                return true;
            }
            else
            {
                this.modbusStatus = "Serial port not open";
                return false;
            }
        }

        // implementation for FC16 - Write Multiple Registers
        public bool SendFc16(byte address, UInt16 start, UInt16 registers, Int16[] values)
        {
            if (this.serialPort.IsOpen)
            {
                //Function 16 request: address, FC, start, count, byte count, 2*registers, CRC
                byte[] message = new byte[9 + 2 * registers];
                message[6] = (byte)(registers * 2);
                //Add bytes for register values (hi byte first);
                for (int i = 0; i < registers; i++)
                {
                    message[7 + 2 * i] = (byte)(values[i] >> 8); //hi
                    message[8 + 2 * i] = (byte)values[i]; //lo
                }
                BuildMessage(address, 16, start, registers, ref message);

                //Function 16 response is fixed at 8 bytes
                if (Request(message, 8, "Error in write event: ") == null)
                    return false;

                modbusStatus = "Write successful";
                return true;
            }
            else
            {
                this.modbusStatus = "Serial port not open";
                return false;
            }
        }

        // implementation for FC90 - Factory defaults
        public bool SendFc90(byte address)
        {
            if (this.serialPort.IsOpen)
            {
                //Function 90 is a single packet
                byte[] message = new byte[4];
                BuildMessage(address, 90, ref message);

                //Function 90 response: address, FC, one byte, CRC
                if (Request(message, 5, "Error in write event: ") == null)
                    return false;

                modbusStatus = "Write successful";
                return true;
            }
            else
            {
                this.modbusStatus = "Serial port not open";
                return false;
            }
        }

        public bool SendFc100_Reset(byte address)
        {
            if (this.serialPort.IsOpen)
            {
                //Function 100 sub-function 0x00 (reload settings): address, FC, sub-function, CRC
                byte[] message = new byte[5];
                message[2] = 0x00;
                BuildMessage(address, 100, ref message);

                //Function 100 response: address, FC, one byte, CRC
                if (Request(message, 5, "Error in write event: ") == null)
                    return false;

                modbusStatus = "Write successful";
                return true;
            }
            else
            {
                this.modbusStatus = "Serial port not open";
                return false;
            }
        }

        public string FC_SFAR_CMD_CONSOLE_GET(byte address, string key)
        {
            return SendConsole(address, string.Format(".get {0}\n", StripLineBreaks(key)));
        }

        public string FC_SFAR_CMD_CONSOLE_SET(byte address, string key, string value)
        {
            return SendConsole(address, string.Format(".set {0} {1}\n", StripLineBreaks(key), StripLineBreaks(value)));
        }

        // FC115 console: the ASCII line after the FC; the reply text follows FC and one byte
        private string SendConsole(byte address, string line)
        {
            if (this.serialPort.IsOpen)
            {
                var msg = System.Text.Encoding.ASCII.GetBytes(line);
                byte[] message = new byte[msg.Length + 4];
                msg.CopyTo(message, 2);
                BuildMessage(address, 115, ref message);

                byte[] response = Request(message, 0, "Error in write event: ");
                if (response == null)
                    return null;
                if (response.Length < 5)
                {
                    this.modbusStatus = "Response error";
                    return null;
                }

                modbusStatus = "Console command successful";
                return System.Text.Encoding.Default.GetString(response, 3, response.Length - 5);
            }
            else
            {
                this.modbusStatus = "Serial port not open";
                return null;
            }
        }
    }
}
