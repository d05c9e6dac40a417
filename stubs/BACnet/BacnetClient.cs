/*
 * Stands in for the outside open-source BACnet stack's BacnetClient (System.IO.BACnet): NPDU/APDU handling of
 * Who-Is/I-Am, ReadProperty and WriteProperty (ASHRAE 135 clauses 6, 20, 15.5, 15.9, 16.10), as a client
 * (requests with invoke ids, timeout and retries) and, for the device stand-in, as a server (request events
 * and the answers: I-Am, ReadProperty Complex-ACK, Simple-ACK, Error). No segmentation.
 */
using System.Collections.Generic;
using System.Threading;

namespace System.IO.BACnet
{
	public class BacnetClient : IDisposable
	{
		const byte PDU_CONFIRMED = 0x00, PDU_UNCONFIRMED = 0x10, PDU_SIMPLE_ACK = 0x20, PDU_COMPLEX_ACK = 0x30,
			PDU_ERROR = 0x50, PDU_REJECT = 0x60, PDU_ABORT = 0x70;
		const byte REJECT_UNRECOGNIZED_SERVICE = 9, ABORT_SEGMENTATION_NOT_SUPPORTED = 4;

		class Pending
		{
			public BacnetAddress Adr;
			public readonly ManualResetEvent Done = new ManualResetEvent(false);
			public byte PduType;
			public byte[] Buffer;
			public int Offset, End;
		}

		readonly int timeout, retries;
		readonly Dictionary<byte, Pending> pending = new Dictionary<byte, Pending>();
		int nextInvokeId;

		public IBacnetTransport Transport { get; private set; }
		public ushort VendorId = 260;

		public delegate void IamHandler(BacnetClient sender, BacnetAddress adr, uint deviceId, uint maxApdu, BacnetSegmentations segmentation, ushort vendorId);
		public delegate void WhoIsHandler(BacnetClient sender, BacnetAddress adr, int lowLimit, int highLimit);
		public delegate void ReadPropertyRequestHandler(BacnetClient sender, BacnetAddress adr, byte invokeId, BacnetObjectId objectId, BacnetPropertyIds propertyId, uint arrayIndex);
		public delegate void WritePropertyRequestHandler(BacnetClient sender, BacnetAddress adr, byte invokeId, BacnetObjectId objectId, BacnetPropertyIds propertyId, uint arrayIndex, IList<BacnetValue> values, byte priority);

		public event IamHandler OnIam;
		public event WhoIsHandler OnWhoIs;
		public event ReadPropertyRequestHandler OnReadPropertyRequest;
		public event WritePropertyRequestHandler OnWritePropertyRequest;

		public BacnetClient(IBacnetTransport transport, int timeout = 1000, int retries = 3)
		{
			Transport = transport;
			this.timeout = timeout;
			this.retries = Math.Max(1, retries);
		}

		public void Start()
		{
			Transport.MessageRecieved += OnRecieve;
			Transport.Start();
		}

		public void Dispose()
		{
			Transport.MessageRecieved -= OnRecieve;
			Transport.Dispose();
		}

		// ---------------------------------------------------------------- client side

		public void WhoIs(int lowLimit = -1, int highLimit = -1)
		{
			List<byte> b = Npdu(false);
			b.Add(PDU_UNCONFIRMED);
			b.Add((byte)BacnetUnconfirmedServices.SERVICE_UNCONFIRMED_WHO_IS);
			if (lowLimit >= 0 && highLimit >= 0)
			{
				Asn1.EncodeContextUnsigned(b, 0, (uint)lowLimit);
				Asn1.EncodeContextUnsigned(b, 1, (uint)highLimit);
			}
			Send(b, null, false);
		}

