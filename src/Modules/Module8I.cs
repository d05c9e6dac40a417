/*
 * Drives the configuration screen for an eight-input digital module that is reached over Modbus
 * (serial, USB or TCP) or over BACnet. Each constructor first fills the inherited register
 * dictionaries: createRegisters for Modbus, createBacnetObjects for BACnet. It then builds a
 * two-tab WinForms UI whose control names double as register lookup keys. Control event handlers
 * mark a register Blocked while it is being edited and Changed, with a new value, when editing
 * ends. The three update methods copy register values back into the controls with silentUpdate
 * raised, so those handlers ignore the programmatic changes, and readControls copies the whole
 * Modbus form into registers in one pass.
 */
namespace MixConfigurator.Modules
{
    using MixConfigurator.Classes;
    using MixConfigurator.Communication;
    using MixConfigurator.Widgets.Components;
    using SFAR.LED;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO.BACnet;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Every flag below must be set before createRegisters, createBacnetObjects or CreateControls
    /// runs. Those methods branch on the flags once and never rebuild the registers or controls
    /// afterwards, so setting a flag later only changes runtime branches, not what was created.
    /// </summary>
    public class Module8I : Module
    {
        /// <summary>
        /// Recomputed on each device-page refresh from bits 3–4 of CFG_DIP_SWITCH; true only when
        /// those bits equal 3. The BACnet Id text box uses it both to show a default id when the
        /// device reports 0xFFFFFFFF and, on Leave, to decide whether the typed id equals that
        /// default.
        /// </summary>
        protected bool isBacNetSlave;
        /// <summary>
        /// Selects the IP-module variants: the group argument of the ADDR_DIP_BACNET,
        /// CFG_PROTOCOL_TYPE and BACNET_DEVICE_ID registers (2 instead of 1), the network registers
        /// and controls, the RS485 biasing checkbox, and the 0x100 biasing bit folded into
        /// STOP_BITS.
        /// </summary>
        protected bool isIpModule = false;
        /// <summary>
        /// Set only by the BACnet constructor. Every method that touches registers splits on it,
        /// because the Modbus and BACnet register tables use different keys, for example
        /// DIGITAL_INPUT versus DI1..DI8.
        /// </summary>
        protected bool isBacnetModule = false;
        /// <summary>
        /// Copied from the BACnet node's device_id and used as the instance number of every
        /// OBJECT_DEVICE object id in createBacnetObjects.
        /// </summary>
        protected uint bacnetId;
        /// <summary>
        /// Drives the count of counter registers, input table rows and refresh loops. Handlers
        /// recover the input index from control names with Substring(2, 1), which reads one digit,
        /// so this must stay at 10 or below for names DI0..DI9 to round-trip.
        /// </summary>
        protected int noOfDI = 8;
        /// <summary>
        /// Shared by the user baudrate text box and the stop bits, data bits and parity combo
        /// boxes. Each Enter handler stores that control's current text here, and the matching
        /// change handler only marks its register Changed when the text now differs, so a selection
        /// that returns to the entry value writes nothing.
        /// </summary>
        internal string oldValue = string.Empty;

        #region Public
        /// <summary>
        /// Modbus RTU constructor. Registers must exist before CreateControls, because its handlers
        /// and every later refresh index the register table by name.
        /// </summary>
        public Module8I(byte addr, Modbus mb)
            : base(addr, mb)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// USB constructor. A call with only a USB argument binds here rather than to the overload
        /// with the optional ipModule flag, since C# prefers the candidate that needs no default
        /// arguments; isIpModule therefore stays false.
        /// </summary>
        public Module8I(USB usb)
            : base(usb)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Modbus TCP constructor without the IP-module flag; it builds the same serial-style
        /// register set and controls as the RTU constructor.
        /// </summary>
        public Module8I(byte addr, TCP tcp)
            : base(addr, tcp)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// isIpModule is assigned before createRegisters because several registers take their group
        /// number (2 or 1) from it at creation time.
        /// </summary>
        public Module8I(USB usb, bool ipModule = false)
            : base(usb)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// TCP variant that can mark the module as an IP module; the flag is set first for the same
        /// reason as in the USB variant.
        /// </summary>
        public Module8I(byte addr, TCP tcp, bool ipModule = false)
            : base(addr, tcp)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// BACnet constructor. Both flags and bacnetId are set before createBacnetObjects, which
        /// needs bacnetId for the device object ids and needs both flags to decide whether the
        /// network special registers are created.
        /// </summary>
        public Module8I(BacNode type, BacnetClient comm, bool ipModule = false)
            : base(type, comm)
        {
            isIpModule = ipModule;
            isBacnetModule = true;
            bacnetId = type.device_id;
            createBacnetObjects();
            CreateControls();

            // Only IP modules get the DHCP part. The call passes the names of the reload button
            // and info label that CreateControls creates, so those names must stay in step with
            // it.
            if (isIpModule)
            {
                CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", 2, "2");
            }
        }

        /// <summary>
        /// Static, so a module type can be matched without creating an instance; the returned value
        /// is a fixed constant.
        /// </summary>
        public static byte getId()
        {
            return 81;
        }
        /// <summary>
        /// Must return the same text as getStaticString, which gives the same name without an
        /// instance.
        /// </summary>
        public override string getName()
        {
            return "8I";
        }

        /// <summary>
        /// Static twin of getName; both return "8I", and changing one without the other makes the
        /// instance and type names disagree.
        /// </summary>
        public static string getStaticString()
        {
            return "8I";
        }
        #endregion Public

