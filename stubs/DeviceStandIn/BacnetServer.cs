/*
 * Stand-in for the BACnet side of an eldaLio module (stubs/DeviceStandIn): serves Who-Is/I-Am, ReadProperty and
 * WriteProperty over BACnet/IP (loopback UDP) or MS/TP (a pty), through the stubs/BACnet library.
 * The object/property table follows one plain rule taken from what the modules' createBacnetObjects use
 * (src/BacnetObjects.cs, src/Modules/*): the device object (standard properties + the vendor's MYPROP_*) and,
 * for each of AI, AO, AV, BI, BO, BV, MSI, MSV and ACC, the instances 0..127 (the modules use numbers below 64
 * plus loop offsets; the VAV14's numbers of src/Settings/SANBacnetRegisters.cs are all inside) with the properties
 * below. Writes are stored and read back; an unknown object or property gets a BACnet Error.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;

namespace DeviceStandIn
{
	class BacnetServer
	{
		const uint Instances = 128;
		const BacnetApplicationTags REAL = BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL,
			UNSIGNED = BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT,
			ENUMERATED = BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED,
			BOOLEAN = BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN,
			STRING = BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING,
			OBJECT_ID = BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID;

		readonly Device device;
		uint deviceId;
		readonly BacnetClient client;
		readonly string link;
		readonly Dictionary<string, BacnetValue> written = new Dictionary<string, BacnetValue>();

		public BacnetServer(Device device, uint deviceId, IBacnetTransport transport, string link)
		{
			this.device = device;
			this.deviceId = deviceId;
			this.link = link;
			client = new BacnetClient(transport) { VendorId = 826 };
			client.OnWhoIs += OnWhoIs;
			client.OnReadPropertyRequest += OnReadProperty;
			client.OnWritePropertyRequest += OnWriteProperty;
		}

		/// <summary>Starts the BACnet links given on the command line; returns how many.
		/// Device id: --device-id, else 826000 + MS/TP MAC (the modules' default rule), else 826000 + Modbus address.</summary>
		public static int StartLinks(Device device)
		{
			int links = 0;
			bool ip = Program.Options.ContainsKey("bacnet-ip"), mstp = Program.Options.ContainsKey("mstp");
			if (!ip && !mstp) return 0;
			byte mac = byte.Parse(Program.Get("mac", device.Address.ToString()));
			uint deviceId = uint.Parse(Program.Get("device-id", (826000 + (mstp ? mac : device.Address)).ToString()));
			if (ip)
			{
				new BacnetServer(device, deviceId, new BacnetIpUdpProtocolTransport(int.Parse(Program.Options["bacnet-ip"]), "127.0.0.1"), "IP").Start();
				links++;
			}
			if (mstp)
			{
				new BacnetServer(device, deviceId, new BacnetMstpProtocolTransport(Program.Options["mstp"], int.Parse(Program.Get("baud", "38400")), mac), "MS/TP").Start();
				links++;
			}
			return links;
		}

		public void Start()
		{
			client.Start();
			BacnetIpUdpProtocolTransport ip = client.Transport as BacnetIpUdpProtocolTransport;
			Device.Log("BACnet " + link + ": device " + deviceId + (ip != null ? " at " + ip.LocalEndPoint : ""));
			client.Iam(deviceId, BacnetSegmentations.SEGMENTATION_NONE);
		}

		void OnWhoIs(BacnetClient sender, BacnetAddress adr, int low, int high)
		{
			bool mine = low < 0 || (deviceId >= low && deviceId <= high);
			Device.Log("BACnet " + link + " Who-Is " + (low < 0 ? "all" : low + ".." + high) + " from " + adr + (mine ? " -> I-Am " + deviceId : " (not for us)"));
			if (mine) sender.Iam(deviceId, BacnetSegmentations.SEGMENTATION_NONE);
		}

		static string Key(BacnetObjectId obj, BacnetPropertyIds prop) { return obj + "/" + prop; }

		/// <summary>The default value of a property, or false if the object/property does not exist (with the error to answer).</summary>
		bool Lookup(BacnetObjectId obj, BacnetPropertyIds prop, out BacnetValue value, out bool readOnly, out BacnetErrorClasses errClass, out BacnetErrorCodes errCode)
		{
			value = default(BacnetValue);
			readOnly = false;
			errClass = BacnetErrorClasses.ERROR_CLASS_OBJECT;
			errCode = BacnetErrorCodes.ERROR_CODE_UNKNOWN_OBJECT;
			bool isDevice = obj.type == BacnetObjectTypes.OBJECT_DEVICE;
			if (isDevice ? obj.instance != deviceId : !IsPointType(obj.type) || obj.instance >= Instances) return false;

			errClass = BacnetErrorClasses.ERROR_CLASS_PROPERTY;
			errCode = BacnetErrorCodes.ERROR_CODE_UNKNOWN_PROPERTY;
			object v = null;
			BacnetApplicationTags tag = UNSIGNED;
			readOnly = true;
			switch (prop)
			{
				case BacnetPropertyIds.PROP_OBJECT_IDENTIFIER: tag = OBJECT_ID; v = obj; break;
				case BacnetPropertyIds.PROP_OBJECT_TYPE: tag = ENUMERATED; v = (uint)obj.type; break;
				case BacnetPropertyIds.PROP_OBJECT_NAME: tag = STRING; v = isDevice ? device.Name + "-" + deviceId : obj.type.ToString().Substring(7) + "-" + obj.instance; readOnly = false; break;
			}
			if (v == null && isDevice)
			{
				readOnly = true;
				switch (prop)
				{
					case BacnetPropertyIds.PROP_MODEL_NAME: tag = STRING; v = device.Name; break;
					case BacnetPropertyIds.PROP_VENDOR_NAME: tag = STRING; v = "eldaLio"; break;
					case BacnetPropertyIds.PROP_VENDOR_IDENTIFIER: v = 826u; break;
					case BacnetPropertyIds.PROP_FIRMWARE_REVISION:
					case BacnetPropertyIds.PROP_APPLICATION_SOFTWARE_VERSION: tag = STRING; v = device.Version / 10 + "." + device.Version % 10; break;
					case BacnetPropertyIds.PROP_MAX_APDU_LENGTH_ACCEPTED: v = (uint)client.Transport.MaxApdu; break;
					case BacnetPropertyIds.PROP_SEGMENTATION_SUPPORTED: tag = ENUMERATED; v = (uint)BacnetSegmentations.SEGMENTATION_NONE; break;
					case BacnetPropertyIds.PROP_PROTOCOL_VERSION: v = 1u; break;
					case BacnetPropertyIds.PROP_PROTOCOL_REVISION: v = 14u; break;
					case BacnetPropertyIds.MYPROP_HARDWARE_VERSION: v = 1u; break;
					case BacnetPropertyIds.MYPROP_MODBUS_REG_0: v = (uint)device.GetRegister(0); break;
					case BacnetPropertyIds.MYPROP_BAUDRATE: v = 38400u; break;
					case BacnetPropertyIds.MYPROP_VALID_FRAMES:
					case BacnetPropertyIds.MYPROP_VALID_FRAMES_NOT_FOR_US:
					case BacnetPropertyIds.MYPROP_ERROR_FRAMES:
					case BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES: v = 0u; break;
				}
				if (v == null)
				{
					readOnly = false;
					switch (prop)
					{
						case BacnetPropertyIds.MYPROP_USER_BAUDRATE: v = 38400u; break;
						case BacnetPropertyIds.MYPROP_IP: tag = STRING; v = "192.168.1.100"; break;
						case BacnetPropertyIds.MYPROP_SUBNET: tag = STRING; v = "255.255.255.0"; break;
						case BacnetPropertyIds.MYPROP_GATEWAY: tag = STRING; v = "192.168.1.1"; break;
						case BacnetPropertyIds.MYPROP_HTTPPORT: v = 80u; break;
						case BacnetPropertyIds.MYPROP_UDPPORT: v = 47808u; break;
						case BacnetPropertyIds.MYPROP_RS485BIASING: v = 0u; break;
					}
				}
			}
			else if (v == null)
			{
				readOnly = false;
				BacnetApplicationTags pvTag = PresentValueTag(obj.type);
				bool analog = pvTag == REAL;
				bool commandable = obj.type == BacnetObjectTypes.OBJECT_ANALOG_OUTPUT || obj.type == BacnetObjectTypes.OBJECT_BINARY_OUTPUT
					|| obj.type == BacnetObjectTypes.OBJECT_ANALOG_VALUE || obj.type == BacnetObjectTypes.OBJECT_BINARY_VALUE
					|| obj.type == BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE;
				switch (prop)
				{
					case BacnetPropertyIds.PROP_PRESENT_VALUE: tag = pvTag; v = DefaultValue(pvTag); break;
					case BacnetPropertyIds.PROP_RELINQUISH_DEFAULT: if (commandable) { tag = pvTag; v = DefaultValue(pvTag); } break;
					case BacnetPropertyIds.PROP_OUT_OF_SERVICE: tag = BOOLEAN; v = false; break;
					case BacnetPropertyIds.PROP_UNITS: if (analog || obj.type == BacnetObjectTypes.OBJECT_ACCUMULATOR) { tag = ENUMERATED; v = 95u; } break; // 95 = no-units
					case BacnetPropertyIds.PROP_COV_INCREMENT:
					case BacnetPropertyIds.PROP_HIGH_LIMIT:
					case BacnetPropertyIds.PROP_LOW_LIMIT: if (analog) { tag = REAL; v = prop == BacnetPropertyIds.PROP_HIGH_LIMIT ? 100f : prop == BacnetPropertyIds.PROP_COV_INCREMENT ? 1f : 0f; } break;
					case BacnetPropertyIds.PROP_NUMBER_OF_STATES: if (pvTag == UNSIGNED && obj.type != BacnetObjectTypes.OBJECT_ACCUMULATOR) v = 4u; break;
					case BacnetPropertyIds.MYPROP_FILTER: if (analog) v = 0u; break;
					case BacnetPropertyIds.MYPROP_OFFSET:
					case BacnetPropertyIds.MYPROP_STEP: if (analog) { tag = REAL; v = prop == BacnetPropertyIds.MYPROP_STEP ? 0.5f : 0f; } break;
					case BacnetPropertyIds.MYPROP_DISPLAY_POINT_ACTIVE:
					case BacnetPropertyIds.MYPROP_EDITABLE: tag = STRING; v = "1"; break;
				}
			}
			if (v == null) return false;
			value = new BacnetValue(tag, v);
			return true;
		}

		static bool IsPointType(BacnetObjectTypes t)
		{
			switch (t)
			{
				case BacnetObjectTypes.OBJECT_ANALOG_INPUT: case BacnetObjectTypes.OBJECT_ANALOG_OUTPUT: case BacnetObjectTypes.OBJECT_ANALOG_VALUE:
				case BacnetObjectTypes.OBJECT_BINARY_INPUT: case BacnetObjectTypes.OBJECT_BINARY_OUTPUT: case BacnetObjectTypes.OBJECT_BINARY_VALUE:
				case BacnetObjectTypes.OBJECT_MULTI_STATE_INPUT: case BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE: case BacnetObjectTypes.OBJECT_ACCUMULATOR:
					return true;
			}
			return false;
		}

		static BacnetApplicationTags PresentValueTag(BacnetObjectTypes t)
		{
			switch (t)
			{
				case BacnetObjectTypes.OBJECT_ANALOG_INPUT: case BacnetObjectTypes.OBJECT_ANALOG_OUTPUT: case BacnetObjectTypes.OBJECT_ANALOG_VALUE: return REAL;
				case BacnetObjectTypes.OBJECT_BINARY_INPUT: case BacnetObjectTypes.OBJECT_BINARY_OUTPUT: case BacnetObjectTypes.OBJECT_BINARY_VALUE: return ENUMERATED;
				default: return UNSIGNED; // multi-state (states count from 1) and accumulator
			}
		}

		static object DefaultValue(BacnetApplicationTags tag)
		{
			return tag == REAL ? (object)0f : tag == UNSIGNED ? (object)1u : (object)0u;
		}

		void OnReadProperty(BacnetClient sender, BacnetAddress adr, byte invokeId, BacnetObjectId obj, BacnetPropertyIds prop, uint arrayIndex)
		{
			BacnetValue value; bool readOnly; BacnetErrorClasses ec; BacnetErrorCodes code;
			string what = "BACnet " + link + " ReadProperty " + obj + " " + prop + " from " + adr;
			if (!Lookup(obj, prop, out value, out readOnly, out ec, out code))
			{
				Device.Log(what + " -> " + ec + " " + code);
				sender.ErrorResponse(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROPERTY, invokeId, ec, code);
				return;
			}
			if (arrayIndex != uint.MaxValue)
			{
				Device.Log(what + "[" + arrayIndex + "] -> not an array");
				sender.ErrorResponse(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROPERTY, invokeId, BacnetErrorClasses.ERROR_CLASS_PROPERTY, BacnetErrorCodes.ERROR_CODE_PROPERTY_IS_NOT_AN_ARRAY);
				return;
			}
			BacnetValue stored;
			lock (written)
				if (written.TryGetValue(Key(obj, prop), out stored)) value = stored;
			Device.Log(what + " -> " + value.Value);
			sender.ReadPropertyResponse(adr, invokeId, obj, prop, arrayIndex, new[] { value });
		}

		void OnWriteProperty(BacnetClient sender, BacnetAddress adr, byte invokeId, BacnetObjectId obj, BacnetPropertyIds prop, uint arrayIndex, IList<BacnetValue> values, byte priority)
		{
			BacnetValue old; bool readOnly; BacnetErrorClasses ec; BacnetErrorCodes code;
			string what = "BACnet " + link + " WriteProperty " + obj + " " + prop + " = " + (values.Count > 0 ? values[0].Value : "") + " from " + adr;
			if (!Lookup(obj, prop, out old, out readOnly, out ec, out code)) { }
			else if (obj.type == BacnetObjectTypes.OBJECT_DEVICE && prop == BacnetPropertyIds.PROP_OBJECT_IDENTIFIER && values.Count == 1
				&& values[0].Value is BacnetObjectId && ((BacnetObjectId)values[0].Value).type == BacnetObjectTypes.OBJECT_DEVICE)
			{
				// the device's instance number is changed by writing its object identifier
				deviceId = ((BacnetObjectId)values[0].Value).instance;
				Device.Log(what + " -> ok, device " + deviceId);
				sender.SimpleAckResponse(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, invokeId);
				return;
			}
			else if (readOnly) { ec = BacnetErrorClasses.ERROR_CLASS_PROPERTY; code = BacnetErrorCodes.ERROR_CODE_WRITE_ACCESS_DENIED; }
			else if (values.Count != 1 || !Coerce(values[0], old.Tag, out old)) { ec = BacnetErrorClasses.ERROR_CLASS_PROPERTY; code = BacnetErrorCodes.ERROR_CODE_INVALID_DATA_TYPE; }
			else
			{
				lock (written) written[Key(obj, prop)] = old;
				Device.Log(what + " -> ok");
				sender.SimpleAckResponse(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, invokeId);
				return;
			}
			Device.Log(what + " -> " + ec + " " + code);
			sender.ErrorResponse(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, invokeId, ec, code);
		}

		/// <summary>A written value in the property's own type: numbers convert among each other, strings stay strings.</summary>
		static bool Coerce(BacnetValue v, BacnetApplicationTags tag, out BacnetValue result)
		{
			result = default(BacnetValue);
			bool isString = v.Value is string;
			if ((tag == STRING) != isString || v.Value == null || tag == OBJECT_ID) return false;
			try
			{
				object o = tag == STRING ? v.Value : tag == REAL ? (object)Convert.ToSingle(v.Value)
					: tag == BOOLEAN ? (object)Convert.ToBoolean(v.Value) : (object)Convert.ToUInt32(v.Value);
				result = new BacnetValue(tag, o);
				return true;
			}
			catch (Exception) { return false; }
		}
	}
}
