/*
 * Builds the configuration view for a 24-input counter module and moves values between its
 * register map and WinForms controls. A constructor first fills the registers dictionary. For a
 * BACnet connection the entries are object/property pairs; otherwise they are page/address pairs.
 * CreateControls then builds two tabs whose index doubles as the register page. ShowPage copies
 * register values into controls with silentUpdate raised, so control event handlers ignore those
 * changes. readControls and the handlers push edited values back through SetValue or by marking a
 * Reg as Changed, and controls and registers are paired by name through format strings and
 * Controls.Find.
 */
using MixConfigurator.Classes;
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;
using SFAR.LED;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.BACnet;
using System.Windows.Forms;

namespace MixConfigurator.Modules.IOModules.MIXModules
{
    /// <summary>
    /// eldaLio-B-24I: 24 digital inputs with counters.
    /// Pages: 0 inputs, 1 communication / device information (2 = IP configuration of ModuleMAX24IP).
    /// Inputs 1-16 use the registers of Module8I (DIGITAL_INPUT 15, COUNTER_RESET_FLAG 21), inputs 17-24 the *_HI registers.
    /// </summary>
    public class ModuleMAX24I : Module
    {
        /// <summary>
        /// Set from bits 3-4 of CFG_DIP_SWITCH whenever ShowCommunication runs. It picks 826128
        /// instead of 826000 as the base of the default BACnet ID, so it only reflects the device
        /// after the communication page has been read.
        /// </summary>
        protected bool isBacNetSlave;
        /// <summary>
        /// Must be set before createRegisters or createBacnetObjects runs. It moves the BACnet ID
        /// registers to page 2 and adds the network registers and controls.
        /// </summary>
        protected bool isIpModule;
        /// <summary>
        /// True only through the BacnetClient constructor. It switches register creation, the
        /// communication tab layout, counter reset handling and readControls to their BACnet paths.
        /// </summary>
        protected bool isBacnetModule;
        /// <summary>
        /// Device instance used by every OBJECT_DEVICE property register. It is taken from the
        /// BacNode before createBacnetObjects reads it.
        /// </summary>
        protected uint bacnetId;
        /// <summary>
        /// Sizes the counter registers, the table rows and the reset bits. CollectBits packs the
        /// reset buttons into one uint, so this bit scheme covers at most 32 inputs.
        /// </summary>
        protected int noOfDI = 24;
        internal string oldValue = string.Empty;

        /// <summary>
        /// Serves both as the register page of the communication registers and as the tab index of
        /// the communication tab, which is how ShowPage's case label lines up with the selected
        /// tab.
        /// </summary>
        private const int commPage = 1;

        /// <summary>Protocol selected by the DIP switch: bits 3-4 of CFG_PROTOCOL_TYPE (3 = BACnet slave).</summary>
        protected enum ProtocolUsed
        {
            ModbusRTU = 0,
            BACnet = 1,
            ModbusASCII = 2
        }

        public ModuleMAX24I(byte addr, Modbus mb)
            : base(addr, mb)
        {
            createRegisters();
            CreateControls();
        }

        public ModuleMAX24I(byte addr, TCP tcp)
            : base(addr, tcp)
        {
            createRegisters();
            CreateControls();
        }

        public ModuleMAX24I(USB usb)
            : base(usb)
        {
            createRegisters();
            CreateControls();
        }

