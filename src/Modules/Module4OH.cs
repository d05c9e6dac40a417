/*
 * Builds the configuration panel for a four-output relay module and keeps it in step with a keyed
 * register map, in either a Modbus layout (Modbus, USB and TCP constructors) or a BACnet layout
 * (BacNode constructor). Each constructor sets the transport flags, fills the register map, then
 * builds two tab pages. Their handlers write edits back as Changed, and as Blocked while a field
 * has focus. The update methods copy register values into the controls of one tab with
 * silentUpdate raised, so events fired by those writes store nothing. readControls and
 * updateControlsWithDataFromFile move data the other way and convert between the Modbus and BACnet
 * encodings.
 */
using MixConfigurator.Classes;
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;
using System;
using System.Drawing;
using System.IO.BACnet;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// The three flags below decide which registers exist and which rows CreateControls builds, so
    /// a constructor must set them before it calls createRegisters, createBacnetObjects or
    /// CreateControls. After construction every method branches first on isBacnetModule and then on
    /// isIpModule, and the two layouts share control names wherever they show the same kind of
    /// value.
    /// </summary>
    public class Module4OH : Module
    {
        /// <summary>
        /// Set by updateControls and updateControlsPageByPage when bits 3 and 4 of CFG_DIP_SWITCH
        /// equal 3, and cleared on every other pattern. The BACnet ID Leave handler and the default
        /// ID shown in the BacnetId box both read it, so until an update has run it stays false and
        /// the non-slave default base is used.
        /// </summary>
        protected bool isBacNetSlave;
        /// <summary>
        /// Decides whether the BACnet address and ID registers sit in group 2 or group 1, whether
        /// the biasing checkbox and the DHCP and network rows exist, and whether STOP_BITS carries
        /// the 0x0100 flag. createRegisters reads it, so it has to be assigned before that call.
        /// </summary>
        protected bool isIpModule;
        /// <summary>
        /// Only the BacNode constructor sets this to true. Every update, read and file-load method
        /// picks its whole branch from this flag, and CreateControls picks the tab title and the
        /// rows on the communication tab from it.
        /// </summary>
        protected bool isBacnetModule;
        /// <summary>
        /// Device instance number copied from the BacNode. createBacnetObjects uses it as the
        /// instance of every OBJECT_DEVICE identifier, so it must be assigned before that call.
        /// </summary>
        protected uint bacnetId;
        /// <summary>
        /// Drives every per-output loop, the row count of the outputs table (2 + noOfDO) and the
        /// bit positions in DIGITAL_OUTPUT and OUTPUT_HAND_STATUS. OUTPUT_HAND_STATUS gives each
        /// output two bits of a 16-bit word, and the BACnet checkbox handlers read the output index
        /// as one character of the control name. Both limits hold only while the count stays at
        /// eight or below.
        /// </summary>
        protected int noOfDO = 4;
        /// <summary>
        /// Text a serial-settings field held when it got focus. The user baudrate box and the
        /// stop-bits, data-bits and parity combos share it. Their Leave or SelectedIndexChanged
        /// handlers compare against it, so a value that did not change neither marks the register
        /// Changed nor turns the reload button red.
        /// </summary>
        internal string oldValue = string.Empty;

        /// <summary>
        /// Modbus constructor. isIpModule and isBacnetModule stay false, so the BACnet address and
        /// ID registers land in group 1, and the serial-line and device-configuration rows are
        /// built.
        /// </summary>
        public Module4OH(byte addr, Modbus mb)
            : base(addr, mb)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// A call with only a USB argument binds to this overload rather than the one with the
        /// optional ipModule, because C# prefers the candidate that needs no default arguments.
        /// Either way isIpModule stays false.
        /// </summary>
        public Module4OH(USB usb)
            : base(usb)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// A call with an address and a TCP object only binds here for the same reason, and builds
        /// the non-IP layout.
        /// </summary>
        public Module4OH(byte addr, TCP tcp)
            : base(addr, tcp)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// The flag is assigned before createRegisters because that method reads it to choose the
        /// register groups. It is also assigned before CreateControls, which adds the biasing
        /// checkbox and the intermessage-delay label only for IP modules.
        /// </summary>
        public Module4OH(USB usb, bool ipModule = false)
            : base(usb)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Same ordering rule as the USB variant: ipModule has to be stored before the register map
        /// and the controls are built.
        /// </summary>
        public Module4OH(byte addr, TCP tcp, bool ipModule = false)
            : base(addr, tcp)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// BACnet constructor. The order matters. isBacnetModule and bacnetId must be in place
        /// before createBacnetObjects, which uses bacnetId as the device instance and checks both
        /// flags for the special network registers. CreateControls then builds the BACnet rows
        /// because isBacnetModule is already true.
        /// </summary>
        public Module4OH(BacNode type, BacnetClient comm, bool ipModule = false)
            : base(type, comm)
        {
            isIpModule = ipModule;
            isBacnetModule = true;
            bacnetId = type.device_id;
            createBacnetObjects();
            CreateControls();
            if (isIpModule)
            {
                // Runs after CreateControls, and only for IP modules. It receives the BACnet ID,
                // the names of the reload button and of the info label that CreateControls has
                // just created, and two further fixed arguments.
                CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", 2, "2");
            }
        }

        /// <summary>
        /// Fixed type id that callers can compare with without creating an instance.
        /// </summary>
        public static byte getId()
        {
            return 82;
        }

        /// <summary>
        /// Display name for an instance. It matches getStaticString, so the instance and static
        /// forms give the same text.
        /// </summary>
        public override string getName()
        {
            return "4O-H";
        }

        public static string getStaticString()
        {
            return "4O-H";
        }

        /// <summary>
        /// Modbus register map. Each Reg takes a group (0, 1 or 2), an address, a width, an access
        /// mode and sometimes an initial value. Counters declared u32 sit two addresses apart (3,
        /// 5, 7) because each 32-bit value spans two 16-bit Modbus registers. The update methods
        /// cast values by these widths, for example (ushort) for u16 and (uint) for u32, so a width
        /// changed here must change there too.
        /// </summary>
        protected void createRegisters()
        {
            // Given an initial 0, unlike most entries. The update methods take the firmware
            // version from its high byte: 0x3800 gives 0x38 = 56, shown as "5.6".
            registers.Add("MODULE_TYPE_VERSION", new Reg(1, 0, RegisterSize.u16, RegisterType.RO, (ushort)0));

            // The update methods read this only when the firmware version is at least 5.6. Older
            // firmware shows "Not supported by this firmware" instead.
            registers.Add("HARDWARE_VERSION", new Reg(1, 129, RegisterSize.u16, RegisterType.RO));

            // ADDR_DIP_SWITCH feeds the MAC Address box and the default BACnet ID. CFG_DIP_SWITCH
            // carries the baud-rate code in bits 0–2 and the protocol code in bits 3–4.
            registers.Add("ADDR_DIP_SWITCH", new Reg(1, 1, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_DIP_SWITCH", new Reg(1, 2, RegisterSize.u16, RegisterType.RO));

            registers.Add("RECEIVED_FRAMES_COUNTER", new Reg(1, 3, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_FRAMES_COUNTER", new Reg(1, 5, RegisterSize.u32, RegisterType.RO));

            registers.Add("TRANSMITTED_FRAME_COUNTER", new Reg(1, 7, RegisterSize.u32, RegisterType.RO));

            // One bit per output: bit x is output x+1. Outputs 1 and 3 on give 0b0101 = 5.
            registers.Add("DIGITAL_OUTPUT", new Reg(0, 17, RegisterSize.u16, RegisterType.RW));
            // Same bit layout as DIGITAL_OUTPUT. It backs the "Default state" column.
            registers.Add("DIGITAL_OUTPUT_STATEONPOWERUP", new Reg(0, 142, RegisterSize.u16, RegisterType.RW));

            // The DOn and DOn_DEFAULT keys are built with only a flag and carry no Modbus address.
            // They exist so that updateControlsWithDataFromFile can read per-output 0/1 values,
            // which a BACnet layout stores under these names, and fold them into the two bitmasks
            // above.
            for (int i = 1; i <= noOfDO; ++i)
            {
                registers.Add(string.Format("DO{0}", i), new Reg(true));
                registers.Add(string.Format("DO{0}_DEFAULT", i), new Reg(true));
            }

            // Two bits per output. Output x uses bits 2x and 2x+1, so 0x24 gives output 1 state 0,
            // output 2 state 1 and output 3 state 2.
            registers.Add("OUTPUT_HAND_STATUS", new Reg(0, 0x0E, RegisterSize.u16, RegisterType.RO, (ushort)0));

            // Holds the baud rate divided by ten: 960 stands for 9600 baud. The label next to the
            // box and the actual-baudrate fallback both multiply by 10.
            registers.Add("USER_BAUDRATE", new Reg(1, 135, RegisterSize.u16, RegisterType.RW));
            // The low byte holds 1 or 2 stop bits. On IP modules bit 0x0100 also carries the RS485
            // biasing flag, so 0x0102 means two stop bits with biasing on.
            registers.Add("STOP_BITS", new Reg(1, 136, RegisterSize.u16, RegisterType.RW));
            registers.Add("DATA_BITS", new Reg(1, 137, RegisterSize.u16, RegisterType.RW));
            registers.Add("PARITY_BITS", new Reg(1, 138, RegisterSize.u16, RegisterType.RW));

            registers.Add("RESPONSE_DELAY", new Reg(1, 139, RegisterSize.u16, RegisterType.RW));

            // Group 0 like the output registers, although the device tab's update code also
            // refreshes the watchdog box from it.
            registers.Add("WATCHDOG_TIME_CFG", new Reg(0, 140, RegisterSize.u16, RegisterType.RW));

            // Given an explicit null initial value. This file never displays it.
            registers.Add("FREE_MODBUS_TCP_SOCKETS_COUNTER", new Reg(2, 292, RegisterSize.u16, RegisterType.RO, null));

            specialRegisters.Add("CF", new SpecialReg(1));

            // Uptime in seconds, split across two 16-bit halves. The update methods rebuild it as
            // HI << 16 plus LO.
            registers.Add("LIVE_TIME_LO", new Reg(1, 0x0B, RegisterSize.u16, RegisterType.RO));
            registers.Add("LIVE_TIME_HI", new Reg(1, 0x0C, RegisterSize.u16, RegisterType.RO));

            // Lives in group 2 on IP modules and group 1 otherwise, which is why the constructors
            // set isIpModule before calling this method.
            registers.Add("ADDR_DIP_BACNET", new Reg((isIpModule) ? 2 : 1, 1, RegisterSize.u16, RegisterType.RO));

            registers.Add("CFG_PROTOCOL_TYPE", new Reg((isIpModule) ? 2 : 1, 2, RegisterSize.u16, RegisterType.RO));

            // The two halves form a 32-bit device ID. A pair of 0xFFFF values (0xFFFFFFFF) is
            // shown as the computed default rather than as a number, and the BACnet ID Leave
            // handler writes that pair when the user enters the default.
            registers.Add("BACNET_DEVICE_ID_LO", new Reg((isIpModule) ? 2 : 1, 133, RegisterSize.u16, RegisterType.RW));
            registers.Add("BACNET_DEVICE_ID_HI", new Reg((isIpModule) ? 2 : 1, 134, RegisterSize.u16, RegisterType.RW));
        }

        /// <summary>
        /// BACnet map. Where a value also exists in the Modbus map it reuses the same key
        /// (WATCHDOG_TIME_CFG, USER_BAUDRATE, HARDWARE_VERSION, DOn), so file conversion and shared
        /// controls can address it either way. Each Reg here names a BACnet object, a property, an
        /// access mode and a width instead of a Modbus address.
        /// </summary>
        protected void createBacnetObjects()
        {
            registers.Add("WATCHDOG_TIME_CFG", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 1), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
            registers.Add("UP-TIME", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
            // Firmware revision is read as text. The update methods parse it with Version, which
            // needs at least a "major.minor" form such as "5.6", and they gate hardware version,
            // baud rates, counters and network fields on it.
            registers.Add("FIRMWARE-VERSION", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16));
            registers.Add("HARDWARE_VERSION", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HARDWARE_VERSION, RegisterType.RO, RegisterSize.u16));
            registers.Add("BAUDRATE", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_BAUDRATE, RegisterType.RO, RegisterSize.u32));
            // Unlike the Modbus map, this holds the full baud rate. updateControlsWithDataFromFile
            // multiplies by 10 when it loads a file saved from a Modbus device.
            registers.Add("USER_BAUDRATE", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_USER_BAUDRATE, RegisterType.RW, RegisterSize.u32));
            // These three keys carry no BACnet object. They exist so
            // updateControlsWithDataFromFile can unpack a Modbus-style bitmask from a loaded file
            // into the per-output DOn and DOn_DEFAULT registers.
            registers.Add("DIGITAL_OUTPUT", new Reg(true));
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Reg(true));
            registers.Add("DIGITAL_OUTPUT_STATEONPOWERUP", new Reg(true));

            // A serial BACnet device exposes frame counters. An IP device instead exposes network
            // settings and the biasing flag, which updateControls reads as text and compares with
            // "true".
            if (!isIpModule)
            {
                registers.Add("VALID_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("VALID_FRAMES_NOT_FOR_US", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES_NOT_FOR_US, RegisterType.RO, RegisterSize.u32));
                registers.Add("ERROR_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_ERROR_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add("TRANSMITTED_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES, RegisterType.RO, RegisterSize.u32));
            }
            else
            {
                registers.Add("IP", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_IP, RegisterType.RW, RegisterSize.str));
                registers.Add("MASK", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_SUBNET, RegisterType.RW, RegisterSize.str));
                registers.Add("GATEWAY", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_GATEWAY, RegisterType.RW, RegisterSize.str));
                registers.Add("HTTP_PORT", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HTTPPORT, RegisterType.RW, RegisterSize.u16));
                registers.Add("UDP_PORT", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_UDPPORT, RegisterType.RW, RegisterSize.u16));
                registers.Add("RS485_BIASING", new Reg(2, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_RS485BIASING, RegisterType.RW, RegisterSize.u16));
            }

            // Output n (1-based) maps to binary-output instance n-1. DOn reads and writes its
            // present value. DOn_DEFAULT uses relinquish-default, the value a BACnet output takes
            // when no priority command is active.
            for (int i = 1; i <= noOfDO; ++i)
            {
                registers.Add(string.Format("DO{0}", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)i - 1), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
                registers.Add(string.Format("DO{0}_DEFAULT", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)i - 1), BacnetPropertyIds.PROP_RELINQUISH_DEFAULT, RegisterType.RW, RegisterSize.u16));
                // Hand status of output n is multi-state-value instance n+22, so outputs 1–4 use
                // instances 23–26. Multi-state values count from 1, and the update methods
                // subtract one to match the 0-based Modbus state codes.
                registers.Add(string.Format("DO-{0}_HAND_STATUS", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)i + 22), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
            }

            // True only for the BACnet IP variant. These entries are copied from the network text
            // boxes on each device-tab update and are copied back into the IP, MASK, GATEWAY,
            // HTTP_PORT and UDP_PORT registers when a file is loaded. MAC is created but not
            // filled here.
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
        /// Builds the whole UI once: an outputs tab (index 0) and a device/communication tab (index
        /// 1). The rows of the second tab depend on isBacnetModule and isIpModule. Handlers look up
        /// controls by name through GetControls() when they run, so they may refer to controls such
        /// as the reload button that are created further down.
        /// </summary>
        protected void CreateControls()
        {
            CreatePanel();

            TabControl tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;
            // Keeps currentPage equal to the selected tab index. The update methods switch on the
            // same index: 0 for the outputs tab, 1 for the communication tab.
            tc.SelectedIndexChanged += (a, b) =>
            {
                currentPage = tc.SelectedIndex;
            };

            TabPage tp_DO = new Widgets.Components.FocusableTabPage();
            tp_DO.Name = "tpDO";
            tp_DO.Text = "Relay Outputs";
            tc.TabPages.Add(tp_DO);

            TableLayoutPanel tlpDO = new Widgets.Components.FocusableTableLayoutPanel();
            tlpDO.Name = "tlpDO";
            tlpDO.AutoSize = true;
            // Column 0 holds names, 1 state, 2 default state and 3 the hand-switch label. Row 0
            // holds headers, rows 1..noOfDO the outputs, and row 1+noOfDO the watchdog time, hence
            // 2 + noOfDO rows.
            tlpDO.ColumnCount = 5;
            for (int x = 0; x < tlpDO.ColumnCount; ++x)
            {
                tlpDO.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpDO.Padding = new Padding(10);
            tlpDO.Location = new Point(0, 0);
            tlpDO.RowCount = 2 + noOfDO;
            for (int y = 0; y < tlpDO.RowCount; ++y)
            {
                tlpDO.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            Label l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "Output Name";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(l, 0, 0);
            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "Output State";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(l, 1, 0);
            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "Default state of\ndigital outputs";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(l, 2, 0);
            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "Manual mode\nswitch state";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(l, 3, 0);

            CheckBox cb;
            // i is 0-based. The label text and DOName use i+1, the state, default and hand
            // controls use i, and the BACnet registers use i+1. Every lookup elsewhere has to keep
            // this offset.
            for (int i = 0; i < noOfDO; ++i)
            {
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Name = string.Format("DOName{0}", i + 1);
                l.Text = string.Format("Output {0}", i + 1);
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpDO.Controls.Add(l, 0, i + 1);

                cb = new CheckBox();
                cb.AutoSize = true;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Named with the 0-based index, so output 1's button is "DO0State". The Modbus
                // handler finds all buttons by these names, and the BACnet handler reads the digit
                // back out of the name.
                cb.Name = string.Format("DO{0}State", i);
                cb.Appearance = Appearance.Button;
                cb.Text = "OFF";
                cb.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                // Shared body for every output's state button. In the Modbus layout it rebuilds
                // the whole DIGITAL_OUTPUT word. In the BACnet layout it writes only this output's
                // DOn register.
                cb.CheckedChanged += (a, b) =>
                {
                    // Caption is kept in step even during silent updates, so a state pushed in by
                    // an update method still reads ON or OFF.
                    if ((a as CheckBox).Checked)
                        (a as CheckBox).Text = "ON";
                    else
                        (a as CheckBox).Text = "OFF";

                    // Update methods set Checked with silentUpdate raised. Returning here keeps
                    // register values they just loaded from being marked Changed again.
                    if (silentUpdate)
                        return;

                    // All noOfDO buttons are read, not only the sender, so the word always mirrors
                    // the whole column. With outputs 1 and 4 on, value becomes (1 << 0) | (1 << 3)
                    // = 9.
                    var controls = GetControls().Controls;
                    if (!isBacnetModule)
                    {
                        ushort value = 0;
                        for (byte x = 0; x < noOfDO; ++x)
                        {
                            if ((controls.Find(string.Format("DO{0}State", x), true)[0] as CheckBox).Checked)
                                value |= (ushort)(1 << x);
                        }

                        Reg reg = registers["DIGITAL_OUTPUT"];
                        reg.value = value;
                        reg.status = RegisterStatus.Changed;
                        registers["DIGITAL_OUTPUT"] = reg;
                    }
                    else
                    {
                        // Character 2 of a name like "DO2State" is the 0-based index "2", so the
                        // target register is DO3. This works only while the index is a single
                        // digit.
                        string indexString = (a as CheckBox).Name.Substring(2, 1);
                        Reg regBacnet = registers[string.Format("DO{0}", Convert.ToByte(indexString) + 1)];
                        regBacnet.value = (controls.Find(string.Format("DO{0}State", indexString), true)[0] as CheckBox).Checked ? 1 : 0;
                        regBacnet.status = RegisterStatus.Changed;
                        registers[string.Format("DO{0}", Convert.ToByte(indexString) + 1)] = regBacnet;
                    }
                };
                tlpDO.Controls.Add(cb, 1, i + 1);
                cb = new CheckBox();
                cb.AutoSize = true;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Same pattern as the state buttons, but the Modbus branch rebuilds
                // DIGITAL_OUTPUT_STATEONPOWERUP from the "DO{x}DefState" buttons and the BACnet
                // branch writes DOn_DEFAULT. For "DO1DefState", character 2 is "1", so DO2_DEFAULT
                // is written.
                cb.Name = string.Format("DO{0}DefState", i);
                cb.Appearance = Appearance.Button;
                cb.Text = "OFF";
                cb.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                cb.CheckedChanged += (a, b) =>
                {
                    if ((a as CheckBox).Checked)
                        (a as CheckBox).Text = "ON";
                    else
                        (a as CheckBox).Text = "OFF";

                    if (silentUpdate)
                        return;

                    var controls = GetControls().Controls;
                    if (!isBacnetModule)
                    {
                        ushort value = 0;
                        for (byte x = 0; x < noOfDO; ++x)
                        {
                            if ((controls.Find(string.Format("DO{0}DefState", x), true)[0] as CheckBox).Checked)
                                value |= (ushort)(1 << x);
                        }

                        Reg reg = registers["DIGITAL_OUTPUT_STATEONPOWERUP"];
                        reg.value = value;
                        reg.status = RegisterStatus.Changed;
                        registers["DIGITAL_OUTPUT_STATEONPOWERUP"] = reg;
                    }
                    else
                    {
                        string indexString = (a as CheckBox).Name.Substring(2, 1);
                        Reg regBacnet = registers[string.Format("DO{0}_DEFAULT", Convert.ToByte(indexString) + 1)];
                        regBacnet.value = (controls.Find(string.Format("DO{0}DefState", indexString), true)[0] as CheckBox).Checked ? 1 : 0;
                        regBacnet.status = RegisterStatus.Changed;
                        registers[string.Format("DO{0}_DEFAULT", Convert.ToByte(indexString) + 1)] = regBacnet;
                    }
                };
                tlpDO.Controls.Add(cb, 2, i + 1);

                // Built with state 0. The update methods call setState with the two-bit code from
                // OUTPUT_HAND_STATUS, or with the BACnet multi-state value minus one, looking it
                // up under the 0-based name "DO{x}HandState".
                HandLabel hl = new HandLabel(0);
                hl.AutoSize = true;
                hl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                hl.Name = string.Format("DO{0}HandState", i);
                hl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

                tlpDO.Controls.Add(hl, 3, i + 1);
            }

            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "Watchdog time [s]";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(l, 0, 1 + noOfDO);

            // Shows 10000 until an update fills it from WATCHDOG_TIME_CFG. Both tabs' update code
            // refresh it, because it sits in the outputs tab but is also handled with the page-1
            // registers.
            TextBox tb = new BackColorChangingTextBox();
            tb.AutoSize = true;
            tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tb.Name = "watchdog";
            tb.Text = "10000";
            // Blocked makes updateControls skip this register while the box has focus, so polling
            // does not overwrite text being typed.
            tb.Enter += (s, e) =>
            {
                Reg reg = registers["WATCHDOG_TIME_CFG"];
                reg.status = RegisterStatus.Blocked;
                registers["WATCHDOG_TIME_CFG"] = reg;
            };
            // Focus leaving always marks the register Changed, even if nothing was edited. Text
            // that is not a ushort, such as "70000" or "abc", is replaced with the register's
            // current value, and that value is kept.
            tb.Leave += (s, e) =>
            {
                Reg reg = registers["WATCHDOG_TIME_CFG"];
                reg.status = RegisterStatus.Changed;
                ushort val = 0;
                if (ushort.TryParse((s as TextBox).Text, out val))
                    reg.value = val;
                else
                    (s as TextBox).Text = Convert.ToString(reg.value);
                registers["WATCHDOG_TIME_CFG"] = reg;
            };
            tlpDO.Controls.Add(tb, 1, 1 + noOfDO);

            tp_DO.Controls.Add(tlpDO);

            TabPage tp = new Widgets.Components.FocusableTabPage();
            tp.Name = "tpCOMM";
            // One tab page serves both layouts. Only its title and rows differ.
            tp.Text = isBacnetModule ? "Device Information" : "RS485 Configuration";
            tc.TabPages.Add(tp);
            
            TableLayoutPanel tlpCOMM = new Widgets.Components.FocusableTableLayoutPanel();
            tlpCOMM.Name = "tlpCOMM";
            tlpCOMM.AutoSize = true;
            // Rows are placed with tlpCOMM_row. Each label goes into column 0 of the current row,
            // and the value control in column 1 then advances the row with tlpCOMM_row++. Spacer
            // labels without text span two columns and only advance the row.
            tlpCOMM.Width = DeviceInformationWidth;
            tlpCOMM.ColumnCount = 3;
            for (int x = 0; x < tlpCOMM.ColumnCount; ++x)
            {
                tlpCOMM.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpCOMM.Padding = new Padding(10);
            tlpCOMM.Location = new Point(0, 0);
            tlpCOMM.RowCount = 20;
            for (int y = 0; y < tlpCOMM.RowCount; ++y)
            {
                tlpCOMM.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            int tlpCOMM_row = 0;

            // Modbus layout: serial-line settings, device configuration (non-IP only), then
            // statistics and information further down.
            if (!isBacnetModule)
            {
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Communication Configuration";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                tlpCOMM.SetColumnSpan(l, 2);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Actual baud rate";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                // Read-only. The update methods fill it from the baud code in CFG_DIP_SWITCH, or
                // from USER_BAUDRATE × 10 when the code is 0 or the DIP register is empty.
                TextBox tbActualBaudrate = new TextBox();
                tbActualBaudrate.AutoSize = true;
                tbActualBaudrate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbActualBaudrate.Name = "actualBaudrate";
                tbActualBaudrate.Text = "0 baud";
                tbActualBaudrate.ReadOnly = true;
                tlpCOMM.Controls.Add(tbActualBaudrate, 1, tlpCOMM_row++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "User baudrate";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);

                TextBox tbUserBaudrate = new BackColorChangingTextBox();
                tbUserBaudrate.AutoSize = true;
                tbUserBaudrate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbUserBaudrate.Name = "baudrate";
                tbUserBaudrate.Text = "0";
                // Shows the real rate next to the box as typed: "960" shows "9600 baud". Text that
                // Convert.ToUInt32 rejects throws, the empty catch ignores it, and the label keeps
                // its previous text.
                tbUserBaudrate.TextChanged += (s, e) =>
                {
                    try
                    {
                        (GetControls().Controls.Find("baudrateLbl", true)[0] as Label).Text = string.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10);
                    }
                    catch { }
                };
                // Blocks polling of USER_BAUDRATE while focused and remembers the text, so Leave
                // can tell whether anything changed.
                tbUserBaudrate.Enter += (s, e) =>
                {
                    Reg reg = registers["USER_BAUDRATE"];
                    reg.status = RegisterStatus.Blocked;
                    registers["USER_BAUDRATE"] = reg;
                    oldValue = (s as TextBox).Text;
                };
                // Skipped during silent updates. When the text differs from oldValue, the parsed
                // number goes into the register as Changed. Unparsable text becomes "0" and stores
                // 0. The field and the reload button then turn red, and the info label says a
                // reload is needed after writing.
                tbUserBaudrate.Leave += (s, e) =>
                {
                    if (silentUpdate)
                        return;

                    TextBox tb2 = s as TextBox;
                    if (!tb2.Text.Equals(oldValue))
                    {
                        Reg reg = registers["USER_BAUDRATE"];
                        reg.status = RegisterStatus.Changed;
                        long tbVal = 0;
                        if (!long.TryParse(tb2.Text, out tbVal))
                            tb2.Text = "0";
                        reg.value = (ushort)tbVal;
                        registers["USER_BAUDRATE"] = reg;
                        // These red marks stay until the reload button's Click handler sets every
                        // TextBox and ComboBox of this table back to black.
                        tb2.ForeColor = Color.Red;
                        var controls = GetControls().Controls;
                        (controls.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (controls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(tbUserBaudrate, 1, tlpCOMM_row);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Left;
                l.Name = "baudrateLbl";
                l.Text = "0 baud";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 2, tlpCOMM_row++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Stop bits";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                // Items "1" and "2" sit at indexes 0 and 1, so the register value is always
                // SelectedIndex + 1 before any biasing flag is added.
                ComboBox cbStopbits = new ComboBox();
                cbStopbits.Items.Add("1");
                cbStopbits.Items.Add("2");
                cbStopbits.AutoSize = true;
                cbStopbits.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                cbStopbits.SelectedIndex = 0;
                cbStopbits.Name = "stopbits";
                // Same Enter pattern as the baudrate box: block polling and store the old text for
                // comparison.
                cbStopbits.Enter += (s, e) =>
                {
                    Reg reg = registers["STOP_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers["STOP_BITS"] = reg;
                    oldValue = (s as ComboBox).Text;
                };
                // Parses the selected text rather than the index. For the items "1" and "2" the
                // register becomes SelectedIndex + 1. On an IP module with the biasing box
                // checked, 0x0100 is added, so choosing "2" with biasing gives 0x0102. Parsed
                // values 0x101 and 0x102 always carry the flag. Any other number leaves the value
                // as it was, but it is still stored as Changed.
                cbStopbits.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate)
                        return;

                    ComboBox cb2 = s as ComboBox;
                    if (!cb2.Text.Equals(oldValue))
                    {
                        Reg reg = registers["STOP_BITS"];
                        reg.status = RegisterStatus.Changed;
                        uint cbVal = 0;
                        // Returns before the write-back, so the map keeps its previous STOP_BITS
                        // entry and the red marking is not applied.
                        if (!uint.TryParse(cb2.Text, out cbVal))
                        {
                            cb2.Text = "0";
                            return;
                        }
                        switch (cbVal)
                        {
                            case 1:
                            case 2:
                                reg.value = (ushort)((s as ComboBox).SelectedIndex + 1);
                                if (isIpModule && (GetControls().Controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked)
                                    reg.value = (ushort)((s as ComboBox).SelectedIndex + 1 + 0x0100);
                                break;
                            case 0x101:
                            case 0x102:
                                reg.value = (ushort)((s as ComboBox).SelectedIndex + 1 + 0x0100);
                                break;
                            default:
                                break;

                        }

                        registers["STOP_BITS"] = reg;
                        cb2.ForeColor = Color.Red;
                        var controls = GetControls().Controls;
                        (controls.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (controls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(cbStopbits, 1, tlpCOMM_row++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Data bits";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                // Items "7" and "8" at indexes 0 and 1. The register stores the bit count itself,
                // so index 1 stores 8. The update methods rely on this when they subtract 7 to get
                // back to the index.
                ComboBox cbDatabits = new ComboBox();
                cbDatabits.Items.Add("7");
                cbDatabits.Items.Add("8");
                cbDatabits.AutoSize = true;
                cbDatabits.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                cbDatabits.SelectedIndex = 1;
                cbDatabits.Name = "databits";
                cbDatabits.Enter += (s, e) =>
                {
                    Reg reg = registers["DATA_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers["DATA_BITS"] = reg;
                    oldValue = (s as ComboBox).Text;
                };
                cbDatabits.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate)
                        return;
                    ComboBox cb2 = s as ComboBox;
                    if (!cb2.Text.Equals(oldValue))
                    {
                        Reg reg = registers["DATA_BITS"];
                        reg.status = RegisterStatus.Changed;
                        byte cbVal = 0;
                        // A failed parse changes only the displayed text. The stored value still
                        // comes from SelectedIndex + 7.
                        if (!byte.TryParse(cb2.Text, out cbVal))
                        {
                            cb2.Text = "0";
                        }
                        ushort value = (ushort)((s as ComboBox).SelectedIndex + 7);
                        reg.value = value;
                        registers["DATA_BITS"] = reg;
                        cb2.ForeColor = Color.Red;
                        var controls = GetControls().Controls;
                        (controls.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (controls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(cbDatabits, 1, tlpCOMM_row++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Parity bits";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                // The parity register stores the index itself: 0 None, 1 Odd, 2 Even, 3 Force 1, 4
                // Force 0. Update methods select the index directly from the register value, so a
                // value above 4 has no matching item.
                ComboBox cbParitybits = new ComboBox();
                cbParitybits.Items.Add("None");
                cbParitybits.Items.Add("Odd");
                cbParitybits.Items.Add("Even");
                cbParitybits.Items.Add("Force 1");
                cbParitybits.Items.Add("Force 0");
                cbParitybits.AutoSize = true;
                cbParitybits.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                cbParitybits.SelectedIndex = 0;
                cbParitybits.Name = string.Format("parity");
                cbParitybits.Enter += (s, e) =>
                {
                    Reg reg = registers["PARITY_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers["PARITY_BITS"] = reg;
                    oldValue = (s as ComboBox).Text;
                };
                cbParitybits.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate)
                        return;
                    ComboBox cb2 = s as ComboBox;
                    if (!cb2.Text.Equals(oldValue))
                    {
                        Reg reg = registers["PARITY_BITS"];
                        reg.status = RegisterStatus.Changed;
                        ushort value = (ushort)(s as ComboBox).SelectedIndex;
                        reg.value = value;
                        registers["PARITY_BITS"] = reg;
                        cb2.ForeColor = Color.Red;
                        var controls = GetControls().Controls;
                        (controls.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (controls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(cbParitybits, 1, tlpCOMM_row++);

                // Built disabled. The update methods enable it only when the firmware version is
                // at least 6.0, and then set it from bit 0x0100 of STOP_BITS.
                if (isIpModule)
                {
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "RS485 Biasing Resistors";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    CheckBox bRS485Biasing = new CheckBox();
                    bRS485Biasing.AutoSize = true;
                    bRS485Biasing.Enabled = false;
                    bRS485Biasing.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    bRS485Biasing.Name = "RS485_BIASING";
                    // Sets or clears only bit 0x0100 and keeps the stop-bit count in the low byte:
                    // 0x0002 checked becomes 0x0102, and unchecking gives 0x0002 again.
                    // Convert.ToUInt16 turns a register still holding null into 0 first.
                    bRS485Biasing.CheckedChanged += (s, e) =>
                    {
                        if (silentUpdate)
                            return;
                        var cb2 = s as CheckBox;
                        var reg = registers["STOP_BITS"];

                        if (cb2.Checked)
                        {
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) | 0x0100);
                        }
                        else
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) & (~0x0100));

                        reg.status = RegisterStatus.Changed;
                        registers["STOP_BITS"] = reg;
                    };
                    tlpCOMM.Controls.Add(bRS485Biasing, 1, tlpCOMM_row++);
                }

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The label differs between IP and serial modules, but both edit the same
                // RESPONSE_DELAY register.
                if (isIpModule)
                    l.Text = "Intermessage delay [ms]";
                else
                    l.Text = "Response delay [ms]";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                TextBox tbResponse = new BackColorChangingTextBox();
                tbResponse.AutoSize = true;
                tbResponse.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbResponse.Name = "response";
                tbResponse.Text = "0";
                tbResponse.Enter += (s, e) =>
                {
                    Reg reg = registers["RESPONSE_DELAY"];
                    reg.status = RegisterStatus.Blocked;
                    registers["RESPONSE_DELAY"] = reg;
                };
                // Same rule as the watchdog box: always marked Changed on leaving focus. Text that
                // is not a ushort is restored from the register, which keeps its value.
                tbResponse.Leave += (s, e) =>
                {
                    Reg reg = registers["RESPONSE_DELAY"];
                    reg.status = RegisterStatus.Changed;
                    ushort val = 0;
                    if (ushort.TryParse((s as TextBox).Text, out val))
                        reg.value = val;
                    else
                        (s as TextBox).Text = Convert.ToString(reg.value);
                    registers["RESPONSE_DELAY"] = reg;
                };
                tlpCOMM.Controls.Add(tbResponse, 1, tlpCOMM_row++);
                // Device configuration rows exist only for non-IP Modbus modules. The update
                // methods guard with !isIpModule before they touch ModbusAddress.
                if (!isIpModule)
                {
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                    tlpCOMM.SetColumnSpan(l, 2);

                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "Device Configuration";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                    tlpCOMM.SetColumnSpan(l, 2);

                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "MAC Address";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    // Read-only. The update methods fill it with the raw ADDR_DIP_SWITCH value.
                    TextBox tbModbusAddress = new TextBox();
                    tbModbusAddress.AutoSize = true;
                    tbModbusAddress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbModbusAddress.Name = "ModbusAddress";
                    tbModbusAddress.Text = "0";
                    tbModbusAddress.ReadOnly = true;
                    tlpCOMM.Controls.Add(tbModbusAddress, 1, tlpCOMM_row++);
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "BACnet Id";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    TextBox tbBacnetId = new Widgets.Components.BackColorChangingTextBox();
                    tbBacnetId.AutoSize = true;
                    tbBacnetId.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbBacnetId.Name = "BacnetId";
                    tbBacnetId.Text = "0";
                    // Both halves are blocked together, because updateControls refreshes the box
                    // only when LO and HI are both Idle.
                    tbBacnetId.Enter += (s, e) =>
                    {

                        Reg reg = registers["BACNET_DEVICE_ID_LO"];
                        reg.status = RegisterStatus.Blocked;
                        registers["BACNET_DEVICE_ID_LO"] = reg;
                        reg = registers["BACNET_DEVICE_ID_HI"];
                        reg.status = RegisterStatus.Blocked;
                        registers["BACNET_DEVICE_ID_HI"] = reg;
                    };
                    // Stores the entered ID split into two 16-bit halves, both Changed. 1234567 =
                    // 0x0012D687 gives LO = 0xD687 and HI = 0x0012. If the text equals the
                    // computed default or does not parse, both halves become 0xFFFF, which the
                    // update methods later show as that default.
                    tbBacnetId.Leave += (s, e) =>
                    {
                        Reg lo = registers["BACNET_DEVICE_ID_LO"];
                        lo.status = RegisterStatus.Changed;
                        Reg hi = registers["BACNET_DEVICE_ID_HI"];
                        hi.status = RegisterStatus.Changed;
                        uint res = 0;
                        var parseResult = uint.TryParse((s as TextBox).Text, out res);
                        try
                        {
                            // Default base is 826128 when the module runs as BACnet slave on a
                            // serial line, else 826000, plus the BACnet DIP address. With address
                            // 5 and no slave mode, typing "826005" stores 0xFFFF in both halves
                            // instead of the number.
                            if ((int)res == ((isBacNetSlave && !isIpModule) ? (826128 + (ushort)registers["ADDR_DIP_BACNET"].value) : (826000 + (ushort)registers["ADDR_DIP_BACNET"].value)) || parseResult == false)     //default value
                            {
                                lo.value = (ushort)0xFFFF;
                                hi.value = (ushort)0xFFFF;
                            }
                            else
                            {
                                lo.value = (ushort)(res & 0x0000FFFF);
                                hi.value = (ushort)((res & 0xFFFF0000) >> 16);
                            }
                        }
                        catch
                        {
                            // Reached if reading the DIP register throws, for example when it
                            // still holds null and the unboxing cast fails, so the same 0xFFFF
                            // pair is stored as in the default case.
                            lo.value = (ushort)0xFFFF;
                            hi.value = (ushort)0xFFFF;
                        }
                        registers["BACNET_DEVICE_ID_LO"] = lo;
                        registers["BACNET_DEVICE_ID_HI"] = hi;
                    };
                    tlpCOMM.Controls.Add(tbBacnetId, 1, tlpCOMM_row++);

                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "Protocol Type";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    // Read-only. Shows "Unknown" until an update decodes bits 3–4 of
                    // CFG_DIP_SWITCH into a protocol name.
                    TextBox tbPt = new TextBox();
                    tbPt.AutoSize = true;
                    tbPt.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbPt.Name = "ProtocolType";
                    tbPt.Text = "Unknown";
                    tbPt.ReadOnly = true;
                    tlpCOMM.Controls.Add(tbPt, 1, tlpCOMM_row++);

                    // The helper adds its own rows and returns the next free row index, which is
                    // why the counter is reassigned.
                    tlpCOMM_row = CreateModbusErrorCheckbox(tlpCOMM, tlpCOMM_row);

                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                    tlpCOMM.SetColumnSpan(l, 2);
                }
            }

            // BACnet layout. IP devices first get network rows, then every BACnet device gets the
            // ID, baud-rate and vendor rows.
            if (isBacnetModule)
            {
                if (isIpModule)
                {
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "Network Information";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.SetColumnSpan(l, 2);
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                    
                    // Passed by ref so the helper can add DHCP rows and leave the counter on the
                    // next free row.
                    CreateDHCPControls(tlpCOMM, ref tlpCOMM_row);

                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "Ip Address";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    // Each network text box is named after its register key (IP, UDP_PORT, MASK,
                    // GATEWAY, HTTP_PORT). textBoxEnter and textBoxLeave use the control name as
                    // the key, so these names must match createBacnetObjects exactly.
                    TextBox tbIP = new Widgets.Components.BackColorChangingTextBox();
                    tbIP.AutoSize = true;
                    tbIP.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbIP.Name = "IP";
                    tbIP.Text = "192.168.1.123";
                    tbIP.MaxLength = 15;
                    tbIP.Enter += textBoxEnter;
                    tbIP.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tbIP, 1, tlpCOMM_row++);
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "BACnet UDP Port";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    TextBox tbUdpPort = new Widgets.Components.BackColorChangingTextBox();
                    tbUdpPort.AutoSize = true;
                    tbUdpPort.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbUdpPort.Name = "UDP_PORT";
                    tbUdpPort.Text = "Unknown";
                    tbUdpPort.Enter += textBoxEnter;
                    tbUdpPort.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tbUdpPort, 1, tlpCOMM_row++);
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "Mask";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    TextBox tbMask = new Widgets.Components.BackColorChangingTextBox();
                    tbMask.AutoSize = true;
                    tbMask.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbMask.Name = "MASK";
                    tbMask.Text = "Unknown";
                    tbMask.Enter += textBoxEnter;
                    tbMask.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tbMask, 1, tlpCOMM_row++);
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "Gateway";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    TextBox tbGateway = new Widgets.Components.BackColorChangingTextBox();
                    tbGateway.AutoSize = true;
                    tbGateway.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbGateway.Name = "GATEWAY";
                    tbGateway.Text = "Unknown";
                    tbGateway.Enter += textBoxEnter;
                    tbGateway.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tbGateway, 1, tlpCOMM_row++);
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "HTTP Port";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    TextBox tbHttpPort = new Widgets.Components.BackColorChangingTextBox();
                    tbHttpPort.AutoSize = true;
                    tbHttpPort.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbHttpPort.Name = "HTTP_PORT";
                    tbHttpPort.Text = "Unknown";
                    tbHttpPort.Enter += textBoxEnter;
                    tbHttpPort.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tbHttpPort, 1, tlpCOMM_row++);
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "Protocol Type";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    TextBox tbPt = new TextBox();
                    tbPt.AutoSize = true;
                    tbPt.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbPt.Name = "ProtocolType";
                    // Shows the transport type reported by the BACnet client, instead of decoding
                    // DIP switches as the Modbus layout does.
                    tbPt.Text = string.Format("BACnet {0}", bacnetClient.Transport.Type.ToString());
                    tbPt.ReadOnly = true;
                    tlpCOMM.Controls.Add(tbPt, 1, tlpCOMM_row++);
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "RS485 Biasing Resistors";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    CheckBox chkRS485Biasing = new CheckBox();
                    chkRS485Biasing.AutoSize = true;
                    chkRS485Biasing.Enabled = false;
                    chkRS485Biasing.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    chkRS485Biasing.Name = "RS485_BIASING";
                    // The register key is the checkbox name "RS485_BIASING". A bool is stored, and
                    // the update methods read it back by comparing its lower-cased text with
                    // "true".
                    chkRS485Biasing.CheckedChanged += (s, e) =>
                    {
                        if (silentUpdate)
                            return;
                        CheckBox cb2 = s as CheckBox;

                        Reg reg;
                        if (cb2.Checked)
                        {
                            reg = registers[cb2.Name];
                            reg.value = true;
                            reg.status = RegisterStatus.Changed;
                            registers[cb2.Name] = reg;
                        }
                        else
                        {
                            reg = registers[cb2.Name];
                            reg.value = false;
                            reg.status = RegisterStatus.Changed;
                            registers[cb2.Name] = reg;
                        }
                    };
                    tlpCOMM.Controls.Add(chkRS485Biasing, 1, tlpCOMM_row++);
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                }
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "BACnet Information";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.SetColumnSpan(l, 2);
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "BACnet Id";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                // Read-only copy of the BacNode's device_id taken at construction. Changing the ID
                // goes through the button below.
                TextBox tbBacnetId = new TextBox();
                tbBacnetId.AutoSize = true;
                tbBacnetId.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbBacnetId.Name = "BacnetId";
                tbBacnetId.ReadOnly = true;
                tbBacnetId.Text = bacDevice.device_id.ToString();
                tlpCOMM.Controls.Add(tbBacnetId, 1, tlpCOMM_row++);
                Button bBacnetId = new Button();
                bBacnetId.AutoSize = true;
                bBacnetId.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                bBacnetId.Name = "changeBacnetId";
                bBacnetId.Text = "Change BACnet ID";
                // Delegates to changeBacnetID with the button as sender.
                bBacnetId.Click += (s, e) =>
                {
                    changeBacnetID(s, e);
                };
                tlpCOMM.Controls.Add(bBacnetId, 1, tlpCOMM_row++);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Baudrate";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                // Read-only current baud rate from the BAUDRATE property, shown only for firmware
                // 5.6 and later.
                TextBox tbBaudrate = new TextBox();
                tbBaudrate.AutoSize = true;
                tbBaudrate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbBaudrate.Name = "baudrateBacnet";
                tbBaudrate.ReadOnly = true;
                tbBaudrate.Text = "Unknown";
                tlpCOMM.Controls.Add(tbBaudrate, 1, tlpCOMM_row++);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "User Baudrate";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                // Editable full baud rate, unlike the Modbus layout's divided-by-ten box. Its name
                // is the register key, so the generic handlers store the raw text as the register
                // value.
                TextBox tbUserBaudrate = new Widgets.Components.BackColorChangingTextBox();
                tbUserBaudrate.AutoSize = true;
                tbUserBaudrate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbUserBaudrate.Name = "USER_BAUDRATE";
                tbUserBaudrate.Text = "Unknown";
                tbUserBaudrate.Enter += textBoxEnter;
                tbUserBaudrate.Leave += textBoxLeave;
                tlpCOMM.Controls.Add(tbUserBaudrate, 1, tlpCOMM_row++);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Vendor ID";
                l.Name = "vendorId";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                // Fixed text. Nothing in this file updates it.
                TextBox tbVendorId = new TextBox();
                tbVendorId.AutoSize = true;
                tbVendorId.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbVendorId.Name = "deviceVendorId";
                tbVendorId.Text = "826";
                tbVendorId.ReadOnly = true;
                tlpCOMM.Controls.Add(tbVendorId, 1, tlpCOMM_row++);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Vendor Name";
                l.Name = "vendorName";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                TextBox tbVendorName = new TextBox();
                tbVendorName.AutoSize = true;
                tbVendorName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbVendorName.Name = "deviceVendorName";
                tbVendorName.Text = DeviceVendorName;
                tbVendorName.ReadOnly = true;
                tlpCOMM.Controls.Add(tbVendorName, 1, tlpCOMM_row++);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                tlpCOMM.SetColumnSpan(l, 2);
            }

            // Every layout except BACnet IP gets the frame statistics block. For BACnet IP both
            // flags are true, so it is skipped.
            if (!isIpModule || !isBacnetModule)
            {
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Statistics";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                tlpCOMM.SetColumnSpan(l, 2);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Received Frames";
                l.Name = "ReceivedFrames";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                // Named after the Modbus counter register. The BACnet updates write VALID_FRAMES
                // into the same box, so both layouts share one control.
                TextBox tbReceivedFrames = new TextBox();
                tbReceivedFrames.AutoSize = true;
                tbReceivedFrames.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbReceivedFrames.Name = "RECEIVED_FRAMES_COUNTER";
                tbReceivedFrames.Text = "0";
                tbReceivedFrames.ReadOnly = true;
                tlpCOMM.Controls.Add(tbReceivedFrames, 1, tlpCOMM_row++);

                // Only serial BACnet devices report frames addressed to other stations, so this
                // extra row is BACnet-only.
                if (isBacnetModule)
                {
                    l = new Label();
                    l.AutoSize = true;
                    l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    l.Text = "Received Frames Not For Us";
                    l.Name = "receivedFramesNotForUs";
                    l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                    TextBox tbReceivedFramesNotForUs = new TextBox();
                    tbReceivedFramesNotForUs.AutoSize = true;
                    tbReceivedFramesNotForUs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tbReceivedFramesNotForUs.Name = "VALID_FRAMES_NOT_FOR_US";
                    tbReceivedFramesNotForUs.Text = "0";
                    tbReceivedFramesNotForUs.ReadOnly = true;
                    tlpCOMM.Controls.Add(tbReceivedFramesNotForUs, 1, tlpCOMM_row++);
                }

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Error Frames";
                l.Name = "ErrorFrames";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                TextBox tbErrorFrames = new TextBox();
                tbErrorFrames.AutoSize = true;
                tbErrorFrames.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbErrorFrames.Name = "ERROR_FRAMES_COUNTER";
                tbErrorFrames.Text = "0";
                tbErrorFrames.ReadOnly = true;
                tlpCOMM.Controls.Add(tbErrorFrames, 1, tlpCOMM_row++);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Transmitted Frames";
                l.Name = "TransmittedFrames";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
                TextBox tbTransmittedFrames = new TextBox();
                tbTransmittedFrames.AutoSize = true;
                tbTransmittedFrames.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbTransmittedFrames.Name = "TRANSMITTED_FRAME_COUNTER";
                tbTransmittedFrames.Text = "0";
                tbTransmittedFrames.ReadOnly = true;
                tlpCOMM.Controls.Add(tbTransmittedFrames, 1, tlpCOMM_row++);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
                tlpCOMM.SetColumnSpan(l, 2);
            }

            // Information block shared by every layout: uptime, firmware and hardware versions,
            // then the reload button with its info label.
            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "Information";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(l, 0, tlpCOMM_row++);
            tlpCOMM.SetColumnSpan(l, 2);
            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "Uptime";
            l.Name = "LiveTime";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
            TextBox tbLiveTime = new TextBox();
            tbLiveTime.AutoSize = true;
            tbLiveTime.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Filled by the update methods from LIVE_TIME_HI/LO on Modbus or UP-TIME on BACnet,
            // formatted through CustomTimeSpan.
            tbLiveTime.Name = "LIVE_TIME";
            tbLiveTime.Text = "0";
            tbLiveTime.ReadOnly = true;
            tlpCOMM.Controls.Add(tbLiveTime, 1, tlpCOMM_row++);
            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "Firmware Version";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Shows "?.?" until a device-tab update decodes the firmware version.
            l.Text = "?.?";
            l.Name = "FirmwareVersion";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(l, 1, tlpCOMM_row++);
            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "Hardware Version";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(l, 0, tlpCOMM_row);
            l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = "?.?";
            l.Name = "HARDWARE_VERSION";
            l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(l, 1, tlpCOMM_row++);
            // Clears the red "needs reload" marks left by the serial-setting handlers. When online
            // mode is off it can first queue a full read/write.
            Button rbReloadSettings = new Button();
            rbReloadSettings.AutoSize = true;
            rbReloadSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            rbReloadSettings.Name = "reloadSettings";
            rbReloadSettings.Text = "Reload Settings";
            rbReloadSettings.Click += (s, e) =>
            {
                // Without online mode the edited registers have not reached the device yet. The
                // user may start a full read/write first, or the action is cancelled with a
                // message.
                if (!onlineSwitch.Checked)
                {
                    if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                    {
                        if (!readWriteWorker.IsBusy)
                        {
                            // RunWorkerAsync returns at once. The 1.5 s pause on the UI thread is
                            // the only thing between queuing the READ_WRITE_ALL job and calling
                            // reloadModule below. If the worker is already busy, the user is told
                            // and nothing is reloaded.
                            readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                            System.Threading.Thread.Sleep(1500);
                        }
                        else
                        {
                            MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                // After reloadModule the red markings are reset. Only direct children of tlpCOMM
                // are visited, so controls nested inside them keep their colour.
                reloadModule();
                foreach (var control in tlpCOMM.Controls)
                {
                    if (control is TextBox)
                        ((TextBox)control).ForeColor = Color.Black;

                    if (control is ComboBox)
                        ((ComboBox)control).ForeColor = Color.Black;
                }
                (s as Button).Text = "Reload Settings";
                (s as Button).ForeColor = Color.Black;
                (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
            };
            tlpCOMM.Controls.Add(rbReloadSettings, 1, tlpCOMM_row);
            Label reloadSettingsInfoLabel = new Label();
            reloadSettingsInfoLabel.AutoSize = true;
            reloadSettingsInfoLabel.Anchor = AnchorStyles.Left;
            reloadSettingsInfoLabel.Name = "reloadSettingsInfoLabel";
            reloadSettingsInfoLabel.Text = string.Empty;
            reloadSettingsInfoLabel.ForeColor = Color.Red;
            tlpCOMM.Controls.Add(reloadSettingsInfoLabel, 2, tlpCOMM_row++);
            tp.Controls.Add(tlpCOMM);
            // The tab control is registered with the base class last, after both pages are fully
            // populated.
            AddControl(tc);
        }

        /// <summary>
        /// Generic Enter handler: uses the text box's Name as the register key and marks that
        /// register Blocked so polling skips it. Any control wired to it needs a Name that exists
        /// in registers.
        /// </summary>
        void textBoxEnter(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            Reg reg = registers[tb.Name];
            reg.status = RegisterStatus.Blocked;
            registers[tb.Name] = reg;
        }

        /// <summary>
        /// Generic Leave handler: stores the raw text as the register value and marks it Changed.
        /// Numbers such as ports and the BACnet user baud rate are therefore held as strings until
        /// written. During silent updates nothing is stored.
        /// </summary>
        void textBoxLeave(object sender, EventArgs e)
        {
            if (silentUpdate)
                return;

            TextBox tb = sender as TextBox;
            Reg reg = registers[tb.Name];
            reg.status = RegisterStatus.Changed;
            reg.value = tb.Text;
            registers[tb.Name] = reg;
        }

        /// <summary>
        /// Fills the controls of one tab from the register map with silentUpdate raised. In the
        /// Modbus branch each field is written only when its register holds a value, so registers
        /// still null keep the control's initial text. The BACnet branch parses FIRMWARE-VERSION
        /// before switching, so that register must hold a "major.minor" string whichever page is
        /// asked for.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            silentUpdate = true;
            var controls = GetControls().Controls;
            if (!isBacnetModule)
            {
                switch (page)
                {
                    case 0:
                        {
                            // Decodes the bitmasks: bit x drives the 0-based button "DO{x}State".
                            // With DIGITAL_OUTPUT = 5, outputs 1 and 3 show ON.
                            for (byte x = 0; x < noOfDO; ++x)
                            {
                                if(registers["DIGITAL_OUTPUT"].value != null)
                                {
                                    (controls.Find(string.Format("DO{0}State", x), true)[0] as CheckBox).Checked = Convert.ToBoolean(((ushort)registers["DIGITAL_OUTPUT"].value) & (1 << x));
                                }
                                if (registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value != null)
                                {
                                    (controls.Find(string.Format("DO{0}DefState", x), true)[0] as CheckBox).Checked = Convert.ToBoolean(((ushort)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value) & (1 << x));
                                }
                                // Masks two bits per output and shifts them down to 0..3. For
                                // output x = 2 the mask is 0x3 << 4 = 0x30, so 0x24 gives (0x24 &
                                // 0x30) >> 4 = 2.
                                if (registers["OUTPUT_HAND_STATUS"].value != null)
                                {
                                    (controls.Find(string.Format("DO{0}HandState", x), true)[0] as HandLabel).setState((ushort)((((ushort)registers["OUTPUT_HAND_STATUS"].value) & (0x3 << (x * 2))) >> (x * 2)));
                                }
                            }
                            
                            if(registers["WATCHDOG_TIME_CFG"].value != null)
                            {
                                (controls.Find("watchdog", true)[0] as TextBox).Text = ((ushort)registers["WATCHDOG_TIME_CFG"].value).ToString();
                            }
                        }
                        break;
                    case 1:
                        {
                            
                            if (registers[string.Format("MODULE_TYPE_VERSION")].value != null)
                            {
                                // The high byte holds major×10 + minor: 0x38 = 56 gives "5.6", and
                                // that string also builds the Version compared against the
                                // thresholds below.
                                var fwVersion = (((ushort)registers[string.Format("MODULE_TYPE_VERSION")].value) & 0xFF00) >> 8;
                                (controls.Find(string.Format("FirmwareVersion"), true)[0] as Label).Text = string.Format("{0}.{1}", fwVersion / 10, fwVersion % 10);
                                var fwVer = new Version(string.Format("{0}.{1}", fwVersion / 10, fwVersion % 10));
                                if (isIpModule)
                                {
                                    // Biasing is editable only from firmware 6.0. Older versions
                                    // force the box off and disabled whatever STOP_BITS holds.
                                    if (fwVer >= new Version("6.0"))
                                    {
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = ((((ushort)registers["STOP_BITS"].value)) & 0x100) == 0x100;
                                    }
                                    else
                                    {
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                    }
                                }

                                // From 5.6 the hardware version register is shown as tens.units:
                                // 12 gives "1.2".
                                if (fwVer >= new Version("5.6"))
                                {
                                    var version = (((ushort)registers["HARDWARE_VERSION"].value));
                                    (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = string.Format("{0}.{1}", version / 10, version % 10);
                                }
                                else
                                {
                                    (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                                }
                                // Passes the parsed firmware version, the threshold "5.0" and the
                                // control collection to the shared helper.
                                CheckIfModbusErrorsEnabled(fwVer, "5.0", controls);
                            }

                            if (registers["CFG_DIP_SWITCH"].value != null)
                            {
                                var dipSwitch = (((ushort)registers["CFG_DIP_SWITCH"].value));
                                // Bits 0–2 select a fixed rate. For example 0x0B has low bits 3
                                // and shows 57600 baud. Code 0 falls to the user baudrate × 10,
                                // shown only when USER_BAUDRATE has a value.
                                int tmp = dipSwitch & 0x0007;
                                switch (tmp)
                                {
                                    case 1:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "19200 baud";
                                        break;
                                    case 2:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "4800 baud";
                                        break;
                                    case 3:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "57600 baud";
                                        break;
                                    case 4:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "76800 baud";
                                        break;
                                    case 5:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "38400 baud";
                                        break;
                                    case 6:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "9600 baud";
                                        break;
                                    case 7:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "115200 baud";
                                        break;
                                    default:
                                        if (registers["USER_BAUDRATE"].value != null)
                                        {
                                            TextBox tbActualBaudrateInner = (controls.Find("actualBaudrate", true)[0] as TextBox);
                                            int value = (((ushort)registers["USER_BAUDRATE"].value)) * 10;
                                            tbActualBaudrateInner.Text = value.ToString() + " baud";
                                        }
                                        break;
                                }
                                // Reset before decoding so a module that leaves slave mode is seen
                                // as non-slave after this update.
                                isBacNetSlave = false;
                                var ptype = "";
                                // Bits 3–4 give the protocol: 0x0B >> 3 & 3 = 1 is BACnet. Code 3
                                // also sets isBacNetSlave, which the BACnet ID default and Leave
                                // handler depend on.
                                tmp = (dipSwitch >> 3) & 0x0003;
                                switch (tmp)
                                {
                                    case 0:
                                        ptype = "Modbus RTU";
                                        break;
                                    case 1:
                                        ptype = "BACnet";
                                        break;
                                    case 2:
                                        ptype = "Modbus ASCII";
                                        break;
                                    case 3:
                                        ptype = (isIpModule) ? "BACnet" : "BACnet SLAVE";
                                        isBacNetSlave = true;
                                        break;
                                    default:
                                        ptype = "Unknown";
                                        break;
                                }
                                (controls.Find("ProtocolType", true)[0] as TextBox).Text = ptype;

                                // Serial framing is editable only under a Modbus protocol.
                                // Otherwise the fields are disabled and shown as 1, 8, None and 0.
                                // Those Text writes happen with silentUpdate raised, so the combo
                                // handlers they trigger store nothing.
                                if (ptype.Contains("Modbus"))
                                {
                                    (controls.Find("stopbits", true)[0] as ComboBox).Enabled = true;
                                    (controls.Find("databits", true)[0] as ComboBox).Enabled = true;
                                    (controls.Find("parity", true)[0] as ComboBox).Enabled = true;
                                    (controls.Find("response", true)[0] as TextBox).Enabled = true;
                                    if (registers["STOP_BITS"].value != null)
                                    {
                                        // Decoding subtracts one. 1 or 2 select index 0 or 1
                                        // directly. 0x0101 (0x100 after subtraction) selects index
                                        // 0, and 0x0102 selects index 1, so the biasing flag does
                                        // not disturb the stop-bit choice. Any other value leaves
                                        // the selection unchanged.
                                        switch (((ushort)registers["STOP_BITS"].value) - 1)
                                        {
                                            case 0:
                                            case 1:
                                                (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex = (ushort)registers["STOP_BITS"].value - 1;
                                                break;
                                            case 0x100:
                                                (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex = 0;
                                                break;
                                            case 0x101:
                                                (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex = 1;
                                                break;
                                        }
                                        // DATA_BITS must be 7 or 8 here. Subtracting 7 gives index
                                        // 0 or 1, and any other value is outside the two items.
                                        if (registers["DATA_BITS"].value != null)
                                        {
                                            (controls.Find("databits", true)[0] as ComboBox).SelectedIndex = (ushort)registers["DATA_BITS"].value - 7;
                                        }
                                        if (registers["PARITY_BITS"].value != null)
                                        {
                                            (controls.Find("parity", true)[0] as ComboBox).SelectedIndex = (ushort)registers["PARITY_BITS"].value;
                                        }
                                        if (registers["RESPONSE_DELAY"].value != null)
                                        {
                                            TextBox tbResponse = (controls.Find("response", true)[0] as TextBox);
                                            ushort value = (ushort)registers["RESPONSE_DELAY"].value;
                                            tbResponse.Text = value.ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    (controls.Find("stopbits", true)[0] as ComboBox).Enabled = false;
                                    (controls.Find("databits", true)[0] as ComboBox).Enabled = false;
                                    (controls.Find("parity", true)[0] as ComboBox).Enabled = false;
                                    (controls.Find("response", true)[0] as TextBox).Enabled = false;
                                    (controls.Find("stopbits", true)[0] as ComboBox).Text = "1";
                                    (controls.Find("databits", true)[0] as ComboBox).Text = "8";
                                    (controls.Find("parity", true)[0] as ComboBox).Text = "None";
                                    (controls.Find("response", true)[0] as TextBox).Text = "0";
                                }
                            }
                            else
                            {
                                var tbActualBaudrate = controls.Find("actualBaudrate", true)[0] as TextBox;
                                int value = (((ushort)registers["USER_BAUDRATE"].value)) * 10;
                                tbActualBaudrate.Text = value.ToString() + " baud";
                            }

                            // Rebuilds the 32-bit ID as HI << 16 plus LO. 0x0012 and 0xD687 give
                            // 1234567, shown as is. 0xFFFFFFFF is replaced by the computed
                            // default.
                            if (registers[string.Format("BACNET_DEVICE_ID_HI")].value != null && registers[string.Format("BACNET_DEVICE_ID_LO")].value != null)
                            {
                                var tmp = (((uint)(ushort)registers[string.Format("BACNET_DEVICE_ID_HI")].value) << 16) + (ushort)registers[string.Format("BACNET_DEVICE_ID_LO")].value;
                                if (tmp == 0xFFFFFFFF)
                                {
                                    if (isBacNetSlave && !isIpModule)
                                    {
                                        TextBox tbBacnetId = (controls.Find(string.Format("BacnetId"), true)[0] as TextBox);
                                        int value = 826128 + ((ushort)registers[string.Format("ADDR_DIP_SWITCH")].value);
                                        tbBacnetId.Text = value.ToString();
                                    }
                                    else
                                    {
                                        TextBox tbBacnetId = (controls.Find(string.Format("BacnetId"), true)[0] as TextBox);
                                        // Default is the base plus the raw ADDR_DIP_SWITCH value.
                                        // With no slave mode and address 5 this shows 826005. The
                                        // serial slave branch above shows 826128 + 5 = 826133.
                                        int value = (isBacNetSlave ? 826126 : 826000) + ((ushort)registers[string.Format("ADDR_DIP_SWITCH")].value);
                                        tbBacnetId.Text = value.ToString();
                                    }
                                }
                                else
                                {
                                    (controls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = tmp.ToString();
                                }
                            }

                            // ModbusAddress exists only in the non-IP layout, hence the isIpModule
                            // guard.
                            if (!isIpModule && (registers["ADDR_DIP_SWITCH"].value != null))
                            {
                                TextBox tbModbusAddress = (controls.Find(string.Format("ModbusAddress"), true)[0] as TextBox);
                                ushort value = (ushort)registers["ADDR_DIP_SWITCH"].value;
                                tbModbusAddress.Text = value.ToString();
                            }

                            if (registers["USER_BAUDRATE"].value != null)
                            {
                                TextBox tbBaudrate = (controls.Find(string.Format("baudrate"), true)[0] as TextBox);
                                ushort value = (ushort)registers["USER_BAUDRATE"].value;
                                tbBaudrate.Text = value.ToString();
                            }

                            if (registers["WATCHDOG_TIME_CFG"].value != null)
                            {
                                TextBox tbWatchdog = (controls.Find(string.Format("watchdog"), true)[0] as TextBox);
                                ushort value = (ushort)registers["WATCHDOG_TIME_CFG"].value;
                                tbWatchdog.Text = value.ToString();
                            }

                            // Counters are cast to uint, matching their u32 declarations.
                            TextBox tbReceivedFrames = (controls.Find(string.Format("RECEIVED_FRAMES_COUNTER"), true)[0] as TextBox);
                            uint valueInner = (uint)registers["RECEIVED_FRAMES_COUNTER"].value;
                            tbReceivedFrames.Text = valueInner.ToString();
                            TextBox tbErrorFrames = (controls.Find(string.Format("ERROR_FRAMES_COUNTER"), true)[0] as TextBox);
                            valueInner = (uint)registers["ERROR_FRAMES_COUNTER"].value;
                            tbErrorFrames.Text = valueInner.ToString();
                            TextBox tbTransmittedFrames = (controls.Find(string.Format("TRANSMITTED_FRAME_COUNTER"), true)[0] as TextBox);
                            valueInner = (uint)registers["TRANSMITTED_FRAME_COUNTER"].value;
                            tbTransmittedFrames.Text = valueInner.ToString();
                            // Uptime in seconds from the two halves: HI = 1 and LO = 0x86A0 give
                            // 65536 + 34464 = 100000 s, which is 1 day 3:46:40 before formatting.
                            TimeSpan ts = TimeSpan.FromSeconds((uint)((((ushort)registers["LIVE_TIME_HI"].value) << 16) + (((ushort)registers["LIVE_TIME_LO"].value))));
                            (controls.Find(string.Format("LIVE_TIME"), true)[0] as TextBox).Text = ts.CustomTimeSpan();
                        }
                        break;
                }
            }
            else //BACnet Module
            {
                // Parsed up front so both pages can compare it. A missing or non-numeric revision
                // string throws here before any control is touched.
                string strVersion = registers["FIRMWARE-VERSION"].value.ToString();
                Version fwVer = new Version(strVersion);
                switch (page)
                {
                    case 0:
                        {
                            // Any value whose text is not "0" counts as ON, so 1 and true-like
                            // values both check the button.
                            for (byte x = 0; x < noOfDO; ++x)
                            {
                                (controls.Find(string.Format("DO{0}State", x), true)[0] as CheckBox).Checked = (registers[string.Format("DO{0}", x + 1)].value.ToString() == "0") ? false : true;
                                (controls.Find(string.Format("DO{0}DefState", x), true)[0] as CheckBox).Checked = (registers[string.Format("DO{0}_DEFAULT", x + 1)].value.ToString() == "0") ? false : true;
                                // BACnet states count from 1. Subtracting one maps state 3 to the
                                // same code 2 the Modbus branch would pass to setState.
                                ushort value = Convert.ToUInt16(registers[string.Format("DO-{0}_HAND_STATUS", (x + 1))].value.ToString());
                                --value;
                                (controls.Find(string.Format("DO{0}HandState", x), true)[0] as HandLabel).setState(value);
                            }
                            (controls.Find("watchdog", true)[0] as TextBox).Text = registers["WATCHDOG_TIME_CFG"].value.ToString();
                            break;
                        }
                    case 1:
                        {
                            // DHCP controls are read first on every device-tab refresh, before the
                            // firmware gate below.
                            ReadDHCPControls();

                            // From firmware 5.6 the baud, hardware-version, counter and network
                            // fields become readable and editable. Older firmware shows "Not
                            // supported by this firmware" in all of them and makes them read-only.
                            // The hardware version is formatted with one decimal and any comma
                            // turned into a dot, so a comma-decimal culture still shows "1.2".
                            if (fwVer >= new Version("5.6"))
                            {
                                (controls.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("baudrateBacnet", true)[0] as TextBox).Text = registers["BAUDRATE"].value.ToString();
                                (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                                (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers["HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.');

                                // Serial devices show their frame counters in the boxes named
                                // after the Modbus counters. IP devices unlock and fill the
                                // network fields instead.
                                if (!isIpModule)
                                {
                                    (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["VALID_FRAMES"].value.ToString();
                                    (controls.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = registers["VALID_FRAMES_NOT_FOR_US"].value.ToString();
                                    (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["ERROR_FRAMES"].value.ToString();
                                    (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                                }
                                else
                                {
                                    (controls.Find("IP", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("MASK", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("GATEWAY", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                    (controls.Find("IP", true)[0] as TextBox).Text = registers["IP"].value.ToString();
                                    (controls.Find("MASK", true)[0] as TextBox).Text = registers["MASK"].value.ToString();
                                    (controls.Find("GATEWAY", true)[0] as TextBox).Text = registers["GATEWAY"].value.ToString();
                                    (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = registers["HTTP_PORT"].value.ToString();
                                    (controls.Find("UDP_PORT", true)[0] as TextBox).Text = registers["UDP_PORT"].value.ToString();
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = (registers["RS485_BIASING"].value.ToString().ToLower().Equals("true")) ? true : false;

                                    // Only on a BACnet/IP interface is DHCP_SERVICE set, from the
                                    // DHCP checkbox: "2" when checked, "0" when not.
                                    if (devInterface == DeviceInterface.BACnetIP)
                                    {
                                        if ((controls.Find("DHCP", true)[0] as CheckBox) != null)
                                            ReadDHCPControls();
                                        Reg reg = registers["DHCP_SERVICE"];
                                        reg.value = (controls.Find("DHCP", true)[0] as CheckBox).Checked ? "2" : "0";
                                        registers["DHCP_SERVICE"] = reg;
                                    }
                                    // Copies the text now displayed into the special network
                                    // registers, so they hold what the user sees after each
                                    // refresh. This runs after the controls are filled, so the
                                    // copies reflect freshly read values.
                                    Reg reg1 = bacnetSpecialRegisters["IP"];
                                    reg1.value = (controls.Find("IP", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["IP"] = reg1;
                                    reg1 = bacnetSpecialRegisters["SN"];
                                    reg1.value = (controls.Find("MASK", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["SN"] = reg1;
                                    reg1 = bacnetSpecialRegisters["GW"];
                                    reg1.value = (controls.Find("GATEWAY", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["GW"] = reg1;
                                    reg1 = bacnetSpecialRegisters["HP"];
                                    reg1.value = (controls.Find("HTTP_PORT", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["HP"] = reg1;
                                    reg1 = bacnetSpecialRegisters["BP"];
                                    reg1.value = (controls.Find("UDP_PORT", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["BP"] = reg1;
                                    reg1 = bacnetSpecialRegisters["IP"];
                                    reg1.value = (controls.Find("IP", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["IP"] = reg1;
                                }
                            }
                            else
                            {
                                (controls.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                                (controls.Find("baudrateBacnet", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = "Not supported by this firmware";
                                if (!isIpModule)
                                {
                                    (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                }
                                else
                                {
                                    (controls.Find("IP", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("MASK", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("GATEWAY", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                    (controls.Find("IP", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("MASK", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("GATEWAY", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("UDP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                }
                            }
                            TimeSpan ts = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value));
                            (controls.Find("LIVE_TIME", true)[0] as TextBox).Text = ts.CustomTimeSpan();
                            (controls.Find("FirmwareVersion", true)[0] as Label).Text = strVersion;
                        }
                        break;
                }
            }
            // Lowered only after every control of the page is written, so no handler fired above
            // stores anything.
            silentUpdate = false;
        }

        /// <summary>
        /// Periodic refresh. It is like updateControlsPageByPage, but editable fields are
        /// overwritten only when their register status is Idle, so fields Blocked by focus or
        /// Changed by an edit keep the user's value until it is written. Read-only values such as
        /// hand status, counters and uptime are always refreshed, without null checks.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            silentUpdate = true;
            var controls = GetControls().Controls;
            if (!isBacnetModule)
            {
                switch (pageId)
                {
                    case 0:
                        {
                            for (byte x = 0; x < noOfDO; ++x)
                            {
                                // Both bitmasks are refreshed only while Idle, so a click on an
                                // output button survives until the Changed word has gone to the
                                // device.
                                if (registers["DIGITAL_OUTPUT"].status == RegisterStatus.Idle)
                                {
                                    (controls.Find(string.Format("DO{0}State", x), true)[0] as CheckBox).Checked = Convert.ToBoolean(((ushort)registers["DIGITAL_OUTPUT"].value) & (1 << x));
                                }
                                if (registers["DIGITAL_OUTPUT_STATEONPOWERUP"].status == RegisterStatus.Idle)
                                {
                                    (controls.Find(string.Format("DO{0}DefState", x), true)[0] as CheckBox).Checked = Convert.ToBoolean(((ushort)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value) & (1 << x));
                                }
                                (controls.Find(string.Format("DO{0}HandState", x), true)[0] as HandLabel).setState((ushort)((((ushort)registers["OUTPUT_HAND_STATUS"].value) & (0x3 << (x * 2))) >> (x * 2)));

                            }

                            if(registers[string.Format("WATCHDOG_TIME_CFG")].status == RegisterStatus.Idle)
                            {
                                (controls.Find("watchdog", true)[0] as TextBox).Text = ((ushort)registers["WATCHDOG_TIME_CFG"].value).ToString();
                            }
                        }
                        break;
                    case 1:
                        {
                            // Unlike the page-by-page version there is no null check, so
                            // MODULE_TYPE_VERSION must already hold a value.
                            var fwVersion = (((ushort)registers["MODULE_TYPE_VERSION"].value) & 0xFF00) >> 8;
                            (controls.Find(string.Format("FirmwareVersion"), true)[0] as Label).Text = string.Format("{0}.{1}", fwVersion / 10, fwVersion % 10);
                            var fwVer = new Version(string.Format("{0}.{1}", fwVersion / 10, fwVersion % 10));

                            if (registers["CFG_DIP_SWITCH"].value != null)
                            {
                                var dipSwitch = (((ushort)registers["CFG_DIP_SWITCH"].value));

                                int tmp = dipSwitch & 0x0007;
                                switch (tmp)
                                {
                                    case 1:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "19200 baud";
                                        break;
                                    case 2:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "4800 baud";
                                        break;
                                    case 3:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "57600 baud";
                                        break;
                                    case 4:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "76800 baud";
                                        break;
                                    case 5:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "38400 baud";
                                        break;
                                    case 6:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "9600 baud";
                                        break;
                                    case 7:
                                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "115200 baud";
                                        break;
                                    default:
                                        TextBox tbActualBaudrateInner = (controls.Find("actualBaudrate", true)[0] as TextBox);
                                        int valueInner = (((ushort)registers["USER_BAUDRATE"].value)) * 10;
                                        tbActualBaudrateInner.Text = valueInner.ToString() + " baud";
                                        break;
                                }

                                // Same protocol decoding as above, except that code 3 always shows
                                // "BACnet SLAVE", even on IP modules.
                                isBacNetSlave = false;
                                var ptype = "";
                                tmp = (dipSwitch >> 3) & 0x0003;
                                switch (tmp)
                                {
                                    case 0:
                                        ptype = "Modbus RTU";
                                        break;
                                    case 1:
                                        ptype = "BACnet";
                                        break;
                                    case 2:
                                        ptype = "Modbus ASCII";
                                        break;
                                    case 3:
                                        ptype = "BACnet SLAVE";
                                        isBacNetSlave = true;
                                        break;
                                    default:
                                        ptype = "Unknown";
                                        break;
                                }
                                (controls.Find("ProtocolType", true)[0] as TextBox).Text = ptype;

                                // Biasing follows STOP_BITS only while that register is Idle, so a
                                // pending edit of either control is not undone.
                                if (isIpModule && (registers["STOP_BITS"].status == RegisterStatus.Idle))
                                {
                                    if (fwVer >= new Version("6.0"))
                                    {
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = ((((ushort)registers["STOP_BITS"].value)) & 0x100) == 0x100;
                                    }
                                    else
                                    {
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                    }
                                }

                                if (ptype.Contains("Modbus"))
                                {
                                    (controls.Find("stopbits", true)[0] as ComboBox).Enabled = true;
                                    (controls.Find("databits", true)[0] as ComboBox).Enabled = true;
                                    (controls.Find("parity", true)[0] as ComboBox).Enabled = true;
                                    (controls.Find("response", true)[0] as TextBox).Enabled = true;

                                    // Each serial field is refreshed only while its own register
                                    // is Idle, using the same decoding as
                                    // updateControlsPageByPage.
                                    if (registers["STOP_BITS"].status == RegisterStatus.Idle)
                                    {
                                        switch (((ushort)registers["STOP_BITS"].value) - 1)
                                        {
                                            case 0:
                                            case 1:
                                                (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex = (ushort)registers["STOP_BITS"].value - 1;
                                                break;
                                            case 0x100:
                                                (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex = 0;
                                                break;
                                            case 0x101:
                                                (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex = 1;
                                                break;
                                        }
                                    }
                                    if (registers["DATA_BITS"].status == RegisterStatus.Idle)
                                    {
                                        (controls.Find("databits", true)[0] as ComboBox).SelectedIndex = (ushort)registers["DATA_BITS"].value - 7;
                                    }
                                    if (registers["PARITY_BITS"].status == RegisterStatus.Idle)
                                    {
                                        (controls.Find("parity", true)[0] as ComboBox).SelectedIndex = (ushort)registers["PARITY_BITS"].value;
                                    }
                                    if (registers["RESPONSE_DELAY"].status == RegisterStatus.Idle)
                                    {
                                        (controls.Find("response", true)[0] as TextBox).Text = ((ushort)registers["RESPONSE_DELAY"].value).ToString();
                                    }
                                }
                                else
                                {
                                    (controls.Find("stopbits", true)[0] as ComboBox).Enabled = false;
                                    (controls.Find("databits", true)[0] as ComboBox).Enabled = false;
                                    (controls.Find("parity", true)[0] as ComboBox).Enabled = false;
                                    (controls.Find("response", true)[0] as TextBox).Enabled = false;
                                    (controls.Find("stopbits", true)[0] as ComboBox).Text = "1";
                                    (controls.Find("databits", true)[0] as ComboBox).Text = "8";
                                    (controls.Find("parity", true)[0] as ComboBox).Text = "None";
                                    (controls.Find("response", true)[0] as TextBox).Text = "0";
                                }
                            }
                            else
                            {
                                TextBox tbActualBaudrate = (controls.Find("actualBaudrate", true)[0] as TextBox);
                                int value = (((ushort)registers["USER_BAUDRATE"].value)) * 10;
                                tbActualBaudrate.Text = value.ToString() + " baud";
                            }
                            // The BACnet ID and MAC Address boxes exist only in the non-IP layout.
                            // The ID is refreshed only when both halves are Idle, so a
                            // half-written pair is never shown.
                            if (!isIpModule)
                            {
                                if (registers[string.Format("BACNET_DEVICE_ID_LO")].status == RegisterStatus.Idle && registers[string.Format("BACNET_DEVICE_ID_HI")].status == RegisterStatus.Idle)
                                {
                                    var tmp = (((uint)(ushort)registers[string.Format("BACNET_DEVICE_ID_HI")].value) << 16) + (ushort)registers[string.Format("BACNET_DEVICE_ID_LO")].value;
                                    if (tmp == 0xFFFFFFFF)
                                    {
                                        if (isBacNetSlave)
                                        {
                                            TextBox tbBacnetId = (controls.Find(string.Format("BacnetId"), true)[0] as TextBox);
                                            int value = 826128 + ((ushort)registers[string.Format("ADDR_DIP_SWITCH")].value);
                                            tbBacnetId.Text = value.ToString();
                                        }
                                        else
                                        {
                                            TextBox tbBacnetId = (controls.Find(string.Format("BacnetId"), true)[0] as TextBox);
                                            int value = 826000 + ((ushort)registers[string.Format("ADDR_DIP_SWITCH")].value);
                                            tbBacnetId.Text = value.ToString();
                                        }
                                    }
                                    else
                                    {
                                        (controls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = tmp.ToString();
                                    }
                                }
                                (controls.Find(string.Format("ModbusAddress"), true)[0] as TextBox).Text = ((ushort)registers[string.Format("ADDR_DIP_SWITCH")].value).ToString();
                            }
                            // The box shows the stored baud/10 value. Its TextChanged handler then
                            // updates the label to the ×10 rate.
                            if (registers["USER_BAUDRATE"].status == RegisterStatus.Idle)
                            {
                                (controls.Find(string.Format("baudrate"), true)[0] as TextBox).Text = ((ushort)registers["USER_BAUDRATE"].value).ToString();
                            }
                            if (registers[string.Format("WATCHDOG_TIME_CFG")].status == RegisterStatus.Idle)
                            {
                                (controls.Find(string.Format("watchdog"), true)[0] as TextBox).Text = ((ushort)registers["WATCHDOG_TIME_CFG"].value).ToString();
                            }
                            // Same hardware-version gate and tens.units format as
                            // updateControlsPageByPage.
                            if (fwVer >= new Version("5.6"))
                            {
                                var version = (((ushort)registers["HARDWARE_VERSION"].value));
                                (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = string.Format("{0}.{1}", version / 10, version % 10);
                            }
                            else
                            {
                                (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                            }
                            (controls.Find(string.Format("RECEIVED_FRAMES_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[string.Format("RECEIVED_FRAMES_COUNTER")].value).ToString();
                            (controls.Find(string.Format("ERROR_FRAMES_COUNTER"), true)[0] as TextBox).Text = ((uint)registers["ERROR_FRAMES_COUNTER"].value).ToString();
                            (controls.Find(string.Format("TRANSMITTED_FRAME_COUNTER"), true)[0] as TextBox).Text = ((uint)registers["TRANSMITTED_FRAME_COUNTER"].value).ToString();
                            // Uptime rebuilt from HI << 16 plus LO, as in
                            // updateControlsPageByPage.
                            TimeSpan ts = TimeSpan.FromSeconds((uint)((((ushort)registers["LIVE_TIME_HI"].value) << 16) + ((ushort)registers["LIVE_TIME_LO"].value)));
                            (controls.Find(string.Format("LIVE_TIME"), true)[0] as TextBox).Text = ts.CustomTimeSpan();

                            // Passes the parsed firmware version, the threshold "5.0" and the
                            // control collection to the shared helper, as the page-by-page update
                            // does.
                            CheckIfModbusErrorsEnabled(fwVer, "5.0", controls);
                        }
                        break;
                }
            }
            else //BACnet module
            {
                // BACnet branch. Firmware version is parsed inside page 1 only, so page 0
                // refreshes do not depend on FIRMWARE-VERSION.
                switch (pageId)
                {
                    case 0:
                        {
                            for (byte x = 0; x < noOfDO; ++x)
                            {
                                // Each output's DOn and DOn_DEFAULT registers are checked
                                // separately, so an edit on one output does not hold back the
                                // refresh of the others.
                                if (registers[string.Format("DO{0}", (x + 1))].status == RegisterStatus.Idle)
                                {
                                    (controls.Find(string.Format("DO{0}State", x), true)[0] as CheckBox).Checked = (registers[string.Format("DO{0}", (x + 1))].value.ToString() == "0") ? false : true;
                                }
                                if (registers[string.Format("DO{0}_DEFAULT", (x + 1))].status == RegisterStatus.Idle)
                                {
                                    (controls.Find(string.Format("DO{0}DefState", x), true)[0] as CheckBox).Checked = (registers[string.Format("DO{0}_DEFAULT", (x + 1))].value.ToString() == "0") ? false : true;
                                }
                                // Hand status is always refreshed, using the value minus one as in
                                // updateControlsPageByPage.
                                ushort value = Convert.ToUInt16(registers[string.Format("DO-{0}_HAND_STATUS", (x + 1))].value.ToString());
                                --value;
                                (controls.Find(string.Format("DO{0}HandState", x), true)[0] as HandLabel).setState(value);
                            }
                            if(registers[string.Format("WATCHDOG_TIME_CFG")].status == RegisterStatus.Idle)
                            {
                                (controls.Find(string.Format("watchdog"), true)[0] as TextBox).Text = registers[string.Format("WATCHDOG_TIME_CFG")].value.ToString();
                            }
                        }
                        break;
                    case 1:
                        {
                            // Same 5.6 gate as updateControlsPageByPage. Only USER_BAUDRATE and
                            // the network fields wait for Idle; read-only values are overwritten
                            // on every call.
                            if (new Version(registers["FIRMWARE-VERSION"].value.ToString()) >= new Version("5.6"))
                            {
                                (controls.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("baudrateBacnet", true)[0] as TextBox).Text = registers["BAUDRATE"].value.ToString();
                                if (registers["USER_BAUDRATE"].status == RegisterStatus.Idle)
                                {
                                    (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                                }
                                (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers["HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.');

                                if (!isIpModule)
                                {
                                    (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["VALID_FRAMES"].value.ToString();
                                    (controls.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = registers["VALID_FRAMES_NOT_FOR_US"].value.ToString();
                                    (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["ERROR_FRAMES"].value.ToString();
                                    (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                                }
                                else
                                {
                                    (controls.Find("IP", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("MASK", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("GATEWAY", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = false;
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;

                                    // DHCP controls are read before the network boxes, on every
                                    // refresh of an IP device.
                                    ReadDHCPControls();
                                    if (registers["IP"].status == RegisterStatus.Idle)
                                        (controls.Find("IP", true)[0] as TextBox).Text = registers["IP"].value.ToString();

                                    if (registers["MASK"].status == RegisterStatus.Idle)
                                        (controls.Find("MASK", true)[0] as TextBox).Text = registers["MASK"].value.ToString();

                                    if (registers["GATEWAY"].status == RegisterStatus.Idle)
                                        (controls.Find("GATEWAY", true)[0] as TextBox).Text = registers["GATEWAY"].value.ToString();

                                    if (registers["HTTP_PORT"].status == RegisterStatus.Idle)
                                        (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = registers["HTTP_PORT"].value.ToString();

                                    if (registers["UDP_PORT"].status == RegisterStatus.Idle)
                                        (controls.Find("UDP_PORT", true)[0] as TextBox).Text = registers["UDP_PORT"].value.ToString();

                                    if (registers["RS485_BIASING"].status == RegisterStatus.Idle)
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = (registers["RS485_BIASING"].value.ToString().ToLower().Equals("true")) ? true : false;

                                    // As in updateControlsPageByPage, the special network
                                    // registers are reset to whatever the boxes now show,
                                    // including text still being edited in a Blocked field.
                                    Reg reg1 = bacnetSpecialRegisters["IP"];
                                    reg1.value = (controls.Find("IP", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["IP"] = reg1;
                                    reg1 = bacnetSpecialRegisters["SN"];
                                    reg1.value = (controls.Find("MASK", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["SN"] = reg1;
                                    reg1 = bacnetSpecialRegisters["GW"];
                                    reg1.value = (controls.Find("GATEWAY", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["GW"] = reg1;
                                    reg1 = bacnetSpecialRegisters["HP"];
                                    reg1.value = (controls.Find("HTTP_PORT", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["HP"] = reg1;
                                    reg1 = bacnetSpecialRegisters["BP"];
                                    reg1.value = (controls.Find("UDP_PORT", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["BP"] = reg1;
                                    reg1 = bacnetSpecialRegisters["IP"];
                                    reg1.value = (controls.Find("IP", true)[0] as TextBox).Text;
                                    bacnetSpecialRegisters["IP"] = reg1;
                                }
                            }
                            else
                            {
                                (controls.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("baudrateBacnet", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                                if (!isIpModule)
                                {
                                    (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                }
                                else
                                {
                                    (controls.Find("IP", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("MASK", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("GATEWAY", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = true;
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                    (controls.Find("IP", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("MASK", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("GATEWAY", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("UDP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                }
                            }
                            // Uptime and firmware text are refreshed for every firmware version,
                            // outside the 5.6 gate.
                            TimeSpan ts = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value));
                            (controls.Find(string.Format("LIVE_TIME"), true)[0] as TextBox).Text = ts.CustomTimeSpan();
                            (controls.Find(string.Format("FirmwareVersion"), true)[0] as Label).Text = registers["FIRMWARE-VERSION"].value.ToString();
                        }
                        break;
                }
            }
            // Lowered at the end so handlers fired by the writes above store nothing.
            silentUpdate = false;
        }

        /// <summary>
        /// Copies the Modbus controls into the register map, for example before a save or write.
        /// Values change but statuses do not. The BACnet layout stores edits through its handlers
        /// instead, so it has no branch here.
        /// </summary>
        protected override void readControls()
        {
            if (!isBacnetModule)
            {

                var controls = GetControls().Controls;

                ushort digitalOutputs = 0, defDigitalOutputs = 0;

                // Rebuilds both bitmasks from the buttons: outputs 2 and 3 on give (1 << 1) | (1
                // << 2) = 6.
                for (byte x = 0; x < noOfDO; ++x)
                {
                    if ((controls.Find(string.Format("DO{0}State", x), true)[0] as CheckBox).Checked)
                        digitalOutputs |= (ushort)(1 << x);

                    if ((controls.Find(string.Format("DO{0}DefState", x), true)[0] as CheckBox).Checked)
                        defDigitalOutputs |= (ushort)(1 << x);
                }

                Reg reg;
                reg = registers["DIGITAL_OUTPUT"];
                reg.value = digitalOutputs;
                registers["DIGITAL_OUTPUT"] = reg;
                reg = registers["DIGITAL_OUTPUT_STATEONPOWERUP"];
                reg.value = defDigitalOutputs;
                registers["DIGITAL_OUTPUT_STATEONPOWERUP"] = reg;

                TextBox tbUserBaudrate = (controls.Find("baudrate", true)[0] as TextBox);
                reg = registers["USER_BAUDRATE"];
                ushort usrBaud = 0;
                // Text that is not a ushort stores 0, as the box does not parse it elsewhere here.
                ushort.TryParse(tbUserBaudrate.Text, out usrBaud);
                reg.value = usrBaud;
                registers["USER_BAUDRATE"] = reg;

                ComboBox cbStopbits = (controls.Find("stopbits", true)[0] as ComboBox);
                reg = registers["STOP_BITS"];
                // Stop bits come from the index: index 1 gives 2. On IP modules a checked biasing
                // box adds 0x0100, giving 0x0102.
                reg.value = (ushort)(cbStopbits.SelectedIndex + 1);
                if (isIpModule)
                {
                    bool biasing = (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked;

                    if (biasing)
                    {
                        reg.value = (ushort)reg.value | 0x0100;
                    }
                }
                registers["STOP_BITS"] = reg;

                ComboBox cbDatabits = (controls.Find("databits", true)[0] as ComboBox);
                reg = registers["DATA_BITS"];
                // Stored as index + 7, and parity as the index itself, matching the decoding in
                // the update methods.
                reg.value = cbDatabits.SelectedIndex + 7;
                registers["DATA_BITS"] = reg;

                ComboBox cbParity = (controls.Find("parity", true)[0] as ComboBox);
                reg = registers["PARITY_BITS"];
                reg.value = cbParity.SelectedIndex;
                registers["PARITY_BITS"] = reg;

                TextBox tbResponse = (controls.Find("response", true)[0] as TextBox);
                reg = registers["RESPONSE_DELAY"];
                ushort response = 0;  //value cannot be smaller than 0
                ushort.TryParse(tbResponse.Text, out response);
                reg.value = response;
                registers["RESPONSE_DELAY"] = reg;

                TextBox tbWd = (controls.Find("watchdog", true)[0] as TextBox);
                reg = registers["WATCHDOG_TIME_CFG"];
                ushort wdVal = 0;  //value cannot be smaller than 0
                ushort.TryParse(tbWd.Text, out wdVal);
                reg.value = wdVal;
                registers["WATCHDOG_TIME_CFG"] = reg;
            }
        }

        /// <summary>
        /// Shows register values loaded from a file and converts between layouts when the file came
        /// from the other kind of device. A Modbus module reading a BACnet file rebuilds bitmasks
        /// and divides the baud rate by 10. A BACnet module reading a Modbus file unpacks bitmasks
        /// and multiplies it by 10. Converted registers are marked Changed so they will be written.
        /// </summary>
        protected override void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page)
        {
            silentUpdate = true;
            var controls = GetControls().Controls;
            if (!isBacnetModule)
            {
                switch (page)
                {
                    case 0:
                        {
                            // A file not from a Modbus device carries per-output DOn values
                            // instead of bitmasks. These are folded into DIGITAL_OUTPUT and
                            // DIGITAL_OUTPUT_STATEONPOWERUP before the buttons are set from them.
                            if (!fileLoadedFromModbusDevice)
                            {
                                ushort digitalOutputs = 0, defDigitalOutputs = 0;
                                for (byte x = 1; x <= noOfDO; ++x)
                                {
                                    // Only a value of exactly 1 sets the bit: DO1 = 1, DO2 = 0,
                                    // DO3 = 1, DO4 = 0 gives 0b0101 = 5.
                                    if (Convert.ToUInt16(registers[string.Format("DO{0}", x)].value) == 1)
                                        digitalOutputs |= (ushort)(1 << (x - 1));

                                    if (Convert.ToUInt16(registers[string.Format("DO{0}_DEFAULT", x)].value) == 1)
                                        defDigitalOutputs |= (ushort)(1 << (x - 1));
                                }
                                Reg reg;
                                reg = registers["DIGITAL_OUTPUT"];
                                reg.value = digitalOutputs;
                                reg.status = RegisterStatus.Changed;
                                registers["DIGITAL_OUTPUT"] = reg;
                                reg = registers["DIGITAL_OUTPUT_STATEONPOWERUP"];
                                reg.value = defDigitalOutputs;
                                reg.status = RegisterStatus.Changed;
                                registers["DIGITAL_OUTPUT_STATEONPOWERUP"] = reg;
                            }
                            // Both the Modbus and the converted path end here, so the buttons
                            // always reflect the two bitmask registers.
                            for (byte x = 0; x < noOfDO; ++x)
                            {
                                (controls.Find(string.Format("DO{0}State", x), true)[0] as CheckBox).Checked = Convert.ToBoolean((Convert.ToUInt16(registers["DIGITAL_OUTPUT"].value.ToString())) & (1 << x));
                                (controls.Find(string.Format("DO{0}DefState", x), true)[0] as CheckBox).Checked = Convert.ToBoolean((Convert.ToUInt16(registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value.ToString())) & (1 << x));
                            }
                            (controls.Find(string.Format("watchdog"), true)[0] as TextBox).Text = (Convert.ToUInt16(registers[string.Format("WATCHDOG_TIME_CFG")].value)).ToString();
                        }
                        return;
                    case 1:
                        {
                            // A Modbus file carries serial framing, so the fields are enabled and
                            // filled. Masking STOP_BITS with 0x00FF drops the biasing flag first:
                            // 0x0102 gives 2 and selects index 1. Files from other devices disable
                            // the fields and show the defaults, including BACnet ID 826000.
                            if (fileLoadedFromModbusDevice)
                            {
                                (controls.Find(string.Format("stopbits"), true)[0] as ComboBox).Enabled = true;
                                (controls.Find(string.Format("databits"), true)[0] as ComboBox).Enabled = true;
                                (controls.Find(string.Format("parity"), true)[0] as ComboBox).Enabled = true;
                                (controls.Find(string.Format("response"), true)[0] as TextBox).Enabled = true;
                                (controls.Find(string.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = (Convert.ToUInt16(registers[string.Format("STOP_BITS")].value.ToString()) & 0x00FF) - 1;
                                (controls.Find(string.Format("databits"), true)[0] as ComboBox).SelectedIndex = (Convert.ToUInt16(registers[string.Format("DATA_BITS")].value.ToString())) - 7;
                                (controls.Find(string.Format("parity"), true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers[string.Format("PARITY_BITS")].value.ToString());
                                (controls.Find(string.Format("response"), true)[0] as TextBox).Text = (registers[string.Format("RESPONSE_DELAY")].value.ToString());

                                // Same 32-bit rebuild and 0xFFFFFFFF default rule as the update
                                // methods, but via Convert.ToUInt16, which accepts values read
                                // back from a file as other numeric or text types.
                                var tmp = (((uint)Convert.ToUInt16(registers[string.Format("BACNET_DEVICE_ID_HI")].value)) << 16) + Convert.ToUInt16(registers[string.Format("BACNET_DEVICE_ID_LO")].value);
                                if (tmp == 0xFFFFFFFF)
                                {
                                    if (isBacNetSlave && !isIpModule)
                                    {
                                        TextBox tbBacnetId = (controls.Find(string.Format("BacnetId"), true)[0] as TextBox);
                                        int value = 826128 + Convert.ToUInt16(registers[string.Format("ADDR_DIP_SWITCH")].value.ToString());
                                        tbBacnetId.Text = value.ToString();
                                    }
                                    else
                                    {
                                        TextBox tbBacnetId = (controls.Find(string.Format("BacnetId"), true)[0] as TextBox);
                                        int value = (isBacNetSlave ? 826126 : 826000) + Convert.ToUInt16(registers[string.Format("ADDR_DIP_SWITCH")].value.ToString());
                                        tbBacnetId.Text = value.ToString();
                                    }
                                }
                                else
                                {
                                    (controls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = tmp.ToString();
                                }
                            }
                            else
                            {
                                (controls.Find(string.Format("stopbits"), true)[0] as ComboBox).Enabled = false;
                                (controls.Find(string.Format("databits"), true)[0] as ComboBox).Enabled = false;
                                (controls.Find(string.Format("parity"), true)[0] as ComboBox).Enabled = false;
                                (controls.Find(string.Format("response"), true)[0] as TextBox).Enabled = false;
                                (controls.Find(string.Format("stopbits"), true)[0] as ComboBox).Text = "1";
                                (controls.Find(string.Format("databits"), true)[0] as ComboBox).Text = "8";
                                (controls.Find(string.Format("parity"), true)[0] as ComboBox).Text = "None";
                                (controls.Find(string.Format("response"), true)[0] as TextBox).Text = "0";
                                (controls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = "826000";
                            }

                            // A file not from a Modbus device holds the full baud rate. Dividing
                            // by 10 gives the Modbus form: 9600 becomes 960, which is stored as
                            // Changed and shown in the box.
                            int baudrateDividedBy10 = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                            if (!fileLoadedFromModbusDevice)
                            {
                                baudrateDividedBy10 /= 10;
                                Reg reg = registers["USER_BAUDRATE"];
                                reg.value = baudrateDividedBy10;
                                reg.status = RegisterStatus.Changed;
                                registers["USER_BAUDRATE"] = reg;
                            }

                            (controls.Find(string.Format("baudrate"), true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                        }
                        return;
                    case 2:
                        // The third page exists only for IP modules. Each special register with a
                        // value fills the control of the same name, skipping keys starting with
                        // "UCI" or "ACI". A checkbox is checked when the stored text equals
                        // SwitchOnValue for that key.
                        if (isIpModule)
                        {
                            foreach (string key in specialRegisters.Keys)
                            {
                                if (specialRegisters[key].value != null && !key.StartsWith("UCI") && !key.StartsWith("ACI"))
                                {
                                    if ((controls.Find(key, true)[0] as TextBox) != null)
                                        (controls.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                                    else if ((controls.Find(key, true)[0] as CheckBox) != null)
                                        (controls.Find(key, true)[0] as CheckBox).Checked = (specialRegisters[key].value.ToString().Equals(SwitchOnValue(key))) ? true : false;
                                }
                            }

                            // Files from non-Modbus devices carry no values for these three
                            // fields, so fixed values are written into them: 502 for MP and 1000
                            // for CT and RT.
                            if (!fileLoadedFromModbusDevice)
                            {
                                if ((controls.Find("MP", true)[0] as TextBox) != null)
                                    (controls.Find("MP", true)[0] as TextBox).Text = "502";
                                if ((controls.Find("CT", true)[0] as TextBox) != null)
                                    (controls.Find("CT", true)[0] as TextBox).Text = "1000";
                                if ((controls.Find("RT", true)[0] as TextBox) != null)
                                    (controls.Find("RT", true)[0] as TextBox).Text = "1000";
                            }
                        }
                        return;
                }
            }
            else //BACnet module
            {
                // BACnet branch of the file load. Each page returns as soon as its controls are
                // filled.
                switch (page)
                {
                    case 0:
                        {
                            for (byte x = 0; x < noOfDO; ++x)
                            {
                                // A Modbus file carries bitmasks, which are split into one 0/1
                                // register per output and marked Changed: DIGITAL_OUTPUT = 5 gives
                                // DO1 = 1, DO2 = 0, DO3 = 1 and DO4 = 0.
                                if (fileLoadedFromModbusDevice)
                                {
                                    Reg reg1 = registers[string.Format("DO{0}", x + 1)];
                                    reg1.value = ((int)registers["DIGITAL_OUTPUT"].value & (1 << x)) == (1 << x) ? 1 : 0;
                                    reg1.status = RegisterStatus.Changed;
                                    registers[string.Format("DO{0}", x + 1)] = reg1;
                                    reg1 = registers[string.Format("DO{0}_DEFAULT", x + 1)];
                                    reg1.value = ((int)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value & (1 << x)) == (1 << x) ? 1 : 0;
                                    reg1.status = RegisterStatus.Changed;
                                    registers[string.Format("DO{0}_DEFAULT", x + 1)] = reg1;
                                }
                                (controls.Find(string.Format("DO{0}State", x), true)[0] as CheckBox).Checked = (registers[string.Format("DO{0}", x + 1)].value.ToString() == "0") ? false : true;
                                (controls.Find(string.Format("DO{0}DefState", x), true)[0] as CheckBox).Checked = (registers[string.Format("DO{0}_DEFAULT", x + 1)].value.ToString() == "0") ? false : true;
                            }
                            (controls.Find(string.Format("watchdog"), true)[0] as TextBox).Text = registers["WATCHDOG_TIME_CFG"].value.ToString();
                        }
                        return;
                    case 1:
                        {
                            // A Modbus file holds baud/10, so it is multiplied up: 960 becomes
                            // 9600 and is stored as Changed. A BACnet file's value is shown
                            // unchanged.
                            int baudrateDividedBy10 = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                            if (fileLoadedFromModbusDevice)
                            {
                                baudrateDividedBy10 *= 10;
                                Reg reg1 = registers["USER_BAUDRATE"];
                                reg1.value = baudrateDividedBy10;
                                reg1.status = RegisterStatus.Changed;
                                registers["USER_BAUDRATE"] = reg1;
                            }
                            (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = baudrateDividedBy10.ToString();
                            // For IP devices the loaded special network registers are copied into
                            // the writable IP, MASK, GATEWAY, HTTP_PORT and UDP_PORT registers as
                            // Changed, then shown in the boxes of the same names.
                            if (isIpModule)
                            {
                                Reg reg = registers["IP"];
                                reg.value = bacnetSpecialRegisters["IP"].value.ToString();
                                reg.status = RegisterStatus.Changed;
                                registers["IP"] = reg;
                                reg = registers["MASK"];
                                reg.value = bacnetSpecialRegisters["SN"].value.ToString();
                                reg.status = RegisterStatus.Changed;
                                registers["MASK"] = reg;
                                reg = registers["GATEWAY"];
                                reg.value = bacnetSpecialRegisters["GW"].value.ToString();
                                reg.status = RegisterStatus.Changed;
                                registers["GATEWAY"] = reg;
                                reg = registers["HTTP_PORT"];
                                reg.value = bacnetSpecialRegisters["HP"].value.ToString();
                                reg.status = RegisterStatus.Changed;
                                registers["HTTP_PORT"] = reg;
                                reg = registers["UDP_PORT"];
                                reg.value = bacnetSpecialRegisters["BP"].value.ToString();
                                reg.status = RegisterStatus.Changed;
                                registers["UDP_PORT"] = reg;

                                (controls.Find("IP", true)[0] as TextBox).Text = bacnetSpecialRegisters["IP"].value.ToString();
                                (controls.Find("MASK", true)[0] as TextBox).Text = bacnetSpecialRegisters["SN"].value.ToString();
                                (controls.Find("GATEWAY", true)[0] as TextBox).Text = bacnetSpecialRegisters["GW"].value.ToString();
                                (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["HP"].value.ToString();
                                (controls.Find("UDP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["BP"].value.ToString();
                            }
                        }
                        return;
                }
            }
            silentUpdate = false;
        }
    }
}
