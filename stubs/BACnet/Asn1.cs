/*
 * Stands in for the outside open-source BACnet stack (System.IO.BACnet.Serialize.ASN1): the BACnet tag
 * encoding (ASHRAE 135 clause 20.2) of the application values and context items that Who-Is/I-Am,
 * ReadProperty and WriteProperty carry.
 */
using System.Collections.Generic;
using System.Text;

namespace System.IO.BACnet
{
	internal static class Asn1
	{
		public const uint ArrayAll = uint.MaxValue;

		public static void EncodeTag(List<byte> b, byte tagNumber, bool context, uint lvt)
		{
			byte first = (byte)(context ? 0x08 : 0);
			if (tagNumber <= 14) first |= (byte)(tagNumber << 4); else first |= 0xF0;
			if (lvt <= 4) first |= (byte)lvt; else first |= 5;
			b.Add(first);
			if (tagNumber > 14) b.Add(tagNumber);
			if (lvt <= 4) return;
			if (lvt <= 253) b.Add((byte)lvt);
			else if (lvt <= 65535) { b.Add(254); b.Add((byte)(lvt >> 8)); b.Add((byte)lvt); }
			else { b.Add(255); b.Add((byte)(lvt >> 24)); b.Add((byte)(lvt >> 16)); b.Add((byte)(lvt >> 8)); b.Add((byte)lvt); }
		}

		public static void EncodeOpening(List<byte> b, byte tagNumber) { b.Add((byte)((tagNumber << 4) | 0x0E)); }
		public static void EncodeClosing(List<byte> b, byte tagNumber) { b.Add((byte)((tagNumber << 4) | 0x0F)); }

		static byte[] UnsignedBytes(uint v)
		{
			if (v < 0x100) return new[] { (byte)v };
			if (v < 0x10000) return new[] { (byte)(v >> 8), (byte)v };
			if (v < 0x1000000) return new[] { (byte)(v >> 16), (byte)(v >> 8), (byte)v };
			return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		}

		static byte[] SignedBytes(int v)
		{
			if (v >= -128 && v < 128) return new[] { (byte)v };
			if (v >= -32768 && v < 32768) return new[] { (byte)(v >> 8), (byte)v };
			if (v >= -8388608 && v < 8388608) return new[] { (byte)(v >> 16), (byte)(v >> 8), (byte)v };
			return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		}

		static byte[] BigEndian(byte[] little)
		{
			if (BitConverter.IsLittleEndian) Array.Reverse(little);
			return little;
		}

		static uint ObjectIdValue(BacnetObjectId id) { return ((uint)id.type << 22) | (id.instance & 0x3FFFFF); }

		static void EncodeItem(List<byte> b, byte tag, bool context, byte[] content)
		{
			EncodeTag(b, tag, context, (uint)content.Length);
			b.AddRange(content);
		}

		public static void EncodeContextUnsigned(List<byte> b, byte tag, uint v) { EncodeItem(b, tag, true, UnsignedBytes(v)); }
		public static void EncodeContextObjectId(List<byte> b, byte tag, BacnetObjectId id) { EncodeItem(b, tag, true, BigEndian(BitConverter.GetBytes(ObjectIdValue(id)))); }

		public static void EncodeApplicationValue(List<byte> b, BacnetValue v)
		{
			byte tag = (byte)v.Tag;
			switch (v.Tag)
			{
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_NULL: EncodeTag(b, tag, false, 0); break;
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN: EncodeTag(b, tag, false, Convert.ToBoolean(v.Value) ? 1u : 0u); break;
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT:
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED: EncodeItem(b, tag, false, UnsignedBytes(Convert.ToUInt32(v.Value))); break;
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT: EncodeItem(b, tag, false, SignedBytes(Convert.ToInt32(v.Value))); break;
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL: EncodeItem(b, tag, false, BigEndian(BitConverter.GetBytes(Convert.ToSingle(v.Value)))); break;
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE: EncodeItem(b, tag, false, BigEndian(BitConverter.GetBytes(Convert.ToDouble(v.Value)))); break;
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING:
					List<byte> s = new List<byte> { 0 }; // character set 0: ANSI X3.4 / UTF-8
					s.AddRange(Encoding.UTF8.GetBytes(Convert.ToString(v.Value)));
					EncodeItem(b, tag, false, s.ToArray());
					break;
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID:
					EncodeItem(b, tag, false, BigEndian(BitConverter.GetBytes(ObjectIdValue((BacnetObjectId)v.Value)))); break;
				// Any other tag, such as a date or time, is encoded here only if its value is
				// already a byte array, and otherwise throws. The library instead encodes typed
				// values such as DateTime.
				default:
					byte[] raw = v.Value as byte[];
					if (raw == null) throw new ArgumentException("Cannot encode " + v.Tag);
					EncodeItem(b, tag, false, raw);
					break;
			}
		}

