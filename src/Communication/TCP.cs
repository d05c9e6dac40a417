/*
 * Sends Modbus TCP requests, including several device-specific function codes, over one TcpClient
 * and parses the replies. Open connects with a one-second limit and by default runs
 * EldalioBridgeHandshake, which makes its own FC3 and FC16 calls through this object. Most request
 * methods follow one path: fill a byte array, let BuildMessage write the header with the next
 * transaction id, pass it to SendFrame, which discards stale input before sending, then let
 * GetResponse wait for the reply carrying that id and CheckResponse test its length and exception
 * flag. Results come back as booleans or strings, with details in tcpStatus, and Open must succeed
 * first or most methods return false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using System.Net.Sockets;

namespace MixConfigurator.Communication
{
    public class TCP
    {
        /// <summary>
        /// Replaced by a new TcpClient after every close, because a closed TcpClient cannot be
        /// connected again.
        /// </summary>
        private TcpClient socket;
        /// <summary>
        /// Human-readable outcome of the last operation; most public methods set it, so callers
        /// read it after a false or null result to learn why.
        /// </summary>
        public string tcpStatus;
        private string ipAddress;
        private int port;
        /// <summary>
        /// Incremented after each frame built by BuildMessage; GetResponse expects replies to carry
        /// the value before the increment. It wraps from 65535 to 0, and (ushort)(tr_id - 1) then
        /// yields 65535, which still matches the last frame sent.
        /// </summary>
        private UInt16 tr_id = 0; // variable for the Transaction identifier
        public byte? moduleType; // Module type. 

        /// <summary>
        /// Set by Open(ip, port) and read by the parameterless Open, so a reconnect reuses the last
        /// address.
        /// </summary>
        public string IpAddress
        {
            get { return this.ipAddress; }
            set { this.ipAddress = value; }
        }
        public int Port
        {
            get { return this.port; }
            set { this.port = value; }
        }

        /// <summary>
        /// The timeout setting is parsed as milliseconds; a non-numeric value makes int.Parse
        /// throw, which also fails the constructor. NoDelay false leaves Nagle batching on.
        /// </summary>
        private void initSocket() 
        {
            int timeout = int.Parse(Properties.Settings.Default.ModbusTCPTimeout);
            this.socket = new TcpClient();
            this.socket.SendTimeout = timeout;
            this.socket.ReceiveTimeout = timeout;
            this.socket.NoDelay = false;
        }

        /// <summary>
        /// The client is created unconnected; nothing is sent until Open succeeds.
        /// </summary>
        public TCP()
        {
            initSocket();
        }
       
        /// <summary>
        /// Determine whether the TCP port is open
        /// </summary>
        public bool tcpPortOpen
        {
            // Socket.Connected reflects the state seen at the last I/O operation, so a peer that
            // dropped silently can still read as open here.
            get { return this.socket.Connected; }
        }
        /// <summary>
        /// Flush I/O streams.
        /// </summary>
        public void flush()
        {
            // GetStream throws if the client is not connected.
            this.socket.GetStream().Flush();
        }

        #region TCP_functions
        /// <summary>
        /// A connected client is closed and replaced first, so calling Open again always makes a
        /// new connection rather than reporting the old one.
        /// </summary>
        public bool Open(string ipAddress, int port, bool performHandshake = true)
        {
            if (this.socket.Connected)
            {
                socket.Close();
                initSocket();
            }
            if (!this.socket.Connected)
            {
                this.ipAddress = ipAddress;
                this.port = port;

                try
                {
                    // BeginConnect plus a 1000 ms wait caps the connect time; on expiry the
                    // "Timeout" exception is caught below and tcpStatus ends with ": Timeout".
                    var serverConnection = this.socket.BeginConnect(ipAddress, port, null, null);
                    bool serverConnectionSuccess = serverConnection.AsyncWaitHandle.WaitOne(1000, true);

                    if (!serverConnectionSuccess)
                        throw new Exception("Timeout");

                    // EndConnect raises errors from the attempt itself, such as a refused
                    // connection, which then go to the same catch.
                    this.socket.EndConnect(serverConnection);

                    // Send and Receive are called on socket.Client directly throughout this class,
                    // so the configured timeouts are applied to that Socket; a silent device then
                    // makes Receive throw instead of blocking.
                    this.socket.Client.SendTimeout = this.socket.SendTimeout;
                    this.socket.Client.ReceiveTimeout = this.socket.ReceiveTimeout;

                    // An exception from the handshake lands in the catch below, so Open returns
                    // false even though the socket stays connected.
                    if (performHandshake)
                        EldalioBridgeHandshake.Perform(this);
                }
                catch (Exception exp)
                {
                    // The full exception goes to the log file, while tcpStatus keeps only the
                    // message text.
                    ErrorLogger.LogErrorFile(exp.ToString());
                    this.tcpStatus = "Error opening " + ipAddress + "@" + port.ToString() + ": " + exp.Message;
                    return false;
                }
                this.tcpStatus = ipAddress + "@" + port.ToString() + " opened successfully";
                return true;
            }
            else
            {
                this.tcpStatus = ipAddress + "@" + port.ToString() + " already opened";
                return false;
            }
        }

        /// <summary>
        /// Reconnects to the stored address and port, always with the handshake.
        /// </summary>
        public bool Open()
        {
            return Open(this.ipAddress, this.port);
        }

        /// <summary>
        /// Swapping in a fresh client after Close lets Open be called again; success is reported
        /// even when nothing was open.
        /// </summary>
        public bool Close()
        {
            try
            {
                this.socket.Close();
                initSocket();
            }
            catch (Exception exp)
            {
                ErrorLogger.LogErrorFile(exp.ToString());
                this.tcpStatus = "Error closing " + ipAddress + "@" + port.ToString() + ": " + exp.Message;
                return false;
            }
            this.tcpStatus = ipAddress + "@" + port.ToString() + " closed successfully";
            return true;
        }
        /// <summary>
        /// Header for frames whose start address is 32 bits wide: start goes big-endian into bytes
        /// 8 to 11, e.g. 0x00010002 gives 00 01 00 02. The registers argument is not written;
        /// callers place their own byte count after byte 11.
        /// </summary>
        private void BuildMessage(byte address, byte type, uint start, uint registers, ref byte[] message)
        {
            // byte n -> in decimal 256^n
            // Transaction identifier 

            byte[] tr = BitConverter.GetBytes(this.tr_id++);
            // Transaction identifier ->  int16
            message[0] = tr[1]; // Hi
            // BitConverter gives host byte order, little-endian on x86, so tr[1] is the high byte:
            // tr_id 0x0102 becomes 01 02 on the wire. The post-increment means this frame uses the
            // current value.
            message[1] = tr[0]; // Lo
            // Protocol identifier    
            message[2] = 0x00;  // Hi
            message[3] = 0x00;  // Lo
            // Length                                     -2 bytes
            message[4] = Convert.ToByte(((message.Length - 6) >> 8) & 0xFF);
            // The length field counts every byte after itself, from the unit id to the end of the
            // array, so callers must size the array exactly; a 12-byte FC3 request gets 00 06.
            message[5] = Convert.ToByte((message.Length - 6) & 0xFF);
            // Unit identifier                            -1 byte
            message[6] = address;
            // Modbus function code                       -1 byte                     
            message[7] = type;
            // Reference number of first register         -4 bytes
            message[8] = (byte)(0xFF & (start >> 24));
            message[9] = (byte)(0xFF & (start >> 16));
            message[10] = (byte)(0xFF & (start >> 8));
            message[11] = (byte)(0xFF & (start >> 0));
        }
        /// <summary>
        /// Standard header followed by 16-bit start and count, both big-endian; FC3 from register 1
        /// for 8 registers gives bytes 8 to 11 as 00 01 00 08. For FC16 and FC91 the array already
        /// holds the payload after byte 11, and the length covers it too: 4 registers means a
        /// 21-byte frame and length 15.
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, ushort registers, ref byte[] message)
        {
            // byte n -> in decimal 256^n
            // Transaction identifier 

            byte[] tr = BitConverter.GetBytes(this.tr_id++);
            // Transaction identifier ->  int16
            message[0] = tr[1]; // Hi
            message[1] = tr[0]; // Lo
            // Protocol identifier    
            message[2] = 0x00;  // Hi
            message[3] = 0x00;  // Lo
            // Length                                     -2 bytes
            message[4] = Convert.ToByte(((message.Length - 6) >> 8) & 0xFF);
            message[5] = Convert.ToByte((message.Length - 6) & 0xFF);
            // Unit identifier                            -1 byte
            message[6] = address;
            // Modbus function code                       -1 byte                     
            message[7] = type;
            // Reference number of first register to read -2 byte
            message[8] = (byte)(0xFF & (start >> 8));
            // Only bytes 0 to 11 are written, so a payload placed after byte 11 before this call
            // is left intact.
            message[9] = (byte)(0xFF & (start >> 0));
            // Number of registers to read                -2 byte
            message[10] = (byte)(0Xff & (registers >> 8));
            // Count as a big-endian 16-bit value.
            message[11] = (byte)(0Xff & (registers >> 0));
        }
        /// <summary>
        /// Writes only the 8-byte header up to the function code; callers fill bytes 8 onward,
        /// before or after this call, since the ranges do not overlap.
        /// </summary>
        private void BuildMessage(byte address, byte type, ref byte[] message)
        {
            // byte n -> in decimal 256^n
            // Transaction identifier 

            byte[] tr = BitConverter.GetBytes(this.tr_id++);
            // Transaction identifier ->  int16
            message[0] = tr[1]; // Hi
            message[1] = tr[0]; // Lo
            // Protocol identifier    
            message[2] = 0x00;  // Hi
            message[3] = 0x00;  // Lo
            // Length                                     -2 bytes
            message[4] = Convert.ToByte(((message.Length - 6) >> 8) & 0xFF);
            message[5] = Convert.ToByte((message.Length - 6) & 0xFF);
            // Unit identifier                            -1 byte
            message[6] = address;
            // Modbus function code                       -1 byte                     
            message[7] = type;
        }
        /// <summary>
        /// Reads into the caller's buffer until a frame carries the id of the last request,
        /// discarding replies to earlier requests. Reads shorter than 7 bytes, including the 0
        /// returned when the peer closes, count down a retry budget of three, which resets after
        /// any longer read; the third short read in a row throws. A receive timeout surfaces as the
        /// socket's exception.
        /// </summary>
        private int GetResponse(ref byte[] response)
        {
            int numberOfRetransmits = 3;

            int dataReceived = 0;
            ushort parsed_tr_id;

            do
            {
                dataReceived = socket.Client.Receive(response);

                // A read of fewer than 7 bytes cannot hold a full MBAP header.
                if (dataReceived < 7)
                {
                    // less than minimum frame size received
                    numberOfRetransmits--;
                    if (numberOfRetransmits <= 0)
                        throw new Exception();
                }
                else
                    numberOfRetransmits = 3;

                // The id is big-endian in bytes 0 and 1: bytes 00 05 give 5, compared with tr_id -
                // 1.
                parsed_tr_id = (ushort)((response[0] << 8) | response[1]);
            }
            while (parsed_tr_id != (ushort)(tr_id - 1) /* wait until we get the response to the same request we sent */);

            // Byte count of the last read only; buffer bytes beyond it keep their earlier
            // contents.
            return dataReceived;
        }

        /// <summary>
        /// Compares the header's length field with the buffer's size minus 6, so callers must
        /// allocate exactly the expected reply size; passing false skips that test. A function code
        /// above 0x80 marks a Modbus exception reply, e.g. 0x83 for a failed FC3, and fails the
        /// check.
        /// </summary>
        private bool CheckResponse(byte[] response, bool checkLength = true)
        {
            // Big-endian length from bytes 4 and 5: 00 13 gives 19, which matches a 25-byte
            // buffer.
            UInt16 lenght = System.Convert.ToUInt16(((response[4] << 8) & 0xFF00) + (response[5] & 0xFF));
            UInt16 error_flag = System.Convert.ToUInt16((response[7] & 0xFF));
            // check response length
            if (response.Length - 6 != lenght && checkLength == true)
                return false;

            // check error flag
            if (error_flag > 0x80)
                return false;

            return true;
        }

        /// <summary>
        /// Drains bytes already queued, such as a late reply to an earlier request that timed out,
        /// so GetResponse does not read them as the answer to the next one. Errors here are
        /// ignored, since a failed drain should not stop the send.
        /// </summary>
        private void ClearReceiveBuffer()
        {
            try
            {
                int available = socket.Client.Available;

                if (available > 0)
                {
                    byte[] buffer = new byte[available];

                    socket.Client.Receive(buffer);
                }
            }
            catch { }
        }

        /// <summary>
        /// Every frame is sent through here, so stale input is always dropped just before a new
        /// request.
        /// </summary>
        private void SendFrame(byte[] message)
        {
            ClearReceiveBuffer();
            socket.Client.Send(message, 0, message.Length, SocketFlags.None);
        }

        /// <summary>
        /// Removing CR and LF keeps a key or value from ending or splitting the newline-terminated
        /// console command. Null is returned as null, and string.Format then inserts it as empty
        /// text.
        /// </summary>
        private static string StripLineBreaks(string text)
        {
            if (text == null)
                return null;

            return text.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
        #endregion TCP_functions

        // implementation for FC3 - Read Holding Registers
        public bool SendFc3(byte address, UInt16 start, UInt16 registers, ref Int16[] values)
        {
            byte[] response;
            // FC3 reads `registers` 16-bit holding registers into values, which needs at least
            // that many elements; an array that is too short makes the copy loop below throw
            // outside the try.
            if (this.socket.Connected)
            {
                // A reply holds the 7-byte header, the function code, a byte count and 2 bytes per
                // register: 8 registers need 9 + 16 = 25 bytes.
                byte[] message = new byte[12];
                //Function 3 response buffer:
                response = new byte[9 + 2 * registers];

                BuildMessage(address, 3, start, registers, ref message);

                //Send Modbus message to Slave.
                try
                {
                    SendFrame(message);
                    // The returned count is not used; CheckResponse relies on the reply's length
                    // field agreeing with the exactly sized buffer instead.
                    GetResponse(ref response);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in read event: " + e.Message;
                    return false;
                }

                //Evaluate message:
                if (CheckResponse(response, true))
                {
                    //Return requested register values:
                    for (int i = 0; i < (response.Length - 9) / 2; i++)
                    {
                        // Each register is rebuilt big-endian from two bytes: the high byte is
                        // shifted up and the low byte added.
                        values[i] = response[2 * i + 9];
                        // The cast to Int16 keeps negative values: FF FE becomes 0xFF00 (-256)
                        // plus 0xFE, giving -2.
                        values[i] = (Int16)(values[i] << 8);
                        values[i] += response[2 * i + 10];
                    }
                    tcpStatus = "Read successful";
                    return true;
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return false;
                }
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return false;
            }
        }

        // implementation for FC16 - Write Multiple Registers
        public bool SendFc16(byte address, UInt16 start, UInt16 registers, Int16[] values)
        {
            // The array named response holds the outgoing FC16 request here, and message receives
            // the 12-byte reply, which echoes header, code, start and count.
            if (this.socket.Connected)
            {
                //Function 16 response is fixed at 12 bytes
                byte[] message = new byte[12];
                //Function 16 request is 13 + 2*values.length;
                byte[] response = new byte[13 + 2 * registers];
                // Byte count at offset 12, truncated to one byte: 4 registers give 8, while 128
                // registers would wrap to 0.
                response[12] = (byte)(registers * 2);
                //Add bytes for register values (hi byte first);
                for (int i = 0; i < registers; i++)
                {
                    // Payload is big-endian per register: -2 is written as FF FE.
                    response[13 + 2 * i] = (byte)(values[i] >> 8); //hi
                    response[14 + 2 * i] = (byte)values[i]; //lo
                }
                //Prepare Modbus message to Slave.
                BuildMessage(address, 16, start, registers, ref response);
                //Send Modbus message to Server.
                try
                {
                    SendFrame(response);
                    GetResponse(ref message);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }

                // A 12-byte reply passes only when its length field is 6.
                if (CheckResponse(message, true))
                {
                    tcpStatus = "Write successful";
                    return true;
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return false;
                }
            }
            else
            {
                this.tcpStatus = "TCP socket not open";
                return false;
            }
        }

        // implementation for FC90 - Factory defaults
        public bool SendFc90(byte address)
        {
            // FC90 carries no data: an 8-byte request whose length field is 2, and a 9-byte reply
            // expected to declare length 3.
            if (this.socket.Connected)
            {
                //Function 90 is a single packet
                byte[] message = new byte[8];
                byte[] response = new byte[9];

                // The header-only overload is used because the function code is the whole request.
                BuildMessage(address, 90, ref message);

                try
                {
                    SendFrame(message);
                    GetResponse(ref response);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }

                if (CheckResponse(response, true))
                {
                    tcpStatus = "Write successful";
                    return true;
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return false;
                }
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return false;
            }
        }

        // implementation for FC91 - Write Multiple Registers (ignoring factory default write protection)
        public bool SendFc91(byte address, UInt16 start, UInt16 registers, Int16[] values)
        {
            // Same frame layout and reply handling as SendFc16, with function code 91 in place of
            // 16.
            if (this.socket.Connected)
            {
                //Function 91 response is fixed at 12 bytes
                byte[] message = new byte[12];
                //Function 91 request is 13 + 2*values.length;
                byte[] response = new byte[13 + 2 * registers];
                // Byte count wraps past 127 registers, as in SendFc16.
                response[12] = (byte)(registers * 2);
                //Add bytes for register values (hi byte first);
                for (int i = 0; i < registers; i++)
                {
                    response[13 + 2 * i] = (byte)(values[i] >> 8); //hi
                    response[14 + 2 * i] = (byte)values[i]; //lo
                }
                //Prepare Modbus message to Slave.
                BuildMessage(address, 91, start, registers, ref response);
                //Send Modbus message to Server.
                try
                {
                    SendFrame(response);
                    GetResponse(ref message);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }

                if (CheckResponse(message, true))
                {
                    tcpStatus = "Write successful";
                    return true;
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return false;
                }
            }
            else
            {
                this.tcpStatus = "TCP socket not open";
                return false;
            }
        }

        // implementation for FC100 - Sampling Control Word
        public bool SendFc100_Reset(byte address)
        {
            // FC100 request of 9 bytes: the header, then a subcommand byte at offset 8, 0x00 for
            // this call; the reply must be exactly 9 bytes by its length field.
            if (this.socket.Connected)
            {
                //Function 100 request is 9 bytes
                byte[] message = new byte[9];
                //Function 100 response is fixed at 9 bytes
                byte[] response = new byte[9];

                // Explicit although a new array already holds zero, keeping the subcommand visible
                // beside the other FC100 variants.
                message[8] = 0x00;
                BuildMessage(address, 100, ref message);
                //Send Modbus message to Server.
                try
                {
                    SendFrame(message);
                    GetResponse(ref response);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }

                if (CheckResponse(response, true))
                {
                    tcpStatus = "Write successful";
                    return true;
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return false;
                }
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return false;
            }
        }

        // implementation for FC100 - Factory Default
        public bool SendFc100_DefSet(byte address)
        {
            // Same frame as SendFc100_Reset with subcommand 0x20.
            if (this.socket.Connected)
            {
                //Function 100 request is 9 bytes
                byte[] message = new byte[9];
                //Function 100 response is fixed at 9 bytes
                byte[] response = new byte[9];

                message[8] = 0x20;
                BuildMessage(address, 100, ref message);
                //Send Modbus message to Server.
                try
                {
                    SendFrame(message);
                    GetResponse(ref response);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }

                if (CheckResponse(response, true))
                {
                    tcpStatus = "Write successful";
                    return true;
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return false;
                }
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return false;
            }
        }

        //Set Register File
        public bool SendFc100_SetRegFile(byte address, byte regFileNo, UInt32 regFileValue)
        {
            // Subcommand 0x01 at offset 8, file number at 9, then the 32-bit value at 10 to 13.
            if (this.socket.Connected)
            {
                //Function 100 request is 14 bytes
                byte[] message = new byte[14];
                //Function 100 response is fixed at 9 bytes
                byte[] response = new byte[9];

                message[8] = 0x01;
                message[9] = regFileNo;
                // BitConverter writes host order, little-endian on x86, unlike the big-endian
                // header: 0x01020304 becomes 04 03 02 01.
                BitConverter.GetBytes(regFileValue).CopyTo(message, 10);

                BuildMessage(address, 100, ref message);

                //Send Modbus message to Server.
                try
                {
                    SendFrame(message);
                    GetResponse(ref response);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }

                if (CheckResponse(response, true))
                {
                    tcpStatus = "Write successful";
                    return true;
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return false;
                }
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return false;
            }
        }
        //Open File CMD
        public bool FC_SFAR_CMD_OpenFile(byte address, string fileName, byte mode)
        {
            // Subcommand 0x02, mode byte, then the ASCII name ending in the array's zero byte;
            // characters outside ASCII are encoded as '?'. A null fileName throws before the try.
            // The reply is not inspected, so any reply carrying the right id counts as success.
            if (this.socket.Connected)
            {

                //Function 100 request is 10 + fileName length + 1 bytes
                byte[] message = new byte[10 + fileName.Length + 1];
                byte[] response = new byte[10];

                message[8] = 0x02;
                message[9] = mode;                //CFG_OPEN_CHUNK_W

                System.Text.Encoding.ASCII.GetBytes(fileName).CopyTo(message, 10);

                BuildMessage(address, 100, ref message);
                //Send Modbus message to Server.
                try
                {
                    SendFrame(message);
                    GetResponse(ref response);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }


                this.tcpStatus = "File open successful";
                return true;
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return false;
            }
        }

        //Close File
        public bool FC_SFAR_CMD_CloseFile(byte address)
        {
            // Subcommand 0x05 with no data; as with opening, any reply with the matching id
            // returns true.
            if (this.socket.Connected)
            {

                //Function 100 request is 9 bytes
                byte[] message = new byte[9];
                byte[] response = new byte[10];

                message[8] = 0x05; // CFG_CLOSE_CHUNK

                BuildMessage(address, 100, ref message);

                //Send Modbus message to Server.
                try
                {
                    SendFrame(message);
                    GetResponse(ref response);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }

                this.tcpStatus = "File Close successful";
                return true;
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return false;
            }
        }

        /// <summary>
        /// Subcommand 0x04, little-endian 32-bit offset at 9 to 12, the byte count at 13 and the
        /// data from 14; a byte count limits each call to 255 bytes. dataToWrite shorter than bytes
        /// makes Array.Copy throw before the try.
        /// </summary>
        public bool FC_SFAR_CMD_WriteFile(byte address, UInt32 offset, Byte bytes, byte[] dataToWrite)
        {
            if (this.socket.Connected)
            {

                //Function 100 request is 14 + bytes
                byte[] message = new byte[14 + bytes];
                byte[] response = new byte[14];

                message[8] = 0x04;

                BitConverter.GetBytes(offset).CopyTo(message, 9);

                message[13] = bytes;
                Array.Copy(dataToWrite, 0, message, 14, bytes);

                BuildMessage(address, 100, ref message);
                //Send Modbus message to Server.
                try
                {
                    SendFrame(message);
                    GetResponse(ref response);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }


                // Only the exception flag is checked; the reply's length is not compared.
                if (!CheckResponse(response, false))
                {
                    this.tcpStatus = "Response error";
                    return false;
                }

                this.tcpStatus = "File Write successful";
                return true;
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return false;
            }
        }

        /// <summary>
        /// Subcommand 0x0C; after a valid 10-byte reply, byte 9 is a result code where 0 means
        /// success and any other value is returned through tcpStatus.
        /// </summary>
        public bool FC_SFAR_CMD_FORMAT(byte address)
        {
            if (this.socket.Connected)
            {
                //Function 100 request is 9 bytes
                byte[] message = new byte[9];
                //Function 100 response is fixed at 10 bytes
                byte[] response = new byte[10];

                message[8] = 0x0C;

                BuildMessage(address, 100, ref message);
                //Send Modbus message to Server.
                try
                {
                    SendFrame(message);
                    GetResponse(ref response);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }

                if (CheckResponse(response, true))
                {
                    if (response[9] == 0x00)
                    {
                        tcpStatus = "Format successful";
                        return true;
                    }
                    else
                    {
                        tcpStatus = string.Format("Format Res: {0}", response[9]);
                        return false;
                    }
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return false;
                }
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return false;
            }
        }


        // implementation for FC104 - Write Configuration
        public bool SendFc104(byte address, UInt32 start, UInt16 registers, Int16[] values)
        {
            // FC104 frame: 32-bit start at 8 to 11 from the uint overload, byte count at 12,
            // register data from 13. The array is 14 + 2*registers bytes, so its last byte stays
            // zero and is counted by the length field. The 9-byte reply is checked only for the
            // exception flag.
            if (this.socket.Connected)
            {
                //Function 104 request is 14 + 2*registers
                byte[] response = new byte[14 + 2 * registers];
                //Function 104 response is fixed at 9 bytes
                byte[] message = new byte[9];
                // Byte count wraps past 127 registers, as in SendFc16.
                response[12] = (byte)(registers * 2);
                //Add bytes for register values (hi byte first)
                for (int i = 0; i < registers; i++)
                {
                    response[13 + 2 * i] = (byte)(values[i] >> 8); //hi
                    response[14 + 2 * i] = (byte)values[i]; //lo
                }
                //Prepare Modbus message to Slave.
                BuildMessage(address, 104, start, registers, ref response);
                //Send Modbus message to Server.
                try
                {
                    SendFrame(response);
                    GetResponse(ref message);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return false;
                }

                if (CheckResponse(message, false))
                {
                    tcpStatus = "Write successful";
                    return true;
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return false;
                }
            }
            else
            {
                this.tcpStatus = "TCP socket not open";
                return false;
            }
        }

        public bool SendFc104(byte address, UInt32 start, UInt16 registers, Int16[] values, bool gateway)
        {
            // Only the gateway layout is sent here; with gateway false nothing is sent and false
            // is returned.
            if (gateway)
            {
                if (this.socket.Connected)
                {
                    //Function 104 request is 16 + 2*registers
                    byte[] response = new byte[16 + 2 * registers];
                    //Function 104 response is fixed at 12 bytes
                    byte[] message = new byte[12];
                    // Gateway layout: bytes 12 and 13 stay zero, the byte count sits at 14 and the
                    // data starts at 15, making 16 + 2*registers bytes, 24 for 4 registers. The
                    // 12-byte reply must declare length 6.
                    response[14] = (byte)(registers * 2);
                    //Add bytes for register values (hi byte first)
                    for (int i = 0; i < registers; i++)
                    {
                        response[15 + 2 * i] = (byte)(values[i] >> 8); //hi
                        response[16 + 2 * i] = (byte)values[i]; //lo
                    }
                    //Prepare Modbus message to Slave.
                    BuildMessage(address, 104, start, registers, ref response);
                    //Send Modbus message to Server.
                    try
                    {
                        SendFrame(response);
                        GetResponse(ref message);
                    }
                    catch (Exception e)
                    {
                        ErrorLogger.LogErrorFile(e.ToString());
                        this.tcpStatus = "Error in write event: " + e.Message;
                        // This failure is also printed to the console, besides the log and
                        // tcpStatus.
                        Console.WriteLine(this.tcpStatus);
                        return false;
                    }

                    if (CheckResponse(message, true))
                    {
                        tcpStatus = "Write successful";
                        return true;
                    }
                    else
                    {
                        this.tcpStatus = "Response error";
                        return false;
                    }
                }
                else
                {
                    this.tcpStatus = "TCP socket not open";
                    return false;
                }
            }
            return gateway = false;

        }
        

        //Write File via Gateway
        public bool FC_SFAR_CMD_WriteFileGateway(UInt16 id, byte unit, UInt32 offset,  UInt16 registers, Int16[] dataToWrite)
        {
           
                // Built by hand in the FC104 gateway layout, with the caller's id as transaction
                // id instead of tr_id. It goes through WriteData, which matches no ids and leaves
                // tcpStatus untouched.
                byte[] message = new byte[16 + 2 * registers];

            byte[] trans_id = BitConverter.GetBytes(id);

            message[0] = trans_id[1];
            message[1] = trans_id[0];

            message[2] = 0;
            message[3] = 0;

            // HostToNetworkOrder makes GetBytes return the length big-endian, so index 0 is the
            // high byte: 4 registers give a 24-byte frame and length 00 12.
            byte[] msgLength = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)(message.Length - 6)));
            message[4] = msgLength[0];
            message[5] = msgLength[1];

            message[6] = unit;
            message[7] = 104;

            message[8] = (byte)(0xFF & (offset >> 24));
            message[9] = (byte)(0xFF & (offset >> 16));
            message[10] = (byte)(0xFF & (offset >> 8));
            message[11] = (byte)(0xFF & (offset >> 0));

            message[12] = 0x00;
            message[13] = 0x00;

            // Byte count, truncated to one byte like the other FC104 builders.
            message[14] = (byte)(registers * 2);
            
            //reg value
            for (int i = 0; i < registers; i++)
            {
                message[15 + (2 * i)] = (byte)(0xFF & (dataToWrite[i] >> 8));
                message[16 + (2 * i)] = (byte)(0xFF & (dataToWrite[i]));
            }

            // Any non-null result counts as success; WriteData returns null for a closed
            // connection, an exception reply or an error.
            byte[] result = WriteData(message);

            if(result != null && result.Length > 0){
                return true;
            }else
            {
                return false;
            }
        }


        /// <summary>
        /// Sends a prepared frame and reads one reply into a 2048-byte buffer without checking the
        /// transaction id. It returns null when the socket is not connected, when the read returns
        /// 0 bytes, or when the function code is above 0x80, except for 228, which passes. Every
        /// failure is reported by null alone.
        /// </summary>
        private byte[] WriteData(byte[] data)
        {
            byte[] response = new byte[2048];

            if (this.socket.Connected)
            {
                try
                {
                    SendFrame(data);

                    var s = socket.Client.Receive(response, 0, response.Length, SocketFlags.None);

                    if (s == 0)
                        return null;

                    byte functionCode = response[7];

                    if (functionCode > 0x80 && functionCode != 228)
                        return null;

                    byte[] dataValue;
                    // FC100, FC101 and FC104 replies yield the single byte at offset 8; others are
                    // read as a count at offset 8 followed by that many bytes, so a count of 4
                    // returns 5 bytes, the count included.
                    if (response[7] == 100 || response[7] == 101 || response[7] == 104)
                    {
                        dataValue = new byte[1];
                        dataValue[0] = response[8];
                    }
                    else
                    {
                        dataValue = new byte[response[8] + 1];
                        Array.Copy(response, 8, dataValue, 0, response[8] + 1);
                    }

                    return dataValue;


                }
                catch (Exception exp)
                {
                    // Errors are only printed to the console, not logged or put in tcpStatus.
                    Console.WriteLine(exp.Message);

                    return null;
                }
            }

            return null;

        }


        /// <summary>
        /// Sends a 9-byte FC90 frame with the caller's id and does not wait for a reply. The
        /// connection is not checked first, so sending on a closed socket throws to the caller.
        /// </summary>
        public void FC_SFAR_CMD_Reset90(UInt16 id, byte unit)
        {
            byte[] message = new byte[9];

            // Big-endian id by shifting, giving the same byte order as the other builders.
            message[0] = (byte)(0xff & (id >> 8));
            message[1] = (byte)(0xff & (id >> 0));

            message[2] = 0;
            message[3] = 0;

            byte[] msgLength = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)(message.Length - 6)));
            message[4] = msgLength[0];
            message[5] = msgLength[1];

            message[6] = unit;
            message[7] = 90;

            

            message[8] = 0x00;

            SendFrame(message);
        }

        /// <summary>
        /// Same bytes as SendFc100_Reset, but with the caller's id and no reply read; errors from
        /// sending reach the caller.
        /// </summary>
        public void FC_SFAR_CMD_Reset(UInt16 id, byte unit)
        {
            byte[] message = new byte[9];

            message[0] = (byte)(0xff & (id >> 8));
            message[1] = (byte)(0xff & (id >> 0));

            message[2] = 0;
            message[3] = 0;

            byte[] msgLength = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)(message.Length - 6)));
            message[4] = msgLength[0];
            message[5] = msgLength[1];

            message[6] = unit;
            message[7] = 100;

            

            message[8] = 0x00;

            SendFrame(message);
        }

        /// <summary>
        /// FC115 carries ASCII console text right after the 8-byte header: key "ip" becomes ".get
        /// ip\n", 8 bytes, giving a 16-byte frame with length 10. The reply text starts at offset 9
        /// and is decoded with the system's default code page; null means failure.
        /// </summary>
        public string FC_SFAR_CMD_CONSOLE_GET(byte address, string key)
        {
            if (this.socket.Connected)
            {
                var msg = System.Text.Encoding.ASCII.GetBytes(string.Format(".get {0}\n", StripLineBreaks(key)));
                byte[] message = new byte[msg.Length + 8];
                // At most 65 reply bytes are read; any excess stays queued until the next
                // SendFrame drains it.
                byte[] response = new byte[65];

                msg.CopyTo(message, 8);
                BuildMessage(address, 115, ref message);

                try
                {
                    SendFrame(message);
                    int responseLength = GetResponse(ref response);

                    byte[] receivedData = new byte[responseLength];
                    // Trimming the buffer to the bytes received lets CheckResponse compare the
                    // length field against the real reply size instead of the 65-byte buffer.
                    Array.Copy(response, 0, receivedData, 0, receivedData.Length);

                    response = receivedData;

                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return null;
                }

                if (CheckResponse(response, true))
                {
                    // Text begins after the header, the function code and one more byte at offset
                    // 8, so 9 bytes are skipped.
                    byte[] messageSubarray = new byte[response.Length - 9];
                    Array.Copy(response, 9, messageSubarray, 0, messageSubarray.Length);

                    return System.Text.Encoding.Default.GetString(messageSubarray);
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return null;
                }
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return null;
            }
        }

        /// <summary>
        /// Same exchange as FC_SFAR_CMD_CONSOLE_GET with ".set key value\n"; line breaks are
        /// removed from both parts, but spaces inside value are sent as they are.
        /// </summary>
        public string FC_SFAR_CMD_CONSOLE_SET(byte address, string key, string value)
        {
            if (this.socket.Connected)
            {
                // Key and value are joined by one space, so the device receives them as separate
                // words.
                var msg = System.Text.Encoding.ASCII.GetBytes(string.Format(".set {0} {1}\n", StripLineBreaks(key), StripLineBreaks(value)));
                byte[] message = new byte[msg.Length + 8];
                byte[] response = new byte[65];

                msg.CopyTo(message, 8);
                BuildMessage(address, 115, ref message);

                try
                {
                    SendFrame(message);
                    int responseLength = GetResponse(ref response);

                    byte[] receivedData = new byte[responseLength];
                    Array.Copy(response, 0, receivedData, 0, receivedData.Length);

                    response = receivedData;

                }
                catch (Exception e)
                {
                    ErrorLogger.LogErrorFile(e.ToString());
                    this.tcpStatus = "Error in write event: " + e.Message;
                    return null;
                }

                if (CheckResponse(response, true))
                {
                    byte[] messageSubarray = new byte[response.Length - 9];
                    Array.Copy(response, 9, messageSubarray, 0, messageSubarray.Length);

                    return System.Text.Encoding.Default.GetString(messageSubarray);
                }
                else
                {
                    this.tcpStatus = "Response error";
                    return null;
                }
            }
            else
            {
                this.tcpStatus = "TCP port not open";
                return null;
            }
        }

    }
}