		public bool ReadPropertyRequest(BacnetAddress adr, BacnetObjectId objectId, BacnetPropertyIds propertyId, out IList<BacnetValue> valueList, byte invokeId = 0, uint arrayIndex = uint.MaxValue)
		{
			valueList = null;
			List<byte> body = new List<byte>();
			Asn1.EncodeContextObjectId(body, 0, objectId);
			Asn1.EncodeContextUnsigned(body, 1, (uint)propertyId);
			if (arrayIndex != Asn1.ArrayAll) Asn1.EncodeContextUnsigned(body, 2, arrayIndex);
			Pending p = Request(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROPERTY, body, invokeId);
			// A segmented Complex-ACK is recorded as an abort in Complete, so a read whose answer
			// needs more than one APDU returns false in this stub, while the library reassembles
			// the segments and returns the values.
			if (p == null || p.PduType != PDU_COMPLEX_ACK) return false;
			int pos = p.Offset;
			Asn1.DecodeContextObjectId(p.Buffer, ref pos, 0);
			uint prop, index;
			Asn1.DecodeContextUnsigned(p.Buffer, ref pos, 1, out prop);
			Asn1.DecodeContextUnsigned(p.Buffer, ref pos, 2, out index);
			if (!Asn1.IsOpening(p.Buffer, pos, 3)) return false;
			pos++;
			valueList = Asn1.DecodeValuesUntilClosing(p.Buffer, ref pos, 3);
			return true;
		}

		public bool WritePropertyRequest(BacnetAddress adr, BacnetObjectId objectId, BacnetPropertyIds propertyId, IEnumerable<BacnetValue> valueList, byte invokeId = 0)
		{
			List<byte> body = new List<byte>();
			Asn1.EncodeContextObjectId(body, 0, objectId);
			Asn1.EncodeContextUnsigned(body, 1, (uint)propertyId);
			Asn1.EncodeOpening(body, 3);
			foreach (BacnetValue v in valueList) Asn1.EncodeApplicationValue(body, v);
			Asn1.EncodeClosing(body, 3);
			Pending p = Request(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, body, invokeId);
			return p != null && p.PduType == PDU_SIMPLE_ACK;
		}

		/// <summary>Sends a confirmed request; null on timeout. A device Error throws, Reject/Abort come back as such.</summary>
		Pending Request(BacnetAddress adr, BacnetConfirmedServices service, List<byte> body, byte invokeId)
		{
			Pending p = new Pending { Adr = adr };
			lock (pending)
			{
				if (invokeId == 0)
					do { invokeId = (byte)(++nextInvokeId); } while (invokeId == 0 || pending.ContainsKey(invokeId));
				pending[invokeId] = p;
			}
			try
			{
				List<byte> b = Npdu(true);
				b.Add(PDU_CONFIRMED | 0x02);   // segmented response accepted (ignored: we never segment)
				b.Add(MaxApduCode());
				b.Add(invokeId);
				b.Add((byte)service);
				b.AddRange(body);
				for (int i = 0; i < retries; i++)
				{
					Send(b, adr, true);
					if (p.Done.WaitOne(timeout)) break;
				}
			}
			finally
			{
				lock (pending) pending.Remove(invokeId);
			}
			if (!p.Done.WaitOne(0)) return null;
			if (p.PduType == PDU_ERROR)
			{
				int pos = p.Offset;
				BacnetValue cls = Asn1.DecodeApplicationValue(p.Buffer, ref pos);
				BacnetValue code = Asn1.DecodeApplicationValue(p.Buffer, ref pos);
				throw new Exception("Error from device: " + (BacnetErrorClasses)Convert.ToUInt32(cls.Value) + " - " + (BacnetErrorCodes)Convert.ToUInt32(code.Value));
			}
			return p;
		}

		byte MaxApduCode()
		{
			int m = Transport.MaxApdu;
			return (byte)(m >= 1476 ? 5 : m >= 1024 ? 4 : m >= 480 ? 3 : m >= 206 ? 2 : m >= 128 ? 1 : 0);
		}

		// ---------------------------------------------------------------- server side

