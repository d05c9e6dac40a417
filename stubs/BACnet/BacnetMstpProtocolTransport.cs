/*
 * Stands in for the outside open-source BACnet stack's MS/TP transport (System.IO.BACnet): a master node
 * (ASHRAE 135 clause 9, kept small) over System.IO.Ports.SerialPort. It answers Poll-For-Master, passes the
 * token to the next master it found by polling, sends up to maxInfoFrames queued frames while it holds the token
 * (waiting for the reply of a Data-Expecting-Reply), answers a Data-Expecting-Reply at once (or Reply-Postponed),
 * and makes a new token after Tno_token of silence. A source address above 127 makes a slave node (answers only).
 * On a pty here, Mono's SerialPort needs the modem-line shim of stubs/serial.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace System.IO.BACnet
{
	public class BacnetMstpProtocolTransport : IBacnetTransport
	{
		public delegate void FrameRecievedHandler(BacnetMstpProtocolTransport sender, BacnetMstpFrameTypes frameType, byte destination, byte source, int msgLength);

		const int Npoll = 50, TreplyTimeout = 300, TusageTimeout = 20, TframeAbort = 100;

		class Outgoing { public byte Dest; public byte[] Data; public bool ExpectingReply; }

		readonly string portName;
		readonly int baudRate;
		readonly byte ts, maxMaster, maxInfoFrames;
		readonly Queue<Outgoing> queue = new Queue<Outgoing>();
		readonly Queue<MstpFrame> received = new Queue<MstpFrame>();
		readonly MstpFrameParser parser = new MstpFrameParser();
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly byte[] readBuf = new byte[512];
		SerialPort port;
		Thread thread;
		volatile bool running;
		byte ns, ps;
		int tokenCount;
		bool haveToken;
		long lastRx;

		public event MessageRecievedHandler MessageRecieved;
		/// <summary>Every valid frame seen on the line (also those for other stations).</summary>
		public event FrameRecievedHandler FrameRecieved;
		public BacnetAddressTypes Type { get { return BacnetAddressTypes.MSTP; } }
		public int MaxApdu { get { return 480; } }
		public int ErrorFrames { get { return parser.ErrorFrames; } }

		public BacnetMstpProtocolTransport(string portName, int baudRate, byte sourceAddress = 0, byte maxMaster = 127, byte maxInfoFrames = 1)
		{
			this.portName = portName;
			this.baudRate = baudRate;
			ts = sourceAddress;
			this.maxMaster = Math.Min(maxMaster, (byte)127);
			this.maxInfoFrames = Math.Max(maxInfoFrames, (byte)1);
			ns = ps = ts;
		}

		bool IsMaster { get { return ts <= maxMaster; } }
		long Now { get { return clock.ElapsedMilliseconds; } }

		public void Start()
		{
			port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
			port.Open();
			running = true;
			lastRx = Now;
			thread = new Thread(Loop) { IsBackground = true, Name = "MS/TP " + portName };
			thread.Start();
		}

		public void Send(byte[] npdu, int length, BacnetAddress dest, bool expectingReply)
		{
			byte[] data = new byte[length];
			Array.Copy(npdu, data, length);
			lock (queue)
				queue.Enqueue(new Outgoing { Dest = dest == null ? (byte)255 : dest.adr[0], Data = data, ExpectingReply = expectingReply });
		}

		public void Dispose()
		{
			running = false;
			if (thread != null && thread != Thread.CurrentThread) thread.Join(500);
			if (port != null && port.IsOpen) port.Close();
		}

		void Loop()
		{
			while (running)
			{
				try
				{
					if (haveToken) { haveToken = false; UseToken(); continue; }
					MstpFrame f = Receive(10);
					if (f != null) Handle(f);
					else if (IsMaster && Now - lastRx > 500 + 10 * ts)
					{
						ns = ts;        // lost token: make a new one and look for the next master
						ps = ts;
						lastRx = Now;
						haveToken = true;
					}
				}
				catch (Exception)
				{
					if (!running) return;
				}
			}
		}

		MstpFrame Receive(int waitMs)
		{
			long end = Now + waitMs;
			while (true)
			{
				if (received.Count > 0) return received.Dequeue();
				long left = end - Now;
				if (left <= 0 || !running) return null;
				port.ReadTimeout = (int)Math.Max(1, Math.Min(left, 10));
				int n = 0;
				try { n = port.Read(readBuf, 0, readBuf.Length); }
				catch (TimeoutException) { }
				if (n > 0)
				{
					lastRx = Now;
					foreach (MstpFrame f in parser.Feed(readBuf, n))
					{
						received.Enqueue(f);
						FrameRecievedHandler h = FrameRecieved;
						if (h != null) h(this, f.Type, f.Destination, f.Source, f.Data.Length);
					}
				}
				else if (parser.Pending && Now - lastRx > TframeAbort) parser.Reset();
			}
		}

		void Handle(MstpFrame f)
		{
			bool forUs = f.Destination == ts;
			switch (f.Type)
			{
				case BacnetMstpFrameTypes.FRAME_TYPE_TOKEN:
					if (forUs && IsMaster) haveToken = true;
					break;
				case BacnetMstpFrameTypes.FRAME_TYPE_POLL_FOR_MASTER:
					if (forUs && IsMaster) Write(BacnetMstpFrameTypes.FRAME_TYPE_REPLY_TO_POLL_FOR_MASTER, f.Source, null);
					break;
				case BacnetMstpFrameTypes.FRAME_TYPE_BACNET_DATA_EXPECTING_REPLY:
					if (!forUs) break;
					Deliver(f);
					ReplyNow(f.Source);
					break;
				case BacnetMstpFrameTypes.FRAME_TYPE_BACNET_DATA_NOT_EXPECTING_REPLY:
					if (forUs || f.Destination == 255) Deliver(f);
					break;
				case BacnetMstpFrameTypes.FRAME_TYPE_TEST_REQUEST:
					if (forUs) Write(BacnetMstpFrameTypes.FRAME_TYPE_TEST_RESPONSE, f.Source, f.Data);
					break;
			}
		}

		void Deliver(MstpFrame f)
		{
			MessageRecievedHandler h = MessageRecieved;
			if (h != null && f.Data.Length > 0)
				h(this, f.Data, 0, f.Data.Length, new BacnetAddress(BacnetAddressTypes.MSTP, 0, new[] { f.Source }));
		}

		/// <summary>The answer to a Data-Expecting-Reply goes out at once if the upper layer queued it, else Reply-Postponed.</summary>
		void ReplyNow(byte to)
		{
			Outgoing reply = null;
			lock (queue)
			{
				List<Outgoing> rest = new List<Outgoing>();
				while (queue.Count > 0)
				{
					Outgoing o = queue.Dequeue();
					if (reply == null && o.Dest == to && !o.ExpectingReply) reply = o; else rest.Add(o);
				}
				foreach (Outgoing o in rest) queue.Enqueue(o);
			}
			// Only a reply that is already queued is used here. A node following the MS/TP
			// standard may wait up to Treply_delay (250 ms) for its upper layer before it sends
			// Reply-Postponed; this stub does not wait. For a master, a reply queued later goes
			// out on its next token as an ordinary data frame.
			if (reply != null) Write(BacnetMstpFrameTypes.FRAME_TYPE_BACNET_DATA_NOT_EXPECTING_REPLY, to, reply.Data);
			else Write(BacnetMstpFrameTypes.FRAME_TYPE_REPLY_POSTPONED, to, null);
		}

		void UseToken()
		{
			for (int sent = 0; sent < maxInfoFrames; sent++)
			{
				Outgoing o;
				lock (queue)
				{
					if (queue.Count == 0) break;
					o = queue.Dequeue();
				}
				bool der = o.ExpectingReply && o.Dest != 255;
				Write(der ? BacnetMstpFrameTypes.FRAME_TYPE_BACNET_DATA_EXPECTING_REPLY : BacnetMstpFrameTypes.FRAME_TYPE_BACNET_DATA_NOT_EXPECTING_REPLY, o.Dest, o.Data);
				if (der) WaitReply(o.Dest);
			}
			PassToken();
		}

		void WaitReply(byte from)
		{
			long end = Now + TreplyTimeout;
			while (Now < end)
			{
				MstpFrame f = Receive((int)(end - Now));
				if (f == null) return;
				if (f.Destination != ts || f.Source != from) continue;
				if (f.Type == BacnetMstpFrameTypes.FRAME_TYPE_BACNET_DATA_NOT_EXPECTING_REPLY) { Deliver(f); return; }
				if (f.Type == BacnetMstpFrameTypes.FRAME_TYPE_REPLY_POSTPONED) return;
			}
		}

		byte Next(byte a) { return (byte)(a >= maxMaster ? 0 : a + 1); }

		/// <summary>Poll-For-Master to one station; true if it answered.</summary>
		bool Poll(byte station)
		{
			Write(BacnetMstpFrameTypes.FRAME_TYPE_POLL_FOR_MASTER, station, null);
			long end = Now + TusageTimeout;
			while (Now < end)
			{
				MstpFrame f = Receive((int)(end - Now));
				if (f == null) return false;
				if (f.Type == BacnetMstpFrameTypes.FRAME_TYPE_REPLY_TO_POLL_FOR_MASTER && f.Destination == ts && f.Source == station) return true;
				Handle(f); // e.g. the other master's own Poll-For-Master: answer it, or two sole masters never find each other
			}
			return false;
		}

		void PassToken()
		{
			if (ns == ts)
			{
				// sole master (so far): poll one station per token use, keep the token meanwhile
				ps = Next(ps);
				if (ps == ts) ps = Next(ps);
				if (Poll(ps)) { ns = ps; tokenCount = 0; }
				else { haveToken = true; return; }
			}
			else if (++tokenCount >= Npoll)
			{
				tokenCount = 0;
				ps = Next(ps);
				if (ps == ns || ps == ts) ps = Next(ts);
				if (ps != ns && Poll(ps)) ns = ps;
			}
			for (int attempt = 0; attempt < 2; attempt++)
			{
				Thread.Sleep(Math.Max(1, 80000 / baudRate)); // a token's time on the line: an idle ring does not spin the CPU
				Write(BacnetMstpFrameTypes.FRAME_TYPE_TOKEN, ns, null);
				MstpFrame f = Receive(TusageTimeout);
				if (f != null) { Handle(f); return; }
			}
			ns = ts;          // next station is gone: look again
			ps = ts;
			haveToken = true;
		}

		void Write(BacnetMstpFrameTypes type, byte dest, byte[] data)
		{
			byte[] frame = MstpFrame.Encode(type, dest, ts, data, data == null ? 0 : data.Length);
			port.Write(frame, 0, frame.Length);
		}
	}
}
