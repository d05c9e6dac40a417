/*
 * Describes one device model for the configurator by filling the inherited registers table with
 * named entries and then building its controls. Each constructor hands a transport (Modbus
 * address, TCP, USB or a BACnet node) to the base class and then runs a fixed sequence. The
 * register table is built first, so CreateControls and InitSubtypeRegister, in whichever order
 * they follow, find the register names already present. Modbus, TCP and USB instances get the
 * numbered register map, with the extra set 10 entries only when the USB flag is set before the
 * map is built. BACnet instances get only a short list of device and analog input properties
 * instead.
 */
using System;
using System.Windows.Forms;
using System.IO.BACnet;
using MixConfigurator.Communication;
using MixConfigurator.Widgets;

namespace MixConfigurator.Modules
{
    public partial class ModuleLP : Module
    {
        /// <summary>
        /// Filled only by the two BACnet constructors, from the node or from the caller's string;
        /// every other transport leaves it empty.
        /// </summary>
        protected string deviceName = "";
        private string oldValue = string.Empty;
        private string lastCalibrationState = string.Empty;
        private TabPage tpVAV;
        private TabControl tc;
        bool det_VAV = false;
        protected bool isBacNetSlave = false;
        /// <summary>
        /// Set from the optional ipModule argument on the USB and TCP overloads that take one;
        /// false on all other paths.
        /// </summary>
        protected bool isIpModule = false;
        protected bool isBacnetModule = false;
        /// <summary>
        /// Must already be true when createRegisters runs, because that method reads it to decide
        /// whether the set 10 VAV entries are added; both USB constructors assign it first for that
        /// reason.
        /// </summary>
        protected bool isUSBModule = false;
        bool confirmedCO2Alarm;
        uint confirmedCO2AlarmValue;
        /// <summary>
        /// Copied from the BACnet node before createBacnetObjects, which builds its device object
        /// identifiers from it; stays 0 for the other transports.
        /// </summary>
        protected uint bacnetId = 0;
        //Widget
        FlowCalibration flowCalibration;

        /// <summary>
        /// The register table is built first, then the controls, and InitSubtypeRegister receives
        /// modbusReadRegisterValue from the base class rather than a fixed subtype number.
        /// </summary>
        public ModuleLP(byte addr, Modbus mb) : base(addr, mb)
        {
            createRegisters();
            CreateControls();
            InitSubtypeRegister(modbusReadRegisterValue);
        }

        /// <summary>
        /// Same sequence as the Modbus constructor above, but for a subtype the caller already
        /// knows, so that number goes to InitSubtypeRegister directly.
        /// </summary>
        public ModuleLP(byte addr, Modbus mb, int subtype) : base(addr, mb)
        {
            createRegisters();
            CreateControls();
            InitSubtypeRegister(subtype);
        }

        /// <summary>
        /// A call with only a USB argument binds here, not to the overload with the optional
        /// ipModule flag, because C# prefers the candidate that needs no default arguments.
        /// isUSBModule is set before createRegisters so the VAV entries are included; unlike the
        /// other constructors, subtype initialisation runs before CreateControls.
        /// </summary>
        public ModuleLP(USB usb):base(usb)
        {
            isUSBModule = true;
            createRegisters();
            InitSubtypeRegister(usbReadRegisterValue);
            CreateControls();
        }

        /// <summary>
        /// A call with just an address and a TCP object binds here rather than to the overload with
        /// an optional ipModule, by the same overload rule; the subtype comes through
        /// tcpReadRegisterValue. isUSBModule stays false, so no set 10 entries exist.
        /// </summary>
        public ModuleLP(byte addr, TCP tcp):base(addr, tcp)
        {
            createRegisters();
            CreateControls();
            InitSubtypeRegister(tcpReadRegisterValue);
        }

        /// <summary>
        /// A call with an address, a TCP object and an int binds here over the four-parameter
        /// overload; the caller's subtype is used as given.
        /// </summary>
        public ModuleLP(byte addr, TCP tcp,int subtype) : base(addr, tcp)
        {
            createRegisters();
            CreateControls();
            InitSubtypeRegister(subtype);
        }

