/*
 * Builds the whole Module2D configurator screen in one method: a tab control with pages for two
 * DALI lighting networks, LLC zone tuning, PIR sensors, lux sensors, switches, digital outputs and
 * RS485 settings. Most editable controls carry the name of the register they edit, or a name built
 * from the same pattern. Their handlers read that entry from the shared registers dictionary,
 * change its value or a single bit of it, set its status to Blocked, Changed or Unblocked, and
 * store it back under the same key. Handlers stop before touching any register while silentUpdate
 * is set, though two-state buttons first update their ON/OFF caption. Action buttons call
 * sendHighToDevice with a fixed code per button, and the reload button drives readWriteWorker and
 * reloadModule.
 */
namespace MixConfigurator.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing;
    using System.Windows.Forms;
    using SFAR.LED;
    using System.Diagnostics;
    using Widgets.Components;

    public partial class Module2D : Module
    {
        /// <summary>
        /// Builds the pages in a fixed order: Lighting 1, Lighting 2, LLC, PIR Sensors, LUX
        /// Sensors, Switches, Digital Outputs, RS485 Configuration. The repeating rows are sized
        /// from noOfSI, noOfLux, noOfDI, noOfDO and MAX_LLC_ZONE_COUNT, so these must hold their
        /// final values before this runs. Every SelectedIndex and initial Checked or Text value is
        /// set before the matching handler is attached, so building the screen marks no register
        /// Changed; registers are only touched later by user events.
        /// </summary>
        protected void createControls()
        {
            // CreatePanel runs before any control is made; the tab control built below is attached
            // only at the end, through AddControl.
            CreatePanel();

            // tabcontrol
            TabControl tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;
            // currentPage follows the tab index, which matches the order pages are added below: 0
            // Lighting 1, 1 Lighting 2, 2 LLC, 3 PIR Sensors, 4 LUX Sensors, 5 Switches, 6 Digital
            // Outputs, 7 RS485 Configuration. Inserting or reordering pages changes the number
            // stored here.
            tc.SelectedIndexChanged += (a, b) =>
            {
                currentPage = tc.SelectedIndex;
            };

            // Y is the running row of the table being filled and is reset to 0 before each DALI
            // network table and before the RS485 table. pageY is never reset, so rows placed with
            // it keep counting across the Lighting 1, Lighting 2 and PIR panels.
            int maxYoffset = 0;
            int Y = maxYoffset;
            int pageY = maxYoffset;
            // l is reused for every plain label. Each new Label replaces it once the previous one
            // is added, so any SetColumnSpan call on a label has to come before l is reassigned.
            Label l = new Label();

            #region Lighting 1
            // AutoScroll gives the page scroll bars once its auto-sized content grows beyond the
            // visible area.
            TabPage tp_l1 = new FocusableTabPage() { Name = "tpLIGHTING1", Text = "Lighting 1", AutoScroll = true };
            tc.TabPages.Add(tp_l1);

            // Outer three-column table of the page: row 0 holds the lighting mode panel, row 1 the
            // on/off button panel, and row 2 the panel with the DALI 1 network group.
            TableLayoutPanel lpl_l1 = new FocusableTableLayoutPanel()
            {
                Name = "tlpLIGHTING1",
                AutoSize = true,
                ColumnCount = 3
            };

            for (int i = 0; i < lpl_l1.ColumnCount; i++)
            {
                lpl_l1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            lpl_l1.Padding = new Padding(10);
            lpl_l1.Location = new Point(0, 0);
            // Every column and row uses AutoSize, so cell sizes come from their contents. A
            // RowCount of 20 is only a starting size, because a TableLayoutPanel's default grow
            // style adds rows when a control is placed beyond the last one, which the 33-plus rows
            // of the network table below need.
            lpl_l1.RowCount = 20;

            for (var i = 0; i < lpl_l1.RowCount; i++)
            {
                lpl_l1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // Small table holding only the read-only lighting mode value; the value box spans
            // columns 1 and 2, so the label stays alone in column 0.
            TableLayoutPanel lpl_l1_lighting_mode_panel = new FocusableTableLayoutPanel()
            {
                Name = "tlpLIGHTING_UP_SMALL",
                AutoSize = true,
                ColumnCount = 3
            };

            for (var i = 0; i < lpl_l1_lighting_mode_panel.ColumnCount; i++)
            {
                lpl_l1_lighting_mode_panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            lpl_l1_lighting_mode_panel.Padding = new Padding(10);
            lpl_l1_lighting_mode_panel.Location = new Point(0, 0);
            lpl_l1_lighting_mode_panel.RowCount = 20;

            for (var i = 0; i < lpl_l1_lighting_mode_panel.RowCount; i++)
            {
                lpl_l1_lighting_mode_panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Right, Text = "Lighting Mode", TextAlign = ContentAlignment.MiddleCenter };
            // pageY is 0 here, so the label and the value share row 0; the post-increment on the
            // value moves pageY to 1 for the next panel.
            lpl_l1_lighting_mode_panel.Controls.Add(l, 0, pageY);
            // Read-only display of LIGHTING_1_MODE; the user cannot edit it and no handler is
            // attached. Its first text is LUX_SENSOR_DEFAULT_VALUE, as for several other display
            // boxes in this method.
            TextBox tb_l1_lighting_mode = new BackColorChangingTextBox
            {
                AutoSize = true,
                Anchor = AnchorStyles.Right,
                Name = "LIGHTING_1_MODE",
                Text = LUX_SENSOR_DEFAULT_VALUE,
                ReadOnly = true
            };
            lpl_l1_lighting_mode_panel.Controls.Add(tb_l1_lighting_mode, 1, pageY++);
            lpl_l1_lighting_mode_panel.SetColumnSpan(tb_l1_lighting_mode, 2);
            // The mode panel goes into row 0, column 0 of the page table; the button panel and the
            // network panel follow in rows 1 and 2.
            lpl_l1.Controls.Add(lpl_l1_lighting_mode_panel, 0, 0);

            TableLayoutPanel lpl_l1_lighting_digital_control_panel = new FocusableTableLayoutPanel()
            {
                Name = "LIGHTING_1_DIGITAL_CONTROLS",
                AutoSize = true,
                ColumnCount = 4
            };

            for (var i = 0; i < lpl_l1_lighting_digital_control_panel.ColumnCount; i++)
            {
                lpl_l1_lighting_digital_control_panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            lpl_l1_lighting_digital_control_panel.Padding = new Padding(10);
            lpl_l1_lighting_digital_control_panel.Location = new Point(0, 0);
            lpl_l1_lighting_digital_control_panel.RowCount = 20;

            for (var i = 0; i < lpl_l1_lighting_digital_control_panel.RowCount; i++)
            {
                lpl_l1_lighting_digital_control_panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Digital Lighting Control", Name = "DIGITAL_LIGHTING_CONTROL_1", TextAlign = ContentAlignment.MiddleCenter };
            // With pageY at 1 the heading takes row 1 and pageY becomes 2. The LED and both
            // buttons then share row 2, and the final post-increment leaves pageY at 3 when
            // Lighting 2 starts.
            lpl_l1_lighting_digital_control_panel.Controls.Add(l, 0, pageY++);
            // No handler is attached here; this LED has no input role on the page and only shows a
            // state through its name LIGHTING_1_CURRENT_STATUS_LED.
            LED currStatusLed = new LED()
            {
                Name = "LIGHTING_1_CURRENT_STATUS_LED",
                ColorOn = Color.LimeGreen,
                Anchor = AnchorStyles.None
            };
            lpl_l1_lighting_digital_control_panel.Controls.Add(currStatusLed, 0, pageY);
            Button btnLighting1On = new Button
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_1_LIGHTING_ON",
                Text = "Lighting 1 ON"
            };
            // ON and OFF both go through sendHighToDevice with DALI_1_COIL_REG_2; only the value
            // differs, 0x1 for ON and 0x2 for OFF. The same register also receives 0x0B to 0x0F
            // from the reset and discovery buttons, and bit 0 of it is toggled by the ON/OFF State
            // switch further down.
            btnLighting1On.Click += (s, e) => sendHighToDevice(true, "DALI_1_COIL_REG_2", 0x1);
            lpl_l1_lighting_digital_control_panel.Controls.Add(btnLighting1On, 1, pageY);
            Button btnLighting1Off = new Button
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_1_LIGHTING_OFF",
                Text = "Lighting 1 OFF"
            };
            btnLighting1Off.Click += (s, e) => sendHighToDevice(true, "DALI_1_COIL_REG_2", 0x2);
            lpl_l1_lighting_digital_control_panel.Controls.Add(btnLighting1Off, 2, pageY++);
            // The button panel takes row 1 of the page table.
            lpl_l1.Controls.Add(lpl_l1_lighting_digital_control_panel, 0, 1);

            // Third part of the page: a panel whose only child is the DALI 1 group box, which
            // spans two of its columns.
            TableLayoutPanel lpl_l1_dali1_panel = new FocusableTableLayoutPanel()
            {
                Name = "tlpLIGHTING_DOWN_1",
                AutoSize = true,
                ColumnCount = 3
            };

            for (var i = 0; i < lpl_l1_dali1_panel.ColumnCount; i++)
            {
                lpl_l1_dali1_panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            lpl_l1_dali1_panel.Padding = new Padding(10);
            lpl_l1_dali1_panel.Location = new Point(0, 0);
            lpl_l1_dali1_panel.RowCount = 20;

            for (var i = 0; i < lpl_l1_dali1_panel.RowCount; i++)
            {
                lpl_l1_dali1_panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // The group box frames the six-column tlp_lighting1 table, which holds every DALI 1
            // field from switch info through statistics.
            GroupBox gb_l1_dali1_network = new GroupBox
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Bottom,
                Name = "lighting1GroupBox",
                Text = "DALI 1 Network"
            };

            // Six columns are needed only by the ballast grid (address, actual level, setpoint,
            // minimum, maximum, blink); the other rows use columns 0 to 2 at most.
            TableLayoutPanel tlp_lighting1 = new FocusableTableLayoutPanel
            {
                Name = "tlpDali1Network",
                AutoSize = true,
                ColumnCount = 6
            };

            for (var i = 0; i < tlp_lighting1.ColumnCount; i++)
            {
                tlp_lighting1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            tlp_lighting1.Padding = new Padding(10);
            tlp_lighting1.Location = new Point(0, 0);
            tlp_lighting1.RowCount = 20;

            for (var i = 0; i < tlp_lighting1.RowCount; i++)
            {
                tlp_lighting1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // Y restarts at 0 for this table. Following the post-increments below, the sections
            // before the grid use rows 0 to 15, the ballast header lands on row 16, the ballasts
            // fill rows 17 to 32, and Y is 33 when the configuration block begins.
            Y = 0;
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Switch", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y++);
            // Section headings and blank spacer labels each take a full row, advance Y by one and
            // span columns 0 and 1 so they sit across the label and value columns.
            tlp_lighting1.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Switch Type", TextAlign = ContentAlignment.MiddleCenter };
            // Label-then-value pattern used throughout: the label goes to (0, Y) and the value to
            // (1, Y++), so both share one row and Y moves on only after the value is placed.
            tlp_lighting1.Controls.Add(l, 0, Y);
            // Switch type and switch control are display-only; ReadOnly stops edits and no handler
            // is attached.
            TextBox tb_dali1_switch_type = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_SWITCH_TYPE", Text = LUX_SENSOR_DEFAULT_VALUE, ReadOnly = true };
            tlp_lighting1.Controls.Add(tb_dali1_switch_type, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Switch Control", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            TextBox tb_dali1_on_off_control = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_SWITCH_CONTROL", Text = LUX_SENSOR_DEFAULT_VALUE, ReadOnly = true };
            tlp_lighting1.Controls.Add(tb_dali1_on_off_control, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_lighting1.Controls.Add(l, 0, Y++);
            tlp_lighting1.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballasts Discovery", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y++);
            tlp_lighting1.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Number Of Ballasts Discovered", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            // The discovery count and progress start at "0" and are read-only; they only show
            // values, while the buttons below start the actions.
            TextBox tb_dali1_number_of_ballasts_discovered = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_NUMBER_OF_BALLASTS_DISCOVERED", Text = "0", ReadOnly = true };
            tlp_lighting1.Controls.Add(tb_dali1_number_of_ballasts_discovered, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Discovery Progress", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            TextBox tb_dali1_discovery_progress = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_DISCOVERY_PROGRESS", Text = "0", ReadOnly = true };
            tlp_lighting1.Controls.Add(tb_dali1_discovery_progress, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Discovery New", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            Button btn_Dali1_discovery_new = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_1_DISCOVERY_NEW",
                Text = "Discovery New"
            };
            // Discovery New, Replace, Add and Delete Short Addresses each pass their own value to
            // sendHighToDevice for DALI_1_COIL_REG_2: 0x0C, 0x0D, 0x0E and 0x0F in that order.
            btn_Dali1_discovery_new.Click += (s, e) => sendHighToDevice(true, "DALI_1_COIL_REG_2", 0x0C);
            tlp_lighting1.Controls.Add(btn_Dali1_discovery_new, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Discovery Replace", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            Button btn_Dali1_discovery_replace = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_1_DISCOVERY_REPLACE",
                Text = "Discovery Replace"
            };
            btn_Dali1_discovery_replace.Click += (s, e) => sendHighToDevice(true, "DALI_1_COIL_REG_2", 0x0D);
            tlp_lighting1.Controls.Add(btn_Dali1_discovery_replace, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Discovery Add", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            Button btn_Dali1_discovery_add = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_1_DISCOVERY_ADD",
                Text = "Discovery Add"
            };
            btn_Dali1_discovery_add.Click += (s, e) => sendHighToDevice(true, "DALI_1_COIL_REG_2", 0x0E);
            tlp_lighting1.Controls.Add(btn_Dali1_discovery_add, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Delete Short Addresses", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            Button btn_Dali1_discovery_delete_short_address = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_1_DELETE_SHORT_ADDRESSES",
                Text = "Delete Short Addresses"
            };
            btn_Dali1_discovery_delete_short_address.Click += (s, e) => sendHighToDevice(true, "DALI_1_COIL_REG_2", 0x0F);
            tlp_lighting1.Controls.Add(btn_Dali1_discovery_delete_short_address, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            // Spacer row separating discovery from ballast control; it spans columns 0 and 1 like
            // the headings.
            tlp_lighting1.Controls.Add(l, 0, Y++);
            tlp_lighting1.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballasts Control", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y++);
            tlp_lighting1.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "ON/OFF State", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            // The LED sits in column 1 and the toggle in column 2 of the same row, so the
            // displayed state and the user switch appear side by side.
            LED dali1_btn_on_off_status_led = new LED()
            {
                Name = "DALI_1_ON_OFF_STATUS_LED",
                ColorOn = Color.LimeGreen,
                Anchor = AnchorStyles.None
            };
            tlp_lighting1.Controls.Add(dali1_btn_on_off_status_led, 1, Y);
            // A CheckBox drawn as a button serves as a two-state switch; Checked means ON. Its
            // caption starts as OFF, matching the unchecked start state.
            var btn_dali1_on_off_status = new CheckBox()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_1_ON_OFF_STATE",
                Appearance = Appearance.Button,
                Text = "OFF",
                TextAlign = ContentAlignment.MiddleCenter
            };
            // The caption is updated before the silentUpdate check, so the button text follows
            // Checked even when the change must not reach the register.
            btn_dali1_on_off_status.CheckedChanged += (a, b) =>
            {
                // this is a switch with two states, so update the text accordingly
                if ((a as CheckBox).Checked)
                {
                    (a as CheckBox).Text = "ON";
                }
                else
                {
                    (a as CheckBox).Text = "OFF";
                }

                // While silentUpdate is set the handler ends here, so DALI_1_COIL_REG_2 is neither
                // changed nor marked Changed by this switch.
                if (silentUpdate) return;

                var controls = GetControls().Controls;
                Reg regDigitalCoils2 = registers["DALI_1_COIL_REG_2"];
                // The register value is turned into text and parsed back to an int, so it works
                // for any value whose text form is a whole number; other text would make
                // Convert.ToInt32 throw.
                int digitalOutputsType = Convert.ToInt32(regDigitalCoils2.value.ToString());
                // Bit 0 runs opposite to the switch: checking clears bit 0 and unchecking sets it,
                // and the other bits stay as they are. Example: value 5 (binary 101) becomes 4
                // when checked, and 4 becomes 5 again when unchecked.
                if ((a as CheckBox).Checked)
                {
                    digitalOutputsType &= ~0x1;
                }
                else
                {
                    digitalOutputsType |= 0x1;
                }
                // update register
                regDigitalCoils2.value = digitalOutputsType;
                // Setting status Changed and reassigning the entry under the same key is what
                // stores the edit in registers; every register handler in this method ends with
                // the same two steps.
                regDigitalCoils2.status = RegisterStatus.Changed;
                registers["DALI_1_COIL_REG_2"] = regDigitalCoils2;
            };
            tlp_lighting1.Controls.Add(btn_dali1_on_off_status, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Dimming State", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            // Editable DALI_1_BROADCAST_SETPOINT box; the [0-254] label placed beside it is
            // display text only, and no range check is done in this method.
            TextBox tb_dali1_on_off_value = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_BROADCAST_SETPOINT", Text = "0", };
            // textBoxEnter and textBoxLeave are the shared handlers for numeric fields. Every
            // editable textbox here uses them, except that the LLC gain fields use
            // floatTextBoxLeave on leave and the baud rate and response delay boxes have their own
            // handlers.
            tb_dali1_on_off_value.Enter += textBoxEnter;
            tb_dali1_on_off_value.Leave += textBoxLeave;
            tlp_lighting1.Controls.Add(tb_dali1_on_off_value, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 2, Y++);


            // The table is put into the group box here, midway through filling it; rows added
            // later still show, since the group box holds the same table object that keeps
            // receiving controls.
            gb_l1_dali1_network.Controls.Add(tlp_lighting1);
            // Offsets the table from the group box's top-left corner so it does not start at the
            // frame edge.
            tlp_lighting1.Location = new Point(10, 15);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_lighting1.Controls.Add(l, 0, Y++);
            tlp_lighting1.SetColumnSpan(l, 2);
            // With Y at 16 this header row names the six grid columns; Y is not incremented here
            // because the ballast rows are placed relative to it.
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballast Address", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Actual Level [0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Setpoint [0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 2, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Minimum [0-253]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 3, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Maximum [1-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 4, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Blink", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 5, Y);

            // Sixteen ballast rows, addresses 0 to 15, placed at Y + 1 + i so they start right
            // under the header; Y itself stays at 16 inside the loop. Each row's controls are
            // named DALI_1_BALLAST_{i}_STATUS, _SETPOINT, _MINIMUM, _MAXIMUM and _BLINK.
            for (int i = 0; i <= 15; ++i)
            {
                l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = i.ToString(), TextAlign = ContentAlignment.MiddleCenter };
                tlp_lighting1.Controls.Add(l, 0, Y + 1 + i);

                // The actual level is read-only; setpoint, minimum and maximum are editable and go
                // through the shared textbox handlers.
                var ballastStatus = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_1_BALLAST_{0}_STATUS", i), Text = "0", ReadOnly = true };
                tlp_lighting1.Controls.Add(ballastStatus, 1, Y + 1 + i);

                var ballastSetpoint = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_1_BALLAST_{0}_SETPOINT", i), Text = "0" };
                ballastSetpoint.Enter += textBoxEnter;
                ballastSetpoint.Leave += textBoxLeave;
                tlp_lighting1.Controls.Add(ballastSetpoint, 2, Y + 1 + i);

                var ballastMinimum = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_1_BALLAST_{0}_MINIMUM", i), Text = "0" };
                ballastMinimum.Enter += textBoxEnter;
                ballastMinimum.Leave += textBoxLeave;
                tlp_lighting1.Controls.Add(ballastMinimum, 3, Y + 1 + i);

                var ballastMaximum = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_1_BALLAST_{0}_MAXIMUM", i), Text = "0" };
                ballastMaximum.Enter += textBoxEnter;
                ballastMaximum.Leave += textBoxLeave;
                tlp_lighting1.Controls.Add(ballastMaximum, 4, Y + 1 + i);

                // One blink ComboBox per ballast, but all sixteen write the single register
                // DALI_1_BALLAST_BLINK, one bit per ballast address.
                var blink = new ComboBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_1_BALLAST_{0}_BLINK", i) };
                blink.Items.AddRange(new object[] { "OFF", "ON" });
                // SelectedIndex is set to 0 before the handlers are attached, so creating the row
                // does not mark the register Changed.
                blink.SelectedIndex = 0;

                // Entering any of the sixteen blink boxes blocks the whole DALI_1_BALLAST_BLINK
                // register, since they all share it.
                blink.Enter += (s, e) =>
                    {
                        var reg = registers["DALI_1_BALLAST_BLINK"];
                        reg.status = RegisterStatus.Blocked;
                        registers["DALI_1_BALLAST_BLINK"] = reg;
                    };

                blink.SelectedIndexChanged += (s, e) =>
                    {
                        if (silentUpdate) return;

                        var name = (s as ComboBox).Name;
                        // The ballast address comes from the control name, because a lambda in a
                        // C# for loop captures the single loop variable, which would read 16 once
                        // the loop ends. "DALI_1_BALLAST_" is 15 characters and "_BLINK" is 6, so
                        // Length - 21 is the digit count. Example: "DALI_1_BALLAST_12_BLINK" has
                        // length 23, giving Substring(15, 2) = "12".
                        var index = Convert.ToInt32(name.Substring(15, name.Length - 21));
                        var reg = registers["DALI_1_BALLAST_BLINK"];

                        int blinkVal = Convert.ToInt32(reg.value.ToString());

                        if ((s as ComboBox).SelectedIndex != 0)
                        {
                            // Any choice other than OFF (index 0) sets the ballast's bit and OFF
                            // clears it; other ballasts' bits stay as they are. Example: value 0
                            // with ballast 3 set to ON becomes 8 (1 << 3), and setting ballast 3
                            // back to OFF returns it to 0.
                            blinkVal |= 0x1 << index;
                        }
                        else
                        {
                            blinkVal &= ~(0x1 << index);
                        }

                        reg.status = RegisterStatus.Changed;
                        reg.value = blinkVal;

                        registers["DALI_1_BALLAST_BLINK"] = reg;
                    };

                // Marking the wheel event handled stops the mouse wheel from changing the
                // selection while the user scrolls the page over a blink box, which would
                // otherwise rewrite the register.
                blink.MouseWheel += (s, e) => (e as HandledMouseEventArgs).Handled = true;

                tlp_lighting1.Controls.Add(blink, 5, Y + 1 + i);
            }

            // Skips the header row and the 16 ballast rows; with Y at 16 before the grid, Y
            // becomes 33.
            Y += 1 + 16;

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_lighting1.Controls.Add(l, 0, Y++);
            tlp_lighting1.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballasts Configurations", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y++);
            tlp_lighting1.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Fade Rate", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            // Fade rate, fade time, power on level and system failure level are plain editable
            // fields; their range labels ([1-15], [0-15], [0-254]) are text only.
            TextBox tb_dali1_fade_rate = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_FADE_RATE", Text = "0" };
            tb_dali1_fade_rate.Enter += textBoxEnter;
            tb_dali1_fade_rate.Leave += textBoxLeave;
            tlp_lighting1.Controls.Add(tb_dali1_fade_rate, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[1-15]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Fade Time", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            TextBox tb_dali1_fade_time = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_FADE_TIME", Text = "0" };
            tb_dali1_fade_time.Enter += textBoxEnter;
            tb_dali1_fade_time.Leave += textBoxLeave;
            tlp_lighting1.Controls.Add(tb_dali1_fade_time, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[0-15]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Power On Level", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            TextBox tb_dali1_power_on_level = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_POWER_ON_LEVEL", Text = "0" };
            tb_dali1_power_on_level.Enter += textBoxEnter;
            tb_dali1_power_on_level.Leave += textBoxLeave;
            tlp_lighting1.Controls.Add(tb_dali1_power_on_level, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "System Failure Level", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            TextBox tb_dali1_system_failure = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_SYSTEM_FAILURE_LEVEL", Text = "0" };
            tb_dali1_system_failure.Enter += textBoxEnter;
            tb_dali1_system_failure.Leave += textBoxLeave;
            tlp_lighting1.Controls.Add(tb_dali1_system_failure, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballasts Reset", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            Button btn_Dali1_ballast_reset = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_1_BALLASTS_RESET",
                Text = "Ballasts Reset"
            };
            // Ballasts Reset sends 0x0B to the same DALI_1_COIL_REG_2 register used by the ON/OFF
            // and discovery buttons.
            btn_Dali1_ballast_reset.Click += (s, e) => sendHighToDevice(true, "DALI_1_COIL_REG_2", 0x0B);
            tlp_lighting1.Controls.Add(btn_Dali1_ballast_reset, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_lighting1.Controls.Add(l, 0, Y++);
            tlp_lighting1.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Statistics", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y++);
            tlp_lighting1.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Received Frames", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            // The three frame counters are read-only and have no handlers; they only display
            // values.
            TextBox tb_dali1_received_frames = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_RECEIVED_FRAMES", Text = "0", ReadOnly = true };
            tlp_lighting1.Controls.Add(tb_dali1_received_frames, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Error Frames", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            TextBox tb_dali1_error_frames = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_ERORR_FRAMES", Text = "0", ReadOnly = true };
            tlp_lighting1.Controls.Add(tb_dali1_error_frames, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Transmitted Frames", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting1.Controls.Add(l, 0, Y);
            TextBox tb_dali1_transmitted_frames = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_1_TRANSMITTED_FRAMES", Text = "0", ReadOnly = true };
            tlp_lighting1.Controls.Add(tb_dali1_transmitted_frames, 1, Y++);

            // The network group goes into its panel, the panel into row 2 of the page table, and
            // the page table into the tab; until now nothing of DALI 1 was attached to the tab
            // page.
            lpl_l1_dali1_panel.Controls.Add(gb_l1_dali1_network);
            lpl_l1_dali1_panel.SetColumnSpan(gb_l1_dali1_network, 2);

            lpl_l1.Controls.Add(lpl_l1_dali1_panel, 0, 2);
            tp_l1.Controls.Add(lpl_l1);
            #endregion

            #region Lighting 2
            // Lighting 2 builds the same layout as Lighting 1, with DALI_2 in every register and
            // control name, so layout or handler edits on either page have a twin on the other.
            TabPage tp_l2 = new FocusableTabPage() { Name = "tpLIGHTING2", Text = "Lighting 2", AutoScroll = true };
            tc.TabPages.Add(tp_l2);

            // Outer table for Lighting 2, laid out like the Lighting 1 page: mode panel, button
            // panel, network panel in rows 0 to 2.
            TableLayoutPanel lpl_l2 = new FocusableTableLayoutPanel()
            {
                Name = "tlpLIGHTING2",
                AutoSize = true,
                ColumnCount = 3
            };

            for (var i = 0; i < lpl_l2.ColumnCount; i++)
            {
                lpl_l2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            lpl_l2.Padding = new Padding(10);
            lpl_l2.Location = new Point(0, 0);
            lpl_l2.RowCount = 20;

            for (var i = 0; i < lpl_l2.RowCount; i++)
            {
                lpl_l2.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            TableLayoutPanel lpl_l2_lighting_mode_panel = new FocusableTableLayoutPanel()
            {
                Name = "tlpLIGHTING_UP_SMALL2",
                AutoSize = true,
                ColumnCount = 3
            };

            for (var i = 0; i < lpl_l2_lighting_mode_panel.ColumnCount; i++)
            {
                lpl_l2_lighting_mode_panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            lpl_l2_lighting_mode_panel.Padding = new Padding(10);
            lpl_l2_lighting_mode_panel.Location = new Point(0, 0);
            lpl_l2_lighting_mode_panel.RowCount = 20;

            for (var i = 0; i < lpl_l2_lighting_mode_panel.RowCount; i++)
            {
                lpl_l2_lighting_mode_panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Right, Text = "Lighting Mode", TextAlign = ContentAlignment.MiddleCenter };
            // pageY is 3 here, so the label and value sit in row 3 of this small table, and pageY
            // becomes 4.
            lpl_l2_lighting_mode_panel.Controls.Add(l, 0, pageY);
            TextBox tb_lighting_mode = new BackColorChangingTextBox
            {
                AutoSize = true,
                Anchor = AnchorStyles.Right,
                Name = "LIGHTING_2_MODE",
                Text = LUX_SENSOR_DEFAULT_VALUE,
                ReadOnly = true
            };
            lpl_l2_lighting_mode_panel.Controls.Add(tb_lighting_mode, 1, pageY++);
            lpl_l2_lighting_mode_panel.SetColumnSpan(tb_lighting_mode, 2);
            lpl_l2.Controls.Add(lpl_l2_lighting_mode_panel, 0, 0);

            TableLayoutPanel lpl_l2_lighting_digital_control_panel = new FocusableTableLayoutPanel()
            {
                Name = "LIGHTING_2_DIGITAL_CONTROLS",
                AutoSize = true,
                ColumnCount = 4
            };

            for (var i = 0; i < lpl_l2_lighting_digital_control_panel.ColumnCount; i++)
            {
                lpl_l2_lighting_digital_control_panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            lpl_l2_lighting_digital_control_panel.Padding = new Padding(10);
            lpl_l2_lighting_digital_control_panel.Location = new Point(0, 0);
            lpl_l2_lighting_digital_control_panel.RowCount = 20;

            for (var i = 0; i < lpl_l2_lighting_digital_control_panel.RowCount; i++)
            {
                lpl_l2_lighting_digital_control_panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Digital Lighting Control", Name = "DIGITAL_LIGHTING_CONTROL_2", TextAlign = ContentAlignment.MiddleCenter };
            // Heading at row 4, then the LED and both buttons at row 5; pageY ends at 6, the value
            // the PIR tab starts from.
            lpl_l2_lighting_digital_control_panel.Controls.Add(l, 0, pageY++);
            var currStatusLed2 = new LED()
            {
                Name = "LIGHTING_2_CURRENT_STATUS_LED",
                ColorOn = Color.LimeGreen,
                Anchor = AnchorStyles.None
            };
            lpl_l2_lighting_digital_control_panel.Controls.Add(currStatusLed2, 0, pageY);
            Button b2 = new Button
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_2_LIGHTING_ON",
                Text = "Lighting 2 ON"
            };
            // Same codes as on Lighting 1, 0x1 for ON and 0x2 for OFF, sent to DALI_2_COIL_REG_2.
            b2.Click += (s, e) => sendHighToDevice(true, "DALI_2_COIL_REG_2", 0x1);
            lpl_l2_lighting_digital_control_panel.Controls.Add(b2, 1, pageY);
            Button c2 = new Button
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_2_LIGHTING_OFF",
                Text = "Lighting 2 OFF"
            };
            c2.Click += (s, e) => sendHighToDevice(true, "DALI_2_COIL_REG_2", 0x2);
            lpl_l2_lighting_digital_control_panel.Controls.Add(c2, 2, pageY++);
            lpl_l2.Controls.Add(lpl_l2_lighting_digital_control_panel, 0, 1);

            // Panel for the DALI 2 network group, the counterpart of the DALI 1 panel.
            TableLayoutPanel lpl_l2_dali2_panel = new FocusableTableLayoutPanel()
            {
                Name = "tlpLIGHTING_DOWN_2",
                AutoSize = true,
                ColumnCount = 3
            };

            for (var i = 0; i < lpl_l2_dali2_panel.ColumnCount; i++)
            {
                lpl_l2_dali2_panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            lpl_l2_dali2_panel.Padding = new Padding(10);
            lpl_l2_dali2_panel.Location = new Point(0, 0);
            lpl_l2_dali2_panel.RowCount = 20;

            for (var i = 0; i < lpl_l2_dali2_panel.RowCount; i++)
            {
                lpl_l2_dali2_panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            GroupBox gb_l2_dali2_network = new GroupBox
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Bottom,
                Name = "lighting2GroupBox",
                Text = "DALI 2 Network"
            };

            TableLayoutPanel tlp_lighting2 = new FocusableTableLayoutPanel
            {
                Name = "tlpDali2Network",
                AutoSize = true,
                ColumnCount = 6
            };

            for (var i = 0; i < tlp_lighting2.ColumnCount; i++)
            {
                tlp_lighting2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            tlp_lighting2.Padding = new Padding(10);
            tlp_lighting2.Location = new Point(0, 0);
            tlp_lighting2.RowCount = 20;

            for (var i = 0; i < tlp_lighting2.RowCount; i++)
            {
                tlp_lighting2.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // Y restarts at 0, which yields the same rows as DALI 1: header at 16, ballasts at 17
            // to 32, Y at 33 afterwards.
            Y = 0;
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Switch", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Switch Type", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_switch_type = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_SWITCH_TYPE", Text = LUX_SENSOR_DEFAULT_VALUE, ReadOnly = true };
            tlp_lighting2.Controls.Add(tb_dali2_switch_type, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Switch Control", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_on_off_control = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_SWITCH_CONTROL", Text = LUX_SENSOR_DEFAULT_VALUE, ReadOnly = true };
            tlp_lighting2.Controls.Add(tb_dali2_on_off_control, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballasts Discovery", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Number Of Ballasts Discovered", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_number_of_ballasts_discovered = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_NUMBER_OF_BALLASTS_DISCOVERED", Text = "0", ReadOnly = true };
            tlp_lighting2.Controls.Add(tb_dali2_number_of_ballasts_discovered, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Discovery Progress", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_discovery_progress = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_DISCOVERY_PROGRESS", Text = "0", ReadOnly = true };
            tlp_lighting2.Controls.Add(tb_dali2_discovery_progress, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Discovery New", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            Button btn_Dali2_discovery_new = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_2_DISCOVERY_NEW",
                Text = "Discovery New"
            };
            // Discovery and addressing codes match DALI 1 (0x0C to 0x0F) but go to
            // DALI_2_COIL_REG_2.
            btn_Dali2_discovery_new.Click += (s, e) => sendHighToDevice(true, "DALI_2_COIL_REG_2", 0x0C);
            tlp_lighting2.Controls.Add(btn_Dali2_discovery_new, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Discovery Replace", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            Button btn_Dali2_discovery_replace = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_2_DISCOVERY_REPLACE",
                Text = "Discovery Replace"
            };
            btn_Dali2_discovery_replace.Click += (s, e) => sendHighToDevice(true, "DALI_2_COIL_REG_2", 0x0D);
            tlp_lighting2.Controls.Add(btn_Dali2_discovery_replace, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Discovery Add", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            Button btn_Dali2_discovery_add = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_2_DISCOVERY_ADD",
                Text = "Discovery Add"
            };
            btn_Dali2_discovery_add.Click += (s, e) => sendHighToDevice(true, "DALI_2_COIL_REG_2", 0x0E);
            tlp_lighting2.Controls.Add(btn_Dali2_discovery_add, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Delete Short Addresses", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            Button btn_Dali2_discovery_delete_short_address = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_2_DELETE_SHORT_ADDRESSES",
                Text = "Delete Short Addresses"
            };
            btn_Dali2_discovery_delete_short_address.Click += (s, e) => sendHighToDevice(true, "DALI_2_COIL_REG_2", 0x0F);
            tlp_lighting2.Controls.Add(btn_Dali2_discovery_delete_short_address, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballasts Control", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "ON/OFF State", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            LED b_dali2_on_off_status_led = new LED()
            {
                Name = "DALI_2_ON_OFF_STATUS_LED",
                ColorOn = Color.LimeGreen,
                Anchor = AnchorStyles.None
            };
            tlp_lighting2.Controls.Add(b_dali2_on_off_status_led, 1, Y);
            var btn_dali2_on_off_status = new CheckBox()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_2_ON_OFF_STATE",
                Appearance = Appearance.Button,
                Text = "OFF",
                TextAlign = ContentAlignment.MiddleCenter
            };
            // Same switch logic as DALI 1: the caption follows Checked first, then the register is
            // updated only when silentUpdate is off.
            btn_dali2_on_off_status.CheckedChanged += (a, b) =>
            {
                // this is a switch with two states, so update the text accordingly
                if ((a as CheckBox).Checked)
                {
                    (a as CheckBox).Text = "ON";
                }
                else
                {
                    (a as CheckBox).Text = "OFF";
                }

                if (silentUpdate) return;

                var controls = GetControls().Controls;
                Reg regDigitalCoils2 = registers["DALI_2_COIL_REG_2"];
                int digitalOutputsType = Convert.ToInt32(regDigitalCoils2.value.ToString());
                // Checked clears bit 0 of DALI_2_COIL_REG_2 and unchecked sets it; e.g. 3 becomes
                // 2 when checked.
                if ((a as CheckBox).Checked)
                {
                    digitalOutputsType &= ~0x1;
                }
                else
                {
                    digitalOutputsType |= 0x1;
                }
                // update register
                regDigitalCoils2.value = digitalOutputsType;
                regDigitalCoils2.status = RegisterStatus.Changed;
                registers["DALI_2_COIL_REG_2"] = regDigitalCoils2;
            };
            tlp_lighting2.Controls.Add(btn_dali2_on_off_status, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Dimming State", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_on_off_value = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_BROADCAST_SETPOINT", Text = "0", };
            tb_dali2_on_off_value.Enter += textBoxEnter;
            tb_dali2_on_off_value.Leave += textBoxLeave;
            tlp_lighting2.Controls.Add(tb_dali2_on_off_value, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 2, Y++);
            // tlp_lighting2 is attached to its group box at the same point in the build as the
            // DALI 1 table, with the same (10, 15) offset.
            gb_l2_dali2_network.Controls.Add(tlp_lighting2);
            tlp_lighting2.Location = new Point(10, 15);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballast Address", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Actual Level [0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Setpoint [0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 2, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Minimum [0-253]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 3, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Maximum [1-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 4, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Blink", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 5, Y);

            // Sixteen DALI 2 ballast rows at Y + 1 + i, named DALI_2_BALLAST_{i}_...; Y stays at
            // 16 during the loop.
            for (int i = 0; i <= 15; ++i)
            {
                l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = i.ToString(), TextAlign = ContentAlignment.MiddleCenter };
                tlp_lighting2.Controls.Add(l, 0, Y + 1 + i);

                var ballastStatus = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_2_BALLAST_{0}_STATUS", i), Text = "0", ReadOnly = true };
                tlp_lighting2.Controls.Add(ballastStatus, 1, Y + 1 + i);

                var ballastSetpoint = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_2_BALLAST_{0}_SETPOINT", i), Text = "0" };
                ballastSetpoint.Enter += textBoxEnter;
                ballastSetpoint.Leave += textBoxLeave;
                tlp_lighting2.Controls.Add(ballastSetpoint, 2, Y + 1 + i);

                var ballastMinimum = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_2_BALLAST_{0}_MINIMUM", i), Text = "0" };
                ballastMinimum.Enter += textBoxEnter;
                ballastMinimum.Leave += textBoxLeave;
                tlp_lighting2.Controls.Add(ballastMinimum, 3, Y + 1 + i);

                var ballastMaximum = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_2_BALLAST_{0}_MAXIMUM", i), Text = "0" };
                ballastMaximum.Enter += textBoxEnter;
                ballastMaximum.Leave += textBoxLeave;
                tlp_lighting2.Controls.Add(ballastMaximum, 4, Y + 1 + i);

                var blink = new ComboBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DALI_2_BALLAST_{0}_BLINK", i) };
                blink.Items.AddRange(new object[] { "OFF", "ON" });
                blink.SelectedIndex = 0;

                // Any DALI 2 blink box blocks the shared DALI_2_BALLAST_BLINK register on entry.
                blink.Enter += (s, e) =>
                    {
                        var reg = registers["DALI_2_BALLAST_BLINK"];
                        reg.status = RegisterStatus.Blocked;
                        registers["DALI_2_BALLAST_BLINK"] = reg;
                    };

                blink.SelectedIndexChanged += (s, e) =>
                    {
                        if (silentUpdate) return;

                        var name = (s as ComboBox).Name;
                        // "DALI_2_BALLAST_" is also 15 characters, so the same offsets apply; e.g.
                        // "DALI_2_BALLAST_7_BLINK" has length 22 and gives Substring(15, 1) = "7".
                        var index = Convert.ToInt32(name.Substring(15, name.Length - 21));
                        var reg = registers["DALI_2_BALLAST_BLINK"];

                        int blinkVal = Convert.ToInt32(reg.value);

                        if ((s as ComboBox).SelectedIndex != 0)
                        {
                            // Sets the ballast's bit for ON, clears it for OFF. Example: value
                            // 0x0001 with ballast 4 set to ON becomes 0x0011.
                            blinkVal |= 0x1 << index;
                        }
                        else
                        {
                            blinkVal &= ~(0x1 << index);
                        }

                        reg.status = RegisterStatus.Changed;
                        reg.value = blinkVal;

                        registers["DALI_2_BALLAST_BLINK"] = reg;
                    };

                // Wheel input is swallowed here too, so scrolling over a blink box leaves its
                // selection alone.
                blink.MouseWheel += (s, e) => (e as HandledMouseEventArgs).Handled = true;
                tlp_lighting2.Controls.Add(blink, 5, Y + 1 + i);
            }

            // Y moves from 16 to 33, past the header and the sixteen ballast rows.
            Y += 1 + 16;

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballasts Configurations", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Fade Rate", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_fade_rate = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_FADE_RATE", Text = "0" };
            tb_dali2_fade_rate.Enter += textBoxEnter;
            tb_dali2_fade_rate.Leave += textBoxLeave;
            tlp_lighting2.Controls.Add(tb_dali2_fade_rate, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[1-15]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Fade Time", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_fade_time = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_FADE_TIME", Text = "0" };
            tb_dali2_fade_time.Enter += textBoxEnter;
            tb_dali2_fade_time.Leave += textBoxLeave;
            tlp_lighting2.Controls.Add(tb_dali2_fade_time, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[0-15]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Power On Level", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_power_on_level = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_POWER_ON_LEVEL", Text = "0" };
            tb_dali2_power_on_level.Enter += textBoxEnter;
            tb_dali2_power_on_level.Leave += textBoxLeave;
            tlp_lighting2.Controls.Add(tb_dali2_power_on_level, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "System Failure Level", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_system_failure = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_SYSTEM_FAILURE_LEVEL", Text = "0" };
            tb_dali2_system_failure.Enter += textBoxEnter;
            tb_dali2_system_failure.Leave += textBoxLeave;
            tlp_lighting2.Controls.Add(tb_dali2_system_failure, 1, Y);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "[0-254]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 2, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Ballasts Reset", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);

            Button btn_Dali2_ballast_reset = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                Name = "DALI_2_BALLASTS_RESET",
                Text = "Ballasts Reset"
            };
            // DALI 2 reset uses code 0x0B on DALI_2_COIL_REG_2.
            btn_Dali2_ballast_reset.Click += (s, e) => sendHighToDevice(true, "DALI_2_COIL_REG_2", 0x0B);
            tlp_lighting2.Controls.Add(btn_Dali2_ballast_reset, 1, Y++);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Statistics", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y++);
            tlp_lighting2.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Received Frames", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_received_frames = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_RECEIVED_FRAMES", Text = "0", ReadOnly = true };
            tlp_lighting2.Controls.Add(tb_dali2_received_frames, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Error Frames", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_error_frames = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_ERORR_FRAMES", Text = "0", ReadOnly = true };
            tlp_lighting2.Controls.Add(tb_dali2_error_frames, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Transmitted Frames", TextAlign = ContentAlignment.MiddleCenter };
            tlp_lighting2.Controls.Add(l, 0, Y);
            TextBox tb_dali2_transmitted_frames = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "DALI_2_TRANSMITTED_FRAMES", Text = "0", ReadOnly = true };
            tlp_lighting2.Controls.Add(tb_dali2_transmitted_frames, 1, Y++);

            // As for DALI 1, the group, its panel and the page table are attached only after every
            // row exists.
            lpl_l2_dali2_panel.Controls.Add(gb_l2_dali2_network);
            lpl_l2_dali2_panel.SetColumnSpan(gb_l2_dali2_network, 2);

            lpl_l2.Controls.Add(lpl_l2_dali2_panel, 0, 2);
            tp_l2.Controls.Add(lpl_l2);
            #endregion

            #region LLC Page
            // The LLC page nests tables: tlpMain holds the gbLLC group box, whose tlpMainLLC
            // stacks the zone-count row above the per-zone grid.
            TabPage tpLLC = new FocusableTabPage { Name = "tpLLC", Text = "LLC", AutoScroll = true };
            tc.TabPages.Add(tpLLC);
            TableLayoutPanel tlpMain = new TableLayoutPanel();
            tlpMain.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            tlpMain.AutoSize = true;
            tlpMain.Padding = new Padding(20);
            tlpMain.ColumnCount = 1;
            tlpMain.RowCount = 1;
            tpLLC.Controls.Add(tlpMain);
            GroupBox gbLLC = new GroupBox();
            gbLLC.AutoSize = true;
            gbLLC.Name = "gbLLC";
            gbLLC.Text = "LLC Config";
            gbLLC.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            gbLLC.Dock = DockStyle.Fill;
            tlpMain.Controls.Add(gbLLC);
            TableLayoutPanel tlpMainLLC = new FocusableTableLayoutPanel();
            tlpMainLLC.Name = "tlpLLC";
            tlpMainLLC.AutoSize = true;
            tlpMainLLC.ColumnCount = 1;
            tlpMainLLC.RowCount = 2;
            // Places the inner table inside the group box, offset from its corner.
            tlpMainLLC.Location = new Point(10, 25);
            gbLLC.Controls.Add(tlpMainLLC);

            // Holds only the zone-count label and selector.
            TableLayoutPanel tlpZoneCount = new TableLayoutPanel();
            tlpZoneCount.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            tlpZoneCount.AutoSize = true;
            tlpZoneCount.ColumnCount = 3;
            tlpMainLLC.Controls.Add(tlpZoneCount);

            // Per-zone grid: column 0 names the zone, columns 1 to 5 hold setpoint, Kp, Ki, Kd and
            // offset.
            var tlpMainLLCConfig = new TableLayoutPanel();
            tlpMainLLCConfig.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            tlpMainLLCConfig.AutoSize = true;
            tlpMainLLCConfig.ColumnCount = 6;
            tlpMainLLC.Controls.Add(tlpMainLLCConfig);
            l = new Label();
            l.Name = "lbLLCZoneCount";
            l.Text = "LLC Zone Count";
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleLeft;
            l.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            tlpZoneCount.Controls.Add(l, 0, 0);
            // Offers zone counts 1 and 2 and starts on "2" (index 1); the handler below stores
            // SelectedIndex + 1, so the stored number equals the text shown.
            var cbLLCZoneCountSelector = new ComboBox();
            cbLLCZoneCountSelector.Name = "LLC_ZONE_COUNT";
            cbLLCZoneCountSelector.Items.AddRange(new object[] { "1", "2" });
            cbLLCZoneCountSelector.SelectedIndex = 1;
            // Width is DropDownWidth's result for this box plus the system vertical scroll-bar
            // width.
            cbLLCZoneCountSelector.Width = (SystemInformation.VerticalScrollBarWidth + DropDownWidth(cbLLCZoneCountSelector));
            // Entering the box blocks the register named like the control, LLC_ZONE_COUNT, so that
            // name must be a key in registers.
            cbLLCZoneCountSelector.Enter += (s, e) =>
            {
                Reg reg = registers[(s as ComboBox).Name];
                reg.status = RegisterStatus.Blocked;
                registers[(s as ComboBox).Name] = reg;
            };
            cbLLCZoneCountSelector.SelectedIndexChanged += (s, e) =>
            {
                // While silentUpdate is set, a selection change does not reach the register.
                if (silentUpdate) return;
                Reg reg = registers[(s as ComboBox).Name];
                reg.status = RegisterStatus.Changed;
                // Example: choosing "1" (index 0) stores 1 and choosing "2" (index 1) stores 2.
                reg.value = (s as ComboBox).SelectedIndex + 1;
                registers[(s as ComboBox).Name] = reg;
            };
            tlpZoneCount.Controls.Add(cbLLCZoneCountSelector, 1, 0);
            l = new Label();
            l.Text = "Setpoint [0-60000 lx]";
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleLeft;
            l.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            // Header labels start at column 1, since column 0 of each row below holds the zone
            // name.
            tlpMainLLCConfig.Controls.Add(l, 1, 0);
            l = new Label();
            l.Text = "Kp";
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleLeft;
            l.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            tlpMainLLCConfig.Controls.Add(l, 2, 0);
            l = new Label();
            l.Text = "Ki";
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleLeft;
            l.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            tlpMainLLCConfig.Controls.Add(l, 3, 0);
            l = new Label();
            l.Text = "Kd";
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleLeft;
            l.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            tlpMainLLCConfig.Controls.Add(l, 4, 0);
            l = new Label();
            l.Text = "Offset [-254-254]";
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleLeft;
            l.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            tlpMainLLCConfig.Controls.Add(l, 5, 0);

            // One row per zone at row i + 1, below the header, for all MAX_LLC_ZONE_COUNT zones
            // whatever count is selected. Names use the 1-based zone number; e.g. the first row
            // holds LLC_SETPOINT_ZONE_1, LLC_KP_ZONE_1, LLC_KI_ZONE_1 and LLC_KD_ZONE_1.
            for (var i = 0; i < MAX_LLC_ZONE_COUNT; i++)
            {
                l = new Label();
                l.Text = string.Format("Zone {0}", i + 1);
                l.AutoSize = true;
                l.TextAlign = ContentAlignment.MiddleLeft;
                l.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
                tlpMainLLCConfig.Controls.Add(l, 0, i + 1);
                var tb2 = new BackColorChangingTextBox();
                tb2.AutoSize = true;
                tb2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;
                tb2.Name = string.Format("LLC_SETPOINT_ZONE_{0}", i + 1);
                tb2.Text = "0";
                tb2.Enter += textBoxEnter;
                tb2.Leave += textBoxLeave;
                tlpMainLLCConfig.Controls.Add(tb2, 1, i + 1);
                tb2 = new BackColorChangingTextBox();
                tb2.AutoSize = true;
                tb2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;
                tb2.Name = string.Format("LLC_KP_ZONE_{0}", i + 1);
                tb2.Text = "0";
                tb2.Enter += textBoxEnter;
                // The Kp, Ki and Kd boxes leave through floatTextBoxLeave, while the setpoint and
                // offset boxes use textBoxLeave; all of them enter through textBoxEnter.
                tb2.Leave += floatTextBoxLeave;
                tlpMainLLCConfig.Controls.Add(tb2, 2, i + 1);
                tb2 = new BackColorChangingTextBox();
                tb2.AutoSize = true;
                tb2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;
                tb2.Name = string.Format("LLC_KI_ZONE_{0}", i + 1);
                tb2.Text = "0";
                tb2.Enter += textBoxEnter;
                tb2.Leave += floatTextBoxLeave;
                tlpMainLLCConfig.Controls.Add(tb2, 3, i + 1);
                tb2 = new BackColorChangingTextBox();
                tb2.AutoSize = true;
                tb2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;
                tb2.Name = string.Format("LLC_KD_ZONE_{0}", i + 1);
                tb2.Text = "0";
                tb2.Enter += textBoxEnter;
                tb2.Leave += floatTextBoxLeave;
                tlpMainLLCConfig.Controls.Add(tb2, 4, i + 1);
                // Only zones after the first get an offset box, so zone 1 leaves column 5 empty
                // and no LLC_OFFSET_ZONE_1 control exists.
                if (i > 0)
                {
                    tb2 = new BackColorChangingTextBox();
                    tb2.AutoSize = true;
                    tb2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;
                    tb2.Name = string.Format("LLC_OFFSET_ZONE_{0}", i + 1);
                    tb2.Text = "0";
                    tb2.Enter += textBoxEnter;
                    tb2.Leave += textBoxLeave;
                    tlpMainLLCConfig.Controls.Add(tb2, 5, i + 1);
                }
            }
            #endregion

            #region PIR Sensors
            // Unlike the lighting pages, this page has no AutoScroll.
            TabPage tpSI = new FocusableTabPage() { Name = "tpSI", Text = "PIR Sensors" };
            tc.TabPages.Add(tpSI);

            // Ten columns are declared; the header texts below fill columns 0 to 8.
            TableLayoutPanel tlp_si = new FocusableTableLayoutPanel()
            {
                Name = "tlpSI",
                AutoSize = true,
                ColumnCount = 10
            };

            for (var i = 0; i < tlp_si.ColumnCount; i++)
            {
                tlp_si.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            tlp_si.Padding = new Padding(10);
            tlp_si.Location = new Point(0, 0);
            tlp_si.RowCount = 20;

            for (var i = 0; i < tlp_si.RowCount; i++)
            {
                tlp_si.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // pageY still holds 6 from the Lighting 2 panel, so the header sits in row 6 and
            // sensor i in row 7 + i of this table.
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Input Name", TextAlign = ContentAlignment.MiddleCenter };
            tlp_si.Controls.Add(l, 0, pageY);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Input\nState", TextAlign = ContentAlignment.MiddleCenter };
            tlp_si.Controls.Add(l, 1, pageY);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Input Blocking", TextAlign = ContentAlignment.MiddleCenter };
            tlp_si.Controls.Add(l, 2, pageY);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "PIR Type", TextAlign = ContentAlignment.MiddleCenter };
            tlp_si.Controls.Add(l, 3, pageY);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Control Mode", TextAlign = ContentAlignment.MiddleCenter };
            tlp_si.Controls.Add(l, 4, pageY);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "PIR Off Delay [s]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_si.Controls.Add(l, 5, pageY);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "PIR Dimm Time [s]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_si.Controls.Add(l, 6, pageY);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "PIR Dimm Level [%]", TextAlign = ContentAlignment.MiddleCenter };
            tlp_si.Controls.Add(l, 7, pageY);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "PIR Status", TextAlign = ContentAlignment.MiddleCenter };
            tlp_si.Controls.Add(l, 8, pageY);

            // One row per PIR input, i from 0 to noOfSI - 1. The row label shows the 1-based name
            // S{i+1}, while every register-backed control uses the 0-based i; e.g. the first row
            // holds SI_0_INPUT_BLOCKING, SI0_PIR_TYPE and PIR0_OFF_DELAY.
            for (int i = 0; i < noOfSI; ++i)
            {
                l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("PIR_LABEL_{0}", i + 1), Text = string.Format("S{0}", i + 1), TextAlign = ContentAlignment.MiddleCenter };
                tlp_si.Controls.Add(l, 0, pageY + i + 1);

                // The input state LED is named SI{i}_FLAG, without the underscore after SI that
                // the blocking switch name has.
                var led = new LED()
                {
                    Name = string.Format("SI{0}_FLAG", i),
                    ColorOn = Color.LimeGreen,
                    Anchor = AnchorStyles.None
                };
                tlp_si.Controls.Add(led, 1, pageY + i + 1);

                // Two-state blocking switch; its name SI_{i}_INPUT_BLOCKING is parsed by its
                // handler, so the underscore after SI has to stay.
                var btn = new CheckBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                    Name = string.Format("SI_{0}_INPUT_BLOCKING", i),
                    Appearance = Appearance.Button,
                    Text = "OFF",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                btn.CheckedChanged += (a, b) =>
                {
                    CheckBox chk = (a as CheckBox);

                    // this is a switch with two states, so update the text accordingly
                    if (chk.Checked)
                    {
                        chk.Text = "ON";
                    }
                    else
                    {
                        chk.Text = "OFF";
                    }
                    // The caption is set first; with silentUpdate on, the handler stops before any
                    // register change.
                    if (silentUpdate) return;

                    // The PIR_DIPSWITCH register decides where the blocking flag is stored;
                    // GetLightingMode turns its value into a LightingMode.
                    uint lightingType = Convert.ToUInt32(registers["PIR_DIPSWITCH"].value);
                    LightingMode mode = GetLightingMode(lightingType);
                    // Character 3 of "SI_{i}_INPUT_BLOCKING" is the first digit of i, e.g.
                    // "SI_2_INPUT_BLOCKING" gives 2. The name is read instead of i because a
                    // lambda in a for loop shares the one loop variable.
                    int index = Convert.ToInt32(chk.Name.Substring(3, 1));

                    // In LLC mode the flag is bit 2 + index of the common DI_INPUT_BLOCKING
                    // register, so input 0 uses bit 2 and input 1 bit 3. In any other mode it is
                    // bit 3 (0x8) of the input's own SI_{index}_INPUT_BLOCKING register.
                    if (mode == LightingMode.LLC)
                    {
                        SetRegisterBit("DI_INPUT_BLOCKING", (byte)(2 + index), chk.Checked);
                    }
                    else
                    {
                        Reg reg = registers[string.Format("SI_{0}_INPUT_BLOCKING", index)];
                        int siInputBlockingValue = Convert.ToInt32(reg.value);

                        if ((a as CheckBox).Checked)
                        {
                            // Only mask 0x8 changes and the other bits keep their value. Example:
                            // 0x01 becomes 0x09 when checked and 0x01 again when unchecked.
                            siInputBlockingValue |= 0x8;
                        }
                        else
                        {
                            siInputBlockingValue &= ~0x8;
                        }

                        // update register
                        reg.value = siInputBlockingValue;
                        reg.status = RegisterStatus.Changed;
                        // The key built here is the same SI_{index}_INPUT_BLOCKING string read
                        // above, since the outer Format gets no arguments and the text has no
                        // placeholders left.
                        registers[string.Format(string.Format("SI_{0}_INPUT_BLOCKING", index), new object[] { })] = reg;
                    }
                };
                tlp_si.Controls.Add(btn, 2, pageY + i + 1);

                // PIR type choices NO and NC, padded with spaces; the width then comes from
                // DropDownWidth plus the scroll-bar width.
                ComboBox pir_type = new ComboBox { Name = string.Format("SI{0}_PIR_TYPE", i) };
                pir_type.Items.AddRange(new object[] { "  NO  ", "  NC  " });
                // Index 0 is selected before the handlers exist, so building the row writes
                // nothing.
                pir_type.SelectedIndex = 0;
                pir_type.Width = (SystemInformation.VerticalScrollBarWidth + DropDownWidth(pir_type));
                // The register key is the control's own name, SI{i}_PIR_TYPE.
                pir_type.Enter += (s, e) =>
                {
                    Reg reg = registers[(s as ComboBox).Name];
                    reg.status = RegisterStatus.Blocked;
                    registers[(s as ComboBox).Name] = reg;
                };
                pir_type.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate) return;

                    Reg reg = registers[(s as ComboBox).Name];
                    reg.status = RegisterStatus.Changed;
                    // The stored value is the index plus 5: NO (index 0) stores 5 and NC (index 1)
                    // stores 6.
                    ushort data = (ushort)((s as ComboBox).SelectedIndex + 5);
                    reg.value = data;
                    registers[(s as ComboBox).Name] = reg;
                };
                tlp_si.Controls.Add(pir_type, 3, pageY + i + 1);

                // Read-only control mode box starting at "1"; no handler changes it here.
                TextBox tb = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("SI{0}_CONTROL_MODE", i), Text = "1", ReadOnly = true };
                tlp_si.Controls.Add(tb, 4, pageY + i + 1);
                // Off delay, dimm time and dimm level are editable through the shared textbox
                // handlers and are named PIR{i}_..., with no underscore between PIR and the index.
                TextBox tbSIOffDelay = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("PIR{0}_OFF_DELAY", i), Text = LUX_SENSOR_DEFAULT_VALUE };
                tbSIOffDelay.Enter += textBoxEnter;
                tbSIOffDelay.Leave += textBoxLeave;
                tlp_si.Controls.Add(tbSIOffDelay, 5, pageY + i + 1);
                TextBox tbSIDimDelay = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("PIR{0}_DIMM_TIME", i), Text = LUX_SENSOR_DEFAULT_VALUE };
                tbSIDimDelay.Enter += textBoxEnter;
                tbSIDimDelay.Leave += textBoxLeave;
                tlp_si.Controls.Add(tbSIDimDelay, 6, pageY + i + 1);
                TextBox tbSIDimLevel = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("PIR{0}_DIMM_LEVEL", i), Text = LUX_SENSOR_DEFAULT_VALUE };
                tbSIDimLevel.Enter += textBoxEnter;
                tbSIDimLevel.Leave += textBoxLeave;
                tlp_si.Controls.Add(tbSIDimLevel, 7, pageY + i + 1);

                // Status LED for the input, named PIR{i}_STATUS; no handler is attached.
                var ledstatus = new LED()
                {
                    Name = string.Format("PIR{0}_STATUS", i),
                    ColorOn = Color.LimeGreen,
                    Anchor = AnchorStyles.None
                };
                tlp_si.Controls.Add(ledstatus, 8, pageY + i + 1);
            }

            // The table is attached to the page only after every sensor row exists.
            tpSI.Controls.Add(tlp_si);
            #endregion

            #region LUX sensors
            // LUX page: one header row plus one row per sensor, so RowCount is noOfLux + 1; of the
            // eight columns, 0 to 6 are used.
            TabPage tpLux = new FocusableTabPage { Name = "tpLuxSensors", Text = "LUX Sensors" };
            tc.TabPages.Add(tpLux);
            TableLayoutPanel tlpLuxSensors = new TableLayoutPanel();
            tlpLuxSensors.RowCount = noOfLux + 1;
            tlpLuxSensors.ColumnCount = 8;
            tlpLuxSensors.AutoSize = true;
            // Docked to the top so the auto-sized table stretches across the page width.
            tlpLuxSensors.Dock = DockStyle.Top;
            tlpLuxSensors.Padding = new Padding(15);
            l = new Label();
            l.Name = "lbLuxInputName";
            l.Text = "Input Name";
            l.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleCenter;
            tlpLuxSensors.Controls.Add(l, 0, 0);
            l = new Label();
            l.Name = "lbLuxInputValue";
            l.Text = "Input Value";
            l.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleCenter;
            tlpLuxSensors.Controls.Add(l, 1, 0);
            l = new Label();
            l.Name = "lbLuxSensorType";
            l.Text = "Sensor Type";
            l.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleCenter;
            tlpLuxSensors.Controls.Add(l, 2, 0);
            l = new Label();
            l.Name = "lbLuxEnable";
            l.Text = "Enable";
            l.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleCenter;
            tlpLuxSensors.Controls.Add(l, 3, 0);
            l = new Label();
            l.Name = "lbLuxMin";
            l.Text = "Min [lx]";
            l.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleCenter;
            tlpLuxSensors.Controls.Add(l, 4, 0);
            l = new Label();
            l.Name = "lbLuxMax";
            l.Text = "Max [lx]";
            l.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleCenter;
            tlpLuxSensors.Controls.Add(l, 5, 0);
            l = new Label();
            l.Name = "lbLuxLux";
            l.Text = "Lux [lx]";
            l.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleCenter;
            tlpLuxSensors.Controls.Add(l, 6, 0);

            // One row per sensor at row i + 1, with 0-based names, e.g. LUX_SENSOR_TYPE_0 for the
            // first row.
            for (var i = 0; i < noOfLux; i++)
            {
                l = new Label();
                l.Name = string.Format("LUX_INPUT_NAME_{0}", i);
                // The input name label starts as "-" and has no handler.
                l.Text = "-";
                l.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
                l.AutoSize = true;
                l.TextAlign = ContentAlignment.MiddleCenter;
                tlpLuxSensors.Controls.Add(l, 0, i + 1);


                // Plain read-only TextBox, not the colour-changing kind, for LUX_INPUT_VALUE_{i};
                // it has no handlers.
                TextBox luxValue = new TextBox();
                luxValue.ReadOnly = true;
                luxValue.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
                luxValue.Name = string.Format("LUX_INPUT_VALUE_{0}", i);
                luxValue.Text = LUX_SENSOR_DEFAULT_VALUE;
                tlpLuxSensors.Controls.Add(luxValue, 1, i + 1);


                ComboBox luxSensorType = new ComboBox();
                luxSensorType.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
                luxSensorType.Name = string.Format("LUX_SENSOR_TYPE_{0}", i);
                // Items come from LUX_SENSOR_TYPES, and index 0 is selected before the handler is
                // attached.
                luxSensorType.Items.AddRange(LUX_SENSOR_TYPES);
                luxSensorType.SelectedIndex = 0;
                luxSensorType.Width = SystemInformation.VerticalScrollBarWidth + DropDownWidth(luxSensorType);
                // The shared BlockRegisterOnEnter handler blocks this box's register when the user
                // enters it.
                luxSensorType.Enter += BlockRegisterOnEnter;
                luxSensorType.SelectedIndexChanged += ((sender, eventArgs) =>
                {
                    if (silentUpdate) return;
                    var source = sender as ComboBox;
                    // The selected index itself is stored: the first entry of LUX_SENSOR_TYPES is
                    // 0, the second 1, and so on, so reordering that list changes the stored
                    // numbers. The register key is the control name LUX_SENSOR_TYPE_{i}.
                    ushort value = (ushort)source.SelectedIndex;

                    //retrieve register object with this registers name and update it accordingly
                    Reg reg = registers[source.Name];
                    reg.value = value;
                    reg.status = RegisterStatus.Changed;
                    registers[source.Name] = reg;
                });
                tlpLuxSensors.Controls.Add(luxSensorType, 2, i + 1);


                CheckBox luxChkBoxEnable = new CheckBox();
                luxChkBoxEnable.AutoSize = true;
                luxChkBoxEnable.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
                luxChkBoxEnable.Name = string.Format("LUX_SENSOR_ENABLE_{0}", i);
                luxChkBoxEnable.Appearance = Appearance.Button;
                luxChkBoxEnable.Text = "OFF";
                luxChkBoxEnable.TextAlign = ContentAlignment.MiddleCenter;
                // Two-state enable switch; the caption follows Checked before the silentUpdate
                // check.
                luxChkBoxEnable.CheckedChanged += ((sender, eventArgs) =>
                {
                    //update text
                    CheckBox checkBox = sender as CheckBox;
                    checkBox.Text = checkBox.Checked ? "ON" : "OFF";

                    if (silentUpdate) return;

                    //get I from name
                    int index = Convert.ToInt32(checkBox.Name.Substring(18, 1));

                    // "LUX_SENSOR_ENABLE_" is 18 characters, so character 18 is the sensor digit;
                    // e.g. "LUX_SENSOR_ENABLE_3" gives 3, and bit 3 of LUX_SENSOR_ENABLE is set or
                    // cleared to match Checked.
                    SetRegisterBit("LUX_SENSOR_ENABLE", (byte)index, checkBox.Checked);
                });
                tlpLuxSensors.Controls.Add(luxChkBoxEnable, 3, i + 1);


                // Min and max limits are editable through the shared textbox handlers; both start
                // with LUX_SENSOR_DEFAULT_VALUE.
                TextBox luxMinValue = new BackColorChangingTextBox();
                luxMinValue.AutoSize = true;
                luxMinValue.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
                luxMinValue.Name = string.Format("LUX_SENSOR_MIN_{0}", i);
                luxMinValue.Text = LUX_SENSOR_DEFAULT_VALUE;
                luxMinValue.Enter += textBoxEnter;
                luxMinValue.Leave += textBoxLeave;
                tlpLuxSensors.Controls.Add(luxMinValue, 4, i + 1);

                TextBox luxMaxValue = new BackColorChangingTextBox();
                luxMaxValue.AutoSize = true;
                luxMaxValue.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
                luxMaxValue.Name = String.Format("LUX_SENSOR_MAX_{0}", i);
                luxMaxValue.Text = LUX_SENSOR_DEFAULT_VALUE;
                luxMaxValue.Enter += textBoxEnter;
                luxMaxValue.Leave += textBoxLeave;
                tlpLuxSensors.Controls.Add(luxMaxValue, 5, i + 1);


                // The lux reading box gets the shared handlers but is made read-only after them,
                // so the user cannot type in it.
                TextBox luxReadValue = new BackColorChangingTextBox();
                luxReadValue.AutoSize = true;
                luxReadValue.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
                luxReadValue.Name = String.Format("LUX_SENSOR_READ_{0}", i);
                luxReadValue.Text = LUX_SENSOR_DEFAULT_VALUE;
                luxReadValue.Enter += textBoxEnter;
                luxReadValue.Leave += textBoxLeave;
                luxReadValue.ReadOnly = true;

                tlpLuxSensors.Controls.Add(luxReadValue, 6, i + 1);
            }

            tpLux.Controls.Add(tlpLuxSensors);
            #endregion

            #region DI
            // Switches page: one row per digital input with state LED, blocking switch, command
            // button and, for the first two inputs only, control mode and dimming.
            TabPage tpDI = new FocusableTabPage() { Name = "tpDI", Text = "Switches" };
            tc.TabPages.Add(tpDI);

            TableLayoutPanel tlp_di = new FocusableTableLayoutPanel()
            {
                Name = "tlpDI",
                AutoSize = true,
                ColumnCount = 6
            };

            for (var i = 0; i < tlp_di.ColumnCount; i++)
            {
                tlp_di.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            tlp_di.Padding = new Padding(10);
            tlp_di.Location = new Point(0, 0);
            tlp_di.RowCount = 20;

            for (var i = 0; i < tlp_di.RowCount; i++)
            {
                tlp_di.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = string.Empty, TextAlign = ContentAlignment.MiddleCenter };
            tlp_di.Controls.Add(l, 0, 0);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Input State", TextAlign = ContentAlignment.MiddleCenter };
            tlp_di.Controls.Add(l, 1, 0);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Input Blocking", TextAlign = ContentAlignment.MiddleCenter };
            tlp_di.Controls.Add(l, 2, 0);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Command", TextAlign = ContentAlignment.MiddleCenter };
            tlp_di.Controls.Add(l, 3, 0);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Control Mode", TextAlign = ContentAlignment.MiddleCenter };
            tlp_di.Controls.Add(l, 4, 0);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Dimming", TextAlign = ContentAlignment.MiddleCenter };
            tlp_di.Controls.Add(l, 5, 0);

            // Row 1 holds only an empty spacer spanning columns 0 and 1, so input DI{i} lands on
            // row i + 1, starting at row 2.
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlp_di.Controls.Add(l, 0, 1);
            tlp_di.SetColumnSpan(l, 2);

            // Inputs are numbered from 1 here, unlike the 0-based PIR and lux rows, so names read
            // DI1_STATE, DI1_INPUT_BLOCKING and so on.
            for (int i = 1; i <= noOfDI; ++i)
            {
                l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = string.Format("DI{0}", i), TextAlign = ContentAlignment.MiddleCenter };
                tlp_di.Controls.Add(l, 0, i + 1);

                LED state = new LED()
                {
                    Name = string.Format("DI{0}_STATE", i),
                    ColorOn = Color.LimeGreen,
                    Anchor = AnchorStyles.None
                };

                tlp_di.Controls.Add(state, 1, i + 1);

                // Blocking switch named DI{i}_INPUT_BLOCKING; its handler reads the input number
                // back from character 2 of that name.
                var btn = new CheckBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                    Name = string.Format("DI{0}_INPUT_BLOCKING", i),
                    Appearance = Appearance.Button,
                    Text = "OFF",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                btn.CheckedChanged += (a, b) =>
                {
                    // this is a switch with two states, so update the text accordingly
                    if ((a as CheckBox).Checked)
                    {
                        (a as CheckBox).Text = "ON";
                    }
                    else
                    {
                        (a as CheckBox).Text = "OFF";
                    }

                    if (silentUpdate) return;

                    // The digit after "DI" minus one is the bit: "DI1_INPUT_BLOCKING" changes bit
                    // 0 of DIGITAL_INPUT_BLOCKING, and DI3 changes bit 2.
                    int index = Convert.ToInt32((a as CheckBox).Name.Substring(2, 1)) - 1;

                    SetRegisterBit("DIGITAL_INPUT_BLOCKING", (byte)index, (a as CheckBox).Checked);
                };
                tlp_di.Controls.Add(btn, 2, i + 1);

                // LongClickButton gives the command control a repeating loopTimer and a MouseUp
                // event; both handlers below work on DIGITAL_INPUT_COMMAND.
                var command = new LongClickButton()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                    Name = string.Format("DI{0}_COMMAND", i),
                    Text = "OFF",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                // On each loopTimer tick the input's bit is set when the control found under the
                // name DI{n}_COMMAND reports Checked; this handler never clears a bit, which is
                // left to MouseUp.
                command.loopTimer.Elapsed += (a, b) =>
                {
                    if (silentUpdate) return;

                    var controls = GetControls().Controls;

                    Reg digitalCommand = registers["DIGITAL_INPUT_COMMAND"];
                    ushort command_register = Convert.ToUInt16(digitalCommand.value);
                    // bit_position is the 1-based input digit taken from character 2 of the name,
                    // so DI3 maps to mask 1 << 2 = 4.
                    byte bit_position = Convert.ToByte(command.Name.Substring(2, 1));

                    // Controls.Find with true searches all nested controls, and [0] takes the
                    // first control with that name.
                    if ((controls.Find(string.Format("DI{0}_COMMAND", bit_position), true)[0] as CheckBox).Checked)
                    {
                        command_register |= (ushort)(1 << (bit_position - 1));
                    }

                    // write register
                    digitalCommand.value = command_register;
                    digitalCommand.status = RegisterStatus.Changed;
                    registers["DIGITAL_INPUT_COMMAND"] = digitalCommand;
                };
                // Releasing the mouse clears the input's bit whatever the timer did; e.g. register
                // 0x0005 with DI3 released becomes 0x0001, and other inputs' bits are untouched.
                command.MouseUp += (a, b) =>
                {
                    if (silentUpdate) return;

                    var controls = GetControls().Controls;
                    Reg digitalCommand = registers["DIGITAL_INPUT_COMMAND"];
                    ushort command_register = Convert.ToUInt16(digitalCommand.value);
                    byte bit_position = Convert.ToByte(command.Name.Substring(2, 1));

                    command_register &= (ushort)~(1 << (bit_position - 1));

                    // write register
                    digitalCommand.value = command_register;
                    digitalCommand.status = RegisterStatus.Changed;
                    registers["DIGITAL_INPUT_COMMAND"] = digitalCommand;
                };
                tlp_di.Controls.Add(command, 3, i + 1);

                // Only DI1 and DI2 get the control mode box and the dimming switch; higher inputs
                // leave columns 4 and 5 empty.
                if (i <= 2)
                {
                    TextBox tb = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = string.Format("DI{0}_CONTROL_MODE", i), Text = "1", ReadOnly = true };
                    tlp_di.Controls.Add(tb, 4, i + 1);

                    var dimming = new CheckBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left,
                        Name = string.Format("DI{0}_DIMMING", i),
                        Appearance = Appearance.Button,
                        Text = "OFF",
                        TextAlign = ContentAlignment.MiddleCenter
                    };
                    // The dimming switch updates its caption first and writes its register only
                    // when silentUpdate is off.
                    dimming.CheckedChanged += (a, b) =>
                    {
                        // this is a switch with two states, so update the text accordingly
                        if ((a as CheckBox).Checked)
                        {
                            (a as CheckBox).Text = "ON";
                        }
                        else
                        {
                            (a as CheckBox).Text = "OFF";
                        }

                        if (silentUpdate) return;

                        var controls = GetControls().Controls;
                        // Index is the 1-based input digit, so the register is DI1_DIMMING or
                        // DI2_DIMMING, matching the control name.
                        int index = Convert.ToInt32((a as CheckBox).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("DI{0}_DIMMING", index)];
                        int dimmingValue = Convert.ToInt32(reg.value);

                        if ((a as CheckBox).Checked)
                        {
                            // Dimming is stored inverted in bit 4 (0x10): checking clears it and
                            // unchecking sets it. Example: 0x13 becomes 0x03 when checked and 0x13
                            // again when unchecked.
                            dimmingValue &= ~0x10;
                        }
                        else
                        {
                            dimmingValue |= 0x10;
                        }

                        // update register
                        reg.value = dimmingValue;
                        reg.status = RegisterStatus.Changed;
                        registers[string.Format("DI{0}_DIMMING", index)] = reg;
                    };
                    tlp_di.Controls.Add(dimming, 5, i + 1);
                }
            }

            tpDI.Controls.Add(tlp_di);
            #endregion

            #region DO
            // Digital Outputs page: one state LED per output and the watchdog time field.
            TabPage tpDO = new FocusableTabPage() { Name = "tpDO", Text = "Digital Outputs" };
            tc.TabPages.Add(tpDO);

            TableLayoutPanel tlp_do = new FocusableTableLayoutPanel()
            {
                Name = "tlpDO",
                AutoSize = true,
                ColumnCount = 3
            };

            for (var i = 0; i < tlp_do.ColumnCount; i++)
            {
                tlp_do.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            tlp_do.Padding = new Padding(10);
            tlp_do.Location = new Point(0, 0);
            tlp_do.RowCount = 20;

            for (var i = 0; i < tlp_do.RowCount; i++)
            {
                tlp_do.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Output Name", TextAlign = ContentAlignment.MiddleCenter };
            tlp_do.Controls.Add(l, 0, 0);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Output State", TextAlign = ContentAlignment.MiddleCenter };
            tlp_do.Controls.Add(l, 1, 0);

            // Two fixed output names sit in rows 1 and 2; the LED loop places DO{i}_STATE at row
            // i, so DO1 and DO2 appear beside them.
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Light 1", TextAlign = ContentAlignment.MiddleCenter };
            tlp_do.Controls.Add(l, 0, 1);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Light 2", TextAlign = ContentAlignment.MiddleCenter };
            tlp_do.Controls.Add(l, 0, 2);

            // LEDs only, with no handlers; outputs are shown here, not switched.
            for (int i = 1; i <= noOfDO; ++i)
            {
                LED state = new LED()
                {
                    Name = string.Format("DO{0}_STATE", i),
                    ColorOn = Color.LimeGreen,
                    Anchor = AnchorStyles.None
                };
                tlp_do.Controls.Add(state, 1, i);
            }
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Watchdog time [s]", TextAlign = ContentAlignment.MiddleCenter };
            // The watchdog row is 2 + noOfDO; e.g. with noOfDO of 2 it is row 4, leaving row 3
            // without controls.
            tlp_do.Controls.Add(l, 0, 2 + noOfDO);
            // Editable WATCHDOG field, starting at "10000" and handled by the shared textbox
            // handlers.
            TextBox tbWatchdog = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "WATCHDOG", Text = "10000" };
            tbWatchdog.Enter += textBoxEnter;
            tbWatchdog.Leave += textBoxLeave;
            tlp_do.Controls.Add(tbWatchdog, 1, 2 + noOfDO);

            tpDO.Controls.Add(tlp_do);
            #endregion

            #region Comm configuration
            TabPage tpComm = new FocusableTabPage() { Name = "tpCOMM", Text = "RS485 Configuration" };
            tc.TabPages.Add(tpComm);

            // RS485 page table, given DeviceInformationWidth as its starting width and auto-sized
            // after that.
            TableLayoutPanel tlpCOMM = new FocusableTableLayoutPanel()
            {
                Name = "tlpCOMM",
                AutoSize = true,
                Width = DeviceInformationWidth,
                ColumnCount = 3
            };

            for (var i = 0; i < tlpCOMM.ColumnCount; i++)
            {
                tlpCOMM.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            tlpCOMM.Padding = new Padding(10);
            tlpCOMM.Location = new Point(0, 0);
            tlpCOMM.RowCount = 20;

            for (var i = 0; i < tlpCOMM.RowCount; i++)
            {
                tlpCOMM.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // Y restarts at 0 for this table.
            Y = 0;

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Communication Configuration", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y++);
            tlpCOMM.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Actual baud rate", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            // Read-only display of the actual baud rate, starting as "0 baud".
            TextBox actualBaudrateTb = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "actualBaudrate", Text = "0 baud", ReadOnly = true };
            tlpCOMM.Controls.Add(actualBaudrateTb, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "User baud rate", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            TextBox baudRateTb = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "baudrate", Text = "0" };
            // Mirrors the typed value into baudrateLbl as ten times the number, e.g. "960" shows
            // "9600 baud". Empty or non-numeric text makes Convert throw, which the empty catch
            // swallows, leaving the label as it was.
            baudRateTb.TextChanged += (s, e) =>
            {
                try { (GetControls().Controls.Find("baudrateLbl", true)[0] as Label).Text = String.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10); } catch { }
            };
            // Blocks BOUD_RATE and keeps the text seen on entry in oldValue, which the Leave
            // handler compares against to tell whether anything was edited.
            baudRateTb.Enter += (s, e) =>
            {
                Reg reg = registers["BOUD_RATE"];
                reg.status = RegisterStatus.Blocked;
                registers["BOUD_RATE"] = reg;
                oldValue = (s as TextBox).Text;
            };
            baudRateTb.Leave += (s, e) =>
            {
                // With silentUpdate on, leaving the box changes neither the register nor any
                // colours.
                if (silentUpdate) return;

                TextBox baudRateTb2 = s as TextBox;
                long outValTemp = 0;
                Reg reg = registers["BOUD_RATE"];

                // Only a real edit marks BOUD_RATE Changed; leaving with the same text sets
                // Unblocked instead, lifting the block set on entry.
                if (!baudRateTb2.Text.Equals(oldValue))
                {
                    reg.status = RegisterStatus.Changed;
                    // Text that is not a whole number is replaced by "0" before storing; the
                    // register receives the text itself, e.g. "960", not a parsed number.
                    if (!long.TryParse(baudRateTb2.Text, out outValTemp)) baudRateTb2.Text = "0";
                    reg.value = baudRateTb2.Text;
                    registers["BOUD_RATE"] = reg;

                    // highlight the changed value and the reload settings button
                    baudRateTb2.ForeColor = Color.Red;
                    // A changed baud rate turns the box and the reload button red and fills the
                    // info label; the reload button's handler sets all three back.
                    Control.ControlCollection controlCollection = GetControls().Controls;

                    (controlCollection.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                    (controlCollection.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                    ((Label)GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0]).Text =
                            "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                }
                else
                {
                    // Unchanged text leaves the register value alone and only lifts the block.
                    reg.status = RegisterStatus.Unblocked;
                    registers["BOUD_RATE"] = reg;
                }

            };
            tlpCOMM.Controls.Add(baudRateTb, 1, Y);
            Label baudrateLabel = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "baudrateLbl", Text = "0 baud", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(baudrateLabel, 2, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Stop bits", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            TextBox stopbitsTB = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "stopbits", Text = "1", ReadOnly = true };
            tlpCOMM.Controls.Add(stopbitsTB, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Data bits", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            TextBox databitsTB = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, ReadOnly = true, Name = "databits", Text = "8" };
            tlpCOMM.Controls.Add(databitsTB, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Parity bits", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            TextBox paritybitsTB = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, ReadOnly = true, Name = "parity", Text = "None" };
            tlpCOMM.Controls.Add(paritybitsTB, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Response delay [ms]", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            TextBox responseDelayTB = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "response", Text = "0" };
            // Entering the response delay box blocks REPLY_DELAY.
            responseDelayTB.Enter += (s, e) =>
            {
                Reg reg = registers["REPLY_DELAY"];
                reg.status = RegisterStatus.Blocked;
                registers["REPLY_DELAY"] = reg;
            };
            responseDelayTB.Leave += (s, e) =>
            {
                // Leaving always marks REPLY_DELAY Changed, even when the text is unchanged.
                // UInt16.TryParse leaves val at 0 on failure, so empty text, negatives or "70000"
                // (above 65535) store 0.
                Reg reg = registers["REPLY_DELAY"];
                reg.status = RegisterStatus.Changed;

                UInt16 val = 0;
                UInt16.TryParse((s as TextBox).Text, out val);
                reg.value = val;
                registers["REPLY_DELAY"] = reg;
            };
            tlpCOMM.Controls.Add(responseDelayTB, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlpCOMM.Controls.Add(l, 0, Y++);
            tlpCOMM.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Device Configuration", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y++);
            tlpCOMM.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Modbus Address", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            // Display-only Modbus address; ReadOnly and no handler.
            TextBox modbusAddressTB = new BackColorChangingTextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "MODBUS_ADDRESS", Text = "0", ReadOnly = true };
            tlpCOMM.Controls.Add(modbusAddressTB, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Protocol Type", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            // modbusAddressTB is reused for the Protocol Type box; the Modbus address box already
            // added above keeps its place in the table.
            modbusAddressTB = new TextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "ProtocolType", Text = LUX_SENSOR_DEFAULT_VALUE, ReadOnly = true };
            tlpCOMM.Controls.Add(modbusAddressTB, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlpCOMM.Controls.Add(l, 0, Y++);
            tlpCOMM.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Statistics", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y++);
            tlpCOMM.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Received Messages", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            // Message counters are plain read-only TextBoxes with no handlers.
            TextBox stat_rx = new TextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "RECEIVED_MESSAGES", Text = "0", ReadOnly = true };
            tlpCOMM.Controls.Add(stat_rx, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Error Messages", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            TextBox stat_rx_err = new TextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "ERROR_MESSAGES", Text = "0", ReadOnly = true };
            tlpCOMM.Controls.Add(stat_rx_err, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Sent Messages", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            TextBox stat_tx = new TextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "SENT_MESSAGES", Text = "0", ReadOnly = true };
            tlpCOMM.Controls.Add(stat_tx, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left };
            tlpCOMM.Controls.Add(l, 0, Y++);
            tlpCOMM.SetColumnSpan(l, 2);

            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Info", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y++);
            tlpCOMM.SetColumnSpan(l, 2);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Uptime", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            // Uptime display named LIVE_TIME, read-only.
            TextBox device_time = new TextBox { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Name = "LIVE_TIME", Text = "0", ReadOnly = true };
            tlpCOMM.Controls.Add(device_time, 1, Y++);
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "Firmware Version", TextAlign = ContentAlignment.MiddleCenter };
            tlpCOMM.Controls.Add(l, 0, Y);
            // Firmware version is a label, not a textbox, starting as "?.?".
            l = new Label { AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left, Text = "?.?", Name = "FIRMWARE_VERSION", TextAlign = ContentAlignment.MiddleCenter  };
            tlpCOMM.Controls.Add(l, 1, Y++);

            Button btnReloadSettings = new Button();
            btnReloadSettings.AutoSize = true;
            btnReloadSettings.Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left;
            btnReloadSettings.Name = "reloadSettings";
            btnReloadSettings.Text = "Reload Settings";
            // Reload first makes sure data is written when online mode is off, then calls
            // reloadModule and clears the red change markers.
            btnReloadSettings.Click += (s, e) =>
            {
                // With online mode off the user is asked first: Yes starts a full read and write,
                // No aborts without reloading.
                if (!onlineSwitch.Checked)
                {
                    if (
                        MessageBox.Show(
                            "Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?",
                            "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        if (!readWriteWorker.IsBusy)
                        {
                            // RunWorkerAsync returns at once and the work runs on a background
                            // thread; the 1500 ms Sleep blocks the UI thread before reloadModule
                            // is called, and nothing here waits for the worker to complete.
                            readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                            System.Threading.Thread.Sleep(1500);
                        }
                        else
                        {
                            // If the worker is already busy the write cannot start, so the handler
                            // returns with an error and no reload happens.
                            MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }

                // Reached straight away in online mode, or after the write was started above.
                reloadModule();

                // reset control colors
                foreach (Control control in tlpCOMM.Controls)
                {
                    // Only direct children of tlpCOMM are reset to black, which covers the baud
                    // rate box turned red on leave.
                    if (control is TextBox)
                    {
                        (control as TextBox).ForeColor = Color.Black;
                    }

                    if (control is ComboBox)
                    {
                        (control as ComboBox).ForeColor = Color.Black;
                    }
                }

                (s as Button).Text = "Reload Settings";
                (s as Button).ForeColor = Color.Black;
                ((Label)GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0]).Text = string.Empty;
            };
            // The reload button shares its row with the info label in column 2, which the baud
            // rate handler fills and this button clears.
            tlpCOMM.Controls.Add(btnReloadSettings, 1, Y);
            // Red info label, empty until a baud rate change writes its message.
            Label lblinfo = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Name = "reloadSettingsInfoLabel", Text = string.Empty, ForeColor = Color.Red };
            tlpCOMM.Controls.Add(lblinfo, 2, Y++);

            tpComm.Controls.Add(tlpCOMM);
            #endregion
            // The tab control is added only now, after all eight pages and their handlers exist.
            AddControl(tc);
        }
    }
}
