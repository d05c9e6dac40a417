/*
 * Describes one kind of I/O module with four universal inputs and four analog outputs. It builds
 * the module's register table, keyed by name, either as Modbus-style addresses (for the Modbus,
 * USB and TCP links) or as BACnet object/property pairs (for a BACnet client). Each constructor
 * stores its flags first, fills the table, then calls CreateControls, so the table exists before
 * the controls are built. The isIpModule flag picks register groups and which network or
 * frame-counter entries exist. It must therefore be set before the table is filled.
 */
using System;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public partial class Module4U4A : Module
    {
        protected bool isBacNetSlave;
        protected bool isIpModule;
        protected bool isBacnetModule;
        protected uint bacnetId;

        /// <summary>
        /// Input and output counts drive the loops and the size of universalInputTemperatureUnits,
        /// so they must hold their final values before createRegisters or createBacnetObjects runs.
        /// </summary>
        protected int noOfUI = 4;
        protected int noOfAO = 4;

        internal string oldValue = string.Empty;

        /// <summary>
        /// Modbus constructor. isIpModule keeps its default false, so the BACnet-related registers
        /// in createRegisters land in group 2.
        /// </summary>
        public Module4U4A(byte addr, Communication.Modbus mb)
            : base(addr, mb)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// A call with only a USB link binds to this overload, not the one with the optional flag,
        /// because C# prefers the candidate that needs no omitted optional arguments.
        /// </summary>
        public Module4U4A(Communication.USB usb)
            : base(usb)
        {
            createRegisters();
            CreateControls();
        }

        public Module4U4A(byte addr, Communication.TCP tcp)
            : base(addr, tcp)
        {
            createRegisters();
            CreateControls();
        }

        public Module4U4A(Communication.USB usb, bool ipModule = false)
            : base(usb)
        {
            // Set before createRegisters, which reads isIpModule to choose group 3 or 2 for the
            // BACnet address and device ID registers.
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        public Module4U4A(byte addr, Communication.TCP tcp, bool ipModule = false)
            : base(addr, tcp)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        public Module4U4A(BacNode type, BacnetClient comm, bool _isIpModule = false)
            : base(type, comm)
        {
            // Both flags and bacnetId must be set before createBacnetObjects. It uses bacnetId as
            // the device object instance, and uses isIpModule and isBacnetModule to choose which
            // entries to add.
            isBacnetModule = true;
            isIpModule = _isIpModule;
            bacnetId = type.device_id;
            createBacnetObjects();
            CreateControls();

            // Runs only for IP modules, after CreateControls has built the controls.
            if (isIpModule)
            {
                CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", 2, "2");
            }
        }

        /// <summary>
        /// Static, so the identifier can be read without constructing a module.
        /// </summary>
        public static byte getId()
        {
            return 0x56;
        }

        public override string getName()
        {
            return "4U4A-H";
        }

        /// <summary>
        /// Returns the same text as getName, so the static and instance names must be kept in step.
        /// </summary>
        public static string getStaticString()
        {
            return "4U4A-H";
        }

        protected void createRegisters()
        {
            // Each of the four inputs starts in °C; the loop below fills one entry per input.
            universalInputTemperatureUnits = new string[noOfUI];

            // The first Reg argument groups entries: 0 for universal inputs, 1 for analog outputs,
            // 2 for device and serial data, and 3 for some network-side registers.
            registers.Add("MODULE_TYPE_VERSION", new Module.Reg(2, 0, RegisterSize.u16, RegisterType.RO, (ushort)0));
            registers.Add("HARDWARE_VERSION", new Module.Reg(2, 0x81, RegisterSize.u16, RegisterType.RO));
            registers.Add("ADDR_DIP_SWITCH", new Module.Reg(2, 0x01, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_DIP_SWITCH", new Module.Reg(2, 0x02, RegisterSize.u16, RegisterType.RO));
            // The u32 counters take two 16-bit addresses each, which is why the offsets step by 2
            // (0x03, 0x05, 0x07).
            registers.Add("RECEIVED_FRAMES_COUNTER", new Module.Reg(2, 0x03, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_FRAMES_COUNTER", new Module.Reg(2, 0x05, RegisterSize.u32, RegisterType.RO));
            registers.Add("TRANSMITTED_FRAME_COUNTER", new Module.Reg(2, 0x07, RegisterSize.u32, RegisterType.RO));
            registers.Add("FREE_MODBUS_TCP_SOCKETS_COUNTER", new Module.Reg(3, 0x124, RegisterSize.u16, RegisterType.RO));

            for (int i = 0; i < noOfUI; i++)
            {
                universalInputTemperatureUnits[i] = "°C";

                // Measurement keys use the 0-based index while the configuration keys below use
                // i+1. For example, i=2 gives UI2_VOLTAGE at 0x58 but UI3_TEMP_CFG at 0x98.
                registers.Add(String.Format("UI{0}_VOLTAGE", i), new Module.Reg(0, 0x56 + i, RegisterSize.u16, RegisterType.RO));
                registers.Add(String.Format("UI{0}_TEMP", i), new Module.Reg(0, 0x5E + i, RegisterSize.s16, RegisterType.RO));
                // Each u32 resistance spans two addresses, so the offset advances by 2*i: inputs
                // land at 0x66, 0x68, 0x6A and 0x6C.
                registers.Add(String.Format("UI{0}_RESISTANCE", i), new Module.Reg(0, 0x66 + 2 * i, RegisterSize.u32, RegisterType.RO));
                // Addresses 0x96 to 0x99, with a default of 1 passed as the last argument.
                registers.Add(String.Format("UI{0}_TEMP_CFG", i + 1), new Module.Reg(0, 0x96ul + (ulong)i, RegisterSize.s16, RegisterType.RW, (uint)1));
                registers.Add(String.Format("UI{0}_FILTER_CFG", i + 1), new Module.Reg(0, 0x9Eul + (ulong)i, RegisterSize.u16, RegisterType.RW));
                // On this path, UCI keys live in specialRegisters under group 0. The BACnet path
                // instead maps the same names to each input's COV increment.
                specialRegisters.Add(String.Format("UCI{0}", i+1), new Module.SpecialReg(0));
                // Added with only a true flag and no address. The BACnet path maps these keys to
                // real multi-state objects instead.
                registers.Add(String.Format("UI{0}_RESOLUTION", i+1), new Module.Reg(true));
            }
            registers.Add("UNIVERSAL_INPUT_FLAG", new Module.Reg(0, 0x10, RegisterSize.u16, RegisterType.RO));

            for (int i = 0; i < noOfAO; i++)
            {
                // Output values sit at 0x78 to 0x7B, with the hand values directly after at 0x7C
                // to 0x7F.
                registers.Add(String.Format("AO{0}_VALUE", i+1), new Module.Reg(1, 0x78ul + (ulong)i, RegisterSize.u16, RegisterType.RW));
                registers.Add(String.Format("AO{0}_VALUE_ONPOWERUP", i+1), new Module.Reg(1, 0x90ul + (ulong)i, RegisterSize.u16, RegisterType.RW));
                registers.Add(String.Format("AO{0}_CFG", i+1), new Module.Reg(1, 0xA7ul + (ulong)i, RegisterSize.u16, RegisterType.RW, (uint)0));
                // Unlike the other output keys, the hand-value key uses the 0-based index, giving
                // AO0_HAND_VALUE to AO3_HAND_VALUE.
                registers.Add(String.Format("AO{0}_HAND_VALUE", i), new Module.Reg(1, 0x7Cul + (ulong)i, RegisterSize.u16, RegisterType.RO));
                specialRegisters.Add(String.Format("ACI{0}", i+1), new Module.SpecialReg(1));
            }

            // Offsets 14 here and 18 for ANALOG_OUTPUT_FLAG are written in decimal, unlike the hex
            // offsets around them.
            registers.Add("OUTPUT_HAND_STATUS", new Module.Reg(1, 14, RegisterSize.u16, RegisterType.RO, (ushort)0));
            registers.Add("USER_BAUDRATE", new Module.Reg(2, 0x87, RegisterSize.u16, RegisterType.RW));
            registers.Add("STOP_BITS", new Module.Reg(2, 0x88, RegisterSize.u16, RegisterType.RW));
            registers.Add("DATA_BITS", new Module.Reg(2, 0x89, RegisterSize.u16, RegisterType.RW));
            registers.Add("PARITY_BITS", new Module.Reg(2, 0x8A, RegisterSize.u16, RegisterType.RW));
            registers.Add("RESPONSE_DELAY", new Module.Reg(2, 0x8B, RegisterSize.u16, RegisterType.RW));
            registers.Add("WATCHDOG-AO", new Module.Reg(1, 0x8C, RegisterSize.u16, RegisterType.RW));
            registers.Add("ANALOG_OUTPUT_FLAG", new Module.Reg(1, 18, RegisterSize.u16, RegisterType.RW));
            registers.Add("ANALOG_OUTPUT_FLAG_STATEONPOWERUP", new Module.Reg(1, 0x8F, RegisterSize.u16, RegisterType.RW));
            // A real register here, while in createBacnetObjects the same key is only a flag
            // entry. The per-input resolution keys swap roles between the two paths.
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Module.Reg(0, 0xA6, RegisterSize.u16, RegisterType.RW));

            specialRegisters.Add("CF", new SpecialReg(2));

            // Live time is split into two u16 halves, low at 0x0B and high at 0x0C, which are read
            // as separate keys.
            registers.Add("LIVE_TIME_LO", new Module.Reg(2, 0x0b, RegisterSize.u16, RegisterType.RO));
            registers.Add("LIVE_TIME_HI", new Module.Reg(2, 0x0c, RegisterSize.u16, RegisterType.RO));

            // For non-IP modules, these two entries share group 2 and offsets 0x01 and 0x02 with
            // ADDR_DIP_SWITCH and CFG_DIP_SWITCH.
            registers.Add("ADDR_DIP_BACNET", new Module.Reg(isIpModule ? 3 : 2, 0x01, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_PROTOCOL_TYPE", new Module.Reg(isIpModule ? 3 : 2, 0x02, RegisterSize.u16, RegisterType.RO));
            // The device ID is split into low and high 16-bit halves at 0x85 and 0x86.
            registers.Add("BACNET_DEVICE_ID_LO", new Module.Reg(isIpModule ? 3 : 2, 0x85, RegisterSize.u16, RegisterType.RW));
            registers.Add("BACNET_DEVICE_ID_HI", new Module.Reg(isIpModule ? 3 : 2, 0x86, RegisterSize.u16, RegisterType.RW));
        }

        protected void createBacnetObjects()
        {
            // On the BACnet path, entries are object/property pairs rather than offsets; the
            // temperature units are reset the same way as in createRegisters.
            universalInputTemperatureUnits = new string[noOfUI];

            // Analog value instance 0 holds the up-time. Instance 1 is used later for WATCHDOG-AO,
            // so those instance numbers are taken.
            registers.Add("UP-TIME", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 0),
                BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO));

            // Device-level entries address the device object by bacnetId, which the constructor
            // must have set beforehand.
            registers.Add("FIRMWARE-VERSION", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId),
                BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO));

            registers.Add("HARDWARE_VERSION", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId),
                    BacnetPropertyIds.MYPROP_HARDWARE_VERSION, RegisterType.RO));

            registers.Add("BAUDRATE", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId),
                    BacnetPropertyIds.MYPROP_BAUDRATE, RegisterType.RO, RegisterSize.u32));

            registers.Add("USER_BAUDRATE", new Module.Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId),
                    BacnetPropertyIds.MYPROP_USER_BAUDRATE, RegisterType.RW, RegisterSize.u32));

            // Don't add these registers to IP module
            if (!isIpModule)
            {
                registers.Add("VALID_FRAMES", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("VALID_FRAMES_NOT_FOR_US", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                        bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES_NOT_FOR_US, RegisterType.RO, RegisterSize.u32));
                registers.Add("ERROR_FRAMES", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                        bacnetId), BacnetPropertyIds.MYPROP_ERROR_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("TRANSMITTED_FRAMES", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                        bacnetId), BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES, RegisterType.RO, RegisterSize.u32));
            }
            else
            {
                registers.Add("IP", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                        bacnetId), BacnetPropertyIds.MYPROP_IP, RegisterType.RW, RegisterSize.str));
                registers.Add("MASK", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                        bacnetId), BacnetPropertyIds.MYPROP_SUBNET, RegisterType.RW, RegisterSize.str));
                registers.Add("GATEWAY", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                        bacnetId), BacnetPropertyIds.MYPROP_GATEWAY, RegisterType.RW, RegisterSize.str));
                registers.Add("HTTP_PORT", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                        bacnetId), BacnetPropertyIds.MYPROP_HTTPPORT, RegisterType.RW));
                registers.Add("UDP_PORT", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                        bacnetId), BacnetPropertyIds.MYPROP_UDPPORT, RegisterType.RW));
                registers.Add("RS485_BIASING", new Module.Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE,
                        bacnetId), BacnetPropertyIds.MYPROP_RS485BIASING, RegisterType.RW));
            }

            // The loop counts from 1, so keys are 1-based and object instances are i-1. Input 1 is
            // analog input 0.
            for (int i = 1; i <= noOfUI; i++)
            {
                universalInputTemperatureUnits[i - 1] = "°C";

                registers.Add(String.Format("UI{0}", i), new Module.Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(i - 1)),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO));
                registers.Add(String.Format("UCI{0}", i), new Module.Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(i - 1)),
                    BacnetPropertyIds.PROP_COV_INCREMENT, RegisterType.RW));
                registers.Add(String.Format("UI{0}_UNITS", i), new Module.Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(i - 1)),
                    BacnetPropertyIds.PROP_UNITS, RegisterType.RO));

                // The filter settings use analog value instances i+13, giving 14 to 17 for inputs
                // 1 to 4.
                registers.Add(String.Format("UI{0}_FILTER_CFG", i), new Module.Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)(i + 13)),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));

                registers.Add(String.Format("UI{0}_DRY_CONTACT", i), new Module.Reg(0,
                    new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_VALUE, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO));

                // Temperature configuration uses multi-state instances 1 to 4, and resolution uses
                // i+8, giving 9 to 12.
                registers.Add(String.Format("UI{0}_TEMP_CFG", i), new Module.Reg(0,
                    new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(i)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));

                registers.Add(String.Format("UI{0}_RESOLUTION", i), new Module.Reg(0,
                    new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(i + 8)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
            }
            // Only a flag entry on this path, since resolution is set per input through the
            // multi-state objects above.
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Module.Reg(true));

            for (int i = 1; i <= noOfAO; i++)
            {
                registers.Add(String.Format("AO{0}_VALUE", i), new Module.Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(i - 1)),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));

                registers.Add(String.Format("ACI{0}", i), new Module.Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(i - 1)),
                    BacnetPropertyIds.PROP_COV_INCREMENT, RegisterType.RW));

                // The power-up value maps to the output's relinquish default rather than to a
                // separate register.
                registers.Add(String.Format("AO{0}_VALUE_ONPOWERUP", i), new Module.Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(i - 1)),
                    BacnetPropertyIds.PROP_RELINQUISH_DEFAULT, RegisterType.RW));

                // Hand values read analog value instances i+21, giving 22 to 25, and configuration
                // uses multi-state instances i+16, giving 17 to 20.
                registers.Add(String.Format("AO{0}_HAND_VALUE", i), new Module.Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)(i + 21)),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO));

                registers.Add(String.Format("AO{0}_CFG", i), new Module.Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE
                                                                                                    , (uint)(i + 16)),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
            }

            registers.Add("WATCHDOG-AO", new Module.Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 1),
                BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));

            // Add separate IP settings for BACnet over IP
            if (isIpModule && isBacnetModule)
            {
                // These six flag entries go into bacnetSpecialRegisters, not registers, and are
                // added only when both flags are true.
                bacnetSpecialRegisters.Add("IP", new Module.Reg(true));
                bacnetSpecialRegisters.Add("SN", new Module.Reg(true));
                bacnetSpecialRegisters.Add("GW", new Module.Reg(true));
                bacnetSpecialRegisters.Add("MAC", new Module.Reg(true));
                bacnetSpecialRegisters.Add("HP", new Module.Reg(true));
                bacnetSpecialRegisters.Add("BP", new Module.Reg(true));
            }
        }
    }
}
