/*
 * Holds the 4U4O-H module's mode flags and channel counts and fills its register map before the UI
 * is built. The Modbus, USB and TCP constructors call createRegisters, which keys Modbus registers
 * by name. The BacNode constructor sets isBacnetModule and calls createBacnetObjects, which maps
 * the names used by the controls to BACnet objects and properties. CreateControls and its handlers
 * reach both maps through the shared registers dictionary, so a key renamed here must also be
 * renamed where the controls look it up. Several names are file-only entries in one protocol and
 * real device values in the other.
 */
using System;
using System.IO.BACnet;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// <para>The 4U4O-H module: fields, constructors, identification and the register map (Modbus and BACnet).</para>
    /// <para>Pages: 0 = universal inputs, 1 = digital outputs, 2 = communication (3 = network settings of the IP variant).</para>
    /// </summary>
    public partial class Module4U4O : Module
    {
        /// <summary>
        /// Mode flags read by createRegisters and CreateControls; isBacNetSlave only affects the id
        /// base that the BACnet-id box compares against.
        /// </summary>
        protected bool isBacNetSlave;
        protected bool isIpModule;
        protected bool isBacnetModule;
        protected uint bacnetId;

        /// <summary>
        /// Four universal inputs and four relay outputs. Every per-channel loop, array and Modbus
        /// bit mask uses these counts, and the masks put channel n in bit n, so a u16 register
        /// holds up to 16 channels.
        /// </summary>
        protected int noOfUI = 4;
        protected int noOfDO = 4;

        /// <summary>
        /// Text of the serial-setting control that last received focus; the change handlers compare
        /// against it to skip values that did not change.
        /// </summary>
        internal string oldValue = string.Empty;

        public Module4U4O(byte addr, Modbus mb)
            : base(addr, mb)
        {
            // createRegisters runs before CreateControls so that the register map and
            // universalInputTemperatureUnits exist by the time the controls and their handlers are
            // built.
            createRegisters();
            CreateControls();
        }

        public Module4U4O(USB usb)
            : base(usb)
        {
            createRegisters();
            CreateControls();
        }

        public Module4U4O(byte addr, TCP tcp)
            : base(addr, tcp)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// isIpModule is set before createRegisters because it moves ADDR_DIP_BACNET,
        /// CFG_PROTOCOL_TYPE and the BACnet id words to group 3. A call with only a USB argument
        /// binds to the one-parameter constructor, since C# prefers an overload that needs no
        /// default arguments; both leave isIpModule false.
        /// </summary>
        public Module4U4O(USB usb, bool ipModule = false)
            : base(usb)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        public Module4U4O(byte addr, TCP tcp, bool ipModule = false)
            : base(addr, tcp)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        public Module4U4O(BacNode type, BacnetClient comm, bool ipModule = false)
            : base(type, comm)
        {
            isBacnetModule = true;
            isIpModule = ipModule;
            // bacnetId must be set before createBacnetObjects, which uses it as the instance
            // number of every device-object property.
            bacnetId = type.device_id;
            createBacnetObjects();
            CreateControls();
        }

        /// <summary>
        /// Static, so the module id can be read without creating an instance.
        /// </summary>
        public static byte getId()
        {
            return 85;
        }

        public override string getName()
        {
            return "4U4O-H";
        }

        public static string getStaticString()
        {
            return "4U4O-H";
        }

        /// <summary>
        /// Selects the input mode item of a UI combo box; an unknown mode selects nothing.
        /// </summary>
        protected void setCombo(System.Windows.Forms.ComboBox comboBox, ushort value)
        {
            // With the ten input modes of the special-modes combo, 9 selects 'Cooling' and any
            // value from 10 up leaves the combo without a selection.
            comboBox.SelectedIndex = (value < comboBox.Items.Count) ? value : -1;
        }

        /// <summary>
        /// The first Reg argument follows the page numbering of the class summary: input registers
        /// use 0, output registers 1, communication and identity registers 2, and the IP variant's
        /// network-side ones 3.
        /// </summary>
        protected void createRegisters()
        {
            universalInputTemperatureUnits = new string[noOfUI];

            registers.Add("MODULE_TYPE_VERSION", new Reg(2, 0, RegisterSize.u16, RegisterType.RO, (ushort)0));
            registers.Add("HARDWARE_VERSION", new Reg(2, 0x81, RegisterSize.u16, RegisterType.RO));
            registers.Add("ADDR_DIP_SWITCH", new Reg(2, 0x01, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_DIP_SWITCH", new Reg(2, 0x02, RegisterSize.u16, RegisterType.RO));
            // Each u32 counter takes two 16-bit Modbus addresses, hence the step of 2 from 0x03 to
            // 0x05 to 0x07.
            registers.Add("RECEIVED_FRAMES_COUNTER", new Reg(2, 0x03, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_FRAMES_COUNTER", new Reg(2, 0x05, RegisterSize.u32, RegisterType.RO));
            registers.Add("TRANSMITTED_FRAME_COUNTER", new Reg(2, 0x07, RegisterSize.u32, RegisterType.RO));
            // Uptime is read as two u16 halves, low word and high word.
            registers.Add("LIVE_TIME_LO", new Reg(2, 0x0B, RegisterSize.u16, RegisterType.RO));
            registers.Add("LIVE_TIME_HI", new Reg(2, 0x0C, RegisterSize.u16, RegisterType.RO));
            registers.Add("FREE_MODBUS_TCP_SOCKETS_COUNTER", new Reg(3, 0x124, RegisterSize.u16, RegisterType.RO));

            // Universal inputs
            registers.Add("UNIVERSAL_INPUT_FLAG", new Reg(0, 0x10, RegisterSize.u16, RegisterType.RO));
            registers.Add("INPUT_BLOCKING", new Reg(0, 0x13, RegisterSize.u16, RegisterType.RW));
            registers.Add("DIGITAL_COMMAND", new Reg(0, 0x14, RegisterSize.u16, RegisterType.RW));
            // Keys for live values (VOLTAGE, TEMP, RESISTANCE) use the 0-based i, config keys use
            // i + 1: input 0 has UI0_TEMP but UI1_TEMP_CFG. The control handlers use the same
            // split.
            for (int i = 0; i < noOfUI; i++)
            {
                universalInputTemperatureUnits[i] = "°C";

                registers.Add(string.Format("UI{0}_VOLTAGE", i), new Reg(0, 0x56 + i, RegisterSize.u16, RegisterType.RO));
                registers.Add(string.Format("UI{0}_TEMP", i), new Reg(0, 0x5E + i, RegisterSize.s16, RegisterType.RO));
                // Resistance is u32, so each input takes two addresses: input 1 starts at 0x68,
                // input 3 at 0x6C.
                registers.Add(string.Format("UI{0}_RESISTANCE", i), new Reg(0, 0x66 + 2 * i, RegisterSize.u32, RegisterType.RO));
                // TEMP_CFG starts with the value (short)1; INPUT_MODE and TIME start at 0.
                registers.Add(string.Format("UI{0}_TEMP_CFG", i + 1), new Reg(0, 0x96ul + (ulong)i, RegisterSize.s16, RegisterType.RW, (short)1));
                registers.Add(string.Format("UI{0}_FILTER_CFG", i + 1), new Reg(0, 0x9Eul + (ulong)i, RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("UI{0}_INPUT_MODE", i + 1), new Reg(0, 0xAAul + (ulong)i, RegisterSize.u16, RegisterType.RW, (ushort)0));
                registers.Add(string.Format("UI{0}_TIME", i + 1), new Reg(0, 0xAEul + (ulong)i, RegisterSize.u16, RegisterType.RW, (ushort)0));
                registers.Add(string.Format("UI{0}_SETPOINT", i + 1), new Reg(0, 0xB2ul + (ulong)i, RegisterSize.s16, RegisterType.RW));
                registers.Add(string.Format("UI{0}_HYSTERESIS", i + 1), new Reg(0, 0xB6ul + (ulong)i, RegisterSize.u16, RegisterType.RW));
                // On Modbus, UCI{n} is kept in specialRegisters rather than registers, which is
                // why the COV box handlers switch dictionaries by protocol.
                specialRegisters.Add(string.Format("UCI{0}", i + 1), new SpecialReg(0));
                // file-only values (the device keeps them as bits of the flag registers)
                registers.Add(string.Format("UI{0}_RESOLUTION", i + 1), new Reg(true));
                registers.Add(string.Format("UI{0}_BLOCK_INPUT", i + 1), new Reg(true));
                registers.Add(string.Format("UI{0}_COMMAND", i + 1), new Reg(true));
            }
            // One mask register for all inputs; the resolution handler sets bit n for each input
            // at 16 bit.
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Reg(0, 0xA6, RegisterSize.u16, RegisterType.RW));

            // Digital outputs
            registers.Add("OUTPUT_HAND_STATUS", new Reg(1, 0x0E, RegisterSize.u16, RegisterType.RO, (ushort)0));
            registers.Add("DIGITAL_OUTPUT", new Reg(1, 0x11, RegisterSize.u16, RegisterType.RW));
            registers.Add("WATCHDOG_TIME_CFG", new Reg(1, 0x8C, RegisterSize.u16, RegisterType.RW));
            registers.Add("DIGITAL_OUTPUT_STATEONPOWERUP", new Reg(1, 0x8E, RegisterSize.u16, RegisterType.RW));
            // DO{n} and DO{n}_DEFAULT are file-only here; the device values are the DIGITAL_OUTPUT
            // and DIGITAL_OUTPUT_STATEONPOWERUP masks.
            for (int i = 1; i <= noOfDO; i++)
            {
                registers.Add(string.Format("DO{0}", i), new Reg(true));
                registers.Add(string.Format("DO{0}_DEFAULT", i), new Reg(true));
            }

            // Communication
            registers.Add("USER_BAUDRATE", new Reg(2, 0x87, RegisterSize.u16, RegisterType.RW));
            registers.Add("STOP_BITS", new Reg(2, 0x88, RegisterSize.u16, RegisterType.RW));
            registers.Add("DATA_BITS", new Reg(2, 0x89, RegisterSize.u16, RegisterType.RW));
            registers.Add("PARITY_BITS", new Reg(2, 0x8A, RegisterSize.u16, RegisterType.RW));
            registers.Add("RESPONSE_DELAY", new Reg(2, 0x8B, RegisterSize.u16, RegisterType.RW));

            // On the IP variant, these four registers move from group 2 to group 3 at the same
            // addresses.
            registers.Add("ADDR_DIP_BACNET", new Reg(isIpModule ? 3 : 2, 0x01, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_PROTOCOL_TYPE", new Reg(isIpModule ? 3 : 2, 0x02, RegisterSize.u16, RegisterType.RO));
            registers.Add("BACNET_DEVICE_ID_LO", new Reg(isIpModule ? 3 : 2, 0x85, RegisterSize.u16, RegisterType.RW));
            registers.Add("BACNET_DEVICE_ID_HI", new Reg(isIpModule ? 3 : 2, 0x86, RegisterSize.u16, RegisterType.RW));
        }

        /// <summary>
        /// Uses the same key names as createRegisters wherever the controls share them, each bound
        /// to an object type, an instance number and a property.
        /// </summary>
        protected void createBacnetObjects()
        {
            universalInputTemperatureUnits = new string[noOfUI];

            // Uptime is analog value instance 0; the watchdog below is analog value instance 1.
            registers.Add("UP-TIME", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO));
            registers.Add("FIRMWARE-VERSION", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO));
            registers.Add("HARDWARE_VERSION", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HARDWARE_VERSION, RegisterType.RO));
            registers.Add("BAUDRATE", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_BAUDRATE, RegisterType.RO, RegisterSize.u32));
            registers.Add("USER_BAUDRATE", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_USER_BAUDRATE, RegisterType.RW, RegisterSize.u32));

            // Frame counters exist only on the serial variant; the IP variant gets its network
            // settings instead.
            if (!isIpModule)
            {
                registers.Add("VALID_FRAMES", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("VALID_FRAMES_NOT_FOR_US", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES_NOT_FOR_US, RegisterType.RO, RegisterSize.u32));
                registers.Add("ERROR_FRAMES", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_ERROR_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("TRANSMITTED_FRAMES", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES, RegisterType.RO, RegisterSize.u32));
            }
            else
            {
                registers.Add("IP", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_IP, RegisterType.RW, RegisterSize.str));
                registers.Add("MASK", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_SUBNET, RegisterType.RW, RegisterSize.str));
                registers.Add("GATEWAY", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_GATEWAY, RegisterType.RW, RegisterSize.str));
                registers.Add("HTTP_PORT", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HTTPPORT, RegisterType.RW));
                registers.Add("UDP_PORT", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_UDPPORT, RegisterType.RW));
                registers.Add("RS485_BIASING", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_RS485BIASING, RegisterType.RW));
            }

            // Instance numbers for input n = 1 to 4: analog input n-1 (0 to 3) for the value, COV
            // increment and units; filter AV 14 to 17; dry contact BV 0 to 3; TEMP_CFG MSV 1 to 4;
            // resolution MSV 9 to 12; command BV 8 to 11; block BV 12 to 15; time AV 26 to 29;
            // input mode MSV 27 to 30; setpoint AV 30 to 33; hysteresis AV 34 to 37.
            for (int i = 1; i <= noOfUI; i++)
            {
                universalInputTemperatureUnits[i - 1] = "°C";

                registers.Add(string.Format("UI{0}", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO));
                registers.Add(string.Format("UCI{0}", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_COV_INCREMENT, RegisterType.RW));
                registers.Add(string.Format("UI{0}_UNITS", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_UNITS, RegisterType.RO));
                registers.Add(string.Format("UI{0}_FILTER_CFG", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)(i + 13)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
                registers.Add(string.Format("UI{0}_DRY_CONTACT", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_VALUE, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO));
                registers.Add(string.Format("UI{0}_TEMP_CFG", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)i), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
                registers.Add(string.Format("UI{0}_RESOLUTION", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(i + 8)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
                registers.Add(string.Format("UI{0}_COMMAND", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_VALUE, (uint)(i + 7)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
                registers.Add(string.Format("UI{0}_BLOCK_INPUT", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_VALUE, (uint)(i + 11)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
                registers.Add(string.Format("UI{0}_TIME", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)(i + 25)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
                registers.Add(string.Format("UI{0}_INPUT_MODE", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(i + 26)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
                registers.Add(string.Format("UI{0}_SETPOINT", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)(i + 29)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
                registers.Add(string.Format("UI{0}_HYSTERESIS", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)(i + 33)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
            }
            // The Modbus mask names become file-only here, the reverse of createRegisters, because
            // the BACnet handlers write the per-input entries instead.
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Reg(true));
            registers.Add("INPUT_BLOCKING", new Reg(true));
            registers.Add("DIGITAL_COMMAND", new Reg(true));

            for (int i = 1; i <= noOfDO; i++)
            {
                // Binary output n-1 (0 to 3) carries both the present value (DO{n}) and the
                // relinquish default (DO{n}_DEFAULT). Hand status is MSV 23 to 26, keyed
                // DO-{n}_HAND_STATUS.
                registers.Add(string.Format("DO{0}", i), new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));
                registers.Add(string.Format("DO{0}_DEFAULT", i), new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_RELINQUISH_DEFAULT, RegisterType.RW));
                registers.Add(string.Format("DO-{0}_HAND_STATUS", i), new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(i + 22)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO));
            }
            registers.Add("DIGITAL_OUTPUT", new Reg(true));
            registers.Add("DIGITAL_OUTPUT_STATEONPOWERUP", new Reg(true));
            registers.Add("WATCHDOG_TIME_CFG", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 1), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW));

            // The IP variant adds six file-only entries to bacnetSpecialRegisters.
            if (isIpModule)
            {
                bacnetSpecialRegisters.Add("IP", new Reg(true));
                bacnetSpecialRegisters.Add("SN", new Reg(true));
                bacnetSpecialRegisters.Add("GW", new Reg(true));
                bacnetSpecialRegisters.Add("MAC", new Reg(true));
                bacnetSpecialRegisters.Add("HP", new Reg(true));
                bacnetSpecialRegisters.Add("BP", new Reg(true));
            }
        }
    }
}
