/*
 * Stands in for the outside open-source BACnet stack's MS/TP framing (System.IO.BACnet):
 * the frame of ASHRAE 135 clause 9 / Annex G: 55 FF, frame type, destination, source, length (BE),
 * header CRC-8, data, data CRC-16 (low byte first). Frames with a bad CRC are dropped.
 */
using System.Collections.Generic;

namespace System.IO.BACnet
{
	public enum BacnetMstpFrameTypes : byte
	{
		FRAME_TYPE_TOKEN = 0, FRAME_TYPE_POLL_FOR_MASTER = 1, FRAME_TYPE_REPLY_TO_POLL_FOR_MASTER = 2,
		FRAME_TYPE_TEST_REQUEST = 3, FRAME_TYPE_TEST_RESPONSE = 4, FRAME_TYPE_BACNET_DATA_EXPECTING_REPLY = 5,
		FRAME_TYPE_BACNET_DATA_NOT_EXPECTING_REPLY = 6, FRAME_TYPE_REPLY_POSTPONED = 7,
	}

	internal class MstpFrame
	{
		public const int MaxData = 501;
		public BacnetMstpFrameTypes Type;
		public byte Destination, Source;
		public byte[] Data;

		public static byte CrcHeader(byte data, byte crc)
		{
			int c = crc ^ data;
			c = c ^ (c << 1) ^ (c << 2) ^ (c << 3) ^ (c << 4) ^ (c << 5) ^ (c << 6) ^ (c << 7);
			return (byte)((c & 0xFE) ^ ((c >> 8) & 1));
		}

		public static ushort CrcData(byte data, ushort crc)
		{
			int low = (crc & 0xFF) ^ data;
			return (ushort)((crc >> 8) ^ (low << 8) ^ (low << 3) ^ (low << 12) ^ (low >> 4) ^ (low & 0x0F) ^ ((low & 0x0F) << 7));
		}

		public static byte[] Encode(BacnetMstpFrameTypes type, byte dest, byte src, byte[] data, int length)
		{
			byte[] f = new byte[8 + (length > 0 ? length + 2 : 0)];
			f[0] = 0x55; f[1] = 0xFF; f[2] = (byte)type; f[3] = dest; f[4] = src;
			f[5] = (byte)(length >> 8); f[6] = (byte)length;
			byte hc = 0xFF;
			for (int i = 2; i < 7; i++) hc = CrcHeader(f[i], hc);
			f[7] = (byte)~hc;
			if (length == 0) return f;
			ushort dc = 0xFFFF;
			for (int i = 0; i < length; i++) { f[8 + i] = data[i]; dc = CrcData(data[i], dc); }
			dc = (ushort)~dc;
			f[8 + length] = (byte)dc;
			f[9 + length] = (byte)(dc >> 8);
			return f;
		}
	}

	/// <summary>Collects bytes from the line and cuts them into valid frames.</summary>
	internal class MstpFrameParser
	{
		readonly List<byte> buf = new List<byte>();
		public int ErrorFrames;

		public bool Pending { get { return buf.Count > 0; } }
		public void Reset() { buf.Clear(); }

		public List<MstpFrame> Feed(byte[] data, int count)
		{
			for (int i = 0; i < count; i++) buf.Add(data[i]);
			List<MstpFrame> frames = new List<MstpFrame>();
			while (true)
			{
				int start = 0;
				while (start < buf.Count && !(buf[start] == 0x55 && (start + 1 == buf.Count || buf[start + 1] == 0xFF))) start++;
				buf.RemoveRange(0, start);
				if (buf.Count < 8) return frames;
				byte hc = 0xFF;
				for (int i = 2; i < 8; i++) hc = MstpFrame.CrcHeader(buf[i], hc);
				int len = (buf[5] << 8) | buf[6];
				if (hc != 0x55 || len > MstpFrame.MaxData)
				{
					ErrorFrames++;
					buf.RemoveAt(0);
					continue;
				}
				int total = 8 + (len > 0 ? len + 2 : 0);
				if (buf.Count < total) return frames;
				ushort dc = 0xFFFF;
				for (int i = 8; i < total; i++) dc = MstpFrame.CrcData(buf[i], dc);
				if (len > 0 && dc != 0xF0B8)
				{
					ErrorFrames++;
					buf.RemoveAt(0);
					continue;
				}
				frames.Add(new MstpFrame
				{
					Type = (BacnetMstpFrameTypes)buf[2], Destination = buf[3], Source = buf[4],
					Data = buf.GetRange(8, len).ToArray(),
				});
				buf.RemoveRange(0, total);
			}
		}
	}
}
