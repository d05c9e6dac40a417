/*
 * Two parameter holders, one for BACnet/IP and one for MS/TP, each checking its own settings and
 * returning an empty string when all pass, or a message naming every setting that failed.
 */
using System;
using System.IO.Ports;
using System.Net;

namespace MixConfigurator
{
	class IPParameters
	{
		public string IpAddress { get; set; }
		public uint Port { get; set; }

		public string CheckTransmissionSettings()
		{
			IPAddress params_ = IPAddress.None;
			bool isOkay = true;
			string msg = "Wrong parameters: ";

			if ( !IPAddress.TryParse( IpAddress, out params_ ) )
			{
				msg += "IP Address ";
				isOkay = false;
			}

			// Port is unsigned, so only 0 fails here.
			if ( Port < 1 )
			{
				msg += "port ";
				isOkay = false;
			}

			if ( isOkay )
			{
				return string.Empty;
			}

			return msg;
		}
	}

	class MSTPParameters
	{
		public uint SoftwareDeviceId { get; set; }
		public string ComPort { get; set; }
		public uint Baudrate { get; set; }

		public string CheckTransmissionSettings()
		{
			bool isOkay = true;
			string msg = "Wrong parameters: ";

			if ( Baudrate < 1 )
			{
				msg += "baudrate (must be positive number greater than 0) ";
				isOkay = false;
			}

            // The port is checked by opening and closing it; any exception, whatever its cause, is
            // reported as the port already being open.
            if ( ComPort != string.Empty )
            {
                SerialPort sp = new SerialPort(ComPort);
                try
                {
                    sp.Open();
                    sp.Close();
                }
                catch (Exception)
                {
                    msg += $"{ComPort} already opened.";
                    isOkay = false;
                }
            }
            else
            {
                msg += "empty COM port." ;
                isOkay = false;
            }

			// Both checks run before this point, so one message can name several problems.
			if ( isOkay )
			{
				return string.Empty;
			}

			return msg;
		}
	}
}
