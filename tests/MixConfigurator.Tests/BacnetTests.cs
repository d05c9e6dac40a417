using System;
using System.Collections.Generic;
using System.IO.BACnet;
using Xunit;

namespace MixConfigurator.Tests
{
	public class BacnetTests
	{
		// A tiny server on the library: one stored REAL present value of AV 3, unknown objects get an Error.
		static BacnetClient StartServer(int port, Dictionary<string, BacnetValue> store)
		{
			BacnetClient server = new BacnetClient(new BacnetIpUdpProtocolTransport(port, "127.0.0.1"));
			server.OnWhoIs += (s, adr, lo, hi) => s.Iam(4711);
			server.OnReadPropertyRequest += (s, adr, id, obj, prop, idx) =>
			{
				BacnetValue v;
				if (store.TryGetValue(obj + "/" + prop, out v)) s.ReadPropertyResponse(adr, id, obj, prop, idx, new[] { v });
				else s.ErrorResponse(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROPERTY, id, BacnetErrorClasses.ERROR_CLASS_OBJECT, BacnetErrorCodes.ERROR_CODE_UNKNOWN_OBJECT);
			};
			server.OnWritePropertyRequest += (s, adr, id, obj, prop, idx, values, prio) =>
			{
				store[obj + "/" + prop] = values[0];
				s.SimpleAckResponse(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, id);
			};
			server.Start();
			return server;
		}

		[Fact]
		public void WhoIsReadWriteRoundTripOverBacnetIp()
		{
			Dictionary<string, BacnetValue> store = new Dictionary<string, BacnetValue>();
			BacnetObjectId av3 = new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 3);
			store[av3 + "/" + BacnetPropertyIds.PROP_PRESENT_VALUE] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, 1.5f);
			using (BacnetClient server = StartServer(47891, store))
			{
				BacnetClient client = new BacnetClient(new BacnetIpUdpProtocolTransport(47891, "127.0.0.1"), 1000, 2);
				BacnetAddress device = null;
				uint deviceId = 0;
				System.Threading.ManualResetEvent found = new System.Threading.ManualResetEvent(false);
				client.OnIam += (s, adr, id, maxApdu, seg, vendor) => { device = adr; deviceId = id; found.Set(); };
				client.Start();
				try
				{
					client.WhoIs();
					Assert.True(found.WaitOne(2000), "no I-Am");
					Assert.Equal(4711u, deviceId);

					IList<BacnetValue> values;
					Assert.True(client.ReadPropertyRequest(device, av3, BacnetPropertyIds.PROP_PRESENT_VALUE, out values));
					Assert.Equal(1.5f, values[0].Value);

					Assert.True(client.WritePropertyRequest(device, av3, BacnetPropertyIds.MYPROP_IP,
						new[] { new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING, "192.168.1.7") }));
					Assert.True(client.ReadPropertyRequest(device, av3, BacnetPropertyIds.MYPROP_IP, out values));
					Assert.Equal("192.168.1.7", values[0].Value);

					Exception e = Assert.Throws<Exception>(() => client.ReadPropertyRequest(device,
						new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_INPUT, 9), BacnetPropertyIds.PROP_PRESENT_VALUE, out values));
					Assert.Equal("Error from device: ERROR_CLASS_OBJECT - ERROR_CODE_UNKNOWN_OBJECT", e.Message);
				}
				finally { client.Dispose(); }
			}
		}

		[Fact]
		public void NoAnswerIsFalseAfterTimeout()
		{
			BacnetClient client = new BacnetClient(new BacnetIpUdpProtocolTransport(47892, "127.0.0.1"), 100, 2);
			client.Start();
			try
			{
				IList<BacnetValue> values;
				BacnetAddress nobody = new BacnetAddress(BacnetAddressTypes.IP, 0, new byte[] { 127, 0, 0, 1, 0xBA, 0xC9 });
				Assert.False(client.ReadPropertyRequest(nobody, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, 1), BacnetPropertyIds.PROP_MODEL_NAME, out values));
			}
			finally { client.Dispose(); }
		}

		[Fact]
		public void MstpFrameCrcsAreCheckedAndCorruptFramesDropped()
		{
			// Header CRC example of the standard: Token 0x05 -> 0x10 has CRC 0x8C; data 01 22 30 has data CRC 0x42EF, sent as ~ = 0xBD10.
			byte[] token = MstpFrame.Encode(BacnetMstpFrameTypes.FRAME_TYPE_TOKEN, 0x10, 0x05, null, 0);
			Assert.Equal(0x8C, token[7]);
			byte[] frame = MstpFrame.Encode(BacnetMstpFrameTypes.FRAME_TYPE_BACNET_DATA_NOT_EXPECTING_REPLY, 3, 1, new byte[] { 0x01, 0x22, 0x30 }, 3);
			Assert.Equal(0xBD10, (ushort)(frame[11] | (frame[12] << 8)));

			MstpFrameParser parser = new MstpFrameParser();
			List<MstpFrame> got = parser.Feed(frame, frame.Length);
			Assert.Single(got);
			Assert.Equal(new byte[] { 0x01, 0x22, 0x30 }, got[0].Data);

			byte[] badData = (byte[])frame.Clone();
			badData[9] ^= 0x10;
			byte[] badHeader = (byte[])frame.Clone();
			badHeader[3] = 4;
			Assert.Empty(parser.Feed(badData, badData.Length));
			Assert.Empty(parser.Feed(badHeader, badHeader.Length));
			Assert.Single(parser.Feed(token, token.Length)); // resyncs on the next good frame
		}
	}
}
