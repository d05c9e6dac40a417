/*
 * Builds the configuration screen for one panel module type and ties each control to a named
 * device register. The constructors first fill the inherited register table, with each register
 * assigned to a page number. They then build one tab per page, capture template labels, attach the
 * event handlers, and render every tab once from the register values. Edits flow from control
 * events into register writes through base helpers. Device values flow back through UpdatePage,
 * which the base class calls through updateControls and updateControlsPageByPage. Page numbers,
 * tab order and UpdatePage cases must stay in step, because the selected tab index is stored as
 * the current page.
 */
namespace MixConfigurator.Modules
{
    using MixConfigurator.Classes;
    using MixConfigurator.Communication;
    using MixConfigurator.Widgets;
    using MixConfigurator.Widgets.Components;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Module subclass whose register names, page numbers and bit indexes must agree across the
    /// Add*Register, Bind* and Update* methods; a register name missing from the table makes the
    /// dictionary lookups in the handlers throw KeyNotFoundException.
    /// </summary>
    public class ModuleFP : Module
    {
        /// <summary>
        /// The call order matters. Registers must exist before BindUI and UpdateAll look them up by
        /// name. Controls must be placed in tabs before InitTemplater scans them for labels.
        /// Handlers are attached only after BuildUI sets the initial SelectedIndex values, so those
        /// set-up selections raise no register writes.
        /// </summary>
        public ModuleFP(byte addr, Modbus mb) : base(addr, mb)
        {
            BuildRegister();
            BuildUI();
            InitTemplater();
            BindUI();
            UpdateAll();
        }
        /// <summary>
        /// Same build sequence as the Modbus constructor; only the transport handed to the base
        /// class differs.
        /// </summary>
        public ModuleFP(byte addr, TCP tcp) : base(addr, tcp)
        {
            BuildRegister();
            BuildUI();
            InitTemplater();
            BindUI();
            UpdateAll();
        }
        /// <summary>
        /// Hides the base static with `new`, so the value returned depends on the static type the
        /// call is made through, not on the runtime object.
        /// </summary>
        public static new byte getId()
        {
            return 0x71;
        }
        public static new string getStaticString()
        {
            return "FP";
        }

        /// <summary>
        /// Instance counterpart of getStaticString, returning the same text.
        /// </summary>
        public override string getName()
        {
            return "FP";
        }

        /// <summary>
        /// Copies the RS485 controls straight into their registers. A failed TryParse leaves the
        /// out value at 0, so text like "abc" or an empty baud-rate box writes 0 instead of leaving
        /// the register alone.
        /// </summary>
        protected override void readControls()
        {
            ushort baudrate;
            UInt16.TryParse(this.rs485UserBaudrateTextBox.Text, out baudrate);
            SetUShort("BOUD_RATE", baudrate);
            ushort reply_delay;
            UInt16.TryParse(this.rs485ResponseDelayTextBox.Text, out reply_delay);
            SetUShort("REPLY_DELAY", reply_delay);
            // Combo index to wire value: index 0 ("1") gives 1 and index 1 ("2") gives 2.
            // UpdateRS485Tab applies the matching offset of -1 on the way back.
            ushort stop_bits = Convert.ToUInt16(this.rs485StopBitsComboBox.SelectedIndex + 1);
            SetUShort("STOP_BITS", stop_bits);
            // Index 0 ("7") gives 7 and index 1 ("8") gives 8; this is the inverse of the -7
            // offset used in UpdateRS485Tab.
            ushort data_bits = Convert.ToUInt16(this.rs485DataBitsComboBox.SelectedIndex + 7);
            SetUShort("DATA_BITS", data_bits);
            // Parity is stored as the raw index (None=0, Odd=1, Even=2). Convert.ToUInt16 throws
            // on a negative index, so this step relies on BuildRS485Tab having preselected index
            // 0.
            ushort parity_bits = Convert.ToUInt16(this.rs485ParityBitsComboBox.SelectedIndex);
            SetUShort("PARITY_BITS", parity_bits);
        }

        /// <summary>
        /// Passes false as ignoreLocked; the other base entry point below passes true, and that is
        /// the only difference between the two routes into UpdatePage.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            UpdatePage(pageId, false);
        }

        protected override void updateControlsPageByPage(int page)
        {
            UpdatePage(page, true);
        }

        /// <summary>
        /// Renders all seven pages with ignoreLocked true, in page order; the constructors call it
        /// once after binding, and it reads whatever values the register table holds at that
        /// moment.
        /// </summary>
        private void UpdateAll()
        {
            UpdateDeviceTab(true);
            UpdateKeypadTab(true);
            UpdateTemperatureTab(true);
            UpdateSetpointTab(true);
            UpdateFanTab(true);
            UpdateOccupancyTab(true);
            UpdateRS485Tab(true);
        }

        protected override void OnCreateModule()
        {
            
        }

        /// <summary>
        /// Assigns page numbers 0 to 6 in the same order BuildUI adds tabs and UpdatePage switches.
        /// The post-increments leave pageId at 6 for the last call, so the method returns the last
        /// page number (6), not the count of pages.
        /// </summary>
        private int BuildRegister()
        {
            int pageId = 0;
            AddDeviceRegister(pageId++);
            AddKeypadRegister(pageId++);
            AddTemperatureRegister(pageId++);
            AddSetpointRegister(pageId++);
            AddFanRegister(pageId++);
            AddOccupancyRegister(pageId++);
            AddRS485Register(pageId);
            return pageId;
        }

        #region MODULE_REGISTERS

        private void AddDeviceRegister(int pageId)
        {
            // Bits 0x0B and 0x0C of this register back the panel-mode and keypad-mode switches.
            // The keypad switch is on page 1, but its bit is bound here on page 0.
            registers.Add("DEVICE_CONFIGURATION", new Reg(pageId, 0xCC, RegisterSize.u16, RegisterType.RW, 9, false));
            // u32 values read as seconds by UpdateDeviceTab for the uptime label.
            registers.Add("DEVICE_UPTIME", new Reg(pageId, 0x0B, RegisterSize.u32, RegisterType.RO, null, false));

            // High byte holds the firmware version that UpdateFVLabel splits into major and minor
            // digits.
            registers.Add("DEVICE_TYPE_VERSION", new Reg(pageId, 0x00, RegisterSize.u16, RegisterType.RO, (ushort)0, false));
            // Address 0x0514 is registered three times under page-specific names (here, the FAN
            // and OCCUPANCY pages). Each page therefore carries its own copy of the subtype, which
            // its Update method checks in its low byte.
            registers.Add("DEVICE_SUBTYPE_PAGE_DEVICE", new Reg(pageId, 0x0514, RegisterSize.u16, RegisterType.RO, null, false));
        }

        private void AddLCDRegister(int pageId)
        {
            registers.Add("LCD_CONFIGURATION", new Reg(pageId, 0xCC, RegisterSize.u16, RegisterType.RW, 9, false));
            registers.Add("LCD_ILLUMINATION_FOR_ACTIVE_MODE", new Reg(pageId, 0xCE, RegisterSize.u16, RegisterType.RW, 60, false));
            registers.Add("LCD_TIME_TO_IDLE", new Reg(pageId, 0xD1, RegisterSize.u16, RegisterType.RW, 10, false));                  
        }

        private void AddKeypadRegister(int pageId)
        {
            // Same address as DEVICE_CONFIGURATION but on page 1 and read-only; the keypad switch
            // writes to DEVICE_CONFIGURATION rather than to this entry.
            registers.Add("KEYPAD_CONFIGURATION", new Reg(pageId, 0xCC, RegisterSize.u16, RegisterType.RO, 9, false));    
        }

        private void AddTemperatureRegister(int pageId)
        {
            registers.Add("TEMPERATURE_SENSOR_PRESENT", new Reg(pageId, 0x001C, RegisterSize.u16, RegisterType.RO, 4, false));

            // Signed 16-bit reading, shown through UpdateTextBox with a 0.1 factor.
            registers.Add("TEMPERATURE_SENSOR", new Reg(pageId, 0x012C, RegisterSize.s16, RegisterType.RO, null, false));
            registers.Add("TEMPERATURE_CONFIGURATION", new Reg(pageId, 0x013B, RegisterSize.u16, RegisterType.RW, 17, false));
            registers.Add("TEMPERATURE_FILTER", new Reg(pageId, 0x0132, RegisterSize.u16, RegisterType.RW, 10, false));
            registers.Add("TEMPERATURE_OFFSET", new Reg(pageId, 0x012F, RegisterSize.s16, RegisterType.RW, 0, false));
        }