        public ModuleMAX24I(USB usb, bool ipModule = false)
            : base(usb)
        {
            // Assigned before createRegisters because that method reads it to choose the page of
            // the BACnet ID registers.
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>MIX-family shape (inputs, extended analogue outputs, IP): the 24I has no analogue outputs, so exAO changes nothing.</summary>
        public ModuleMAX24I(USB usb, int noDI, bool exAO, bool ipModule)
            : base(usb)
        {
            // Must be in place before createRegisters and CreateControls, since the counter
            // registers, table rows and reset bits are all sized from it.
            noOfDI = noDI;
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        public ModuleMAX24I(byte addr, TCP tcp, bool ipModule = false)
            : base(addr, tcp)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        public ModuleMAX24I(BacNode type, BacnetClient comm, bool ipModule = false)
            : base(type, comm)
        {
            isIpModule = ipModule;
            isBacnetModule = true;
            // Assigned before createBacnetObjects, which uses it in each device-object property
            // register.
            bacnetId = type.device_id;
            createBacnetObjects();
            CreateControls();
        }

        public static byte getId()
        {
            return 89;
        }

        public override string getName()
        {
            return "24I";
        }

        public static string getStaticString()
        {
            return "24I";
        }

        protected void createRegisters()
        {
            registers.Add("DIGITAL_INPUT", new Reg(0, 15, RegisterSize.u16, RegisterType.RO));
            registers.Add("DIGITAL_INPUT_HI", new Reg(0, 16, RegisterSize.u16, RegisterType.RO));
            // Address 20 holds the high half and 21 the low half. SetBits and readControls always
            // write the pair together, with inputs 1-16 in the register without the suffix.
            registers.Add("COUNTER_RESET_FLAG_HI", new Reg(0, 20, RegisterSize.u16, RegisterType.RW));
            registers.Add("COUNTER_RESET_FLAG", new Reg(0, 21, RegisterSize.u16, RegisterType.RW));
            // Each counter is u32 and takes two addresses, hence 22 + 2*i. DI1 sits at 22 and DI24
            // at 68, spanning 68-69.
            for (int i = 0; i < noOfDI; ++i)
                registers.Add(string.Format("DI{0}_COUNTER", i + 1), new Reg(0, 22 + 2 * i, RegisterSize.u32, RegisterType.RW));

            // ShowCommunication decodes the high byte as the firmware version. That version gates
            // the hardware version display, the biasing checkbox and the Modbus error option.
            registers.Add("MODULE_TYPE_VERSION", new Reg(commPage, 0, RegisterSize.u16, RegisterType.RO, (ushort)0));
            registers.Add("ADDR_DIP_SWITCH", new Reg(commPage, 1, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_DIP_SWITCH", new Reg(commPage, 2, RegisterSize.u16, RegisterType.RO));
            registers.Add("RECEIVED_FRAMES_COUNTER", new Reg(commPage, 3, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_FRAMES_COUNTER", new Reg(commPage, 5, RegisterSize.u32, RegisterType.RO));
            registers.Add("TRANSMITTED_FRAME_COUNTER", new Reg(commPage, 7, RegisterSize.u32, RegisterType.RO));
            // Uptime in seconds is split over two 16-bit registers, which ShowCommunication
            // combines as HI << 16 plus LO.
            registers.Add("LIVE_TIME_LO", new Reg(commPage, 0x0B, RegisterSize.u16, RegisterType.RO));
            registers.Add("LIVE_TIME_HI", new Reg(commPage, 0x0C, RegisterSize.u16, RegisterType.RO));
            registers.Add("HARDWARE_VERSION", new Reg(commPage, 129, RegisterSize.u16, RegisterType.RO));
            // Holds the rate divided by ten: the preview label and ShowCommunication both multiply
            // by 10, so 960 shows 9600 baud.
            registers.Add("USER_BAUDRATE", new Reg(commPage, 135, RegisterSize.u16, RegisterType.RW));
            // The low byte is the stop-bit count (1 or 2). On IP modules bit 8 (0x100) also
            // carries the RS485 biasing flag, so writes keep both parts.
            registers.Add("STOP_BITS", new Reg(commPage, 136, RegisterSize.u16, RegisterType.RW));
            registers.Add("DATA_BITS", new Reg(commPage, 137, RegisterSize.u16, RegisterType.RW));
            registers.Add("PARITY_BITS", new Reg(commPage, 138, RegisterSize.u16, RegisterType.RW));
            registers.Add("RESPONSE_DELAY", new Reg(commPage, 139, RegisterSize.u16, RegisterType.RW));
            specialRegisters.Add("CF", new SpecialReg(commPage));

            // On IP modules the BACnet ID and protocol/address registers sit on page 2 rather than
            // the communication page. ShowPage has no case for page 2, so this class does not copy
            // them into controls.
            int bacnetPage = isIpModule ? commPage + 1 : commPage;
            registers.Add("BACNET_DEVICE_ID_LO", new Reg(bacnetPage, 133, RegisterSize.u16, RegisterType.RW));
            registers.Add("BACNET_DEVICE_ID_HI", new Reg(bacnetPage, 134, RegisterSize.u16, RegisterType.RW));
            if (isIpModule)
            {
                registers.Add("ADDR_DIP_BACNET", new Reg(bacnetPage, 1, RegisterSize.u16, RegisterType.RO));
                registers.Add("CFG_PROTOCOL_TYPE", new Reg(bacnetPage, 2, RegisterSize.u16, RegisterType.RO));
                registers.Add("FREE_MODBUS_TCP_SOCKETS_COUNTER", new Reg(bacnetPage, 292, RegisterSize.u16, RegisterType.RO, null));
            }
        }

        protected void createBacnetObjects()
        {
            // BACnet instances are zero-based: DI1 maps to BINARY_INPUT 0 and ACCUMULATOR 0, and
            // DI24 to instance 23. The DIn_COUNTER keys match the Modbus ones, so the counter text
            // boxes use the same key in both modes.
            for (int i = 1; i <= noOfDI; ++i)
            {
                registers.Add(string.Format("DI{0}", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_INPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
                registers.Add(string.Format("DI{0}_COUNTER", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ACCUMULATOR, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
            }

            // These entries are placed on commPage so ShowBacnetInformation reads them for the
            // communication tab. BAUDRATE is read-only, while USER_BAUDRATE is writable.
            registers.Add("UP-TIME", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
            registers.Add("FIRMWARE-VERSION", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16));
            registers.Add("HARDWARE_VERSION", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HARDWARE_VERSION, RegisterType.RO, RegisterSize.u16));
            registers.Add("BAUDRATE", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_BAUDRATE, RegisterType.RO, RegisterSize.u32));
            registers.Add("USER_BAUDRATE", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_USER_BAUDRATE, RegisterType.RW, RegisterSize.u32));
            if (isIpModule)
            {
                registers.Add("IP", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_IP, RegisterType.RW, RegisterSize.str));
                registers.Add("MASK", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_SUBNET, RegisterType.RW, RegisterSize.str));
                registers.Add("GATEWAY", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_GATEWAY, RegisterType.RW, RegisterSize.str));
                registers.Add("HTTP_PORT", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HTTPPORT, RegisterType.RW, RegisterSize.u16));
                registers.Add("UDP_PORT", new Reg(commPage, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_UDPPORT, RegisterType.RW, RegisterSize.u16));
                // Each network setting also gets an entry here under a short code. readControls
                // fills these from the text boxes, mapping IP, SN, GW, HP and BP to IP, MASK,
                // GATEWAY, HTTP_PORT and UDP_PORT.
                bacnetSpecialRegisters.Add("IP", new Reg(true));
                bacnetSpecialRegisters.Add("SN", new Reg(true));
                bacnetSpecialRegisters.Add("GW", new Reg(true));
                bacnetSpecialRegisters.Add("HP", new Reg(true));
                bacnetSpecialRegisters.Add("BP", new Reg(true));
            }
        }

        protected void CreateControls()
        {
            CreatePanel();
            TabControl tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;
            // currentPage follows the selected tab, so tab 0 shows page 0 registers and tab 1
            // shows commPage. Inserting a tab in between would shift this mapping.
            tc.SelectedIndexChanged += (a, b) => { currentPage = tc.SelectedIndex; };

            TabPage tpDI = new FocusableTabPage();
            tpDI.Name = "tpDI";
            tpDI.Text = "Digital Inputs";
            tc.TabPages.Add(tpDI);
            // Four columns, with one header row plus one row per input.
            TableLayoutPanel tlpDI = NewTable("tlpDI", 4, 1 + noOfDI);
            string[] diHeads = { "Input Name", "Input State", "Counter", "Counter Reset" };
            for (int c = 0; c < diHeads.Length; ++c)
                AddLabel(tlpDI, diHeads[c], c, 0);
            for (int i = 0; i < noOfDI; ++i)
            {
                // DIName and the counter's register key use the one-based i+1. DIxState,
                // DIxCounter and DIxReset use the zero-based i, which ShowPage, readControls and
                // CollectBits also expect.
                AddLabel(tlpDI, string.Format("Input {0}", i + 1), 0, i + 1).Name = string.Format("DIName{0}", i + 1);
                LED led = new LED();
                led.Name = string.Format("DI{0}State", i);
                led.ColorOn = Color.LimeGreen;
                led.Anchor = AnchorStyles.None;
                tlpDI.Controls.Add(led, 1, i + 1);
                TextBox counter = BoundTextBox(tlpDI, string.Format("DI{0}Counter", i), string.Format("DI{0}_COUNTER", i + 1), 2, i + 1, true);
                CheckBox reset = OnOffButton(tlpDI, string.Format("DI{0}Reset", i), 3, i + 1);
                // Copies the loop variable so each handler keeps its own input index.
                int input = i;
                reset.CheckedChanged += (a, b) =>
                {
                    // ShowPage sets silentUpdate while it ticks these boxes from device values, so
                    // those programmatic changes are not written back.
                    if (silentUpdate)
                        return;
                    if (!isBacnetModule)
                    {
                        // Modbus path: rebuilds the whole flag word from every reset button, not
                        // just this one, and writes both halves. For example, buttons 0 and 17
                        // checked give 0x20001, so COUNTER_RESET_FLAG becomes 1 and
                        // COUNTER_RESET_FLAG_HI becomes 2.
                        SetBits("COUNTER_RESET_FLAG", "DI{0}Reset", noOfDI);
                    }
                    else if ((a as CheckBox).Checked)
                    {
                        // BACnet has no flag register. Checking a reset instead sets that input's
                        // accumulator to 0 and marks the Reg Changed; unchecking does nothing. The
                        // modified Reg is stored back into the dictionary under the same key.
                        string key = string.Format("DI{0}_COUNTER", input + 1);
                        Reg reg = registers[key];
                        reg.value = (uint)0;
                        reg.status = RegisterStatus.Changed;
                        registers[key] = reg;
                    }
                };
            }
            tpDI.Controls.Add(tlpDI);

            CreateCommunicationPage(tc);
            AddControl(tc);
        }

        /// <summary>RS485 configuration (Modbus) or device information (BACnet), statistics, information and the reload button.</summary>
        private void CreateCommunicationPage(TabControl tc)
        {
            TabPage tp = new FocusableTabPage();
            tp.Name = "tpCOMM";
            tp.Text = isBacnetModule ? "Device Information" : "RS485 Configuration";
            tc.TabPages.Add(tp);
            // Three columns: label, value, and a side column used for the baud text and the reload
            // info.
            TableLayoutPanel tlp = NewTable("tlpCOMM", 3, 24);
            tlp.Width = DeviceInformationWidth;
            int row = 0;

            if (!isBacnetModule)
            {
                AddTitle(tlp, "Communication Configuration", ref row);
                AddLabel(tlp, "Actual baud rate", 0, row);
                AddTextBox(tlp, "actualBaudrate", "0 baud", true, 1, row++);
                AddLabel(tlp, "User baudrate", 0, row);
                TextBox baudrate = BoundTextBox(tlp, "baudrate", "USER_BAUDRATE", 1, row, false);
                Label baudrateLbl = AddLabel(tlp, "0 baud", 2, row++);
                baudrateLbl.Name = "baudrateLbl";
                baudrateLbl.Anchor = AnchorStyles.Left;
                // Live preview of the stored value times ten. Text that does not parse as a uint
                // leaves the previous label.
                baudrate.TextChanged += (s, e) =>
                {
                    uint v;
                    if (uint.TryParse(baudrate.Text, out v))
                        baudrateLbl.Text = string.Format("{0} baud", v * 10);
                };
                AddLabel(tlp, "Stop bits", 0, row);
                BoundComboBox(tlp, "stopbits", "STOP_BITS", new[] { "1", "2" }, 1, 1, row++);
                AddLabel(tlp, "Data bits", 0, row);
                BoundComboBox(tlp, "databits", "DATA_BITS", new[] { "7", "8" }, 7, 1, row++);
                AddLabel(tlp, "Parity bits", 0, row);
                BoundComboBox(tlp, "parity", "PARITY_BITS", new[] { "None", "Odd", "Even", "Force 1", "Force 0" }, 0, 1, row++);
                if (isIpModule)
                {
                    AddLabel(tlp, "RS485 Biasing Resistors", 0, row);
                    CheckBox biasing = new CheckBox();
                    biasing.AutoSize = true;
                    // Starts disabled; ShowCommunication enables it once it reads firmware 6.0 or
                    // later.
                    biasing.Enabled = false;
                    biasing.Name = "RS485_BIASING";
                    // Toggles only bit 8 of STOP_BITS and keeps the stop-bit count, so 0x0002
                    // becomes 0x0102 when checked. It returns early when STOP_BITS has not been
                    // read, since there is no value to merge into.
                    biasing.CheckedChanged += (s, e) =>
                    {
                        if (silentUpdate || registers["STOP_BITS"].value == null)
                            return;
                        Reg reg = registers["STOP_BITS"];
                        reg.value = (ushort)(biasing.Checked ? ((ushort)reg.value | 0x0100) : ((ushort)reg.value & ~0x0100));
                        reg.status = RegisterStatus.Changed;
                        registers["STOP_BITS"] = reg;
                    };
                    tlp.Controls.Add(biasing, 1, row++);
                }
                // The same register is labelled as intermessage delay on IP modules and as
                // response delay otherwise.
                AddLabel(tlp, isIpModule ? "Intermessage delay [ms]" : "Response delay [ms]", 0, row);
                BoundTextBox(tlp, "response", "RESPONSE_DELAY", 1, row++, false);
                if (!isIpModule)
                {
                    AddTitle(tlp, "Device Configuration", ref row);
                    AddLabel(tlp, "MAC Address", 0, row);
                    AddTextBox(tlp, "ModbusAddress", "0", true, 1, row++);
                    AddLabel(tlp, "BACnet Id", 0, row);
                    TextBox id = AddTextBox(tlp, "BacnetId", "0", false, 1, row++);
                    // While the box has focus, both ID registers are marked Blocked. The Leave
                    // handler then writes them through SetValue.
                    id.Enter += (s, e) => SetStatus(RegisterStatus.Blocked, "BACNET_DEVICE_ID_LO", "BACNET_DEVICE_ID_HI");
                    id.Leave += (s, e) =>
                    {
                        uint res;
                        bool parsed = uint.TryParse(id.Text, out res);
                        // A DIP address that has not been read counts as 0.
                        ushort dip = (ushort)(registers["ADDR_DIP_SWITCH"].value ?? (ushort)0);
                        // An unparsable entry, or one equal to the DIP-derived default, is written
                        // as 0xFFFFFFFF. Example: DIP address 5 on a BACnet slave gives default
                        // 826133, so typing 826133 stores LO=0xFFFF and HI=0xFFFF, while 1000
                        // stores LO=1000 and HI=0.
                        if (!parsed || res == (isBacNetSlave ? 826128u : 826000u) + dip)
                            res = 0xFFFFFFFF;   // the default id (from the DIP switch)
                        SetValue("BACNET_DEVICE_ID_LO", (ushort)(res & 0xFFFF));
                        SetValue("BACNET_DEVICE_ID_HI", (ushort)(res >> 16));
                    };
                    AddLabel(tlp, "Protocol Type", 0, row);
                    AddTextBox(tlp, "ProtocolType", "Unknown", true, 1, row++);
                    // CreateModbusErrorCheckbox returns the next free row, which the layout
                    // continues from.
                    row = CreateModbusErrorCheckbox(tlp, row);
                }
                AddTitle(tlp, "Statistics", ref row);
                AddLabel(tlp, "Received Frames", 0, row);
                AddTextBox(tlp, "RECEIVED_FRAMES_COUNTER", "0", true, 1, row++);
                AddLabel(tlp, "Error Frames", 0, row);
                AddTextBox(tlp, "ERROR_FRAMES_COUNTER", "0", true, 1, row++);
                AddLabel(tlp, "Transmitted Frames", 0, row);
                AddTextBox(tlp, "TRANSMITTED_FRAME_COUNTER", "0", true, 1, row++);
            }
            else
            {
                if (isIpModule)
                {
                    AddTitle(tlp, "Network Information", ref row);
                    // CreateDHCPControls advances row through the ref argument, so the address
                    // fields follow it.
                    CreateDHCPControls(tlp, ref row);
                    string[,] net = { { "Ip Address", "IP" }, { "Mask", "MASK" }, { "Gateway", "GATEWAY" }, { "HTTP Port", "HTTP_PORT" }, { "BACnet UDP Port", "UDP_PORT" } };
                    for (int n = 0; n < net.GetLength(0); ++n)
                    {
                        AddLabel(tlp, net[n, 0], 0, row);
                        // Shows Unknown until ShowBacnetInformation fills the boxes from their
                        // registers.
                        BoundTextBox(tlp, net[n, 1], net[n, 1], 1, row++, false).Text = "Unknown";
                    }
                }
                AddTitle(tlp, "BACnet Information", ref row);
                AddLabel(tlp, "BACnet Id", 0, row);
                // Shows the connected node's ID. It is changed through the button's changeBacnetID
                // handler, not through a register.
                AddTextBox(tlp, "BacnetId", bacDevice.device_id.ToString(), true, 1, row++);
                Button change = new Button();
                change.AutoSize = true;
                change.Name = "changeBacnetId";
                change.Text = "Change BACnet ID";
                change.Click += changeBacnetID;
                tlp.Controls.Add(change, 1, row++);
                AddLabel(tlp, "Protocol Type", 0, row);
                AddTextBox(tlp, "ProtocolType", string.Format("BACnet {0}", bacnetClient.Transport.Type), true, 1, row++);
                AddLabel(tlp, "Baudrate", 0, row);
                AddTextBox(tlp, "baudrateBacnet", "Unknown", true, 1, row++);
                AddLabel(tlp, "User Baudrate", 0, row);
                BoundTextBox(tlp, "USER_BAUDRATE", "USER_BAUDRATE", 1, row++, true);
                AddLabel(tlp, "Vendor ID", 0, row);
                AddTextBox(tlp, "deviceVendorId", "826", true, 1, row++);
                AddLabel(tlp, "Vendor Name", 0, row);
                AddTextBox(tlp, "deviceVendorName", DeviceVendorName, true, 1, row++);
            }

            AddTitle(tlp, "Information", ref row);
            AddLabel(tlp, "Uptime", 0, row);
            AddTextBox(tlp, "LIVE_TIME", "0", true, 1, row++);
            AddLabel(tlp, "Firmware Version", 0, row);
            AddLabel(tlp, "?.?", 1, row++).Name = "FirmwareVersion";
            AddLabel(tlp, "Hardware Version", 0, row);
            AddLabel(tlp, "?.?", 1, row++).Name = "HARDWARE_VERSION";

            Button reload = new Button();
            reload.AutoSize = true;
            reload.Name = "reloadSettings";
            reload.Text = "Reload Settings";
            reload.Click += (s, e) =>
            {
                // Offline, a reload needs pending values written first. The user must confirm, and
                // a busy worker cancels the action. Otherwise READ_WRITE_ALL starts on the worker,
                // and the UI thread pauses 1.5 s before reloadModule runs.
                if (!onlineSwitch.Checked)
                {
                    if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                    {
                        MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    if (readWriteWorker.IsBusy)
                    {
                        MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                    System.Threading.Thread.Sleep(1500);
                }
                reloadModule();
                // After the reload, every text and combo box on this tab returns to black text,
                // and the button and info label return to their idle look.
                foreach (Control c in tlp.Controls)
                {
                    if (c is TextBox || c is ComboBox)
                        c.ForeColor = Color.Black;
                }
                reload.Text = "Reload Settings";
                reload.ForeColor = Color.Black;
                (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
            };
            tlp.Controls.Add(reload, 1, row);
            // Red info label beside the reload button; the click handler finds it by this name to
            // clear it.
            Label info = AddLabel(tlp, string.Empty, 2, row++);
            info.Name = "reloadSettingsInfoLabel";
            info.Anchor = AnchorStyles.Left;
            info.ForeColor = Color.Red;
            tp.Controls.Add(tlp);
        }

        protected override void updateControlsPageByPage(int page)
        {
            ShowPage(page, false);
        }

        protected override void updateControls(int pageId)
        {
            ShowPage(pageId, true);
        }

        /// <summary>Registers of one page to its controls; onlyIdle skips RW registers the user is editing or has changed.</summary>
        private void ShowPage(int page, bool onlyIdle)
        {
            // Kept true for the whole refresh so the CheckedChanged handlers ignore values set
            // here, and lowered at the end.
            silentUpdate = true;
            Control.ControlCollection cc = GetControls().Controls;
            switch (page)
            {
                case 0:
                    for (int i = 0; i < noOfDI; ++i)
                    {
                        // BACnet reads the DIn binary input. Modbus takes bit i from
                        // DIGITAL_INPUT, or from DIGITAL_INPUT_HI for input 17 onward. A null
                        // state, meaning not yet read, leaves the LED unchanged.
                        object state = isBacnetModule ? registers[string.Format("DI{0}", i + 1)].value : Bit("DIGITAL_INPUT", i);
                        if (state != null)
                            (cc.Find(string.Format("DI{0}State", i), true)[0] as LED).Active = IsOn(state);
                        UpdateTextBox(string.Format("DI{0}Counter", i), string.Format("DI{0}_COUNTER", i + 1), !onlyIdle);
                        // The reset checkbox is refreshed only if the flag register holding its
                        // bit passes Shown. Bit itself switches to the _HI register when i is 16
                        // or more.
                        if (!isBacnetModule && Shown(i < 16 ? "COUNTER_RESET_FLAG" : "COUNTER_RESET_FLAG_HI", onlyIdle))
                            (cc.Find(string.Format("DI{0}Reset", i), true)[0] as CheckBox).Checked = IsOn(Bit("COUNTER_RESET_FLAG", i));
                    }
                    break;
                // Pages other than 0 and commPage change nothing here.
                case commPage:
                    if (isBacnetModule)
                        ShowBacnetInformation(cc, onlyIdle);
                    else
                        ShowCommunication(cc, onlyIdle);
                    break;
            }
            silentUpdate = false;
        }

        private void ShowCommunication(Control.ControlCollection cc, bool onlyIdle)
        {
            if (registers["MODULE_TYPE_VERSION"].value != null)
            {
                // Firmware is the high byte read as two decimal digits: 0x3800 gives 56, shown as
                // 5.6. The hardware version is shown only from 5.6 and is decoded the same way, so
                // 12 reads 1.2.
                int fw = ((ushort)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                Version fwVer = new Version(fw / 10, fw % 10);
                (cc.Find("FirmwareVersion", true)[0] as Label).Text = fwVer.ToString();
                (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = fwVer >= new Version("5.6") && registers["HARDWARE_VERSION"].value != null
                    ? string.Format("{0}.{1}", (ushort)registers["HARDWARE_VERSION"].value / 10, (ushort)registers["HARDWARE_VERSION"].value % 10)
                    : "Not supported by this firmware";
                if (isIpModule && registers["STOP_BITS"].value != null && Shown("STOP_BITS", onlyIdle))
                {
                    CheckBox biasing = cc.Find("RS485_BIASING", true)[0] as CheckBox;
                    // Biasing is enabled from firmware 6.0. It shows as checked only when enabled
                    // and bit 8 of STOP_BITS is set.
                    biasing.Enabled = fwVer >= new Version("6.0");
                    biasing.Checked = biasing.Enabled && ((ushort)registers["STOP_BITS"].value & 0x100) == 0x100;
                }
                if (!isIpModule)
                    CheckIfModbusErrorsEnabled(fwVer, "5.0", cc);
            }
            if (registers["CFG_DIP_SWITCH"].value != null)
            {
                ushort dip = (ushort)registers["CFG_DIP_SWITCH"].value;
                // Bits 0-2 pick a fixed rate; 0 means the user rate, shown as USER_BAUDRATE times
                // 10. Bits 3-4 pick the protocol. Example: 0x1E gives rate index 6 (9600) and
                // protocol 3, a BACnet slave on serial modules.
                string[] rates = { null, "19200", "4800", "57600", "76800", "38400", "9600", "115200" };
                string rate = rates[dip & 0x7];
                if (rate == null && registers["USER_BAUDRATE"].value != null)
                    rate = ((ushort)registers["USER_BAUDRATE"].value * 10).ToString();
                (cc.Find("actualBaudrate", true)[0] as TextBox).Text = rate + " baud";
                isBacNetSlave = ((dip >> 3) & 0x3) == 3;
                // Protocol 3 reads as BACnet on IP modules and as BACnet SLAVE otherwise.
                string[] protocols = { "Modbus RTU", "BACnet", "Modbus ASCII", isIpModule ? "BACnet" : "BACnet SLAVE" };
                string ptype = protocols[(dip >> 3) & 0x3];
                if (!isIpModule)
                    (cc.Find("ProtocolType", true)[0] as TextBox).Text = ptype;
                // Only the two Modbus protocols enable stop bits, data bits, parity and the delay
                // field; any BACnet selection disables them.
                bool modbus = ptype.Contains("Modbus");
                foreach (string name in new[] { "stopbits", "databits", "parity", "response" })
                    cc.Find(name, true)[0].Enabled = modbus;
            }
            if (registers["STOP_BITS"].value != null && Shown("STOP_BITS", onlyIdle))
                (cc.Find("stopbits", true)[0] as ComboBox).SelectedIndex = (((ushort)registers["STOP_BITS"].value) & 0xFF) == 2 ? 1 : 0;
            if (registers["DATA_BITS"].value != null && Shown("DATA_BITS", onlyIdle))
                (cc.Find("databits", true)[0] as ComboBox).SelectedIndex = (ushort)registers["DATA_BITS"].value == 7 ? 0 : 1;
            // Values of 5 or more leave the selection unchanged, since the list has five entries.
            if (registers["PARITY_BITS"].value != null && Shown("PARITY_BITS", onlyIdle) && (ushort)registers["PARITY_BITS"].value < 5)
                (cc.Find("parity", true)[0] as ComboBox).SelectedIndex = (ushort)registers["PARITY_BITS"].value;
            UpdateTextBox("response", "RESPONSE_DELAY", !onlyIdle);
            UpdateTextBox("baudrate", "USER_BAUDRATE", !onlyIdle);
            if (!isIpModule)
            {
                if (registers["ADDR_DIP_SWITCH"].value != null)
                    (cc.Find("ModbusAddress", true)[0] as TextBox).Text = registers["ADDR_DIP_SWITCH"].value.ToString();
                if (registers["BACNET_DEVICE_ID_LO"].value != null && registers["BACNET_DEVICE_ID_HI"].value != null
                    && Shown("BACNET_DEVICE_ID_LO", onlyIdle) && Shown("BACNET_DEVICE_ID_HI", onlyIdle))
                {
                    // Combines HI and LO into one ID. The marker 0xFFFFFFFF is replaced by 826000
                    // or 826128 plus the DIP address, so the box shows the effective ID, the
                    // inverse of the Leave handler.
                    uint id = ((uint)(ushort)registers["BACNET_DEVICE_ID_HI"].value << 16) | (ushort)registers["BACNET_DEVICE_ID_LO"].value;
                    if (id == 0xFFFFFFFF)
                        id = (isBacNetSlave ? 826128u : 826000u) + (ushort)(registers["ADDR_DIP_SWITCH"].value ?? (ushort)0);
                    (cc.Find("BacnetId", true)[0] as TextBox).Text = id.ToString();
                }
            }
            foreach (string name in new[] { "RECEIVED_FRAMES_COUNTER", "ERROR_FRAMES_COUNTER", "TRANSMITTED_FRAME_COUNTER" })
                UpdateTextBox(name, name, true);
            if (registers["LIVE_TIME_LO"].value != null && registers["LIVE_TIME_HI"].value != null)
                (cc.Find("LIVE_TIME", true)[0] as TextBox).Text = TimeSpan.FromSeconds(((uint)(ushort)registers["LIVE_TIME_HI"].value << 16) + (ushort)registers["LIVE_TIME_LO"].value).CustomTimeSpan();
        }

        private void ShowBacnetInformation(Control.ControlCollection cc, bool onlyIdle)
        {
            if (registers["UP-TIME"].value != null)
                (cc.Find("LIVE_TIME", true)[0] as TextBox).Text = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value)).CustomTimeSpan();
            if (registers["FIRMWARE-VERSION"].value != null)
                (cc.Find("FirmwareVersion", true)[0] as Label).Text = registers["FIRMWARE-VERSION"].value.ToString();
            if (registers["HARDWARE_VERSION"].value != null)
                (cc.Find("HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers["HARDWARE_VERSION"].value).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            if (registers["BAUDRATE"].value != null)
                (cc.Find("baudrateBacnet", true)[0] as TextBox).Text = registers["BAUDRATE"].value.ToString();
            UpdateTextBox("USER_BAUDRATE", "USER_BAUDRATE", !onlyIdle);
            if (isIpModule)
            {
                foreach (string name in new[] { "IP", "MASK", "GATEWAY", "HTTP_PORT", "UDP_PORT" })
                    UpdateTextBox(name, name, !onlyIdle);
            }
        }

        protected override void readControls()
        {
            Control.ControlCollection cc = GetControls().Controls;
            // BACnet path: only the IP network settings are copied, into the special registers.
            // Counters and resets go through the reset handler instead, and a non-IP BACnet module
            // reads nothing here.
            if (isBacnetModule)
            {
                if (isIpModule)
                {
                    ReadDHCPControls();
                    string[,] special = { { "IP", "IP" }, { "SN", "MASK" }, { "GW", "GATEWAY" }, { "HP", "HTTP_PORT" }, { "BP", "UDP_PORT" } };
                    for (int n = 0; n < special.GetLength(0); ++n)
                    {
                        Reg reg = bacnetSpecialRegisters[special[n, 0]];
                        reg.value = (cc.Find(special[n, 1], true)[0] as TextBox).Text;
                        bacnetSpecialRegisters[special[n, 0]] = reg;
                    }
                }
                return;
            }
            for (int i = 0; i < noOfDI; ++i)
            {
                uint count;
                // TryParse leaves 0 on text that does not parse, so such counter text is written
                // as 0.
                uint.TryParse((cc.Find(string.Format("DI{0}Counter", i), true)[0] as TextBox).Text, out count);
                SetValue(string.Format("DI{0}_COUNTER", i + 1), count, false);
            }
            // The reset buttons are packed into one word, with the low half going to
            // COUNTER_RESET_FLAG and the high half to COUNTER_RESET_FLAG_HI.
            uint flags = CollectBits(cc, "DI{0}Reset", noOfDI);
            SetValue("COUNTER_RESET_FLAG", (ushort)(flags & 0xFFFF), false);
            SetValue("COUNTER_RESET_FLAG_HI", (ushort)(flags >> 16), false);
            ushort value;
            ushort.TryParse((cc.Find("baudrate", true)[0] as TextBox).Text, out value);
            SetValue("USER_BAUDRATE", value, false);
            // The combo index plus one gives 1 or 2 stop bits. On IP modules with biasing checked,
            // 0x100 is added, so 2 stop bits with biasing give 0x102.
            value = (ushort)((cc.Find("stopbits", true)[0] as ComboBox).SelectedIndex + 1);
            if (isIpModule && (cc.Find("RS485_BIASING", true)[0] as CheckBox).Checked)
                value |= 0x100;
            SetValue("STOP_BITS", value, false);
            // Index plus 7 gives 7 or 8 data bits; parity stores the index 0-4 directly.
            SetValue("DATA_BITS", (ushort)((cc.Find("databits", true)[0] as ComboBox).SelectedIndex + 7), false);
            SetValue("PARITY_BITS", (ushort)(cc.Find("parity", true)[0] as ComboBox).SelectedIndex, false);
            // Reuses value; text that does not parse writes a delay of 0.
            ushort.TryParse((cc.Find("response", true)[0] as TextBox).Text, out value);
            SetValue("RESPONSE_DELAY", value, false);
        }

        #region control and register helpers

        private uint CollectBits(Control.ControlCollection cc, string buttonFormat, int count)
        {
            // Bit x is set when the button named with the zero-based x is checked.
            uint value = 0;
            for (int x = 0; x < count; ++x)
            {
                if ((cc.Find(string.Format(buttonFormat, x), true)[0] as CheckBox).Checked)
                    value |= 1u << x;
            }
            return value;
        }

        /// <summary>Buttons to a register pair: bits 0-15 to regName, 16-31 to regName_HI.</summary>
        private void SetBits(string regName, string buttonFormat, int count)
        {
            // Unlike readControls, this uses the two-argument SetValue and writes regName and
            // regName_HI from the same collected word.
            uint value = CollectBits(GetControls().Controls, buttonFormat, count);
            SetValue(regName, (ushort)(value & 0xFFFF));
            SetValue(regName + "_HI", (ushort)(value >> 16));
        }

        /// <summary>Bit of inputs 1-16 from regName, of inputs 17-24 from regName_HI.</summary>
        private object Bit(string regName, int bit)
        {
            // For example, bit 17 becomes bit 1 of the _HI register.
            if (bit >= 16)
            {
                regName += "_HI";
                bit -= 16;
            }
            object v = registers[regName].value;
            // Returns null when the register has not been read. Otherwise it returns 0 or 1 as a
            // boxed uint, which callers hand to IsOn.
            return v == null ? null : (object)((Convert.ToUInt32(v) >> bit) & 1);
        }

        #endregion
    }
}
