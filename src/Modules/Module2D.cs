/*
 * Builds the register map for one module type by filling the inherited registers collection with
 * named descriptors, each carrying a group index, an address, a word size and read-only or
 * read-write access. Each constructor hands its transport to the base class, then calls
 * createRegisters and then createControls, so the register names exist before controls are built.
 * The group index goes up by one per block: 0 and 1 for the two DALI lines, 2 for LLC zones, 3 for
 * PIR/SI inputs, 4 for lux sensors, 5 for digital inputs, 6 for digital outputs and 7 for
 * communication and system values. The static getId and getStaticString let callers identify this
 * module type without creating an instance.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Reflection;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules
{
    public partial class Module2D : Module
    {
        /// <summary>
        /// Upper bound of the LLC loop in createRegisters, which names zones from 1, so zones 1 and
        /// 2 are created.
        /// </summary>
        private const int MAX_LLC_ZONE_COUNT = 2;

        private const string LUX_SENSOR_DEFAULT_NAME = "-";
        private const string LUX_SENSOR_DEFAULT_VALUE = "Unknown";

        private readonly byte[] PIR_TYPE_REGISTER_VALUES = { 0x05, 0x06 };
        /// <summary>
        /// Parallel to LUX_SENSOR_UNITS: the same index pairs a range with its unit, for example
        /// index 3 pairs "0-20mA" with "mA", so both arrays must keep the same length and order.
        /// </summary>
        private readonly string[] LUX_SENSOR_TYPES = { "0-10V", "0-5V", "2-10V", "0-20mA", "4-20mA" };
        private readonly string[] LUX_SENSOR_UNITS = { "mV", "mV", "mV", "mA", "mA" };

        protected bool isBacNetSlave = false;
        protected uint bacnetId = 0;

        /// <summary>
        /// noOfSI and noOfLux set the loop counts in createRegisters, which runs inside this
        /// class's constructor, so a subclass that changes them in its own constructor body does so
        /// only after the registers are already created.
        /// </summary>
        protected int noOfSI = 2;
        protected int noOfLux = 2;
        protected int noOfDI = 2;
        protected int noOfDO = 2;
        private string oldValue = string.Empty;
        public Module2D(byte addr, Modbus mb) : base(addr, mb) { createRegisters(); createControls(); }
        public Module2D(USB usb) : base(usb) { createRegisters(); createControls(); }
        public Module2D(byte addr, TCP tcp) : base(addr, tcp) { createRegisters(); createControls(); }
        /// <summary>
        /// A call that passes only a USB object binds to the one-parameter constructor above, so
        /// this overload is reached only when the flag is given explicitly; the body builds the
        /// same registers and controls either way.
        /// </summary>
        public Module2D(USB usb, bool ipModule = false) : base(usb) { createRegisters(); createControls(); }
        public Module2D(byte addr, TCP tcp, bool ipModule = false) : base(addr, tcp) { createRegisters(); createControls(); }

        /// <summary>
        /// Static, so the numeric type id can be compared against a device before any instance
        /// exists.
        /// </summary>
        public static byte getId()
        {
            return 115;
        }

        public override string getName()
        {
            return "2D";
        }

        public static String getStaticString()
        {
            return "2D";
        }

        /// <summary>
        /// Blocks must stay in this order because each reg_type++ gives the next block its group
        /// index; inserting or moving a block shifts the index of every block after it.
        /// </summary>
        protected void createRegisters()
        {
            int reg_type = 0;
            // Address 155 also appears in the DALI_2, PIR, LUX and digital-input groups, so only
            // the register name, not the address, identifies an entry.
            registers.Add("DALI_1_DIPSWITCH", new Reg(reg_type, 155, RegisterSize.u16, RegisterType.RO));
            registers.Add("DALI_1_COIL_REG_1", new Reg(reg_type, 252, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_1_COIL_REG_2", new Reg(reg_type, 253, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_1_COIL_REG_3", new Reg(reg_type, 254, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_1_NUMBER_OF_BALLASTS_DISCOVERED", new Reg(reg_type, 257, RegisterSize.u16, RegisterType.RO));
            registers.Add("DALI_1_DISCOVERY_PROGRESS", new Reg(reg_type, 224, RegisterSize.u16, RegisterType.RO));
            registers.Add("DALI_1_BROADCAST_SETPOINT", new Reg(reg_type, 265, RegisterSize.u16, RegisterType.RW));
            // Runs for i = 0 to 15 inclusive, 16 ballasts, giving contiguous ranges: status
            // 160-175, setpoint 269-284, minimum 333-348 and maximum 397-412.
            for (int i = 0; i <= 15; i++)
            {
                registers.Add(string.Format("DALI_1_BALLAST_{0}_STATUS", i), new Reg(reg_type, (ushort)(160 + 0 + i), RegisterSize.u16, RegisterType.RO));
                registers.Add(string.Format("DALI_1_BALLAST_{0}_SETPOINT", i), new Reg(reg_type, (ushort)(269 + 0 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("DALI_1_BALLAST_{0}_MINIMUM", i), new Reg(reg_type, (ushort)(333 + 0 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("DALI_1_BALLAST_{0}_MAXIMUM", i), new Reg(reg_type, (ushort)(397 + 0 + i), RegisterSize.u16, RegisterType.RW));
            }
            registers.Add("DALI_1_BALLAST_BLINK", new Reg(reg_type, 261, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_1_FADE_RATE", new Reg(reg_type, 461, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_1_FADE_TIME", new Reg(reg_type, 465, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_1_POWER_ON_LEVEL", new Reg(reg_type, 469, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_1_SYSTEM_FAILURE_LEVEL", new Reg(reg_type, 473, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_1_RECEIVED_FRAMES", new Reg(reg_type, 228, RegisterSize.u32, RegisterType.RO));
            registers.Add("DALI_1_ERORR_FRAMES", new Reg(reg_type, 236, RegisterSize.u32, RegisterType.RO));
            registers.Add("DALI_1_TRANSMITTED_FRAMES", new Reg(reg_type, 244, RegisterSize.u32, RegisterType.RO));

            reg_type++;
            registers.Add("DALI_2_DIPSWITCH", new Reg(reg_type, 155, RegisterSize.u16, RegisterType.RO));
            registers.Add("DALI_2_COIL_REG_2", new Reg(reg_type, 254, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_2_NUMBER_OF_BALLASTS_DISCOVERED", new Reg(reg_type, 258, RegisterSize.u16, RegisterType.RO));
            registers.Add("DALI_2_DISCOVERY_PROGRESS", new Reg(reg_type, 225, RegisterSize.u16, RegisterType.RO));
            registers.Add("DALI_2_BROADCAST_SETPOINT", new Reg(reg_type, 266, RegisterSize.u16, RegisterType.RW));
            for (int i = 0; i <= 15; i++)
            {
                registers.Add(string.Format("DALI_2_BALLAST_{0}_STATUS", i), new Reg(reg_type, (ushort)(176 + 0 + i), RegisterSize.u16, RegisterType.RO));
                registers.Add(string.Format("DALI_2_BALLAST_{0}_SETPOINT", i), new Reg(reg_type, (ushort)(285 + 0 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("DALI_2_BALLAST_{0}_MINIMUM", i), new Reg(reg_type, (ushort)(349 + 0 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("DALI_2_BALLAST_{0}_MAXIMUM", i), new Reg(reg_type, (ushort)(413 + 0 + i), RegisterSize.u16, RegisterType.RW));
            }
            registers.Add("DALI_2_BALLAST_BLINK", new Reg(reg_type, 262, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_2_FADE_RATE", new Reg(reg_type, 462, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_2_FADE_TIME", new Reg(reg_type, 466, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_2_POWER_ON_LEVEL", new Reg(reg_type, 470, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_2_SYSTEM_FAILURE_LEVEL", new Reg(reg_type, 474, RegisterSize.u16, RegisterType.RW));
            registers.Add("DALI_2_RECEIVED_FRAMES", new Reg(reg_type, 230, RegisterSize.u32, RegisterType.RO));
            registers.Add("DALI_2_ERORR_FRAMES", new Reg(reg_type, 238, RegisterSize.u32, RegisterType.RO));
            registers.Add("DALI_2_TRANSMITTED_FRAMES", new Reg(reg_type, 246, RegisterSize.u32, RegisterType.RO));

            reg_type++;
            registers.Add("LLC_ZONE_COUNT", new Reg(reg_type, 492, RegisterSize.u16, RegisterType.RW));
            // Zones are named from 1 while i starts at 0; u32 gains step by two words, so zone 1
            // KP is 506 and zone 2 KP is 508, with KI at 514/516, KD at 522/524 and setpoints at
            // 488/489.
            for (int i = 0; i < MAX_LLC_ZONE_COUNT; i++)
            {
                registers.Add(string.Format("LLC_SETPOINT_ZONE_{0}", i + 1), new Reg(reg_type, (ushort)(488 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("LLC_KP_ZONE_{0}", i + 1), new Reg(reg_type, (ushort)(506 + (i * 2)), RegisterSize.u32, RegisterType.RW));
                registers.Add(string.Format("LLC_KI_ZONE_{0}", i + 1), new Reg(reg_type, (ushort)(514 + (i * 2)), RegisterSize.u32, RegisterType.RW));
                registers.Add(string.Format("LLC_KD_ZONE_{0}", i + 1), new Reg(reg_type, (ushort)(522 + (i * 2)), RegisterSize.u32, RegisterType.RW));
                // Only zones after the first get an offset register, so there is no
                // LLC_OFFSET_ZONE_1; zone 2 maps to 477 + 1 - 1 = 477.
                if (i > 0)
                {
                    // Signed 16-bit, so the offset can hold negative values.
                    registers.Add(string.Format("LLC_OFFSET_ZONE_{0}", i + 1), new Reg(reg_type, (ushort)(477 + i - 1), RegisterSize.s16, RegisterType.RW));
                }
            }

            reg_type++;
            registers.Add("PIR_DIPSWITCH", new Reg(reg_type, 155, RegisterSize.u16, RegisterType.RO));
            registers.Add("PIR_DI_STATUS", new Reg(reg_type, 40, RegisterSize.u16, RegisterType.RO));
            registers.Add("SI_FLAG", new Reg(reg_type, 42, RegisterSize.u16, RegisterType.RO));
            // Shares address 155 with PIR_DIPSWITCH in the same group under a second name.
            registers.Add("SI_CONTROL_MODE", new Reg(reg_type, 155, RegisterSize.u16, RegisterType.RO));
            registers.Add("PIR_STATUS", new Reg(reg_type, 147, RegisterSize.u16, RegisterType.RO));
            registers.Add("DI_INPUT_BLOCKING", new Reg(reg_type, 101, RegisterSize.u16, RegisterType.RW));
            // Names here count from 0, unlike LLC zones; with noOfSI at 2, off delays are 106-107,
            // PIR types 102-103, dimming levels 480-481 and dimming times 484-485.
            for (int i = 0; i < noOfSI; i++)
            {
                registers.Add(string.Format("PIR{0}_OFF_DELAY", i), new Reg(reg_type, (ushort)(106 + i), RegisterSize.u16, RegisterType.RW));
                // Addresses 253-254 in this group match DI1_DIMMING and DI2_DIMMING, which sit in
                // the digital-input group instead.
                registers.Add(string.Format("SI_{0}_INPUT_BLOCKING", i), new Reg(reg_type, (ushort)(253 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("SI{0}_PIR_TYPE", i), new Reg(reg_type, (ushort)(102 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("PIR{0}_DIMM_TIME", i), new Reg(reg_type, (ushort)(484 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("PIR{0}_DIMM_LEVEL", i), new Reg(reg_type, (ushort)(480 + i), RegisterSize.u16, RegisterType.RW));
            }

            reg_type++;
            registers.Add("LUX_DIPSWITCH", new Reg(reg_type, 155, RegisterSize.u16, RegisterType.RO));
            registers.Add("LUX_SENSOR_ENABLE", new Reg(reg_type, 505, RegisterSize.u16, RegisterType.RW));
            // With noOfLux at 2, minimums are 493-494, maximums 497-498 and types 501-502; each
            // range starts four apart, so more than four sensors would make minimum addresses run
            // into maximum addresses.
            for (int i = 0; i < noOfLux; i++)
            {
                registers.Add(string.Format("LUX_SENSOR_MIN_{0}", i), new Reg(reg_type, (ushort)(493 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("LUX_SENSOR_MAX_{0}", i), new Reg(reg_type, (ushort)(497 + i), RegisterSize.u16, RegisterType.RW));
                registers.Add(string.Format("LUX_SENSOR_TYPE_{0}", i), new Reg(reg_type, (ushort)(501 + i), RegisterSize.u16, RegisterType.RW));
                // Reading, current and voltage values are read-only and come from separate ranges
                // at 680, 148 and 131.
                registers.Add(string.Format("LUX_SENSOR_READ_{0}", i), new Reg(reg_type, (ushort)(680 + i), RegisterSize.u16, RegisterType.RO));
                registers.Add(string.Format("LUX_SENSOR_CURRENT_{0}", i), new Reg(reg_type, (ushort)(148 + i), RegisterSize.u16, RegisterType.RO));
                registers.Add(string.Format("LUX_SENSOR_VOLTAGE_{0}", i), new Reg(reg_type, (ushort)(131 + i), RegisterSize.u16, RegisterType.RO));
            }

            reg_type++;
            // Same address as PIR_DI_STATUS, and DIGITAL_INPUT_BLOCKING below matches
            // DI_INPUT_BLOCKING, but under a different group index.
            registers.Add("DIGITAL_INPUT", new Reg(reg_type, 40, RegisterSize.u16, RegisterType.RO));
            registers.Add("DIGITAL_INPUT_COMMAND", new Reg(reg_type, 100, RegisterSize.u16, RegisterType.RW));
            registers.Add("DIGITAL_INPUT_BLOCKING", new Reg(reg_type, 101, RegisterSize.u16, RegisterType.RW));
            registers.Add("DIGITAL_INPUT_CONTROL_MODE", new Reg(reg_type, 155, RegisterSize.u16, RegisterType.RO));
            // DI1 and DI2 are numbered from 1 and use consecutive addresses 253 and 254.
            registers.Add("DI1_DIMMING", new Reg(reg_type, 253, RegisterSize.u16, RegisterType.RW));
            registers.Add("DI2_DIMMING", new Reg(reg_type, 254, RegisterSize.u16, RegisterType.RW));

            reg_type++;
            // The output state is read-only here, while the watchdog setting at 21 is writable.
            registers.Add("DIGITAL_OUTPUT", new Reg(reg_type, 41, RegisterSize.u16, RegisterType.RO));
            registers.Add("WATCHDOG", new Reg(reg_type, 21, RegisterSize.u16, RegisterType.RW));

            reg_type++;
            // Entries are not added in address order; u32 values at 3, 5, 7, 9 and 11 each take
            // two words, so LIVE_TIME fills 11-12 and RESET_SOURCE follows at 13.
            registers.Add("MODBUS_ADDRESS", new Reg(reg_type, 1, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_DIP_SWITCH", new Reg(reg_type, 2, RegisterSize.u16, RegisterType.RO));
            registers.Add("RECEIVED_MESSAGES", new Reg(reg_type, 3, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_MESSAGES", new Reg(reg_type, 5, RegisterSize.u32, RegisterType.RO));
            registers.Add("SENT_MESSAGES", new Reg(reg_type, 7, RegisterSize.u32, RegisterType.RO));
            registers.Add("CPU_SPEED", new Reg(reg_type, 9, RegisterSize.u32, RegisterType.RO));
            registers.Add("RESET_SOURCE", new Reg(reg_type, 13, RegisterSize.u16, RegisterType.RO));
            registers.Add("LIVE_TIME", new Reg(reg_type, 11, RegisterSize.u32, RegisterType.RO));
            registers.Add("FIRMWARE_VERSION", new Reg(reg_type, 0, RegisterSize.u16, RegisterType.RO));
            // Baud rate and reply delay are the only writable communication settings; stop, data
            // and parity bits are read-only.
            registers.Add("BOUD_RATE", new Reg(reg_type, 16, RegisterSize.u16, RegisterType.RW));
            registers.Add("STOP_BITS", new Reg(reg_type, 17, RegisterSize.u16, RegisterType.RO));
            registers.Add("DATA_BITS", new Reg(reg_type, 18, RegisterSize.u16, RegisterType.RO));
            registers.Add("PARITY_BITS", new Reg(reg_type, 19, RegisterSize.u16, RegisterType.RO));
            registers.Add("REPLY_DELAY", new Reg(reg_type, 20, RegisterSize.u16, RegisterType.RW));
        }
    }
}
