/*
 * Builds the register map for a module with two DALI lighting lines and, when is2D1B is true, a
 * blind and slats motor channel. Each register goes into the inherited register table under a
 * name, with a board index, an address, a width (u16 or u32) and read-only or read-write access.
 * Every constructor passes its transport (Modbus, TCP or USB) to the base class, then calls
 * createRegisters and then createControls. Board indices are handed out in sequence, so leaving
 * out the motor block moves the SI, DI, DO and general boards down by one.
 */
using MixConfigurator.Communication;
using System;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public partial class Module2D1B : Module
    {
        /// <summary>
        /// Start as not a BACnet slave with id 0; nothing in this file changes them.
        /// </summary>
        protected bool isBacNetSlave = false;
        protected uint bacnetId = 0;

        /// <summary>
        /// Nullable, so each lighting line's DALI mode has three states, and both start as null.
        /// </summary>
        private bool? isLighting1InDaliMode = null;
        private bool? isLighting2InDaliMode = null;
        /// <summary>
        /// noOfSI stays 2 here, while createRegisters sets noOfDI and noOfDO from is2D1B.
        /// </summary>
        protected int noOfSI = 2;
        protected int noOfDI = 4;
        protected int noOfDO = 4;
        string oldValue = string.Empty;

        /// <summary>
        /// Both lighting old values start at Int32.MaxValue rather than 0.
        /// </summary>
        int lighting1OldValue = Int32.MaxValue;
        int lighting2OldValue = Int32.MaxValue;
        /// <summary>
        /// Defaults to true, and only the Modbus constructor recomputes it, so the TCP and USB
        /// constructors always build the motor registers.
        /// </summary>
        private bool is2D1B = true;

        public Module2D1B(byte addr, Modbus mb) : base(addr, mb)
        {
            // getName is virtual, so a subclass that returns another name makes this false, which
            // drops the motor block and sets noOfDI and noOfDO to 2. The check must run before
            // createRegisters, which reads the flag.
            is2D1B = this.getName().Equals("2D1B") ? true : false;

            // Registers are filled first, so the table is complete by the time createControls
            // runs.
            createRegisters();
            createControls();
        }

        public Module2D1B(byte addr, TCP tcp) : base(addr, tcp)
        {
            createRegisters();
            createControls();
        }

        /// <summary>
        /// The USB path gives the base class no bus address.
        /// </summary>
        public Module2D1B(USB usb, bool ipModule = false) : base(usb)
        {
            createRegisters();
            createControls();
        }

        /// <summary>
        /// Picked only when ipModule is passed explicitly; otherwise it does the same as the
        /// overload above.
        /// </summary>
        public Module2D1B(byte addr, TCP tcp, bool ipModule = false) : base(addr, tcp)
        {
            createRegisters();
            createControls();
        }

        /// <summary>
        /// Declared with new, so it hides the base static getId, and the type named in the call
        /// decides which id is returned.
        /// </summary>
        public new static byte getId()
        {
            return 0x72;
        }

        public override string getName()
        {
            return "2D1B";
        }

        /// <summary>
        /// Static twin of getName, with the same text, for callers that have no instance.
        /// </summary>
        public static string getStaticString()
        {
            return "2D1B";
        }


        /// <summary>
        /// Adds all registers in a fixed order while board counts up from 0, so moving a block
        /// changes the board index of every block after it.
        /// </summary>
        protected void createRegisters()
        {
            int board = 0;
            // For example, with is2D1B true there are 4 inputs and 4 outputs, and with it false
            // there are 2 of each.
            noOfDI = is2D1B ? 4 : 2;
            noOfDO = is2D1B ? 4 : 2;

            registers.Add("DALI_1_DIPSWITCH", new Reg(board, 155, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("DALI_COIL_REG_1_LIGHTING_1", new Reg(board, 252, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_COIL_REG_2_LIGHTING_1", new Reg(board, 253, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_COIL_REG_3_LIGHTING_1", new Reg(board, 254, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_1_NUMBER_OF_BALLASTS_DISCOVERED", new Reg(board, 257, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("DALI_1_DISCOVERY_PROGRESS", new Reg(board, 224, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("DALI_1_BROADCAST_SETPOINT", new Reg(board, 265, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));

            for (int i = 0; i < 16; i++)
            {
                registers.Add("DALI_1_BALLAST_" + i + "_STATUS", new Reg(board, (ushort)(160 + i), Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
                registers.Add("DALI_1_BALLAST_" + i + "_SETPOINT", new Reg(board, (ushort)(269 + i), Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                registers.Add("DALI_1_BALLAST_" + i + "_MINIMUM", new Reg(board, (ushort)(333 + i), Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                registers.Add("DALI_1_BALLAST_" + i + "_MAXIMUM", new Reg(board, (ushort)(397 + i), Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            }
            registers.Add("DALI_1_BALLAST_BLINK", new Reg(board, 261, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_1_FADE_RATE", new Reg(board, 461, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_1_FADE_TIME", new Reg(board, 465, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_1_POWER_ON_LEVEL", new Reg(board, 469, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_1_SYSTEM_FAILURE_LEVEL", new Reg(board, 473, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));

            registers.Add("DALI_1_RECEIVED_FRAMES", new Reg(board, 228, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            registers.Add("DALI_1_ERORR_FRAMES", new Reg(board, 236, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            registers.Add("DALI_1_TRANSMITTED_FRAMES", new Reg(board, 244, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            board++;
            // Address 155 is registered again on every board below, under DIPSWITCH or
            // CONTROL_MODE names.
            registers.Add("DALI_2_DIPSWITCH", new Reg(board, 155, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("DALI_COIL_REG_3", new Reg(board, 254, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_2_NUMBER_OF_BALLASTS_DISCOVERED", new Reg(board, 258, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("DALI_2_DISCOVERY_PROGRESS", new Reg(board, 225, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("DALI_2_BROADCAST_SETPOINT", new Reg(board, 266, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));

            for (int i = 0; i < 16; i++)
            {
                registers.Add("DALI_2_BALLAST_" + i + "_STATUS", new Reg(board, (ushort)(176 + i), Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
                registers.Add("DALI_2_BALLAST_" + i + "_SETPOINT", new Reg(board, (ushort)(285 + i), Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                registers.Add("DALI_2_BALLAST_" + i + "_MINIMUM", new Reg(board, (ushort)(349 + i), Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                registers.Add("DALI_2_BALLAST_" + i + "_MAXIMUM", new Reg(board, (ushort)(413 + i), Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            }
            registers.Add("DALI_2_BALLAST_BLINK", new Reg(board, 262, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_2_FADE_RATE", new Reg(board, 462, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_2_FADE_TIME", new Reg(board, 466, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_2_POWER_ON_LEVEL", new Reg(board, 470, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DALI_2_SYSTEM_FAILURE_LEVEL", new Reg(board, 474, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));

            registers.Add("DALI_2_RECEIVED_FRAMES", new Reg(board, 230, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            registers.Add("DALI_2_ERORR_FRAMES", new Reg(board, 238, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            registers.Add("DALI_2_TRANSMITTED_FRAMES", new Reg(board, 246, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));


            
            // Without the motor block, board is not raised here, so the SI board becomes 2 instead
            // of 3.
            if (is2D1B) 
            {
                board++;
                // Uses the literal 2 rather than board. These match only because board was just
                // raised from 1 to 2.
                registers.Add("BLIND_STATE", new Reg(2, 648, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                registers.Add("SLATS_STATE", new Reg(2, 656, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                // The u32 times take two addresses each: 600, 616 and 632 leave gaps before state
                // at 648, slats state at 656 and off delay at 664.
                registers.Add("BLIND_UP_TIME", new Reg(2, 600, Module.RegisterSize.u32, Module.RegisterType.RW, null, false));
                registers.Add("BLIND_DOWN_TIME", new Reg(2, 616, Module.RegisterSize.u32, Module.RegisterType.RW, null, false));
                registers.Add("BLIND_OFF_DELAY", new Reg(2, 664, Module.RegisterSize.u32, Module.RegisterType.RW, null, false));
                registers.Add("SLATS_OPENING_TIME", new Reg(2, 632, Module.RegisterSize.u32, Module.RegisterType.RW, null, false));
                registers.Add("SLATS_NUMBER_OF_STEPS", new Reg(2, 672, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                registers.Add("SLATS_BLOCKING_LOCAL", new Reg(2, 599, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                registers.Add("DALI_1_DIPSWITCH_MOTOR", new Reg(2, 155, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));

            }
            // The SI board is 3 with the motor block and 2 without it.
            board++;
            registers.Add("SI_FLAG", new Reg(board, 42, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("SI_CONTROL_MODE", new Reg(board, 155, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));

            registers.Add("PIR_STATUS", new Reg(board, 147, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            // With noOfSI at 2, this adds PIR0 and PIR1 off delays at 106 and 107, blocking at 253
            // and 254, and PIR types at 102 and 103.
            for (int i = 0; i < noOfSI; i++)
            {
                registers.Add("PIR" + i + "_OFF_DELAY", new Reg(board, (ushort)(106 + i), Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                registers.Add("SI" + i + "_INPUT_BLOCKING", new Reg(board, (ushort)(253 + i), Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
                registers.Add("SI" + i + "_PIR_TYPE", new Reg(board, (ushort)(102 + i), Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            }

            // The DI board is 4 or 3. DI1 and DI2 dimming reuse 253 and 254, which sit on a
            // different board from the SI blocking registers.
            board++;
            registers.Add("DIGITAL_INPUT", new Reg(board, 40, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("DIGITAL_INPUT_COMMAND", new Reg(board, 100, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DIGITAL_INPUT_BLOCKING", new Reg(board, 101, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DIGITAL_INPUT_CONTROL_MODE", new Reg(board, 155, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("DI1_DIMMING", new Reg(board, 253, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("DI2_DIMMING", new Reg(board, 254, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));

            // The DO board is 5 or 4, holding the output state and a writable watchdog.
            board++;
            registers.Add("DIGITAL_OUTPUT", new Reg(board, 41, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("WATCHDOG", new Reg(board, 21, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));

            // The general board is 6 or 5. Most entries are read-only; only BOUD_RATE and
            // REPLY_DELAY are writable.
            board++;
            registers.Add("MODBUS_ADDRESS", new Reg(board, 1, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("CFG_DIP_SWITCH", new Reg(board, 2, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            // The u32 counters at 3, 5, 7, 9 and 11 occupy 3 to 12, so RESET_SOURCE at 13 follows
            // LIVE_TIME's second register, and firmware sits at 0 ahead of them all.
            registers.Add("RECEIVED_MESSAGES", new Reg(board, 3, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            registers.Add("ERROR_MESSAGES", new Reg(board, 5, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            registers.Add("SENT_MESSAGES", new Reg(board, 7, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            registers.Add("CPU_SPEED", new Reg(board, 9, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            registers.Add("RESET_SOURCE", new Reg(board, 13, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("LIVE_TIME", new Reg(board, 11, Module.RegisterSize.u32, Module.RegisterType.RO, null, false));
            registers.Add("FIRMWARE_VERSION", new Reg(board, 0, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("BOUD_RATE", new Reg(board, 16, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
            registers.Add("STOP_BITS", new Reg(board, 17, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("DATA_BITS", new Reg(board, 18, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("PARITY_BITS", new Reg(board, 19, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
            registers.Add("REPLY_DELAY", new Reg(board, 20, Module.RegisterSize.u16, Module.RegisterType.RW, null, false));
        }


    }


}