        #region Protected
        /// <summary>
        /// Builds the Modbus register table. Each Reg takes a group number, a start address, a size
        /// and access (RO/RW); some also take an initial value and a flag. Keys must match the
        /// names used by CreateControls' handlers and by the update and read methods, which index
        /// registers by literal strings.
        /// </summary>
        protected void createRegisters()
        {
            // Firmware version is read from the high byte of this register during refresh. For
            // example 0x3A00 gives 58, shown as "5.8".
            registers.Add("MODULE_TYPE_VERSION", new Reg(1, 0, RegisterSize.u16, RegisterType.RO, (ushort)0, false));
            // Starts as null and is displayed only when firmware is 5.6 or newer and a value has
            // been read.
            registers.Add("HARDWARE_VERSION", new Reg(1, 129, RegisterSize.u16, RegisterType.RO, null, false));
            registers.Add("ADDR_DIP_SWITCH", new Reg(1, 1, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_DIP_SWITCH", new Reg(1, 2, RegisterSize.u16, RegisterType.RO));
            // The three frame counters are 32-bit, so each covers two consecutive 16-bit
            // addresses: 3–4, 5–6 and 7–8.
            registers.Add("RECEIVED_FRAMES_COUNTER", new Reg(1, 3, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_FRAMES_COUNTER", new Reg(1, 5, RegisterSize.u32, RegisterType.RO));
            registers.Add("TRANSMITTED_FRAME_COUNTER", new Reg(1, 7, RegisterSize.u32, RegisterType.RO));
            // One bit per input: bit i drives the LED of input i+1. For example, a value of 5
            // lights inputs 1 and 3.
            registers.Add("DIGITAL_INPUT", new Reg(0, 15, RegisterSize.u16, RegisterType.RO));
            // Bit mask of counter resets, built from the eight Counter Reset buttons. Bit i
            // corresponds to the button in row i+1.
            registers.Add("COUNTER_RESET_FLAG", new Reg(0, 21, RegisterSize.u16, RegisterType.RW));
            // Counter keys are 1-based (DI1_COUNTER..DI8_COUNTER), while the matching controls are
            // 0-based (DI0Counter..DI7Counter).
            for (int i = 0; i < noOfDI; i++)
            {
                // Each counter is 32 bits, so addresses step by 2: DI1 at 22, DI2 at 24 … DI8 at
                // 22 + 2·7 = 36.
                registers.Add(String.Format("DI{0}_COUNTER", (i + 1)), new Reg(0, (ushort)(22 + 2 * i), RegisterSize.u32, RegisterType.RW));
            }
            // Holds the baud rate divided by 10: the UI shows the stored value times 10, so 960 is
            // displayed as "9600 baud".
            registers.Add("USER_BAUDRATE", new Reg(1, 135, RegisterSize.u16, RegisterType.RW));
            registers.Add("STOP_BITS", new Reg(1, 136, RegisterSize.u16, RegisterType.RW));
            registers.Add("DATA_BITS", new Reg(1, 137, RegisterSize.u16, RegisterType.RW));
            registers.Add("PARITY_BITS", new Reg(1, 138, RegisterSize.u16, RegisterType.RW));
            registers.Add("RESPONSE_DELAY", new Reg(1, 139, RegisterSize.u16, RegisterType.RW));
            registers.Add("FREE_MODBUS_TCP_SOCKETS_COUNTER", new Reg(2, 292, RegisterSize.u16, RegisterType.RO));

            // Single special register; the group 2 case of updateControlsWithDataFromFile walks
            // specialRegisters by key and skips keys starting with UCI or ACI.
            specialRegisters.Add("CF", new SpecialReg(1));

            // Uptime in seconds split into two 16-bit halves; refresh code computes HI·65536 + LO.
            registers.Add("LIVE_TIME_LO", new Reg(1, 11, RegisterSize.u16, RegisterType.RO));
            registers.Add("LIVE_TIME_HI", new Reg(1, 12, RegisterSize.u16, RegisterType.RO));

            // These four sit in group 2 on IP modules and group 1 otherwise, which is why
            // isIpModule must already be set.
            registers.Add("ADDR_DIP_BACNET", new Reg((isIpModule ? (byte)2 : (byte)1), 1, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_PROTOCOL_TYPE", new Reg((isIpModule ? (byte)2 : (byte)1), 2, RegisterSize.u16, RegisterType.RO));
            // The id is split across LO and HI. When both hold 65535, the combined value is
            // 0xFFFFFFFF, which refresh code shows as a computed default id instead of the raw
            // number.
            registers.Add("BACNET_DEVICE_ID_LO", new Reg((isIpModule ? (byte)2 : (byte)1), 133, RegisterSize.u16, RegisterType.RW));
            registers.Add("BACNET_DEVICE_ID_HI", new Reg((isIpModule ? (byte)2 : (byte)1), 134, RegisterSize.u16, RegisterType.RW));
        }

        /// <summary>
        /// Builds the BACnet table. Each Reg names a BACnet object and property instead of a Modbus
        /// address. Keys shared with the Modbus table (USER_BAUDRATE, HARDWARE_VERSION,
        /// DIn_COUNTER) are reused so that the controls named after them work in both modes.
        /// </summary>
        protected void createBacnetObjects()
        {
            registers.Add("UP-TIME", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
            // Its value is turned into a string and parsed with System.Version, which needs at
            // least "major.minor", for example "5.6".
            registers.Add("FIRMWARE-VERSION", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16));
            registers.Add("HARDWARE_VERSION", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HARDWARE_VERSION, RegisterType.RO, RegisterSize.u16));
            // BAUDRATE is read-only and fills the baudrateBacnet box; USER_BAUDRATE is writable
            // and bound to the text box of the same name.
            registers.Add("BAUDRATE", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_BAUDRATE, RegisterType.RO, RegisterSize.u32));
            registers.Add("USER_BAUDRATE", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_USER_BAUDRATE, RegisterType.RW, RegisterSize.u32));
            // Serial BACnet modules get frame statistics; IP modules get network settings instead,
            // so exactly one of the two groups exists for a given module.
            if (!isIpModule)
            {
                registers.Add("VALID_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("VALID_FRAMES_NOT_FOR_US", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES_NOT_FOR_US, RegisterType.RO, RegisterSize.u32));
                registers.Add("ERROR_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_ERROR_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("TRANSMITTED_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES, RegisterType.RO, RegisterSize.u32));
            }
            else
            {
                // String and port registers written as text by textBoxLeave, because the matching
                // text boxes carry these exact keys as their Name.
                registers.Add("IP", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_IP, RegisterType.RW, RegisterSize.str));
                registers.Add("MASK", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_SUBNET, RegisterType.RW, RegisterSize.str));
                registers.Add("GATEWAY", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_GATEWAY, RegisterType.RW, RegisterSize.str));
                registers.Add("HTTP_PORT", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HTTPPORT, RegisterType.RW, RegisterSize.u16));
                registers.Add("UDP_PORT", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_UDPPORT, RegisterType.RW, RegisterSize.u16));
                // Boolean on the device; refresh compares its text case-insensitively with "true"
                // to set the checkbox.
                registers.Add("RS485_BIASING", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_RS485BIASING, RegisterType.RW, RegisterSize.u16));
            }

            // Loop is 1-based for the keys but uses instance i-1, so DI1 maps to binary input 0
            // and accumulator 0.
            for (int i = 1; i <= noOfDI; i++)
            {
                registers.Add(String.Format("DI{0}", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_INPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
                // Writable so that the reset button can write 0 to an input's accumulator.
                registers.Add(String.Format("DI{0}_COUNTER", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ACCUMULATOR, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
            }

            // Mirror of the network settings as entered in the text boxes. The update methods copy
            // IP, MASK, GATEWAY, HTTP_PORT and UDP_PORT into IP, SN, GW, HP and BP, and loading
            // from a file copies them back.
            if (isIpModule && isBacnetModule)
            {
                bacnetSpecialRegisters.Add("IP", new Reg(true));
                bacnetSpecialRegisters.Add("SN", new Reg(true));
                bacnetSpecialRegisters.Add("GW", new Reg(true));
                bacnetSpecialRegisters.Add("MAC", new Reg(true));
                bacnetSpecialRegisters.Add("HP", new Reg(true));
                bacnetSpecialRegisters.Add("BP", new Reg(true));
            }
        }

        /// <summary>
        /// Builds the whole UI once per instance. Tab 0 holds the digital inputs and tab 1 holds
        /// communication and device information. Control names are the keys used later by
        /// Controls.Find in the update methods and handlers, so renaming a control here means
        /// renaming every lookup of it.
        /// </summary>
        protected void CreateControls()
        {
            CreatePanel();
            TabControl tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;
            // currentPage follows the tab index: 0 for Digital Inputs, 1 for the device tab. These
            // are the page numbers handled by the update methods' switch cases.
            tc.SelectedIndexChanged += (a, b) => { currentPage = tc.SelectedIndex; };
            TabPage tabInut = new FocusableTabPage();
            tabInut.Name = "tpDI";
            tabInut.Text = "Digital Inputs";
            tc.TabPages.Add(tabInut);
            TableLayoutPanel tableInputs = new FocusableTableLayoutPanel();
            tableInputs.Name = "tlpDI";
            tableInputs.AutoSize = true;
            // Four columns: name, LED state, counter, reset button.
            tableInputs.ColumnCount = 4;
            int i;
            for (i = 0; i < tableInputs.ColumnCount; i++)
            {
                tableInputs.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tableInputs.Padding = new System.Windows.Forms.Padding(10);
            tableInputs.Location = new Point(0, 0);
            // One header row plus one row per input: 9 rows for 8 inputs.
            tableInputs.RowCount = 1 + noOfDI;
            for (i = 0; i < tableInputs.RowCount; i++)
            {
                tableInputs.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // The header cells below occupy row 0, so input rows begin at 1.
            Label label;
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Input Name";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tableInputs.Controls.Add(label, 0, 0);
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Input State";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tableInputs.Controls.Add(label, 1, 0);
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Counter";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tableInputs.Controls.Add(label, 2, 0);
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Counter Reset";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tableInputs.Controls.Add(label, 3, 0);
            // Row i+1 holds input i. Name labels are numbered from 1, while the LED, counter box
            // and reset button are numbered from 0.
            for (i = 0; i < noOfDI; i++)
            {
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = string.Format("DIName{0}", i + 1);
                label.Text = string.Format("Input {0}", i + 1);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tableInputs.Controls.Add(label, 0, i + 1);
                var led1 = new LED();
                led1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The 0-based name DI{i}State is what the refresh loops look up for bit i of the
                // input state.
                led1.Name = string.Format("DI{0}State", i);
                led1.ColorOn = Color.LimeGreen;
                led1.Anchor = AnchorStyles.None;
                tableInputs.Controls.Add(led1, 1, i + 1);
                // Counter text box for input i; its name DI{i}Counter is parsed back to i by the
                // handlers below.
                TextBox lable = new BackColorChangingTextBox();
                lable.AutoSize = true;
                lable.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lable.Name = string.Format("DI{0}Counter", i);
                lable.Text = "0";
                // Blocks the counter register while the box has focus, so updateControls (which
                // only writes Idle registers) does not overwrite what the user is typing.
                lable.Enter += (s, e) =>
                {
                    // Takes the digit after "DI" from a name such as "DI3Counter", giving 3, which
                    // maps to register key DI4_COUNTER.
                    string input = (s as TextBox).Name.Substring(2, 1);
                    Reg reg = registers[String.Format("DI{0}_COUNTER", Convert.ToByte(input) + 1)];
                    reg.status = RegisterStatus.Blocked;
                    registers[String.Format("DI{0}_COUNTER", Convert.ToByte(input) + 1)] = reg;
                };
                // On leaving, the register gets the typed value and is marked Changed. This is
                // skipped during programmatic updates, which raise silentUpdate.
                lable.Leave += (s, e) =>
                {
                    if (silentUpdate) return;

                    string input = (s as TextBox).Name.Substring(2, 1);
                    Reg reg = registers[String.Format("DI{0}_COUNTER", Convert.ToByte(input) + 1)];
                    reg.status = RegisterStatus.Changed;
                    uint value = 0;
                    // If the reset button of the same row is on, the counter is written as 0
                    // whatever was typed.
                    if (!(GetControls().Controls.Find("DI" + input + "Reset", true)[0] as CheckBox).Checked)
                    {
                        // Failed parses leave value at 0, so non-numeric or negative text writes
                        // 0.
                        uint.TryParse((s as TextBox).Text, out value);
                    }
                    reg.value = value;
                    registers[String.Format("DI{0}_COUNTER", Convert.ToByte(input) + 1)] = reg;
                };
                tableInputs.Controls.Add(lable, 2, i + 1);
                var chkbx = new CheckBox();
                chkbx.AutoSize = true;
                chkbx.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Reset button name uses the same 0-based index as the counter box of its row.
                chkbx.Name = String.Format("DI{0}Reset", i);
                chkbx.Appearance = Appearance.Button;
                chkbx.Text = "OFF";
                chkbx.TextAlign = ContentAlignment.MiddleCenter;
                // The ON/OFF text is updated before the silentUpdate check, so it also follows
                // states set by refresh code.
                chkbx.CheckedChanged += (a, b) =>
                {
                    if (((CheckBox)a).Checked)
                        ((CheckBox)a).Text = "ON";
                    else
                        ((CheckBox)a).Text = "OFF";

                    if (silentUpdate) return;

                    var a1 = GetControls().Controls;
                    // Modbus resets go through one shared bit mask, so every button is re-read and
                    // the whole COUNTER_RESET_FLAG is rewritten on each change.
                    if (!isBacnetModule)
                    {
                        ushort value = 0;
                        byte j;
                        for (j = 0; j < noOfDI; j++)
                        {
                            if (((a1.Find(String.Format("DI{0}Reset", j), true)[0] as CheckBox).Checked))
                            {
                                // Bit j is set for button j. For example, buttons 0 and 2 on give
                                // 1 | 4 = 5.
                                value |= (ushort)(1 << j);
                            }
                        }
                        Reg reg1 = registers[String.Format("COUNTER_RESET_FLAG")];
                        reg1.value = value;
                        reg1.status = RegisterStatus.Changed;
                        registers[String.Format("COUNTER_RESET_FLAG")] = reg1;
                    }
                    else
                    {
                        // BACnet has no reset mask, so only the clicked input's accumulator is
                        // touched.
                        string input = (a as CheckBox).Name.Substring(2, 1);
                        Reg reg = registers[String.Format("DI{0}_COUNTER", Convert.ToByte(input) + 1)];
                        // Checking writes 0 to that input's counter; unchecking keeps the current
                        // value but still marks it Changed.
                        reg.value = ((a1.Find(String.Format("DI{0}Reset", input), true)[0] as CheckBox).Checked) ? (object)0 : reg.value;
                        reg.status = RegisterStatus.Changed;
                        registers[String.Format("DI{0}_COUNTER", Convert.ToByte(input) + 1)] = reg;
                    }
                };
                tableInputs.Controls.Add(chkbx, 3, i + 1);
            }
            tabInut.Controls.Add(tableInputs);
            TabPage tabCommunication = new FocusableTabPage();
            tabCommunication.Name = "tpCOMM";
            // Same tab, titled by protocol; its content differs between the Modbus and BACnet
            // branches below.
            tabCommunication.Text = isBacnetModule ? "Device Information" : "RS485 Configuration";
            tc.TabPages.Add(tabCommunication);
            TableLayoutPanel tlpCOMM = new FocusableTableLayoutPanel();
            tlpCOMM.Name = "tlpCOMM";
            tlpCOMM.AutoSize = true;
            // DeviceInformationWidth comes from the base class; three columns hold label, value
            // and an optional note.
            tlpCOMM.Width = DeviceInformationWidth;
            tlpCOMM.ColumnCount = 3;
            for (i = 0; i < tlpCOMM.ColumnCount; i++)
            {
                tlpCOMM.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpCOMM.Padding = new System.Windows.Forms.Padding(10);
            tlpCOMM.Location = new Point(0, 0);
            tlpCOMM.RowCount = 20;
            for (i = 0; i < tlpCOMM.RowCount; i++)
            {
                tlpCOMM.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // i is reused as the row cursor: every Controls.Add that ends a row uses i++, and the
            // branches below place rows at whatever i has reached.
            i = 0;

            // Modbus layout: serial settings, then device configuration for non-IP modules.
            if (!isBacnetModule)
            {
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Communication Configuration");
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i++);
                tlpCOMM.SetColumnSpan(label, 2);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Actual baud rate");
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                // Read-only. Refresh fills it from the baud code in CFG_DIP_SWITCH, or from
                // USER_BAUDRATE × 10 when that code is 0.
                TextBox textBox = new TextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = string.Format("actualBaudrate");
                textBox.Text = string.Format("0 baud");
                textBox.ReadOnly = true;
                tlpCOMM.Controls.Add(textBox, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "User baudrate";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                // Edits USER_BAUDRATE in tenths of a baud rate; the label in column 2 shows the
                // result times 10.
                TextBox textBox1 = new BackColorChangingTextBox();
                textBox1.AutoSize = true;
                textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox1.Name = "baudrate";
                textBox1.Text = "0";
                // For example "960" shows "9600 baud". Conversion errors on non-numeric text are
                // swallowed and the label keeps its last text.
                textBox1.TextChanged += (s, e) =>
                {
                    try
                    {
                        ((GetControls().Controls.Find("baudrateLbl", true)[0] as Label)).Text = string.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10);
                    }
                    catch { }
                };
                // Blocks USER_BAUDRATE while editing and records the entry text in oldValue for
                // the change test on Leave.
                textBox1.Enter += (s, e) =>
                {
                    Reg reg = registers["USER_BAUDRATE"];
                    reg.status = RegisterStatus.Blocked;
                    registers["USER_BAUDRATE"] = reg;
                    oldValue = (s as TextBox).Text;
                };
                textBox1.Leave += (s, e) =>
                {
                    if (silentUpdate) return;

                    TextBox tb = s as TextBox;
                    // Only a changed text writes the register and flags the reload requirement.
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg reg = registers["USER_BAUDRATE"];
                        reg.status = RegisterStatus.Changed;
                        long value = 0;
                        // Unparsable text is replaced by "0", and value stays 0.
                        if (!Int64.TryParse(tb.Text, out value))
                            tb.Text = "0";
                        // Cast to 16 bits. For example 70000 becomes 70000 − 65536 = 4464.
                        reg.value = (ushort)value;
                        registers["USER_BAUDRATE"] = reg;
                        // Red text on the field and the reload button marks a setting that only
                        // takes effect after Reload Settings; the reload click resets these
                        // colours.
                        tb.ForeColor = Color.Red;
                        var a1 = GetControls().Controls;
                        (a1.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (a1.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(textBox1, 1, i);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Left;
                // Name used by the baudrate TextChanged handler to find this label.
                label.Name = "baudrateLbl";
                label.Text = "0 baud";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 2, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Stop bits";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                // Index 0 means 1 stop bit and index 1 means 2; the register holds index + 1.
                ComboBox comboBox1 = new ComboBox();
                comboBox1.Items.Add("1");
                comboBox1.Items.Add("2");
                comboBox1.AutoSize = true;
                comboBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                comboBox1.SelectedIndex = 0;
                comboBox1.Name = "stopbits";
                // Records the entry text so that reselecting the same value writes nothing.
                comboBox1.Enter += (s, e) =>
                {
                    Reg reg = registers["STOP_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers["STOP_BITS"] = reg;
                    oldValue = (s as ComboBox).Text;
                };
                // SelectedIndexChanged also fires for programmatic selections, so the silentUpdate
                // check keeps refresh code from marking STOP_BITS Changed.
                comboBox1.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate) return;

                    ComboBox tb = s as ComboBox;
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg reg = registers["STOP_BITS"];
                        reg.status = RegisterStatus.Changed;
                        uint value = 0;
                        if (!UInt32.TryParse(tb.Text, out value))
                        {
                            // Non-numeric text sets "0" and returns before the register is stored.
                            tb.Text = "0";
                            return;
                        }
                        // The combo box only offers "1" and "2", which take the first case.
                        switch (value)
                        {
                            case 1:
                            case 2:
                                // On IP modules with biasing checked, 0x100 is added. For example,
                                // 2 stop bits with biasing gives 2 + 256 = 258.
                                reg.value = (ushort)((s as ComboBox).SelectedIndex + 1 + ((isIpModule && (GetControls().Controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked) ? 0x100 : 0));
                                break;
                            case 257:
                            case 258:
                                reg.value = (ushort)((s as ComboBox).SelectedIndex + 1 + 256);
                                break;
                        }
                        registers["STOP_BITS"] = reg;
                        tb.ForeColor = Color.Red;
                        var a2 = GetControls().Controls;
                        (a2.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (a2.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(comboBox1, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Data bits";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                // Index 0 is 7 data bits and index 1 is 8; the default is 8.
                ComboBox comboBox2 = new ComboBox();
                comboBox2.Items.Add("7");
                comboBox2.Items.Add("8");
                comboBox2.AutoSize = true;
                comboBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                comboBox2.SelectedIndex = 1;
                comboBox2.Name = "databits";
                comboBox2.Enter += (s, e) =>
                {
                    Reg reg = registers["DATA_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers["DATA_BITS"] = reg;
                    oldValue = (s as ComboBox).Text;
                };
                comboBox2.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate) return;

                    ComboBox tb = s as ComboBox;
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg reg = registers["DATA_BITS"];
                        reg.status = RegisterStatus.Changed;
                        byte value = 0;
                        if (!Byte.TryParse(tb.Text, out value))
                            tb.Text = "0";

                        // The register value comes from the index, not the text: index 1 gives 8.
                        ushort val = (ushort)((s as ComboBox).SelectedIndex + 7);
                        reg.value = val;
                        registers["DATA_BITS"] = reg;
                        tb.ForeColor = Color.Red;
                        var a3 = GetControls().Controls;
                        (a3.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (a3.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(comboBox2, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Parity bits";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                // The register holds the index directly: None=0, Odd=1, Even=2, Force 1=3, Force
                // 0=4.
                ComboBox comboBox3 = new ComboBox();
                comboBox3.Items.Add("None");
                comboBox3.Items.Add("Odd");
                comboBox3.Items.Add("Even");
                comboBox3.Items.Add("Force 1");
                comboBox3.Items.Add("Force 0");
                comboBox3.AutoSize = true;
                comboBox3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                comboBox3.SelectedIndex = 0;
                comboBox3.Name = string.Format("parity");
                comboBox3.Enter += (s, e) =>
                {
                    Reg reg = registers["PARITY_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers["PARITY_BITS"] = reg;
                    oldValue = (s as ComboBox).Text;
                };
                comboBox3.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate) return;

                    ComboBox tb = s as ComboBox;
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg reg = registers["PARITY_BITS"];
                        reg.status = RegisterStatus.Changed;
                        ushort value = (ushort)((s as ComboBox).SelectedIndex);
                        reg.value = value;
                        registers["PARITY_BITS"] = reg;
                        tb.ForeColor = Color.Red;
                        var a4 = GetControls().Controls;
                        (a4.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (a4.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(comboBox3, 1, i++);

                // Modbus IP modules keep the biasing switch as bit 0x100 of STOP_BITS rather than
                // in its own register.
                if (isIpModule)
                {
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "RS485 Biasing Resistors";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    CheckBox cb = new CheckBox();
                    cb.AutoSize = true;
                    // Disabled until a refresh sees firmware 6.0 or newer.
                    cb.Enabled = false;
                    cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    cb.Name = "RS485_BIASING";
                    // Toggles only bit 0x100 and keeps the stop bit count. For example, 2 becomes
                    // 258 when checked, and 258 becomes 2 when unchecked.
                    cb.CheckedChanged += (s, e) =>
                    {
                        if (silentUpdate) return;

                        CheckBox chb = s as CheckBox;
                        Reg reg = registers["STOP_BITS"];
                        if (chb.Checked)
                        {
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) | 0x100);
                        }
                        else
                        {
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) & (~0x100));
                        }
                        reg.status = RegisterStatus.Changed;
                        registers["STOP_BITS"] = reg;
                    };
                    tlpCOMM.Controls.Add(cb, 1, i++);
                }

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Same RESPONSE_DELAY register, labelled differently for IP modules.
                label.Text = (!isIpModule) ? "Response delay [ms]" : "Intermessage delay [ms]";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                TextBox tb1 = new BackColorChangingTextBox();
                tb1.AutoSize = true;
                tb1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb1.Name = string.Format("response");
                tb1.Text = "0";
                tb1.Enter += (s, e) =>
                {
                    Reg reg = registers[string.Format("RESPONSE_DELAY")];
                    reg.status = RegisterStatus.Blocked;
                    registers[string.Format("RESPONSE_DELAY")] = reg;
                };
                // No change test here: every Leave marks RESPONSE_DELAY Changed. UInt16.TryParse
                // fails on text above 65535, and the value then stays 0.
                tb1.Leave += (s, e) =>
                {
                    Reg reg = registers[string.Format("RESPONSE_DELAY")];
                    reg.status = RegisterStatus.Changed;
                    ushort value = 0;
                    UInt16.TryParse((s as TextBox).Text, out value);
                    reg.value = value;
                    registers[string.Format("RESPONSE_DELAY")] = reg;
                };
                tlpCOMM.Controls.Add(tb1, 1, i++);

                // Device configuration rows appear only on serial Modbus modules.
                if (!isIpModule)
                {
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tlpCOMM.Controls.Add(label, 0, i++);
                    tlpCOMM.SetColumnSpan(label, 2);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Device Configuration";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i++);
                    tlpCOMM.SetColumnSpan(label, 2);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "MAC Address";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    TextBox tb2 = new TextBox();
                    tb2.AutoSize = true;
                    tb2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    // Read-only, filled with the raw ADDR_DIP_SWITCH value during refresh.
                    tb2.Name = string.Format("ModbusAddress");
                    tb2.Text = "0";
                    tb2.ReadOnly = true;
                    tlpCOMM.Controls.Add(tb2, 1, i++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("BACnet Id");
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    tb2 = new BackColorChangingTextBox();
                    tb2.AutoSize = true;
                    tb2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb2.Name = string.Format("BacnetId");
                    tb2.Text = "0";
                    // The 32-bit id spans two registers, so both halves are blocked together.
                    tb2.Enter += (s, e) =>
                    {
                        Reg reg = registers[string.Format("BACNET_DEVICE_ID_LO")];
                        reg.status = RegisterStatus.Blocked;
                        registers[string.Format("BACNET_DEVICE_ID_LO")] = reg;
                        reg = registers[string.Format("BACNET_DEVICE_ID_HI")];
                        reg.status = RegisterStatus.Blocked;
                        registers[string.Format("BACNET_DEVICE_ID_HI")] = reg;
                    };
                    // Both halves are rewritten and marked Changed together, so the device
                    // receives a consistent 32-bit id.
                    tb2.Leave += (s, e) =>
                    {
                        Reg reglo = registers[string.Format("BACNET_DEVICE_ID_LO")];
                        reglo.status = RegisterStatus.Changed;
                        Reg reghi = registers[string.Format("BACNET_DEVICE_ID_HI")];
                        reghi.status = RegisterStatus.Changed;
                        uint value = 0;
                        bool parse = UInt32.TryParse((s as TextBox).Text, out value);
                        try
                        {
                            // A typed id that equals the default, or text that does not parse, is
                            // stored as 0xFFFF/0xFFFF. For example, with ADDR_DIP_BACNET 5 and no
                            // slave flag, typing 826005 stores the 0xFFFFFFFF marker.
                            if ((int)value == ((isBacNetSlave && !isIpModule) ? 826128 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value || !parse)
                            {
                                reglo.value = (ushort)65535;
                                reghi.value = (ushort)65535;
                            }
                            else
                            {
                                // Splits the id into 16-bit halves. For example 826200 =
                                // 0x000C9B58 gives LO 0x9B58 and HI 0x000C.
                                reglo.value = (ushort)(value & 0xffff);
                                reghi.value = (ushort)((value >> 16) & 0xffff);
                            }
                        }
                        catch
                        {
                            reglo.value = (ushort)65535;
                            reghi.value = (ushort)65535;
                        }
                        registers[string.Format("BACNET_DEVICE_ID_LO")] = reglo;
                        registers[string.Format("BACNET_DEVICE_ID_HI")] = reghi;
                    };
                    tlpCOMM.Controls.Add(tb2, 1, i++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("Protocol Type");
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    tb2 = new TextBox();
                    tb2.AutoSize = true;
                    tb2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb2.Name = string.Format("ProtocolType");
                    tb2.Text = "Unknown";
                    tb2.ReadOnly = true;
                    tlpCOMM.Controls.Add(tb2, 1, i++);

                    // The helper adds its row(s) and returns the next free row index.
                    i = CreateModbusErrorCheckbox(tlpCOMM, i);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tlpCOMM.Controls.Add(label, 0, i++);
                    tlpCOMM.SetColumnSpan(label, 2);
                }
            }

            // BACnet layout: network block for IP modules, then BACnet information.
            if (isBacnetModule)
            {
                TextBox tb;
                if (isIpModule)
                {
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Network Information";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.SetColumnSpan(label, 2);
                    tlpCOMM.Controls.Add(label, 0, i++);

                    // The DHCP rows are inserted in place and advance i through the ref argument.
                    CreateDHCPControls(tlpCOMM, ref i);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Ip Address";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    tb = new BackColorChangingTextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    // Text box names equal register keys so the shared textBoxEnter/textBoxLeave
                    // handlers can map a box to its register directly.
                    tb.Name = "IP";
                    tb.Text = "192.168.1.123";
                    tb.MaxLength = 15;
                    tb.Enter += new System.EventHandler(textBoxEnter);
                    tb.Leave += new System.EventHandler(textBoxLeave);
                    tlpCOMM.Controls.Add(tb, 1, i++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "BACnet UDP Port";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    tb = new BackColorChangingTextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = "UDP_PORT";
                    tb.Text = "Unknown";
                    tb.Enter += new System.EventHandler(textBoxEnter);
                    tb.Leave += new System.EventHandler(textBoxLeave);
                    tlpCOMM.Controls.Add(tb, 1, i++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Mask";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    tb = new BackColorChangingTextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = "MASK";
                    tb.Text = "Unknown";
                    tb.Enter += new System.EventHandler(textBoxEnter);
                    tb.Leave += new System.EventHandler(textBoxLeave);
                    tlpCOMM.Controls.Add(tb, 1, i++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Gateway";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    tb = new BackColorChangingTextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = "GATEWAY";
                    tb.Text = "Unknown";
                    tb.Enter += new System.EventHandler(textBoxEnter);
                    tb.Leave += new System.EventHandler(textBoxLeave);
                    tlpCOMM.Controls.Add(tb, 1, i++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "HTTP Port";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    tb = new BackColorChangingTextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = "HTTP_PORT";
                    tb.Text = "Unknown";
                    tb.Enter += new System.EventHandler(textBoxEnter);
                    tb.Leave += new System.EventHandler(textBoxLeave);
                    tlpCOMM.Controls.Add(tb, 1, i++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Protocol Type";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    tb = new TextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = "ProtocolType";
                    // Shows the transport type of the connected BACnet client.
                    tb.Text = string.Format("BACnet {0}", bacnetClient.Transport.Type.ToString());
                    tb.ReadOnly = true;
                    tlpCOMM.Controls.Add(tb, 1, i++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "RS485 Biasing Resistors";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    var cb = new CheckBox();
                    cb.AutoSize = true;
                    cb.Enabled = false;
                    cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    cb.Name = "RS485_BIASING";
                    // Writes a boolean to RS485_BIASING (the checkbox name is the key) and marks
                    // it Changed; skipped during refresh.
                    cb.CheckedChanged += (s, e) =>
                    {
                        if (silentUpdate) return;

                        CheckBox chb = s as CheckBox;
                        Reg reg;
                        if (chb.Checked)
                        {
                            reg = registers[chb.Name];
                            reg.value = true;
                            reg.status = RegisterStatus.Changed;
                            registers[chb.Name] = reg;
                        }
                        else
                        {
                            reg = registers[chb.Name];
                            reg.value = false;
                            reg.status = RegisterStatus.Changed;
                            registers[chb.Name] = reg;
                        }
                    };
                    tlpCOMM.Controls.Add(cb, 1, i++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i++);
                }

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet Information";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.SetColumnSpan(label, 2);
                tlpCOMM.Controls.Add(label, 0, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet Id";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                TextBox tb1 = new TextBox();
                tb1.AutoSize = true;
                tb1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb1.Name = "BacnetId";
                tb1.ReadOnly = true;
                // Read-only copy of the device id known when the controls were built; changing it
                // goes through the button below.
                tb1.Text = bacDevice.device_id.ToString();
                tlpCOMM.Controls.Add(tb1, 1, i++);

                //Button for changing the BACnet ID
                Button btn = new Button();
                btn.AutoSize = true;
                btn.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                btn.Name = "changeBacnetId";
                btn.Text = "Change BACnet ID";
                // Delegates to the inherited changeBacnetID.
                btn.Click += (s, e) => {
                    changeBacnetID(s, e);
                };
                tlpCOMM.Controls.Add(btn, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Baudrate";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                tb1 = new TextBox();
                tb1.AutoSize = true;
                tb1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb1.Name = "baudrateBacnet";
                tb1.ReadOnly = true;
                tb1.Text = "Unknown";
                tlpCOMM.Controls.Add(tb1, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "User Baudrate";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                tb = new BackColorChangingTextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Named after the register key, so edits go through textBoxEnter/textBoxLeave like
                // the network fields.
                tb.Name = "USER_BAUDRATE";
                tb.Text = "Unknown";
                tb.Enter += new System.EventHandler(textBoxEnter);
                tb.Leave += new System.EventHandler(textBoxLeave);
                tlpCOMM.Controls.Add(tb, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Vendor ID";
                label.Name = "vendorId";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                TextBox id = new TextBox();
                id.AutoSize = true;
                id.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                id.Name = "deviceVendorId";
                id.Text = "826";
                id.ReadOnly = true;
                tlpCOMM.Controls.Add(id, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Vendor Name";
                label.Name = "vendorName";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                id = new TextBox();
                id.AutoSize = true;
                id.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                id.Name = "deviceVendorName";
                id.Text = DeviceVendorName;
                id.ReadOnly = true;
                tlpCOMM.Controls.Add(id, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(label, 0, i++);
                tlpCOMM.SetColumnSpan(label, 2);
            }

            // Statistics are shown for every module except BACnet IP, whose registers have no
            // frame counters.
            if (!isIpModule || !isBacnetModule)
            {
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Statistics";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i++);
                tlpCOMM.SetColumnSpan(label, 2);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Received Frames";
                label.Name = "ReceivedFrames";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                TextBox tb = new TextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb.Name = string.Format("RECEIVED_FRAMES_COUNTER");
                tb.Text = "0";
                tb.ReadOnly = true;
                tlpCOMM.Controls.Add(tb, 1, i++);

                // BACnet serial modules show an extra counter for valid frames not addressed to
                // this device.
                if (isBacnetModule)
                {
                    //Valid frames not for us
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Received Frames Not For Us";
                    label.Name = "receivedFramesNotForUs";
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, i);
                    TextBox tb1 = new TextBox();
                    tb1.AutoSize = true;
                    tb1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb1.Name = "VALID_FRAMES_NOT_FOR_US";
                    tb1.Text = "0";
                    tb1.ReadOnly = true;
                    tlpCOMM.Controls.Add(tb1, 1, i++);
                }

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Error Frames";
                label.Name = "ErrorFrames";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                tb = new TextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb.Name = string.Format("ERROR_FRAMES_COUNTER");
                tb.Text = "0";
                tb.ReadOnly = true;
                tlpCOMM.Controls.Add(tb, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Transmitted Frames";
                label.Name = "TransmittedFrames";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, i);
                tb = new TextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb.Name = string.Format("TRANSMITTED_FRAME_COUNTER");
                tb.Text = "0";
                tb.ReadOnly = true;
                tlpCOMM.Controls.Add(tb, 1, i++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(label, 0, i++);
                tlpCOMM.SetColumnSpan(label, 2);
            }

            // The Information block, reload button and info label are added in every mode.
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Information";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 0, i++);
            tlpCOMM.SetColumnSpan(label, 2);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Uptime";
            label.Name = "LiveTime";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 0, i);
            TextBox textBox4 = new TextBox();
            textBox4.AutoSize = true;
            textBox4.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Filled from LIVE_TIME_HI/LO on Modbus and from UP-TIME on BACnet.
            textBox4.Name = string.Format("LIVE_TIME");
            textBox4.Text = "0";
            textBox4.ReadOnly = true;
            tlpCOMM.Controls.Add(textBox4, 1, i++);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Firmware Version";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 0, i);
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "?.?";
            label.Name = "FirmwareVersion";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 1, i++);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Hardware Version";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 0, i);
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "?.?";
            // Label name equals the register key.
            label.Name = "HARDWARE_VERSION";
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 1, i++);

            //Button for reload all settings
            Button but = new Button();
            but.AutoSize = true;
            but.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // The change handlers look up this name to turn it red and change its text.
            but.Name = "reloadSettings";
            but.Text = "Reload Settings";
            but.Click += (s, e) => {
                // Offline, the reload needs the settings written first, so the user is asked to
                // start a full read/write pass.
                if(!onlineSwitch.Checked)
                {
                    if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        //write all
                        if (!readWriteWorker.IsBusy)
                        {
                            //write
                            readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                            // Blocks the UI thread for 1.5 s after starting the write, before
                            // reloadModule is called.
                            Thread.Sleep(1500);
                        }
                        else { MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
                    }
                    else
                    {
                        MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                // Reached when online mode is on, or after a write was started above.
                reloadModule();

                // Resets the red pending marks. Only controls directly inside tlpCOMM are visited,
                // so text boxes inside nested containers keep their colour.
                foreach (object con in tlpCOMM.Controls)
                {
                    if (con is TextBox)
                        (con as TextBox).ForeColor = Color.Black;
                    if (con is ComboBox)
                        (con as ComboBox).ForeColor = Color.Black;
                }
                (s as Button).Text = "Reload Settings";
                (s as Button).ForeColor = Color.Black;
                (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
            };
            tlpCOMM.Controls.Add(but, 1, i);

            //Label for reload all settings action
            Label lab = new Label();
            lab.AutoSize = true;
            lab.Anchor = AnchorStyles.Left;
            // Holds the red notice set by the change handlers and cleared by a completed reload.
            lab.Name = "reloadSettingsInfoLabel";
            lab.Text = string.Empty;
            lab.ForeColor = Color.Red;
            tlpCOMM.Controls.Add(lab, 2, i++);

            tabCommunication.Controls.Add(tlpCOMM);
            // The tab control becomes the module's visible UI through the base class.
            this.AddControl(tc);
        }
        /// <summary>
        /// Shared Enter handler for controls whose Name is a register key; it blocks that register
        /// from being overwritten by refresh while focused.
        /// </summary>
        private void textBoxEnter(object sender, System.EventArgs e)
        {
            TextBox tb = sender as TextBox;
            Reg reg = registers[tb.Name];
            reg.status = RegisterStatus.Blocked;
            registers[tb.Name] = reg;
        }
        /// <summary>
        /// Stores the text box content as a string, whatever the register size. For example,
        /// HTTP_PORT gets "80" rather than a number.
        /// </summary>
        private void textBoxLeave(object sender, System.EventArgs e)
        {
            if (silentUpdate) return;

            TextBox tb = sender as TextBox;
            Reg reg = registers[tb.Name];
            reg.status = RegisterStatus.Changed;
            reg.value = tb.Text;
            registers[tb.Name] = reg;
        }
        /// <summary>
        /// Full refresh of one page that ignores register status, so it also overwrites fields the
        /// user is editing. The Modbus path checks values for null; the BACnet path reads values
        /// directly.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            // Raised for the whole refresh so that handlers fired by setting Text, Checked or
            // SelectedIndex do not mark registers Changed.
            silentUpdate = true;
            Control.ControlCollection cc = this.GetControls().Controls;
            if (!isBacnetModule)
            {
                switch (page)
                {
                    case 0:
                        for (byte i = 0; i < noOfDI; i++)
                        {
                            // Bit i lights LED i. For example, DIGITAL_INPUT 0x81 lights LEDs 0
                            // and 7, which are inputs 1 and 8.
                            if (registers["DIGITAL_INPUT"].value != null)
                            {
                                (cc.Find(string.Format("DI{0}State", i), true)[0] as LED).Active = Convert.ToBoolean(((ushort)(registers["DIGITAL_INPUT"].value ?? (ushort)0)) & (1 << i));
                            }
                            // Counter values are 32-bit and are shown in decimal.
                            if (registers[string.Format("DI{0}_COUNTER", i + 1)].value != null)
                            {
                                TextBox lable1 = (cc.Find(string.Format("DI{0}Counter", i), true)[0] as TextBox);
                                uint diCnt = (uint)registers[string.Format("DI{0}_COUNTER", i + 1)].value;
                                lable1.Text = diCnt.ToString();
                            }
                            // Each reset button reflects its bit of COUNTER_RESET_FLAG.
                            if (registers["COUNTER_RESET_FLAG"].value != null)
                            {
                                (cc.Find(string.Format("DI{0}Reset", i), true)[0] as CheckBox).Checked = Convert.ToBoolean((ushort)registers["COUNTER_RESET_FLAG"].value & (1 << i));
                            }
                        }
                        break;
                    case 1:
                        if (registers[string.Format("MODULE_TYPE_VERSION")].value != null)
                        {
                            // High byte holds the version times ten. For example 0x3C00 gives 60,
                            // shown as "6.0".
                            int a = ((((ushort)registers[string.Format("MODULE_TYPE_VERSION")].value) & 0xFF00) >> 8);
                            (cc.Find(string.Format("FirmwareVersion"), true)[0] as Label).Text =
                                string.Format("{0}.{1}", a / 10, a % 10);

                            Version firmwareVersion = new Version(string.Format("{0}.{1}", a / 10, a % 10));
                            if (isIpModule)
                            {
                                // The biasing checkbox is enabled only from firmware 6.0; below
                                // that it is forced off and disabled.
                                if (firmwareVersion >= new Version("6.0"))
                                {
                                    (cc.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                    if (registers["STOP_BITS"].value != null)
                                    {
                                        (cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked = (((ushort)registers["STOP_BITS"].value) & 0x100) == 0x100;
                                    }
                                }
                                else
                                {
                                    (cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                    (cc.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                }
                            }

                            // Hardware version exists from firmware 5.6. The raw value is tenths,
                            // so 12 shows "1.2".
                            if (firmwareVersion >= new Version("5.6"))
                            {
                                if (registers["HARDWARE_VERSION"].value != null)
                                {
                                    int b = ((ushort)registers["HARDWARE_VERSION"].value);
                                    (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = String.Format("{0}.{1}", b / 10, b % 10);
                                }
                            }
                            else
                            {
                                (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                            }
                            // Passes the parsed firmware and the "5.0" threshold to the inherited
                            // Modbus-error check.
                            CheckIfModbusErrorsEnabled(firmwareVersion, "5.0", cc);
                        }
                        if (registers["CFG_DIP_SWITCH"].value != null)
                        {
                            // Bits 0–2 give the baud code and bits 3–4 the protocol.
                            ushort value = (ushort)registers["CFG_DIP_SWITCH"].value;
                            //actual baud rate
                            int br = value & 7;
                            string str;
                            // Codes 1–7 map to fixed rates. For example, CFG_DIP_SWITCH 14: 14 & 7
                            // = 6 gives 9600 baud.
                            switch (br)
                            {
                                case 1:
                                    (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "19200 baud";
                                    break;
                                case 2:
                                    (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "4800 baud";
                                    break;
                                case 3:
                                    (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "57600 baud";
                                    break;
                                case 4:
                                    (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "76800 baud";
                                    break;
                                case 5:
                                    (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "38400 baud";
                                    break;
                                case 6:
                                    (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "9600 baud";
                                    break;
                                case 7:
                                    (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "115200 baud";
                                    break;
                                // Code 0 uses the programmed USER_BAUDRATE × 10. For example, 1152
                                // shows "11520 baud".
                                default:
                                    if (registers["USER_BAUDRATE"].value != null)
                                    {
                                        TextBox tx = (cc.Find("actualBaudrate", true)[0] as TextBox);
                                        var cast = (ushort)registers["USER_BAUDRATE"].value * 10;
                                        tx.Text = cast.ToString() + " baud";
                                    }
                                    break;
                            }

                            //actual data format
                            isBacNetSlave = false;
                            str = "";
                            // Bits 3–4: (14 >> 3) & 3 = 1 gives "BACnet". Value 3 also sets
                            // isBacNetSlave.
                            br = (value >> 3) & 3;
                            switch (br)
                            {
                                case 0:
                                    str = "Modbus RTU";
                                    break;
                                case 1:
                                    str = "BACnet";
                                    break;
                                case 2:
                                    str = "Modbus ASCII";
                                    break;
                                case 3:
                                    str = isIpModule ? "BACnet" : "BACnet SLAVE";
                                    isBacNetSlave = true;
                                    break;
                                default:
                                    str = "Unknown";
                                    break;
                            }
                            (cc.Find("ProtocolType", true)[0] as TextBox).Text = str;

                            // Serial format controls only apply to Modbus protocols; otherwise
                            // they are disabled and shown at 1/8/None/0.
                            if (str.Contains("Modbus"))
                            {
                                (cc.Find("stopbits", true)[0] as ComboBox).Enabled = true;
                                (cc.Find("databits", true)[0] as ComboBox).Enabled = true;
                                (cc.Find("parity", true)[0] as ComboBox).Enabled = true;
                                (cc.Find("response", true)[0] as TextBox).Enabled = true;
                                if (registers["STOP_BITS"].value != null)
                                {
                                    // Stop bit values 1 and 2 map to indexes 0 and 1, and 257 and
                                    // 258 (biasing bit set) map to the same indexes.
                                    br = ((ushort)registers["STOP_BITS"].value) - 1;
                                    switch (br)
                                    {
                                        case 0:
                                        case 1:
                                            (cc.Find("stopbits", true)[0] as ComboBox).SelectedIndex = (ushort)registers["STOP_BITS"].value - 1;
                                            break;
                                        case 256:
                                            (cc.Find("stopbits", true)[0] as ComboBox).SelectedIndex = 0; //HW Modbus, 1 stop bit
                                            break;
                                        case 257:
                                            (cc.Find("stopbits", true)[0] as ComboBox).SelectedIndex = 1;//HW Modbus, 2 stop bit
                                            break;
                                    }
                                }
                                // DATA_BITS 7 or 8 becomes index 0 or 1.
                                if (registers["DATA_BITS"].value != null)
                                {
                                    (cc.Find("databits", true)[0] as ComboBox).SelectedIndex = (ushort)registers["DATA_BITS"].value - 7;
                                }
                                if (registers["PARITY_BITS"].value != null)
                                {
                                    (cc.Find("parity", true)[0] as ComboBox).SelectedIndex = (ushort)registers["PARITY_BITS"].value;
                                }
                                if (registers["RESPONSE_DELAY"].value != null)
                                {
                                    TextBox tx = (cc.Find("response", true)[0] as TextBox);
                                    ushort cast = (ushort)registers["RESPONSE_DELAY"].value;
                                    tx.Text = cast.ToString();
                                }
                            }
                            else
                            {
                                (cc.Find("stopbits", true)[0] as ComboBox).Enabled = false;
                                (cc.Find("databits", true)[0] as ComboBox).Enabled = false;
                                (cc.Find("parity", true)[0] as ComboBox).Enabled = false;
                                (cc.Find("response", true)[0] as TextBox).Enabled = false;
                                (cc.Find("stopbits", true)[0] as ComboBox).Text = "1";
                                (cc.Find("databits", true)[0] as ComboBox).Text = "8";
                                (cc.Find("parity", true)[0] as ComboBox).Text = "None";
                                (cc.Find("response", true)[0] as TextBox).Text = "0";
                            }
                        }
                        else if (registers["USER_BAUDRATE"].value != null)
                        {
                            TextBox tx = (cc.Find("actualBaudrate", true)[0] as TextBox);
                            var cast = (ushort)registers["USER_BAUDRATE"].value * 10;
                            tx.Text = cast.ToString() + " baud";
                        }
                        if (registers["BACNET_DEVICE_ID_HI"].value != null && registers["BACNET_DEVICE_ID_LO"].value != null)
                        {
                            // HI·65536 + LO. Both halves at 65535 give 0xFFFFFFFF.
                            uint tmp = (((uint)(ushort)registers["BACNET_DEVICE_ID_HI"].value) << 16) + (ushort)registers["BACNET_DEVICE_ID_LO"].value;
                            // The marker shows a computed default: 826128 + DIP address for a
                            // serial slave, otherwise 826126 or 826000 + DIP address. For example,
                            // DIP 5 and no slave flag gives 826005.
                            if (tmp == 0xffffffff)
                            {
                                if (isBacNetSlave && !isIpModule)
                                {
                                    TextBox tx = (cc.Find("BacnetId", true)[0] as TextBox);
                                    var cast = 826128 + (ushort)registers["ADDR_DIP_SWITCH"].value;
                                    tx.Text = cast.ToString();
                                }
                                else { TextBox tx = (cc.Find("BacnetId", true)[0] as TextBox);
                                    var cast = (isBacNetSlave ? 826126 : 826000) + (ushort)registers["ADDR_DIP_SWITCH"].value;
                                    tx.Text = cast.ToString();
                                }
                            }
                            else
                            {
                                (cc.Find("BacnetId", true)[0] as TextBox).Text = tmp.ToString();
                            }
                        }
                        // The address box exists only on serial modules.
                        if (!isIpModule && registers["ADDR_DIP_SWITCH"].value != null)
                        {
                            TextBox tx = (cc.Find("ModbusAddress", true)[0] as TextBox);
                            ushort cast = (ushort)registers["ADDR_DIP_SWITCH"].value;
                            tx.Text = cast.ToString();
                        }
                        // The user baudrate box shows the raw tenths value; its TextChanged
                        // handler updates the ×10 label.
                        if (registers["USER_BAUDRATE"].value != null)
                        {
                            TextBox tx = (cc.Find("baudrate", true)[0] as TextBox);
                            ushort cast = (ushort)registers["USER_BAUDRATE"].value;
                            tx.Text = cast.ToString();
                        }

                        //Receive frames counter
                        TextBox tb = (cc.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox);
                        // Frame counters are cast to uint without a null check, unlike the fields
                        // above.
                        uint cnt = (uint)registers["RECEIVED_FRAMES_COUNTER"].value;
                        tb.Text = cnt.ToString();
                        //Error frames counter
                        tb = (cc.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox);
                        cnt = (uint)registers["ERROR_FRAMES_COUNTER"].value;
                        tb.Text = cnt.ToString();
                        //Transmitted frames counter
                        tb = (cc.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox);
                        cnt = (uint)registers["TRANSMITTED_FRAME_COUNTER"].value;
                        tb.Text = cnt.ToString();

                        if (registers["LIVE_TIME_HI"].value != null && registers["LIVE_TIME_LO"].value != null)
                        {
                            // For example HI 1 and LO 44 give 65536 + 44 = 65580 seconds.
                            long seconds = (uint)((((ushort)registers["LIVE_TIME_HI"].value) << 16) + (ushort)registers["LIVE_TIME_LO"].value);
                            TimeSpan ts = TimeSpan.FromSeconds(seconds);
                            TextBox tx = (cc.Find("LIVE_TIME", true)[0] as TextBox);
                            tx.Text = TimeSpanExtensions.CustomTimeSpan(ts);
                        }
                        break;
                }
            }
            else
            {
                // The BACnet path parses the firmware first; every page's firmware test depends on
                // it.
                var Firmware = registers["FIRMWARE-VERSION"].value.ToString();
                var FV = new Version(Firmware);

                switch (page)
                {
                    case 0:
                        // A present value whose text is "0" turns an LED off; any other value
                        // turns it on.
                        for (byte i = 0; i < noOfDI; i++)
                        {
                            (cc.Find(string.Format("DI{0}State", i), true)[0] as LED).Active = (registers[String.Format("DI{0}", i + 1)].value.ToString().Equals("0")) ? false : true;
                            (cc.Find(string.Format("DI{0}Counter", i), true)[0] as TextBox).Text = registers[String.Format("DI{0}_COUNTER", i + 1)].value.ToString();
                        }
                        break;
                    case 1:
                        // Delegates DHCP control handling to the base class before the firmware
                        // test.
                        ReadDHCPControls();
                        // Firmware 5.6 and newer exposes baud rates, hardware version and
                        // statistics or network settings; older firmware gets read-only "Not
                        // supported" texts.
                        if (FV >= new Version("5.6"))
                        {
                            (cc.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = false;
                            (cc.Find("baudrateBacnet", true)[0] as TextBox).Text = registers["BAUDRATE"].value.ToString();
                            (cc.Find("USER_BAUDRATE", true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();

                            (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers["HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.');

                            if (!isIpModule)
                            {
                                (cc.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["VALID_FRAMES"].value.ToString();

                                //Valid frames not for us
                                (cc.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = registers["VALID_FRAMES_NOT_FOR_US"].value.ToString();

                                //Error frames
                                (cc.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["ERROR_FRAMES"].value.ToString();

                                //Transmitted frames
                                (cc.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                            }
                            else
                            {
                                (cc.Find("IP", true)[0] as TextBox).ReadOnly = false;
                                (cc.Find("MASK", true)[0] as TextBox).ReadOnly = false;
                                (cc.Find("GATEWAY", true)[0] as TextBox).ReadOnly = false;
                                (cc.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (cc.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (cc.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;

                                (cc.Find("IP", true)[0] as TextBox).Text = registers["IP"].value.ToString();
                                (cc.Find("MASK", true)[0] as TextBox).Text = registers["MASK"].value.ToString();
                                (cc.Find("GATEWAY", true)[0] as TextBox).Text = registers["GATEWAY"].value.ToString();
                                (cc.Find("HTTP_PORT", true)[0] as TextBox).Text = registers["HTTP_PORT"].value.ToString();
                                (cc.Find("UDP_PORT", true)[0] as TextBox).Text = registers["UDP_PORT"].value.ToString();
                                (cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked = (registers["RS485_BIASING"].value.ToString().ToLower().Equals("true")) ? true : false;

                                // Only over BACnet/IP is DHCP_SERVICE updated: "2" when the DHCP
                                // box is checked, "0" otherwise.
                                if (devInterface == DeviceInterface.BACnetIP)
                                {
                                    if((cc.Find("DHCP", true)[0] as CheckBox) is CheckBox)
                                    {
                                        ReadDHCPControls();
                                    }
                                    var reg = registers["DHCP_SERVICE"];
                                    reg.value = (cc.Find("DHCP", true)[0] as CheckBox).Checked ? "2" : "0";
                                    registers["DHCP_SERVICE"] = reg;
                                }

                                // Keeps the special registers equal to the text now shown, so a
                                // file save holds the displayed network settings.
                                var bReg = bacnetSpecialRegisters["IP"];
                                bReg.value = (cc.Find("IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = bReg;
                                bReg = bacnetSpecialRegisters["SN"];
                                bReg.value = (cc.Find("MASK", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["SN"] = bReg;
                                bReg = bacnetSpecialRegisters["GW"];
                                bReg.value = (cc.Find("GATEWAY", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["GW"] = bReg;
                                bReg = bacnetSpecialRegisters["HP"];
                                bReg.value = (cc.Find("HTTP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["HP"] = bReg;
                                bReg = bacnetSpecialRegisters["BP"];
                                bReg.value = (cc.Find("UDP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["BP"] = bReg;
                                bReg = bacnetSpecialRegisters["IP"];
                                bReg.value = (cc.Find("IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = bReg;
                            }
                        }
                        //Old way (not supported protocols)
                        else
                        {
                            (cc.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = true;

                            (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";

                            (cc.Find("baudrateBacnet", true)[0] as TextBox).Text = "Not supported by this firmware";

                            (cc.Find("USER_BAUDRATE", true)[0] as TextBox).Text = "Not supported by this firmware";

                            if (!isIpModule)
                            {
                                (cc.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";

                                (cc.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = "Not supported by this firmware";

                                (cc.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";

                                (cc.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                            }
                            else
                            {
                                (cc.Find("IP", true)[0] as TextBox).ReadOnly = true;
                                (cc.Find("MASK", true)[0] as TextBox).ReadOnly = true;
                                (cc.Find("GATEWAY", true)[0] as TextBox).ReadOnly = true;
                                (cc.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (cc.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (cc.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;

                                (cc.Find("IP", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (cc.Find("MASK", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (cc.Find("GATEWAY", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (cc.Find("HTTP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (cc.Find("UDP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                            }
                        }

                        // UP-TIME is taken as seconds.
                        var TS = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value));
                        (cc.Find("LIVE_TIME", true)[0] as TextBox).Text = TimeSpanExtensions.CustomTimeSpan(TS);
                        (cc.Find("FirmwareVersion", true)[0] as Label).Text = Firmware;
                        break;
                }
            }
            // Lowered only after every control has been written.
            silentUpdate = false;
        }

        /// <summary>
        /// Periodic refresh. Unlike updateControlsPageByPage, editable fields are overwritten only
        /// when their register is Idle, so a field blocked by an Enter handler or marked Changed
        /// keeps the user's text.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            silentUpdate = true;
            Control.ControlCollection cc = this.GetControls().Controls;
            if (!isBacnetModule)
            {
                switch (pageId)
                {
                    case 0:
                        for (byte i = 0; i < noOfDI; i++)
                        {
                            if (registers["DIGITAL_INPUT"].value != null)
                            {
                                (cc.Find(string.Format("DI{0}State", i), true)[0] as LED).Active = Convert.ToBoolean(((ushort)(registers["DIGITAL_INPUT"].value ?? (ushort)0)) & (1 << i));
                            }
                            // A counter being edited or awaiting a write keeps the typed value.
                            if (registers[String.Format("DI{0}_COUNTER", i + 1)].status == RegisterStatus.Idle)
                            {
                                if (registers[String.Format("DI{0}_COUNTER", i + 1)].value != null)
                                {
                                    (cc.Find(string.Format("DI{0}Counter", i), true)[0] as TextBox).Text = ((uint)registers[String.Format("DI{0}_COUNTER", i + 1)].value).ToString();
                                }
                            }
                            // The reset buttons follow the device only while no reset change is
                            // pending.
                            if (registers["COUNTER_RESET_FLAG"].status == RegisterStatus.Idle && registers["COUNTER_RESET_FLAG"].value != null)
                            {
                                (cc.Find(string.Format("DI{0}Reset", i), true)[0] as CheckBox).Checked = Convert.ToBoolean((ushort)registers["COUNTER_RESET_FLAG"].value & (1 << i));
                            }
                        }
                        break;
                    case 1:
                        {
                            // MODULE_TYPE_VERSION is read without a null check here; the firmware
                            // drives the biasing and hardware-version branches below.
                            int a = ((((ushort)registers[string.Format("MODULE_TYPE_VERSION")].value) & 0xFF00) >> 8);
                            var FV = new Version(String.Format("{0}.{1}", ((a) / 10), ((a) % 10)));
                            (cc.Find(string.Format("FirmwareVersion"), true)[0] as Label).Text = String.Format("{0}.{1}", ((a) / 10), ((a) % 10));
                            
                            if (registers["CFG_DIP_SWITCH"].value != null)
                            {
                                ushort value = (ushort)registers["CFG_DIP_SWITCH"].value;
                                //actual baud rate
                                int br = value & 7;
                                string str;
                                switch (br)
                                {
                                    case 1:
                                        (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "19200 baud";
                                        break;
                                    case 2:
                                        (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "4800 baud";
                                        break;
                                    case 3:
                                        (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "57600 baud";
                                        break;
                                    case 4:
                                        (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "76800 baud";
                                        break;
                                    case 5:
                                        (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "38400 baud";
                                        break;
                                    case 6:
                                        (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "9600 baud";
                                        break;
                                    case 7:
                                        (cc.Find("actualBaudrate", true)[0] as TextBox).Text = "115200 baud";
                                        break;
                                    default:
                                        TextBox tx1 = (cc.Find("actualBaudrate", true)[0] as TextBox);
                                        var cast1 = (ushort)registers["USER_BAUDRATE"].value * 10;
                                        tx1.Text = cast1.ToString() + " baud";
                                        break;
                                }

                                //actual data format
                                isBacNetSlave = false;
                                str = "";
                                br = (value >> 3) & 3;
                                switch (br)
                                {
                                    case 0:
                                        str = "Modbus RTU";
                                        break;
                                    case 1:
                                        str = "BACnet";
                                        break;
                                    case 2:
                                        str = "Modbus ASCII";
                                        break;
                                    case 3:
                                        // Here the slave protocol is always labelled "BACnet
                                        // SLAVE", also on IP modules.
                                        str = "BACnet SLAVE";
                                        isBacNetSlave = true;
                                        break;
                                    default:
                                        str = "Unknown";
                                        break;
                                }
                                (cc.Find("ProtocolType", true)[0] as TextBox).Text = str;

                                if (isIpModule)
                                {
                                    // The biasing box is refreshed only while STOP_BITS has no
                                    // pending change, because the box and the stop bits share that
                                    // register.
                                    if (registers["STOP_BITS"].status == RegisterStatus.Idle)
                                    {
                                        if (FV >= new Version("6.0"))
                                        {
                                            (cc.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                            if (registers["STOP_BITS"].value != null)
                                            {
                                                (cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked = (((ushort)registers["STOP_BITS"].value) & 0x100) == 0x100;
                                            }
                                        }
                                        else
                                        {
                                            (cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                            (cc.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                        }
                                    }
                                }

                                if (str.Contains("Modbus"))
                                {
                                    (cc.Find("stopbits", true)[0] as ComboBox).Enabled = true;
                                    (cc.Find("databits", true)[0] as ComboBox).Enabled = true;
                                    (cc.Find("parity", true)[0] as ComboBox).Enabled = true;
                                    (cc.Find("response", true)[0] as TextBox).Enabled = true;
                                    // Same stop bit mapping as the full refresh, gated on Idle
                                    // status.
                                    if (registers["STOP_BITS"].status == RegisterStatus.Idle && registers["STOP_BITS"].value != null)
                                    {
                                        br = ((ushort)registers["STOP_BITS"].value) - 1;
                                        switch (br)
                                        {
                                            case 0:
                                            case 1:
                                                (cc.Find("stopbits", true)[0] as ComboBox).SelectedIndex = (ushort)registers["STOP_BITS"].value - 1;
                                                break;
                                            case 256:
                                                (cc.Find("stopbits", true)[0] as ComboBox).SelectedIndex = 0; //HW Modbus, 1 stop bit
                                                break;
                                            case 257:
                                                (cc.Find("stopbits", true)[0] as ComboBox).SelectedIndex = 1;//HW Modbus, 2 stop bit
                                                break;
                                        }
                                    }
                                    if (registers["DATA_BITS"].status == RegisterStatus.Idle && registers["DATA_BITS"].value != null)
                                    {
                                        (cc.Find("databits", true)[0] as ComboBox).SelectedIndex = (ushort)registers["DATA_BITS"].value - 7;
                                    }
                                    if (registers["PARITY_BITS"].status == RegisterStatus.Idle && registers["PARITY_BITS"].value != null)
                                    {
                                        (cc.Find("parity", true)[0] as ComboBox).SelectedIndex = (ushort)registers["PARITY_BITS"].value;
                                    }
                                    if (registers["RESPONSE_DELAY"].status == RegisterStatus.Idle && registers["RESPONSE_DELAY"].value != null)
                                    {
                                        (cc.Find("response", true)[0] as TextBox).Text = ((ushort)registers["RESPONSE_DELAY"].value).ToString();
                                    }
                                }
                                else
                                {
                                    (cc.Find("stopbits", true)[0] as ComboBox).Enabled = false;
                                    (cc.Find("databits", true)[0] as ComboBox).Enabled = false;
                                    (cc.Find("parity", true)[0] as ComboBox).Enabled = false;
                                    (cc.Find("response", true)[0] as TextBox).Enabled = false;
                                    (cc.Find("stopbits", true)[0] as ComboBox).Text = "1";
                                    (cc.Find("databits", true)[0] as ComboBox).Text = "8";
                                    (cc.Find("parity", true)[0] as ComboBox).Text = "None";
                                    (cc.Find("response", true)[0] as TextBox).Text = "0";
                                }
                            }
                            else if (registers["USER_BAUDRATE"].value != null)
                            {
                                TextBox tx = (cc.Find("actualBaudrate", true)[0] as TextBox);
                                var cast = (ushort)registers["USER_BAUDRATE"].value * 10;
                                tx.Text = cast.ToString() + " baud";
                            }
                            // The BACnet Id and address boxes exist only on serial modules.
                            if (!isIpModule)
                            {
                                // Both halves must be Idle, so a half-finished id edit is not
                                // overwritten.
                                if (registers["BACNET_DEVICE_ID_LO"].status == RegisterStatus.Idle
                                && registers["BACNET_DEVICE_ID_HI"].status == RegisterStatus.Idle
                                && registers["BACNET_DEVICE_ID_HI"].value != null && registers["BACNET_DEVICE_ID_LO"].value != null)
                                {
                                    uint tmp = (((uint)(ushort)registers["BACNET_DEVICE_ID_HI"].value) << 16) + (ushort)registers["BACNET_DEVICE_ID_LO"].value;
                                    if (tmp == 0xffffffff)
                                    {
                                        // Default id shown for the 0xFFFFFFFF marker: 826128 + DIP
                                        // address when slave, 826000 + DIP address otherwise.
                                        if (isBacNetSlave)
                                        {
                                            TextBox tx = (cc.Find("BacnetId", true)[0] as TextBox);
                                            var cast = 826128 + (ushort)registers["ADDR_DIP_SWITCH"].value;
                                            tx.Text = cast.ToString();
                                        }
                                        else
                                        {
                                            TextBox tx = (cc.Find("BacnetId", true)[0] as TextBox);
                                            var cast = 826000 + (ushort)registers["ADDR_DIP_SWITCH"].value;
                                            tx.Text = cast.ToString();
                                        }
                                    }
                                    else
                                    {
                                        (cc.Find("BacnetId", true)[0] as TextBox).Text = tmp.ToString();
                                    }
                                }
                                if (registers["ADDR_DIP_SWITCH"].value != null)
                                {
                                    (cc.Find("ModbusAddress", true)[0] as TextBox).Text = ((ushort)registers["ADDR_DIP_SWITCH"].value).ToString();
                                }
                            }
                            // Shows the raw tenths value only when USER_BAUDRATE is not being
                            // edited.
                            if (registers["USER_BAUDRATE"].status == RegisterStatus.Idle && registers["USER_BAUDRATE"].value != null)
                            {
                                (cc.Find("baudrate", true)[0] as TextBox).Text = ((ushort)registers["USER_BAUDRATE"].value).ToString();
                            }
                            // Same 5.6 threshold for hardware version as the full refresh.
                            if (FV >= new Version("5.6"))
                            {
                                if (registers["HARDWARE_VERSION"].value != null)
                                {
                                    int b = ((ushort)registers["HARDWARE_VERSION"].value);
                                    (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = String.Format("{0}.{1}", (b) / 10, (b) % 10);
                                }
                            }
                            else
                            {
                                (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                            }
                            if (registers[String.Format("RECEIVED_FRAMES_COUNTER")].value != null)
                            {
                                (cc.Find(string.Format("RECEIVED_FRAMES_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[String.Format("RECEIVED_FRAMES_COUNTER")].value).ToString();
                            }

                            if (registers[String.Format("ERROR_FRAMES_COUNTER")].value != null)
                            {
                                (cc.Find(string.Format("ERROR_FRAMES_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[String.Format("ERROR_FRAMES_COUNTER")].value).ToString();
                            }

                            if (registers[String.Format("TRANSMITTED_FRAME_COUNTER")].value != null)
                            {
                                (cc.Find(string.Format("TRANSMITTED_FRAME_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[String.Format("TRANSMITTED_FRAME_COUNTER")].value).ToString();
                            }

                            if (registers["LIVE_TIME_HI"].value != null && registers["LIVE_TIME_LO"].value != null)
                            {
                                long seconds = (uint)((((ushort)registers["LIVE_TIME_HI"].value) << 16) + (ushort)registers["LIVE_TIME_LO"].value);
                                TimeSpan ts = TimeSpan.FromSeconds(seconds);
                                TextBox tx = (cc.Find("LIVE_TIME", true)[0] as TextBox);
                                tx.Text = TimeSpanExtensions.CustomTimeSpan(ts);
                            }

                            // Same Modbus-error check as the full refresh.
                            CheckIfModbusErrorsEnabled(FV, "5.0",cc);

                            break;
                        }
                }
            }
            else
            {
                switch (pageId)
                {
                    case 0:
                        for (byte i = 0; i < noOfDI; i++)
                        {
                            (cc.Find(string.Format("DI{0}State", i), true)[0] as LED).Active = (registers[String.Format("DI{0}", i + 1)].value.ToString().Equals("0")) ? false : true;
                            // LED state always follows the device; the counter text only when
                            // Idle.
                            if (registers[String.Format("DI{0}_COUNTER", i + 1)].status == RegisterStatus.Idle)
                                (cc.Find(string.Format("DI{0}Counter", i), true)[0] as TextBox).Text = registers[String.Format("DI{0}_COUNTER", i + 1)].value.ToString();
                        }
                        break;
                    case 1:
                        {
                            // Parsed with System.Version; the value text must look like
                            // "major.minor".
                            var FV = new Version(registers["FIRMWARE-VERSION"].value.ToString());

                            if (FV >= new Version("5.6"))
                            {
                                (cc.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = false;
                                (cc.Find("baudrateBacnet", true)[0] as TextBox).Text = registers["BAUDRATE"].value.ToString();
                                // The user baudrate text is kept while it is being edited.
                                if (registers["USER_BAUDRATE"].status == RegisterStatus.Idle)
                                    (cc.Find("USER_BAUDRATE", true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();

                                (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers["HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.');

                                if(!isIpModule)
                                {
                                    (cc.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["VALID_FRAMES"].value.ToString();

                                    (cc.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = registers["VALID_FRAMES_NOT_FOR_US"].value.ToString();

                                    (cc.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["ERROR_FRAMES"].value.ToString();

                                    (cc.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                                }
                                else
                                {
                                    (cc.Find("IP", true)[0] as TextBox).ReadOnly = false;
                                    (cc.Find("MASK", true)[0] as TextBox).ReadOnly = false;
                                    (cc.Find("GATEWAY", true)[0] as TextBox).ReadOnly = false;
                                    (cc.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = false;
                                    (cc.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = false;
                                    (cc.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;

                                    // DHCP controls are refreshed before the network fields.
                                    ReadDHCPControls();

                                    // Each network field is written only while its register is
                                    // Idle.
                                    if (registers["IP"].status == RegisterStatus.Idle)
                                        (cc.Find("IP", true)[0] as TextBox).Text = registers["IP"].value.ToString();
                                    if (registers["MASK"].status == RegisterStatus.Idle)
                                        (cc.Find("MASK", true)[0] as TextBox).Text = registers["MASK"].value.ToString();
                                    if (registers["GATEWAY"].status == RegisterStatus.Idle)
                                        (cc.Find("GATEWAY", true)[0] as TextBox).Text = registers["GATEWAY"].value.ToString();
                                    if (registers["HTTP_PORT"].status == RegisterStatus.Idle)
                                        (cc.Find("HTTP_PORT", true)[0] as TextBox).Text = registers["HTTP_PORT"].value.ToString();
                                    if (registers["UDP_PORT"].status == RegisterStatus.Idle)
                                        (cc.Find("UDP_PORT", true)[0] as TextBox).Text = registers["UDP_PORT"].value.ToString();
                                    if (registers["RS485_BIASING"].status == RegisterStatus.Idle)
                                        (cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked = (registers["RS485_BIASING"].value.ToString().ToLower().Equals("true")) ? true : false;

                                    // Mirrors the displayed network values into the special
                                    // registers, as in the full refresh.
                                    var bReg = bacnetSpecialRegisters["IP"];
                                    bReg.value = (cc.Find("IP", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["IP"] = bReg;
                                    bReg = bacnetSpecialRegisters["SN"];
                                    bReg.value = (cc.Find("MASK", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["SN"] = bReg;
                                    bReg = bacnetSpecialRegisters["GW"];
                                    bReg.value = (cc.Find("GATEWAY", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["GW"] = bReg;
                                    bReg = bacnetSpecialRegisters["HP"];
                                    bReg.value = (cc.Find("HTTP_PORT", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["HP"] = bReg;
                                    bReg = bacnetSpecialRegisters["BP"];
                                    bReg.value = (cc.Find("UDP_PORT", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["BP"] = bReg;
                                    bReg = bacnetSpecialRegisters["IP"];
                                    bReg.value = (cc.Find("IP", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["IP"] = bReg;
                                }
                            }
                            //Old way (not supported protocols)
                            else
                            {
                                (cc.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = true;
                                (cc.Find("baudrateBacnet", true)[0] as TextBox).Text = "Not supported by this firmware";

                                (cc.Find("USER_BAUDRATE", true)[0] as TextBox).Text = "Not supported by this firmware";

                                (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";

                                if (!isIpModule)
                                {
                                    (cc.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";

                                    (cc.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = "Not supported by this firmware";

                                    (cc.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";

                                    (cc.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                }
                                else
                                {
                                    (cc.Find("IP", true)[0] as TextBox).ReadOnly = true;
                                    (cc.Find("MASK", true)[0] as TextBox).ReadOnly = true;
                                    (cc.Find("GATEWAY", true)[0] as TextBox).ReadOnly = true;
                                    (cc.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = true;
                                    (cc.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = true;
                                    (cc.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;

                                    (cc.Find("IP", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (cc.Find("MASK", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (cc.Find("GATEWAY", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (cc.Find("HTTP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (cc.Find("UDP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                }

                            }

                            // UP-TIME is taken as seconds, as in the full refresh.
                            var TS = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value));
                            (cc.Find("LIVE_TIME", true)[0] as TextBox).Text = TimeSpanExtensions.CustomTimeSpan(TS);
                            (cc.Find("FirmwareVersion", true)[0] as Label).Text = registers["FIRMWARE-VERSION"].value.ToString();
                            break;
                        }
                }
            }
            silentUpdate = false;
        }

        /// <summary>
        /// Copies the whole Modbus form into registers without changing status, for a full write.
        /// BACnet modules have no equivalent here; their values reach registers through the
        /// per-control handlers.
        /// </summary>
        protected override void readControls()
        {
            if(!isBacnetModule)
            { 
                Control.ControlCollection cc = this.GetControls().Controls;
                ushort value = 0;
                byte i;
                Reg reg;

                // Unparsable counter text is stored as 0.
                for (i = 0; i < noOfDI; i++)
                {
                    reg = registers[String.Format("DI{0}_COUNTER", i + 1)];
                    uint tmp = 0;
                    uint.TryParse((cc.Find(String.Format("DI{0}Counter", i), true)[0] as TextBox).Text, out tmp);
                    reg.value = tmp;
                    registers[String.Format("DI{0}_COUNTER", i + 1)] = reg;
                    // Builds the reset mask with bit i for button i, as the checkbox handler does.
                    if ((cc.Find(String.Format("DI{0}Reset", i), true)[0] as CheckBox).Checked)
                    {
                        value |= (ushort)(1 << i);
                    }
                }
                reg = registers["COUNTER_RESET_FLAG"];
                reg.value = value;
                registers["COUNTER_RESET_FLAG"] = reg;

                // Stored in tenths, as typed; unparsable or out-of-range text gives 0.
                reg = registers["USER_BAUDRATE"];
                ushort temp = 0;
                ushort.TryParse((cc.Find("baudrate", true)[0] as TextBox).Text, out temp);
                reg.value = temp;
                registers["USER_BAUDRATE"] = reg;

                reg = registers["STOP_BITS"];
                // Index + 1. On IP modules with biasing on, 0x100 is added. For example, index 1
                // gives 2 | 0x100 = 258.
                reg.value = ((ushort)((cc.Find("stopbits", true)[0] as ComboBox).SelectedIndex + 1));
                if (isIpModule)
                {
                    if ((cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked)
                    {
                        reg.value = (ushort)reg.value | 0x100;
                    }
                }
                registers["STOP_BITS"] = reg;

                reg = registers["DATA_BITS"];
                // Index + 7, so index 1 gives 8 data bits.
                reg.value = (cc.Find("databits", true)[0] as ComboBox).SelectedIndex + 7;
                registers["DATA_BITS"] = reg;

                reg = registers["PARITY_BITS"];
                // Parity index stored directly (0–4).
                reg.value = (cc.Find("parity", true)[0] as ComboBox).SelectedIndex;
                registers["PARITY_BITS"] = reg;

                reg = registers["RESPONSE_DELAY"];
                temp = 0;
                // Unparsable or out-of-range delay gives 0.
                UInt16.TryParse((cc.Find("response", true)[0] as TextBox).Text, out temp);
                reg.value = temp;
                registers["RESPONSE_DELAY"] = reg;
            }
        }

        /// <summary>
        /// Fills the controls from registers just loaded from a file. fileLoadedFromModbusDevice
        /// tells whether the file came from the same kind of device, and it decides whether serial
        /// settings are trusted and how USER_BAUDRATE is scaled.
        /// </summary>
        protected override void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page)
        {
            silentUpdate = true;
            Control.ControlCollection cc = this.GetControls().Controls;

            if (!isBacnetModule)
            {
                switch (page)
                {
                    case 0:
                        for (byte i = 0; i < noOfDI; i++)
                        {
                            // Only counter texts are restored; LED states and reset buttons are
                            // left as they are.
                            TextBox tb = (cc.Find(String.Format("DI{0}Counter", i), true)[0] as TextBox);
                            tb.Text = ((uint)registers[String.Format("DI{0}_COUNTER", i + 1)].value).ToString();
                        }
                        return;
                    case 1:
                        {
                            uint dev;
                            int val;
                            // A Modbus-device file keeps its serial settings; any other file falls
                            // back to 1/8/None/0 with the fields disabled.
                            if (fileLoadedFromModbusDevice)
                            {
                                (cc.Find(string.Format("stopbits"), true)[0] as ComboBox).Enabled = true;
                                (cc.Find(string.Format("databits"), true)[0] as ComboBox).Enabled = true;
                                (cc.Find(string.Format("parity"), true)[0] as ComboBox).Enabled = true;
                                (cc.Find(string.Format("response"), true)[0] as TextBox).Enabled = true;
                                (cc.Find(string.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = (UInt16)(Convert.ToUInt16(registers[string.Format("STOP_BITS")].value.ToString()) & 0xFF) - 1;
                                (cc.Find(string.Format("databits"), true)[0] as ComboBox).SelectedIndex = (UInt16)Convert.ToUInt16(registers[string.Format("DATA_BITS")].value.ToString()) - 7;
                                (cc.Find(string.Format("parity"), true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers[string.Format("PARITY_BITS")].value.ToString());
                                (cc.Find(string.Format("response"), true)[0] as TextBox).Text = registers[string.Format("RESPONSE_DELAY")].value.ToString();
                                // HI·65536 + LO; 0xFFFFFFFF shows the computed default id, as in
                                // refresh.
                                dev = (((uint)Convert.ToUInt16(registers[string.Format("BACNET_DEVICE_ID_HI")].value)) << 16) + Convert.ToUInt16(registers[string.Format("BACNET_DEVICE_ID_LO")].value);
                                if (dev == 0xFFFFFFFF)
                                {
                                    if (isBacNetSlave && !isIpModule)
                                    {
                                        (cc.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = (826128 + Convert.ToUInt16(registers[string.Format("ADDR_DIP_SWITCH")].value.ToString())).ToString();
                                    }
                                    else { (cc.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = ((isBacNetSlave ? 826126 : 826000) + Convert.ToUInt16(registers[string.Format("ADDR_DIP_SWITCH")].value.ToString())).ToString(); }
                                }
                                else
                                {
                                    (cc.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = dev.ToString();
                                }
                            }
                            else
                            {
                                (cc.Find(string.Format("stopbits"), true)[0] as ComboBox).Enabled = false;
                                (cc.Find(string.Format("databits"), true)[0] as ComboBox).Enabled = false;
                                (cc.Find(string.Format("parity"), true)[0] as ComboBox).Enabled = false;
                                (cc.Find(string.Format("response"), true)[0] as TextBox).Enabled = false;
                                (cc.Find(string.Format("stopbits"), true)[0] as ComboBox).Text = "1";
                                (cc.Find(string.Format("databits"), true)[0] as ComboBox).Text = "8";
                                (cc.Find(string.Format("parity"), true)[0] as ComboBox).Text = "None";
                                (cc.Find(string.Format("response"), true)[0] as TextBox).Text = "0";
                                (cc.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = "826000";
                            }
                            // A file from another device type holds the full rate, so it is
                            // divided by 10 into tenths and marked Changed. For example, 9600
                            // becomes 960.
                            val = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                            if (!fileLoadedFromModbusDevice)
                            {
                                val /= 10;
                                Reg reg2 = registers["USER_BAUDRATE"];
                                reg2.value = val;
                                reg2.status = RegisterStatus.Changed;
                                registers["USER_BAUDRATE"] = reg2;
                            }
                            (cc.Find(string.Format("baudrate"), true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                        }
                        return;
                    case 2:
                        // Page 2 restores IP-module special registers into controls named after
                        // their keys; keys starting with UCI or ACI are skipped.
                        if (isIpModule)
                        {
                            foreach (string key in specialRegisters.Keys)
                            {
                                if (specialRegisters[key].value != null && !key.StartsWith("UCI") && !key.StartsWith("ACI"))
                                {
                                    if ((cc.Find(key, true)[0] is TextBox))
                                    {
                                        (cc.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                                    }
                                    else if ((cc.Find(key, true)[0] is CheckBox))
                                    {
                                        (cc.Find(key, true)[0] as CheckBox).Checked = (specialRegisters[key].value.ToString().Equals(SwitchOnValue(key))) ? true : false;
                                    }
                                }
                            }
                            // Files from another device type leave MP, CT and RT at fixed values:
                            // 502, 1000 and 1000.
                            if (!fileLoadedFromModbusDevice)
                            {
                                if ((cc.Find("MP", true)[0] as TextBox) is TextBox)
                                {
                                    (cc.Find("MP", true)[0] as TextBox).Text = "502";
                                }
                                if ((cc.Find("CT", true)[0] as TextBox) is TextBox)
                                {
                                    (cc.Find("CT", true)[0] as TextBox).Text = "1000";
                                }
                                if ((cc.Find("RT", true)[0] as TextBox) is TextBox)
                                {
                                    (cc.Find("RT", true)[0] as TextBox).Text = "1000";
                                }
                            }
                        }
                        return;
                }
            }
            else
            {
                switch (page)
                {
                    case 0:
                        for (byte i = 0; i < noOfDI; i++)
                        {
                            (cc.Find(string.Format("DI{0}Counter", i), true)[0] as TextBox).Text = registers[String.Format("DI{0}_COUNTER", i + 1)].value.ToString();
                        }
                        return;
                    case 1:
                        {
                            // BACnet keeps the full rate, so a Modbus-device file's tenths value
                            // is multiplied by 10. For example, 960 becomes 9600, marked Changed.
                            int val = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                            if (fileLoadedFromModbusDevice)
                            {
                                val *= 10;
                                Reg reg2 = registers["USER_BAUDRATE"];
                                reg2.value = val;
                                reg2.status = RegisterStatus.Changed;
                                registers["USER_BAUDRATE"] = reg2;
                            }
                            (cc.Find(string.Format("USER_BAUDRATE"), true)[0] as TextBox).Text = val.ToString();

                            if (isIpModule)
                            {
                                // Loading copies the special registers back into the network
                                // registers, marked Changed, and into the text boxes, reversing
                                // the mirroring done during refresh.
                                Reg bReg = registers["IP"];
                                bReg.value = bacnetSpecialRegisters["IP"].value.ToString();
                                bReg.status = RegisterStatus.Changed;
                                registers["IP"] = bReg;
                                bReg = registers["MASK"];
                                bReg.value = bacnetSpecialRegisters["SN"].value.ToString();
                                bReg.status = RegisterStatus.Changed;
                                registers["MASK"] = bReg;
                                bReg = registers["GATEWAY"];
                                bReg.value = bacnetSpecialRegisters["GW"].value.ToString();
                                bReg.status = RegisterStatus.Changed;
                                registers["GATEWAY"] = bReg;
                                bReg = registers["HTTP_PORT"];
                                bReg.value = bacnetSpecialRegisters["HP"].value.ToString();
                                bReg.status = RegisterStatus.Changed;
                                registers["HTTP_PORT"] = bReg;
                                bReg = registers["UDP_PORT"];
                                bReg.value = bacnetSpecialRegisters["BP"].value.ToString();
                                bReg.status = RegisterStatus.Changed;
                                registers["UDP_PORT"] = bReg;

                                (cc.Find("IP", true)[0] as TextBox).Text = bacnetSpecialRegisters["IP"].value.ToString();
                                (cc.Find("MASK", true)[0] as TextBox).Text = bacnetSpecialRegisters["SN"].value.ToString();
                                (cc.Find("GATEWAY", true)[0] as TextBox).Text = bacnetSpecialRegisters["GW"].value.ToString();
                                (cc.Find("HTTP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["HP"].value.ToString();
                                (cc.Find("UDP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["BP"].value.ToString();
                            }
                        }
                        return;
                }
            }
            silentUpdate = false;
        }
        #endregion Protected
    }
}
