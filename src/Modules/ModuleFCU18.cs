/*
 * Builds the settings screen for one device model and keeps its device data and WinForms controls
 * in step. The device can be reached over Modbus, USB, TCP or BACnet. Each constructor first fills
 * the shared registers table, either with a Modbus-style register map or with a single BACnet
 * property, and then builds one tab whose rows depend on isBacnetModule and isIpModule. The two
 * update methods copy values from registers into controls while silentUpdate is raised. Control
 * event handlers go the other way, marking entries Blocked on focus and Changed on edit, and
 * readControls copies the whole form back into registers. Controls are always looked up by Name,
 * so a name must match between CreateControls and the methods that read or write it.
 */
using System;
using System.IO.BACnet;
using System.Windows.Forms;
using System.Drawing;
using MixConfigurator.Widgets.Components;
using MixConfigurator.Communication;
using MixConfigurator.Classes;


namespace MixConfigurator.Modules
{
    /// <summary>
    /// Ties one register map to one set of controls. The mode flags set in the constructors decide
    /// which map is built, which rows exist, and which branch every later method takes.
    /// </summary>
    public class ModuleFCU18 : Module
    {
        /// <summary>
        /// Set by the update methods when protocol bits 3-4 of CFG_DIP_SWITCH equal 3. It is read
        /// in the same refresh to choose the base of the default BACnet id, so it only has meaning
        /// once CFG_DIP_SWITCH has been read.
        /// </summary>
        protected bool isBacNetSlave = false;
        /// <summary>
        /// When true, CreateControls leaves out the Device Configuration rows, and the update
        /// methods skip or relabel the fields tied to them.
        /// </summary>
        protected bool isIpModule = false;
        /// <summary>
        /// Set only by the BACnet constructor. It switches to the one-entry BACnet object table and
        /// the BACnet UI branch, makes both update methods refresh only the firmware label, and
        /// makes readControls do nothing.
        /// </summary>
        protected bool isBacnetModule = false;
        /// <summary>
        /// Device instance used to address the firmware revision property in createBacnetObjects.
        /// Only the BACnet constructor assigns it. Inside CreateControls a local TextBox with the
        /// same name hides this field.
        /// </summary>
        protected UInt32 bacnetId = 0;

        /// <summary>
        /// Registers are created before controls, so every key the event handlers look up already
        /// exists before any control can raise an event.
        /// </summary>
        public ModuleFCU18(byte addr, Modbus mb) : base(addr, mb)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// A call with only a USB argument binds to this overload rather than to the one with the
        /// optional flag. Either way isIpModule stays false.
        /// </summary>
        public ModuleFCU18(USB usb) : base(usb)
        {
            createRegisters();
            CreateControls();
        }

        public ModuleFCU18(byte addr, TCP tcp) : base(addr, tcp)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// isIpModule must be set before CreateControls, because that method reads it to decide
        /// whether to add the Device Configuration rows.
        /// </summary>
        public ModuleFCU18(USB usb, bool ipModule = false) : base(usb)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Same ordering as the USB overload: the IP flag is set before the layout is built.
        /// </summary>
        public ModuleFCU18(byte addr, TCP tcp, bool ipModule = false) : base(addr, tcp)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Both flags and bacnetId are assigned before createBacnetObjects and CreateControls,
        /// since those two methods read them. No Modbus register map is created, so every later
        /// method must take its BACnet branch.
        /// </summary>
        public ModuleFCU18(BacNode type, BacnetClient comm, bool ipModule = false) : base(type, comm)
        {
            isIpModule = ipModule;
            isBacnetModule = true;
            bacnetId = type.device_id;
            createBacnetObjects();
            CreateControls();
        }

        /// <summary>
        /// Fixed identifiers returned as constants. getSubtypeValue and getSubType return the same
        /// number.
        /// </summary>
        public static byte getId() { return 110; }
        public static UInt16 getSubtypeValue() { return 64536; }
        public static UInt16 getSubType() { return 64536; }

        /// <summary>
        /// The instance override and the static method return the same text, so the name is
        /// available with or without an instance.
        /// </summary>
        public override string getName() { return "FCU18"; }
        public static string getStaticString() { return "FCU18"; }

