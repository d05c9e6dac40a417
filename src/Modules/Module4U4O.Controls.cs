/*
 * Builds the module's whole editing UI in code: a TabControl with a universal-inputs page, a
 * relay-outputs page and a communication/device page, whose contents depend on isBacnetModule and
 * isIpModule. Each editable control carries its 0-based channel number in its Name, and its event
 * handlers read that number back, look up the matching entry in registers (or specialRegisters),
 * change its value and status, and store it back under the same key. Most editors follow one
 * cycle: Enter marks the entry Blocked, and Leave or a change event marks it Changed with the
 * parsed value. Many change handlers return early while silentUpdate is set. On Modbus,
 * per-channel checkboxes and radio buttons are folded into one bit-mask register; on BACnet each
 * channel has its own entry.
 */
using MixConfigurator.Widgets.Components;
using SFAR.LED;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MixConfigurator.Modules
{
    public partial class Module4U4O : Module
    {
        /// <summary>
        /// Reads noOfUI, noOfDO, isBacnetModule and isIpModule, so the constructors set those and
        /// fill the register map before calling it. In BACnet mode it also reads bacDevice and
        /// bacnetClient.Transport while building. Every control is placed in a TableLayoutPanel
        /// cell by column and row. Column counters restart at 0 for each row, and handlers look
        /// controls up again by Name through GetControls().Controls.Find, so renaming a control
        /// breaks the handlers that search for it.
        /// </summary>
        protected void CreateControls()
        {
            // Runs before any control is built; the finished TabControl is handed to AddControl as
            // the very last step of this method.
            CreatePanel();
            TabControl tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;
            // Keeps currentPage equal to the selected tab index: 0 for universal inputs, 1 for
            // relay outputs and 2 for the communication page, in the order the pages are added
            // below.
            tc.SelectedIndexChanged += delegate
            {
                currentPage = tc.SelectedIndex;
            };
            // AutoScroll lets this page scroll when the two stacked input tables are larger than
            // the visible area.
            TabPage tpUI = new FocusableTabPage();
            tpUI.Name = "tpUI";
            tpUI.Text = "Universal Inputs";
            tpUI.AutoScroll = true;
            tc.TabPages.Add(tpUI);
            // Outer one-column table that stacks the settings table in row 0 above the
            // special-modes table in row 1.
            TableLayoutPanel tlpUI = new FocusableTableLayoutPanel();
            tlpUI.Name = "tlpUI";
            tlpUI.AutoSize = true;
            tlpUI.ColumnCount = 1;
            tlpUI.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpUI.Padding = new Padding(1);
            tlpUI.Location = new Point(0, 0);
            tlpUI.RowCount = 2;
            tlpUI.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // Settings table with ten columns: name, state LED, voltage, temperature, resistance,
            // actual type, configure button, filter, resolution panel and COV increment, matching
            // the ten header labels added below.
            TableLayoutPanel tlpUiSettings = new TableLayoutPanel();
            tlpUiSettings.Name = "tlpUiSettings";
            tlpUiSettings.AutoSize = true;
            tlpUiSettings.ColumnCount = 10;
            tlpUI.RowCount = 1 + noOfUI;
            for (int i = 0; i < tlpUiSettings.ColumnCount; i++)
            {
                tlpUiSettings.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            for (int i = 0; i < tlpUiSettings.RowCount; i++)
            {
                tlpUiSettings.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // Special-modes table with nine columns: name, block, input mode, command, mode time,
            // setpoint box, setpoint unit, difference box and difference unit; the two unit labels
            // have no header of their own.
            TableLayoutPanel tlpUiSpecialModes = new TableLayoutPanel();
            tlpUiSpecialModes.Name = "tlpUiSpecialModes";
            tlpUiSpecialModes.AutoSize = true;
            tlpUiSpecialModes.ColumnCount = 9;
            tlpUiSpecialModes.RowCount = 1 + noOfUI;
            for (int i = 0; i < tlpUiSpecialModes.ColumnCount; i++)
            {
                tlpUiSpecialModes.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            for (int i = 0; i < tlpUiSpecialModes.RowCount; i++)
            {
                tlpUiSpecialModes.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // Running column index for the header labels; each x++ places the next label one
            // column to the right of the previous one.
            int x = 0;
            Label text;
            #region UI settings labels
            // Blank label at column 0, row 0, above the header row. x is not advanced here, so the
            // 'Input Name' header that follows also uses column 0, one row lower.
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x, 0);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Input Name";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // The \n splits the caption over two lines; AutoSize lets the label grow to the taller
            // text.
            text.Text = "Input\nState";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Voltage";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Temperature";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Resistance";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Actual Type";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Configuration";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Filter [s]";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Resolution";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // This header sits over column 9, where each row's read-only UCI box is placed.
            text.Text = "BACnet COV \nIncrement";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSettings.Controls.Add(text, x++, 1);
            // The column counter restarts for the special-modes table. Its blank label goes in row
            // 8 and its headers in row 9, which line up with the data rows that the loop places 8
            // rows lower than the settings rows.
            x = 0;
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSpecialModes.Controls.Add(text, x, 8);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Input Name";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSpecialModes.Controls.Add(text, x++, 9);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Block Input";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSpecialModes.Controls.Add(text, x++, 9);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Input Mode";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSpecialModes.Controls.Add(text, x++, 9);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Command";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSpecialModes.Controls.Add(text, x++, 9);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Mode Time";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSpecialModes.Controls.Add(text, x++, 9);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Setpoint";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpUiSpecialModes.Controls.Add(text, x++, 9);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Difference";
            text.TextAlign = ContentAlignment.MiddleCenter;
            // ++x rather than x++ skips column 6, the °C unit label beside the setpoint box, so
            // 'Difference' lands over column 7 where the hysteresis box sits. After 'Setpoint' at
            // column 5, x is 6 and ++x makes it 7.
            tlpUiSpecialModes.Controls.Add(text, ++x, 9);
            #endregion
            // Builds one settings row and one special-modes row per input. i is 0-based, so
            // control names use i (UI0 to UI3) while the editable register keys use i + 1 (UI1_...
            // to UI4_...).
            for (int i = 0; i < noOfUI; i++)
            {
                ///////
                // UI Settings
                ///////
                x = 0;
                // Data rows start at row 3, below the blank row 0 and the header row 1. Input i
                // goes to row i + 3, which is rows 3 to 6 for four inputs.
                int y = i + 3;
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The visible number is 1-based: i = 0 gives the name UIName1 and the text 'UI 1'.
                text.Name = string.Format("UIName{0}", i + 1);
                text.Text = string.Format("UI {0}", i + 1);
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpUiSettings.Controls.Add(text, x++, y);
                // State
                LED ui = new LED();
                // The LED's name uses the 0-based index, e.g. UI0State for the first input.
                ui.Name = string.Format("UI{0}State", i);
                ui.ColorOn = Color.LimeGreen;
                ui.Anchor = AnchorStyles.None;
                tlpUiSettings.Controls.Add(ui, x++, y);
                // Voltage
                text = new Label();
                text.AutoSize = true;
                text.TextAlign = ContentAlignment.MiddleCenter;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // These read-only value labels start with placeholder text. Their names are their
                // lookup keys for Controls.Find, and the configure handler below rewrites
                // UI{n}Temperature that way.
                text.Name = string.Format("UI{0}Voltage", i);
                text.Text = "0 mV";
                tlpUiSettings.Controls.Add(text, x++, y);
                // Temperature
                text = new Label();
                text.AutoSize = true;
                text.TextAlign = ContentAlignment.MiddleCenter;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Name = string.Format("UI{0}Temperature", i);
                text.Text = "0 °C";
                tlpUiSettings.Controls.Add(text, x++, y);
                // Resistance
                text = new Label();
                text.AutoSize = true;
                text.TextAlign = ContentAlignment.MiddleCenter;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Name = string.Format("UI{0}Resistance", i);
                text.Text = "0 Ω";
                // Width is set even though AutoSize is on; AutoSize sizes the label to its text.
                text.Width = 20;
                tlpUiSettings.Controls.Add(text, x++, y);
                // Actual hardware configuration
                text = new Label();
                text.AutoSize = true;
                text.TextAlign = ContentAlignment.MiddleCenter;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Name = string.Format("UI{0}CfgLbl", i);
                // Starts with the default sensor name; the configure handler replaces it with the
                // text of the sensor chosen in the dialog.
                text.Text = UIConfig.SensorTypes.DefaultSensorName;
                tlpUiSettings.Controls.Add(text, x++, y);
                // Configuration button
                Button uiCfg = new Button();
                uiCfg.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                uiCfg.Name = string.Format("UI{0}Cfg", i);
                uiCfg.Text = "Configure";
                // Opens the UIConfig dialog for this input. On OK it stores the chosen sensor
                // setting in UI{n}_TEMP_CFG with status Changed, and refreshes the labels that
                // show the sensor type and the temperature unit. Any other dialog result leaves
                // the register and the labels as they were.
                uiCfg.Click += delegate (object sender, EventArgs e)
                {
                    // The input number is read from the button's name rather than from i. A C#
                    // for-loop variable is shared by every closure made in the loop, so a captured
                    // i would read noOfUI in every handler. Character 2 of 'UI{i}Cfg' is the
                    // 0-based digit: 'UI2Cfg' gives 2 and the register key UI3_TEMP_CFG. Only one
                    // character is read, which covers indexes 0 to 9.
                    short index = Convert.ToInt16((sender as Button).Name.Substring(2, 1));
                    Reg reg = registers[string.Format("UI{0}_TEMP_CFG", index + 1)];
                    // The two protocols encode the sensor setting differently: BACnet stores the
                    // combo position plus one, while Modbus stores a code mapped by SensorTypes
                    // with an optional 128 added.
                    if (isBacnetModule)
                    {
                        UIConfig uiConfigDlg;
                        // A BACnet entry that has not been read yet has a null value; the dialog
                        // is then opened with 127 as its starting value.
                        if (reg.value != null)
                        {
                            uiConfigDlg = new UIConfig(true, Convert.ToUInt16(reg.value), firmwareVersion);
                        }
                        else
                        {
                            uiConfigDlg = new UIConfig(true, 127, firmwareVersion);
                        }

                        // Everything below runs only when the dialog closes with OK.
                        if (uiConfigDlg.ShowDialog() == DialogResult.OK)
                        {
                            // The combo index is 0-based while the stored BACnet value starts at
                            // 1: the third entry (index 2) is written as 3.
                            reg.value = uiConfigDlg.comboBox1.SelectedIndex + 1;
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("UI{0}_TEMP_CFG", index + 1)] = reg;
                            // Update Configuration Labels
                            (GetControls().Controls.Find(string.Format("UI{0}CfgLbl", index), true)[0] as Label).Text = uiConfigDlg.comboBox1.SelectedItem.ToString();
                            // The new unit is derived from the new register value, with the
                            // current unit passed as the second argument. The temperature label
                            // then shows the BACnet present value of UI{n} (or 0 while unread)
                            // followed by that unit, and the setpoint and difference unit labels
                            // take the unit text alone.
                            universalInputTemperatureUnits[index] = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromRegisterValue(Convert.ToUInt16(reg.value), universalInputTemperatureUnits[index]);
                            (GetControls().Controls.Find(string.Format("UI{0}Temperature", index), true)[0] as Label).Text = string.Format("{0} {1}", registers[string.Format("UI{0}", index + 1)].value ?? "0", universalInputTemperatureUnits[index]);
                            (GetControls().Controls.Find(string.Format("UniversalInput{0}Setpoint", index), true)[0] as Label).Text = universalInputTemperatureUnits[index];
                            (GetControls().Controls.Find(string.Format("UniversalInput{0}Difference", index), true)[0] as Label).Text = universalInputTemperatureUnits[index];
                        }
                    }
                    else
                    {
                        // Convert.ToUInt16 of a null object returns 0, so an unread Modbus
                        // register opens the dialog with 0.
                        UIConfig uiConfigDlg = new UIConfig(false, Convert.ToUInt16(reg.value), firmwareVersion);
                        if (uiConfigDlg.ShowDialog() == DialogResult.OK)
                        {
                            // SensorTypes maps the combo position to the Modbus code; the cast to
                            // short matches the s16 size of the TEMP_CFG registers.
                            reg.value = (short)UIConfig.SensorTypes.GetModbusRegisterValueFromComboBoxSelectedIndex(uiConfigDlg.comboBox1.SelectedIndex);
                            // When checkBox1 is ticked, 128 is added to a code below 128: code 5
                            // becomes 133. A code that is already 128 or more is stored as it is,
                            // whatever the checkbox says.
                            if (Convert.ToUInt16(reg.value) < 128 && uiConfigDlg.checkBox1.Checked)
                            {
                                reg.value = (short)(Convert.ToUInt16(reg.value) + 128);
                            }
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("UI{0}_TEMP_CFG", index + 1)] = reg;
                            // Update Configuration Labels
                            (GetControls().Controls.Find(string.Format("UI{0}CfgLbl", index), true)[0] as Label).Text = uiConfigDlg.comboBox1.SelectedItem.ToString();
                            // Modbus temperatures come from the 0-based UI{index}_TEMP register in
                            // tenths of a degree: a raw 235 is shown as '23.5' followed by the
                            // unit, and an unread register shows 0.
                            universalInputTemperatureUnits[index] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(Convert.ToUInt16(reg.value), universalInputTemperatureUnits[index]);
                            (GetControls().Controls.Find(string.Format("UI{0}Temperature", index), true)[0] as Label).Text = string.Format("{0} {1}", (Convert.ToInt64(registers[string.Format("UI{0}_TEMP", index)].value ?? 0) / 10.0), universalInputTemperatureUnits[index]);
                            (GetControls().Controls.Find(string.Format("UniversalInput{0}Setpoint", index), true)[0] as Label).Text = universalInputTemperatureUnits[index];
                            (GetControls().Controls.Find(string.Format("UniversalInput{0}Difference", index), true)[0] as Label).Text = universalInputTemperatureUnits[index];
                        }
                    }
                };
                tlpUiSettings.Controls.Add(uiCfg, x++, y);

                Widgets.Components.BackColorChangingTextBox tb;
                // Filter
                tb = new Widgets.Components.BackColorChangingTextBox();
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Filter box for UI{n}_FILTER_CFG; its 0-based index is character 2 of the name,
                // as for the configure button.
                tb.Name = string.Format("UI{0}Filter", i);
                tb.Text = "0";
                tb.Width = 20;
                tlpUiSettings.Controls.Add(tb, x++, y);
                // Marks the register Blocked for as long as the box has focus; Leave replaces that
                // status with Changed.
                tb.Enter += delegate (object sender, EventArgs e)
                {
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(2, 1));
                    Reg reg = registers[string.Format("UI{0}_FILTER_CFG", index + 1)];
                    reg.status = RegisterStatus.Blocked;
                    registers[string.Format("UI{0}_FILTER_CFG", index + 1)] = reg;
                };
                tb.Leave += delegate (object sender, EventArgs e)
                {
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(2, 1));
                    // Change reg
                    Reg reg = registers[string.Format("UI{0}_FILTER_CFG", index + 1)];
                    reg.status = RegisterStatus.Changed;
                    // ushort.TryParse sets val to 0 on failure, so text such as '2.5', '-1',
                    // '70000' or an empty box is written as 0 and still marks the register
                    // Changed.
                    ushort val = 0;
                    ushort.TryParse((sender as TextBox).Text, out val);
                    reg.value = val;
                    registers[string.Format("UI{0}_FILTER_CFG", index + 1)] = reg;
                };
                // Two-column panel holding the 12-bit and 16-bit radio buttons side by side.
                // Because both are in the same container, checking one unchecks the other.
                TableLayoutPanel tlpResolutionPanel = new TableLayoutPanel();
                tlpResolutionPanel.AutoSize = true;
                tlpResolutionPanel.ColumnCount = 2;
                tlpResolutionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                tlpResolutionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                tlpResolutionPanel.Padding = new Padding(1);
                tlpResolutionPanel.Location = new Point(0, 0);
                tlpResolutionPanel.RowCount = 1;
                tlpResolutionPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                RadioButton rb1 = new RadioButton();
                rb1.AutoSize = true;
                rb1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                rb1.Name = string.Format("UI{0}Resolution12", i);
                // Checked is set before the handler is attached, so this starting state writes
                // nothing to the registers.
                rb1.Checked = true;
                rb1.Text = "12 bit";
                // Only the 12-bit button has a handler. Checking the 16-bit button unchecks the
                // 12-bit one, which raises this same CheckedChanged, so one handler covers both
                // directions.
                rb1.CheckedChanged += delegate (object sender, EventArgs e)
                {
                    if (silentUpdate)
                    {
                        return;
                    }
                    Control.ControlCollection cc = GetControls().Controls;
                    if (isBacnetModule)
                    {
                        string index = (sender as RadioButton).Name.Substring(2, 1);
                        Reg reg = registers[string.Format("UI{0}_RESOLUTION", Convert.ToByte(index) + 1)];
                        // BACnet keeps resolution per input as a multi-state value: 1 when the
                        // 12-bit button is checked, 2 when the 16-bit button is.
                        reg.value = ((cc.Find(string.Format("UI{0}Resolution12", index), true)[0] as RadioButton).Checked) ? (1) : (2);
                        reg.status = RegisterStatus.Changed;
                        registers[string.Format("UI{0}_RESOLUTION", Convert.ToByte(index) + 1)] = reg;
                    }
                    else
                    {
                        // Modbus keeps all inputs in one flag register, so the mask is rebuilt
                        // from every input's 16-bit button, not only the one clicked. Bit n is set
                        // when UI{n}Resolution16 is checked: with inputs 0 and 2 at 16 bit, the
                        // value is 0b0101 = 5.
                        ushort val = 0;
                        for (byte no = 0; no < noOfUI; no++)
                        {
                            if ((cc.Find(string.Format("UI{0}Resolution16", no), true)[0] as RadioButton).Checked)
                            {
                                val |= (ushort)(1 << no);
                            }
                        }
                        Reg reg = registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"];
                        reg.value = val;
                        reg.status = RegisterStatus.Changed;
                        registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"] = reg;
                    }
                };
                tlpResolutionPanel.Controls.Add(rb1, 0, 0);
                rb1 = new RadioButton();
                rb1.AutoSize = true;
                rb1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The mask loop finds this button by the name UI{i}Resolution16. It starts
                // unchecked, so every input starts at 12 bit.
                rb1.Name = string.Format("UI{0}Resolution16", i);
                rb1.Text = "16 bit";
                tlpResolutionPanel.Controls.Add(rb1, 1, 0);
                tlpUiSettings.Controls.Add(tlpResolutionPanel, x++, y);

                // Cov increment
                tb = new Widgets.Components.BackColorChangingTextBox();
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Named UCI{i+1}, which is 1-based like the register keys, so character 3 of the
                // name is used directly as the key suffix with no + 1: 'UCI3' addresses UCI3.
                // ReadOnly stops typing, but Enter and Leave still fire.
                tb.Name = string.Format("UCI{0}", i + 1);
                tb.ReadOnly = true;
                tb.Text = "0";
                tb.Width = 20;
                tlpUiSettings.Controls.Add(tb, x++, y);
                tb.Enter += delegate (object sender, EventArgs e)
                {
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(3, 1));
                    // BACnet keeps UCI{n} in registers as the analog input's COV increment; Modbus
                    // keeps it in specialRegisters as a SpecialReg, so each branch edits a
                    // different dictionary.
                    if (isBacnetModule)
                    {
                        Reg specialRegister = registers[$"UCI{index}"];
                        specialRegister.status = RegisterStatus.Blocked;
                        registers[$"UCI{index}"] = specialRegister;
                    }
                    else
                    {
                        SpecialReg specialRegister = specialRegisters[$"UCI{index}"];
                        specialRegister.status = RegisterStatus.Blocked;
                        specialRegisters[$"UCI{index}"] = specialRegister;
                    }
                };
                tb.Leave += delegate (object sender, EventArgs e)
                {
                    // Unlike Enter, Leave does nothing while silentUpdate is set.
                    if (silentUpdate)
                    {
                        return;
                    }
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(3, 1));
                    if (isBacnetModule)
                    {
                        Reg specialRegister = registers[$"UCI{index}"];
                        specialRegister.status = RegisterStatus.Changed;
                        // The box text itself is stored, as a string, not a parsed number.
                        specialRegister.value = (sender as TextBox).Text;
                        registers[$"UCI{index}"] = specialRegister;
                    }
                    else
                    {
                        SpecialReg specialRegister = specialRegisters[$"UCI{index}"];
                        specialRegister.status = RegisterStatus.Changed;
                        specialRegister.value = (sender as TextBox).Text;
                        specialRegisters[$"UCI{index}"] = specialRegister;
                    }
                };

                ///////
                // UI Special Modes (shifted by 8)
                ///////
                x = 0;
                // Special-mode rows sit 8 rows below the matching settings rows: input i goes to
                // row i + 11, which is rows 11 to 14 for four inputs, under the blank row 8 and
                // the header row 9.
                y = i + 3 + 8;
                // Name
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Name = string.Format("UIName{0}", i + 1);
                text.Text = string.Format("UI {0}", i + 1);
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpUiSpecialModes.Controls.Add(text, x++, y);
                // Block input
                CheckBox cb = new CheckBox();
                cb.AutoSize = true;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                cb.Name = string.Format("UI{0}Block", i);
                // Appearance.Button draws the checkbox as a toggle button that stays pressed while
                // checked.
                cb.Appearance = Appearance.Button;
                cb.Text = "OFF";
                cb.TextAlign = ContentAlignment.MiddleCenter;
                cb.CheckedChanged += delegate (object sender, EventArgs e)
                {
                    // The ON/OFF caption is updated before the silentUpdate check, so it follows
                    // the checked state even when the change happens during a silent update.
                    if ((sender as CheckBox).Checked)
                    {
                        (sender as CheckBox).Text = "ON";
                    }
                    else
                    {
                        (sender as CheckBox).Text = "OFF";
                    }
                    if (silentUpdate)
                    {
                        return;
                    }
                    Control.ControlCollection cc = GetControls().Controls;
                    if (isBacnetModule)
                    {
                        string index = (sender as CheckBox).Name.Substring(2, 1);
                        Reg reg = registers[string.Format("UI{0}_BLOCK_INPUT", Convert.ToByte(index) + 1)];
                        // BACnet stores 1 or 0 in the per-input UI{n}_BLOCK_INPUT; the checkbox is
                        // found again by name, with the index kept as text.
                        reg.value = ((cc.Find(string.Format("UI{0}Block", index), true)[0] as CheckBox).Checked) ? (1) : (0);
                        reg.status = RegisterStatus.Changed;
                        registers[string.Format("UI{0}_BLOCK_INPUT", Convert.ToByte(index) + 1)] = reg;
                    }
                    else
                    {
                        // Modbus puts every input in INPUT_BLOCKING, with bit n set when
                        // UI{n}Block is checked: blocking inputs 1 and 3 gives 0b1010 = 10.
                        ushort val = 0;
                        for (byte no = 0; no < noOfUI; no++)
                        {
                            if ((cc.Find(string.Format("UI{0}Block", no), true)[0] as CheckBox).Checked)
                            {
                                val |= (ushort)(1 << no);
                            }
                        }
                        Reg reg = registers["INPUT_BLOCKING"];
                        reg.value = val;
                        reg.status = RegisterStatus.Changed;
                        registers["INPUT_BLOCKING"] = reg;
                    }
                };
                tlpUiSpecialModes.Controls.Add(cb, x++, y);
                // Input mode
                ComboBox comboBox = new ComboBox();
                // Character 2 of UI{i}_CFG is the 0-based index, used to find UI{n}_INPUT_MODE
                // with n = index + 1.
                comboBox.Name = string.Format("UI{0}_CFG", i);
                // The position of each entry is the stored mode number, so these ten entries must
                // stay in this order.
                comboBox.Items.AddRange(new string[] { "Ordinary IO", "Monostable relay", "Bistable relay", "Time Relay NO [ms]", "Time Relay NC [ms]", "Time Relay NO [s]", "Time Relay NC [s]", "Input Forwarding", "Heating", "Cooling" });
                // Index 0 is selected before SelectedIndexChanged is attached, so this starting
                // selection writes nothing.
                comboBox.SelectedIndex = 0;
                // Width fits the widest entry, as measured by DropDownWidth, plus room for a
                // vertical scroll bar.
                comboBox.Width = SystemInformation.VerticalScrollBarWidth + DropDownWidth(comboBox);
                // Marks the mode register Blocked when the combo gets focus. There is no matching
                // Leave handler: the status changes to Changed only when a new item is selected.
                comboBox.Enter += delegate (object sender, EventArgs e)
                {
                    string index = (sender as ComboBox).Name.Substring(2, 1);
                    Reg reg = registers[string.Format("UI{0}_INPUT_MODE", Convert.ToByte(index) + 1)];
                    reg.status = RegisterStatus.Blocked;
                    registers[string.Format("UI{0}_INPUT_MODE", Convert.ToByte(index) + 1)] = reg;
                };
                comboBox.SelectedIndexChanged += delegate (object sender, EventArgs e)
                {
                    if (silentUpdate)
                    {
                        return;
                    }
                    string index = (sender as ComboBox).Name.Substring(2, 1);
                    Reg reg = registers[string.Format("UI{0}_INPUT_MODE", Convert.ToByte(index) + 1)];
                    reg.status = RegisterStatus.Changed;
                    // 'Heating' is index 8: Modbus stores 8, BACnet stores 9 after the increment
                    // below.
                    int value = (sender as ComboBox).SelectedIndex;
                    if (isBacnetModule)
                    {
                        value++;
                    }
                    reg.value = value;
                    registers[string.Format("UI{0}_INPUT_MODE", Convert.ToByte(index) + 1)] = reg;
                };
                tlpUiSpecialModes.Controls.Add(comboBox, x++, y);
                // Command
                cb = new CheckBox();
                cb.AutoSize = true;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The command toggle UI{i}Flag works like the block toggle: Modbus packs it into
                // DIGITAL_COMMAND, BACnet writes the per-input UI{n}_COMMAND.
                cb.Name = string.Format("UI{0}Flag", i);
                cb.Appearance = Appearance.Button;
                cb.Text = "OFF";
                cb.TextAlign = ContentAlignment.MiddleCenter;
                cb.CheckedChanged += delegate (object sender, EventArgs e)
                {
                    if ((sender as CheckBox).Checked)
                    {
                        (sender as CheckBox).Text = "ON";
                    }
                    else
                    {
                        (sender as CheckBox).Text = "OFF";
                    }
                    if (silentUpdate)
                    {
                        return;
                    }
                    Control.ControlCollection cc = GetControls().Controls;
                    if (isBacnetModule)
                    {
                        string index = (sender as CheckBox).Name.Substring(2, 1);
                        Reg reg = registers[string.Format("UI{0}_COMMAND", Convert.ToByte(index) + 1)];
                        reg.value = ((cc.Find(string.Format("UI{0}Flag", index), true)[0] as CheckBox).Checked) ? (1) : (0);
                        reg.status = RegisterStatus.Changed;
                        registers[string.Format("UI{0}_COMMAND", Convert.ToByte(index) + 1)] = reg;
                    }
                    else
                    {
                        // Bit n of DIGITAL_COMMAND is set when UI{n}Flag is checked: commands on
                        // inputs 0 and 1 give 0b0011 = 3.
                        ushort val = 0;
                        for (byte no = 0; no < noOfUI; no++)
                        {
                            if ((cc.Find(string.Format("UI{0}Flag", no), true)[0] as CheckBox).Checked)
                            {
                                val |= (ushort)(1 << no);
                            }
                        }
                        Reg reg = registers["DIGITAL_COMMAND"];
                        reg.value = val;
                        reg.status = RegisterStatus.Changed;
                        registers["DIGITAL_COMMAND"] = reg;
                    }
                };
                tlpUiSpecialModes.Controls.Add(cb, x++, y);
                // Special Mode Time
                tb = new Widgets.Components.BackColorChangingTextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The box name differs from its register key only in being 0-based: box UI0_TIME
                // edits register UI1_TIME.
                tb.Name = string.Format("UI{0}_TIME", i);
                tb.Text = "0";
                tb.Enter += delegate (object sender, EventArgs e)
                {
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(2, 1));
                    Reg reg = registers[string.Format("UI{0}_TIME", index + 1)];
                    reg.status = RegisterStatus.Blocked;
                    registers[string.Format("UI{0}_TIME", index + 1)] = reg;
                };
                tb.Leave += delegate (object sender, EventArgs e)
                {
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(2, 1));
                    // Change reg
                    Reg reg = registers[string.Format("UI{0}_TIME", index + 1)];
                    reg.status = RegisterStatus.Changed;
                    ushort val;
                    // Unlike the filter box, a failed parse writes 0xFFFF instead of 0: an empty
                    // box or '70000' stores 65535.
                    if (ushort.TryParse((sender as TextBox).Text, out val))
                    {
                        reg.value = val;
                        registers[string.Format("UI{0}_TIME", index + 1)] = reg;
                    }
                    else
                    {
                        reg.value = (ushort)0xFFFF;
                        registers[string.Format("UI{0}_TIME", index + 1)] = reg;
                    }
                };
                tlpUiSpecialModes.Controls.Add(tb, x++, y);
                // Setpoint
                tb = new Widgets.Components.BackColorChangingTextBox();
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Setpoint box for UI{n}_SETPOINT; the unit label after it shows the input's
                // temperature unit.
                tb.Name = string.Format("UI{0}Setpoint", i);
                tb.Text = "0";
                tb.Width = 20;
                tlpUiSpecialModes.Controls.Add(tb, x++, y);
                tb.Enter += delegate (object sender, EventArgs e)
                {
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(2, 1));
                    Reg reg = registers[string.Format("UI{0}_SETPOINT", index + 1)];
                    reg.status = RegisterStatus.Blocked;
                    registers[string.Format("UI{0}_SETPOINT", index + 1)] = reg;
                };
                tb.Leave += delegate (object sender, EventArgs e)
                {
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(2, 1));
                    Reg reg = registers[string.Format("UI{0}_SETPOINT", index + 1)];
                    reg.status = RegisterStatus.Changed;
                    float val = 0;
                    // float.TryParse leaves val at 0 on failure, so unreadable text writes 0 in
                    // both protocols.
                    float.TryParse((sender as TextBox).Text, out val);
                    // Modbus setpoints are stored in tenths: '21.5' becomes 215, while BACnet
                    // keeps 21.5 as entered.
                    reg.value = isBacnetModule ? val : val * 10;
                    registers[string.Format("UI{0}_SETPOINT", index + 1)] = reg;
                };
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
                // Starts at °C; the configure handler replaces its text with the input's current
                // unit. Without a Right anchor the label stays against the left edge of its cell,
                // beside the box.
                text.Name = string.Format("UniversalInput{0}Setpoint", i);
                text.Text = "°C";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpUiSpecialModes.Controls.Add(text, x++, y);
                // Difference
                tb = new Widgets.Components.BackColorChangingTextBox();
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The difference box is named UI{i}Hysteresis and edits UI{n}_HYSTERESIS, with the
                // same tenths scaling as the setpoint on Modbus.
                tb.Name = string.Format("UI{0}Hysteresis", i);
                tb.Text = "0";
                tb.Width = 20;
                tlpUiSpecialModes.Controls.Add(tb, x++, y);
                tb.Enter += delegate (object sender, EventArgs e)
                {
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(2, 1));
                    Reg reg = registers[string.Format("UI{0}_HYSTERESIS", index + 1)];
                    reg.status = RegisterStatus.Blocked;
                    registers[string.Format("UI{0}_HYSTERESIS", index + 1)] = reg;
                };
                tb.Leave += delegate (object sender, EventArgs e)
                {
                    short index = Convert.ToInt16((sender as TextBox).Name.Substring(2, 1));
                    Reg reg = registers[string.Format("UI{0}_HYSTERESIS", index + 1)];
                    reg.status = RegisterStatus.Changed;
                    float val = 0;
                    // An unreadable entry gives 0; on Modbus '1.5' is stored as 15.
                    float.TryParse((sender as TextBox).Text, out val);
                    reg.value = isBacnetModule ? val : val * 10;
                    registers[string.Format("UI{0}_HYSTERESIS", index + 1)] = reg;
                };
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
                text.Name = string.Format("UniversalInput{0}Difference", i);
                text.Text = "°C";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpUiSpecialModes.Controls.Add(text, x++, y);
            }
            // Settings table in row 0 of the outer table, special modes in row 1.
            tlpUI.Controls.Add(tlpUiSettings, 0, 0);
            tlpUI.Controls.Add(tlpUiSpecialModes, 0, 1);
            tpUI.Controls.Add(tlpUI);

            // DIGITAL OUTPUTS
            TabPage tpDO = new FocusableTabPage();
            tpDO.Name = "tpDO";
            tpDO.Text = "Relay Outputs";
            tc.TabPages.Add(tpDO);
            // Relay table: columns 0 to 3 hold name, state, default state and manual switch state.
            // Rows are one header row, one per output and one watchdog row, which is 6 for four
            // outputs.
            TableLayoutPanel tlpDO = new FocusableTableLayoutPanel();
            tlpDO.Name = "tlpDO";
            tlpDO.AutoSize = true;
            tlpDO.ColumnCount = 5;
            for (int i = 0; i < tlpDO.ColumnCount; i++)
            {
                tlpDO.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpDO.Padding = new Padding(10);
            tlpDO.Location = new Point(0, 0);
            tlpDO.RowCount = 2 + noOfDO;
            for (int i = 0; i < tlpDO.RowCount; i++)
            {
                tlpDO.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Output Name";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(text, 0, 0);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Output State";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(text, 1, 0);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Default state of\ndigital outputs";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(text, 2, 0);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Manual mode\nswitch state";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(text, 3, 0);

            // Output i goes to row i + 1 (rows 1 to 4). Control names use the 0-based i, while the
            // BACnet keys DO{n} use n = i + 1.
            for (int i = 0; i < noOfDO; i++)
            {
                // Name
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Name = string.Format("DOName{0}", i + 1);
                text.Text = string.Format("Output {0}", i + 1);
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpDO.Controls.Add(text, 0, i + 1);
                // State
                CheckBox cb = new CheckBox();
                cb.AutoSize = true;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                cb.Name = string.Format("DO{0}State", i);
                cb.Appearance = Appearance.Button;
                cb.Text = "OFF";
                cb.TextAlign = ContentAlignment.MiddleCenter;
                // State toggle: same caption logic as the input toggles, then an update of either
                // the per-output BACnet entry or the Modbus mask.
                cb.CheckedChanged += delegate (object sender, EventArgs e)
                {
                    if ((sender as CheckBox).Checked)
                    {
                        (sender as CheckBox).Text = "ON";
                    }
                    else
                    {
                        (sender as CheckBox).Text = "OFF";
                    }
                    if (silentUpdate)
                    {
                        return;
                    }
                    Control.ControlCollection cc = GetControls().Controls;
                    if (isBacnetModule)
                    {
                        // Character 2 of DO{i}State is the 0-based index; BACnet DO{n} is the
                        // binary output's present value, written as 1 or 0.
                        string index = (sender as CheckBox).Name.Substring(2, 1);
                        Reg reg = registers[string.Format("DO{0}", Convert.ToByte(index) + 1)];
                        reg.value = ((cc.Find(string.Format("DO{0}State", index), true)[0] as CheckBox).Checked) ? (1) : (0);
                        reg.status = RegisterStatus.Changed;
                        registers[string.Format("DO{0}", Convert.ToByte(index) + 1)] = reg;
                    }
                    else
                    {
                        // Bit n of DIGITAL_OUTPUT is set when DO{n}State is checked: outputs 0 and
                        // 3 on give 0b1001 = 9.
                        ushort val = 0;
                        for (byte no = 0; no < noOfDO; no++)
                        {
                            if ((cc.Find(string.Format("DO{0}State", no), true)[0] as CheckBox).Checked)
                            {
                                val |= (ushort)(1 << no);
                            }
                        }
                        Reg reg = registers["DIGITAL_OUTPUT"];
                        reg.value = val;
                        reg.status = RegisterStatus.Changed;
                        registers["DIGITAL_OUTPUT"] = reg;
                    }
                };
                tlpDO.Controls.Add(cb, 1, i + 1);
                // Default state
                cb = new CheckBox();
                cb.AutoSize = true;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Power-up default toggle, handled like the state toggle.
                cb.Name = string.Format("DO{0}DefState", i);
                cb.Appearance = Appearance.Button;
                cb.Text = "OFF";
                cb.TextAlign = ContentAlignment.MiddleCenter;
                cb.CheckedChanged += delegate (object sender, EventArgs e)
                {
                    if ((sender as CheckBox).Checked)
                    {
                        (sender as CheckBox).Text = "ON";
                    }
                    else
                    {
                        (sender as CheckBox).Text = "OFF";
                    }
                    if (silentUpdate)
                    {
                        return;
                    }
                    Control.ControlCollection cc = GetControls().Controls;
                    if (isBacnetModule)
                    {
                        string index = (sender as CheckBox).Name.Substring(2, 1);
                        Reg reg = registers[string.Format("DO{0}_DEFAULT", Convert.ToByte(index) + 1)];
                        // On BACnet, DO{n}_DEFAULT is the same binary output's relinquish-default
                        // property.
                        reg.value = (cc.Find(string.Format("DO{0}DefState", index), true)[0] as CheckBox).Checked ? (1) : (0);
                        reg.status = RegisterStatus.Changed;
                        registers[string.Format("DO{0}_DEFAULT", Convert.ToByte(index) + 1)] = reg;
                    }
                    else
                    {
                        // Modbus packs the defaults into DIGITAL_OUTPUT_STATEONPOWERUP with the
                        // same bit layout as DIGITAL_OUTPUT.
                        ushort val = 0;
                        for (byte no = 0; no < noOfDO; no++)
                        {
                            if ((cc.Find(string.Format("DO{0}DefState", no), true)[0] as CheckBox).Checked)
                            {
                                val |= (ushort)(1 << no);
                            }
                        }
                        Reg reg = registers["DIGITAL_OUTPUT_STATEONPOWERUP"];
                        reg.value = val;
                        reg.status = RegisterStatus.Changed;
                        registers["DIGITAL_OUTPUT_STATEONPOWERUP"] = reg;
                    }
                };
                tlpDO.Controls.Add(cb, 2, i + 1);
                // Special status
                HandLabel ll = new HandLabel(0);
                ll.AutoSize = true;
                ll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ll.Name = string.Format("DO{0}HandState", i);
                ll.TextAlign = ContentAlignment.MiddleCenter;
                tlpDO.Controls.Add(ll, 3, i + 1);
            }
            tpDO.Controls.Add(tlpDO);
            // Watchdog time
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = string.Format("Watchdog time [s]", 0);
            text.TextAlign = ContentAlignment.MiddleCenter;
            // The watchdog sits in row 1 + noOfDO, the row after the last output: row 5 for four
            // outputs.
            tlpDO.Controls.Add(text, 0, 1 + noOfDO);
            TextBox watchdogTb = new Widgets.Components.BackColorChangingTextBox();
            watchdogTb.AutoSize = true;
            watchdogTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            watchdogTb.Name = string.Format("watchdog", 0);
            // Initial text is 10000; on Leave, text that does not parse as a ushort writes 0.
            watchdogTb.Text = "10000";
            watchdogTb.Enter += delegate (object sender, EventArgs e)
            {
                Reg reg = registers["WATCHDOG_TIME_CFG"];
                reg.status = RegisterStatus.Blocked;
                registers["WATCHDOG_TIME_CFG"] = reg;
            };
            watchdogTb.Leave += delegate (object sender, EventArgs e)
            {
                // Change reg
                Reg reg = registers["WATCHDOG_TIME_CFG"];
                reg.status = RegisterStatus.Changed;
                ushort val = 0;
                ushort.TryParse((sender as TextBox).Text, out val);
                reg.value = val;
                registers["WATCHDOG_TIME_CFG"] = reg;
            };
            tlpDO.Controls.Add(watchdogTb, 1, 1 + noOfDO);

            // RS485
            TabPage tpCOMM = new FocusableTabPage();
            tpCOMM.Name = "tpCOMM";
            // The title depends on the protocol. The page is a three-column grid: labels in column
            // 0, values in column 1, and extra text such as the computed baud rate and the reload
            // reminder in column 2.
            tpCOMM.Text = isBacnetModule ? "Device Information" : "RS485 Configuration";
            tc.TabPages.Add(tpCOMM);
            TableLayoutPanel tlpCOMM = new FocusableTableLayoutPanel();
            tlpCOMM.Name = "tlpCOMM";
            tlpCOMM.AutoSize = true;
            // Width comes from DeviceInformationWidth. Twenty auto-size rows are declared up
            // front, and rowIndex walks down them as the sections for the current mode are added.
            tlpCOMM.Width = DeviceInformationWidth;
            tlpCOMM.ColumnCount = 3;
            for (int i = 0; i < tlpCOMM.ColumnCount; i++)
            {
                tlpCOMM.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpCOMM.Padding = new Padding(10);
            tlpCOMM.Location = new Point(0, 0);
            tlpCOMM.RowCount = 20;
            for (int i = 0; i < tlpCOMM.RowCount; i++)
            {
                tlpCOMM.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // Next free row. A label added at rowIndex without ++ shares its row with the value
            // control that follows at rowIndex++.
            int rowIndex = 0;

            // COMMUNICATION CONFIGURATION
            if (!isBacnetModule)
            {
                // Modbus sections: serial settings, an optional biasing checkbox and the delay,
                // then device settings on the non-IP variant.
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Communication Configuration";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex++);
                // Section headings span the label and value columns.
                tlpCOMM.SetColumnSpan(text, 2);

                // SPEED (real)
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Actual baud rate";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                // Plain read-only TextBox; no handler in this method writes to it.
                TextBox tb = new TextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb.Name = "actualBaudrate";
                tb.Text = string.Format("{0} baud", 0);
                tb.ReadOnly = true;
                tlpCOMM.Controls.Add(tb, 1, rowIndex++);

                // SPEED (user)
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "User baudrate";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                tb = new Widgets.Components.BackColorChangingTextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb.Name = "baudrate";
                tb.Text = "0";
                // Mirrors the typed value times ten into baudrateLbl: '960' shows '9600 baud'.
                // Text that Convert.ToUInt32 rejects (empty, letters, a negative number, too
                // large) throws, and the empty catch leaves the label as it was.
                tb.TextChanged += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        (GetControls().Controls.Find("baudrateLbl", true)[0] as Label).Text = string.Format("{0} baud", Convert.ToUInt32((sender as TextBox).Text) * 10u);
                    }
                    catch
                    {
                        // IGNORE
                    }
                };
                // Blocks USER_BAUDRATE and records the starting text in the shared oldValue field.
                // Leave compares against it, so tabbing through the box without editing marks
                // nothing Changed.
                tb.Enter += delegate (object sender, EventArgs e)
                {
                    Reg reg = registers["USER_BAUDRATE"];
                    reg.status = RegisterStatus.Blocked;
                    registers["USER_BAUDRATE"] = reg;
                    oldValue = (sender as TextBox).Text;
                };
                tb.Leave += delegate (object sender, EventArgs e)
                {
                    if (silentUpdate)
                    {
                        return;
                    }
                    TextBox curTb = (sender as TextBox);
                    if (!curTb.Text.Equals(oldValue))
                    {
                        // Change reg
                        Reg reg = registers["USER_BAUDRATE"];
                        reg.status = RegisterStatus.Changed;
                        long val = 0;
                        // Text that is not a long resets the box to '0' (which also refreshes
                        // baudrateLbl through TextChanged), and val stays 0 and is written. The
                        // ushort cast keeps only the low 16 bits of val.
                        if (!long.TryParse(curTb.Text, out val))
                        {
                            curTb.Text = "0";
                        }
                        reg.value = (ushort)val;
                        registers["USER_BAUDRATE"] = reg;
                        // Notify of changed
                        curTb.ForeColor = Color.Red;
                        Control.ControlCollection cc = GetControls().Controls;
                        (cc.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (cc.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(tb, 1, rowIndex);
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Left;
                text.Name = "baudrateLbl";
                text.Text = string.Format("{0} baud", 0);
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 2, rowIndex++);

                // STOP Bits
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Stop bits";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                ComboBox cb = new ComboBox();
                cb.Items.Add("1");
                cb.Items.Add("2");
                cb.AutoSize = true;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The first item is selected before the handlers are attached, so this starting
                // selection writes nothing.
                cb.SelectedIndex = 0;
                cb.Name = "stopbits";
                cb.Enter += delegate (object sender, EventArgs e)
                {
                    Reg reg = registers["STOP_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers["STOP_BITS"] = reg;
                    // Records the starting text so the change handler can skip a selection that
                    // ends where it began.
                    oldValue = (sender as ComboBox).Text;
                };
                cb.SelectedIndexChanged += delegate (object sender, EventArgs e)
                {
                    if (silentUpdate)
                    {
                        return;
                    }
                    ComboBox curCb = (sender as ComboBox);
                    if (!curCb.Text.Equals(oldValue))
                    {
                        // Change reg
                        Reg reg = registers["STOP_BITS"];
                        reg.status = RegisterStatus.Changed;
                        uint val = 0;
                        // Both items parse, so this branch is taken only for text other than '1'
                        // or '2'. The handler then returns before storing reg, so the register
                        // keeps its previous value and status.
                        if (!uint.TryParse(curCb.Text, out val))
                        {
                            curCb.Text = "0";
                            return;
                        }
                        // Bit 0x100 of the current STOP_BITS value is carried into the switch and
                        // kept. With that bit set and '2' chosen, 2 | 0x100 = 258 matches the
                        // second case and stores 1 + 1 + 256 = 258. A null value counts as 0, and
                        // a combination that matches no case leaves reg.value as it was.
                        switch (val | (uint)(Convert.ToUInt16(reg.value ?? 0) & 0x100))
                        {
                            case 1:
                            case 2:
                                reg.value = (ushort)((sender as ComboBox).SelectedIndex + 1);
                                break;
                            case 257:
                            case 258:
                                reg.value = (ushort)((sender as ComboBox).SelectedIndex + 1 + 256);
                                break;
                        }
                        registers["STOP_BITS"] = reg;
                        // Notify of changed
                        curCb.ForeColor = Color.Red;
                        Control.ControlCollection cc = GetControls().Controls;
                        (cc.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (cc.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(cb, 1, rowIndex++);

                // DATA Bits
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Data bits";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                cb = new ComboBox();
                cb.Items.Add("7");
                cb.Items.Add("8");
                cb.AutoSize = true;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Index 1 ('8') is the starting selection, set before the handlers are attached.
                cb.SelectedIndex = 1;
                cb.Name = "databits";
                cb.Enter += delegate (object sender, EventArgs e)
                {
                    Reg reg = registers["DATA_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers["DATA_BITS"] = reg;
                    oldValue = (sender as ComboBox).Text;
                };
                cb.SelectedIndexChanged += delegate (object sender, EventArgs e)
                {
                    if (silentUpdate)
                    {
                        return;
                    }
                    ComboBox curCb = (sender as ComboBox);
                    if (!curCb.Text.Equals(oldValue))
                    {
                        // Change reg
                        Reg reg = registers["DATA_BITS"];
                        reg.status = RegisterStatus.Changed;
                        byte val = 0;
                        if (!byte.TryParse(curCb.Text, out val))
                        {
                            curCb.Text = "0";
                        }
                        // The stored value is the data-bit count itself, taken from the position:
                        // index 0 ('7') gives 7, index 1 ('8') gives 8.
                        ushort value = (ushort)((sender as ComboBox).SelectedIndex + 7);
                        reg.value = value;
                        registers["DATA_BITS"] = reg;
                        // Notify of changed
                        curCb.ForeColor = Color.Red;
                        Control.ControlCollection cc = GetControls().Controls;
                        (cc.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (cc.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(cb, 1, rowIndex++);

                // PARITY
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Parity bits";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                cb = new ComboBox();
                cb.Items.Add("None");
                cb.Items.Add("Odd");
                cb.Items.Add("Even");
                cb.Items.Add("Force 1");
                cb.Items.Add("Force 0");
                cb.AutoSize = true;
                cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                cb.SelectedIndex = 0;
                cb.Name = "parity";
                cb.Enter += delegate (object sender, EventArgs e)
                {
                    Reg reg = registers["PARITY_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers["PARITY_BITS"] = reg;
                    oldValue = (sender as ComboBox).Text;
                };
                cb.SelectedIndexChanged += delegate (object sender, EventArgs e)
                {
                    if (silentUpdate)
                    {
                        return;
                    }
                    ComboBox curCb = (sender as ComboBox);
                    if (!curCb.Text.Equals(oldValue))
                    {
                        // Change reg
                        Reg reg = registers["PARITY_BITS"];
                        reg.status = RegisterStatus.Changed;
                        // Parity is stored as the item's position: None 0, Odd 1, Even 2, Force 1
                        // gives 3, Force 0 gives 4.
                        ushort value = (ushort)(sender as ComboBox).SelectedIndex;
                        reg.value = value;
                        registers["PARITY_BITS"] = reg;
                        // Notify of changed
                        curCb.ForeColor = Color.Red;
                        Control.ControlCollection cc = GetControls().Controls;
                        (cc.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (cc.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(cb, 1, rowIndex++);

                // On the IP variant of the Modbus module the biasing checkbox is created disabled.
                // Its state is kept in bit 0x100 of STOP_BITS rather than in a register of its
                // own.
                if (isIpModule)
                {
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "RS485 Biasing Resistors";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    CheckBox rs485 = new CheckBox();
                    rs485.AutoSize = true;
                    rs485.Enabled = false;
                    rs485.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    rs485.Name = "RS485_BIASING";
                    rs485.CheckedChanged += delegate (object sender, EventArgs e)
                    {
                        if (silentUpdate)
                        {
                            return;
                        }
                        CheckBox check = (sender as CheckBox);
                        Reg reg = registers["STOP_BITS"];
                        if (check.Checked)
                        {
                            // Only bit 0x100 is set or cleared, so the stop-bit count in the low
                            // bits survives: 2 becomes 258, and clearing with & 0xFEFF turns it
                            // back into 2.
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) | 0x100);
                        }
                        else
                        {
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) & 0xFEFF);
                        }
                        reg.status = RegisterStatus.Changed;
                        registers["STOP_BITS"] = reg;
                    };
                    tlpCOMM.Controls.Add(rs485, 1, rowIndex++);
                }

                // DELAY
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The same RESPONSE_DELAY register is labelled intermessage delay on the IP
                // variant and response delay otherwise.
                if (isIpModule)
                {
                    text.Text = "Intermessage delay [ms]";
                }
                else
                {
                    text.Text = "Response delay [ms]";
                }
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                tb = new Widgets.Components.BackColorChangingTextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb.Name = "response";
                tb.Text = "0";
                tb.Enter += delegate (object sender, EventArgs e)
                {
                    Reg reg = registers["RESPONSE_DELAY"];
                    reg.status = RegisterStatus.Blocked;
                    registers["RESPONSE_DELAY"] = reg;
                };
                tb.Leave += delegate (object sender, EventArgs e)
                {
                    // Change reg
                    Reg reg = registers["RESPONSE_DELAY"];
                    reg.status = RegisterStatus.Changed;
                    ushort val = 0;
                    // A failed parse leaves val at 0, which is written with status Changed.
                    ushort.TryParse((sender as TextBox).Text, out val);
                    reg.value = val;
                    registers["RESPONSE_DELAY"] = reg;
                };
                tlpCOMM.Controls.Add(tb, 1, rowIndex++);

                if (!isIpModule)
                {
                    // An empty label spanning both columns acts as a blank separator row between
                    // sections.
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tlpCOMM.Controls.Add(text, 0, rowIndex++);
                    tlpCOMM.SetColumnSpan(text, 2);

                    // DEVICE CONFIGURATION
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "Device Configuration";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex++);
                    tlpCOMM.SetColumnSpan(text, 2);

                    // ADDRESS
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "MAC Address";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    // The MAC address is shown in a read-only box named ModbusAddress, starting at
                    // 0.
                    tb = new TextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = "ModbusAddress";
                    tb.Text = string.Format("{0}", 0);
                    tb.ReadOnly = true;
                    tlpCOMM.Controls.Add(tb, 1, rowIndex++);
                    // BACNET ID
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "BACnet Id";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    tb = new Widgets.Components.BackColorChangingTextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = "BacnetId";
                    tb.Text = "0";
                    // The BACnet device id is split over two 16-bit registers, so Enter blocks
                    // both halves and Leave marks both Changed.
                    tb.Enter += delegate (object sender, EventArgs e)
                    {
                        Reg reg = registers["BACNET_DEVICE_ID_LO"];
                        reg.status = RegisterStatus.Blocked;
                        registers["BACNET_DEVICE_ID_LO"] = reg;

                        reg = registers["BACNET_DEVICE_ID_HI"];
                        reg.status = RegisterStatus.Blocked;
                        registers["BACNET_DEVICE_ID_HI"] = reg;
                    };
                    tb.Leave += delegate (object sender, EventArgs e)
                    {
                        Reg reg1 = registers["BACNET_DEVICE_ID_LO"];
                        reg1.status = RegisterStatus.Changed;
                        Reg reg2 = registers["BACNET_DEVICE_ID_HI"];
                        reg2.status = RegisterStatus.Changed;
                        uint val = 0;
                        bool couldParse = uint.TryParse((sender as TextBox).Text, out val);
                        try
                        {
                            // Inside this non-IP branch isIpModule is false, so the base is 826128
                            // when isBacNetSlave is set and 826000 otherwise. An id equal to that
                            // base plus the ADDR_DIP_BACNET value, or text that is not a uint, is
                            // stored as 0xFFFF in both halves.
                            if (val == ((isBacNetSlave && !isIpModule) ? 826128 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value || !couldParse)
                            {
                                // Invalid / insane is interpreted as empty
                                reg1.value = (ushort)0xFFFF;
                                reg2.value = (ushort)0xFFFF;
                            }
                            else
                            {
                                // Any other id is split into low and high words: 1000000 =
                                // 0x000F4240 gives LO 0x4240 (16960) and HI 0x000F (15).
                                reg1.value = (ushort)(val & 0xFFFF);
                                reg2.value = (ushort)((val >> 16) & 0xFFFF);
                            }
                        }
                        catch
                        {
                            // An exception while reading ADDR_DIP_BACNET, such as a null value or
                            // one that is not a boxed ushort, falls back to the same 0xFFFF pair.
                            reg1.value = (ushort)0xFFFF;
                            reg2.value = (ushort)0xFFFF;
                        }
                        registers["BACNET_DEVICE_ID_LO"] = reg1;
                        registers["BACNET_DEVICE_ID_HI"] = reg2;
                    };
                    tlpCOMM.Controls.Add(tb, 1, rowIndex++);
                    // PROTOCOL TYPE
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "Protocol Type";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    tb = new TextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = "ProtocolType";
                    tb.Text = "Unknown";
                    tb.ReadOnly = true;
                    tlpCOMM.Controls.Add(tb, 1, rowIndex++);
                    // MODBUS ERRORS
                    rowIndex = CreateModbusErrorCheckbox(tlpCOMM, rowIndex);
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tlpCOMM.Controls.Add(text, 0, rowIndex++);
                    tlpCOMM.SetColumnSpan(text, 2);
                }
            }

            // BACNET CONFIGURATION
            if (isBacnetModule)
            {
                // The BACnet IP variant adds a network section before the BACnet information.
                if (isIpModule)
                {
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "Network Information";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.SetColumnSpan(text, 2);
                    tlpCOMM.Controls.Add(text, 0, rowIndex++);

                    // CreateDHCPControls moves rowIndex through its ref parameter, so the IP row
                    // lands below whatever it adds.
                    CreateDHCPControls(tlpCOMM, ref rowIndex);

                    // IP
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "Ip Address";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    TextBox ip = new Widgets.Components.BackColorChangingTextBox();
                    ip.AutoSize = true;
                    ip.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    ip.Name = "IP";
                    ip.Text = "192.168.1.123";
                    ip.MaxLength = 15;
                    // The network boxes share textBoxEnter and textBoxLeave. Their Names (IP,
                    // UDP_PORT, MASK, GATEWAY, HTTP_PORT, and USER_BAUDRATE further down) are the
                    // same strings as the register keys created by createBacnetObjects.
                    ip.Enter += textBoxEnter;
                    ip.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(ip, 1, rowIndex++);

                    // UDP Address
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "BACnet UDP Port";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    TextBox tb = new Widgets.Components.BackColorChangingTextBox();
                    tb.AutoSize = true;
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = "UDP_PORT";
                    tb.Text = "Unknown";
                    tb.Enter += textBoxEnter;
                    tb.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tb, 1, rowIndex++);

                    // MASK
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "Mask";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    TextBox mask = new Widgets.Components.BackColorChangingTextBox();
                    mask.AutoSize = true;
                    mask.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    mask.Name = "MASK";
                    mask.Text = "Unknown";
                    mask.Enter += textBoxEnter;
                    mask.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(mask, 1, rowIndex++);

                    // GATEWAY
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "Gateway";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    TextBox gw = new Widgets.Components.BackColorChangingTextBox();
                    gw.AutoSize = true;
                    gw.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    gw.Name = "GATEWAY";
                    gw.Text = "Unknown";
                    gw.Enter += textBoxEnter;
                    gw.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(gw, 1, rowIndex++);

                    // HTTP PORT
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "HTTP Port";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    TextBox httpPort = new Widgets.Components.BackColorChangingTextBox();
                    httpPort.AutoSize = true;
                    httpPort.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    httpPort.Name = "HTTP_PORT";
                    httpPort.Text = "Unknown";
                    httpPort.Enter += textBoxEnter;
                    httpPort.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(httpPort, 1, rowIndex++);

                    // PROTOCOL TYPE
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "Protocol Type";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    TextBox tb1 = new TextBox();
                    tb1.AutoSize = true;
                    tb1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb1.Name = "ProtocolType";
                    // Filled once from the BACnet client's transport type while the page is built;
                    // no handler here refreshes it.
                    tb1.Text = string.Format($"BACnet {bacnetClient.Transport.Type}");
                    tb1.ReadOnly = true;
                    tlpCOMM.Controls.Add(tb1, 1, rowIndex++);

                    // RS485 Resistors
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "RS485 Biasing Resistors";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    CheckBox rs485 = new CheckBox();
                    rs485.AutoSize = true;
                    rs485.Enabled = false;
                    rs485.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    rs485.Name = "RS485_BIASING";
                    // BACnet IP keeps biasing in its own RS485_BIASING register, found through the
                    // checkbox's Name, and writes a bool instead of setting a bit in another
                    // register.
                    rs485.CheckedChanged += delegate (object sender, EventArgs e)
                    {
                        if (silentUpdate)
                        {
                            return;
                        }
                        CheckBox check = (sender as CheckBox);
                        Reg reg;
                        if (check.Checked)
                        {
                            reg = registers[check.Name];
                            reg.value = true;
                            reg.status = RegisterStatus.Changed;
                            registers[check.Name] = reg;
                        }
                        else
                        {
                            reg = registers[check.Name];
                            reg.value = false;
                            reg.status = RegisterStatus.Changed;
                            registers[check.Name] = reg;
                        }
                    };
                    tlpCOMM.Controls.Add(rs485, 1, rowIndex++);

                    // Blank separator row before the BACnet section.
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex++);
                }
                // BACnet
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "BACnet Information";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.SetColumnSpan(text, 2);
                tlpCOMM.Controls.Add(text, 0, rowIndex++);
                // Bacnet ID
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "BACnet Id";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                // Read-only, filled once from bacDevice.device_id. The id is changed through the
                // button below, which forwards its click to changeBacnetID.
                TextBox tb2 = new TextBox();
                tb2.AutoSize = true;
                tb2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb2.Name = "BacnetId";
                tb2.ReadOnly = true;
                tb2.Text = bacDevice.device_id.ToString();
                tlpCOMM.Controls.Add(tb2, 1, rowIndex++);

                Button changeBacnetIdButton = new Button();
                changeBacnetIdButton.AutoSize = true;
                changeBacnetIdButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                changeBacnetIdButton.Name = "changeBacnetId";
                changeBacnetIdButton.Text = "Change BACnet ID";
                changeBacnetIdButton.Click += (sender, e) =>
                {
                    changeBacnetID(sender, e);
                };
                tlpCOMM.Controls.Add(changeBacnetIdButton, 1, rowIndex++);

                // BAUDRATE
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Baudrate";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                TextBox br = new TextBox();
                br.AutoSize = true;
                br.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Read-only baud rate box, starting as 'Unknown'.
                br.Name = "baudrateBacnet";
                br.ReadOnly = true;
                br.Text = "Unknown";
                tlpCOMM.Controls.Add(br, 1, rowIndex++);

                // USER BAUDRATE
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "User Baudrate";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                TextBox br2 = new Widgets.Components.BackColorChangingTextBox();
                br2.AutoSize = true;
                br2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Editable user baud rate; the shared handlers and the USER_BAUDRATE name tie it
                // to the register of the same key.
                br2.Name = "USER_BAUDRATE";
                br2.Text = "Unknown";
                br2.Enter += textBoxEnter;
                br2.Leave += textBoxLeave;
                tlpCOMM.Controls.Add(br2, 1, rowIndex++);

                // Vendor ID
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Vendor ID";
                text.Name = "vendorId";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                TextBox vendor = new TextBox();
                vendor.AutoSize = true;
                vendor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                vendor.Name = "deviceVendorId";
                vendor.Text = "826";
                vendor.ReadOnly = true;
                tlpCOMM.Controls.Add(vendor, 1, rowIndex++);

                // Vendor name
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Vendor Name";
                text.Name = "vendorName";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                // Read-only vendor name taken from DeviceVendorName when the page is built.
                TextBox vendorName = new TextBox();
                vendorName.AutoSize = true;
                vendorName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                vendorName.Name = "deviceVendorName";
                vendorName.Text = DeviceVendorName;
                vendorName.ReadOnly = true;
                tlpCOMM.Controls.Add(vendorName, 1, rowIndex++);

                // Blank separator row closing the BACnet section.
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(text, 0, rowIndex++);
                tlpCOMM.SetColumnSpan(text, 2);
            }

            // MODULE RELATED INFORMATION
            if (!isIpModule || !isBacnetModule)
            {
                // STATISTICS
                text = new Label();
                // Statistics are added in every mode except BACnet over IP: the condition is false
                // only when both flags are set.
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Statistics";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex++);
                tlpCOMM.SetColumnSpan(text, 2);
                // RECEIVED FRAMES
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Received Frames";
                text.Name = "ReceivedFrames";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                TextBox tb = new TextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Counter boxes are named after the Modbus register keys they display.
                tb.Name = "RECEIVED_FRAMES_COUNTER";
                tb.Text = "0";
                tb.ReadOnly = true;
                tlpCOMM.Controls.Add(tb, 1, rowIndex++);
                // Only BACnet adds the frames-not-for-us counter, placed between received and
                // error frames.
                if (isBacnetModule)
                {
                    // RECEIVED FRAMES NOT FOR US
                    text = new Label();
                    text.AutoSize = true;
                    text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    text.Text = "Received Frames Not For Us";
                    text.Name = "receivedFramesNotForUs";
                    text.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(text, 0, rowIndex);
                    TextBox tb2 = new TextBox();
                    tb2.AutoSize = true;
                    tb2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb2.Name = "VALID_FRAMES_NOT_FOR_US";
                    tb2.Text = "0";
                    tb2.ReadOnly = true;
                    tlpCOMM.Controls.Add(tb2, 1, rowIndex++);
                }
                // ERROR FRAMES
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Error Frames";
                text.Name = "ErrorFrames";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                tb = new TextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb.Name = "ERROR_FRAMES_COUNTER";
                tb.Text = "0";
                tb.ReadOnly = true;
                tlpCOMM.Controls.Add(tb, 1, rowIndex++);
                // TRANSMITTED FRAMES
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                text.Text = "Transmitted Frames";
                text.Name = "TransmittedFrames";
                text.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(text, 0, rowIndex);
                tb = new TextBox();
                tb.AutoSize = true;
                tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tb.Name = "TRANSMITTED_FRAME_COUNTER";
                tb.Text = "0";
                tb.ReadOnly = true;
                tlpCOMM.Controls.Add(tb, 1, rowIndex++);
                text = new Label();
                text.AutoSize = true;
                text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(text, 0, rowIndex++);
                tlpCOMM.SetColumnSpan(text, 2);
            }

            // INFORMATION
            text = new Label();
            // The information section and the reload button are added in every mode.
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Information";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(text, 0, rowIndex++);
            tlpCOMM.SetColumnSpan(text, 2);
            // LIVE
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Uptime";
            text.Name = "LiveTime";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(text, 0, rowIndex);
            TextBox tb3 = new TextBox();
            tb3.AutoSize = true;
            tb3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Read-only uptime box, starting at 0.
            tb3.Name = "LIVE_TIME";
            tb3.Text = "0";
            tb3.ReadOnly = true;
            tlpCOMM.Controls.Add(tb3, 1, rowIndex++);
            // FW
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Firmware Version";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(text, 0, rowIndex);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // '?.?' is shown until a version is written into the FirmwareVersion and
            // HARDWARE_VERSION labels.
            text.Text = "?.?";
            text.Name = "FirmwareVersion";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(text, 1, rowIndex++);
            // HW
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "Hardware Version";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(text, 0, rowIndex);
            text = new Label();
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Text = "?.?";
            text.Name = "HARDWARE_VERSION";
            text.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(text, 1, rowIndex++);
            // Reload settings
            Button b = new Button();
            b.AutoSize = true;
            b.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            b.Name = "reloadSettings";
            b.Text = "Reload Settings";
            // Without online mode, the user is asked whether all data should be written first.
            // Answering No shows an abort message and nothing is reloaded.
            b.Click += delegate (object sender, EventArgs e)
            {
                if (!onlineSwitch.Checked)
                {
                    if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        // Write
                        if (!readWriteWorker.IsBusy)
                        {
                            readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                            // The UI thread sleeps 1.5 s and then falls through to reloadModule;
                            // it does not wait for the worker to finish.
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
                // Reload settings
                reloadModule();
                // Resets the red text set by the serial-setting handlers. Only controls placed
                // directly in tlpCOMM are visited, not controls nested inside other containers.
                foreach (Control c in tlpCOMM.Controls)
                {
                    if (c is TextBox)
                    {
                        (c as TextBox).ForeColor = Color.Black;
                    }
                    if (c is ComboBox)
                    {
                        (c as ComboBox).ForeColor = Color.Black;
                    }
                }
                (sender as Button).Text = "Reload Settings";
                (sender as Button).ForeColor = Color.Black;
                (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
            };
            // The reload button goes in column 1 and its reminder label in column 2 of the same
            // row.
            tlpCOMM.Controls.Add(b, 1, rowIndex);
            Label ll2 = new Label();
            ll2.AutoSize = true;
            ll2.Anchor = AnchorStyles.Left;
            // Red and empty until a serial-setting change writes the reload reminder; the reload
            // handler empties it again.
            ll2.Name = "reloadSettingsInfoLabel";
            ll2.Text = string.Empty;
            ll2.ForeColor = Color.Red;
            tlpCOMM.Controls.Add(ll2, 2, rowIndex++);

            tpCOMM.Controls.Add(tlpCOMM);
            // Hands the finished tab control to AddControl as the last step.
            AddControl(tc);
        }
    }
}
