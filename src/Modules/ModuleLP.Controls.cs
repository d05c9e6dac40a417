/*
 * Builds the WinForms editor for an LP panel module as a TabControl of pages. Each page is a
 * three-column TableLayoutPanel of labels, text boxes, combo boxes and buttons, tied by name or by
 * event handlers to entries of the registers map. Combo boxes write either a whole register value
 * or single bits of a configuration register. Focused inputs mark their register Blocked, and it
 * becomes Unblocked or Changed on Leave. Writes are skipped while silentUpdate is set. Several
 * RS485 edits call ReloadSettingsRequired, and the Reload Settings button writes pending data and
 * reloads the module.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MixConfigurator.Widgets;
using MixConfigurator.Widgets.Components;

namespace MixConfigurator.Modules
{
    public partial class ModuleLP : Module
    {
        // DEVICE_CONFIGURATION, LCD_ADDITIONAL, KEYPAD_ADDITIONAL, CO2_ADDITIONAL and VAV_CONFIGURATION_UNITS
        // are all register 204: a bit changed in one of them is changed in all.
        private static readonly string[] CONFIGURATION_204 = { "DEVICE_CONFIGURATION", "LCD_ADDITIONAL", "KEYPAD_ADDITIONAL", "CO2_ADDITIONAL", "VAV_CONFIGURATION_UNITS" };
        /// <summary>
        /// Order matters for the bit-mask combo boxes: the setIndex given with each list picks the
        /// entry that sets the bit, so YES_NO with 0 and NO_YES with 1 both make "Yes" set it.
        /// </summary>
        private static readonly string[] NO_YES = { "No", "Yes" };
        private static readonly string[] YES_NO = { "Yes", "No" };
        private static readonly string[] OFF_ON = { "Off", "On" };
        private static readonly string[] ON_OFF = { "On", "Off" };
        private static readonly string[] BMS_LOCAL = { "BMS Mode", "Local Mode" };
        /// <summary>
        /// FAN_SPEED, FAN_MODE and FAN_TYPE are used with offset 0, so each entry's index is the
        /// stored register value; FAN_SPEED's seven entries map to 0 to 6.
        /// </summary>
        private static readonly string[] FAN_SPEED = { "Off", "Speed 1 Manual", "Speed 2 Manual", "Speed 3 Manual", "Speed 1 Auto", "Speed 2 Auto", "Speed 3 Auto" };
        private static readonly string[] FAN_MODE = { "Off", "I", "II", "III", "Auto", "5" };
        private static readonly string[] FAN_TYPE = { "0-10V", "1-Speed Fan", "2-Speed Fan", "3-Speed Fan", "1-Speed Fan(No Auto)", "2-Speed Fan(No Auto)", "3-Speed Fan(No Auto)" };
        private static readonly string[] OCCUPANCY_STATUS = { "Unoccupied", "Occupied", "Standby", "Forced Occupied" };
        private static readonly string[] OCCUPANCY_MODE = { "Unoccupied", "Occupied" };
        /// <summary>
        /// Used with offset 0 or 1 so the shown text equals the stored number: VAV_VALUES_FROM_1
        /// with offset 1 turns index 0 ("1") into value 1.
        /// </summary>
        private static readonly string[] VAV_VALUES_FROM_0 = { "0", "1" };
        private static readonly string[] VAV_VALUES_FROM_1 = { "1", "2", "3", "4" };
        private static readonly string[] CONTACT_TYPE = { "Normally open", "Normally closed" };

        /// <summary>
        /// Pages are appended to tc in the order they are created, so the tab index kept in
        /// currentPage follows the page order below. BACnet modules get a single information page
        /// instead.
        /// </summary>
        protected void CreateControls()
        {
            CreatePanel();
            tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;
            // Keeps currentPage equal to the selected tab index on every tab change.
            tc.SelectedIndexChanged += (a, b) => { currentPage = tc.SelectedIndex; };

            // For a BACnet module only the information page is built, and the method returns right
            // after adding tc, so none of the register-bound pages or the VAV page exist.
            if (isBacnetModule)
            {
                CreateBacnetInformationPage();
                AddControl(tc);
                return;
            }

            TableLayoutPanel tlp;
            int row;

            // page 0: device
            tlp = CreateLpPage("tpDEVICE", "Device");
            row = 0;
            // Every bit combo on this page writes into CONFIGURATION_204. With setIndex 1, picking
            // "Configuration" sets bit 0x0800 and "Normal" clears it, while the other bits keep
            // the value read from the first present register of that list.
            AddLpComboBox(tlp, ref row, "Panel Mode", "PANEL_MODE", new[] { "Normal", "Configuration" }, CONFIGURATION_204, 0x0800, 1);
            AddLpComboBox(tlp, ref row, "Beeper", "BEEPER", OFF_ON, CONFIGURATION_204, 0x0001, 1);
            AddLpComboBox(tlp, ref row, "Time Format", "TIME_FORMAT", new[] { "24h", "12h" }, CONFIGURATION_204, 0x0002, 1);
            AddLpComboBox(tlp, ref row, "Temperature Unit", "TEMPERATURE_UNIT", new[] { "°C", "°F" }, CONFIGURATION_204, 0x0004, 1);
            AddLpTextBox(tlp, ref row, "Panel Password", "PANEL_PASSWORD", true);
            AddLpTextBox(tlp, ref row, "Enter Menu Time [s]", "ENTER_MENU_TIME", true);
            AddLpTextBox(tlp, ref row, "Exit Edit Time [s]", "EXIT_EDIT_TIME", true);
            AddLpTextBox(tlp, ref row, "Exit Menu Time [s]", "EXIT_MENU_TIME", true);
            AddLpTextBox(tlp, ref row, "Refresh Time [s]", "REFRESH_TIME", true);
            AddLpTextBox(tlp, ref row, "Model", "MODEL_NAME", false);
            AddLpTextBox(tlp, ref row, "Uptime", "LIVE_TIME", false);
            // The label goes in column 0 without advancing row, then the "?.?" placeholder in
            // column 1 advances it; it is named FirmwareVersion so it can be found by name.
            AddLpLabel(tlp, row, "Firmware Version");
            AddLpLabel(tlp, row++, "?.?", 1).Name = "FirmwareVersion";

            // page 1: LCD
            tlp = CreateLpPage("tpLCD", "LCD");
            row = 0;
            // Current illumination is a read-only display; the three mode values are editable
            // registers handled by textBoxEnter/textBoxLeave.
            AddLpTextBox(tlp, ref row, "Current Illumination Value [%]", "LCD_ILLUMINATION_CURRENT_VALUE", false);
            AddLpTextBox(tlp, ref row, "Active Illumination Value [%]", "LCD_ILLUMINATION_FOR_ACTIVE_MODE", true);
            AddLpTextBox(tlp, ref row, "Idle Illumination Value [%]", "LCD_ILLUMINATION_FOR_IDLE_MODE", true);
            AddLpTextBox(tlp, ref row, "Standby Illumination Value [%]", "LCD_ILLUMINATION_FOR_STANDBY_MODE", true);
            // ON_OFF with setIndex 0 means "On" sets bit 0x0008 and "Off" clears it.
            AddLpComboBox(tlp, ref row, "LCD Illumination", "LCD_ILLUMINATION", ON_OFF, CONFIGURATION_204, 0x0008, 0);
            AddLpTextBox(tlp, ref row, "Time To Idle [s]", "LCD_TIME_TO_IDLE", true);
            AddLpTextBox(tlp, ref row, "Time To Standby [s]", "LCD_TIME_TO_STANDBY", true);

            // page 2: keypad
            tlp = CreateLpPage("tpKEYPAD", "Keypad");
            row = 0;
            AddLpTextBox(tlp, ref row, "Current Illumination Value [%]", "KEYPAD_ILLUMINATION_CURRENT_VALUE", false);
            AddLpTextBox(tlp, ref row, "Active Illumination Value [%]", "KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE", true);
            AddLpTextBox(tlp, ref row, "Idle Illumination Value [%]", "KEYPAD_ILLUMINATION_FOR_IDLE_MODE", true);
            AddLpTextBox(tlp, ref row, "Standby Illumination Value [%]", "KEYPAD_ILLUMINATION_FOR_STANDBY_MODE", true);
            AddLpComboBox(tlp, ref row, "Keypad Mode", "KEYPAD_MODE", new[] { "Mode 0", "Mode 1" }, CONFIGURATION_204, 0x1000, 1);
            AddLpComboBox(tlp, ref row, "Keypad Illumination", "KEYPAD_ILLUMINATION", ON_OFF, CONFIGURATION_204, 0x0010, 0);
            AddLpTextBox(tlp, ref row, "Time To Idle [s]", "KEYPAD_TIME_TO_IDLE", true);
            AddLpTextBox(tlp, ref row, "Time To Standby [s]", "KEYPAD_TIME_TO_STANDBY", true);

            // page 3: temperature
            tlp = CreateLpPage("tpTEMPERATURE", "Temperature");
            row = 0;
            AddLpTextBox(tlp, ref row, "Current Temperature", "TEMPERATURE_SENSOR", false);
            // Each sensor page has its own configuration register. "Active" uses YES_NO with
            // setIndex 0, so "Yes" sets bit 0x0001, while "Third Point Active" uses NO_YES with
            // setIndex 1, so "Yes" sets 0x0010.
            AddLpComboBox(tlp, ref row, "Active", "ACTIVE", YES_NO, new[] { "TEMPERATURE_CONFIGURATION" }, 0x0001, 0);
            AddLpComboBox(tlp, ref row, "Third Point Active", "THIRD_POINT_ACTIVE", NO_YES, new[] { "TEMPERATURE_CONFIGURATION" }, 0x0010, 1);
            AddLpTextBox(tlp, ref row, "Temperature Filter [s]", "TEMPERATURE_FILTER", true);
            AddLpTextBox(tlp, ref row, "Temperature Offset", "TEMPERATURE_OFFSET", true);
            AddLpNameBox(tlp, ref row, "Name", "TEMPERATURE_NAME");

            // page 4: humidity
            tlp = CreateLpPage("tpHUMIDITY", "Humidity");
            row = 0;
            AddLpTextBox(tlp, ref row, "Current Humidity [%]", "HUMIDITY_SENSOR", false);
            AddLpComboBox(tlp, ref row, "Active", "HUMIDITY_ACTIVE", YES_NO, new[] { "HUMIDITY_CONFIGURATION" }, 0x0001, 0);
            AddLpComboBox(tlp, ref row, "Third Point Active", "HUMIDITY_THIRD_POINT_ACTIVE", NO_YES, new[] { "HUMIDITY_CONFIGURATION" }, 0x0010, 1);
            AddLpTextBox(tlp, ref row, "Humidity Filter [s]", "HUMIDITY_FILTER", true);
            AddLpTextBox(tlp, ref row, "Humidity Offset [%]", "HUMIDITY_OFFSET", true);
            AddLpNameBox(tlp, ref row, "Name", "HUMIDITY_NAME");

            // page 5: CO2
            tlp = CreateLpPage("tpCO2", "CO2");
            row = 0;
            AddLpTextBox(tlp, ref row, "Current CO2 Level [ppm]", "CO2_SENSOR", false);
            AddLpComboBox(tlp, ref row, "Active", "CO2_ACTIVE", YES_NO, new[] { "CO2_CONFIGURATION" }, 0x0001, 0);
            AddLpTextBox(tlp, ref row, "CO2 Filter [s]", "CO2_FILTER", true);
            AddLpTextBox(tlp, ref row, "CO2 Offset [ppm]", "CO2_OFFSET", true);
            AddLpTextBox(tlp, ref row, "Alarm Status", "CO2_STATE", false);
            // The confirm button sits in column 1 of its own row and is created disabled;
            // ConfirmCO2Alarm disables it again after a click.
            Button confirm = AddLpButton(tlp, row++, "CONFIRM_ALARM", "Confirm Alarm", ConfirmCO2Alarm);
            confirm.Enabled = false;
            AddLpTextBox(tlp, ref row, "CO2 Alarm Setpoint [ppm]", "CO2_SETPOINT", true);
            AddLpTextBox(tlp, ref row, "CO2 Alarm Hysteresis [ppm]", "CO2_HYSTERESIS", true);
            // These four alarm options are bits 0x0020 to 0x0100 of the shared register 204, not
            // of CO2_CONFIGURATION.
            AddLpComboBox(tlp, ref row, "LCD Flashing On Alarm", "IN_ALARM_LCD_FLASHING", NO_YES, CONFIGURATION_204, 0x0020, 1);
            AddLpComboBox(tlp, ref row, "Buzzer On Alarm", "IN_ALARM_BUZZER", NO_YES, CONFIGURATION_204, 0x0040, 1);
            AddLpComboBox(tlp, ref row, "Show \"HIGH\" On Alarm", "IN_ALARM_SHOW_HIGH", NO_YES, CONFIGURATION_204, 0x0080, 1);
            AddLpComboBox(tlp, ref row, "Alarm Confirmation", "CO2_ALARM_CONFIRM_ENABLE", NO_YES, CONFIGURATION_204, 0x0100, 1);
            AddLpNameBox(tlp, ref row, "Name", "CO2_NAME");

            // page 6: setpoint
            tlp = CreateLpPage("tpSETPOINT", "Setpoint");
            row = 0;
            // One-element list shared by all the bit combos of this page, so each reads and writes
            // the same SETPOINT_CONFIGURATION value and only its own mask differs.
            string[] setpointConfiguration = { "SETPOINT_CONFIGURATION" };
            AddLpComboBox(tlp, ref row, "Active", "SETPOINT_ACTIVE", YES_NO, setpointConfiguration, 0x0001, 0);
            AddLpComboBox(tlp, ref row, "Editable", "SETPOINT_EDITABLE", NO_YES, setpointConfiguration, 0x0002, 1);
            AddLpComboBox(tlp, ref row, "Operating Mode", "SETPOINT_OPERATING_MODE", new[] { "Offset Value", "Setpoint Value" }, setpointConfiguration, 0x0004, 1);
            AddLpComboBox(tlp, ref row, "Display Mode", "SETPOINT_DISPLAY", new[] { "Offset Value", "Effective Setpoint Value" }, setpointConfiguration, 0x0008, 1);
            AddLpComboBox(tlp, ref row, "Third Point Active", "SETPOINT_THIRD_POINT_ACTIVE", NO_YES, setpointConfiguration, 0x0010, 1);
            AddLpComboBox(tlp, ref row, "Fast Edit Mode", "SETPOINT_FAST_EDIT_MODE", NO_YES, setpointConfiguration, 0x0020, 1);
            AddLpTextBox(tlp, ref row, "Actual Setpoint", "ACTUAL_SETPOINT", true);
            AddLpTextBox(tlp, ref row, "Effective Setpoint", "EFFECTIVE_SETPOINT", true);
            AddLpTextBox(tlp, ref row, "Offset Setpoint", "OFFSET_SETPOINT", true);
            AddLpTextBox(tlp, ref row, "Default Setpoint", "SETPOINT_DEFAULT", true);
            AddLpTextBox(tlp, ref row, "Low Limit", "SETPOINT_LOW_LIMIT", true);
            AddLpTextBox(tlp, ref row, "High Limit", "SETPOINT_HIGH_LIMIT", true);
            AddLpTextBox(tlp, ref row, "Offset Range", "SETPOINT_OFFSET_RANGE", true);
            AddLpTextBox(tlp, ref row, "Step", "SETPOINT_STEP", true);
            AddLpNameBox(tlp, ref row, "Name", "SETPOINT_NAME");

            // page 7: fan
            tlp = CreateLpPage("tpFAN", "Fan");
            row = 0;
            string[] fanConfiguration = { "FAN_CONFIGURATION" };
            // These are value combos: the selected index is written as the register value (offset
            // 0), and the register is Blocked while the box has focus.
            AddLpComboBox(tlp, ref row, "Fan Current Speed", "FAN_CURRENT_SPEED", FAN_SPEED, "FAN_CURRENT_SPEED", 0);
            AddLpComboBox(tlp, ref row, "Fan Mode", "FAN_MODE", FAN_MODE, "FAN_MODE", 0);
            AddLpComboBox(tlp, ref row, "Fan Type", "FAN_TYPE", FAN_TYPE, "FAN_TYPE", 0);
            AddLpComboBox(tlp, ref row, "Current Speed Visible", "VISIBLE_FAN_CURRENT_SPEED", NO_YES, fanConfiguration, 0x0001, 1);
            AddLpComboBox(tlp, ref row, "Editable", "FAN_EDITABLE", NO_YES, fanConfiguration, 0x0002, 1);
            AddLpComboBox(tlp, ref row, "Part Editable", "FAN_PART_EDITABLE", NO_YES, fanConfiguration, 0x0004, 1);
            AddLpComboBox(tlp, ref row, "Fast Edit Mode", "FAN_FAST_EDIT_MODE", NO_YES, fanConfiguration, 0x0020, 1);
            // With BMS_LOCAL and setIndex 1, "Local Mode" sets bit 0x0040 and "BMS Mode" clears
            // it.
            AddLpComboBox(tlp, ref row, "Control Mode", "FAN_LOCAL_MODE", BMS_LOCAL, fanConfiguration, 0x0040, 1);
            AddLpTextBox(tlp, ref row, "Fan Icon Flashing Time [ms]", "FAN_ICON_FLASHING_TIME", true);
            // Adds five name boxes, FAN_MODE_0_NAME to FAN_MODE_4_NAME, each with its message
            // label in column 2.
            for (int i = 0; i < 5; ++i)
                AddLpNameBox(tlp, ref row, string.Format("Fan Mode {0} Name", i), string.Format("FAN_MODE_{0}_NAME", i));

            // page 8: occupancy
            tlp = CreateLpPage("tpOCCUPANCY", "Occupancy");
            row = 0;
            string[] occupancyConfiguration = { "OCCUPANCY_CONFIGURATION" };
            AddLpComboBox(tlp, ref row, "Current Status", "OCCUPANCY_CURRENT_STATUS", OCCUPANCY_STATUS, "OCCUPANCY_CURRENT_STATUS", 0);
            AddLpComboBox(tlp, ref row, "Mode", "OCCUPANCY_MODE", OCCUPANCY_MODE, "OCCUPANCY_MODE", 0);
            AddLpComboBox(tlp, ref row, "Occupied Status Visible", "VISIBLE_OCCUPIED_STATUS", NO_YES, occupancyConfiguration, 0x0001, 1);
            AddLpComboBox(tlp, ref row, "Editable", "OCCUPANCY_EDITABLE", NO_YES, occupancyConfiguration, 0x0002, 1);
            AddLpComboBox(tlp, ref row, "Fast Edit Mode", "OCCUPANCY_FAST_EDIT_MODE", NO_YES, occupancyConfiguration, 0x0020, 1);
            AddLpComboBox(tlp, ref row, "Control Mode", "OCCUPANCY_LOCAL_MODE", BMS_LOCAL, occupancyConfiguration, 0x0040, 1);
            AddLpNameBox(tlp, ref row, "LCD Text Occupied", "LCD_DISPLAY_FOR_OCC_MODE");
            AddLpNameBox(tlp, ref row, "LCD Text Unoccupied", "LCD_DISPLAY_FOR_UNOC_MODE");

            // page 9: RS485
            CreateRS485Page();

            // page 10: CP-VAV over USB (its registers exist only then); updateControls drops it for firmware < 2.5
            if (isUSBModule && registers.ContainsKey("VAV_CONFIGURATION_UNITS"))
            {
                // CreateVAVPage builds the page and removes it from tc at once, keeping it in
                // tpVAV. It is put back here only when GetLpNameFromRegister returns "CP-VAV", so
                // tpVAV exists even when the tab is hidden.
                CreateVAVPage();
                if (GetLpNameFromRegister() == "CP-VAV")
                    tc.TabPages.Add(tpVAV);
            }

            AddControl(tc);
        }

        /// <summary>
        /// Shares the tab name tpCOMM with the RS485 page; the two are never built together, since
        /// CreateControls returns right after this one. All of its boxes are read-only displays.
        /// </summary>
        private void CreateBacnetInformationPage()
        {
            TableLayoutPanel tlp = CreateLpPage("tpCOMM", "Device Information");
            int row = 0;
            AddLpTextBox(tlp, ref row, "Baud Rate", "baudrateBacnet", false);
            AddLpTextBox(tlp, ref row, "Received Frames", "RECEIVED_FRAMES_COUNTER", false);
            AddLpTextBox(tlp, ref row, "Error Frames", "ERROR_FRAMES_COUNTER", false);
            AddLpTextBox(tlp, ref row, "Transmitted Frames", "TRANSMITTED_FRAME_COUNTER", false);
            AddLpTextBox(tlp, ref row, "Uptime", "LIVE_TIME", false);
            AddLpLabel(tlp, row, "Firmware Version");
            AddLpLabel(tlp, row++, "?.?", 1).Name = "FirmwareVersion";
        }

        /// <summary>
        /// Builds the communication page. Several inputs here are created read-only and then made
        /// writable with their own handlers, because their control names are not register names.
        /// Changes to baud rate, stop bits, data bits, parity, address, BACnet id and protocol call
        /// ReloadSettingsRequired.
        /// </summary>
        private void CreateRS485Page()
        {
            TableLayoutPanel tlp = CreateLpPage("tpCOMM", "RS485 Configuration");
            int row = 0;
            AddLpTextBox(tlp, ref row, "Actual Baud Rate", "actualBaudrate", false).Text = "0 baud";

            // Passing editable false gives a plain TextBox without textBoxEnter/textBoxLeave;
            // WireRegisterTextBox then writes the parsed number to BOUD_RATE on Leave and asks for
            // a reload.
            TextBox baudrate = AddLpTextBox(tlp, ref row, "User Baud Rate [x10]", "baudrate", false);
            baudrate.ReadOnly = false;
            WireRegisterTextBox(baudrate, "BOUD_RATE", true);

            // Offsets turn the index into the register value: Stop Bits "1" is index 0 plus 1 = 1,
            // Data Bits "8" is index 1 plus 7 = 8, and Parity uses the index as is (None 0, Odd 1,
            // Even 2).
            ComboBox stopbits = AddLpComboBox(tlp, ref row, "Stop Bits", "stopbits", new[] { "1", "2" }, "STOP_BITS", 1);
            ComboBox databits = AddLpComboBox(tlp, ref row, "Data Bits", "databits", new[] { "7", "8" }, "DATA_BITS", 7);
            ComboBox parity = AddLpComboBox(tlp, ref row, "Parity", "parity", new[] { "None", "Odd", "Even" }, "PARITY_BITS", 0);
            // This handler is added after the one from AddLpComboBox, so the register is written
            // first and ReloadSettingsRequired is called afterwards, except during silent updates.
            foreach (ComboBox cb in new[] { stopbits, databits, parity })
                cb.SelectedIndexChanged += (s, e) => { if (!silentUpdate) ReloadSettingsRequired(s, true); };

            TextBox response = AddLpTextBox(tlp, ref row, "Response Delay [ms]", "response", false);
            response.ReadOnly = false;
            WireRegisterTextBox(response, "REPLY_DELAY", false);

            // Named as its register and editable, so textBoxEnter/textBoxLeave handle it. The
            // extra Leave handler runs after textBoxLeave because handlers fire in the order
            // added, and it calls ReloadSettingsRequired only when the text differs from oldValue.
            TextBox address = AddLpTextBox(tlp, ref row, "Modbus Address", "MODBUS_ADDRESS", true);
            address.Leave += (s, e) => { if (!silentUpdate && (s as TextBox).Text != oldValue) ReloadSettingsRequired(s, false); };

            TextBox bacnetIdBox = AddLpTextBox(tlp, ref row, "BACnet Id", "BacnetId", false);
            bacnetIdBox.ReadOnly = false;
            // Enter records the text in oldValue and blocks both 16-bit halves of the id, which
            // BacnetIdLeave then writes or unblocks.
            bacnetIdBox.Enter += (s, e) =>
            {
                oldValue = (s as TextBox).Text;
                SetLpRegisterStatus("BACNET_DEVICE_ID_LO", RegisterStatus.Blocked);
                SetLpRegisterStatus("BACNET_DEVICE_ID_HI", RegisterStatus.Blocked);
            };
            bacnetIdBox.Leave += BacnetIdLeave;

            AddLpLabel(tlp, row, "Protocol Type");
            // Unlike AddLpComboBox, this box maps the selected text rather than index plus offset
            // to PROTOCOL_TYPE: "BACnet" gives 2, "Modbus ASCII" gives 1 and anything else gives
            // 0.
            ComboBox protocol = new ComboBox();
            protocol.Name = "ProtocolType";
            protocol.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            protocol.Items.AddRange(new object[] { "Modbus RTU", "Modbus ASCII", "BACnet" });
            protocol.Enter += (s, e) => SetLpRegisterStatus("PROTOCOL_TYPE", RegisterStatus.Blocked);
            protocol.Leave += (s, e) => UnblockLpRegister("PROTOCOL_TYPE");
            protocol.SelectedIndexChanged += (s, e) =>
            {
                // SelectedItem.ToString() below needs a selection, so a cleared selection or a
                // silent update writes nothing.
                if (silentUpdate || protocol.SelectedItem == null)
                    return;
                string name = protocol.SelectedItem.ToString();
                SetLpRegister("PROTOCOL_TYPE", (ushort)(name == "BACnet" ? 2 : name == "Modbus ASCII" ? 1 : 0));
                ReloadSettingsRequired(s, true);
            };
            tlp.Controls.Add(protocol, 1, row++);

            // Section heading in column 0 on its own row.
            AddLpLabel(tlp, row++, "Statistics");
            AddLpTextBox(tlp, ref row, "Received Messages", "RECEIVED_MESSAGES", false);
            AddLpTextBox(tlp, ref row, "Error Messages", "ERROR_MESSAGES", false);
            AddLpTextBox(tlp, ref row, "Sent Messages", "SENT_MESSAGES", false);

            // The button and the red info label share one row in columns 1 and 2. The label is
            // named so ReloadSettingsClick can find and clear it, and a MaximumSize of width 300
            // with height 0 makes its auto-sized text wrap instead of widening the table.
            AddLpButton(tlp, row, "reloadSettings", "Reload Settings", ReloadSettingsClick);
            Label info = AddLpLabel(tlp, row++, string.Empty, 2);
            info.Name = "reloadSettingsInfoLabel";
            info.ForeColor = Color.Red;
            info.MaximumSize = new Size(300, 0);
        }

        /// <summary>
        /// The page's parent is its TabPage because CreateLpPage adds the table directly to it.
        /// That TabPage is stored in tpVAV and detached from tc right after CreateLpPage added it.
        /// </summary>
        private void CreateVAVPage()
        {
            TableLayoutPanel tlp = CreateLpPage("tpVAV", "VAV");
            tpVAV = (TabPage)tlp.Parent;
            tc.TabPages.Remove(tpVAV);
            int row = 0;

            AddLpLabel(tlp, row++, "Configuration");
            // Units reuses bit 0x0004 of register 204, the same bit and register list as
            // Temperature Unit on the Device page, so "Imperial" here and "°F" there set one
            // shared bit.
            AddLpComboBox(tlp, ref row, "Units", "VAV_CONFIGURATION_UNITS", new[] { "Metric", "Imperial" }, CONFIGURATION_204, 0x0004, 1);
            AddLpComboBox(tlp, ref row, "Device Type", "VAV_CONFIGURATION_DEVICE_TYPE", VAV_VALUES_FROM_0, "VAV_CONFIGURATION_DEVICE_TYPE", 0);
            AddLpComboBox(tlp, ref row, "Damper Direction", "VAV_CONFIGURATION_DAMP_DIR", new[] { "CW", "CCW" }, "VAV_CONFIGURATION_DAMP_DIR", 0);
            // Offset 1 makes the shown text equal the stored value; for example, index 2 ("3")
            // writes 3.
            AddLpComboBox(tlp, ref row, "Reheater Type", "VAV_CONFIGURATION_REHEATER", VAV_VALUES_FROM_1, "VAV_CONFIGURATION_REHEATER", 1);
            AddLpComboBox(tlp, ref row, "Perimeter Type", "VAV_CONFIGURATION_PERIMETER", VAV_VALUES_FROM_1, "VAV_CONFIGURATION_PERIMETER", 1);
            AddLpComboBox(tlp, ref row, "Fan Type", "VAV_CONFIGURATION_FAN", VAV_VALUES_FROM_1, "VAV_CONFIGURATION_FAN", 1);
            AddLpComboBox(tlp, ref row, "Space Temperature Source", "VAV_CONFIGURATION_SPACE_SOURCE", VAV_VALUES_FROM_1, "VAV_CONFIGURATION_SPACE_SOURCE", 1);
            AddLpComboBox(tlp, ref row, "U1 Discharge Temperature Type", "VAV_CONFIGURATION_DISCARGE", VAV_VALUES_FROM_1, "VAV_CONFIGURATION_DISCARGE", 1);
            AddLpComboBox(tlp, ref row, "U2 Space Temperature Type", "VAV_CONFIGURATION_ROOM", VAV_VALUES_FROM_1, "VAV_CONFIGURATION_ROOM", 1);
            AddLpComboBox(tlp, ref row, "Setpoint Offset Source", "VAV_CONFIGURATION_SETPOINT_SOURCE", VAV_VALUES_FROM_1, "VAV_CONFIGURATION_SETPOINT_SOURCE", 1);
            AddLpTextBox(tlp, ref row, "Setpoint Offset Range", "VAV_CONFIGURATION_SETPOINT", true);
            AddLpComboBox(tlp, ref row, "CO2 Source", "VAV_CONFIGURATION_CO2_SOURCE", VAV_VALUES_FROM_1, "VAV_CONFIGURATION_CO2_SOURCE", 1);
            AddLpTextBox(tlp, ref row, "CO2 Range [ppm]", "VAV_CONFIGURATION_CO2", true);
            AddLpComboBox(tlp, ref row, "Heater Priority", "VAV_CONFIGURATION_HEATER_PRIORITY", VAV_VALUES_FROM_1, "VAV_CONFIGURATION_HEATER_PRIORITY", 1);
            AddLpComboBox(tlp, ref row, "Dual Heat", "VAV_CONFIGURATION_DUAL_HEAT", NO_YES, "VAV_CONFIGURATION_DUAL_HEAT", 0);
            AddLpComboBox(tlp, ref row, "Occupancy Contact", "VAV_CONFIGURATION_OCCUPANCY", CONTACT_TYPE, "VAV_CONFIGURATION_OCCUPANCY", 0);
            AddLpComboBox(tlp, ref row, "Window Contact", "VAV_CONFIGURATION_WINDOW", CONTACT_TYPE, "VAV_CONFIGURATION_WINDOW", 0);

            AddLpLabel(tlp, row++, "Settings");
            // K-Factor is made writable by hand and uses KFactorBoxLeave and kfactorKeyPress in
            // place of textBoxLeave, so it is a plain TextBox rather than a
            // BackColorChangingTextBox.
            TextBox kFactor = AddLpTextBox(tlp, ref row, "K-Factor", "VAV_SETTINGS_K_FACTOR_VALUE", false);
            kFactor.ReadOnly = false;
            kFactor.Enter += textBoxEnter;
            kFactor.Leave += KFactorBoxLeave;
            kFactor.KeyPress += kfactorKeyPress;
            AddLpTextBox(tlp, ref row, "Max Flow Cooling", "VAV_SETTINGS_MAX_COOLING", true);
            AddLpTextBox(tlp, ref row, "Min Flow Cooling", "VAV_SETTINGS_MIN_COOLING", true);
            AddLpTextBox(tlp, ref row, "Max Flow Heating", "VAV_SETTINGS_MAX_HEATING", true);
            AddLpTextBox(tlp, ref row, "Min Flow Heating", "VAV_SETTINGS_MIN_HEATING", true);
            AddLpTextBox(tlp, ref row, "Min Flow Standby", "VAV_SETTINGS_MIN_STANDBY", true);
            AddLpTextBox(tlp, ref row, "Min Flow Unoccupied", "VAV_SETTINGS_MIN_UNOCCUPIED", true);
            AddLpTextBox(tlp, ref row, "Fan Start", "VAV_SETTINGS_FAN_START", true);

            AddLpLabel(tlp, row++, "Damper And Calibration");
            // The calibration control takes a whole row spanning all three columns and is kept in
            // the flowCalibration field.
            flowCalibration = new FlowCalibration();
            flowCalibration.Name = "flowCalibration";
            tlp.Controls.Add(flowCalibration, 0, row++);
            tlp.SetColumnSpan(flowCalibration, 3);
            // Buttons are laid out in pairs: the first goes to column 1 without advancing row, and
            // the second goes to column 2 with row++.
            AddLpButton(tlp, row, "DAMPER_AUTO", "Auto", (s, e) => SetDamperCommand(DamperCommand.DAMPER_COMMAND_SET_AUTO));
            AddLpButton(tlp, row++, "DAMPER_FULL_OPEN", "Full Open", (s, e) => SetDamperCommand(DamperCommand.DAMPER_COMMAND_SET_FULL_OPEN), 2);
            AddLpButton(tlp, row, "DAMPER_FULL_CLOSE", "Full Close", (s, e) => SetDamperCommand(DamperCommand.DAMPER_COMMAND_SET_FULL_CLOSE));
            AddLpButton(tlp, row++, "PRESSURE_ZEROING", "Zeroing", (s, e) => SetZeroing(), 2);
            AddLpButton(tlp, row, "DAMPER_MIN_FLOW", "Min Flow", (s, e) => SetDamperCommand(DamperCommand.DAMPER_COMMAND_SET_MIN_FLOW));
            AddLpButton(tlp, row++, "DAMPER_MAX_FLOW", "Max Flow", (s, e) => SetDamperCommand(DamperCommand.DAMPER_COMMAND_SET_MAX_FLOW), 2);
            AddLpTextBox(tlp, ref row, "Damper Position [%]", "VAV_USER_DESIRED_DAMPER", true);
            // AddLpTextBox has already advanced row, so row - 1 places each command button in
            // column 2 beside its text box.
            AddLpButton(tlp, row - 1, "DAMPER_SET_POSITION", "Set Position", (s, e) => SetDamperCommand(DamperCommand.DAMPER_COMMAND_SET_POSITION), 2);
            AddLpTextBox(tlp, ref row, "Flow", "VAV_USER_DESIRED_FLOW", true);
            AddLpButton(tlp, row - 1, "DAMPER_SET_FLOW", "Set Flow", (s, e) => SetDamperCommand(DamperCommand.DAMPER_COMMAND_SET_FLOW), 2);
            AddLpTextBox(tlp, ref row, "Measured Flow", "VAV_USER_MEASURED_FLOW", true);
            AddLpButton(tlp, row - 1, "DAMPER_CALIBRATE", "Calibrate", (s, e) => SetDamperCommand(DamperCommand.DAMPER_COMMAND_SET_CALIBRATE), 2);
        }

        #region control helpers

        /// <summary>
        /// Adds a new auto-scrolling tab to tc and returns its three-column table: column 0 for
        /// labels, 1 for inputs, and 2 for messages or extra buttons. The table is named from the
        /// page name minus its first two characters, so "tpDEVICE" gives "tlpDEVICE"; a name
        /// shorter than two characters makes Substring throw.
        /// </summary>
        private TableLayoutPanel CreateLpPage(string name, string text)
        {
            TabPage page = new FocusableTabPage();
            page.Name = name;
            page.Text = text;
            page.AutoScroll = true;
            tc.TabPages.Add(page);
            TableLayoutPanel tlp = new FocusableTableLayoutPanel();
            tlp.Name = "tlp" + name.Substring(2);
            tlp.AutoSize = true;
            tlp.Padding = new Padding(10);
            tlp.Location = new Point(0, 0);
            tlp.ColumnCount = 3;
            for (int i = 0; i < tlp.ColumnCount; i++)
                tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            page.Controls.Add(tlp);
            return tlp;
        }

        /// <summary>
        /// Places a label without touching row; callers that want a label on its own row pass row++
        /// themselves.
        /// </summary>
        private Label AddLpLabel(TableLayoutPanel tlp, int row, string text, int column = 0)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            label.Text = text;
            label.TextAlign = ContentAlignment.MiddleLeft;
            tlp.Controls.Add(label, column, row);
            return label;
        }

        /// <summary>
        /// Label and TextBox named <paramref name="name"/>; an editable one is named as its register
        /// and goes through textBoxEnter/textBoxLeave.
        /// </summary>
        private TextBox AddLpTextBox(TableLayoutPanel tlp, ref int row, string text, string name, bool editable)
        {
            // The label goes in column 0 and the box in column 1 of the same row, and then row is
            // advanced through the ref parameter so the next call lands one row lower. Read-only
            // boxes get no Enter/Leave handlers here; callers that make them writable attach their
            // own.
            AddLpLabel(tlp, row, text);
            TextBox tb = editable ? new BackColorChangingTextBox() : new TextBox();
            tb.Name = name;
            tb.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            tb.Width = 160;
            tb.ReadOnly = !editable;
            if (editable)
            {
                tb.Enter += textBoxEnter;
                tb.Leave += textBoxLeave;
            }
            tlp.Controls.Add(tb, 1, row++);
            return tb;
        }

        /// <summary>
        /// A 4-character name TextBox (string register) with its "NAME_LABEL" message label.
        /// </summary>
        private TextBox AddLpNameBox(TableLayoutPanel tlp, ref int row, string text, string name)
        {
            // The message label is placed in column 2 before AddLpTextBox advances row, so it sits
            // on the same row as the box. Passing editable false and then clearing ReadOnly gives
            // a plain TextBox that uses nameTextBoxLeave in place of textBoxLeave.
            Label message = AddLpLabel(tlp, row, string.Empty, 2);
            message.Name = name + "_LABEL";
            TextBox tb = AddLpTextBox(tlp, ref row, text, name, false);
            tb.ReadOnly = false;
            tb.MaxLength = 4;
            // Subscribed before textBoxEnter, so the old message is cleared and its colour reset
            // first.
            tb.Enter += (s, e) => { message.Text = string.Empty; message.ForeColor = SystemColors.ControlText; };
            tb.Enter += textBoxEnter;
            tb.Leave += nameTextBoxLeave;
            return tb;
        }

        /// <summary>
        /// ComboBox whose index (+ <paramref name="offset"/>) is the value of register <paramref name="regName"/>.
        /// </summary>
        private ComboBox AddLpComboBox(TableLayoutPanel tlp, ref int row, string text, string name, string[] items, string regName, int offset)
        {
            // Enter blocks regName, and Leave unblocks it only if it is still Blocked, so a
            // register set to Changed by the selection handler keeps that status.
            ComboBox cb = NewLpComboBox(tlp, ref row, text, name, items);
            cb.Enter += (s, e) => SetLpRegisterStatus(regName, RegisterStatus.Blocked);
            cb.Leave += (s, e) => UnblockLpRegister(regName);
            cb.SelectedIndexChanged += (s, e) =>
            {
                // SelectedIndex is -1 when nothing is selected, and that case writes nothing.
                // Example: FAN_TYPE at index 3 with offset 0 writes 3.
                if (!silentUpdate && cb.SelectedIndex >= 0)
                    SetLpRegister(regName, (ushort)(cb.SelectedIndex + offset));
            };
            return cb;
        }

        /// <summary>
        /// ComboBox that sets (index == <paramref name="setIndex"/>) or clears the bits <paramref name="mask"/>
        /// of the configuration registers <paramref name="regNames"/>.
        /// </summary>
        private ComboBox AddLpComboBox(TableLayoutPanel tlp, ref int row, string text, string name, string[] items, string[] regNames, uint mask, int setIndex)
        {
            // Unlike the value overload, this one does not block registers on Enter; each change
            // reads the current value and rewrites only the masked bits through SetLpRegisterBits.
            ComboBox cb = NewLpComboBox(tlp, ref row, text, name, items);
            cb.SelectedIndexChanged += (s, e) =>
            {
                // With setIndex 1 and NO_YES, "Yes" (index 1) sets the mask and "No" clears it.
                if (!silentUpdate && cb.SelectedIndex >= 0)
                    SetLpRegisterBits(regNames, mask, cb.SelectedIndex == setIndex);
            };
            return cb;
        }

        private ComboBox NewLpComboBox(TableLayoutPanel tlp, ref int row, string text, string name, string[] items)
        {
            AddLpLabel(tlp, row, text);
            ComboBox cb = new ComboBox();
            cb.Name = name;
            cb.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            cb.Items.AddRange(items);
            // Width is at least 160 px, or DropDownWidth(cb) plus a vertical scroll-bar width if
            // that is larger.
            cb.Width = Math.Max(160, DropDownWidth(cb) + SystemInformation.VerticalScrollBarWidth);
            tlp.Controls.Add(cb, 1, row++);
            return cb;
        }

        /// <summary>
        /// Buttons default to column 1; callers pass column 2 to pair two buttons on one row.
        /// </summary>
        private Button AddLpButton(TableLayoutPanel tlp, int row, string name, string text, EventHandler click, int column = 1)
        {
            Button button = new Button();
            button.AutoSize = true;
            button.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            button.Name = name;
            button.Text = text;
            button.Click += click;
            tlp.Controls.Add(button, column, row);
            return button;
        }

        /// <summary>
        /// A TextBox not named as its register: Enter blocks the register, Leave writes the number to it.
        /// </summary>
        private void WireRegisterTextBox(TextBox tb, string regName, bool reloadRequired)
        {
            // oldValue is a single field used by the Enter/Leave handlers of several boxes here;
            // Enter stores this box's text so Leave can restore it.
            tb.Enter += (s, e) =>
            {
                oldValue = tb.Text;
                SetLpRegisterStatus(regName, RegisterStatus.Blocked);
            };
            tb.Leave += (s, e) =>
            {
                if (silentUpdate)
                    return;
                ushort value;
                // Unchanged text, or text that is not a whole number from 0 to 65535 (such as
                // "70000" or "9.6"), restores the old text and unblocks the register. A valid new
                // value is written with status Changed, which replaces Blocked, so that path needs
                // no unblock.
                if (tb.Text == oldValue || !ushort.TryParse(tb.Text, out value))
                {
                    tb.Text = oldValue;
                    UnblockLpRegister(regName);
                    return;
                }
                SetLpRegister(regName, value);
                if (reloadRequired)
                    ReloadSettingsRequired(tb, false);
            };
        }

        #endregion

        #region register helpers

        /// <summary>
        /// Reads the entry, sets its value, marks it Changed and stores it back, so the map holds
        /// the update even if Reg is a value type. There is no ContainsKey check, so regName has to
        /// be present in registers.
        /// </summary>
        private void SetLpRegister(string regName, ushort value)
        {
            Reg reg = registers[regName];
            reg.value = value;
            reg.status = RegisterStatus.Changed;
            registers[regName] = reg;
        }

        private void SetLpRegisterStatus(string regName, RegisterStatus status)
        {
            Reg reg = registers[regName];
            reg.status = status;
            registers[regName] = reg;
        }

        /// <summary>
        /// Only Blocked becomes Unblocked; Changed or any other status is left, so leaving a box
        /// after an edit keeps the change marked.
        /// </summary>
        private void UnblockLpRegister(string regName)
        {
            if (registers[regName].status == RegisterStatus.Blocked)
                SetLpRegisterStatus(regName, RegisterStatus.Unblocked);
        }

        /// <summary>
        /// Sets or clears <paramref name="mask"/> in one register value and stores it in every
        /// register of <paramref name="regNames"/> that this module has (they share one address).
        /// </summary>
        private void SetLpRegisterBits(string[] regNames, uint mask, bool set)
        {
            // The value is taken from the first listed register this module has, and it starts
            // from 0 when none is present. Example: a current value of 0x0005 with mask 0x0002 set
            // gives 0x0007, and clearing mask 0x0004 gives 0x0001. The result is written to each
            // present name, so a missing register is skipped rather than throwing.
            object current = null;
            foreach (string name in regNames)
                if (current == null && registers.ContainsKey(name))
                    current = registers[name].value;
            // Convert.ToUInt32 accepts whatever numeric type the value holds; the later cast to
            // ushort keeps the low 16 bits, and every mask passed in this file fits in them.
            uint value = Convert.ToUInt32(current ?? 0);
            value = set ? (value | mask) : (value & ~mask);
            foreach (string name in regNames)
                if (registers.ContainsKey(name))
                    SetLpRegister(name, (ushort)value);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// The default id is 826000 plus the Modbus address, or 826128 plus it for a BACnet slave
        /// that is not an IP module; address 5 gives 826005 or 826133. Entering exactly that
        /// default stores 0xFFFF in both halves instead of the number.
        /// </summary>
        private void BacnetIdLeave(object sender, EventArgs e)
        {
            if (silentUpdate)
                return;
            TextBox tb = sender as TextBox;
            ushort address = Convert.ToUInt16(registers["MODBUS_ADDRESS"].value ?? 0);
            uint defaultId = (uint)(((isBacNetSlave && !isIpModule) ? 826128 : 826000) + address);
            uint value;
            // Non-numeric text or a value above 4194302 restores the old text and unblocks both
            // halves without writing.
            if (!uint.TryParse(tb.Text, out value) || value > 4194302)
            {
                tb.Text = oldValue;
                UnblockLpRegister("BACNET_DEVICE_ID_LO");
                UnblockLpRegister("BACNET_DEVICE_ID_HI");
                return;
            }
            bool useDefault = value == defaultId;
            // Other ids are split into 16-bit halves: 100000 is 0x000186A0, giving LO 0x86A0 and
            // HI 0x0001.
            SetLpRegister("BACNET_DEVICE_ID_LO", useDefault ? (ushort)0xFFFF : (ushort)(value & 0xFFFF));
            SetLpRegister("BACNET_DEVICE_ID_HI", useDefault ? (ushort)0xFFFF : (ushort)(value >> 16));
            // Both halves are written even when the text is unchanged, but a reload is requested
            // only for a new value.
            if (tb.Text != oldValue)
                ReloadSettingsRequired(tb, false);
        }

        private void ConfirmCO2Alarm(object sender, EventArgs e)
        {
            // Records that the alarm was confirmed and the CO2 reading at that moment, then sets
            // bit 0x0002 of CO2_ALARM_STATUS while keeping its other bits; a null value counts as
            // 0.
            confirmedCO2Alarm = true;
            confirmedCO2AlarmValue = Convert.ToUInt32(registers["CO2_SENSOR"].value ?? 0);
            SetLpRegister("CO2_ALARM_STATUS", (ushort)(Convert.ToUInt16(registers["CO2_ALARM_STATUS"].value ?? 0) | 0x0002));
            (sender as Button).Enabled = false;
        }

        private void ReloadSettingsClick(object sender, EventArgs e)
        {
            // When online mode is off, the user has to agree to a full write first, and a busy
            // worker aborts the action. The write starts asynchronously, and the handler then
            // sleeps 1.5 s on the calling thread before reloadModule runs; the write is not
            // awaited.
            if (!onlineSwitch.Checked)
            {
                if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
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
                Thread.Sleep(1500);
            }
            reloadModule();

            // The sender's parent is the RS485 table. Its text and combo boxes go back to black,
            // the button's text and colour are reset, and the info label found by name is emptied.
            Control page = (sender as Control).Parent;
            foreach (Control control in page.Controls)
            {
                if (control is TextBox || control is ComboBox)
                    control.ForeColor = Color.Black;
            }
            (sender as Button).Text = "Reload Settings";
            (sender as Button).ForeColor = Color.Black;
            (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
        }

        #endregion
    }
}