        /// <summary>
        /// Reached only when ipModule is passed explicitly, since a bare USB call matches the
        /// single-parameter constructor. Both flags are set before the register table is built.
        /// </summary>
        public ModuleLP(USB usb, bool ipModule = false) : base(usb)
        {
            isIpModule = ipModule;
            isUSBModule = true;
            createRegisters();
            CreateControls();
            InitSubtypeRegister(usbReadRegisterValue);
        }

        /// <summary>
        /// Chosen only when the flag is supplied, for example new ModuleLP(addr, tcp, true);
        /// isIpModule is recorded before anything else runs.
        /// </summary>
        public ModuleLP(byte addr, TCP tcp, bool ipModule = false) : base(addr, tcp)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
            InitSubtypeRegister(tcpReadRegisterValue);
        }

        /// <summary>
        /// Explicit subtype plus IP flag. With the flag omitted, the call goes to the
        /// three-parameter overload instead, which leaves isIpModule false.
        /// </summary>
        public ModuleLP(byte addr, TCP tcp, int subtype, bool ipModule = false) : base(addr, tcp)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
            InitSubtypeRegister(subtype);
        }

        #region "BACnet constructor"

        /// <summary>
        /// BACnet nodes skip createRegisters and InitSubtypeRegister entirely: the table holds only
        /// the entries from createBacnetObjects, and the name comes from the node. bacnetId has to
        /// be assigned before createBacnetObjects because the device object identifiers are built
        /// from it.
        /// </summary>
        public ModuleLP(BacNode type, BacnetClient comm, bool ipModule = false) : base(type, comm)
        {
            isBacnetModule = true;
            bacnetId = type.device_id;
            deviceName = type.deviceName;
            createBacnetObjects();
            CreateControls();
        }

        /// <summary>
        /// Same BACnet setup, but the display name comes from the caller instead of the node.
        /// </summary>
        public ModuleLP(BacNode type, BacnetClient comm, string _deviceName) : base(type, comm)
        {
            isBacnetModule = true;
            bacnetId = type.device_id;
            deviceName = _deviceName;
            createBacnetObjects();
            CreateControls();
        }

        #endregion

        /// <summary>
        /// Static, so the value is available without building an instance or opening a transport.
        /// </summary>
        public static byte getId()
        {
            return 111;
        }

        /// <summary>
        /// This override and getStaticString both return GetLpName, so they always give the same
        /// text.
        /// </summary>
        public override string getName()
        {
            return GetLpName();
        }

        public string getStaticString()
        {
            return GetLpName();
        }

        /// <summary>
        /// Each entry pairs a name with a numbered set (0 to 10, following the name prefixes), a
        /// register address, a width (u16, s16 or u32), read-only or read-write access, and a
        /// default; most read-only entries have null defaults. One address can appear under several
        /// names in different sets: 204 backs DEVICE_CONFIGURATION, LCD_ADDITIONAL,
        /// KEYPAD_ADDITIONAL, CO2_ADDITIONAL and VAV_CONFIGURATION_UNITS, and 28 backs SENSORS and
        /// both sensor-present entries.
        /// </summary>
        protected void createRegisters()
        {
            registers.Add("DEVICE_CONFIGURATION", new Reg(0, 204, RegisterSize.u32, RegisterType.RW, 9));
            registers.Add("PANEL_PASSWORD", new Reg(0, 27, RegisterSize.u16, RegisterType.RW, 1000));
            registers.Add("ENTER_MENU_TIME", new Reg(0, 222, RegisterSize.u16, RegisterType.RW, 2));
            registers.Add("EXIT_EDIT_TIME", new Reg(0, 223, RegisterSize.u16, RegisterType.RW, 5));
            registers.Add("EXIT_MENU_TIME", new Reg(0, 224, RegisterSize.u16, RegisterType.RW, 10));
            registers.Add("REFRESH_TIME", new Reg(0, 216, RegisterSize.u16, RegisterType.RW, 2));
            // Read-only, but given a typed UInt16 zero default rather than null.
            registers.Add("MODULE_TYPE_VERSION", new Reg(0, 0, RegisterSize.u16, RegisterType.RO, (UInt16)0));
            registers.Add("LIVE_TIME", new Reg(0, 11, RegisterSize.u32, RegisterType.RO, null));
            registers.Add("SENSORS", new Reg(0, 28, RegisterSize.u16, RegisterType.RO, null));
            registers.Add("SUBTYPE", new Reg(0, 49, RegisterSize.u16, RegisterType.RO, null));
            registers.Add("LCD_TIME_TO_IDLE", new Reg((byte)1, 209, RegisterSize.u16, RegisterType.RW, 10));
            registers.Add("LCD_TIME_TO_STANDBY", new Reg((byte)1, 210, RegisterSize.u16, RegisterType.RW, 5));
            registers.Add("LCD_ILLUMINATION_CURRENT_VALUE", new Reg((byte)1, 200, RegisterSize.u16, RegisterType.RO, null));
            registers.Add("LCD_ILLUMINATION_FOR_ACTIVE_MODE", new Reg((byte)1, 206, RegisterSize.u16, RegisterType.RW, 60));
            registers.Add("LCD_ILLUMINATION_FOR_IDLE_MODE", new Reg((byte)1, 207, RegisterSize.u16, RegisterType.RW, 40));
            registers.Add("LCD_ILLUMINATION_FOR_STANDBY_MODE", new Reg((byte)1, 208, RegisterSize.u16, RegisterType.RW, 0));
            registers.Add("LCD_ADDITIONAL", new Reg((byte)1, 204, RegisterSize.u16, RegisterType.RW, 9));
            registers.Add("KEYPAD_TIME_TO_IDLE", new Reg((byte)2, 214, RegisterSize.u16, RegisterType.RW, 10));
            registers.Add("KEYPAD_TIME_TO_STANDBY", new Reg((byte)2, 215, RegisterSize.u16, RegisterType.RW, 5));
            registers.Add("KEYPAD_ILLUMINATION_CURRENT_VALUE", new Reg((byte)2, 201, RegisterSize.u16, RegisterType.RO, null));
            registers.Add("KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE", new Reg((byte)2, 211, RegisterSize.u16, RegisterType.RW, 10));
            registers.Add("KEYPAD_ILLUMINATION_FOR_IDLE_MODE", new Reg((byte)2, 212, RegisterSize.u16, RegisterType.RW, 40));
            registers.Add("KEYPAD_ILLUMINATION_FOR_STANDBY_MODE", new Reg((byte)2, 213, RegisterSize.u16, RegisterType.RW, 60));
            registers.Add("KEYPAD_ADDITIONAL", new Reg((byte)2, 204, RegisterSize.u16, RegisterType.RW, 9));
            registers.Add("TEMPERATURE_SENSOR", new Reg((byte)3, 300, RegisterSize.s16, RegisterType.RO, null));
            registers.Add("TEMPERATURE_CONFIGURATION", new Reg((byte)3, 315, RegisterSize.u16, RegisterType.RW, 17));
            registers.Add("TEMPERATURE_FILTER", new Reg((byte)3, 306, RegisterSize.u16, RegisterType.RW, 10));
            registers.Add("TEMPERATURE_OFFSET", new Reg((byte)3, 303, RegisterSize.s16, RegisterType.RW, 0));
            // u32 entries such as this name take two consecutive 16-bit addresses, which is why
            // the next name starts two higher at 311, and CO2_NAME at 313.
            registers.Add("TEMPERATURE_NAME", new Reg((byte)3, 309, RegisterSize.u32, RegisterType.RW, 1297110085));
            registers.Add("HUMIDITY_SENSOR_PRESENT", new Reg((byte)4, 28, RegisterSize.u16, RegisterType.RO, null));
            registers.Add("HUMIDITY_SENSOR", new Reg((byte)4, 301, RegisterSize.s16, RegisterType.RO, null));
            registers.Add("HUMIDITY_CONFIGURATION", new Reg((byte)4, 316, RegisterSize.u16, RegisterType.RW, 1));
            registers.Add("HUMIDITY_FILTER", new Reg((byte)4, 307, RegisterSize.u16, RegisterType.RW, 10));
            registers.Add("HUMIDITY_OFFSET", new Reg((byte)4, 304, RegisterSize.s16, RegisterType.RW, 0));
            registers.Add("HUMIDITY_NAME", new Reg((byte)4, 311, RegisterSize.u32, RegisterType.RW, 1296648277));
            registers.Add("CO2_SENSOR_PRESENT", new Reg((byte)5, 28, RegisterSize.u16, RegisterType.RO, null));
            registers.Add("CO2_SENSOR", new Reg((byte)5, 302, RegisterSize.s16, RegisterType.RO, null));
            registers.Add("CO2_CONFIGURATION", new Reg((byte)5, 317, RegisterSize.u16, RegisterType.RW, 1));
            registers.Add("CO2_FILTER", new Reg((byte)5, 308, RegisterSize.u16, RegisterType.RW, 10));
            registers.Add("CO2_OFFSET", new Reg((byte)5, 305, RegisterSize.s16, RegisterType.RW, 0));
            registers.Add("CO2_SETPOINT", new Reg((byte)5, 225, RegisterSize.u16, RegisterType.RW, 1500));
            registers.Add("CO2_HYSTERESIS", new Reg((byte)5, 226, RegisterSize.u16, RegisterType.RW, 50));
            registers.Add("CO2_ADDITIONAL", new Reg((byte)5, 204, RegisterSize.u16, RegisterType.RW, 9));
            registers.Add("CO2_NAME", new Reg((byte)5, 313, RegisterSize.u32, RegisterType.RW, 838878031));
            // Read-write, yet registered with no default value.
            registers.Add("CO2_ALARM_STATUS", new Reg((byte)5, 229, RegisterSize.u16, RegisterType.RW, null));
            // Set 6 addresses run from 1500 to 1507, then 1510 for the u32 name (spanning 1510 and
            // 1511), then 1512.
            registers.Add("ACTUAL_SETPOINT", new Reg((byte)6, 1500, RegisterSize.s16, RegisterType.RW, 210));
            registers.Add("EFFECTIVE_SETPOINT", new Reg((byte)6, 1501, RegisterSize.s16, RegisterType.RW, 210));
            registers.Add("SETPOINT_DEFAULT", new Reg((byte)6, 1502, RegisterSize.s16, RegisterType.RW, 210));
            registers.Add("OFFSET_SETPOINT", new Reg((byte)6, 1503, RegisterSize.s16, RegisterType.RW, 0));
            registers.Add("SETPOINT_LOW_LIMIT", new Reg((byte)6, 1504, RegisterSize.s16, RegisterType.RW, 180));
            registers.Add("SETPOINT_HIGH_LIMIT", new Reg((byte)6, 1505, RegisterSize.s16, RegisterType.RW, 240));
            registers.Add("SETPOINT_OFFSET_RANGE", new Reg((byte)6, 1506, RegisterSize.s16, RegisterType.RW, 30));
            registers.Add("SETPOINT_STEP", new Reg((byte)6, 1507, RegisterSize.u16, RegisterType.RW, 10));
            registers.Add("SETPOINT_CONFIGURATION", new Reg((byte)6, 1512, RegisterSize.u16, RegisterType.RW, 23));
            registers.Add("SETPOINT_NAME", new Reg((byte)6, 1510, RegisterSize.u32, RegisterType.RW, 1414550341));
            registers.Add("FAN_CURRENT_SPEED", new Reg((byte)7, 1600, RegisterSize.u16, RegisterType.RW, 0));
            registers.Add("FAN_MODE", new Reg((byte)7, 1601, RegisterSize.u16, RegisterType.RW, 1));
            registers.Add("FAN_TYPE", new Reg((byte)7, 1602, RegisterSize.u16, RegisterType.RW, 0));
            registers.Add("FAN_CONFIGURATION", new Reg((byte)7, 1613, RegisterSize.u16, RegisterType.RW, 3));
            registers.Add("FAN_ICON_FLASHING_TIME", new Reg((byte)7, 1614, RegisterSize.u16, RegisterType.RW, 500));
            // The five fan mode names are u32 entries at 1603, 1605, 1607, 1609 and 1611, each two
            // addresses apart, so the configuration register that follows sits at 1613.
            registers.Add("FAN_MODE_0_NAME", new Reg((byte)7, 1603, RegisterSize.u32, RegisterType.RW, 1174425414));
            registers.Add("FAN_MODE_1_NAME", new Reg((byte)7, 1605, RegisterSize.u32, RegisterType.RW, 1414480213));
            registers.Add("FAN_MODE_2_NAME", new Reg((byte)7, 1607, RegisterSize.u32, RegisterType.RW, 3211264));
            registers.Add("FAN_MODE_3_NAME", new Reg((byte)7, 1609, RegisterSize.u32, RegisterType.RW, 825294848));
            registers.Add("FAN_MODE_4_NAME", new Reg((byte)7, 1611, RegisterSize.u32, RegisterType.RW, 825294897));
            registers.Add("OCCUPANCY_CURRENT_STATUS", new Reg((byte)8, 1700, RegisterSize.u16, RegisterType.RW, 0));
            registers.Add("OCCUPANCY_MODE", new Reg((byte)8, 1701, RegisterSize.u16, RegisterType.RW, 0));
            registers.Add("LCD_DISPLAY_FOR_UNOC_MODE", new Reg((byte)8, 1702, RegisterSize.u32, RegisterType.RW, 1329812814));
            registers.Add("LCD_DISPLAY_FOR_OCC_MODE", new Reg((byte)8, 1704, RegisterSize.u32, RegisterType.RW, 1124093763));
            registers.Add("OCCUPANCY_CONFIGURATION", new Reg((byte)8, 1706, RegisterSize.u16, RegisterType.RW, 3));
            registers.Add("ADDR_DIP_SWITCH", new Reg((byte)9, 1, RegisterSize.u16, RegisterType.RO, null));
            registers.Add("CFG_DIP_SWITCH", new Reg((byte)9, 2, RegisterSize.u16, RegisterType.RO, null));
            // Message counters are u32 at 3, 5 and 7; CPU_SPEED at 9 also spans two addresses, so
            // RESET_SOURCE comes later at 13.
            registers.Add("RECEIVED_MESSAGES", new Reg((byte)9, 3, RegisterSize.u32, RegisterType.RO, null));
            registers.Add("ERROR_MESSAGES", new Reg((byte)9, 5, RegisterSize.u32, RegisterType.RO, null));
            registers.Add("SENT_MESSAGES", new Reg((byte)9, 7, RegisterSize.u32, RegisterType.RO, null));
            registers.Add("CPU_SPEED", new Reg((byte)9, 9, RegisterSize.u32, RegisterType.RO, null));
            registers.Add("RESET_SOURCE", new Reg((byte)9, 13, RegisterSize.u16, RegisterType.RO, null));
            registers.Add("BOUD_RATE", new Reg((byte)9, 16, RegisterSize.u16, RegisterType.RW, 11520));
            registers.Add("STOP_BITS", new Reg((byte)9, 17, RegisterSize.u16, RegisterType.RW, 1));
            registers.Add("DATA_BITS", new Reg((byte)9, 18, RegisterSize.u16, RegisterType.RW, 8));
            registers.Add("PARITY_BITS", new Reg((byte)9, 19, RegisterSize.u16, RegisterType.RW, 0));
            registers.Add("REPLY_DELAY", new Reg((byte)9, 20, RegisterSize.u16, RegisterType.RW, 0));
            registers.Add("MODBUS_ADDRESS", new Reg((byte)9, 22, RegisterSize.u16, RegisterType.RW, 1));
            registers.Add("PROTOCOL_TYPE", new Reg((byte)9, 23, RegisterSize.u16, RegisterType.RW, 0));
            // Both halves default to 0xFFFF.
            registers.Add("BACNET_DEVICE_ID_LO", new Reg((byte)9, 14, RegisterSize.u16, RegisterType.RW, 0xFFFF));
            registers.Add("BACNET_DEVICE_ID_HI", new Reg((byte)9, 15, RegisterSize.u16, RegisterType.RW, 0xFFFF));
            // Depends on isUSBModule already being set, and only the USB constructors set it, so
            // Modbus and TCP instances never get the set 10 entries.
            if (isUSBModule)
            {
                registers.Add("VAV_PRESSURE_SENSOR_RESET", new Reg((byte)10, 285, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_PRESSURE_SENSOR_VALUE", new Reg((byte)10, 286, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_K_FACTOR_VALUE", new Reg((byte)10, 287, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_DAMPER_CALCLATED_POSITION", new Reg((byte)10, 288, RegisterSize.u16, RegisterType.RW, 0));
                // The one read-only entry in set 10, still given a zero default.
                registers.Add("VAV_CALCULATED_FLOW", new Reg((byte)10, 289, RegisterSize.u16, RegisterType.RO, 0));
                registers.Add("VAV_USER_DESIRED_DAMPER", new Reg((byte)10, 294, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_USER_DESIRED_FLOW", new Reg((byte)10, 295, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_USER_MEASURED_FLOW", new Reg((byte)10, 296, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CURRENT_DAMPER_COMMAND", new Reg((byte)10, 290, RegisterSize.u16, RegisterType.RW, 0));
                // Shares address 287 with VAV_K_FACTOR_VALUE, so reading or writing either name
                // targets the same register.
                registers.Add("VAV_SETTINGS_K_FACTOR_VALUE", new Reg((byte)10, 287, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_SETTINGS_MAX_COOLING", new Reg((byte)10, 1800, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_SETTINGS_MIN_COOLING", new Reg((byte)10, 1801, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_SETTINGS_MAX_HEATING", new Reg((byte)10, 1802, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_SETTINGS_MIN_HEATING", new Reg((byte)10, 1803, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_SETTINGS_MIN_STANDBY", new Reg((byte)10, 1804, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_SETTINGS_MIN_UNOCCUPIED", new Reg((byte)10, 1805, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_SETTINGS_FAN_START", new Reg((byte)10, 1806, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_DEVICE_TYPE", new Reg((byte)10, 1816, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_REHEATER", new Reg((byte)10, 1817, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_PERIMETER", new Reg((byte)10, 1818, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_FAN", new Reg((byte)10, 1819, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_DISCARGE", new Reg((byte)10, 1820, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_ROOM", new Reg((byte)10, 1821, RegisterSize.u16, RegisterType.RW, 0));
                // Reuses address 1506, which set 6 also exposes as SETPOINT_OFFSET_RANGE; here it
                // is read as u16 instead of s16.
                registers.Add("VAV_CONFIGURATION_SETPOINT", new Reg((byte)10, 1506, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_CO2", new Reg((byte)10, 1823, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_HEATER_PRIORITY", new Reg((byte)10, 1824, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_DUAL_HEAT", new Reg((byte)10, 1825, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_OCCUPANCY", new Reg((byte)10, 1826, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_WINDOW", new Reg((byte)10, 1827, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_SPACE_SOURCE", new Reg((byte)10, 1830, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_CO2_SOURCE", new Reg((byte)10, 1831, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_SETPOINT_SOURCE", new Reg((byte)10, 1832, RegisterSize.u16, RegisterType.RW, 0));
                registers.Add("VAV_CONFIGURATION_DAMP_DIR", new Reg((byte)10, 1829, RegisterSize.u16, RegisterType.RW, 0));
                // Address 204 again, the same address used by the other ADDITIONAL entries and by
                // DEVICE_CONFIGURATION.
                registers.Add("VAV_CONFIGURATION_UNITS", new Reg((byte)10, 204, RegisterSize.u16, RegisterType.RW, 0));
            }
        }

        /// <summary>
        /// BACnet entries carry an object identifier and a property instead of an address, and all
        /// six are read-only u16. UP-TIME reads the present value of analog input 0, while the
        /// other five read properties of the device object numbered by bacnetId, so that field must
        /// hold the node's id before this runs.
        /// </summary>
        protected void createBacnetObjects()
        {
            registers.Add("UP-TIME", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16, null));
            registers.Add("FIRMWARE-VERSION", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16, null));
            registers.Add("BAUDRATE", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_BAUDRATE, RegisterType.RO, RegisterSize.u16, null));
            registers.Add("VALID_FRAMES", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES, RegisterType.RO, RegisterSize.u16, null));
            registers.Add("ERROR_FRAMES", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_ERROR_FRAMES, RegisterType.RO, RegisterSize.u16, null));
            registers.Add("TRANSMITTED_FRAMES", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES, RegisterType.RO, RegisterSize.u16, null));
        }
   

    }
}