		/// <summary>Reads one tag header; lvt is the length, the boolean value, or 6/7 for an opening/closing tag.</summary>
		public static void DecodeTag(byte[] buf, ref int pos, out byte tagNumber, out bool context, out uint lvt)
		{
			byte first = buf[pos++];
			tagNumber = (byte)(first >> 4);
			context = (first & 0x08) != 0;
			lvt = (uint)(first & 0x07);
			if (tagNumber == 15) tagNumber = buf[pos++];
			if (lvt != 5) return;
			byte l = buf[pos++];
			if (l <= 253) lvt = l;
			else if (l == 254) { lvt = (uint)((buf[pos] << 8) | buf[pos + 1]); pos += 2; }
			else { lvt = (uint)((buf[pos] << 24) | (buf[pos + 1] << 16) | (buf[pos + 2] << 8) | buf[pos + 3]); pos += 4; }
		}

		public static bool IsOpening(byte[] buf, int pos, byte tag) { return pos < buf.Length && buf[pos] == (byte)((tag << 4) | 0x0E); }
		public static bool IsClosing(byte[] buf, int pos, byte tag) { return pos < buf.Length && buf[pos] == (byte)((tag << 4) | 0x0F); }

		public static uint DecodeUnsigned(byte[] buf, int pos, uint len)
		{
			uint v = 0;
			for (int i = 0; i < len; i++) v = (v << 8) | buf[pos + i];
			return v;
		}

		static int DecodeSigned(byte[] buf, int pos, uint len)
		{
			int v = (buf[pos] & 0x80) != 0 ? -1 : 0;
			for (int i = 0; i < len; i++) v = (v << 8) | buf[pos + i];
			return v;
		}

		static byte[] Slice(byte[] buf, int pos, int len, bool reverse)
		{
			byte[] r = new byte[len];
			Array.Copy(buf, pos, r, 0, len);
			if (reverse && BitConverter.IsLittleEndian) Array.Reverse(r);
			return r;
		}

		public static BacnetObjectId DecodeObjectId(byte[] buf, int pos)
		{
			uint v = DecodeUnsigned(buf, pos, 4);
			return new BacnetObjectId((BacnetObjectTypes)(v >> 22), v & 0x3FFFFF);
		}

		/// <summary>Reads a context-tagged unsigned with the given tag number; false (pos unchanged) if the next item is something else.</summary>
		public static bool DecodeContextUnsigned(byte[] buf, ref int pos, byte tag, out uint value)
		{
			value = 0;
			if (pos >= buf.Length) return false;
			int p = pos;
			byte t; bool ctx; uint len;
			DecodeTag(buf, ref p, out t, out ctx, out len);
			if (!ctx || t != tag || len > 4) return false;
			value = DecodeUnsigned(buf, p, len);
			pos = p + (int)len;
			return true;
		}

		public static BacnetObjectId DecodeContextObjectId(byte[] buf, ref int pos, byte tag)
		{
			byte t; bool ctx; uint len;
			DecodeTag(buf, ref pos, out t, out ctx, out len);
			if (!ctx || t != tag || len != 4) throw new FormatException("Object identifier expected");
			BacnetObjectId id = DecodeObjectId(buf, pos);
			pos += 4;
			return id;
		}

		public static BacnetValue DecodeApplicationValue(byte[] buf, ref int pos)
		{
			byte tag; bool ctx; uint len;
			DecodeTag(buf, ref pos, out tag, out ctx, out len);
			if (ctx) throw new FormatException("Application tag expected");
			BacnetApplicationTags t = (BacnetApplicationTags)tag;
			if (t == BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN) return new BacnetValue(t, len != 0);
			int p = pos;
			pos += (int)len;
			switch (t)
			{
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_NULL: return new BacnetValue(t, null);
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT:
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED: return new BacnetValue(t, DecodeUnsigned(buf, p, len));
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT: return new BacnetValue(t, DecodeSigned(buf, p, len));
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL: return new BacnetValue(t, BitConverter.ToSingle(Slice(buf, p, 4, true), 0));
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE: return new BacnetValue(t, BitConverter.ToDouble(Slice(buf, p, 8, true), 0));
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING:
					if (len == 0) return new BacnetValue(t, "");
					if (buf[p] == 0) return new BacnetValue(t, Encoding.UTF8.GetString(buf, p + 1, (int)len - 1));
					if (buf[p] == 5) return new BacnetValue(t, Encoding.GetEncoding(28591).GetString(buf, p + 1, (int)len - 1)); // ISO 8859-1
					throw new FormatException("Unsupported character set " + buf[p]);
				case BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID: return new BacnetValue(t, DecodeObjectId(buf, p));
				// Dates, times, bit strings and octet strings come back here as raw content bytes.
				// The library decodes them into typed values.
				default: return new BacnetValue(t, Slice(buf, p, (int)len, false));
			}
		}

		/// <summary>Application values up to (not including) the closing tag with the given number.</summary>
		public static List<BacnetValue> DecodeValuesUntilClosing(byte[] buf, ref int pos, byte closingTag)
		{
			List<BacnetValue> values = new List<BacnetValue>();
			while (pos < buf.Length && !IsClosing(buf, pos, closingTag))
				values.Add(DecodeApplicationValue(buf, ref pos));
			if (pos >= buf.Length) throw new FormatException("Closing tag missing");
			pos++;
			return values;
		}
	}
}