        /// <summary>
        /// Each entry gets a 16-bit start address. A u32 entry spans two addresses, so the next one
        /// starts two higher: RECEIVED_FRAMES_COUNTER uses 3-4, ERROR_FRAMES_COUNTER starts at 5,
        /// and BACNET_DEVICE_ID uses 14-15 with BOUD_RATE at 16. Addresses 21-27 are not mapped.
        /// The string keys must match the lookups in the handlers, the update methods and
        /// readControls exactly.
        /// </summary>
        protected void createRegisters()
        {
            // The high byte of this value is shown as the firmware version by the update methods.
            registers.Add("MODULE_TYPE_VERSION", new Reg(0, (UInt16)0, RegisterSize.u16, RegisterType.RO, (UInt16)0));
            // Shown as the Modbus address, and added to a fixed base to form the displayed BACnet
            // id when BACNET_DEVICE_ID is unset.
            registers.Add("ADDR_DIP_SWITCH", new Reg(0, (UInt16)1, RegisterSize.u16, RegisterType.RO));
            // Bits 0-2 select the displayed actual baud rate and bits 3-4 select the protocol
            // label.
            registers.Add("CFG_DIP_SWITCH", new Reg(0, (UInt16)2, RegisterSize.u16, RegisterType.RO));
            registers.Add("RECEIVED_FRAMES_COUNTER", new Reg(0, (UInt16)3, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_FRAMES_COUNTER", new Reg(0, (UInt16)5, RegisterSize.u32, RegisterType.RO));
            registers.Add("TRANSMITTED_FRAME_COUNTER", new Reg(0, (UInt16)7, RegisterSize.u32, RegisterType.RO));
            registers.Add("CPU_SPEED", new Reg(0, (UInt16)9, RegisterSize.u32, RegisterType.RO));
            registers.Add("LIVE_TIME", new Reg(0, (UInt16)11, RegisterSize.u32, RegisterType.RO));
            registers.Add("RESET_SOURCE", new Reg(0, (UInt16)13, RegisterSize.u16, RegisterType.RO));
            // A 32-bit read-write id. The value 0xFFFFFFFF is treated as unset by the update
            // methods.
            registers.Add("BACNET_DEVICE_ID", new Reg(0, (UInt16)14, RegisterSize.u32, RegisterType.RW));
            // Stored in units of ten baud. A stored 960 is displayed as 9600 baud.
            registers.Add("BOUD_RATE", new Reg(0, (UInt16)16, RegisterSize.u16, RegisterType.RW));
            // STOP_BITS holds 1 or 2 and DATA_BITS holds 7 or 8, each mapped to a combo box index
            // by a fixed offset. PARITY_BITS holds the parity combo box index, 0 to 4, directly.
            registers.Add("STOP_BITS", new Reg(0, (UInt16)17, RegisterSize.u16, RegisterType.RW));
            registers.Add("DATA_BITS", new Reg(0, (UInt16)18, RegisterSize.u16, RegisterType.RW));
            registers.Add("PARITY_BITS", new Reg(0, (UInt16)19, RegisterSize.u16, RegisterType.RW));
            // REPLY_DELAY is shown and edited in the response box, whose label gives milliseconds.
            registers.Add("REPLY_DELAY", new Reg(0, (UInt16)20, RegisterSize.u16, RegisterType.RW));
            registers.Add("MODULE_SUB_TYPE", new Reg(0, (UInt16)28, RegisterSize.u16, RegisterType.RO, (UInt16)0));
        }

        /// <summary>
        /// Builds the whole BACnet table: one entry reading PROP_FIRMWARE_REVISION from the device
        /// object whose instance is bacnetId. It must run after bacnetId is set. In BACnet mode the
        /// update methods read only the FIRMWARE-VERSION key.
        /// </summary>
        protected void createBacnetObjects()
        {
            registers.Add("FIRMWARE-VERSION", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, (uint)bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16));
        }

        /// <summary>
        /// Builds a single tab with a three-column table, placing each label in column 0 and its
        /// value control in column 1. In register mode without the IP flag it fills exactly the 20
        /// rows declared. With the IP flag the five Device Configuration rows are left out, giving
        /// 15 rows, and the BACnet branch uses 8.
        /// </summary>
        protected void CreateControls()
        {
            CreatePanel();

            TabControl tabControl = new TabControl
            {
                Name = "TabControl",
                Dock = DockStyle.Fill
            };
            // Only one page is ever added, so the selected index is 0 and the page-0 branches of
            // the update methods are the ones that serve this tab.
            tabControl.SelectedIndexChanged += (s, e) => currentPage = tabControl.SelectedIndex;

            // The tab title follows the mode: BACnet devices show device information, the others
            // show serial settings.
            TabPage tpCOMM = new FocusableTabPage
            {
                Name = "tpCOMM",
                Text = isBacnetModule ? "Device Information" : "RS485 Configuration"
            };

            tabControl.TabPages.Add(tpCOMM);

            // Column 2 is used only by baudrateLbl. The 20 rows are given AutoSize styles in the
            // loop below.
            TableLayoutPanel tlpCOMM = new FocusableTableLayoutPanel
            {
                Name = "tlpCOMM",
                AutoSize = true,
                Width = DeviceInformationWidth,
                ColumnCount = 3,
                Padding = new Padding(10),
                Location = new Point(0, 0),
                RowCount = 20
            };

            for (int i = 0; i < tlpCOMM.ColumnCount; ++i)
                tlpCOMM.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            for (int i = 0; i < tlpCOMM.RowCount; ++i)
                tlpCOMM.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // A label is placed at the current row and its value control at row++, so the row only
            // advances once a row is complete.
            int row = 0;

            Label label = new Label();

            if (!isBacnetModule)
            {

                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Communication Configuration";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                // Section headers advance the row immediately and span columns 0-1.
                tlpCOMM.Controls.Add(label, 0, row++);
                tlpCOMM.SetColumnSpan(label, 2);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Actual baud rate";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                // Read-only box. The update methods fill it from the baud bits of CFG_DIP_SWITCH,
                // or from BOUD_RATE times ten when those bits are 0.
                TextBox actualBaudrate = new TextBox();
                actualBaudrate.AutoSize = true;
                actualBaudrate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                actualBaudrate.Name = "actualBaudrate";
                actualBaudrate.Text = "0 baud";
                actualBaudrate.ReadOnly = true;
                tlpCOMM.Controls.Add(actualBaudrate, 1, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "User baud rate";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                // Editable baud rate in units of ten baud. Its typed value is converted for
                // display in column 2.
                TextBox baudrate = new BackColorChangingTextBox();
                baudrate.AutoSize = true;
                baudrate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                baudrate.Name = "baudrate";
                baudrate.Text = "0";
                // Converts the text and multiplies it by ten, so "960" puts "9600 baud" in
                // baudrateLbl. Empty, non-numeric or out-of-range text throws inside the try, the
                // exception is swallowed, and the label keeps its last text. The handler is
                // attached after Text is set to "0", so building the form does not raise it.
                baudrate.TextChanged += (s, e) =>
                {
                    try
                    {
                        (GetControls().Controls.Find("baudrateLbl", true)[0] as Label).Text = string.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10);
                    }
                    catch { }
                };
                // Marking the entry Blocked on focus matters because updateControls only rewrites
                // this box when the status is Updated. A value being typed is therefore not
                // replaced by that method.
                baudrate.Enter += (s, e) =>
                {
                    Reg temp = registers["BOUD_RATE"];
                    temp.status = RegisterStatus.Blocked;
                    registers["BOUD_RATE"] = temp;
                };
                // Marks the entry Changed on every leave, even if nothing was edited. Text that
                // parses as UInt16, such as "960", is stored. Text such as "70000" or "abc" fails
                // the parse, and the box is reset to the stored value, which stays as it was.
                baudrate.Leave += (s, e) =>
                {
                    Reg temp = registers["BOUD_RATE"];
                    temp.status = RegisterStatus.Changed;
                    UInt16 val = 0;
                    if (UInt16.TryParse((s as TextBox).Text, out val))
                        temp.value = val;
                    else
                        (s as TextBox).Text = Convert.ToString(temp.value);
                    registers["BOUD_RATE"] = temp;
                };
                tlpCOMM.Controls.Add(baudrate, 1, row);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Found by name from the baudrate TextChanged handler, which updates its text.
                label.Name = "baudrateLbl";
                label.Text = "0 baud";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 2, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Stop bits";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                // Index 0 means one stop bit and index 1 means two. The register value is the
                // index plus one.
                ComboBox stopBits = new ComboBox();
                stopBits.Items.Add("1");
                stopBits.Items.Add("2");
                stopBits.AutoSize = true;
                stopBits.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The default index is set before SelectedIndexChanged is attached, so it does not
                // mark the register Changed.
                stopBits.SelectedIndex = 0;
                stopBits.Name = "stopbits";
                stopBits.Enter += (s, e) =>
                {
                    Reg temp = registers["STOP_BITS"];
                    temp.status = RegisterStatus.Blocked;
                    registers["STOP_BITS"] = temp;

                };
                // The update methods set SelectedIndex with silentUpdate raised. This guard keeps
                // those programmatic changes from marking the register Changed, so only a user's
                // choice sets the status and the value, which is index + 1.
                stopBits.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate) return;
                    Reg temp = registers["STOP_BITS"];
                    temp.status = RegisterStatus.Changed;
                    UInt16 val = (UInt16)((s as ComboBox).SelectedIndex + 1);
                    temp.value = val;
                    registers["STOP_BITS"] = temp;
                };
                tlpCOMM.Controls.Add(stopBits, 1, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Data bits";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                ComboBox dataBits = new ComboBox();
                dataBits.Items.Add("7");
                dataBits.Items.Add("8");
                dataBits.AutoSize = true;
                dataBits.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Index 1, eight data bits, is the initial selection, set before the handler is
                // attached.
                dataBits.SelectedIndex = 1;
                dataBits.Name = "databits";
                dataBits.Enter += (s, e) =>
                {
                    Reg temp = registers["DATA_BITS"];
                    temp.status = RegisterStatus.Blocked;
                    registers["DATA_BITS"] = temp;

                };
                dataBits.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate) return;
                    Reg temp = registers["DATA_BITS"];
                    temp.status = RegisterStatus.Changed;
                    // The index is offset by 7: index 0 stores 7 and index 1 stores 8.
                    UInt16 val = (UInt16)((s as ComboBox).SelectedIndex + 7);
                    temp.value = val;
                    registers["DATA_BITS"] = temp;
                };
                tlpCOMM.Controls.Add(dataBits, 1, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Parity bits";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                // Five parity choices. The selected index, 0 for None through 4 for Force 0, is
                // stored unchanged.
                ComboBox parity = new ComboBox();
                parity.Items.Add("None");
                parity.Items.Add("Odd");
                parity.Items.Add("Even");
                parity.Items.Add("Force 1");
                parity.Items.Add("Force 0");
                parity.AutoSize = true;
                parity.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                parity.SelectedIndex = 0;
                parity.Name = "parity";
                parity.Enter += (s, e) =>
                {
                    Reg temp = registers["PARITY_BITS"];
                    temp.status = RegisterStatus.Blocked;
                    registers["PARITY_BITS"] = temp;

                };
                parity.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate) return;
                    Reg temp = registers["PARITY_BITS"];
                    temp.status = RegisterStatus.Changed;
                    UInt16 val = (UInt16)(s as ComboBox).SelectedIndex;
                    temp.value = val;
                    registers["PARITY_BITS"] = temp;
                };
                tlpCOMM.Controls.Add(parity, 1, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Response delay [ms]";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                // Same pattern as the baudrate box, but with no conversion label in column 2.
                TextBox response = new BackColorChangingTextBox();
                response.AutoSize = true;
                response.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                response.Name = "response";
                response.Text = "0";
                response.Enter += (s, e) =>
                {
                    Reg temp = registers["REPLY_DELAY"];
                    temp.status = RegisterStatus.Blocked;
                    registers["REPLY_DELAY"] = temp;
                };
                // Same parse-or-restore rule as baudrate. "abc" puts the stored delay back into
                // the box, and the status still becomes Changed.
                response.Leave += (s, e) =>
                {
                    Reg temp = registers["REPLY_DELAY"];
                    temp.status = RegisterStatus.Changed;
                    UInt16 val = 0;
                    if (UInt16.TryParse((s as TextBox).Text, out val))
                        temp.value = val;
                    else
                        (s as TextBox).Text = Convert.ToString(temp.value);
                    registers["REPLY_DELAY"] = temp;
                };
                tlpCOMM.Controls.Add(response, 1, row++);

                // The Device Configuration rows exist only for modules without the IP flag.
                // updateControls only touches ModbusAddress, BacnetId and ProtocolType in that
                // case.
                if (!isIpModule)
                {

                    // An empty label spanning two columns, used as a spacer row.
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tlpCOMM.Controls.Add(label, 0, row++);
                    tlpCOMM.SetColumnSpan(label, 2);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Device Configuration";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, row++);
                    tlpCOMM.SetColumnSpan(label, 2);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Modbus Address";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, row);

                    // Read-only box showing ADDR_DIP_SWITCH.
                    TextBox modbusAddress = new TextBox();
                    modbusAddress.AutoSize = true;
                    modbusAddress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    modbusAddress.Name = "ModbusAddress";
                    modbusAddress.Text = "0";
                    modbusAddress.ReadOnly = true;
                    tlpCOMM.Controls.Add(modbusAddress, 1, row++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "BACnet Id";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, row);

                    // Editable 32-bit id. When BACNET_DEVICE_ID is unset, the update methods fill
                    // this box with a derived default.
                    TextBox bacnetId = new BackColorChangingTextBox();
                    bacnetId.AutoSize = true;
                    bacnetId.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    bacnetId.Name = "BacnetId";
                    bacnetId.Text = "0";
                    bacnetId.Enter += (s, e) =>
                    {
                        Reg temp = registers["BACNET_DEVICE_ID"];
                        temp.status = RegisterStatus.Blocked;
                        registers["BACNET_DEVICE_ID"] = temp;
                    };
                    // Parses as UInt32 to match the register width. Typing 4294967295 stores
                    // 0xFFFFFFFF, which the update methods then treat as unset, showing the
                    // derived default instead.
                    bacnetId.Leave += (s, e) =>
                    {
                        Reg temp = registers["BACNET_DEVICE_ID"];
                        temp.status = RegisterStatus.Changed;
                        UInt32 val = 0;
                        if (UInt32.TryParse((s as TextBox).Text, out val))
                            temp.value = val;
                        else
                            (s as TextBox).Text = Convert.ToString(temp.value);
                        registers["BACNET_DEVICE_ID"] = temp;
                    };
                    tlpCOMM.Controls.Add(bacnetId, 1, row++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Protocol Type";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, row);

                    // Filled from bits 3-4 of CFG_DIP_SWITCH by the update methods. It stays
                    // "Unknown" until then.
                    TextBox protocolType = new TextBox();
                    protocolType.AutoSize = true;
                    protocolType.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    protocolType.Name = "ProtocolType";
                    protocolType.Text = "Unknown";
                    protocolType.ReadOnly = true;
                    tlpCOMM.Controls.Add(protocolType, 1, row++);
                }
            }
            else
            { //BACNET module

                // The BACnet branch has no register-backed editable fields. Only the firmware
                // label is refreshed later.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet Information";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.SetColumnSpan(label, 2);
                tlpCOMM.Controls.Add(label, 0, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet Id";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                // Filled once from bacDevice.device_id when the form is built. Neither update
                // method refreshes it.
                TextBox bacnetId = new TextBox();
                bacnetId.AutoSize = true;
                bacnetId.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                bacnetId.Name = "BacnetId";
                bacnetId.ReadOnly = true;
                bacnetId.Text = bacDevice.device_id.ToString();
                tlpCOMM.Controls.Add(bacnetId, 1, row++);

                // Placed in column 1 on its own row under the id. A click forwards to
                // changeBacnetID.
                Button changeBtn = new Button();
                changeBtn.AutoSize = true;
                changeBtn.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                changeBtn.Name = "changeBacnetId";
                changeBtn.Text = "Change BACnet ID";
                changeBtn.Click += (s, e) => { changeBacnetID(s, e); };
                tlpCOMM.Controls.Add(changeBtn, 1, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Vendor ID";
                label.Name = "vendorId";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                // Read-only box whose text is a fixed literal, not read from the device.
                TextBox vendorId = new TextBox();
                vendorId.AutoSize = true;
                vendorId.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                vendorId.Name = "deviceVendorId";
                vendorId.Text = "826";
                vendorId.ReadOnly = true;
                tlpCOMM.Controls.Add(vendorId, 1, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Vendor Name";
                label.Name = "vendorName";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                // The vendorId variable is reused for the vendor name box, which takes its text
                // from DeviceVendorName.
                vendorId = new TextBox();
                vendorId.AutoSize = true;
                vendorId.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                vendorId.Name = "deviceVendorName";
                vendorId.Text = DeviceVendorName;
                vendorId.ReadOnly = true;
                tlpCOMM.Controls.Add(vendorId, 1, row++);

                // Spacer row closing the BACnet section.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(label, 0, row++);
                tlpCOMM.SetColumnSpan(label, 2);
            }
            
            // Statistics rows exist only in register mode. Each box's Name equals its register
            // key, which is how the update methods find it.
            if (!isBacnetModule)
            {
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Statistics";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row++);
                tlpCOMM.SetColumnSpan(label, 2);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Received Frames";
                label.Name = "ReceivedFrames";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                TextBox receivedFramesCounter = new TextBox();
                receivedFramesCounter.AutoSize = true;
                receivedFramesCounter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                receivedFramesCounter.Name = "RECEIVED_FRAMES_COUNTER";
                receivedFramesCounter.Text = "0";
                receivedFramesCounter.ReadOnly = true;
                tlpCOMM.Controls.Add(receivedFramesCounter, 1, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Error Frames";
                label.Name = "ErrorFrames";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                TextBox errorFramesCounter = new TextBox();
                errorFramesCounter.AutoSize = true;
                errorFramesCounter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                errorFramesCounter.Name = "ERROR_FRAMES_COUNTER";
                errorFramesCounter.Text = "0";
                errorFramesCounter.ReadOnly = true;
                tlpCOMM.Controls.Add(errorFramesCounter, 1, row++);



                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Transmitted Frames";
                label.Name = "TransmittedFrames";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                TextBox transmmitedFramesCounter = new TextBox();
                transmmitedFramesCounter.AutoSize = true;
                transmmitedFramesCounter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                transmmitedFramesCounter.Name = "TRANSMITTED_FRAME_COUNTER";
                transmmitedFramesCounter.Text = "0";
                transmmitedFramesCounter.ReadOnly = true;
                tlpCOMM.Controls.Add(transmmitedFramesCounter, 1, row++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(label, 0, row++);
                tlpCOMM.SetColumnSpan(label, 2);
            }

            // The Information header is added in both modes.
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Information";
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 0, row++);
            tlpCOMM.SetColumnSpan(label, 2);

            if (!isBacnetModule)
            {
                // Uptime exists only in register mode and shows LIVE_TIME.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Uptime";
                label.Name = "LiveTime";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, row);

                TextBox liveTime = new TextBox();
                liveTime.AutoSize = true;
                liveTime.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                liveTime.Name = "LIVE_TIME";
                liveTime.Text = "0";
                liveTime.ReadOnly = true;
                tlpCOMM.Controls.Add(liveTime, 1, row++);
            }

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Firmware Version";
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 0, row);

            // FirmwareVersion is a Label, not a TextBox, and every update casts it as Label. It
            // shows "?.?" until a version has been read.
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "?.?";
            label.Name = "FirmwareVersion";
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 1, row++);

            // Only after the table is put into the tab and the tab control is passed to AddControl
            // can the handlers' GetControls() lookups reach these controls.
            tpCOMM.Controls.Add(tlpCOMM);

            this.AddControl(tabControl);
        }

        /// <summary>
        /// Refreshes page 0 from registers. Unlike updateControls, it writes each editable field
        /// whenever its value is non-null, whatever its status. It also sets ProtocolType without
        /// checking isIpModule, and it labels protocol value 3 as "BACnet" for IP modules.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            // Raised so the SelectedIndex assignments below do not go through the user-edit path
            // in the combo box handlers.
            silentUpdate = true;
            Control.ControlCollection controls = GetControls().Controls;
            if (!isBacnetModule)
            {
                if (page == 0)
                {
                    // If CFG_DIP_SWITCH has no value yet, only the actual baud box is filled, as
                    // BOUD_RATE times ten, and the protocol label is left as it was.
                    if (registers["CFG_DIP_SWITCH"].value != null)
                    {
                        UInt16 cfgDip = (UInt16)registers["CFG_DIP_SWITCH"].value;

                        // The low three bits pick a fixed rate. For cfgDip 14 (binary 1110), 14 &
                        // 7 = 6, so 9600 baud is shown. A value of 0 falls to default, which shows
                        // BOUD_RATE times ten, so 960 gives 9600 baud.
                        switch (cfgDip & 7)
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
                                if (registers["BOUD_RATE"].value != null)
                                    (controls.Find("actualBaudrate", true)[0] as TextBox).Text = ((UInt16)registers["BOUD_RATE"].value * 10).ToString() + " baud";
                                break;
                        }

                        // Reset before decoding so the flag reflects only the current bits.
                        isBacNetSlave = false;
                        string valStr = "";
                        // Bits 3-4. For cfgDip 14, (14 >> 3) & 3 = 1, which gives "BACnet". A
                        // result of 3 also sets isBacNetSlave.
                        switch ((cfgDip >> 3) & 3)
                        {
                            case 0:
                                valStr = "Modbus RTU";
                                break;
                            case 1:
                                valStr = "BACnet";
                                break;
                            case 2:
                                valStr = "Modbus ASCII";
                                break;
                            case 3:
                                valStr = isIpModule ? "BACnet" : "BACnet SLAVE";
                                isBacNetSlave = true;
                                break;
                            default:
                                valStr = "Unknown";
                                break;
                        }
                        (controls.Find("ProtocolType", true)[0] as TextBox).Text = valStr;

                    }
                    else if (registers["BOUD_RATE"].value != null)
                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = ((UInt16)registers["BOUD_RATE"].value * 10).ToString() + " baud";

                    // 0xFFFFFFFF means unset, and a default is shown instead. Without the IP flag
                    // and with the slave flag set, an address switch of 5 gives 826128 + 5 =
                    // 826133. Otherwise it gives 826000 + 5 = 826005. The slave flag comes from
                    // the switch above, so that switch must run first.
                    if (registers["BACNET_DEVICE_ID"].value != null)
                    {
                        UInt32 bacnetAddr = (UInt32)registers["BACNET_DEVICE_ID"].value;
                        if (bacnetAddr == 0xFFFFFFFF)
                        { //not set
                            if (isBacNetSlave && !isIpModule)
                                (controls.Find("BacnetId", true)[0] as TextBox).Text = (826128 + (UInt16)registers["ADDR_DIP_SWITCH"].value).ToString();
                            else if (registers["ADDR_DIP_SWITCH"].value != null)
                                (controls.Find("BacnetId", true)[0] as TextBox).Text = (826000 + (UInt16)registers["ADDR_DIP_SWITCH"].value).ToString();
                        }
                        else
                            (controls.Find("BacnetId", true)[0] as TextBox).Text = bacnetAddr.ToString();
                    }

                    // ModbusAddress exists only without the IP flag, hence the extra check.
                    if(!isIpModule && registers["ADDR_DIP_SWITCH"].value != null)
                        (controls.Find("ModbusAddress", true)[0] as TextBox).Text = ((UInt16)registers["ADDR_DIP_SWITCH"].value).ToString();

                    if (registers["BOUD_RATE"].value != null)
                        (controls.Find("baudrate", true)[0] as TextBox).Text = ((UInt16)registers["BOUD_RATE"].value).ToString();

                    // Register values map back to indexes by the same offsets used when editing:
                    // stop bits 1 or 2 become index 0 or 1, and data bits 7 or 8 become index 0 or
                    // 1.
                    if (registers["STOP_BITS"].value != null)
                        (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex = (UInt16)registers["STOP_BITS"].value - 1;

                    if (registers["DATA_BITS"].value != null)
                        (controls.Find("databits", true)[0] as ComboBox).SelectedIndex = (UInt16)registers["DATA_BITS"].value - 7;

                    if (registers["PARITY_BITS"].value != null)
                        (controls.Find("parity", true)[0] as ComboBox).SelectedIndex = (UInt16)registers["PARITY_BITS"].value;

                    if (registers["REPLY_DELAY"].value != null)
                        (controls.Find("response", true)[0] as TextBox).Text = ((UInt16)registers["REPLY_DELAY"].value).ToString();

                    if (registers["MODULE_TYPE_VERSION"].value != null)
                    {
                        // Only the high byte is used, split into tens and units. A value of 0x0C34
                        // gives 0x0C = 12, shown as "1.2". The low byte is ignored.
                        int verInt = ((UInt16)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                        (controls.Find("FirmwareVersion", true)[0] as Label).Text = string.Format("{0}.{1}", verInt / 10, verInt % 10);
                    }

                    // The three frame counters are 32-bit and shown as plain decimal numbers.
                    if (registers["RECEIVED_FRAMES_COUNTER"].value != null)
                        (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = ((UInt32)registers["RECEIVED_FRAMES_COUNTER"].value).ToString();

                    if (registers["ERROR_FRAMES_COUNTER"].value != null)
                        (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = ((UInt32)registers["ERROR_FRAMES_COUNTER"].value).ToString();

                    if (registers["TRANSMITTED_FRAME_COUNTER"].value != null)
                        (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = ((UInt32)registers["TRANSMITTED_FRAME_COUNTER"].value).ToString();

                    if (registers["LIVE_TIME"].value != null)
                    {
                        // LIVE_TIME is taken as seconds and turned into a TimeSpan, which
                        // CustomTimeSpan turns into the displayed text.
                        TimeSpan timeSpan = TimeSpan.FromSeconds((UInt32)registers["LIVE_TIME"].value);
                        (controls.Find("LIVE_TIME", true)[0] as TextBox).Text = timeSpan.CustomTimeSpan();
                    }
                }
            }
            else
            { //bacnet
                // In BACnet mode only the firmware property is shown, as the read value's ToString
                // text.
                if (page == 0 && registers["FIRMWARE-VERSION"].value != null)
                    (controls.Find("FirmwareVersion", true)[0] as Label).Text = registers["FIRMWARE-VERSION"].value.ToString();
            }

            // Lowered only after all writes, so user edits made afterwards reach the combo box
            // handlers again.
            silentUpdate = false;
        }

        /// <summary>
        /// Refreshes page 0 like updateControlsPageByPage, except that the editable fields and
        /// BacnetId are written only when their register status is Updated. A field the user has
        /// focused (Blocked) or edited (Changed) keeps its content. ProtocolType, BacnetId and
        /// ModbusAddress are only touched without the IP flag.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            silentUpdate = true;
            Control.ControlCollection controls = GetControls().Controls;
            if (!isBacnetModule)
            {
                if (pageId == 0)
                {
                    if (registers["CFG_DIP_SWITCH"].value != null)
                    {

                        // Decoded with the same bit layout as in updateControlsPageByPage.
                        UInt16 cfgDip = (UInt16)registers["CFG_DIP_SWITCH"].value;

                        switch (cfgDip & 7)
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
                                if (registers["BOUD_RATE"].value != null)
                                    (controls.Find("actualBaudrate", true)[0] as TextBox).Text = ((UInt16)registers["BOUD_RATE"].value * 10).ToString() + " baud";
                                break;
                        }
                        // With the IP flag, protocol decoding is skipped, so isBacNetSlave keeps
                        // whatever value an earlier refresh gave it.
                        if (!isIpModule)
                        {
                            isBacNetSlave = false;
                            string valStr = "";
                            switch ((cfgDip >> 3) & 3)
                            {
                                case 0:
                                    valStr = "Modbus RTU";
                                    break;
                                case 1:
                                    valStr = "BACnet";
                                    break;
                                case 2:
                                    valStr = "Modbus ASCII";
                                    break;
                                case 3:
                                    valStr = "BACnet SLAVE";
                                    isBacNetSlave = true;
                                    break;
                                default:
                                    valStr = "Unknown";
                                    break;
                            }
                            (controls.Find("ProtocolType", true)[0] as TextBox).Text = valStr;
                        }
                    }
                    else if (registers["BOUD_RATE"].value != null)
                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = ((UInt16)registers["BOUD_RATE"].value * 10).ToString() + " baud";
                    // The BacnetId and ModbusAddress boxes exist only for modules without the IP
                    // flag.
                    if (!isIpModule)
                    {

                        // Applies the same unset rule as updateControlsPageByPage, but only when
                        // the id register is Updated. The whole block runs only without the IP
                        // flag, so the slave check needs no IP test here.
                        if (registers["BACNET_DEVICE_ID"].status == RegisterStatus.Updated)
                        {
                            UInt32 bacnetAddr = (UInt32)registers["BACNET_DEVICE_ID"].value;
                            if (bacnetAddr == 0xFFFFFFFF)
                            { //not set
                                if (isBacNetSlave)
                                    (controls.Find("BacnetId", true)[0] as TextBox).Text = (826128 + (UInt16)registers["ADDR_DIP_SWITCH"].value).ToString();
                                else if (registers["ADDR_DIP_SWITCH"].value != null)
                                    (controls.Find("BacnetId", true)[0] as TextBox).Text = (826000 + (UInt16)registers["ADDR_DIP_SWITCH"].value).ToString();
                            }
                            else
                                (controls.Find("BacnetId", true)[0] as TextBox).Text = bacnetAddr.ToString();
                        }
                        if (registers["ADDR_DIP_SWITCH"].value != null)
                            (controls.Find("ModbusAddress", true)[0] as TextBox).Text = ((UInt16)registers["ADDR_DIP_SWITCH"].value).ToString();
                    }
                    // Each editable field below is written only when its status is Updated,
                    // leaving Blocked or Changed fields as the user left them.
                    if (registers["BOUD_RATE"].status == RegisterStatus.Updated)
                        (controls.Find("baudrate", true)[0] as TextBox).Text = ((UInt16)registers["BOUD_RATE"].value).ToString();

                    if (registers["STOP_BITS"].status == RegisterStatus.Updated)
                        (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex = (UInt16)registers["STOP_BITS"].value - 1;

                    if (registers["DATA_BITS"].status == RegisterStatus.Updated)
                        (controls.Find("databits", true)[0] as ComboBox).SelectedIndex = (UInt16)registers["DATA_BITS"].value - 7;

                    // The parity register value is used directly as the combo box index.
                    if (registers["PARITY_BITS"].status == RegisterStatus.Updated)
                        (controls.Find("parity", true)[0] as ComboBox).SelectedIndex = (int)(UInt16)registers["PARITY_BITS"].value;

                    if (registers["REPLY_DELAY"].status == RegisterStatus.Updated)
                        (controls.Find("response", true)[0] as TextBox).Text = ((UInt16)registers["REPLY_DELAY"].value).ToString();

                    // Firmware, counters and uptime are read-only, so they are written whenever
                    // they have a value, whatever their status.
                    if (registers["MODULE_TYPE_VERSION"].value != null)
                    {
                        int verInt = ((UInt16)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                        (controls.Find("FirmwareVersion", true)[0] as Label).Text = string.Format("{0}.{1}", verInt / 10, verInt % 10);
                    }

                    if (registers["RECEIVED_FRAMES_COUNTER"].value != null)
                        (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = ((UInt32)registers["RECEIVED_FRAMES_COUNTER"].value).ToString();

                    if (registers["ERROR_FRAMES_COUNTER"].value != null)
                        (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = ((UInt32)registers["ERROR_FRAMES_COUNTER"].value).ToString();

                    if (registers["TRANSMITTED_FRAME_COUNTER"].value != null)
                        (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = ((UInt32)registers["TRANSMITTED_FRAME_COUNTER"].value).ToString();

                    if (registers["LIVE_TIME"].value != null)
                    {
                        TimeSpan timeSpan = TimeSpan.FromSeconds((UInt32)registers["LIVE_TIME"].value);
                        (controls.Find("LIVE_TIME", true)[0] as TextBox).Text = timeSpan.CustomTimeSpan();
                    }




                }
            }
            else
            { //bacnet
                // Same BACnet branch as in updateControlsPageByPage: only the firmware label is
                // refreshed.
                if (pageId == 0 && registers["FIRMWARE-VERSION"].value != null)
                    (controls.Find("FirmwareVersion", true)[0] as Label).Text = registers["FIRMWARE-VERSION"].value.ToString();
            }

            silentUpdate = false;
        }

        /// <summary>
        /// Copies the current form into registers in register mode and does nothing in BACnet mode.
        /// Statuses are left unchanged. Combo box values are stored as computed int expressions:
        /// index + 1, index + 7, or the index itself.
        /// </summary>
        protected override void readControls()
        {
            if (!isBacnetModule)
            {
                Control.ControlCollection controls = GetControls().Controls;

                Reg temp = registers["BOUD_RATE"];
                UInt16 val = 0;
                // If parsing fails, val stays 0, so empty or non-numeric baud text stores 0.
                UInt16.TryParse((controls.Find("baudrate", true)[0] as TextBox).Text, out val);
                temp.value = val;
                registers["BOUD_RATE"] = temp;

                temp = registers["STOP_BITS"];
                // Index 1 stores 2 stop bits. The data bits box below stores index + 7 in the same
                // way.
                temp.value = (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex + 1;
                registers["STOP_BITS"] = temp;

                temp = registers["DATA_BITS"];
                temp.value = (controls.Find("databits", true)[0] as ComboBox).SelectedIndex + 7;
                registers["DATA_BITS"] = temp;

                temp = registers["PARITY_BITS"];
                temp.value = (controls.Find("parity", true)[0] as ComboBox).SelectedIndex;
                registers["PARITY_BITS"] = temp;

                temp = registers["REPLY_DELAY"];
                val = 0;
                // Same rule as for the baud rate: unparsable delay text stores 0.
                UInt16.TryParse((controls.Find("response", true)[0] as TextBox).Text, out val);
                temp.value = val;
                registers["REPLY_DELAY"] = temp;
            }

        }
    }
}
