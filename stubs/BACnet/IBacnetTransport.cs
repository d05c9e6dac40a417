/*
 * Stands in for the outside open-source BACnet stack (System.IO.BACnet): the data-link interface that
 * BacnetClient sends NPDUs through (BACnet/IP over UDP or MS/TP over a serial port).
 */
namespace System.IO.BACnet
{
	/// <summary>An NPDU arrived: buffer[offset .. offset+length) is the NPDU, remote is the sender.</summary>
	public delegate void MessageRecievedHandler(IBacnetTransport sender, byte[] buffer, int offset, int length, BacnetAddress remote);

	public interface IBacnetTransport : IDisposable
	{
		event MessageRecievedHandler MessageRecieved;
		BacnetAddressTypes Type { get; }
		/// <summary>Largest APDU this link carries without segmentation.</summary>
		int MaxApdu { get; }
		void Start();
		/// <summary>Sends an NPDU; dest == null broadcasts it.</summary>
		void Send(byte[] npdu, int length, BacnetAddress dest, bool expectingReply);
	}
}
