/*
 * Stands in for the outside open-source BACnet stack (System.IO.BACnet): address, object id and value types.
 */
using System.Linq;

namespace System.IO.BACnet
{
	public class BacnetAddress
	{
		public BacnetAddressTypes type;
		public ushort net;
		/// <summary>IP: [0..3] IPv4 address, [4..5] UDP port big-endian. MSTP: [0] = MAC.</summary>
		public byte[] adr;

		public BacnetAddress(BacnetAddressTypes type, ushort net, byte[] adr)
		{
			this.type = type;
			this.net = net;
			this.adr = adr ?? new byte[0];
		}

		public override string ToString()
		{
			return ToString(type);
		}

		public string ToString(BacnetAddressTypes asType)
		{
			if (asType == BacnetAddressTypes.IP && adr.Length >= 6)
				return adr[0] + "." + adr[1] + "." + adr[2] + "." + adr[3] + ":" + ((adr[4] << 8) | adr[5]);
			if (asType == BacnetAddressTypes.MSTP && adr.Length >= 1)
				return adr[0].ToString();
			return string.Join(":", adr.Select(b => b.ToString("X2")));
		}

		public override bool Equals(object obj)
		{
			BacnetAddress o = obj as BacnetAddress;
			return o != null && o.type == type && o.net == net && o.adr.SequenceEqual(adr);
		}

		public override int GetHashCode()
		{
			int h = (int)type;
			foreach (byte b in adr) h = h * 31 + b;
			return h;
		}
	}

	public struct BacnetObjectId
	{
		public BacnetObjectTypes type;
		public uint instance;

		public BacnetObjectId(BacnetObjectTypes type, uint instance)
		{
			this.type = type;
			this.instance = instance;
		}

		public override string ToString()
		{
			return type + ":" + instance;
		}
	}

	public struct BacnetValue
	{
		public BacnetApplicationTags Tag;
		public object Value;

		public BacnetValue(BacnetApplicationTags tag, object value)
		{
			Tag = tag;
			Value = value;
		}

		public override string ToString()
		{
			return Value == null ? "null" : Value.ToString();
		}
	}
}

// Namespaces of the outside stack that the program names in using lines only.
namespace System.IO.BACnet.Serialize { }
namespace System.IO.BACnet.Storage { }