        private void AddSetpointRegister(int pageId)
        {
            // Setpoint registers occupy consecutive addresses 0x05DC to 0x05E3, plus the
            // configuration word at 0x05E8. Temperatures are signed and are shown with a 0.1
            // factor.
            registers.Add("SETPOINT_CURRENT", new Reg(pageId, 0x05DC, RegisterSize.s16, RegisterType.RW, 210, false));
            registers.Add("SETPOINT_EFFECTIVE", new Reg(pageId, 0x05DD, RegisterSize.s16, RegisterType.RW, 210, false));
            registers.Add("SETPOINT_DEFAULT", new Reg(pageId, 0x05DE, RegisterSize.s16, RegisterType.RW, 210, false));
            registers.Add("SETPOINT_OFFSET", new Reg(pageId, 0x05DF, RegisterSize.s16, RegisterType.RW, 0, false));
            registers.Add("SETPOINT_LOW_LIMIT", new Reg(pageId, 0x05E0, RegisterSize.s16, RegisterType.RW, 180, false));
            registers.Add("SETPOINT_HIGH_LIMIT", new Reg(pageId, 0x05E1, RegisterSize.s16, RegisterType.RW, 240, false));
            registers.Add("SETPOINT_OFFSET_RANGE", new Reg(pageId, 0x05E2, RegisterSize.s16, RegisterType.RW, 30, false));
            registers.Add("SETPOINT_STEP", new Reg(pageId, 0x05E3, RegisterSize.u16, RegisterType.RW, 10, false));
            // Bits 0, 1, 2 and 4 are bound to the Active, Editable, operating-mode and third-point
            // controls.
            registers.Add("SETPOINT_CONFIGURATION", new Reg(pageId, 0x05E8, RegisterSize.u16, RegisterType.RW, 23, false));
        }
        private void AddFanRegister(int pageId)
        {
            // Value equals the FAN_SPEED combo index, for example 4 = "Speed 1 Auto", because
            // BindComboBox writes the index with no offset.
            registers.Add("FAN_CURRENT_SPEED", new Reg(pageId, 0x0640, RegisterSize.u16, RegisterType.RW, 0, false));
            registers.Add("FAN_MODE", new Reg(pageId, 0x0641, RegisterSize.u16, RegisterType.RW, 1, false));
            registers.Add("FAN_TYPE", new Reg(pageId, 0x0642, RegisterSize.u16, RegisterType.RW, 0, false));
            // Bit 0 = visible speed, bit 1 = editable, bit 6 = the BMS/Local control-mode combo.
            registers.Add("FAN_CONFIGURATION", new Reg(pageId, 0x064D, RegisterSize.u16, RegisterType.RW, 3, false));
            registers.Add("DEVICE_SUBTYPE_PAGE_FAN", new Reg(pageId, 0x0514, RegisterSize.u16, RegisterType.RO, null, false));
        }

        private void AddOccupancyRegister(int pageId)
        {
            // Value equals the OCCUPANCY_STATUS index, for example 3 = "Forced Occupied".
            registers.Add("OCCUPANCY_CURRENT_STATUS", new Reg(pageId, 0x06A4, RegisterSize.u16, RegisterType.RW, 0, false));
            registers.Add("OCCUPANCY_MODE", new Reg(pageId, 0x06A5, RegisterSize.u16, RegisterType.RW, 0, false));
            // Uses the same bit layout as FAN_CONFIGURATION: bit 0 visible, bit 1 editable, bit 6
            // control mode.
            registers.Add("OCCUPANCY_CONFIGURATION", new Reg(pageId, 0x06AA, RegisterSize.u16, RegisterType.RW, 3, false));
            registers.Add("DEVICE_SUBTYPE_PAGE_OCCUPANCY", new Reg(pageId, 0x0514, RegisterSize.u16, RegisterType.RO, null, false));
        }

        private void AddRS485Register(int pageId)
        {
            // The three u32 counters sit two addresses apart (0x03, 0x05, 0x07), because each
            // 32-bit value spans two 16-bit Modbus registers.
            registers.Add("RECEIVED_MESSAGES", new Reg(pageId, 0x0003, RegisterSize.u32, RegisterType.RO, null, false));
            registers.Add("ERROR_MESSAGES", new Reg(pageId, 0x0005, RegisterSize.u32, RegisterType.RO, null, false));
            registers.Add("SENT_MESSAGES", new Reg(pageId, 0x0007, RegisterSize.u32, RegisterType.RO, null, false));
            // Written both by readControls and by the baud-rate text box's leave handler.
            registers.Add("BOUD_RATE", new Reg(pageId, 0x0010, RegisterSize.u16, RegisterType.RW, 11520, false));
            registers.Add("STOP_BITS", new Reg(pageId, 0x0011, RegisterSize.u16, RegisterType.RW, 1, false));
            registers.Add("DATA_BITS", new Reg(pageId, 0x0012, RegisterSize.u16, RegisterType.RW, 8, false));
            registers.Add("PARITY_BITS", new Reg(pageId, 0x0013, RegisterSize.u16, RegisterType.RW, 0, false));
            registers.Add("REPLY_DELAY", new Reg(pageId, 0x0014, RegisterSize.u16, RegisterType.RW, 0, false));
            registers.Add("MODBUS_USER_ADDRESS", new Reg(pageId, 0x0016, RegisterSize.u16, RegisterType.RW, 1, false));

        }

        #endregion MODULE_REGISTERS

        #region MODULE_UI

        /// <summary>
        /// The selection handler records the visible tab index as the base class's currentPage.
        /// This is only meaningful because tab indexes coincide with register page numbers.
        /// </summary>
        private TabControl CreateTabControl()
        {
            TabControl tabControl = new TabControl
            {
                Dock = DockStyle.Fill
            };
            tabControl.SelectedIndexChanged += delegate (object sender, EventArgs eventArgs)
            {
                currentPage = tabControl.SelectedIndex;
            };
            return tabControl;
        }