		/// <summary>I-Am for this device; receiver == null broadcasts it.</summary>
		public void Iam(uint deviceId, BacnetSegmentations segmentation = BacnetSegmentations.SEGMENTATION_NONE, BacnetAddress receiver = null)
		{
			List<byte> b = Npdu(false);
			b.Add(PDU_UNCONFIRMED);
			b.Add((byte)BacnetUnconfirmedServices.SERVICE_UNCONFIRMED_I_AM);
			Asn1.EncodeApplicationValue(b, new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, deviceId)));
			Asn1.EncodeApplicationValue(b, new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)Transport.MaxApdu));
			Asn1.EncodeApplicationValue(b, new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)segmentation));
			Asn1.EncodeApplicationValue(b, new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)VendorId));
			Send(b, receiver, false);
		}

		public void ReadPropertyResponse(BacnetAddress adr, byte invokeId, BacnetObjectId objectId, BacnetPropertyIds propertyId, uint arrayIndex, IEnumerable<BacnetValue> values)
		{
			List<byte> b = Npdu(false);
			b.Add(PDU_COMPLEX_ACK);
			b.Add(invokeId);
			b.Add((byte)BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROPERTY);
			Asn1.EncodeContextObjectId(b, 0, objectId);
			Asn1.EncodeContextUnsigned(b, 1, (uint)propertyId);
			if (arrayIndex != Asn1.ArrayAll) Asn1.EncodeContextUnsigned(b, 2, arrayIndex);
			Asn1.EncodeOpening(b, 3);
			foreach (BacnetValue v in values) Asn1.EncodeApplicationValue(b, v);
			Asn1.EncodeClosing(b, 3);
			// The size check leaves out the two NPDU bytes. An answer longer than the transport's
			// MaxApdu is replaced here by an Abort with reason segmentation-not-supported. The
			// library can instead send it in segments when the requester accepts segmentation.
			if (b.Count - 2 > Transport.MaxApdu)
				b = AbortPdu(invokeId);
			Send(b, adr, false);
		}

		public void SimpleAckResponse(BacnetAddress adr, BacnetConfirmedServices service, byte invokeId)
		{
			List<byte> b = Npdu(false);
			b.AddRange(new[] { PDU_SIMPLE_ACK, invokeId, (byte)service });
			Send(b, adr, false);
		}

		public void ErrorResponse(BacnetAddress adr, BacnetConfirmedServices service, byte invokeId, BacnetErrorClasses errorClass, BacnetErrorCodes errorCode)
		{
			List<byte> b = Npdu(false);
			b.AddRange(new[] { PDU_ERROR, invokeId, (byte)service });
			Asn1.EncodeApplicationValue(b, new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)errorClass));
			Asn1.EncodeApplicationValue(b, new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)errorCode));
			Send(b, adr, false);
		}

		// ---------------------------------------------------------------- NPDU and receive

		static List<byte> Npdu(bool expectingReply)
		{
			return new List<byte> { 0x01, (byte)(expectingReply ? 0x04 : 0x00) };
		}

		void Send(List<byte> npdu, BacnetAddress dest, bool expectingReply)
		{
			byte[] a = npdu.ToArray();
			Transport.Send(a, a.Length, dest, expectingReply);
		}

		void OnRecieve(IBacnetTransport sender, byte[] buf, int offset, int length, BacnetAddress remote)
		{
			int end = offset + length;
			if (length < 3 || buf[offset] != 0x01) return;
			byte control = buf[offset + 1];
			if ((control & 0x80) != 0) return;  // network layer message
			int p = offset + 2;
			if ((control & 0x20) != 0) p += 3 + buf[p + 2];   // DNET, DLEN, DADR
			if ((control & 0x08) != 0) p += 3 + buf[p + 2];   // SNET, SLEN, SADR
			if ((control & 0x20) != 0) p++;                   // hop count
			if (p >= end) return;
			byte[] apdu = new byte[end - p];
			Array.Copy(buf, p, apdu, 0, apdu.Length);
			byte type = (byte)(apdu[0] & 0xF0);
			switch (type)
			{
				case PDU_UNCONFIRMED: OnUnconfirmed(remote, apdu); break;
				case PDU_CONFIRMED: OnConfirmed(remote, apdu); break;
				case PDU_SIMPLE_ACK: Complete(remote, apdu, apdu[1], 3); break;
				case PDU_COMPLEX_ACK: if ((apdu[0] & 0x08) == 0) Complete(remote, apdu, apdu[1], 3); else Complete(remote, apdu, apdu[1], -1); break;
				case PDU_ERROR: Complete(remote, apdu, apdu[1], 3); break;
				case PDU_REJECT:
				case PDU_ABORT: Complete(remote, apdu, apdu[1], 3); break;
			}
		}

		void Complete(BacnetAddress remote, byte[] apdu, byte invokeId, int dataOffset)
		{
			Pending p;
			lock (pending)
				if (!pending.TryGetValue(invokeId, out p) || !p.Adr.Equals(remote)) return;
			p.PduType = dataOffset < 0 ? PDU_ABORT : (byte)(apdu[0] & 0xF0); // a segmented ACK counts as a failure
			p.Buffer = apdu;
			p.Offset = dataOffset;
			p.End = apdu.Length;
			p.Done.Set();
		}

		void OnUnconfirmed(BacnetAddress remote, byte[] apdu)
		{
			int pos = 2;
			if (apdu[1] == (byte)BacnetUnconfirmedServices.SERVICE_UNCONFIRMED_I_AM)
			{
				IamHandler h = OnIam;
				if (h == null) return;
				BacnetObjectId id = (BacnetObjectId)Asn1.DecodeApplicationValue(apdu, ref pos).Value;
				uint maxApdu = Convert.ToUInt32(Asn1.DecodeApplicationValue(apdu, ref pos).Value);
				uint seg = Convert.ToUInt32(Asn1.DecodeApplicationValue(apdu, ref pos).Value);
				uint vendor = Convert.ToUInt32(Asn1.DecodeApplicationValue(apdu, ref pos).Value);
				h(this, remote, id.instance, maxApdu, (BacnetSegmentations)seg, (ushort)vendor);
			}
			else if (apdu[1] == (byte)BacnetUnconfirmedServices.SERVICE_UNCONFIRMED_WHO_IS)
			{
				WhoIsHandler h = OnWhoIs;
				if (h == null) return;
				uint low, high;
				if (Asn1.DecodeContextUnsigned(apdu, ref pos, 0, out low) && Asn1.DecodeContextUnsigned(apdu, ref pos, 1, out high))
					h(this, remote, (int)low, (int)high);
				else
					h(this, remote, -1, -1);
			}
		}

		void OnConfirmed(BacnetAddress remote, byte[] apdu)
		{
			if (OnReadPropertyRequest == null && OnWritePropertyRequest == null) return; // not a server
			byte invokeId = apdu[2];
			// A segmented confirmed request gets an Abort from this stub instead of being
			// reassembled as the library does.
			if ((apdu[0] & 0x08) != 0)
			{
				Send(AbortPdu(invokeId), remote, false);
				return;
			}
			byte service = apdu[3];
			int pos = 4;
			if (service == (byte)BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROPERTY && OnReadPropertyRequest != null)
			{
				BacnetObjectId id = Asn1.DecodeContextObjectId(apdu, ref pos, 0);
				uint prop, index;
				Asn1.DecodeContextUnsigned(apdu, ref pos, 1, out prop);
				if (!Asn1.DecodeContextUnsigned(apdu, ref pos, 2, out index)) index = Asn1.ArrayAll;
				OnReadPropertyRequest(this, remote, invokeId, id, (BacnetPropertyIds)prop, index);
			}
			else if (service == (byte)BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY && OnWritePropertyRequest != null)
			{
				BacnetObjectId id = Asn1.DecodeContextObjectId(apdu, ref pos, 0);
				uint prop, index, priority;
				Asn1.DecodeContextUnsigned(apdu, ref pos, 1, out prop);
				if (!Asn1.DecodeContextUnsigned(apdu, ref pos, 2, out index)) index = Asn1.ArrayAll;
				if (!Asn1.IsOpening(apdu, pos, 3)) return;
				pos++;
				List<BacnetValue> values = Asn1.DecodeValuesUntilClosing(apdu, ref pos, 3);
				if (!Asn1.DecodeContextUnsigned(apdu, ref pos, 4, out priority)) priority = 16;
				OnWritePropertyRequest(this, remote, invokeId, id, (BacnetPropertyIds)prop, index, values, (byte)priority);
			}
			else
			{
				List<byte> b = Npdu(false);
				b.AddRange(new[] { PDU_REJECT, invokeId, REJECT_UNRECOGNIZED_SERVICE });
				Send(b, remote, false);
			}
		}

		static List<byte> AbortPdu(byte invokeId)
		{
			List<byte> b = Npdu(false);
			b.AddRange(new byte[] { PDU_ABORT | 0x01, invokeId, ABORT_SEGMENTATION_NOT_SUPPORTED });
			return b;
		}
	}
}
