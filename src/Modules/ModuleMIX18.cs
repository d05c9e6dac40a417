/*
 * Describes the MIX18 I/O module to the configurator as named registers, addressed over Modbus
 * (serial, TCP or USB links) or as BACnet objects. The constructors store the channel counts and
 * protocol flags first, then fill the shared registers and special-register collections through
 * createRegisters or createBacnetObjects, and only then call CreateControls. Each register gets a
 * string key such as "DI3_COUNTER" or "AO2_VALUE" built from the channel counts. The same logical
 * key names appear in both protocols but map to different addresses, so code elsewhere can look
 * registers up by name.
 */
using System;
using MixConfigurator.Communication;
using System.Windows.Forms;
using MixConfigurator.Modules;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public partial class ModuleMIX18 : Module
    {
        /// <summary>
        /// Set only by the protocol flags below where shown; isBacnetModule is set true by both
        /// BACnet constructors before createBacnetObjects runs.
        /// </summary>
        protected bool isBacNetSlave = false;
        protected bool isIpModule = false;
        protected bool isBacnetModule = false;
        protected uint bacnetId = 0;
        protected bool _extendedAO = true;
        /// <summary>
        /// Channel counts used when a constructor does not pass its own; they size the register
        /// loops and universalInputTemperatureUnits.
        /// </summary>
        protected int noOfDI = 5;
        protected int noOfUI = 5;
        protected int noOfAO = 4;
        protected int noOfDO = 4;
        internal string oldValue = String.Empty;
        private Version version = new Version();

        /// <summary>
        /// Stores the counts before createRegisters, since the loops there read them;
        /// CreateControls comes last so it sees the registers already created.
        /// </summary>
        public ModuleMIX18(byte addr, Modbus mb, int noDI, int noUI, int noAO, int noDO, bool exAO = true)
            : base(addr, mb)
        {
            _extendedAO = exAO;
            noOfDI = noDI;
            noOfUI = noUI;
            noOfAO = noAO;
            noOfDO = noDO;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// isIpModule must be assigned before createRegisters, because it picks the first Reg
        /// argument (5 instead of 4) for the BACnet ID, DIP and protocol registers.
        /// </summary>
        public ModuleMIX18(byte addr, TCP tcp, int noDI, int noUI, int noAO, int noDO, bool exAO = true, bool ipModule = false)
            : base(addr, tcp)
        {
            isIpModule = ipModule;
            _extendedAO = exAO;
            noOfDI = noDI;
            noOfUI = noUI;
            noOfAO = noAO;
            noOfDO = noDO;
            createRegisters();
            CreateControls();
        }

        public ModuleMIX18(USB usb, int noDI, int noUI, int noAO, int noDO, bool exAO = true, bool ipModule = false)
            : base(usb)
        {
            isIpModule = ipModule;
            _extendedAO = exAO;
            noOfDI = noDI;
            noOfUI = noUI;
            noOfAO = noAO;
            noOfDO = noDO;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Leaves all counts at the field defaults: 5 DI, 5 UI, 4 AO, 4 DO; isIpModule stays false,
        /// so the BACnet-related registers use 4.
        /// </summary>
        public ModuleMIX18(byte addr, Modbus mb)
            : base(addr, mb)
        {
            createRegisters();
            CreateControls();
        }

        public ModuleMIX18(byte addr, TCP tcp)
            : base(addr, tcp)
        {
            createRegisters();
            CreateControls();
        }

        public ModuleMIX18(USB usb)
            : base(usb)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// bacnetId and isIpModule are set before createBacnetObjects, since it uses bacnetId as
        /// the device object instance and isIpModule to choose IP settings or frame counters.
        /// </summary>
        public ModuleMIX18(BacNode type, BacnetClient comm, bool ipModule = false)
            : base(type, comm)
        {
            isIpModule = ipModule;
            isBacnetModule = true;
            bacnetId = type.device_id;
            createBacnetObjects();
            CreateControls();
        }

        /// <summary>
        /// Same ordering rule as above. Only this constructor adds the DHCP/reload control for IP
        /// modules, after CreateControls has built the rest.
        /// </summary>
        public ModuleMIX18(BacNode type, BacnetClient comm, int noDI, int noUI, int noAO, int noDO, bool exAO = true, bool ipModule = false)
            : base(type, comm)
        {
            isBacnetModule = true;
            isIpModule = ipModule;
            bacnetId = type.device_id;
            noOfDI = noDI;
            noOfUI = noUI;
            noOfAO = noAO;
            noOfDO = noDO;
            createBacnetObjects();
            CreateControls();
            if (isIpModule)
                CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", 2, "2");
        }

        public static byte getId()
        {
            // Fixed type identifier 50 for MIX18, available without an instance.
            return 50;
        }

        public override string getName()
        {
            return "MIX18";
        }

        public static string getStaticString()
        {
            return "MIX18";
        }


        /// <summary>
        /// Builds the Modbus map; the first Reg argument is a group (ipGroup names 5), the second a
        /// register address. Each u32 entry takes two consecutive addresses, so u32 blocks step by
        /// 2.
        /// </summary>
        protected void createRegisters()
        {
            int ipGroup = 5;
            // Allocated to noOfUI before the loop writes one entry per input, so the index never
            // exceeds the array.
            universalInputTemperatureUnits = new string[noOfUI];
            //Read only registers
            registers.Add("MODULE_TYPE_VERSION", new Reg(4, 0, RegisterSize.u16, RegisterType.RO, (ushort)0));
            registers.Add("HARDWARE_VERSION", new Reg(4, 129, RegisterSize.u16, RegisterType.RO));
            registers.Add("ADDR_DIP_SWITCH", new Reg(4, 1, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_DIP_SWITCH", new Reg(4, 2, RegisterSize.u16, RegisterType.RO));
            registers.Add("RECEIVED_FRAMES_COUNTER", new Reg(4, 3, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_FRAMES_COUNTER", new Reg(4, 5, RegisterSize.u32, RegisterType.RO));
            registers.Add("TRANSMITTED_FRAME_COUNTER", new Reg(4, 7, RegisterSize.u32, RegisterType.RO));
            registers.Add("DIGITAL_INPUT", new Reg(0, 15, RegisterSize.u16, RegisterType.RO));
            registers.Add("UNIVERSAL_INPUT_FLAG", new Reg(2, 16, RegisterSize.u16, RegisterType.RO));
            registers.Add("DIGITAL_OUTPUT", new Reg(1, 17, RegisterSize.u16, RegisterType.RW));
            registers.Add("ANALOG_OUTPUT_FLAG", new Reg(3, 18, RegisterSize.u16, RegisterType.RW));
            registers.Add("COUNTER_RESET_FLAG", new Reg(0, 21, RegisterSize.u16, RegisterType.RW));
            // DO1..DOn and their _DEFAULT keys get the bool-only Reg with no address; individual
            // outputs are not given addresses in this map.
            for (int i = 1; i <= noOfDO; i++)
            {
                registers.Add("DO" + i, new Reg(true));
                registers.Add("DO" + i + "_DEFAULT", new Reg(true));
            }
            // One u32 counter per digital input from address 22 with a stride of 2: DI1 at 22, DI2
            // at 24, DI5 at 30.
            for (int i = 1; i <= noOfDI; i++)
                registers.Add("DI" + i + "_COUNTER", new Reg(0, (ushort)(22 + 2 * (i - 1)), RegisterSize.u32, RegisterType.RW));
            // Voltage, temperature and resistance keys use the zero-based index (UI0_VOLTAGE),
            // while the _TEMP_CFG, _FILTER_CFG, _RESOLUTION and UCI keys use i+1 (UI1_TEMP_CFG).
            // Callers must use the matching form.
            for (int i = 0; i < noOfUI; i++)
            {
                universalInputTemperatureUnits[i] = "°C";
                // Voltage blocks start 8 addresses apart: voltage at 86+i and temperature at 94+i.
                // Resistance is u32 at 102+2i, so UI0 is at 102 and UI4 at 110.
                registers.Add("UI" + i.ToString() + "_VOLTAGE", new Reg(2, (ushort)(86 + i), RegisterSize.u16, RegisterType.RO));
                registers.Add("UI" + i.ToString() + "_TEMP", new Reg(2, (ushort)(94 + i), RegisterSize.s16, RegisterType.RO));
                registers.Add("UI" + i.ToString() + "_RESISTANCE", new Reg(2, (ushort)(102 + 2 * i), RegisterSize.u32, RegisterType.RO));
                // Temperature config is s16 at 150+i and filter config at 158+i. The trailing
                // (uint)1 is passed as the Reg's extra argument, as it is to MODULE_TYPE_VERSION
                // with 0.
                registers.Add("UI" + (i + 1).ToString() + "_TEMP_CFG", new Reg(2, (ushort)(150 + i), RegisterSize.s16, RegisterType.RW, (uint)1));
                registers.Add("UI" + (i + 1).ToString() + "_FILTER_CFG", new Reg(2, (ushort)(158 + i), RegisterSize.u16, RegisterType.RW));
                specialRegisters.Add("UCI" + (i + 1), new SpecialReg(2, null));
                registers.Add("UI" + (i + 1).ToString() + "_RESOLUTION", new Reg(true));
            }
            // Analog outputs are numbered from 1: the live value is at 120+i, the power-up value
            // at 144+i and the config at 167+i, so AO1 is at 120, 144 and 167.
            for (int i = 0; i < noOfAO; i++)
            {
                registers.Add("AO" + (i + 1).ToString() + "_VALUE_ONPOWERUP", new Reg(3, (ushort)(144 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add("AO" + (i + 1).ToString() + "_CFG", new Reg(3, (ushort)(167 + i), RegisterSize.u16, RegisterType.RW, (uint)0));
                registers.Add("AO" + (i + 1).ToString() + "_VALUE", new Reg(3, (ushort)(120 + i), RegisterSize.u16, RegisterType.RW));
                specialRegisters.Add("ACI" + (i + 1), new SpecialReg(3, null));
            }
            registers.Add("USER_BAUDRATE", new Reg(4, 135, RegisterSize.u16, RegisterType.RW));
            registers.Add("STOP_BITS", new Reg(4, 136, RegisterSize.u16, RegisterType.RW));
            registers.Add("DATA_BITS", new Reg(4, 137, RegisterSize.u16, RegisterType.RW));
            registers.Add("PARITY_BITS", new Reg(4, 138, RegisterSize.u16, RegisterType.RW));
            registers.Add("RESPONSE_DELAY", new Reg(4, 139, RegisterSize.u16, RegisterType.RW));
            // Both watchdogs use address 140 and differ only in the first argument (1 for digital,
            // 3 for analog), so the key, not the address, tells them apart.
            registers.Add("WATCHDOG-DO", new Reg(1, 140, RegisterSize.u16, RegisterType.RW));
            registers.Add("WATCHDOG-AO", new Reg(3, 140, RegisterSize.u16, RegisterType.RW));
            registers.Add("LIVE_TIME_LO", new Reg(4, 11, RegisterSize.u16, RegisterType.RO));
            registers.Add("LIVE_TIME_HI", new Reg(4, 12, RegisterSize.u16, RegisterType.RO));
            // isIpModule picks group 5 (the ipGroup value) or 4 for these four registers; the
            // address stays the same.
            registers.Add("ADDR_DIP_BACNET", new Reg(isIpModule ? 5 : 4, 1, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_PROTOCOL_TYPE", new Reg(isIpModule ? 5 : 4, 2, RegisterSize.u16, RegisterType.RO));
            registers.Add("BACNET_DEVICE_ID_LO", new Reg(isIpModule ? 5 : 4, 133, RegisterSize.u16, RegisterType.RW));
            registers.Add("BACNET_DEVICE_ID_HI", new Reg(isIpModule ? 5 : 4, 134, RegisterSize.u16, RegisterType.RW));
            registers.Add("FREE_MODBUS_TCP_SOCKETS_COUNTER", new Reg(ipGroup, 292, RegisterSize.u16, RegisterType.RO));
            registers.Add("DIGITAL_OUTPUT_STATEONPOWERUP", new Reg(1, 142, RegisterSize.u16, RegisterType.RW));
            registers.Add("ANALOG_OUTPUT_FLAG_STATEONPOWERUP", new Reg(3, 143, RegisterSize.u16, RegisterType.RW));
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Reg(2, 166, RegisterSize.u16, RegisterType.RW));

            // "CF" is added to specialRegisters alongside the per-channel UCI and ACI entries,
            // with group 4.
            specialRegisters.Add("CF", new SpecialReg(4, null));
        }

        /// <summary>
        /// Builds the BACnet map. Each Reg holds a group, an object type with instance number, the
        /// property to read or write, access and size. Channels keep one-based keys, while the
        /// object instances are mostly i-1.
        /// </summary>
        protected void createBacnetObjects()
        {
            universalInputTemperatureUnits = new string[noOfUI];

            // Analog value 0 holds up-time. Analog value 1 is shared below by both watchdog keys.
            registers.Add("UP-TIME", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
            // Device-level properties are addressed on the device object whose instance is
            // bacnetId. This is why the constructors set bacnetId first.
            registers.Add("FIRMWARE-VERSION", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16));
            registers.Add("HARDWARE_VERSION", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HARDWARE_VERSION, RegisterType.RO, RegisterSize.u16));
            registers.Add("BAUDRATE", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_BAUDRATE, RegisterType.RO, RegisterSize.u32));
            registers.Add("USER_BAUDRATE", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_USER_BAUDRATE, RegisterType.RW, RegisterSize.u32));
            // Serial modules expose frame counters. IP modules instead expose IP, mask, gateway
            // and ports as writable string or u16 properties.
            if (!isIpModule) {
                registers.Add("VALID_FRAMES", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("VALID_FRAMES_NOT_FOR_US", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES_NOT_FOR_US, RegisterType.RO, RegisterSize.u32));
                registers.Add("ERROR_FRAMES", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_ERROR_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("TRANSMITTED_FRAMES", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES, RegisterType.RO, RegisterSize.u32));
            }
            else {
                registers.Add("IP", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_IP, RegisterType.RW, RegisterSize.str));
                registers.Add("MASK", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_SUBNET, RegisterType.RW, RegisterSize.str));
                registers.Add("GATEWAY", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_GATEWAY, RegisterType.RW, RegisterSize.str));
                registers.Add("HTTP_PORT", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HTTPPORT, RegisterType.RW, RegisterSize.u16));
                registers.Add("UDP_PORT", new Reg(4, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_UDPPORT, RegisterType.RW, RegisterSize.u16));
            }
            registers.Add("WATCHDOG-DO", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 1), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
            registers.Add("WATCHDOG-AO", new Reg(3, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 1), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
            // These keys exist in the Modbus map with addresses. Here they have only the bool-only
            // Reg, so lookups by these names still find an entry.
            registers.Add("DIGITAL_OUTPUT", new Reg(true));
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Reg(true));
            registers.Add("DIGITAL_OUTPUT_STATEONPOWERUP", new Reg(true));
            for (int i = 1; i <= noOfDI; i++)
            {
                // DI i maps to binary input i-1 for its state and accumulator i-1 for its counter.
                // Here the counter is u16, against u32 in the Modbus map.
                registers.Add("DI" + i, new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_INPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
                registers.Add("DI" + i + "_COUNTER", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ACCUMULATOR, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
            }
            for (int i = 1; i <= noOfDO; i++)
            {
                registers.Add("DO" + i, new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
                // The default uses the relinquish-default property of the same binary output,
                // which BACnet applies when no priority slot is commanded.
                registers.Add("DO" + i + "_DEFAULT", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_RELINQUISH_DEFAULT, RegisterType.RW, RegisterSize.u16));
            }
            // Each UI gets several objects at offset instances: analog input i-1 for value and
            // units, analog value i+13 for the filter, binary value i-1 for dry contact, and
            // multi-state values i (temperature config) and i+8 (resolution). For UI1 that gives
            // 0, 14, 0, 1 and 9; for UI5, 4, 18, 4, 5 and 13.
            for (int i = 1; i <= noOfUI; i++)
            {
                universalInputTemperatureUnits[i - 1] = "°C";
                registers.Add("UI" + i, new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
                registers.Add("UI" + i + "_UNITS", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_UNITS, RegisterType.RO, RegisterSize.u16));
                registers.Add("UI" + i + "_FILTER_CFG", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)(i + 13)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
                registers.Add("UI" + i + "_DRY_CONTACT", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_VALUE, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
                registers.Add("UI" + i + "_TEMP_CFG", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)i), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
                registers.Add("UI" + i + "_RESOLUTION", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(i + 8)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
            }
            // AO i uses analog output i-1 for its present value and relinquish default, and
            // multi-state value i+16 for its config, so AO1 is at 17 and AO4 at 20.
            for (int i = 1; i <= noOfAO; i++)
            {
                registers.Add("AO" + i + "_VALUE", new Reg(3, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
                registers.Add("AO" + i + "_VALUE_ONPOWERUP", new Reg(3, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_RELINQUISH_DEFAULT, RegisterType.RW, RegisterSize.u16));
                registers.Add("AO" + i + "_CFG", new Reg(3, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(i + 16)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
            }
            // UCI and ACI are the COV-increment properties of the same analog inputs and outputs,
            // held in registers here instead of specialRegisters as in the Modbus map.
            for (int i = 1; i <= noOfUI; i++)
            {
                registers.Add("UCI" + i, new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_COV_INCREMENT, RegisterType.RW, RegisterSize.u16));
            }
            for (int i = 1; i <= noOfAO; i++)
            {
                registers.Add("ACI" + i, new Reg(3, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_COV_INCREMENT, RegisterType.RW, RegisterSize.u16));
            }
            // IP Module has some more objects..
            if (isIpModule && isBacnetModule) {
                // The six IP-related keys get the bool-only Reg in bacnetSpecialRegisters. They
                // are added only when the module is both BACnet and IP.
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