        /// <summary>
        /// Adds a right-aligned caption to column 0 of a grid row; the matching value control is
        /// placed later in column 1 of the same row.
        /// </summary>
        private Label CreateLabel(string text, TableLayoutPanel parent, int column, int row)
        {
            Label label = new Label();
            label.Text = text;
            label.TextAlign = ContentAlignment.MiddleRight;
            label.AutoSize = true;
            label.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right);
            parent.Controls.Add(label, column, row);
            return label;
        }

        /// <summary>
        /// Each tab gets its own auto-sizing grid; cell positions are given explicitly by the
        /// Build*Tab methods.
        /// </summary>
        private TableLayoutPanel CreateTabLayout()
        {
            return new TableLayoutPanel
            {
                Padding = new Padding(10),
                AutoSize = true
            };
        }

        /// <summary>
        /// Creates the module panel through the base class, then adds the seven tabs in page order
        /// and hands the tab control to AddControl. The returned tab count (7) is ignored by the
        /// constructors.
        /// </summary>
        private int BuildUI()
        {
            CreatePanel();

            TabControl tabControl = CreateTabControl();

            FocusableTabPage deviceTab = BuildDeviceTab();
            FocusableTabPage keypadTab = BuildKeypadTab();
            FocusableTabPage temperatureTab = BuildTemperatureTab();
            FocusableTabPage setpointTab = BuildSetpointTab();
            FocusableTabPage fanTab = BuildFanTab();
            FocusableTabPage occupancyTab = BuildOccupancyTab();
            FocusableTabPage rs485Tab = BuildRS485Tab();

            tabControl.TabPages.Add(deviceTab);
            tabControl.TabPages.Add(keypadTab);
            tabControl.TabPages.Add(temperatureTab);
            tabControl.TabPages.Add(setpointTab);
            tabControl.TabPages.Add(fanTab);
            tabControl.TabPages.Add(occupancyTab);
            tabControl.TabPages.Add(rs485Tab);

            AddControl(tabControl);

            return tabControl.TabPages.Count;
        }

        /// <summary>
        /// Lays out captions first, then resets rowCounter to 1 and places value controls in column
        /// 1. The result is: row 0 title, 1 Panel Active, 2 blank spacer, 3 Info title, 4 Model, 5
        /// Uptime, 6 Firmware Version.
        /// </summary>
        private Widgets.Components.FocusableTabPage BuildDeviceTab()
        {
            int rowCounter = 0;

            FocusableTabPage tab = new FocusableTabPage
            {
                Text = "Device"
            };

            TableLayoutPanel layout = CreateTabLayout();
            tab.Controls.Add(layout);

            Label title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "Device Configuration";
            title.TextAlign = ContentAlignment.MiddleCenter;
            layout.Controls.Add(title, 0, rowCounter++);
            layout.SetColumnSpan(title, 2);

            CreateLabel("Panel Active", layout, 0, rowCounter++);

            // Text-less full-width label used purely as a spacer row between the configuration and
            // info sections.
            title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            layout.Controls.Add(title, 0, rowCounter++);
            layout.SetColumnSpan(title, 2);

            title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "Info";
            title.TextAlign = ContentAlignment.MiddleCenter;

            layout.Controls.Add(title, 0, rowCounter++);
            layout.SetColumnSpan(title, 2);

            CreateLabel("Model", layout, 0, rowCounter++);
            CreateLabel("Uptime", layout, 0, rowCounter++);
            CreateLabel("Firmware Version", layout, 0, rowCounter++);

            deviceModelLabel.TextAlign = ContentAlignment.MiddleLeft;
            deviceUptimeLabel.TextAlign = ContentAlignment.MiddleLeft;
            deviceFirmwareVersionLabel.TextAlign = ContentAlignment.MiddleLeft;

            // After the switch lands on row 1 the counter is 2; adding 2 skips the spacer and the
            // Info title, so the Model value lands on row 4 beside its caption.
            rowCounter = 1;            
            layout.Controls.Add(this.devicePanelModeSwitch, 1, rowCounter++);
            rowCounter += 2;                       
            layout.Controls.Add(deviceModelLabel, 1, rowCounter++);
            layout.Controls.Add(deviceUptimeLabel, 1, rowCounter++);
            layout.Controls.Add(deviceFirmwareVersionLabel, 1, rowCounter++);            

            return tab;
        }

        private Widgets.Components.FocusableTabPage BuildLCDTab()
        {
            FocusableTabPage tab = new FocusableTabPage
            {
                Text = "LCD"
            };

            TableLayoutPanel layout = CreateTabLayout();
            tab.Controls.Add(layout);

            int rowCounter = 0;

            Label title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "LCD Configuration";
            title.TextAlign = ContentAlignment.MiddleCenter;
            layout.Controls.Add(title, 0, rowCounter++);
            layout.SetColumnSpan(title, 2);

            CreateLabel("Background Illumination LCD For Active Mode [%]", layout, 0, rowCounter++);
            CreateLabel("Background LCD Illumination", layout, 0, rowCounter++);
            CreateLabel("Background Illumination LCD Time To Idle [s]", layout, 0, rowCounter++);

            rowCounter = 1;
            layout.Controls.Add(lcdActiveValueTextBox, 1, rowCounter++);
            layout.Controls.Add(lcdIlluminationSwitch, 1, rowCounter++);
            layout.Controls.Add(lcdTimeToIdleTextBox, 1, rowCounter++);

            return tab;
        }

        /// <summary>
        /// Row 0 title, row 1 keypad mode; the single-space caption on row 2 only pads the grid.
        /// </summary>
        private Widgets.Components.FocusableTabPage BuildKeypadTab()
        {
            FocusableTabPage tab = new FocusableTabPage
            {
                Text = "Keypad"
            };

            TableLayoutPanel layout = CreateTabLayout();
            tab.Controls.Add(layout);

            int rowCounter = 0;

            Label title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "Key Pad Configuration";
            title.TextAlign = ContentAlignment.MiddleCenter;   
                  
            // The title takes row 0 without a post-increment, so the separate rowCounter++ below
            // moves the captions to row 1.
            layout.Controls.Add(title, 0, rowCounter);
            layout.SetColumnSpan(title, 2);

            rowCounter++;
                    
            CreateLabel("Keypad Mode", layout, 0, rowCounter++);
            CreateLabel(" ", layout, 0, rowCounter);

            rowCounter = 1;
            layout.Controls.Add(this.keypadModeSwitch, 1, rowCounter++);

            return tab;
        }

        /// <summary>
        /// Rows 1 to 4 pair captions with the current reading, two switches and the offset box. The
        /// current reading is read-only because no handler is bound to it.
        /// </summary>
        private Widgets.Components.FocusableTabPage BuildTemperatureTab()
        {
            FocusableTabPage tab = new FocusableTabPage
            {
                Text = "Temperature"
            };

            TableLayoutPanel layout = CreateTabLayout();

            int rowCounter = 0;

            Label title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "Temperature Configuration";
            title.TextAlign = ContentAlignment.MiddleCenter;
            layout.Controls.Add(title, 0, rowCounter++);
            layout.SetColumnSpan(title, 2);

            tab.Controls.Add(layout);

            CreateLabel("Current temperature [°C]", layout, 0, rowCounter++);
            CreateLabel("Active", layout, 0, rowCounter++);
            CreateLabel("Third Point Active", layout, 0, rowCounter++);
            CreateLabel("Temperature Offset [°C]", layout, 0, rowCounter++);
            this.tempCurrentTextBox.ReadOnly = true;

            rowCounter = 1;
            layout.Controls.Add(tempCurrentTextBox, 1, rowCounter++);
            layout.Controls.Add(tempActiveSwitch, 1, rowCounter++);
            layout.Controls.Add(tempThirdPointSwitch, 1, rowCounter++);
            layout.Controls.Add(tempOffsetTextBox, 1, rowCounter++);

            return tab;
        }

        /// <summary>
        /// Eleven caption rows (1 to 11) paired with eleven value controls in the same order. The
        /// effective setpoint box is read-only and has no write binding in BindSetpointTab.
        /// </summary>
        private Widgets.Components.FocusableTabPage BuildSetpointTab()
        {
            FocusableTabPage tab = new FocusableTabPage
            {
                Text = "Setpoint"
            };

            TableLayoutPanel layout = CreateTabLayout();
            tab.Controls.Add(layout);

            int rowCounter = 0;

            Label title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "Setpoint Configuration";
            title.TextAlign = ContentAlignment.MiddleCenter;
            layout.Controls.Add(title, 0, rowCounter++);
            layout.SetColumnSpan(title, 2);

            CreateLabel("Active", layout, 0, rowCounter++);
            CreateLabel("Editable", layout, 0, rowCounter++);
            CreateLabel("Current setpoint [°C]", layout, 0, rowCounter++);
            CreateLabel("Effective setpoint [°C]", layout, 0, rowCounter++);
            CreateLabel("Offset setpoint [°C]", layout, 0, rowCounter++);
            CreateLabel("Operating mode", layout, 0, rowCounter++);
            CreateLabel("Third point active", layout, 0, rowCounter++);
            CreateLabel("Default setpoint [°C]", layout, 0, rowCounter++);
            CreateLabel("Low limit [°C]", layout, 0, rowCounter++);
            CreateLabel("High limit [°C]", layout, 0, rowCounter++);
            CreateLabel("Offset range [°C]", layout, 0, rowCounter++);


            setpointEffectiveTextBox.ReadOnly = true;

            // Index 0 "Offset Value" clears bit 2 of SETPOINT_CONFIGURATION and index 1 "Setpoint
            // Value" sets it, through BindComboBoxBinary.
            this.setpointOperatingModeComboBox.Items.AddRange(SETPOINT_OPERATING_MODES);

            this.setpointOperatingModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            // Set before BindUI attaches handlers, so this default selection does not trigger a
            // register write.
            this.setpointOperatingModeComboBox.SelectedIndex = 0;

            rowCounter = 1;

            layout.Controls.Add(setpointActiveSwitch, 1, rowCounter++);
            layout.Controls.Add(setpointEditableSwitch, 1, rowCounter++);
            layout.Controls.Add(setpointCurrentTextBox, 1, rowCounter++);
            layout.Controls.Add(setpointEffectiveTextBox, 1, rowCounter++);
            layout.Controls.Add(setpointOffsetTexBox, 1, rowCounter++);
            layout.Controls.Add(setpointOperatingModeComboBox, 1, rowCounter++);
            layout.Controls.Add(setpointThirdPointSwitch, 1, rowCounter++);
            layout.Controls.Add(setpointDefaultTextBox, 1, rowCounter++);
            layout.Controls.Add(setpointLowLimitTextBox, 1, rowCounter++);
            layout.Controls.Add(setpointHighLimitTextBox, 1, rowCounter++);
            layout.Controls.Add(setpointOffsetRangeTextbox, 1, rowCounter++);

            return tab;
        }

        /// <summary>
        /// Six rows pairing captions with four combos and two switches. Every combo is preselected
        /// to index 0 before binding, so no write is raised here.
        /// </summary>
        private Widgets.Components.FocusableTabPage BuildFanTab()
        {
            FocusableTabPage tab = new FocusableTabPage
            {
                Text = "Fan"
            };

            TableLayoutPanel layout = CreateTabLayout();
            tab.Controls.Add(layout);

            int rowCounter = 0;

            Label title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "Fan Configuration";
            title.TextAlign = ContentAlignment.MiddleCenter;
            layout.Controls.Add(title, 0, rowCounter++);
            layout.SetColumnSpan(title, 2);

            CreateLabel("Fan Current Speed", layout, 0, rowCounter++);
            CreateLabel("Fan Current Mode", layout, 0, rowCounter++);
            CreateLabel("Visible Fan Current Speed", layout, 0, rowCounter++);
            CreateLabel("Editable", layout, 0, rowCounter++);
            CreateLabel("Mode", layout, 0, rowCounter++);
            CreateLabel("Fan Type", layout, 0, rowCounter++);

            this.fanCurrentSpeedComboBox.Items.AddRange(FAN_SPEED);
            this.fanCurrentSpeedComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            this.fanModeComboBox.Items.AddRange(FAN_MODE);
            this.fanModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;                   

            this.fanControlModeComboBox.Items.AddRange(FAN_CONTROL);
            this.fanControlModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            this.fanTypeComboBox.Items.AddRange(FAN_TYPE);
            this.fanTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            // Preselection happens before BindUI runs, so these assignments raise no register
            // writes.
            this.fanCurrentSpeedComboBox.SelectedIndex = 0;
            this.fanModeComboBox.SelectedIndex = 0;
            this.fanControlModeComboBox.SelectedIndex = 0;
            this.fanTypeComboBox.SelectedIndex = 0;

            rowCounter = 1;

            layout.Controls.Add(fanCurrentSpeedComboBox, 1, rowCounter++);
            layout.Controls.Add(fanModeComboBox, 1, rowCounter++);
            layout.Controls.Add(fanVisibleCurrentSpeed, 1, rowCounter++);
            layout.Controls.Add(fanEditableSwitch, 1, rowCounter++);
            layout.Controls.Add(fanControlModeComboBox, 1, rowCounter++);
            layout.Controls.Add(fanTypeComboBox, 1, rowCounter++);

            return tab;
        }

        /// <summary>
        /// Five rows of occupancy controls. The three combos are filled and preselected before
        /// binding, as on the fan tab.
        /// </summary>
        private Widgets.Components.FocusableTabPage BuildOccupancyTab()
        {
            FocusableTabPage tab = new FocusableTabPage
            {
                Text = "Occupancy"
            };

            TableLayoutPanel layout = CreateTabLayout();
            tab.Controls.Add(layout);

            int rowCounter = 0;

            Label title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "Occupancy Configuration";
            title.TextAlign = ContentAlignment.MiddleCenter;
            layout.Controls.Add(title, 0, rowCounter++);
            layout.SetColumnSpan(title, 2);

            CreateLabel("Occupancy Current Status", layout, 0, rowCounter++);
            CreateLabel("Occupancy Current Mode", layout, 0, rowCounter++);
            CreateLabel("Visible Occupied Status", layout, 0, rowCounter++);
            CreateLabel("Editable", layout, 0, rowCounter++);
            CreateLabel("Mode", layout, 0, rowCounter++);

            this.occupancyStatusComboBox.Items.AddRange(OCCUPANCY_STATUS);
            this.occupancyStatusComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            this.occupancyModeComboBox.Items.AddRange(OCCUPANCY_MODE);
            this.occupancyModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;            

            this.occupancyControlModeComboBox.Items.AddRange(OCCUPANCY_CONTROL_MODE);
            this.occupancyControlModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            this.occupancyStatusComboBox.SelectedIndex = 0;
            this.occupancyModeComboBox.SelectedIndex = 0;
            this.occupancyControlModeComboBox.SelectedIndex = 0;
            
            rowCounter = 1;

            layout.Controls.Add(occupancyStatusComboBox, 1, rowCounter++);
            layout.Controls.Add(occupancyModeComboBox, 1, rowCounter++);
            layout.Controls.Add(occupancyVisibleOccupiedStatusSwitch, 1, rowCounter++);
            layout.Controls.Add(occupancyEditableSwitch, 1, rowCounter++);
            layout.Controls.Add(occupancyControlModeComboBox, 1, rowCounter++);

            return tab;
        }

        /// <summary>
        /// The layout is kept in the rsLayout field because RS485RemoveHighlights repaints every
        /// control in it. Captions fill rows 0 to 11: title, six settings, a blank spacer on row 7,
        /// the Statistics title on row 8, then three counters on rows 9 to 11.
        /// </summary>
        private Widgets.Components.FocusableTabPage BuildRS485Tab()
        {
            FocusableTabPage tab = new FocusableTabPage
            {
                Text = "RS485 Configuration"
            };

            rsLayout = CreateTabLayout();
            tab.Controls.Add(rsLayout);

            int rowCounter = 0;

            Label title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "Communication Configuration";
            title.TextAlign = ContentAlignment.MiddleCenter;
            rsLayout.Controls.Add(title, 0, rowCounter++);
            rsLayout.SetColumnSpan(title, 2);

            CreateLabel("Modbus Address", rsLayout, 0, rowCounter++);
            CreateLabel("User Baudrate", rsLayout, 0, rowCounter++);
            CreateLabel("Stop Bits", rsLayout, 0, rowCounter++);
            CreateLabel("Data Bits", rsLayout, 0, rowCounter++);
            CreateLabel("Parity Bits", rsLayout, 0, rowCounter++);
            CreateLabel("Response Delay [ms]", rsLayout, 0, rowCounter++);

            title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);

            rsLayout.Controls.Add(title, 0, rowCounter++);
            rsLayout.SetColumnSpan(title, 2);

            title = new Label();
            title.AutoSize = true;
            title.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            title.Text = "Statistics";
            title.TextAlign = ContentAlignment.MiddleCenter;

            rsLayout.Controls.Add(title, 0, rowCounter++);
            rsLayout.SetColumnSpan(title, 2);

            CreateLabel("Received Messages", rsLayout, 0, rowCounter++);
            CreateLabel("Error Messages", rsLayout, 0, rowCounter++);
            // No increment here, so rowCounter stays 11; it is reassigned below in any case.
            CreateLabel("Sent Messages", rsLayout, 0, rowCounter);

            this.rs485StopBitsComboBox.Items.AddRange(RS485_STOP_BITS);
            this.rs485StopBitsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.rs485StopBitsComboBox.SelectedIndex = 0;


            this.rs485DataBitsComboBox.Items.AddRange(RS485_DATA_BITS);
            this.rs485DataBitsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.rs485DataBitsComboBox.SelectedIndex = 0;

            this.rs485ParityBitsComboBox.Items.AddRange(RS485_PARITY_BITS);
            this.rs485ParityBitsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.rs485ParityBitsComboBox.SelectedIndex = 0;

            this.rs485ReloadSettingsLabel.Text = reloadSettingsLabelText;
            this.rs485ReloadSettingsLabel.AutoSize = true;
            // Hidden until a setting edit calls HighlightReloadSettingsControls.
            this.rs485ReloadSettingsLabel.Visible = false;

            this.rs485ReloadSettingsButton.Text = reloadSettingsButtonText;
            this.rs485ReloadSettingsButton.Width = 150;
            this.rs485ReloadSettingsButton.Margin = new Padding(100, 20, 0, 0);

            this.rs485ReceivedMessagesLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.rs485ErrorMessagesLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.rs485SentMessagesLabel.TextAlign = ContentAlignment.MiddleLeft;

            // Values fill rows 1 to 6. The counter then reaches 7 and += 2 skips the spacer and
            // the Statistics title, so the counters land on rows 9 to 11. The reload button goes
            // on row 12 and its warning label on row 13, both spanning the full width.
            rowCounter = 1;
            rsLayout.Controls.Add(rs485ModbusUserAddressTextBox, 1, rowCounter++);
            rsLayout.Controls.Add(rs485UserBaudrateTextBox, 1, rowCounter++);
            rsLayout.Controls.Add(rs485StopBitsComboBox, 1, rowCounter++);
            rsLayout.Controls.Add(rs485DataBitsComboBox, 1, rowCounter++);
            rsLayout.Controls.Add(rs485ParityBitsComboBox, 1, rowCounter++);
            rsLayout.Controls.Add(rs485ResponseDelayTextBox, 1, rowCounter++);
            rowCounter += 2;
            rsLayout.Controls.Add(rs485ReceivedMessagesLabel, 1, rowCounter++);
            rsLayout.Controls.Add(rs485ErrorMessagesLabel, 1, rowCounter++);
            rsLayout.Controls.Add(rs485SentMessagesLabel, 1, rowCounter++);
            rsLayout.Controls.Add(this.rs485ReloadSettingsButton, 0, rowCounter++);
            rsLayout.SetColumnSpan(this.rs485ReloadSettingsButton, 3);
            rsLayout.Controls.Add(this.rs485ReloadSettingsLabel, 0, rowCounter);
            rsLayout.SetColumnSpan(this.rs485ReloadSettingsLabel, 3);

            return tab;
        }

        /// <summary>
        /// Reloads module settings. When online mode is off, it first offers a full read/write
        /// pass. That pass is started asynchronously, and the UI thread then blocks for 1.5 s;
        /// reloadModule runs after that pause without waiting for the worker to finish. If the user
        /// declines, or the worker is already busy, the method returns without reloading. With
        /// online mode on, it reloads straight away. After a reload, all RS485 highlights are
        /// cleared.
        /// </summary>
        private void ReloadSettingsDelegate(object sender, EventArgs eventArgs)
        {
            if (!this.onlineSwitch.Checked)
            {
                if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    if (!this.readWriteWorker.IsBusy)
                    {
                        base.readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                        System.Threading.Thread.Sleep(1500);
                    }
                    else
                    {
                        MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
            }
            base.reloadModule();
            RS485RemoveHighlights();

        }

        /// <summary>
        /// Delegates to the first open form, which is cast to MainWindow. The cast throws
        /// InvalidCastException if that form is of another type.
        /// </summary>
        private void ChangeBACnetIDDelegate(object sender, EventArgs eventArgs)
        {
            ((MainWindow)Application.OpenForms[0]).ChangeDeviceBacnetId(false, 0);
        }

        /// <summary>
        /// Follows the same online-mode guard as ReloadSettingsDelegate: an optional asynchronous
        /// write-all pass with a 1.5 s pause, or abort. It then calls the base resyncBACnetID.
        /// </summary>
        private void ResyncBACnetIDDelegate(object sender, EventArgs eventArgs)
        {
            if (!this.onlineSwitch.Checked)
            {
                if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing resync action. Do you want to write data to the device and then resync BACnetID?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    if (!this.readWriteWorker.IsBusy)
                    {
                        base.readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                        System.Threading.Thread.Sleep(1500);
                    }
                    else
                    {
                        MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Resync BACnetID action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
            }
            base.resyncBACnetID();
        }


        /// <summary>
        /// Paints every child of the RS485 grid black, which includes titles, captions, the button
        /// and the warning label. It then restores the button text and hides the warning.
        /// </summary>
        private void RS485RemoveHighlights()
        {
            foreach (var x in rsLayout.Controls)
            {
                (x as Control).ForeColor = Color.Black;
            }
            NormalizeReloadSettingsControls();
        }

        /// <summary>
        /// Reached from the RS485 combos' SelectionChangeCommitted, which fires only on user
        /// selection, not on programmatic changes. It is also reached from the text boxes' leave
        /// handler when a value was accepted. It marks the edited control red and shows the reload
        /// warning.
        /// </summary>
        private void RS485HighlightDelegate(object sender, EventArgs eventArgs)
        {
            if (sender is Control)
            {
                (sender as Control).ForeColor = Color.Red;
            }
            HighlightReloadSettingsControls();
        }

        private void HighlightReloadSettingsControls()
        {
            this.rs485ReloadSettingsButton.Text = reloadSettingsButtonTextHighlighted;
            this.rs485ReloadSettingsButton.ForeColor = Color.Red;
            this.rs485ReloadSettingsLabel.ForeColor = Color.Red;
            this.rs485ReloadSettingsLabel.Visible = true;
        }
        /// <summary>
        /// Does not reset the label's colour; the label is hidden here, and RS485RemoveHighlights
        /// repaints it black through the grid loop.
        /// </summary>
        private void NormalizeReloadSettingsControls()
        {
            this.rs485ReloadSettingsButton.Text = reloadSettingsButtonText;
            this.rs485ReloadSettingsButton.ForeColor = Color.Black;
            this.rs485ReloadSettingsLabel.Visible = false;
        }

        #endregion MODULE_UI

        #region EVENTS_BINDING

        /// <summary>
        /// The closure captures registerName, so each control locks its own register through
        /// BlockRegister as soon as it gains focus.
        /// </summary>
        private EventHandler BlockOnEnterEnterHandler(string registerName)
        {
            return delegate (object sender, EventArgs eventArgs)
            {
                BlockRegister(registerName);
            };
        }

        /// <summary>
        /// Converts the text box contents on focus loss. Scaling and limits are passed through to
        /// ParseAndSetRegister, with the Int16 range as the default bounds.
        /// </summary>
        private EventHandler TextBoxLeaveHandler(string registerName, float multiplier = 1, float offset = 0, float min = Int16.MinValue, float max = Int16.MaxValue)
        {
            return delegate (object sender, EventArgs eventArgs)
            {
                TextBox tb = sender as TextBox;
                ParseAndSetRegister(registerName, tb.Text, multiplier, offset, min, max);
            };
        }

        /// <summary>
        /// Like TextBoxLeaveHandler, but it highlights the reload controls only when
        /// ParseAndSetRegister returns true; text it does not accept leaves the highlight state
        /// unchanged.
        /// </summary>
        private EventHandler TextBoxLeaveHighlightHandler(string registerName, float multiplier = 1, float offset = 0, float min = Int16.MinValue, float max = Int16.MaxValue)
        {
            return delegate (object sender, EventArgs eventArgs)
            {
                TextBox tb = sender as TextBox;
                if (ParseAndSetRegister(registerName, tb.Text, multiplier, offset, min, max))
                {
                    this.RS485HighlightDelegate(sender, eventArgs);
                }
            };
        }

        /// <summary>
        /// Writes SelectedIndex + offset only when the register already holds a value and that
        /// value differs. For STOP_BITS (offset 1), index 1 gives 2, and nothing is written if the
        /// register already holds 2.
        /// </summary>
        private EventHandler ComboBoxChangedHandler(string registerName, int offset = 0)
        {
            return delegate (object sender, EventArgs eventArgs)
            {
                ComboBox cb = sender as ComboBox;
                // Equals on a boxed value also compares types, so the skip applies only when value
                // holds a ushort; a null value skips the write entirely.
                if (registers[registerName].value != null && !registers[registerName].value.Equals((ushort)(cb.SelectedIndex + offset)))
                {
                    SetUShort(registerName, (ushort)(cb.SelectedIndex + offset));
                }
            };
        }

        /// <summary>
        /// Any index above 0 sets the bit and index 0 clears it. There is no change check here, so
        /// every SelectedIndexChanged event calls SetRegisterBit.
        /// </summary>
        private EventHandler ComboBoxChangedBinaryHandler(string registerName, byte bitIndex)
        {
            return delegate (object sender, EventArgs eventArgs)
            {
                ComboBox cb = sender as ComboBox;
                SetRegisterBit(registerName, bitIndex, cb.SelectedIndex > 0);
            };
        }

        /// <summary>
        /// Enter locks the register and Leave writes it. Scaling and limits are applied only when
        /// writing.
        /// </summary>
        private void BindTextBox(TextBox textBox, string registerName, float multiplier = 1, float offset = 0, float min = Int16.MinValue, float max = Int16.MaxValue)
        {
            textBox.Enter += BlockOnEnterEnterHandler(registerName);
            textBox.Leave += TextBoxLeaveHandler(registerName, multiplier, offset, min, max);
        }

        /// <summary>
        /// RS485 variant whose leave handler also triggers the reload highlight.
        /// </summary>
        private void BindRSTextBox(TextBox textBox, string registerName, float multiplier = 1, float offset = 0, float min = Int16.MinValue, float max = Int16.MaxValue)
        {
            textBox.Enter += BlockOnEnterEnterHandler(registerName);
            textBox.Leave += TextBoxLeaveHighlightHandler(registerName, multiplier, offset, min, max);
        }
        /// <summary>
        /// The offset is added to the index before writing. UpdateRS485Tab uses the negated offset
        /// to map a register value back to an index.
        /// </summary>
        private void BindComboBox(ComboBox comboBox, string registerName, int offset = 0)
        {
            comboBox.Enter += BlockOnEnterEnterHandler(registerName);
            comboBox.SelectedIndexChanged += ComboBoxChangedHandler(registerName, offset);
        }

        private void BindComboBoxBinary(ComboBox comboBox, string registerName, byte bitIndex)
        {
            comboBox.Enter += BlockOnEnterEnterHandler(registerName);
            comboBox.SelectedIndexChanged += ComboBoxChangedBinaryHandler(registerName, bitIndex);
        }

        /// <summary>
        /// The written bit is Checked XOR invert. With invert true, a checked switch clears the bit
        /// and an unchecked one sets it. No Enter handler is attached, so check boxes never lock
        /// their register.
        /// </summary>
        private void BindCheckBox(CheckBox checkBox, string registerName, byte bitIndex, bool invert = false)
        {
            checkBox.CheckedChanged += delegate (object sender, EventArgs eventArgs)
            {
                SetRegisterBit(registerName, bitIndex, checkBox.Checked ^ invert);
            };
        }

        /// <summary>
        /// Attaches handlers tab by tab in page order; it must run after BuildUI because it relies
        /// on the combos already being filled and preselected.
        /// </summary>
        private void BindUI()
        {
            BindDeviceTab();
            BindKeypadTab();
            BindTemperatureTab();
            BindSetpointTab();
            BindFanTab();
            BindOccupancyTab();
            BindRS485Tab();
        }

        private void BindDeviceTab()
        {
            // Inverted binding: switching the panel on clears bit 0x0B (bit 11) of
            // DEVICE_CONFIGURATION.
            BindCheckBox(this.devicePanelModeSwitch, "DEVICE_CONFIGURATION", 0x0B, true);
        }

        private void BindLCDTab()
        {
            BindTextBox(this.lcdActiveValueTextBox, "LCD_ILLUMINATION_FOR_ACTIVE_MODE", 1, 0, 0, 100);
            BindTextBox(this.lcdTimeToIdleTextBox, "LCD_TIME_TO_IDLE", 1, 0, Int16.MinValue, Int16.MaxValue);
            BindCheckBox(this.lcdIlluminationSwitch, "LCD_CONFIGURATION", 3);
        }

        private void BindKeypadTab()
        {
            // Binds to DEVICE_CONFIGURATION bit 0x0C (bit 12), inverted, so the keypad switch
            // edits a page 0 register from the page 1 tab.
            BindCheckBox(this.keypadModeSwitch, "DEVICE_CONFIGURATION", 0x0C, true);
        }

        private void BindTemperatureTab()
        {
            // Multiplier 10 on write pairs with the 0.1 factor UpdateTemperatureTab uses for
            // display.
            BindTextBox(this.tempOffsetTextBox, "TEMPERATURE_OFFSET", 10, 0, Int16.MinValue, Int16.MaxValue);
            BindCheckBox(this.tempActiveSwitch, "TEMPERATURE_CONFIGURATION", 0);
            BindCheckBox(this.tempThirdPointSwitch, "TEMPERATURE_CONFIGURATION", 4);
        }

        private void BindSetpointTab()
        {
            // Every setpoint box writes with factor 10 and is shown with factor 0.1, so the raw
            // value 210 is displayed as 21. The effective setpoint box gets no binding.
            BindTextBox(this.setpointCurrentTextBox, "SETPOINT_CURRENT", 10, 0, Int16.MinValue, Int16.MaxValue);
            BindTextBox(this.setpointOffsetTexBox, "SETPOINT_OFFSET", 10, 0, Int16.MinValue, Int16.MaxValue);
            BindTextBox(this.setpointDefaultTextBox, "SETPOINT_DEFAULT", 10, 0, Int16.MinValue, Int16.MaxValue);
            BindTextBox(this.setpointLowLimitTextBox, "SETPOINT_LOW_LIMIT", 10, 0, Int16.MinValue, Int16.MaxValue);
            BindTextBox(this.setpointHighLimitTextBox, "SETPOINT_HIGH_LIMIT", 10, 0, Int16.MinValue, Int16.MaxValue);
            BindTextBox(this.setpointOffsetRangeTextbox, "SETPOINT_OFFSET_RANGE", 10, 0, Int16.MinValue, Int16.MaxValue);
            BindCheckBox(this.setpointActiveSwitch, "SETPOINT_CONFIGURATION", 0);
            BindCheckBox(this.setpointEditableSwitch, "SETPOINT_CONFIGURATION", 1);
            BindComboBoxBinary(this.setpointOperatingModeComboBox, "SETPOINT_CONFIGURATION", 2);
            BindCheckBox(this.setpointThirdPointSwitch, "SETPOINT_CONFIGURATION", 4);
        }

        private void BindFanTab()
        {
            // FAN_CURRENT_SPEED, FAN_MODE and FAN_TYPE store the combo index unchanged, so array
            // order in FAN_SPEED, FAN_MODE and FAN_TYPE defines the wire values.
            BindComboBox(this.fanCurrentSpeedComboBox, "FAN_CURRENT_SPEED");
            BindComboBox(this.fanModeComboBox, "FAN_MODE");
            BindComboBox(this.fanTypeComboBox, "FAN_TYPE");
            BindComboBoxBinary(this.fanControlModeComboBox, "FAN_CONFIGURATION", 6);
            BindCheckBox(this.fanEditableSwitch, "FAN_CONFIGURATION", 1);
            BindCheckBox(this.fanVisibleCurrentSpeed, "FAN_CONFIGURATION", 0);
        }

        private void BindOccupancyTab()
        {
            BindComboBox(this.occupancyStatusComboBox, "OCCUPANCY_CURRENT_STATUS");
            BindComboBox(this.occupancyModeComboBox, "OCCUPANCY_MODE");
            BindComboBoxBinary(this.occupancyControlModeComboBox, "OCCUPANCY_CONFIGURATION", 6);
            BindCheckBox(this.occupancyEditableSwitch, "OCCUPANCY_CONFIGURATION", 1);
            BindCheckBox(this.occupancyVisibleOccupiedStatusSwitch, "OCCUPANCY_CONFIGURATION", 0);
        }

        /// <summary>
        /// Every RS485 setting gets two paths: a register write, and a red highlight that prompts a
        /// settings reload. The combos raise the highlight through SelectionChangeCommitted, and
        /// the text boxes through their leave handler.
        /// </summary>
        private void BindRS485Tab()
        {
            BindRSTextBox(this.rs485ResponseDelayTextBox, "REPLY_DELAY", 1, 0, Int16.MinValue, Int16.MaxValue);

            // Offsets 1 and 7 turn indexes 0 and 1 into stop bits 1 and 2 and into data bits 7 and
            // 8.
            BindComboBox(this.rs485StopBitsComboBox, "STOP_BITS", 1);
            BindComboBox(this.rs485DataBitsComboBox, "DATA_BITS", 7);
            BindComboBox(this.rs485ParityBitsComboBox, "PARITY_BITS", 0);

            this.rs485StopBitsComboBox.SelectionChangeCommitted += this.RS485HighlightDelegate;
            this.rs485DataBitsComboBox.SelectionChangeCommitted += this.RS485HighlightDelegate;
            this.rs485ParityBitsComboBox.SelectionChangeCommitted += this.RS485HighlightDelegate;


            BindRSTextBox(this.rs485ModbusUserAddressTextBox, "MODBUS_USER_ADDRESS", 1, 0, Int16.MinValue, Int16.MaxValue);

            BindRSTextBox(this.rs485UserBaudrateTextBox, "BOUD_RATE", 1, 0, Int16.MinValue, Int16.MaxValue);
            this.rs485ReloadSettingsButton.Click += this.ReloadSettingsDelegate;
        }

        #endregion EVENTS_BINDING

        #region UPDATE_UI

        /// <summary>
        /// Takes the high byte and splits it into decimal digits. For example, 0x1F00 &gt;&gt; 8 =
        /// 31, shown as "3.1", and 0x0C00 gives 12, shown as "1.2".
        /// </summary>
        private void UpdateFVLabel(Label label, string fvRegisterName)
        {
            int rawFW = GetUShort(fvRegisterName) >> 8;
            label.Text = string.Format("{0}.{1}", rawFW / 10, rawFW % 10);
        }

        /// <summary>
        /// Page numbers match BuildRegister and the tab order; any other page number is ignored.
        /// </summary>
        private void UpdatePage(int pageId, bool ignoreLocked)
        {
            switch (pageId)
            {
                case 0:
                    this.UpdateDeviceTab(ignoreLocked);
                    break;
                case 1:
                    this.UpdateKeypadTab(ignoreLocked);
                    break;
                case 2:
                    this.UpdateTemperatureTab(ignoreLocked);
                    break;
                case 3:
                    this.UpdateSetpointTab(ignoreLocked);
                    break;
                case 4:
                    this.UpdateFanTab(ignoreLocked);
                    break;
                case 5:
                    this.UpdateOccupancyTab(ignoreLocked);
                    break;
                case 6:
                    this.UpdateRS485Tab(ignoreLocked);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Also the only caller of UpdateTemplates, so template labels refresh only when page 0 is
        /// updated.
        /// </summary>
        private void UpdateDeviceTab(bool ignoreLocked)
        {
            UpdateCheckBox(this.devicePanelModeSwitch, "DEVICE_CONFIGURATION", 0x0B, ignoreLocked, true);
            UpdateFVLabel(this.deviceFirmwareVersionLabel, "DEVICE_TYPE_VERSION");
            this.deviceModelLabel.Text = getModel();
            this.deviceUptimeLabel.Text = TimeSpanExtensions.CustomTimeSpan(TimeSpan.FromSeconds(Convert.ToDouble(registers["DEVICE_UPTIME"].value)));
            UpdateTemplates();
        }
        /// <summary>
        /// Only the low byte of the subtype is compared. For example, 0x010B &amp; 0xFF = 11 gives
        /// "FP-4B", 10 gives "FP-2B", and any other value, including a null read as 0, gives an
        /// empty string.
        /// </summary>
        private string getModel()
        {
            string model = "";
            switch (Convert.ToInt32(registers["DEVICE_SUBTYPE_PAGE_DEVICE"].value) & 0xFF)
            {
                case 10:
                    model = "FP-2B";
                    break;
                case 11:
                    model = "FP-4B";
                    break;
            }
            return model;
        }

        private void UpdateLCDTab(bool ignoreLocked)
        {
            UpdateTextBox(this.lcdActiveValueTextBox, "LCD_ILLUMINATION_FOR_ACTIVE_MODE", ignoreLocked);
            UpdateTextBox(this.lcdTimeToIdleTextBox, "LCD_TIME_TO_IDLE", ignoreLocked);
            UpdateCheckBox(this.lcdIlluminationSwitch, "LCD_CONFIGURATION", 3, ignoreLocked);
        }

        private void UpdateKeypadTab(bool ignoreLocked)
        {
            UpdateCheckBox(this.keypadModeSwitch, "DEVICE_CONFIGURATION", 0x0C, ignoreLocked, true);
        }

        

        /// <summary>
        /// Always enables the temperature controls before refreshing them; the sensor value and
        /// offset are shown with a 0.1 factor.
        /// </summary>
        private void UpdateTemperatureTab(bool ignoreLocked)
        {
            this.EnableTemperatureTab(true);
            UpdateTextBox(this.tempCurrentTextBox, "TEMPERATURE_SENSOR", ignoreLocked, 0.1f);
            UpdateTextBox(this.tempOffsetTextBox, "TEMPERATURE_OFFSET", ignoreLocked, 0.1f);
            UpdateCheckBox(this.tempActiveSwitch, "TEMPERATURE_CONFIGURATION", 0, ignoreLocked);
            UpdateCheckBox(this.tempThirdPointSwitch, "TEMPERATURE_CONFIGURATION", 4, ignoreLocked);
        }

        /// <summary>
        /// Every temperature-like setpoint is shown with a 0.1 factor, the inverse of the factor 10
        /// that BindSetpointTab uses for writes.
        /// </summary>
        private void UpdateSetpointTab(bool ignoreLocked)
        {
            UpdateTextBox(this.setpointCurrentTextBox, "SETPOINT_CURRENT", ignoreLocked, 0.1f);
            UpdateTextBox(this.setpointEffectiveTextBox, "SETPOINT_EFFECTIVE", ignoreLocked, 0.1f);
            UpdateTextBox(this.setpointDefaultTextBox, "SETPOINT_DEFAULT", ignoreLocked, 0.1f);
            UpdateTextBox(this.setpointLowLimitTextBox, "SETPOINT_LOW_LIMIT", ignoreLocked, 0.1f);
            UpdateTextBox(this.setpointHighLimitTextBox, "SETPOINT_HIGH_LIMIT", ignoreLocked, 0.1f);
            UpdateTextBox(this.setpointOffsetTexBox, "SETPOINT_OFFSET", ignoreLocked, 0.1f);
            UpdateTextBox(this.setpointOffsetRangeTextbox, "SETPOINT_OFFSET_RANGE", ignoreLocked, 0.1f);
            UpdateCheckBox(this.setpointActiveSwitch, "SETPOINT_CONFIGURATION", 0, ignoreLocked);
            UpdateCheckBox(this.setpointEditableSwitch, "SETPOINT_CONFIGURATION", 1, ignoreLocked);
            UpdateComboBoxBinary(this.setpointOperatingModeComboBox, "SETPOINT_CONFIGURATION", 2, ignoreLocked);
            UpdateCheckBox(this.setpointThirdPointSwitch, "SETPOINT_CONFIGURATION", 4, ignoreLocked);
        }

        /// <summary>
        /// The fan controls are live only when the subtype's low byte is 0x0B, the same value
        /// getModel reports as "FP-4B". Otherwise they are disabled and keep their last displayed
        /// values, which are not refreshed.
        /// </summary>
        private void UpdateFanTab(bool ignoreLocked)
        {
            if ((Convert.ToInt32(registers["DEVICE_SUBTYPE_PAGE_FAN"].value) & 0xFF) == 0x0B)
            {
                this.fanCurrentSpeedComboBox.Enabled = true;
                this.fanModeComboBox.Enabled = true;
                this.fanTypeComboBox.Enabled = true;
                this.fanControlModeComboBox.Enabled = true;
                this.fanEditableSwitch.Enabled = true;
                this.fanVisibleCurrentSpeed.Enabled = true;
                UpdateComboBox(this.fanCurrentSpeedComboBox, "FAN_CURRENT_SPEED", ignoreLocked);
                UpdateComboBox(this.fanModeComboBox, "FAN_MODE", ignoreLocked);
                UpdateComboBox(this.fanTypeComboBox, "FAN_TYPE", ignoreLocked);
                UpdateComboBoxBinary(this.fanControlModeComboBox, "FAN_CONFIGURATION", 6, ignoreLocked);
                UpdateCheckBox(this.fanEditableSwitch, "FAN_CONFIGURATION", 1, ignoreLocked);
                UpdateCheckBox(this.fanVisibleCurrentSpeed, "FAN_CONFIGURATION", 0, ignoreLocked);
            }
            else
            {
                this.fanCurrentSpeedComboBox.Enabled = false;
                this.fanModeComboBox.Enabled = false;
                this.fanTypeComboBox.Enabled = false;
                this.fanControlModeComboBox.Enabled = false;
                this.fanEditableSwitch.Enabled = false;
                this.fanVisibleCurrentSpeed.Enabled = false;
            }
        }

        /// <summary>
        /// Same subtype gate as the fan tab: the occupancy controls update only for low byte 0x0B
        /// and are otherwise disabled without refresh.
        /// </summary>
        private void UpdateOccupancyTab(bool ignoreLocked)
        {
            if ((Convert.ToInt32(registers["DEVICE_SUBTYPE_PAGE_OCCUPANCY"].value) & 0xFF) == 0x0B)
            {
                this.occupancyStatusComboBox.Enabled = true;
                this.occupancyModeComboBox.Enabled = true;
                this.occupancyControlModeComboBox.Enabled = true;
                this.occupancyEditableSwitch.Enabled = true;
                this.occupancyVisibleOccupiedStatusSwitch.Enabled = true;
                UpdateComboBox(this.occupancyStatusComboBox, "OCCUPANCY_CURRENT_STATUS", ignoreLocked);
                UpdateComboBox(this.occupancyModeComboBox, "OCCUPANCY_MODE", ignoreLocked);
                UpdateComboBoxBinary(this.occupancyControlModeComboBox, "OCCUPANCY_CONFIGURATION", 6, ignoreLocked);
                UpdateCheckBox(this.occupancyEditableSwitch, "OCCUPANCY_CONFIGURATION", 1, ignoreLocked);
                UpdateCheckBox(this.occupancyVisibleOccupiedStatusSwitch, "OCCUPANCY_CONFIGURATION", 0, ignoreLocked);

            }
            else
            {
                this.occupancyStatusComboBox.Enabled = false;
                this.occupancyModeComboBox.Enabled = false;
                this.occupancyControlModeComboBox.Enabled = false;
                this.occupancyEditableSwitch.Enabled = false;
                this.occupancyVisibleOccupiedStatusSwitch.Enabled = false;
            }
        }

        /// <summary>
        /// The combo offsets of -7 and -1 undo the +7 and +1 used when writing; for example,
        /// DATA_BITS 8 selects index 1 ("8"). Convert.ToUInt32 turns a null counter into 0, so the
        /// counters show "0" before the first read.
        /// </summary>
        private void UpdateRS485Tab(bool ignoreLocked)
        {
            UpdateTextBox(this.rs485UserBaudrateTextBox, "BOUD_RATE", ignoreLocked, 1);

            UpdateTextBox(this.rs485ResponseDelayTextBox, "REPLY_DELAY", ignoreLocked, 1);
            UpdateComboBox(this.rs485DataBitsComboBox, "DATA_BITS", ignoreLocked, offset: -7);
            UpdateComboBox(this.rs485StopBitsComboBox, "STOP_BITS", ignoreLocked, offset: -1);
            UpdateComboBox(this.rs485ParityBitsComboBox, "PARITY_BITS", ignoreLocked);

            UpdateTextBox(this.rs485ModbusUserAddressTextBox, "MODBUS_USER_ADDRESS", ignoreLocked, 1);

            this.rs485ReceivedMessagesLabel.Text = Convert.ToUInt32(this.registers["RECEIVED_MESSAGES"].value).ToString();
            this.rs485SentMessagesLabel.Text = Convert.ToUInt32(this.registers["SENT_MESSAGES"].value).ToString();
            this.rs485ErrorMessagesLabel.Text = Convert.ToUInt32(this.registers["ERROR_MESSAGES"].value).ToString();

            UpdateTextBox(this.rs485ModbusUserAddressTextBox, "MODBUS_USER_ADDRESS", ignoreLocked, 1);
        }

        /// <summary>
        /// With false, it writes the "no sensor" message before disabling, so the text stays
        /// visible in the greyed box. UpdateTemperatureTab only ever passes true.
        /// </summary>
        private void EnableTemperatureTab(bool enable)
        {
            if (!enable)
            {
                this.tempCurrentTextBox.Text = "No temperature sensor installed";
            }
            this.tempActiveSwitch.Enabled = enable;
            this.tempCurrentTextBox.Enabled = enable;
            this.tempOffsetTextBox.Enabled = enable;
            this.tempThirdPointSwitch.Enabled = enable;
        }
        #endregion UPDATE_UI





        #region Templater

        /// <summary>
        /// Restores any previously captured template text before rescanning. This lets the method
        /// run again after UpdateTemplates has substituted values, without losing the {placeholder}
        /// originals. Then every label whose text contains a brace pair is recorded with its raw
        /// text.
        /// </summary>
        private void InitTemplater()
        {
            foreach (Label l in labelTemplates.Keys)
            {
                l.Text = labelTemplates[l];
            }

            labelTemplates.Clear();
            foreach (Label l in this.GetControlsOfType<Label>())
            {
                if (templateRegex.Match(l.Text).Success)
                {
                    labelTemplates.Add(l, l.Text);
                }
            }
        }
        /// <summary>
        /// Rebuilds each template label from its stored original. Every {key} is replaced with
        /// templateValues[key]; a missing key leaves loc null, and string.Replace with a null new
        /// value removes the placeholder. For example, "{a} ok" with a mapped to "X" becomes "X
        /// ok".
        /// </summary>
        private void UpdateTemplates()
        {
            foreach (Label l in labelTemplates.Keys)
            {
                string val = labelTemplates[l];
                string text = val;

                foreach (System.Text.RegularExpressions.Match m in templateRegex.Matches(val))
                {
                    // Strips the surrounding braces: "{abc}" has length 5, so Substring(1, 3)
                    // yields "abc".
                    string mVal = m.Value.Substring(1, m.Length - 2);
                    string loc;
                    templateValues.TryGetValue(mVal, out loc);
                    text = text.Replace(m.Value, loc);
                }
                l.Text = text;
            }
        }
        #endregion Templater

        #region TWEAKS
        protected bool isBacNetSlave = false;
        protected uint bacnetId = 0;
        protected byte bacnetAddr = 0;
        protected bool isIpModule = false;
        protected bool isBacnetModule = false;

        #endregion TWEAKS


        

        #region UI_COMPONENTS
        /// <summary>
        /// Set by BuildRS485Tab and iterated by RS485RemoveHighlights.
        /// </summary>
        private TableLayoutPanel rsLayout;

        #region VALUES
        /// <summary>
        /// Index 0 clears and index 1 sets bit 2 of SETPOINT_CONFIGURATION, so this order must not
        /// change.
        /// </summary>
        private readonly string[] SETPOINT_OPERATING_MODES =
        {
            "Offset Value",
            "Setpoint Value"
        };

        /// <summary>
        /// Index equals the FAN_CURRENT_SPEED value written to the device, so reordering entries
        /// changes what is sent.
        /// </summary>
        private readonly string[] FAN_SPEED =
        {
            "Off",
            "Speed 1 Manual",
            "Speed 2 Manual",
            "Speed 3 Manual",
            "Speed 1 Auto",
            "Speed 2 Auto",
            "Speed 3 Auto"
        };

        /// <summary>
        /// Index is written unchanged to FAN_MODE.
        /// </summary>
        private readonly string[] FAN_MODE =
        {
            "Off",
            "I",
            "II",
            "III",
            "Auto"
        };

        /// <summary>
        /// Index 0 clears and index 1 sets bit 6 of FAN_CONFIGURATION.
        /// </summary>
        private readonly string[] FAN_CONTROL =
        {
            "BMS Mode",
            "Local Mode"
        };

        /// <summary>
        /// Index is written unchanged to FAN_TYPE.
        /// </summary>
        private readonly string[] FAN_TYPE =
        {
            "0-10V",
            "1-Speed Fan",
            "2-Speed Fan",
            "3-Speed Fan",
            "1-Speed Fan(No Auto)",
            "2-Speed Fan(No Auto)",
            "3-Speed Fan(No Auto)"
        };

        /// <summary>
        /// Index equals the OCCUPANCY_CURRENT_STATUS value.
        /// </summary>
        private readonly string[] OCCUPANCY_STATUS =
        {
            "Unoccupied",
            "Occupied",
            "Standby",
            "Forced Occupied"
        };

        /// <summary>
        /// Index equals the OCCUPANCY_MODE value.
        /// </summary>
        private readonly string[] OCCUPANCY_MODE =
        {
            "Unoccupied",
            "Occupied"
        };

        /// <summary>
        /// Index 0 clears and index 1 sets bit 6 of OCCUPANCY_CONFIGURATION.
        /// </summary>
        private readonly string[] OCCUPANCY_CONTROL_MODE =
        {
            "BMS Mode",
            "Local Mode"
        };

        /// <summary>
        /// Index plus 1 gives the STOP_BITS value.
        /// </summary>
        private readonly string[] RS485_STOP_BITS =
        {
            "1",
            "2"
        };

        /// <summary>
        /// Index plus 7 gives the DATA_BITS value.
        /// </summary>
        private readonly string[] RS485_DATA_BITS =
        {
            "7",
            "8"
        };

        /// <summary>
        /// Index is the PARITY_BITS value: 0 None, 1 Odd, 2 Even.
        /// </summary>
        private readonly string[] RS485_PARITY_BITS =
        {
            "None",
            "Odd",
            "Even"
        };

        #endregion VALUES

        #region DEVICE_CONTROLS

        /// <summary>
        /// Inverted view of bit 0x0B of DEVICE_CONFIGURATION.
        /// </summary>
        private readonly ToggleSwitch devicePanelModeSwitch = new ToggleSwitch();

        /// <summary>
        /// Filled from getModel; the adjacent uptime and firmware labels are written only by
        /// UpdateDeviceTab.
        /// </summary>
        private readonly Label deviceModelLabel = new Label();

        private readonly Label deviceUptimeLabel = new Label();

        private readonly Label deviceFirmwareVersionLabel = new Label();
        #endregion DEVICE_CONTROLS

        #region LCD_CONTROLS

        private readonly TextBox lightSwitchDimmingTimeTextBox = new TextBox();

        private readonly ToggleSwitch[] lightSwitchOnOffCircuitToggleSwitch = new ToggleSwitch[6].Select(h => new ToggleSwitch()).ToArray();

        private readonly TextBox[] lightSwitchDimmingTextBox = new TextBox[6].Select(h => new TextBox()).ToArray();

        private readonly TextBox[] lightSwitchDimmingMinTextBox = new TextBox[6].Select(h => new TextBox()).ToArray();

        private readonly TextBox[] lightSwitchDimmingMaxTextBox = new TextBox[6].Select(h => new TextBox()).ToArray();

        private readonly TextBox lcdActiveValueTextBox = new TextBox();

        private readonly ToggleSwitch lcdIlluminationSwitch = new ToggleSwitch();

        private readonly TextBox lcdTimeToIdleTextBox = new TextBox();

        #endregion LCD_CONTROLS

        #region KEYPAD_CONTROLS
        /// <summary>
        /// Inverted view of bit 0x0C of DEVICE_CONFIGURATION.
        /// </summary>
        private readonly ToggleSwitch keypadModeSwitch = new ToggleSwitch();
        #endregion KEYPAD_CONTROLS

        #region TEMPERATURE_CONTROLS
        /// <summary>
        /// Read-only display of TEMPERATURE_SENSOR; EnableTemperatureTab(false) would overwrite it
        /// with a message.
        /// </summary>
        private readonly TextBox tempCurrentTextBox = new TextBox();

        private readonly ToggleSwitch tempActiveSwitch = new ToggleSwitch();

        private readonly ToggleSwitch tempThirdPointSwitch = new ToggleSwitch();

        private readonly TextBox tempOffsetTextBox = new TextBox();
        #endregion TEMPERATURE_CONTROLS

        #region SETPOINT_CONTROLS
        private readonly ToggleSwitch setpointActiveSwitch = new ToggleSwitch();

        private readonly ToggleSwitch setpointEditableSwitch = new ToggleSwitch();

        private readonly TextBox setpointCurrentTextBox = new TextBox();

        /// <summary>
        /// Display-only; it has a display update but no write binding.
        /// </summary>
        private readonly TextBox setpointEffectiveTextBox = new TextBox();

        private readonly TextBox setpointOffsetTexBox = new TextBox();

        private readonly ComboBox setpointOperatingModeComboBox = new ComboBox();

        private readonly ToggleSwitch setpointThirdPointSwitch = new ToggleSwitch();

        private readonly TextBox setpointDefaultTextBox = new TextBox();

        private readonly TextBox setpointLowLimitTextBox = new TextBox();

        private readonly TextBox setpointHighLimitTextBox = new TextBox();

        private readonly TextBox setpointOffsetRangeTextbox = new TextBox();
        #endregion SETPOINT_CONTROLS

        #region FAN_CONTROLS
        private readonly ComboBox fanCurrentSpeedComboBox = new ComboBox();

        private readonly ComboBox fanModeComboBox = new ComboBox();

        private readonly ToggleSwitch fanEditableSwitch = new ToggleSwitch();

        private readonly ToggleSwitch fanVisibleCurrentSpeed = new ToggleSwitch();

        private readonly ComboBox fanControlModeComboBox = new ComboBox();

        private readonly ComboBox fanTypeComboBox = new ComboBox();
        #endregion FAN_CONTROLS

        #region OCCUPANCY_CONTROLS
        private readonly ComboBox occupancyStatusComboBox = new ComboBox();

        private readonly ComboBox occupancyModeComboBox = new ComboBox();

        private readonly ComboBox occupancyControlModeComboBox = new ComboBox();

        private readonly ToggleSwitch occupancyEditableSwitch = new ToggleSwitch();

        private readonly ToggleSwitch occupancyVisibleOccupiedStatusSwitch = new ToggleSwitch();
        #endregion OCCUPANCY_CONTROLS

        #region RS485_CONTROLS
        /// <summary>
        /// The settings controls below are placed in rsLayout and repainted by the highlight logic.
        /// </summary>
        private readonly TextBox rs485ModbusUserAddressTextBox = new TextBox();

        private readonly TextBox rs485UserBaudrateTextBox = new TextBox();

        private readonly ComboBox rs485StopBitsComboBox = new ComboBox();

        private readonly ComboBox rs485DataBitsComboBox = new ComboBox();

        private readonly ComboBox rs485ParityBitsComboBox = new ComboBox();

        private readonly TextBox rs485ResponseDelayTextBox = new TextBox();

        /// <summary>
        /// The three counter labels are overwritten on every RS485 page update from the u32
        /// statistics registers.
        /// </summary>
        private readonly Label rs485ReceivedMessagesLabel = new Label();

        private readonly Label rs485ErrorMessagesLabel = new Label();

        private readonly Label rs485SentMessagesLabel = new Label();

        /// <summary>
        /// Its text switches between the two constants below as highlights are applied and cleared;
        /// its click handler is ReloadSettingsDelegate.
        /// </summary>
        private readonly Button rs485ReloadSettingsButton = new Button();

        private readonly Label rs485ReloadSettingsLabel = new Label();
        #endregion RS485_CONTROLS

        /// <summary>
        /// Shown by HighlightReloadSettingsControls and hidden again after a reload.
        /// </summary>
        private const string reloadSettingsLabelText = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";

        private const string reloadSettingsButtonText = "Reload Settings";

        private const string reloadSettingsButtonTextHighlighted = "! Reload Settings !";

        #endregion UI_COMPONENTS

        #region TEMPLATER
        /// <summary>
        /// Maps each template label to its original text with placeholders, so substitutions can be
        /// redone from scratch each time.
        /// </summary>
        private readonly Dictionary<Label, string> labelTemplates = new Dictionary<Label, string>();
        /// <summary>
        /// Lookup for placeholder keys without braces; an absent key blanks the placeholder.
        /// </summary>
        private readonly Dictionary<string, string> templateValues = new Dictionary<string, string>();
        /// <summary>
        /// Lazy match, so "{a}{b}" yields two placeholders instead of one spanning both.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex templateRegex = new System.Text.RegularExpressions.Regex(@"{.+?}");
        #endregion TEMPLATER

    }

}
