/*
 * Builds the module's whole configuration screen as one tab control with three pages: universal
 * inputs, analog outputs, and a communication or device page whose rows depend on isBacnetModule
 * and isIpModule. Editable controls get handlers that edit entries in the registers or
 * specialRegisters dictionaries. A field is usually marked Blocked when it gains focus and Changed
 * when a value is committed, and the AO configure dialog sets Unblocked on cancel. Handlers find
 * their row by parsing a digit out of the sender's Name and find sibling controls by name through
 * GetControls().Controls.Find, so control names tie layout and handlers together. Many handlers
 * return early while silentUpdate is set, so code that pushes values into controls does not write
 * them back. CreatePanel runs first, and the finished tab control is handed to AddControl at the
 * end.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SFAR.LED;
using System.IO.BACnet;

using MixConfigurator.Widgets.Components;
using MixConfigurator.Widgets;

namespace MixConfigurator.Modules
{
    public partial class Module4U4A : Module
    {
        /// <summary>
        /// Builds every page, row and handler in one pass. The control names set here are the
        /// lookup keys that later handlers pass to Controls.Find and use when building register
        /// keys, so renaming a control means updating every string.Format that rebuilds that name.
        /// Both the page order and the layout are fixed when the method runs. The COMM page reads
        /// isBacnetModule and isIpModule once, so changing either flag later does not rebuild the
        /// layout.
        /// </summary>
        protected void CreateControls()
        {
            // CreatePanel is called before any control is built, so whatever it sets up exists
            // before AddControl receives the tab control at the end of this method.
            CreatePanel();

            // This single tab control holds all three pages. Its selected index is copied into
            // currentPage on every tab switch, so currentPage tracks the visible page, counted
            // from 0 in the order the pages are added: inputs, outputs, communication.
            TabControl tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;
            tc.SelectedIndexChanged += new EventHandler(
                (a, b) =>
                {
                    currentPage = tc.SelectedIndex;
                }
            );

            // These three locals are reused for each page and for each header or cell. Each
            // assignment creates a new control before it is added, so reusing the variable never
            // moves a control that was already placed.
            TabPage page;
            TableLayoutPanel tlp;
            Label ctrl;

            page = new FocusableTabPage();
            page.Name = "tpUI";
            page.Text = "Universal Inputs";
            tc.TabPages.Add(page);

            // The inputs grid has ten auto-sized columns, one per header label added below. Row 0
            // holds the headers, and input i occupies row i + 1.
            tlp = new FocusableTableLayoutPanel();
            tlp.Name = "tlpUI";
            tlp.AutoSize = true;
            tlp.ColumnCount = 10;
            for (int i = 0; i < tlp.ColumnCount; i++)
            {
                tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlp.Padding = new Padding(11);
            tlp.Location = new Point(0, 0);
            // One header row plus one row per universal input. For example, with noOfUI = 4 the
            // grid has 5 auto-sized rows.
            tlp.RowCount = 1 + noOfUI;
            for (int i = 0; i < tlp.RowCount; i++)
            {
                tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // Header cells for columns 0 to 9. Their order must match the column indexes used when
            // the per-input controls are added in the loop below.
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Input Name";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 0, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Input\nState";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 1, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Voltage";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 2, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Temperature";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 3, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Resistance";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 4, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Actual Type";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 5, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Configuration";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 6, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Filter [s]";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 7, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Resolution";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 8, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "BACnet COV \nIncrement";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, 9, 0);

            // Per-input row. The display label's name and text are one-based ("UIName1", "UI 1"),
            // but every other control in the row uses the zero-based index i ("UI0State",
            // "UI0Cfg"). Handlers add 1 to that index to reach one-based register keys, so row i =
            // 0 edits registers such as "UI1_TEMP_CFG" and "UI1_FILTER_CFG".
            for (int i = 0; i < noOfUI; i++)
            {
                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Name = string.Format("UIName{0}", i + 1);
                ctrl.Text = string.Format("UI {0}", i + 1);
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlp.Controls.Add(ctrl, 0, i + 1);

                // Input-state indicator named "UI{i}State". Nothing here sets its state. It only
                // carries the green on-colour and a name that other code can find.
                LED led = new LED();
                led.Name = string.Format("UI{0}State", i);
                led.ColorOn = Color.LimeGreen;
                led.Anchor = AnchorStyles.None;
                tlp.Controls.Add(led, 1, i + 1);

                // The voltage, temperature and resistance cells start with zero placeholders.
                // Their names ("UI0Voltage", "UI0Temperature", "UI0Resistance") are the lookup
                // keys for updating them, and the configure handler below rewrites the temperature
                // cell directly.
                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Name = string.Format("UI{0}Voltage", i);
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                ctrl.Text = "0 mV";
                tlp.Controls.Add(ctrl, 2, i + 1);
                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Name = string.Format("UI{0}Temperature", i);
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                ctrl.Text = "0 °C";
                tlp.Controls.Add(ctrl, 3, i + 1);
                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Name = string.Format("UI{0}Resistance", i);
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                ctrl.Text = "0 Ω";
                ctrl.Width = 20;
                tlp.Controls.Add(ctrl, 4, i + 1);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Name = string.Format("UI{0}CfgLbl", i);
                // The Actual Type label starts at the sensor list's default name. The configure
                // handler replaces it with the text of the entry picked in the dialog, found by
                // the name "UI{n}CfgLbl".
                ctrl.Text = UIConfig.SensorTypes.DefaultSensorName;
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlp.Controls.Add(ctrl, 5, i + 1);

                // The Configure button opens a UIConfig dialog for this input. Its handler has two
                // paths. Non-BACnet modules store a Modbus code derived from the combo index, with
                // an optional +128 when the checkbox is ticked. BACnet modules store the combo
                // index plus one. Nothing is written when the dialog is not confirmed with OK.
                Button btn = new Button();
                btn.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                btn.Name = string.Format("UI{0}Cfg", i);
                btn.Text = "Configure";
                btn.Click += new System.EventHandler(
                    (s,e) =>
                    {
                        // Recovers the row index from the single character at position 2 of the
                        // button name. For example, "UI3Cfg" gives 3, and the register key becomes
                        // "UI4_TEMP_CFG" because register keys count from 1.
                        short boxNr = System.Convert.ToInt16((s as Button).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("UI{0}_TEMP_CFG", boxNr + 1)];
                       
                        if (!isBacnetModule)
                        {
                            // In the non-BACnet path the current register value goes through
                            // Convert.ToUInt16, which returns 0 for a null value, so an unread
                            // register opens the dialog as if code 0 were stored.
                            UIConfig form = new UIConfig(false, System.Convert.ToUInt16(reg.value), firmwareVersion);
                            if (form.ShowDialog() == DialogResult.OK)
                            {
                               
                                // The combo index is mapped to a Modbus code by the sensor-type
                                // table, and 128 is added only when the result is still below 128
                                // and the checkbox is ticked. For example, a mapped code of 5 with
                                // the box ticked stores 133, while a mapped 130 stays 130. After
                                // the entry is written back, the label, the stored temperature
                                // unit and the temperature text are refreshed. The raw temperature
                                // register is divided by 10, so 215 shows as 21.5 followed by the
                                // unit, and a null value shows as 0.
                                reg.value = UIConfig.SensorTypes.GetModbusRegisterValueFromComboBoxSelectedIndex(form.comboBox1.SelectedIndex);
                                if (System.Convert.ToUInt16(reg.value) < 128 && form.checkBox1.Checked)   // if 128 offset is not yet added and checkbox is checked
                                    reg.value = System.Convert.ToUInt16(reg.value) + 128;

                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("UI{0}_TEMP_CFG", boxNr + 1)] = reg;
                                (this.GetControls().Controls.Find(string.Format("UI{0}CfgLbl", boxNr), true)[0] as Label).Text = (form.comboBox1.SelectedItem.ToString());

                                // update temperature unit and the Temperature label
                                universalInputTemperatureUnits[boxNr] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(System.Convert.ToUInt16(reg.value), universalInputTemperatureUnits[boxNr]);

                                (this.GetControls().Controls.Find(string.Format("UI{0}Temperature", boxNr), true)[0] as Label).Text =
                                 String.Format("{0} {1}", System.Convert.ToInt64(registers[string.Format("UI{0}_TEMP", boxNr)].value ?? 0) / 10.0, universalInputTemperatureUnits[boxNr]);    // temperature
                                      
                            }

                        }

                        else
                        {
                            UIConfig form;
                            // When the register has never been filled, the BACnet dialog is opened
                            // with 127 instead of a converted value, so a null value is not passed
                            // through Convert.
                            form = reg.value != null ? new UIConfig(true, System.Convert.ToUInt16(reg.value), firmwareVersion) : new UIConfig(true, 127, firmwareVersion);

                            if (form.ShowDialog() == DialogResult.OK)
                            {
                                
                                // BACnet sensor codes are the combo index plus one, so the first
                                // list entry stores 1. The temperature unit is then looked up from
                                // this stored code. The temperature label is rebuilt from the
                                // "UI{n}" register text, with n one-based, and shows "0" when that
                                // register is null.
                                reg.value = form.comboBox1.SelectedIndex + 1;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("UI{0}_TEMP_CFG", boxNr + 1)] = reg;
                                (this.GetControls().Controls.Find(string.Format("UI{0}CfgLbl", boxNr), true)[0] as Label).Text = (form.comboBox1.SelectedItem.ToString());

                                // update temperature unit and the Temperature label
                                universalInputTemperatureUnits[boxNr] = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromRegisterValue(System.Convert.ToUInt16(reg.value), universalInputTemperatureUnits[boxNr]);

                                (this.GetControls().Controls.Find(string.Format("UI{0}Temperature", boxNr), true)[0] as Label).Text =
                                 String.Format("{0} {1}", registers[string.Format("UI{0}", boxNr + 1)].value ?? "0", universalInputTemperatureUnits[boxNr]);    // temperature
                            }
                        }

                    }
                );
                tlp.Controls.Add(btn, 6, i + 1);
                // Filter time box, named "UI{i}Filter". Enter marks "UI{i+1}_FILTER_CFG" as
                // Blocked, and Leave commits the typed value.
                TextBox txtFilter = new BackColorChangingTextBox();
                txtFilter.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtFilter.Name = string.Format("UI{0}Filter", i);
                txtFilter.Text = "0";
                txtFilter.Width = 20;
                tlp.Controls.Add(txtFilter, 7, i + 1);
                // Marks the filter register Blocked while the box has focus. The entry is written
                // back under the same key after its status is edited, and every handler in this
                // file follows that read, edit, write-back pattern.
                txtFilter.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("UI{0}_FILTER_CFG", boxNr + 1)];

                        reg.status = RegisterStatus.Blocked;
                        registers[string.Format("UI{0}_FILTER_CFG", boxNr + 1)] = reg;
                    }
                );
                txtFilter.Leave += new System.EventHandler(
                    (s, e) =>
                    {
                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("UI{0}_FILTER_CFG", boxNr + 1)];
                        // Commits the filter value as a UInt16. Text that does not parse, such as
                        // "abc", empty text or "70000" (which overflows UInt16), leaves the stored
                        // value unchanged and puts that value back into the box. The status still
                        // becomes Changed in both cases.
                        UInt16 parsed = 0;

                        reg.status = RegisterStatus.Changed;
                        if (UInt16.TryParse((s as TextBox).Text, out parsed))
                            reg.value = parsed;
                        else
                            (s as TextBox).Text = Convert.ToString(reg.value);
                        registers[string.Format("UI{0}_FILTER_CFG", boxNr + 1)] = reg;
                    }
                );

                // A two-column nested table holds the 12-bit and 16-bit radio buttons for this
                // row. Putting both buttons in their own container makes them one exclusive group
                // per input, so choosing one unchecks the other.
                TableLayoutPanel table = new TableLayoutPanel();
                table.AutoSize = true;
                table.ColumnCount = 2;
                table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                table.Padding = new Padding(1);
                table.Location = new Point(0, 0);
                table.RowCount = 1;
                table.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                // Only the 12-bit radio has a CheckedChanged handler. Because the two buttons are
                // exclusive, picking either one flips the 12-bit button's Checked value, so this
                // single handler sees every change in both directions. Checked is set to true
                // before the handler is attached, so building the row does not trigger a write.
                RadioButton radio = new RadioButton();
                radio.AutoSize = true;
                radio.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                radio.Name = string.Format("UI{0}Resolution12", i);
                radio.Checked = true;
                radio.Text = "12 bit";
                radio.CheckedChanged += new EventHandler(
                    (s, e) =>
                    {
                        // Pushing resolutions into the radios while silentUpdate is set must not
                        // mark registers as changed, so the handler exits at once.
                        if (silentUpdate)
                            return;

                        Control.ControlCollection ctrls = GetControls().Controls;
                        UInt16 bits;
                        Byte b;
                        Reg reg;

                        // non-bacnet
                        if (!isBacnetModule)
                        {
                            // Non-BACnet modules keep every input's resolution in one flag
                            // register. Bit b is set when input b's 16-bit radio is checked. For
                            // example, inputs 0 and 2 at 16 bit give 1 + 4 = 5. Each radio is
                            // found by name across the whole control tree.
                            bits = 0;
                            for (b = 0; b < noOfUI; b++)
                            {
                                if ((ctrls.Find(string.Format("UI{0}Resolution16", b), true)[0] as RadioButton).Checked)
                                    bits |= (UInt16)(1 << b);
                            }

                            reg = registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")];
                            reg.value = bits;
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")] = reg;
                        }
                            else    // is bacnet
                        {
                            // BACnet modules keep one resolution register per input. The row digit
                            // is read from the sender's name, and the register key is one-based.
                            // The stored value is 1 when 12 bit is selected and 2 when 16 bit is
                            // selected.
                            string boxNr = (s as RadioButton).Name.Substring(2, 1);
                            reg = registers[string.Format("UI{0}_RESOLUTION", Convert.ToByte(boxNr) + 1)];
                            reg.value = (ctrls.Find(string.Format("UI{0}Resolution12", boxNr), true)[0] as RadioButton).Checked ? 1 : 2;
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("UI{0}_RESOLUTION", Convert.ToByte(boxNr) + 1)] = reg;
                        }
                    }
                );

                table.Controls.Add(radio, 0, 0);

                // The 16-bit radio has no handler of its own. Its selection reaches the registers
                // through the 12-bit radio's CheckedChanged handler above.
                radio = new RadioButton();
                radio.AutoSize = true;
                radio.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                radio.Name = string.Format("UI{0}Resolution16", i);
                radio.Text = "16 bit";

                table.Controls.Add(radio, 1, 0);

                tlp.Controls.Add(table, 8, i + 1);

                // The COV increment box is read-only, and its name is one-based ("UCI1" for row
                // 0), unlike the rest of the row. Its handlers take the digit at position 3 and
                // use it unchanged as the register key, so "UCI1" edits entry "UCI1".
                TextBox txtCov = new BackColorChangingTextBox();
                txtCov.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtCov.Name = string.Format("UCI{0}", i + 1);
                txtCov.ReadOnly = true;
                txtCov.Text = "0";
                txtCov.Width = 20;
                tlp.Controls.Add(txtCov, 9, i + 1);
                // Enter blocks the matching entry. Non-BACnet modules keep it in specialRegisters,
                // and BACnet modules keep it in registers. This handler does not check
                // silentUpdate.
                txtCov.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        // non-bacnet
                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(3, 1));
                        if (!isBacnetModule)
                        {   // uci (temperature)
                            SpecialReg sreg = specialRegisters[string.Format("UCI{0}", boxNr)];

                            sreg.status = RegisterStatus.Blocked;
                            specialRegisters[string.Format("UCI{0}", boxNr)] = sreg;
                        }
                            else // bacnet
                        {
                            Reg reg = registers[string.Format("UCI{0}", boxNr)];

                            reg.status = RegisterStatus.Blocked;
                            registers[string.Format("UCI{0}", boxNr)] = reg;
                        }
                        
                    }
                );
                // Leave stores the box text as a string, without parsing it, in the same
                // dictionary that Enter blocked, and marks it Changed. The handler is skipped
                // while silentUpdate is set.
                txtCov.Leave += new System.EventHandler(
                    (s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        // non-bacnet
                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(3, 1));
                        SpecialReg sreg;

                        if (!isBacnetModule)
                        {
                            sreg = specialRegisters[string.Format("UCI{0}", boxNr)];
                            sreg.status = RegisterStatus.Changed;
                            sreg.value = (s as TextBox).Text;
                            specialRegisters[string.Format("UCI{0}", boxNr)] = sreg;
                        }
                        else
                        {
                            Reg reg = registers[string.Format("UCI{0}", boxNr)];
                            reg.status = RegisterStatus.Changed;
                            reg.value = (s as TextBox).Text;
                            registers[string.Format("UCI{0}", boxNr)] = reg;
                        }
                    }
                );
            }

            page.Controls.Add(tlp);

            page = new FocusableTabPage();
            page.Name = "tpAO";
            page.Text = "Analog Outputs";
            tc.TabPages.Add(page);

            // The outputs grid has eleven auto-sized columns: name, state, value, value unit, hand
            // state, default state, default value, default unit, type label, configure button and
            // COV increment.
            tlp = new FocusableTableLayoutPanel();
            tlp.Name = "tlpAO";
            tlp.AutoSize = true;
            tlp.ColumnCount = 11;
            for (int i = 0; i < tlp.ColumnCount; i++)
            {
                tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlp.Padding = new Padding(10);
            tlp.Location = new Point(0, 0);
            // One header row, one row per analog output, and one more row for the watchdog field
            // added after the loop. For example, noOfAO = 4 gives 6 rows, with the watchdog in row
            // 5.
            tlp.RowCount = 2 + noOfAO;
            for (int i = 0; i < tlp.RowCount; i++)
            {
                tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // The col counter advances with each control added. Headers and row cells line up only
            // because both are added in the same order, and it is reset to 0 at the start of each
            // output row.
            int col = 0;

            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Output Name";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Output State";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Output Value";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Unit";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Hand State \n Output Value";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Default state of the\nanalog outputs (digital)";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Default state of the\nanalog output";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Unit";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Actual Type";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Configuration";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "BACnet COV \nIncrement";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(ctrl, col++, 0);

            // Per-output row. As with the inputs, controls carry the zero-based index
            // ("AO0State"), the handlers add 1 for register keys ("AO1_VALUE"), and the COV box
            // uses a one-based name.
            for (int i = 0; i < noOfAO; i++)
            {
                col = 0;

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Name = string.Format("AOName{0}", i + 1);
                ctrl.Text = string.Format("Output {0}", i + 1);
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlp.Controls.Add(ctrl, col++, i + 1);

                // The output state is a button-style checkbox. Its text is kept at "ON" or "OFF"
                // to match Checked. The text update runs before the silentUpdate check, so values
                // pushed in by code also refresh the caption.
                CheckBox ledCtrl = new CheckBox();
                ledCtrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ledCtrl.Name = string.Format("AO{0}State", i);
                ledCtrl.AutoSize = true;
                ledCtrl.Appearance = Appearance.Button;
                ledCtrl.Text = "OFF";
                ledCtrl.TextAlign = ContentAlignment.MiddleCenter;
                ledCtrl.CheckedChanged += new System.EventHandler(
                    (a, b) =>
                    {
                        if ((a as CheckBox).Checked)
                            (a as CheckBox).Text = "ON";
                        else
                            (a as CheckBox).Text = "OFF";

                        if (silentUpdate)
                            return;

                        Control.ControlCollection ctrls = GetControls().Controls;
                        UInt16 bits;
                        Byte b_;
                        Reg reg;

                        // Non-BACnet modules store every output's state as a bitmask in
                        // "ANALOG_OUTPUT_FLAG". Bit b is set when checkbox "AO{b}State" is
                        // checked, so outputs 1 and 3 checked give 2 + 8 = 10.
                        if (!isBacnetModule)
                        {
                            bits = 0;
                            for (b_ = 0; b_ < noOfAO; b_++)
                            {
                                if ((ctrls.Find(string.Format("AO{0}State", b_), true)[0] as CheckBox).Checked)
                                    bits |= (UInt16)(1 << b_);
                            }

                            reg = registers[string.Format("ANALOG_OUTPUT_FLAG")];
                            reg.value = bits;
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("ANALOG_OUTPUT_FLAG")] = reg;
                        }
                        else    // BACnet
                        {
                            // BACnet modules write each output's own value register, 10000 when
                            // checked and 0 when not. That is the same "AO{n}_VALUE" entry the
                            // Output Value text box commits to, so whichever control was committed
                            // last sets the value.
                            string boxNr = (a as CheckBox).Name.Substring(2, 1);
                            reg = registers[string.Format("AO{0}_VALUE", Convert.ToByte(boxNr) + 1)];
                            reg.value = ((ctrls.Find(string.Format("AO{0}State", boxNr), true)[0] as CheckBox).Checked ? 10000 : 0);     // 10000 due to write eti: and ui: in 6V of AO
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("AO{0}_VALUE", Convert.ToByte(boxNr) + 1)] = reg;
                        }
                    }
                );
                tlp.Controls.Add(ledCtrl, col++, i + 1);

                // Output value box. Enter blocks "AO{n}_VALUE", and Leave commits the text parsed
                // as UInt32. Text that does not parse leaves the stored value unchanged and puts
                // it back into the box, but the status still becomes Changed.
                TextBox txtValue = new BackColorChangingTextBox();
                txtValue.AutoSize = true;
                txtValue.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtValue.Name = string.Format("AO{0}Value", i);
                txtValue.Text = "0";
                txtValue.Width = 20;
                txtValue.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("AO{0}_VALUE", boxNr + 1)];

                        reg.status = RegisterStatus.Blocked;
                        registers[string.Format("AO{0}_VALUE", boxNr + 1)] = reg;
                    }
                );
                txtValue.Leave += new System.EventHandler(
                    (s, e) =>
                    {
                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("AO{0}_VALUE", boxNr + 1)];
                        UInt32 parsed = 0;

                        reg.status = RegisterStatus.Changed;
                        if (UInt32.TryParse((s as TextBox).Text, out parsed))
                            reg.value = parsed;
                        else
                            (s as TextBox).Text = Convert.ToString(reg.value);
                        registers[string.Format("AO{0}_VALUE", boxNr + 1)] = reg;
                    }
                );
                tlp.Controls.Add(txtValue, col++, i + 1);
                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                // The unit label starts as "mV". The type label's TextChanged handler further down
                // switches it and the default-value unit between "mV" and "%".
                ctrl.Name = string.Format("AO{0}Value_Unit", i);
                ctrl.Text = "mV";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlp.Controls.Add(ctrl, col++, i + 1);

                // Hand-state cell, constructed with 0 and named "AO{i}HandState" so other code can
                // find it by name.
                AnalogHandLabel handState = new AnalogHandLabel(0);
                handState.Name = string.Format("AO{0}HandState", i);
                handState.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                handState.TextAlign = ContentAlignment.MiddleCenter;
                tlp.Controls.Add(handState, col++, i + 1);

                // Power-up default state, another button-style checkbox with an ON/OFF caption.
                // Non-BACnet modules collect it into the "ANALOG_OUTPUT_FLAG_STATEONPOWERUP"
                // bitmask, bit b for output b. BACnet modules write 10000 or 0 to
                // "AO{n}_VALUE_ONPOWERUP".
                CheckBox defState = new CheckBox();
                defState.Name = string.Format("AO{0}DefState", i);
                defState.AutoSize = true;
                defState.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                defState.Appearance = Appearance.Button;
                defState.Text = "OFF";
                defState.TextAlign = ContentAlignment.MiddleCenter;
                defState.CheckedChanged += new System.EventHandler(
                    (a, b) =>
                    {
                        if ((a as CheckBox).Checked)
                            (a as CheckBox).Text = "ON";
                        else
                            (a as CheckBox).Text = "OFF";

                        if (silentUpdate)
                            return;

                        Control.ControlCollection ctrls = GetControls().Controls;
                        UInt16 bits;
                        Byte b_;
                        Reg reg;

                        if (!isBacnetModule)
                        {
                            bits = 0;
                            for (b_ = 0; b_ < noOfAO; b_++)
                            {
                                if ((ctrls.Find(string.Format("AO{0}DefState", b_), true)[0] as CheckBox).Checked)
                                    bits |= (UInt16)(1 << b_);
                            }

                            reg = registers[string.Format("ANALOG_OUTPUT_FLAG_STATEONPOWERUP")];
                            reg.value = bits;
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("ANALOG_OUTPUT_FLAG_STATEONPOWERUP")] = reg;
                        }
                        else    // BACnet
                        {
                            string boxNr = (a as CheckBox).Name.Substring(2, 1);
                            reg = registers[string.Format("AO{0}_VALUE_ONPOWERUP", Convert.ToByte(boxNr) + 1)];
                            reg.value = ((ctrls.Find(string.Format("AO{0}DefState", boxNr), true)[0] as CheckBox).Checked ? 10000 : 0);     // 10000 due to write etiO: and uiO: in 6V of AO
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("AO{0}_VALUE_ONPOWERUP", Convert.ToByte(boxNr) + 1)] = reg;
                        }
                    }
                );
                tlp.Controls.Add(defState, col++, i + 1);

                // The default value box commits to "AO{n}_VALUE_ONPOWERUP", which the BACnet
                // default-state checkbox also writes, so the last control committed decides the
                // power-up value. Its parsing matches the output value box: UInt32, with the old
                // value restored in the box on bad input.
                TextBox txtDefValue = new BackColorChangingTextBox();
                txtDefValue.AutoSize = true;
                txtDefValue.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtDefValue.Name = string.Format("AO{0}DefValue", i);
                txtDefValue.Text = "0";
                txtDefValue.Width = 20;
                txtDefValue.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("AO{0}_VALUE_ONPOWERUP", boxNr + 1)];

                        reg.status = RegisterStatus.Blocked;
                        registers[string.Format("AO{0}_VALUE_ONPOWERUP", boxNr + 1)] = reg;
                    }
                );
                txtDefValue.Leave += new System.EventHandler(
                    (s, e) =>
                    {
                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("AO{0}_VALUE_ONPOWERUP", boxNr + 1)];
                        UInt32 parsed = 0;

                        reg.status = RegisterStatus.Changed;
                        if (UInt32.TryParse((s as TextBox).Text, out parsed))
                            reg.value = parsed;
                        else
                            (s as TextBox).Text = Convert.ToString(reg.value);
                        registers[string.Format("AO{0}_VALUE_ONPOWERUP", boxNr + 1)] = reg;
                    }
                );
                tlp.Controls.Add(txtDefValue, col++, i + 1);
                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Name = string.Format("AO{0}DefValue_Unit", i);
                ctrl.Text = "mV";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlp.Controls.Add(ctrl, col++, i + 1);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Name = string.Format("AO{0}CfgLbl", i);
                // The initial "0-10V" text is assigned before the TextChanged handler is attached,
                // so it triggers no unit update, and the units keep their initial "mV", which
                // matches a label without "PWM".
                ctrl.Text = (string.Format("0-10V"));
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                ctrl.TextChanged += new System.EventHandler(
                    (s, e) =>
                    {
                        Control.ControlCollection ctrls = GetControls().Controls;
                        // The row digit is taken as a char at index 2, so "AO3CfgLbl" yields '3',
                        // and string.Format produces "AO3DefValue_Unit" and "AO3Value_Unit". Any
                        // type text containing "PWM" switches both unit labels to "%". All other
                        // text sets them to "mV".
                        char boxNr = ((s as Label).Name)[2];
                        string val = ((s as Label).Text.Contains("PWM")) ? "%" : "mV";

                        (ctrls.Find(string.Format("AO{0}DefValue_Unit", boxNr), true)[0] as Label).Text = val;
                        (ctrls.Find(string.Format("AO{0}Value_Unit", boxNr), true)[0] as Label).Text = val;
                    }
                );
                tlp.Controls.Add(ctrl, col++, i + 1);

                // Output type button. The config register is Blocked before the AOConfig dialog
                // opens. OK stores the combo index, plus one on BACnet modules, and sets Changed.
                // Any other result sets Unblocked. Writing the label text triggers the label's
                // TextChanged handler, which updates the unit labels.
                Button btn = new Button();
                btn.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                btn.Name = string.Format("AO{0}Cfg", i);
                btn.Text = "Configure";
                btn.Click += new System.EventHandler(
                    (s, e) =>
                    {
                        short boxNr = System.Convert.ToInt16((s as Button).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("AO{0}_CFG", boxNr + 1)];
                        // Convert.ToUInt16 returns 0 for a null value, so an unread config
                        // register opens the dialog as if 0 were stored.
                        AOConfig form = new AOConfig(isBacnetModule ? true : false, System.Convert.ToUInt16(reg.value), true);

                        reg.status = RegisterStatus.Blocked;
                        registers[string.Format("AO{0}_CFG", boxNr + 1)] = reg;

                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            reg.value = (isBacnetModule ? form.comboBox1.SelectedIndex + 1 : form.comboBox1.SelectedIndex);
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("AO{0}_CFG", boxNr + 1)] = reg;
                            (this.GetControls().Controls.Find(string.Format("AO{0}CfgLbl", boxNr), true)[0] as Label).Text = (form.comboBox1.SelectedItem.ToString());
                        }
                        else
                        {
                            reg.status = RegisterStatus.Unblocked;
                            registers[string.Format("AO{0}_CFG", boxNr + 1)] = reg;
                        }
                    }
                );
                tlp.Controls.Add(btn, col++, i + 1);

                // Output COV increment box. Like the input one it is read-only, uses a one-based
                // name ("ACI1" for row 0) and keeps the digit unchanged as the key. It targets
                // specialRegisters on non-BACnet modules and registers on BACnet modules, and
                // Leave stores the raw text unless silentUpdate is set.
                TextBox txtAci = new TextBox();
                txtAci.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtAci.Name = string.Format("ACI{0}", i + 1);
                txtAci.ReadOnly = true;
                txtAci.Text = "0";
                txtAci.Width = 20;
                tlp.Controls.Add(txtAci, col++, i + 1);
                txtAci.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        // non-bacnet
                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(3, 1));
                        if (!isBacnetModule)
                        {
                            SpecialReg sreg = specialRegisters[string.Format("ACI{0}", boxNr)];

                            sreg.status = RegisterStatus.Blocked;
                            specialRegisters[string.Format("ACI{0}", boxNr)] = sreg;
                        }
                        else // bacnet
                        {
                            Reg reg = registers[string.Format("ACI{0}", boxNr)];

                            reg.status = RegisterStatus.Blocked;
                            registers[string.Format("ACI{0}", boxNr)] = reg;
                        }
                        
                    }
                );
                txtAci.Leave += new System.EventHandler(
                    (s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        short boxNr = System.Convert.ToInt16((s as TextBox).Name.Substring(3, 1));
                        if (!isBacnetModule)
                        {
                            SpecialReg sreg = specialRegisters[string.Format("ACI{0}", boxNr)];
                            sreg.status = RegisterStatus.Changed;
                            sreg.value = (s as TextBox).Text;
                            specialRegisters[string.Format("ACI{0}", boxNr)] = sreg;
                        }
                        else
                        {
                            Reg reg = registers[string.Format("ACI{0}", boxNr)];
                            reg.status = RegisterStatus.Changed;
                            reg.value = (s as TextBox).Text;
                            registers[string.Format("ACI{0}", boxNr)] = reg;
                        }
                    }
                );
            }

            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = string.Format("Watchdog time [s]");
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            // The watchdog label and box go in the extra row after the last output (row 1 +
            // noOfAO), in the first two columns.
            tlp.Controls.Add(ctrl, 0, 1 + noOfAO);
            TextBox txtWatchdog = new BackColorChangingTextBox();
            txtWatchdog.AutoSize = true;
            txtWatchdog.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            txtWatchdog.Name = "watchdog";
            txtWatchdog.Text = "10000";
            // Watchdog box bound to the "WATCHDOG-AO" entry. Enter blocks it, and Leave commits a
            // UInt16. Text that does not parse, such as "abc", empty text or "70000", leaves the
            // stored value unchanged and restores it in the box, while the status still becomes
            // Changed.
            txtWatchdog.Enter += new System.EventHandler(
                (s, e) =>
                {
                    Reg reg = registers["WATCHDOG-AO"];
                    reg.status = RegisterStatus.Blocked;
                    registers["WATCHDOG-AO"] = reg;
                }
            );
            txtWatchdog.Leave += new System.EventHandler(
                (s, e) =>
                {
                    Reg reg = registers["WATCHDOG-AO"];
                    reg.status = RegisterStatus.Changed;
                    UInt16 parsed = 0;

                    if (UInt16.TryParse((s as TextBox).Text, out parsed))
                        reg.value = parsed;
                    else
                        (s as TextBox).Text = Convert.ToString(reg.value);
                    registers["WATCHDOG-AO"] = reg;
                }
            );
            tlp.Controls.Add(txtWatchdog, 1, 1 + noOfAO);

            page.Controls.Add(tlp);

            page = new FocusableTabPage();
            page.Name = "tpCOMM";
            // The same third page is titled "Device Information" on BACnet modules and "RS485
            // Configuration" otherwise. Its rows come from the isBacnetModule and isIpModule
            // branches below.
            page.Text = isBacnetModule ? "Device Information" : "RS485 Configuration";
            tc.TabPages.Add(page);

            TableLayoutPanel tlpCOMM = new FocusableTableLayoutPanel();
            tlpCOMM.Name = "tlpCOMM";
            tlpCOMM.AutoSize = true;
            tlpCOMM.Width = DeviceInformationWidth;
            tlpCOMM.ColumnCount = 3;
            for (int i = 0; i < tlpCOMM.ColumnCount; i++)
            {
                tlpCOMM.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpCOMM.Padding = new Padding(10);
            tlpCOMM.Location = new Point(0, 0);
            // Twenty auto-sized rows are declared up front. The row counter below can run past
            // that depending on the branches taken, and each label and value pair is placed with
            // an explicit row index.
            tlpCOMM.RowCount = 20; // use int variable if changed...
            for (int i = 0; i < tlpCOMM.RowCount; i++)
            {
                tlpCOMM.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // row is the next free row on the COMM page. Each label goes in column 0 at the
            // current row, and its value control is added with row++, so a label and its value
            // share a row. CreateModbusErrorCheckbox and CreateDHCPControls move row forward too.
            int row = 0;

            // Non-BACnet modules get the serial settings: baud rate, stop bits, data bits, parity,
            // biasing on IP modules, and a response or intermessage delay, followed on non-IP
            // modules by a device section.
            if (!isBacnetModule)
            {
                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = string.Format("Communication Configuration");
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row++);
                tlpCOMM.SetColumnSpan(ctrl, 2);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = string.Format("Actual baud rate");
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txt1 = new TextBox();
                txt1.AutoSize = true;
                txt1.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txt1.Name = string.Format("actualBaudrate");
                txt1.Text = string.Format("0 baud");
                txt1.ReadOnly = true;
                tlpCOMM.Controls.Add(txt1, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "User baudrate";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                // Editable user baud rate. Its TextChanged handler mirrors the value times ten
                // into "baudrateLbl", so "960" shows "9600 baud". The Text "0" is set before the
                // handler is attached, so construction does not trigger it.
                TextBox txt2 = new BackColorChangingTextBox();
                txt2.AutoSize = true;
                txt2.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txt2.Name = "baudrate";
                txt2.Text = "0";
                txt2.TextChanged += new System.EventHandler(
                    (s, e) =>
                    {
                        // Any exception is swallowed, so text that is not a number, empty text or
                        // an overflowing product leaves the baud label showing its previous text.
                        try
                        {
                            (this.GetControls().Controls.Find("baudrateLbl", true)[0] as Label).Text = string.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10);
                        }
                        catch { }
                    }
                );
                // Enter blocks "USER_BAUDRATE" and saves the box text in oldValue. That one field
                // is shared by the baud, stop-bit, data-bit and parity controls, so each control
                // compares against the value captured when it last gained focus.
                txt2.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        Reg reg = registers["USER_BAUDRATE"];

                        reg.status = RegisterStatus.Blocked;
                        registers["USER_BAUDRATE"] = reg;

                        oldValue = (s as TextBox).Text;
                    }
                );
                txt2.Leave += new System.EventHandler(
                    (s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        TextBox tb = s as TextBox;
                        // Nothing is written when the text equals the value captured on Enter.
                        // Otherwise the register is marked Changed and the raw text string is
                        // stored, with non-numeric text first replaced by "0". The field turns
                        // red, and the Reload Settings button and info label are switched to their
                        // warning state.
                        if (!tb.Text.Equals(oldValue))
                        {
                            Reg reg = registers["USER_BAUDRATE"];

                            reg.status = RegisterStatus.Changed;
                            long number = 0;
                            if (!Int64.TryParse(tb.Text, out number))
                            {
                                tb.Text = "0";
                            }

                            reg.value = tb.Text;
                            registers["USER_BAUDRATE"] = reg;
                            tb.ForeColor = System.Drawing.Color.Red;
                            Control.ControlCollection ctrls = GetControls().Controls;
                            (ctrls.Find("reloadSettings", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                            (ctrls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                            (this.GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                        }
                    }
                );
                tlpCOMM.Controls.Add(txt2, 1, row);
                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left;
                ctrl.Name = string.Format("baudrateLbl");
                ctrl.Text = string.Format("0 baud");
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 2, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Stop bits";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                // Stop-bit choices "1" and "2", index 0 preselected. SelectedIndex is set before
                // the handlers are attached, so building the combo writes nothing.
                ComboBox cbx1 = new ComboBox();
                cbx1.Items.Add("1");
                cbx1.Items.Add("2");
                cbx1.AutoSize = true;
                cbx1.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                cbx1.SelectedIndex = 0;
                cbx1.Name = "stopbits";
                cbx1.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        Reg reg = registers["STOP_BITS"];

                        reg.status = RegisterStatus.Blocked;
                        registers["STOP_BITS"] = reg;

                        oldValue = (s as ComboBox).Text;
                    }
                );
                // Commits a stop-bit change unless silentUpdate is set or the text still equals
                // oldValue. Text that does not parse is reset to "0" and the handler returns
                // before the entry is written back. Otherwise the warning state is shown as for
                // the baud rate.
                cbx1.SelectedIndexChanged += new System.EventHandler(
                    (s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        ComboBox tb = s as ComboBox;
                        if (!tb.Text.Equals(oldValue))
                        {
                            Reg reg = registers["STOP_BITS"];

                            reg.status = RegisterStatus.Changed;
                            uint number = 0;
                            if (!UInt32.TryParse(tb.Text, out number))
                            {
                                tb.Text = "0";
                                return;
                            }

                            switch (number)
                            {
                            case 1:
                            case 2:
                                // The stop-bit count is the low part of "STOP_BITS", and bit 256
                                // is shared with the biasing checkbox. Choosing "2" with a stored
                                // 257 gives 2 | (257 & 256) = 258, so the biasing bit survives the
                                // change.
                                reg.value = (UInt16)(((s as ComboBox).SelectedIndex + 1) | (Convert.ToUInt16(reg.value) & 256));    // keep RS485 biasing bit
                                break;
                            case 257:
                            case 258:
                                reg.value = (UInt16)((s as ComboBox).SelectedIndex + 1+256);    // 256 RS485 biasing resistors, 0 normal state, 1 enabled
                                break;
                            }
                            
                            registers["STOP_BITS"] = reg;
                            tb.ForeColor = System.Drawing.Color.Red;
                            Control.ControlCollection ctrls = GetControls().Controls;
                            (ctrls.Find("reloadSettings", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                            (ctrls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                            (this.GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                        }
                    }
                );
                tlpCOMM.Controls.Add(cbx1, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Data bits";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                ComboBox cbx2 = new ComboBox();
                cbx2.Items.Add("7");
                cbx2.Items.Add("8");
                cbx2.AutoSize = true;
                cbx2.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                cbx2.SelectedIndex = 1;
                cbx2.Name = "databits";
                cbx2.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        Reg reg = registers["DATA_BITS"];

                        reg.status = RegisterStatus.Blocked;
                        registers["DATA_BITS"] = reg;

                        oldValue = (s as ComboBox).Text;
                    }
                );
                // Data bits are stored as the combo index plus 7, so "7" stores 7 and "8" stores
                // 8. A text parse failure resets the text to "0", but the stored value still comes
                // from the index.
                cbx2.SelectedIndexChanged += new System.EventHandler(
                    (s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        ComboBox tb = s as ComboBox;
                        if (!tb.Text.Equals(oldValue))
                        {
                            Reg reg = registers["DATA_BITS"];

                            reg.status = RegisterStatus.Changed;
                            byte number = 0;
                            if (!Byte.TryParse(tb.Text, out number))
                            {
                                tb.Text = "0";
                            }

                            UInt16 val = (UInt16)((s as ComboBox).SelectedIndex + 7);
                            reg.value = val;
                            registers["DATA_BITS"] = reg;
                            tb.ForeColor = System.Drawing.Color.Red;
                            Control.ControlCollection ctrls = GetControls().Controls;
                            (ctrls.Find("reloadSettings", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                            (ctrls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                            (this.GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                        }
                    }
                );
                tlpCOMM.Controls.Add(cbx2, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Parity bits";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                ComboBox cbx3 = new ComboBox();
                cbx3.Items.Add("None");
                cbx3.Items.Add("Odd");
                cbx3.Items.Add("Even");
                cbx3.Items.Add("Force 1");
                cbx3.Items.Add("Force 0");
                cbx3.AutoSize = true;
                cbx3.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                cbx3.SelectedIndex = 0;
                cbx3.Name = string.Format("parity");
                cbx3.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        Reg reg = registers["PARITY_BITS"];

                        reg.status = RegisterStatus.Blocked;
                        registers["PARITY_BITS"] = reg;

                        oldValue = (s as ComboBox).Text;
                    }
                );
                // Parity is stored as the raw combo index: None 0, Odd 1, Even 2, Force 1 as 3 and
                // Force 0 as 4. Reordering the items changes the codes written to the register.
                cbx3.SelectedIndexChanged += new System.EventHandler(
                    (s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        ComboBox tb = s as ComboBox;
                        if (!tb.Text.Equals(oldValue))
                        {
                            Reg reg = registers["PARITY_BITS"];

                            reg.status = RegisterStatus.Changed;
                            UInt16 val = (UInt16)(s as ComboBox).SelectedIndex;
                            reg.value = val;
                            registers["PARITY_BITS"] = reg;
                            tb.ForeColor = System.Drawing.Color.Red;
                            Control.ControlCollection ctrls = GetControls().Controls;
                            (ctrls.Find("reloadSettings", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                            (ctrls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                            (this.GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                        }
                    }
                );
                tlpCOMM.Controls.Add(cbx3, 1, row++);

                // RS-485 biasing resistors
                if(isIpModule)
                {
                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "RS485 Biasing Resistors";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    // This biasing checkbox starts disabled. It toggles bit 256 of "STOP_BITS" and
                    // leaves the other bits alone, so a stored 2 becomes 258 when checked and
                    // returns to 2 when cleared. The stop-bit combo preserves this bit when it
                    // writes.
                    CheckBox chb_biasing_onoff = new CheckBox();
                    chb_biasing_onoff.AutoSize = true;
                    chb_biasing_onoff.Enabled = false;
                    chb_biasing_onoff.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    chb_biasing_onoff.Name = "RS485_BIASING";
                    chb_biasing_onoff.CheckedChanged += new System.EventHandler(
                        (s, e) =>
                        {
                            if (silentUpdate)
                                return;

                            CheckBox chb = s as CheckBox;

                            Reg reg = registers["STOP_BITS"];

                            if (chb.Checked)
                                reg.value = (UInt16)(Convert.ToUInt16(reg.value) | 256);
                            else
                                reg.value = (UInt16)(Convert.ToUInt16(reg.value) & ~256);

                            reg.status = RegisterStatus.Changed;
                            registers["STOP_BITS"] = reg;
                        }
                    );

                    tlpCOMM.Controls.Add(chb_biasing_onoff, 1, row++);
                }

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                // IP modules label this field as an intermessage delay and others as a response
                // delay, but both commit to the same "RESPONSE_DELAY" entry.
                if(isIpModule)
                    ctrl.Text = "Intermessage delay [ms]";
                else
                    ctrl.Text = "Response delay [ms]";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txt3 = new BackColorChangingTextBox();
                txt3.AutoSize = true;
                txt3.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txt3.Name = string.Format("response");
                txt3.Text = "0";
                txt3.Enter += new System.EventHandler(
                    (s, e) =>
                    {
                        Reg reg = registers[string.Format("RESPONSE_DELAY")];

                        reg.status = RegisterStatus.Blocked;
                        registers[string.Format("RESPONSE_DELAY")] = reg;
                    }
                );
                // Commits the delay as a UInt16. Text that does not parse keeps the stored value
                // and restores it in the box, and the status becomes Changed either way.
                txt3.Leave += new System.EventHandler(
                    (s, e) =>
                    {
                        Reg reg = registers[string.Format("RESPONSE_DELAY")];

                        reg.status = RegisterStatus.Changed;
                        UInt16 parsed = 0;

                        if (UInt16.TryParse((s as TextBox).Text, out parsed))
                            reg.value = parsed;
                        else
                            (s as TextBox).Text = Convert.ToString(reg.value);
                        registers[string.Format("RESPONSE_DELAY")] = reg;
                    }
                );
                tlpCOMM.Controls.Add(txt3, 1, row++);

                // Non-IP, non-BACnet modules also get a device section: a read-only MAC address
                // box, an editable BACnet id split across two registers, a read-only protocol
                // type, and the Modbus error checkbox row from CreateModbusErrorCheckbox.
                if (!isIpModule)
                {
                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    tlpCOMM.Controls.Add(ctrl, 0, row++);
                    tlpCOMM.SetColumnSpan(ctrl, 2);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "Device Configuration";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row++);
                    tlpCOMM.SetColumnSpan(ctrl, 2);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "MAC Address";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    // Although the variable and control name say Modbus address, this read-only
                    // box sits on the "MAC Address" row and is looked up by the name
                    // "ModbusAddress".
                    TextBox txtModbusAddress = new TextBox();
                    txtModbusAddress.AutoSize = true;
                    txtModbusAddress.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txtModbusAddress.Name = "ModbusAddress";
                    txtModbusAddress.Text = "0";
                    txtModbusAddress.ReadOnly = true;
                    tlpCOMM.Controls.Add(txtModbusAddress, 1, row++);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "BACnet Id";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    TextBox txtDeviceId = new BackColorChangingTextBox();
                    txtDeviceId.AutoSize = true;
                    txtDeviceId.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txtDeviceId.Name = "BacnetId";
                    txtDeviceId.Text = "0";
                    // Both halves of the 32-bit device id are blocked together, because Leave
                    // always writes both.
                    txtDeviceId.Enter += new System.EventHandler(
                        (s, e) =>
                        {
                            Reg reg = registers["BACNET_DEVICE_ID_LO"];
                            reg.status = RegisterStatus.Blocked;
                            registers["BACNET_DEVICE_ID_LO"] = reg;

                            reg = registers["BACNET_DEVICE_ID_HI"];
                            reg.status = RegisterStatus.Blocked;
                            registers["BACNET_DEVICE_ID_HI"] = reg;
                        }
                    );
                    txtDeviceId.Leave += new System.EventHandler(
                        (s, e) =>
                        {
                            Reg lo = registers["BACNET_DEVICE_ID_LO"];
                            lo.status = RegisterStatus.Changed;
                            Reg hi = registers["BACNET_DEVICE_ID_HI"];
                            hi.status = RegisterStatus.Changed;
                            UInt32 parsed = 0;
                            // Both halves are marked Changed whatever the outcome. A valid id is
                            // split into 16-bit words, so 1234567 (0x0012D687) stores lo 0xD687 =
                            // 54919 and hi 0x0012 = 18.
                            bool ok = UInt32.TryParse((s as TextBox).Text, out parsed);

                            try
                            {
                                // the default id (vendor base + DIP address) or invalid text writes 0xFFFF
                                if (parsed == (isBacNetSlave && !isIpModule ? 826128 : 826000) + (UInt16)registers["ADDR_DIP_BACNET"].value || !ok)
                                {
                                    lo.value = (UInt16)0xFFFF;
                                    hi.value = (UInt16)0xFFFF;
                                }
                                else
                                {
                                    lo.value = (UInt16)(parsed & 0xFFFF);
                                    hi.value = (UInt16)((parsed >> 16) & 0xFFFF);
                                }
                            }
                            catch
                            {
                                // Any exception while reading the DIP register, such as a missing
                                // key or a value that cannot be cast to UInt16, ends with both
                                // halves set to 0xFFFF, as for the default id.
                                lo.value = (UInt16)0xFFFF;
                                hi.value = (UInt16)0xFFFF;
                            }

                            registers["BACNET_DEVICE_ID_LO"] = lo;
                            registers["BACNET_DEVICE_ID_HI"] = hi;
                        }
                    );
                    tlpCOMM.Controls.Add(txtDeviceId, 1, row++);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "Protocol Type";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    TextBox txtProtocolType = new TextBox();
                    txtProtocolType.AutoSize = true;
                    txtProtocolType.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txtProtocolType.Name = "ProtocolType";
                    txtProtocolType.Text = "Unknown";
                    txtProtocolType.ReadOnly = true;
                    tlpCOMM.Controls.Add(txtProtocolType, 1, row++);

                    // CreateModbusErrorCheckbox places its own rows starting at row and returns
                    // the next free row, which then replaces the counter.
                    row = CreateModbusErrorCheckbox(tlpCOMM, row);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    tlpCOMM.Controls.Add(ctrl, 0, row++);
                    tlpCOMM.SetColumnSpan(ctrl, 2);
                }
            }

            // BACnet modules get a device page instead of serial settings. IP modules start with a
            // network section, and every BACnet module then gets the BACnet information section.
            if (isBacnetModule)
            {
                if (isIpModule)
                {
                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "Network Information";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.SetColumnSpan(ctrl, 2);
                    tlpCOMM.Controls.Add(ctrl, 0, row++);

                    // DHCP
                    CreateDHCPControls(tlpCOMM, ref row);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "Ip Address";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    // The IP, UDP port, mask, gateway, HTTP port and user baud rate boxes on
                    // BACnet modules share the textBoxEnter and textBoxLeave handlers instead of
                    // inline lambdas. These boxes are named in the upper-case style of register
                    // keys.
                    TextBox txtIP = new BackColorChangingTextBox();
                    txtIP.AutoSize = true;
                    txtIP.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txtIP.Name = "IP";
                    txtIP.Text = "192.168.1.123";
                    txtIP.MaxLength = 15;
                    txtIP.Enter += textBoxEnter;
                    txtIP.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txtIP, 1, row++);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "BACnet UDP Port";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    TextBox txtPort = new BackColorChangingTextBox();
                    txtPort.AutoSize = true;
                    txtPort.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txtPort.Name = "UDP_PORT";
                    txtPort.Text = "Unknown";
                    txtPort.Enter += textBoxEnter;
                    txtPort.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txtPort, 1, row++);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "Mask";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    TextBox txtMask = new BackColorChangingTextBox();
                    txtMask.AutoSize = true;
                    txtMask.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txtMask.Name = "MASK";
                    txtMask.Text = "Unknown";
                    txtMask.Enter += textBoxEnter;
                    txtMask.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txtMask, 1, row++);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "Gateway";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    TextBox txtGateway = new BackColorChangingTextBox();
                    txtGateway.AutoSize = true;
                    txtGateway.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txtGateway.Name = "GATEWAY";
                    txtGateway.Text = "Unknown";
                    txtGateway.Enter += textBoxEnter;
                    txtGateway.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txtGateway, 1, row++);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "HTTP Port";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    TextBox txtHttpPort = new BackColorChangingTextBox();
                    txtHttpPort.AutoSize = true;
                    txtHttpPort.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txtHttpPort.Name = "HTTP_PORT";
                    txtHttpPort.Text = "Unknown";
                    txtHttpPort.Enter += textBoxEnter;
                    txtHttpPort.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txtHttpPort, 1, row++);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "Protocol Type";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    TextBox txtProtocolType2 = new TextBox();
                    txtProtocolType2.AutoSize = true;
                    txtProtocolType2.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txtProtocolType2.Name = "ProtocolType";
                    // The protocol text is read once from the BACnet client's transport type when
                    // the page is built.
                    txtProtocolType2.Text = string.Format("BACnet {0}", bacnetClient.Transport.Type.ToString());
                    txtProtocolType2.ReadOnly = true;
                    tlpCOMM.Controls.Add(txtProtocolType2, 1, row++);

                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "RS485 Biasing Resistors";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    // The BACnet variant of the biasing checkbox uses its own Name "RS485_BIASING"
                    // as the register key and stores a bool instead of a bit in "STOP_BITS".
                    // Renaming the control changes which entry it writes. It starts disabled, and
                    // silentUpdate suppresses writes.
                    CheckBox chb_biasing_onoff = new CheckBox();
                    chb_biasing_onoff.AutoSize = true;
                    chb_biasing_onoff.Enabled = false;
                    chb_biasing_onoff.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    chb_biasing_onoff.Name = "RS485_BIASING";
                    chb_biasing_onoff.CheckedChanged += new System.EventHandler(
                        (s, e) =>
                        {
                            if (silentUpdate)
                                return;

                            CheckBox chb = s as CheckBox;

                            if (chb.Checked)
                            {
                                Reg reg = registers[chb.Name];
                                reg.value = true;
                                reg.status = RegisterStatus.Changed;
                                registers[chb.Name] = reg;
                            }
                            else
                            {
                                Reg reg = registers[chb.Name];
                                reg.value = false;
                                reg.status = RegisterStatus.Changed;
                                registers[chb.Name] = reg;
                            }
                        }
                    );
                    
                    tlpCOMM.Controls.Add(chb_biasing_onoff, 1, row++);                    
                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row++);
                }

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "BACnet Information";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.SetColumnSpan(ctrl, 2);
                tlpCOMM.Controls.Add(ctrl, 0, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "BACnet Id";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txtBacnetId = new TextBox();
                txtBacnetId.AutoSize = true;
                txtBacnetId.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtBacnetId.Name = "BacnetId";
                txtBacnetId.ReadOnly = true;
                // On BACnet modules the device id is read-only and filled from bacDevice.device_id
                // when the page is built. It can be changed only through the button below, which
                // forwards to changeBacnetID. This "BacnetId" box and the editable one in the
                // non-BACnet branch share a name, but the two branches exclude each other, so only
                // one exists.
                txtBacnetId.Text = bacDevice.device_id.ToString();
                tlpCOMM.Controls.Add(txtBacnetId, 1, row++);

                Button btnChangeId = new Button();
                btnChangeId.AutoSize = true;
                btnChangeId.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                btnChangeId.Name = "changeBacnetId";
                btnChangeId.Text = "Change BACnet ID";
                btnChangeId.Click += new System.EventHandler(
                    (s, e) =>
                    {
                        changeBacnetID(s, e);
                    }
                );
                tlpCOMM.Controls.Add(btnChangeId, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Baudrate";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txtBacnetBaudrate = new TextBox();
                txtBacnetBaudrate.AutoSize = true;
                txtBacnetBaudrate.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtBacnetBaudrate.Name = "baudrateBacnet";
                txtBacnetBaudrate.ReadOnly = true;
                txtBacnetBaudrate.Text = "Unknown";
                tlpCOMM.Controls.Add(txtBacnetBaudrate, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "User Baudrate";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txtUserBaudrate = new BackColorChangingTextBox();
                txtUserBaudrate.AutoSize = true;
                txtUserBaudrate.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtUserBaudrate.Name = "USER_BAUDRATE";
                txtUserBaudrate.Text = "Unknown";
                txtUserBaudrate.Enter += textBoxEnter;
                txtUserBaudrate.Leave += textBoxLeave;
                tlpCOMM.Controls.Add(txtUserBaudrate, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Vendor ID";
                ctrl.Name = "vendorId";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txtVendorId = new TextBox();
                txtVendorId.AutoSize = true;
                txtVendorId.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtVendorId.Name = "deviceVendorId";
                // The vendor id and vendor name are read-only, fixed at build time from the
                // literal "826" and DeviceVendorName.
                txtVendorId.Text = "826";
                txtVendorId.ReadOnly = true;
                tlpCOMM.Controls.Add(txtVendorId, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Vendor Name";
                ctrl.Name = "vendorName";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txtVendorName = new TextBox();
                txtVendorName.AutoSize = true;
                txtVendorName.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txtVendorName.Name = "deviceVendorName";
                txtVendorName.Text = DeviceVendorName;
                txtVendorName.ReadOnly = true;
                tlpCOMM.Controls.Add(txtVendorName, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                tlpCOMM.Controls.Add(ctrl, 0, row++);
                tlpCOMM.SetColumnSpan(ctrl, 2);
            }

            // The statistics section appears unless the module is both IP and BACnet. The "not for
            // us" counter inside it is added only on BACnet modules, which in this branch means
            // BACnet modules that are not IP. Each counter box is named in the upper-case style of
            // register keys.
            if (!isIpModule || !isBacnetModule)
            {
                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Statistics";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row++);
                tlpCOMM.SetColumnSpan(ctrl, 2);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Received Frames";
                ctrl.Name = "ReceivedFrames";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txt4 = new TextBox();
                txt4.AutoSize = true;
                txt4.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txt4.Name = "RECEIVED_FRAMES_COUNTER";
                txt4.Text = "0";
                txt4.ReadOnly = true;
                tlpCOMM.Controls.Add(txt4, 1, row++);
            
                if (isBacnetModule)
                {
                    ctrl = new Label();
                    ctrl.AutoSize = true;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    ctrl.Text = "Received Frames Not For Us";
                    ctrl.Name = "receivedFramesNotForUs";
                    ctrl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(ctrl, 0, row);
                    TextBox txt5 = new TextBox();
                    txt5.AutoSize = true;
                    txt5.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    txt5.Name = "VALID_FRAMES_NOT_FOR_US";
                    txt5.Text = "0";
                    txt5.ReadOnly = true;
                    tlpCOMM.Controls.Add(txt5, 1, row++);
                }

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Error Frames";
                ctrl.Name = "ErrorFrames";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txt6 = new TextBox();
                txt6.AutoSize = true;
                txt6.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txt6.Name = string.Format("ERROR_FRAMES_COUNTER");
                txt6.Text = "0";
                txt6.ReadOnly = true;
                tlpCOMM.Controls.Add(txt6, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                ctrl.Text = "Transmitted Frames";
                ctrl.Name = "TransmittedFrames";
                ctrl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(ctrl, 0, row);
                TextBox txt7 = new TextBox();
                txt7.AutoSize = true;
                txt7.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                txt7.Name = "TRANSMITTED_FRAME_COUNTER";
                txt7.Text = "0";
                txt7.ReadOnly = true;
                tlpCOMM.Controls.Add(txt7, 1, row++);

                ctrl = new Label();
                ctrl.AutoSize = true;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                tlpCOMM.Controls.Add(ctrl, 0, row++);
                tlpCOMM.SetColumnSpan(ctrl, 2);
            }

            // The Information rows are added for every module type: uptime ("LIVE_TIME") and the
            // firmware and hardware version labels, which start as "?.?".
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Information";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(ctrl, 0, row++);
            tlpCOMM.SetColumnSpan(ctrl, 2);

            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Uptime";
            ctrl.Name = "LiveTime";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(ctrl, 0, row);
            TextBox txt13 = new TextBox();
            txt13.AutoSize = true;
            txt13.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            txt13.Name = string.Format("LIVE_TIME");
            txt13.Text = string.Format("0");
            txt13.ReadOnly = true;
            tlpCOMM.Controls.Add(txt13, 1, row++);

            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Firmware Version";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(ctrl, 0, row);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "?.?";
            ctrl.Name = string.Format("FirmwareVersion");
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(ctrl, 1, row++);

            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "Hardware Version";
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(ctrl, 0, row);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            ctrl.Text = "?.?";
            ctrl.Name = string.Format("HARDWARE_VERSION");
            ctrl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(ctrl, 1, row++);

            // Reload Settings also serves as the warning indicator. The serial handlers above turn
            // it red and set "reloadSettingsInfoLabel", and a click resets both.
            Button btnReload = new Button();
            btnReload.AutoSize = true;
            btnReload.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            btnReload.Name = string.Format("reloadSettings");
            btnReload.Text = string.Format("Reload Settings");
            btnReload.Click += new System.EventHandler(
                (s, e) =>
                {
                    // When offline, reloading first needs a full write. On Yes, a READ_WRITE_ALL
                    // pass is started on the background worker if it is idle, and the UI thread
                    // then sleeps 1.5 s. reloadModule runs after that pause, not when the worker
                    // finishes. A busy worker or a No answer shows a message and returns without
                    // reloading.
                    if (!onlineSwitch.Checked)
                    {
                        if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            if (!readWriteWorker.IsBusy)
                            {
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
                    reloadModule();

                    // After reloadModule runs, the foreground colour is reset to black on every
                    // TextBox and ComboBox held directly in tlpCOMM, then the button caption, its
                    // colour and the info label. The loop walks only the panel's direct children.
                    foreach (var cont in tlpCOMM.Controls)
                    {
                        if (cont is TextBox)
                        {
                            (cont as TextBox).ForeColor = System.Drawing.Color.Black;
                        }
                        if (cont is ComboBox)
                        {
                            (cont as ComboBox).ForeColor = System.Drawing.Color.Black;
                        }
                    }
                    (s as Button).Text = "Reload Settings";
                    (s as Button).ForeColor = System.Drawing.Color.Black;
                    (this.GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
                }
            );

            // The reload button sits in column 1 and its info label in column 2 of the same final
            // row. The label starts empty and is red, so only the warning text set by the serial
            // handlers shows.
            tlpCOMM.Controls.Add(btnReload, 1, row);
            ctrl = new Label();
            ctrl.AutoSize = true;
            ctrl.Anchor = AnchorStyles.Left;
            ctrl.Name = string.Format("reloadSettingsInfoLabel");
            ctrl.Text = string.Empty;
            ctrl.ForeColor = System.Drawing.Color.Red;
            tlpCOMM.Controls.Add(ctrl, 2, row++);

            page.Controls.Add(tlpCOMM);

            // All three pages are now built, and the tab control is handed to AddControl. From
            // here the name lookups in the handlers can find controls through GetControls.
            AddControl(tc);
        }
    }
}
