/*
 * Stands in for the outside open-source BACnet stack's BACnet/IP transport (System.IO.BACnet):
 * BVLC (Annex J) over UDP. Two sockets as in the public stack's shared mode:
 *  - a shared socket on 0.0.0.0:port with SO_REUSEADDR that receives the broadcasts (Who-Is, I-Am),
 *  - a unicast socket on localIp:ephemeral from which everything is sent and that receives the answers.
 * So several programs/devices on one host share the BACnet/IP port for broadcasts and are told apart by
 * their unicast port. On loopback the broadcast address is 127.255.255.255 (Linux delivers a datagram sent there
 * to every socket bound to 0.0.0.0 on that port; checked here).
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace System.IO.BACnet
{
	public class BacnetIpUdpProtocolTransport : IBacnetTransport
	{
		const byte BVLC_TYPE = 0x81, BVLC_FORWARDED_NPDU = 0x04, BVLC_ORIGINAL_UNICAST = 0x0A, BVLC_ORIGINAL_BROADCAST = 0x0B;

		readonly int port;
		readonly string localIp;
		string broadcastIp;
		Socket shared, unicast;
		volatile bool running;

		public event MessageRecievedHandler MessageRecieved;
		public BacnetAddressTypes Type { get { return BacnetAddressTypes.IP; } }
		public int MaxApdu { get { return 1476; } }
		/// <summary>The endpoint the answers and requests are sent from (set by Start).</summary>
		public IPEndPoint LocalEndPoint { get; private set; }

		public BacnetIpUdpProtocolTransport(int port, string localIp = "", string broadcastIp = "")
		{
			this.port = port;
			this.localIp = localIp ?? "";
			this.broadcastIp = broadcastIp ?? "";
		}

		public void Start()
		{
			IPAddress local = localIp == "" ? IPAddress.Any : IPAddress.Parse(localIp);
			if (broadcastIp == "") broadcastIp = GuessBroadcast(local);

			shared = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			shared.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			shared.Bind(new IPEndPoint(IPAddress.Any, port));

			unicast = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			unicast.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
			unicast.Bind(new IPEndPoint(local, 0));
			LocalEndPoint = (IPEndPoint)unicast.LocalEndPoint;

			running = true;
			foreach (Socket s in new[] { shared, unicast })
			{
				Socket sock = s;
				new Thread(() => ReceiveLoop(sock)) { IsBackground = true, Name = "BACnet/IP receive" }.Start();
			}
		}

		static string GuessBroadcast(IPAddress local)
		{
			byte[] l = local.GetAddressBytes();
			if (l[0] == 127) return "127.255.255.255";
			if (local.Equals(IPAddress.Any)) return "255.255.255.255";
			try
			{
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
					foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
						if (ua.Address.Equals(local) && ua.IPv4Mask != null)
						{
							byte[] m = ua.IPv4Mask.GetAddressBytes();
							for (int i = 0; i < 4; i++) l[i] = (byte)(l[i] | ~m[i]);
							return new IPAddress(l).ToString();
						}
			}
			catch (Exception) { }
			return "255.255.255.255";
		}

		void ReceiveLoop(Socket sock)
		{
			byte[] buf = new byte[1500];
			while (running)
			{
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int n;
				try { n = sock.ReceiveFrom(buf, ref from); }
				catch (Exception) { if (!running) return; continue; }
				IPEndPoint ep = (IPEndPoint)from;
				if (ep.Port == LocalEndPoint.Port && (LocalEndPoint.Address.Equals(IPAddress.Any) || ep.Address.Equals(LocalEndPoint.Address)))
					continue; // our own broadcast
				if (n < 4 || buf[0] != BVLC_TYPE || ((buf[2] << 8) | buf[3]) != n) continue;
				int offset = 4;
				if (buf[1] == BVLC_FORWARDED_NPDU && n >= 10)
				{
					ep = new IPEndPoint(new IPAddress(new[] { buf[4], buf[5], buf[6], buf[7] }), (buf[8] << 8) | buf[9]);
					offset = 10;
				}
				else if (buf[1] != BVLC_ORIGINAL_UNICAST && buf[1] != BVLC_ORIGINAL_BROADCAST) continue;
				MessageRecievedHandler h = MessageRecieved;
				if (h == null) continue;
				byte[] copy = new byte[n];
				Array.Copy(buf, copy, n);
				try { h(this, copy, offset, n - offset, AddressOf(ep)); }
				catch (Exception) { } // a bad packet must not end the loop
			}
		}

		public static BacnetAddress AddressOf(IPEndPoint ep)
		{
			byte[] a = new byte[6];
			Array.Copy(ep.Address.GetAddressBytes(), a, 4);
			a[4] = (byte)(ep.Port >> 8);
			a[5] = (byte)ep.Port;
			return new BacnetAddress(BacnetAddressTypes.IP, 0, a);
		}

		public void Send(byte[] npdu, int length, BacnetAddress dest, bool expectingReply)
		{
			byte[] frame = new byte[length + 4];
			frame[0] = BVLC_TYPE;
			frame[1] = dest == null ? BVLC_ORIGINAL_BROADCAST : BVLC_ORIGINAL_UNICAST;
			frame[2] = (byte)(frame.Length >> 8);
			frame[3] = (byte)frame.Length;
			Array.Copy(npdu, 0, frame, 4, length);
			IPEndPoint to = dest == null
				? new IPEndPoint(IPAddress.Parse(broadcastIp), port)
				: new IPEndPoint(new IPAddress(new[] { dest.adr[0], dest.adr[1], dest.adr[2], dest.adr[3] }), (dest.adr[4] << 8) | dest.adr[5]);
			unicast.SendTo(frame, to);
		}

		public void Dispose()
		{
			running = false;
			if (shared != null) shared.Close();
			if (unicast != null) unicast.Close();
		}
	}
}
