/*
 * Builds the module's whole editing surface in one pass and hands it to AddControl. The result is
 * a tab control with pages for two DALI lighting networks, an optional blind page, sensor inputs,
 * switch inputs, digital outputs and RS485 settings. Each value control is named after a register
 * or display key so other code can find it by name. Handlers edit entries of the shared registers
 * dictionary, marking them Blocked while a field has focus and Changed after an edit, and skip
 * register writes while silentUpdate is set. Command buttons call sendHighToDevice with a register
 * key and a code instead. CreatePanel runs first and AddControl last.
 */
using MixConfigurator.Widgets.Components;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Class implementing eldaLio-SH-2D1B module
    /// </summary>
    public partial class Module2D1B : Module
    {
        /// <summary>
        /// Method creating necessary controls
        /// </summary>
        protected void createControls()
        {
            // Runs before any control is built. Every page below is created as a local object and
            // hangs off the tab control tc, so nothing built here reaches the panel until the
            // single AddControl call at the very end of the method.
            CreatePanel();

            // 1. Create tab control
            TabControl tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;
            // Keeps currentPage equal to the selected tab's raw index. The index depends on which
            // pages exist. With is2D1B, the tabs are Lighting 1 (0), Lighting 2 (1), Blind (2),
            // Sensors (3), Switches (4), Digital Outputs (5) and RS485 Configuration (6). Without
            // it, Sensors is 2 and RS485 Configuration is 5, so any code that compares currentPage
            // to a number has to allow for the variant.
            tc.SelectedIndexChanged += new System.EventHandler(delegate(Object a, EventArgs b)
            {
                currentPage = tc.SelectedIndex;
            });

            // Shared row cursor for the upper panels of both lighting pages, the Blind page and
            // the Sensors header. It is saved into pageRowIndex and reset to 0 for each DALI
            // network table, then restored. By the end of Lighting 1 it holds 3, and by the end of
            // Lighting 2 it holds 6, so later panels that read it do not start at row 0.
            int rowIndex = 0;

            // One Label variable is reused for every caption in the method. Each new Label is
            // added to a grid before the variable is reassigned, so a caption must be fully
            // configured and placed before the next "label1 = new Label()".
            Label label1;
            // adding lighting 1 page tab
            TabPage tpLIGHTING1 = new FocusableTabPage();
            tpLIGHTING1.Name = "tpLIGHTING1";
            tpLIGHTING1.Text = "Lighting 1";
            tpLIGHTING1.AutoScroll = true;
            tc.TabPages.Add(tpLIGHTING1);

            // Outer three-column grid of the Lighting 1 page. Children are placed by fixed cells
            // rather than by rowIndex: the mode panel goes in (0,0), the command panel in (0,1)
            // and the network wrapper in (0,2).
            TableLayoutPanel tlpLIGHTING1 = new FocusableTableLayoutPanel();
            tlpLIGHTING1.Name = "tlpLIGHTING1";
            tlpLIGHTING1.AutoSize = true;
            tlpLIGHTING1.ColumnCount = 3;
            // add columns
            for (int i = 0; i < tlpLIGHTING1.ColumnCount; ++i)
                tlpLIGHTING1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpLIGHTING1.Padding = new Padding(10);
            tlpLIGHTING1.Location = new Point(0, 0);
            // Every grid in this method repeats this setup. It gives a column count and a row
            // count, each with an AutoSize style, plus 10 px padding and the origin as location,
            // so each cell takes the size of its content.
            tlpLIGHTING1.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpLIGHTING1.RowCount; ++i)
                tlpLIGHTING1.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // adding table layout panel for lighting control
            TableLayoutPanel tlpLIGHTING_UP = new FocusableTableLayoutPanel();
            tlpLIGHTING_UP.Name = "tlpLIGHTING_UP";
            tlpLIGHTING_UP.AutoSize = true;
            tlpLIGHTING_UP.ColumnCount = 4;
            // add columns
            for (int i = 0; i < tlpLIGHTING_UP.ColumnCount; ++i)
                tlpLIGHTING_UP.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpLIGHTING_UP.Padding = new Padding(10);
            tlpLIGHTING_UP.Location = new Point(0, 0);
            tlpLIGHTING_UP.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpLIGHTING_UP.RowCount; ++i)
                tlpLIGHTING_UP.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Small three-column panel that carries only the lighting mode caption and its display
            // box, kept apart from the command panel so it sits on its own row of the page grid.
            TableLayoutPanel tlpLIGHTING_UP_SMALL = new FocusableTableLayoutPanel();
            tlpLIGHTING_UP_SMALL.Name = "tlpLIGHTING_UP_SMALL";
            tlpLIGHTING_UP_SMALL.AutoSize = true;
            tlpLIGHTING_UP_SMALL.ColumnCount = 3;
            // add columns
            for (int i = 0; i < tlpLIGHTING_UP_SMALL.ColumnCount; ++i)
                tlpLIGHTING_UP_SMALL.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpLIGHTING_UP_SMALL.Padding = new Padding(10);
            tlpLIGHTING_UP_SMALL.Location = new Point(0, 0);
            tlpLIGHTING_UP_SMALL.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpLIGHTING_UP_SMALL.RowCount; ++i)
                tlpLIGHTING_UP_SMALL.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // adding controls - Mode
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Right;
            label1.Text = "Lighting Mode";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // rowIndex is 0 here, so the mode caption and box share row 0 of the small panel. The
            // box spans columns 1 and 2, and the increment on its Add moves the cursor to 1.
            tlpLIGHTING_UP_SMALL.Controls.Add(label1, 0, rowIndex);
            TextBox tb_lighting1Mode = new BackColorChangingTextBox();
            tb_lighting1Mode.AutoSize = true;
            tb_lighting1Mode.Anchor = AnchorStyles.Right;
            // LIGHTING_1_MODE is the lookup key for this read-only box. It shows Unknown until
            // code that finds it by that name writes something else.
            tb_lighting1Mode.Name = "LIGHTING_1_MODE";
            tb_lighting1Mode.Text = "Unknown";
            tb_lighting1Mode.ReadOnly = true;
            tlpLIGHTING_UP_SMALL.Controls.Add(tb_lighting1Mode, 1, rowIndex++);
            tlpLIGHTING_UP_SMALL.SetColumnSpan(tb_lighting1Mode, 2);

            // The small panel goes into cell (0,0) of the page grid whatever rowIndex holds,
            // because page-level placement uses literal cells.
            tlpLIGHTING1.Controls.Add(tlpLIGHTING_UP_SMALL, 0, 0);

            // adding controls - Digital Lighting Control
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Digital Lighting Control";
            // Unlike most captions in this method, this one has a Name
            // (DIGITAL_LIGHTING_CONTROL_1), so other code can find it through Controls.Find.
            label1.Name = "DIGITAL_LIGHTING_CONTROL_1";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // The caption lands on row 1 of tlpLIGHTING_UP, not row 0, because the cursor was
            // already advanced by the mode row of the other panel. The LED and both buttons then
            // share row 2.
            tlpLIGHTING_UP.Controls.Add(label1, 0, rowIndex++);
            // Status LED for network 1, lit in LimeGreen when on. Nothing in this method switches
            // it, so its state is set by code that locates it by the name
            // LIGHTING_1_CURRENT_STATUS_LED.
            SFAR.LED.LED led1 = new SFAR.LED.LED();
            led1.Name = "LIGHTING_1_CURRENT_STATUS_LED";
            led1.ColorOn = Color.LimeGreen;
            led1.Anchor = AnchorStyles.None;
            tlpLIGHTING_UP.Controls.Add(led1, 0, rowIndex);

            Button btn1 = new Button();
            btn1.AutoSize = true;
            btn1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            btn1.Name = "DALI_1_LIGHTING_ON";
            btn1.Text = "Lighting 1 ON";
            // Click sends code 1 through the DALI_COIL_REG_2_LIGHTING_1 key. The true flag and the
            // code are passed straight to sendHighToDevice, and this handler keeps no state of its
            // own.
            btn1.Click += new System.EventHandler(delegate(Object s, EventArgs e)
            {
                // sending appropriate control - 0x00000001
                sendHighToDevice(true, "DALI_COIL_REG_2_LIGHTING_1", 1);
            });

            tlpLIGHTING_UP.Controls.Add(btn1, 1, rowIndex);

            // adding button - DALI Net1 OFF
            Button btn2 = new Button();

            btn2.AutoSize = true;
            btn2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            btn2.Name = "DALI_1_LIGHTING_OFF";
            btn2.Text = "Lighting 1 OFF";
            // Same register key as the ON button, with code 2. All commands for network 1 share
            // this key and differ only by code: 1 and 2 here, 11 for Ballasts Reset, and 12 to 15
            // for the discovery buttons. A new command therefore needs a code not already in that
            // set.
            btn2.Click += new System.EventHandler(delegate(Object s, EventArgs e)
            {
                // sending appropriate control - 0x00000002
                sendHighToDevice(true, "DALI_COIL_REG_2_LIGHTING_1", 2);
            });

            // The increment after the OFF button closes the button row. rowIndex holds 3 from here
            // until it is saved for the network table.
            tlpLIGHTING_UP.Controls.Add(btn2, 2, rowIndex++);

            // Command panel sits in row 1 of the page grid, directly under the mode panel.
            tlpLIGHTING1.Controls.Add(tlpLIGHTING_UP, 0, 1);

            // Three-column wrapper that only carries the network group box. The box is added
            // without a cell and spans two of its columns.
            TableLayoutPanel tlpLIGHTING_DOWN = new FocusableTableLayoutPanel();
            tlpLIGHTING_DOWN.Name = "tlpLIGHTING_DOWN";
            tlpLIGHTING_DOWN.AutoSize = true;
            tlpLIGHTING_DOWN.ColumnCount = 3;
            // add columns
            for (int i = 0; i < tlpLIGHTING_DOWN.ColumnCount; ++i)
                tlpLIGHTING_DOWN.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpLIGHTING_DOWN.Padding = new Padding(10);
            tlpLIGHTING_DOWN.Location = new Point(0, 0);
            tlpLIGHTING_DOWN.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpLIGHTING_DOWN.RowCount; ++i)
                tlpLIGHTING_DOWN.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // adding network group box
            GroupBox gb1 = new GroupBox();
            gb1.AutoSize = true;
            gb1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            gb1.Name = "lighting1GroupBox";
            gb1.Text = "DALI 1 Network";

            // Six-column table for network 1. Most rows use only columns 0 to 2 (caption, value,
            // range hint). The per-ballast grid uses all six: address, actual level, setpoint,
            // minimum, maximum and blink.
            TableLayoutPanel tlpDali1Network = new FocusableTableLayoutPanel();
            tlpDali1Network.Name = "tlpDali1Network";
            tlpDali1Network.AutoSize = true;
            tlpDali1Network.ColumnCount = 6;
            // add columns
            for (int i = 0; i < tlpDali1Network.ColumnCount; ++i)
                tlpDali1Network.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpDali1Network.Padding = new Padding(10);
            tlpDali1Network.Location = new Point(0, 0);
            tlpDali1Network.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpDali1Network.RowCount; ++i)
                tlpDali1Network.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Saves the page cursor (3) and restarts at 0 so the table numbers its own rows. The
            // later "restore page row index" step puts 3 back. Without that restore, the Lighting
            // 2 mode row would be placed at the table's final row, 45.
            int pageRowIndex = rowIndex;
            rowIndex = 0;

            // adding controls - Switch
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Switch";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // Section captions span two columns. This one is row 0, and the increment starts the
            // switch rows at 1.
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);

            // Switch type
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Switch Type";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_switch_type1 = new BackColorChangingTextBox();
            tb_switch_type1.AutoSize = true;
            tb_switch_type1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Read-only display keyed DALI_1_SWITCH_TYPE on row 1. The switch control box keyed
            // DALI_1_SWITCH_CONTROL follows on row 2, and both show Unknown until filled by name.
            tb_switch_type1.Name = "DALI_1_SWITCH_TYPE";
            tb_switch_type1.Text = "Unknown";
            tb_switch_type1.ReadOnly = true;
            tlpDali1Network.Controls.Add(tb_switch_type1, 1, rowIndex++);

            // Switch control
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Switch Control";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_switch_control1 = new BackColorChangingTextBox();
            tb_switch_control1.AutoSize = true;
            tb_switch_control1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_switch_control1.Name = "DALI_1_SWITCH_CONTROL";
            tb_switch_control1.Text = "Unknown";
            tb_switch_control1.ReadOnly = true;
            tlpDali1Network.Controls.Add(tb_switch_control1, 1, rowIndex++);

            // Caption-less label used as a spacer. It occupies row 3 across two columns to
            // separate the switch section from ballast discovery.
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);

            // adding controls - Ballast Discovery label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Ballasts Discovery";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);

            // Number Of Ballasts Discovered
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Number Of Ballasts Discovered";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_num_of_ballasts = new BackColorChangingTextBox();
            tb_num_of_ballasts.AutoSize = true;
            tb_num_of_ballasts.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Discovered count (row 5) and discovery progress (row 6) are read-only boxes that
            // start at 0. They are written only by code that finds
            // DALI_1_NUMBER_OF_BALLASTS_DISCOVERED or DALI_1_DISCOVERY_PROGRESS.
            tb_num_of_ballasts.Name = "DALI_1_NUMBER_OF_BALLASTS_DISCOVERED";
            tb_num_of_ballasts.Text = "0";
            tb_num_of_ballasts.ReadOnly = true;
            tlpDali1Network.Controls.Add(tb_num_of_ballasts, 1, rowIndex++);

            // Discovery Progress
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Discovery Progress";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_discovery_progress = new BackColorChangingTextBox();
            tb_discovery_progress.AutoSize = true;
            tb_discovery_progress.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_discovery_progress.Name = "DALI_1_DISCOVERY_PROGRESS";
            tb_discovery_progress.Text = "0";
            tb_discovery_progress.ReadOnly = true;
            tlpDali1Network.Controls.Add(tb_discovery_progress, 1, rowIndex++);

            // Discovery New
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Discovery New";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            Button b1 = new Button();
            b1.AutoSize = true;
            b1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Discovery New is a one-shot command with no register bookkeeping in its handler. It
            // sends code 12 through the network 1 key on each click.
            b1.Name = "DALI_1_DISCOVERY_NEW";
            b1.Text = "Discovery New";
            b1.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                sendHighToDevice(true, "DALI_COIL_REG_2_LIGHTING_1", 12);
            });
            tlpDali1Network.Controls.Add(b1, 1, rowIndex++);

            // Discovery Replace
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Discovery Replace";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            Button b2 = new Button();
            b2.AutoSize = true;
            b2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            b2.Name = "DALI_1_DISCOVERY_REPLACE";
            b2.Text = "Discovery Replace";
            // Discovery Replace sends code 13 on the same key and sits on row 8.
            b2.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                sendHighToDevice(true, "DALI_COIL_REG_2_LIGHTING_1", 13);
            });
            tlpDali1Network.Controls.Add(b2, 1, rowIndex++);

            // Discovery Add
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Discovery Add";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            Button b3 = new Button();
            b3.AutoSize = true;
            b3.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            b3.Name = "DALI_1_DISCOVERY_ADD";
            b3.Text = "Discovery Add";
            // Discovery Add sends code 14 on row 9.
            b3.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                sendHighToDevice(true, "DALI_COIL_REG_2_LIGHTING_1", 14);
            });
            tlpDali1Network.Controls.Add(b3, 1, rowIndex++);

            // Delete Short Addresses
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Delete Short Addresses";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            Button b4 = new Button();
            b4.AutoSize = true;
            b4.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            b4.Name = "DALI_1_DELETE_SHORT_ADDRESSES";
            b4.Text = "Delete Short Addresses";
            // Delete Short Addresses sends code 15 on row 10, the last discovery command before
            // the spacer.
            b4.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                sendHighToDevice(true, "DALI_COIL_REG_2_LIGHTING_1", 15);
            });
            tlpDali1Network.Controls.Add(b4, 1, rowIndex++);

            // Spacer on row 11, ahead of the Ballasts Control section caption on row 12.
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);

            // adding controls - Ballasts Control label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Ballasts Control";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);

            // added ON/OFF state checkbox control
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "ON/OFF State";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            // LED showing network 1's on/off state, on row 13, column 1, keyed
            // ON_OFF_STATE_1_CURRENT_STATUS_LED for lookup by name.
            SFAR.LED.LED led2 = new SFAR.LED.LED();
            led2.Name = "ON_OFF_STATE_1_CURRENT_STATUS_LED";
            led2.ColorOn = Color.LimeGreen;
            led2.Anchor = AnchorStyles.None;
            tlpDali1Network.Controls.Add(led2, 1, rowIndex);

            // Check box drawn as a toggle button (Appearance.Button), in column 2 next to the LED.
            // Its handler does not send a command. It edits bit 0 of the
            // DALI_COIL_REG_2_LIGHTING_1 register entry and marks it Changed.
            CheckBox cb = new CheckBox();
            cb.AutoSize = true;
            cb.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            cb.Name = "ON_OFF_STATE";
            cb.Appearance = Appearance.Button;
            cb.Text = "OFF";
            cb.TextAlign = ContentAlignment.MiddleCenter;
            // The handler runs for every change of Checked, whether made by a click or by code.
            cb.CheckedChanged += new System.EventHandler(delegate (Object a, EventArgs b)
            {
                // The caption is updated before the silentUpdate check. A change of Checked made
                // while silentUpdate is set still shows ON or OFF, even though the register is
                // left as it was.
                if ((a as CheckBox).Checked == true)
                    (a as CheckBox).Text = "ON";
                else
                    (a as CheckBox).Text = "OFF";

                // While silentUpdate is set, the handler stops here, after relabelling, and
                // touches no register.
                if (silentUpdate)
                    return;

                // The register value is read through its string form and parsed as a decimal
                // Int32. Whatever object value holds must therefore print as a plain integer, or
                // Convert.ToInt32 throws.
                Control.ControlCollection cc = GetControls().Controls;

                // get lighting 1 config register
                Reg reg = registers["DALI_COIL_REG_2_LIGHTING_1"];

                // convert to binary form
                int bits = Convert.ToInt32(reg.value.ToString());

                // apply bits - note - bit for index 0 is the very right one
                if ((a as CheckBox).Checked == false)
                    bits |= 1 << 0;
                else
                    bits &= ~(1 << 0);

                // save back
                reg.value = bits;

                // Bit 0 is set when the toggle is unchecked and cleared when it is checked, and
                // all other bits are kept. For example, a stored 6 becomes 7 when unchecked and
                // returns to 6 when checked. Changed status marks the entry as edited.
                reg.status = RegisterStatus.Changed;

                // The edited Reg is written back under the same key. The handler relies on this
                // assignment, not on the local variable, to update the dictionary entry.
                registers["DALI_COIL_REG_2_LIGHTING_1"] = reg;
            });
            // Toggle placed in column 2 of row 13, and the cursor moves to row 14 for Dimming
            // State.
            tlpDali1Network.Controls.Add(cb, 2, rowIndex++);

            // Dimming State
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Dimming State";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_dimming_state = new BackColorChangingTextBox();
            tb_dimming_state.AutoSize = true;
            tb_dimming_state.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Dimming State is an editable box keyed DALI_1_BROADCAST_SETPOINT. It is handled by
            // the shared textBoxEnter and textBoxLeave methods rather than a local handler, so its
            // register bookkeeping lives there.
            tb_dimming_state.Name = "DALI_1_BROADCAST_SETPOINT";
            tb_dimming_state.Text = "0";
            tb_dimming_state.Enter += new System.EventHandler(textBoxEnter);
            tb_dimming_state.Leave += new System.EventHandler(textBoxLeave);
            tlpDali1Network.Controls.Add(tb_dimming_state, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            // The [0-254] text is only a label in column 2. This method itself puts no range check
            // on the box.
            label1.Text = "[0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 2, rowIndex++);

            // appending network controls with columns and rows and padding
            
            gb1.Controls.Add(tlpDali1Network);

            // Offsets the table 10 px right and 15 px down inside the group box, leaving room for
            // the frame caption. The rows added after this line still belong to the same table.
            tlpDali1Network.Location = new Point(10, 15);

            // drawing separator
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Separator on row 15 (two-column span). The per-ballast column headings follow on row
            // 16.
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);
            // ballast configurations label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Ballast Address";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // The six headings share row 16 and do not advance rowIndex. The loop below adds 1
            // itself to place the first ballast row under them.
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            // actual lvl label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Actual Level [0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 1, rowIndex);

            // setpoint label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Setpoint [0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 2, rowIndex);

            // min value label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Minimum [0-253]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 3, rowIndex);

            // max value label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Maximum [1-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 4, rowIndex);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Blink";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // Last heading, column 5, for the blink selectors.
            tlpDali1Network.Controls.Add(label1, 5, rowIndex);
            
            // Builds 16 ballast rows for addresses 0 to 15, each at rowIndex + 1 + i. With
            // rowIndex at 16, they fill rows 17 to 32. Every control name embeds the address, so
            // the row for address 5 holds DALI_1_BALLAST_5_STATUS, _SETPOINT, _MINIMUM, _MAXIMUM
            // and _BLINK.
            for (int i = 0; i <= 15; i++)
            {
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = i.ToString();
                label1.TextAlign = ContentAlignment.MiddleCenter;
                // The address caption in column 0 is the loop counter as text, so the visible
                // address and the number in each control name always agree.
                tlpDali1Network.Controls.Add(label1, 0, rowIndex + 1 + i);

                TextBox tb_ballast_status = new BackColorChangingTextBox();
                tb_ballast_status.AutoSize = true;
                tb_ballast_status.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Actual level is a read-only box showing 0 until code that finds
                // DALI_1_BALLAST_{i}_STATUS fills it.
                tb_ballast_status.Name = string.Format("DALI_1_BALLAST_{0}_STATUS", i);
                tb_ballast_status.Text = "0";
                tb_ballast_status.ReadOnly = true;
                tlpDali1Network.Controls.Add(tb_ballast_status, 1, rowIndex + 1 + i);

                TextBox tb_setpoint = new BackColorChangingTextBox();
                tb_setpoint.AutoSize = true;
                tb_setpoint.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Setpoint, minimum and maximum are editable for each ballast. All three go
                // through the shared textBoxEnter and textBoxLeave handlers and start as 0.
                tb_setpoint.Name = string.Format("DALI_1_BALLAST_{0}_SETPOINT", i);
                tb_setpoint.Text = "0";
                tb_setpoint.Enter += new System.EventHandler(textBoxEnter);
                tb_setpoint.Leave += new System.EventHandler(textBoxLeave);
                tlpDali1Network.Controls.Add(tb_setpoint, 2, rowIndex + 1 + i);

                TextBox tb_min_value = new BackColorChangingTextBox();
                tb_min_value.AutoSize = true;
                tb_min_value.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_min_value.Name = string.Format("DALI_1_BALLAST_{0}_MINIMUM", i);
                tb_min_value.Text = "0";
                tb_min_value.Enter += new System.EventHandler(textBoxEnter);
                tb_min_value.Leave += new System.EventHandler(textBoxLeave);
                tlpDali1Network.Controls.Add(tb_min_value, 3, rowIndex + 1 + i);

                TextBox tb_max_value = new BackColorChangingTextBox();
                tb_max_value.AutoSize = true;
                tb_max_value.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_max_value.Name = string.Format("DALI_1_BALLAST_{0}_MAXIMUM", i);
                tb_max_value.Text = "0";
                tb_max_value.Enter += new System.EventHandler(textBoxEnter);
                tb_max_value.Leave += new System.EventHandler(textBoxLeave);
                tlpDali1Network.Controls.Add(tb_max_value, 4, rowIndex + 1 + i);

                var cb1 = new ComboBox();
                cb1.AutoSize = true;
                cb1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Blink selector named DALI_1_BALLAST_{i}_BLINK. The handlers below read the
                // address back from this name rather than from the loop variable.
                cb1.Name = string.Format("DALI_1_BALLAST_{0}_BLINK", i);
                // Item order matters: index 0 is OFF, and any other index sets this ballast's
                // blink bit.
                cb1.Items.AddRange(new object[] { "OFF", "ON" });
                // SelectedIndex is set before the handlers are attached, so choosing OFF at
                // construction does not fire SelectedIndexChanged into the register.
                cb1.SelectedIndex = 0;
                // Focusing any of the 16 blink combos marks the single shared DALI_1_BALLAST_BLINK
                // entry Blocked. All 16 combos share that one register and differ only in the bit
                // they touch.
                cb1.Enter += new System.EventHandler(delegate (Object s, EventArgs e)
                {
                    Reg reg = registers["DALI_1_BALLAST_BLINK"];
                    reg.status = RegisterStatus.Blocked;
                    registers["DALI_1_BALLAST_BLINK"] = reg;
                });
                // Runs on every selection change, including changes made by code. Only the
                // silentUpdate check below keeps code-driven changes out of the register.
                cb1.SelectedIndexChanged += new System.EventHandler(delegate (Object s, EventArgs e)
                {
                    if (silentUpdate)
                        return;

                    Control.ControlCollection cc = GetControls().Controls;

                    // The address comes from the name. Splitting DALI_1_BALLAST_5_BLINK on '_'
                    // gives DALI, 1, BALLAST, 5 and BLINK, and element 3 parses to 5. The name
                    // format must keep the address in that fourth position.
                    int index = Convert.ToInt32((s as ComboBox).Name.Split('_')[3]);

                    // get ballast blink register
                    Reg reg = registers["DALI_1_BALLAST_BLINK"];

                    // convert to binary form
                    int bits = Convert.ToInt32(reg.value.ToString());

                    // apply bits - note - bit for index 0 is the very right one
                    if ((s as ComboBox).SelectedIndex != 0)
                        bits |= 1 << (index);
                    else
                        bits &= ~(1 << (index));

                    // save back
                    reg.status = RegisterStatus.Changed;
                    // Each combo owns the bit at its address. For ballast 5, choosing ON turns a
                    // stored 0 into 32 (1 << 5), and choosing OFF clears that bit again, leaving
                    // the other fifteen untouched. The value is parsed through its string form, as
                    // in the ON/OFF toggle.
                    reg.value = bits;

                    registers["DALI_1_BALLAST_BLINK"] = reg;
                });
                // Marking the wheel event handled stops the mouse wheel from stepping a blink
                // selection, so scrolling the page over a combo cannot silently flip a ballast's
                // blink bit.
                cb1.MouseWheel += new System.Windows.Forms.MouseEventHandler(delegate (Object s, MouseEventArgs e)
                {
                    ((HandledMouseEventArgs)e).Handled = true;
                });

                // Combo placed in column 5 of the ballast's row.
                tlpDali1Network.Controls.Add(cb1, 5, rowIndex + 1 + i);
            }

            // Skips the heading row and the 16 ballast rows: 16 + 16 + 1 gives 33 as the next free
            // row.
            rowIndex += 16 + 1;

            // drawing separator
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);

            // ballast configurations label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Caption for network-wide ballast settings on row 34. Fade rate, fade time, power on
            // level and system failure level follow on rows 35 to 38, each with a range hint in
            // column 2.
            label1.Text = "Ballasts Configurations";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Fade Rate is keyed DALI_1_FADE_RATE and edited through the shared handlers. Its hint
            // reads [1-15], while Fade Time's reads [0-15].
            label1.Text = "Fade Rate";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_fade_rate = new BackColorChangingTextBox();
            tb_fade_rate.AutoSize = true;
            tb_fade_rate.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_fade_rate.Name = "DALI_1_FADE_RATE";
            tb_fade_rate.Text = "0";
            tb_fade_rate.Enter += new System.EventHandler(textBoxEnter);
            tb_fade_rate.Leave += new System.EventHandler(textBoxLeave);
            tlpDali1Network.Controls.Add(tb_fade_rate, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            // Range hints are plain labels anchored left. Like the other hints, they do not
            // constrain what is typed.
            label1.Text = "[1-15]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 2, rowIndex++);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Fade Time";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_fade_time = new BackColorChangingTextBox();
            tb_fade_time.AutoSize = true;
            tb_fade_time.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_fade_time.Name = "DALI_1_FADE_TIME";
            tb_fade_time.Text = "0";
            tb_fade_time.Enter += new System.EventHandler(textBoxEnter);
            tb_fade_time.Leave += new System.EventHandler(textBoxLeave);
            tlpDali1Network.Controls.Add(tb_fade_time, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            // Hint for DALI_1_FADE_TIME on row 36.
            label1.Text = "[0-15]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 2, rowIndex++);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Power On Level";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_power_on_level = new BackColorChangingTextBox();
            tb_power_on_level.AutoSize = true;
            tb_power_on_level.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Power on level (row 37) and system failure level (row 38) are both editable 0-254
            // values keyed DALI_1_POWER_ON_LEVEL and DALI_1_SYSTEM_FAILURE_LEVEL.
            tb_power_on_level.Name = "DALI_1_POWER_ON_LEVEL";
            tb_power_on_level.Text = "0";
            tb_power_on_level.Enter += new System.EventHandler(textBoxEnter);
            tb_power_on_level.Leave += new System.EventHandler(textBoxLeave);
            tlpDali1Network.Controls.Add(tb_power_on_level, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            label1.Text = "[0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 2, rowIndex++);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "System Failure Level";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_system_failure_level = new BackColorChangingTextBox();
            tb_system_failure_level.AutoSize = true;
            tb_system_failure_level.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_system_failure_level.Name = "DALI_1_SYSTEM_FAILURE_LEVEL";
            tb_system_failure_level.Text = "0";
            tb_system_failure_level.Enter += new System.EventHandler(textBoxEnter);
            tb_system_failure_level.Leave += new System.EventHandler(textBoxLeave);
            tlpDali1Network.Controls.Add(tb_system_failure_level, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            label1.Text = "[0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 2, rowIndex++);

            // Ballasts Reset
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Ballasts Reset";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            Button b5 = new Button();
            b5.AutoSize = true;
            b5.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Ballasts Reset on row 39 is a command button, not a setting. It stores nothing
            // locally.
            b5.Name = "DALI_1_BALLASTS_RESET";
            b5.Text = "Ballasts Reset";
            b5.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // Sends code 11 through the network 1 key, the same route as the ON, OFF and
                // discovery buttons.
                sendHighToDevice(true, "DALI_COIL_REG_2_LIGHTING_1", 11);
            });
            tlpDali1Network.Controls.Add(b5, 1, rowIndex++);

            // drawing separator
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);

            // adding controls - label Statistics
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Statistics section on rows 41 to 44, after the spacer on row 40.
            label1.Text = "Statistics";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali1Network.SetColumnSpan(label1, 2);

            // received messages
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Received Frames";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_rx_messages_1 = new BackColorChangingTextBox();
            tb_rx_messages_1.AutoSize = true;
            tb_rx_messages_1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_rx_messages_1.Name = "DALI_1_RECEIVED_FRAMES";
            tb_rx_messages_1.Text = "0";
            tb_rx_messages_1.ReadOnly = true;
            tlpDali1Network.Controls.Add(tb_rx_messages_1, 1, rowIndex++);

            // error messages
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Error Frames";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_error_messages_1 = new BackColorChangingTextBox();
            tb_error_messages_1.AutoSize = true;
            tb_error_messages_1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Read-only counters keyed DALI_1_RECEIVED_FRAMES, DALI_1_ERORR_FRAMES and
            // DALI_1_TRANSMITTED_FRAMES. Code that fills them must use these names exactly as
            // spelled here.
            tb_error_messages_1.Name = "DALI_1_ERORR_FRAMES";
            tb_error_messages_1.Text = "0";
            tb_error_messages_1.ReadOnly = true;
            tlpDali1Network.Controls.Add(tb_error_messages_1, 1, rowIndex++);

            // sent messages
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Transmitted Frames";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali1Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_tx_messages_1 = new BackColorChangingTextBox();
            tb_tx_messages_1.AutoSize = true;
            tb_tx_messages_1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_tx_messages_1.Name = "DALI_1_TRANSMITTED_FRAMES";
            tb_tx_messages_1.Text = "0";
            tb_tx_messages_1.ReadOnly = true;
            tlpDali1Network.Controls.Add(tb_tx_messages_1, 1, rowIndex++);

            // restore page row index
            rowIndex = pageRowIndex;

            // adding controls to table layout and padding
            tlpLIGHTING_DOWN.Controls.Add(gb1);
            // The group box is added without a cell, so the panel puts it in its first free cell.
            // It then spans two columns of the wrapper.
            tlpLIGHTING_DOWN.SetColumnSpan(gb1, 2);

            // adding controls to page
            tlpLIGHTING1.Controls.Add(tlpLIGHTING_DOWN, 0, 2);
            // The finished page grid goes onto the tab page only after all its children exist.
            tpLIGHTING1.Controls.Add(tlpLIGHTING1);

            // adding lighting 2 page tab
            TabPage tpLIGHTING2 = new FocusableTabPage();
            // Lighting 2 repeats the Lighting 1 layout with DALI_2 names. Its commands and on/off
            // bit go through DALI_COIL_REG_3 instead of DALI_COIL_REG_2_LIGHTING_1.
            tpLIGHTING2.Name = "tpLIGHTING2";
            tpLIGHTING2.Text = "Lighting 2";
            tpLIGHTING2.AutoScroll = true;
            tc.TabPages.Add(tpLIGHTING2);


            // Page grid for network 2, with the same fixed cells as Lighting 1: mode panel (0,0),
            // command panel (0,1), network wrapper (0,2).
            TableLayoutPanel tlpLIGHTING2 = new FocusableTableLayoutPanel();
            tlpLIGHTING2.Name = "tlpLIGHTING2";
            tlpLIGHTING2.AutoSize = true;
            tlpLIGHTING2.ColumnCount = 3;
            // add columns
            for (int i = 0; i < tlpLIGHTING2.ColumnCount; ++i)
                tlpLIGHTING2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpLIGHTING2.Padding = new Padding(10);
            tlpLIGHTING2.Location = new Point(0, 0);
            tlpLIGHTING2.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpLIGHTING2.RowCount; ++i)
                tlpLIGHTING2.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // adding table layout panel for lighting control
            TableLayoutPanel tlpLIGHTING_UP2 = new FocusableTableLayoutPanel();
            tlpLIGHTING_UP2.Name = "tlpLIGHTING_UP2";
            tlpLIGHTING_UP2.AutoSize = true;
            tlpLIGHTING_UP2.ColumnCount = 4;
            // add columns
            for (int i = 0; i < tlpLIGHTING_UP2.ColumnCount; ++i)
                tlpLIGHTING_UP2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpLIGHTING_UP2.Padding = new Padding(10);
            tlpLIGHTING_UP2.Location = new Point(0, 0);
            tlpLIGHTING_UP2.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpLIGHTING_UP2.RowCount; ++i)
                tlpLIGHTING_UP2.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            TableLayoutPanel tlpLIGHTING_UP_SMALL2 = new FocusableTableLayoutPanel();
            tlpLIGHTING_UP_SMALL2.Name = "tlpLIGHTING_UP_SMALL2";
            tlpLIGHTING_UP_SMALL2.AutoSize = true;
            tlpLIGHTING_UP_SMALL2.ColumnCount = 3;
            // add columns
            for (int i = 0; i < tlpLIGHTING_UP_SMALL2.ColumnCount; ++i)
                tlpLIGHTING_UP_SMALL2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpLIGHTING_UP_SMALL2.Padding = new Padding(10);
            tlpLIGHTING_UP_SMALL2.Location = new Point(0, 0);
            tlpLIGHTING_UP_SMALL2.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpLIGHTING_UP_SMALL2.RowCount; ++i)
                tlpLIGHTING_UP_SMALL2.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // adding controls - Mode
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Right;
            label1.Text = "Lighting Mode";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // rowIndex was restored to 3. The mode row therefore lands on row 3 of this small
            // panel rather than row 0, and the cursor moves to 4.
            tlpLIGHTING_UP_SMALL2.Controls.Add(label1, 0, rowIndex);
            TextBox tb_lighting2Mode = new BackColorChangingTextBox();
            tb_lighting2Mode.AutoSize = true;
            tb_lighting2Mode.Anchor = AnchorStyles.Right;
            tb_lighting2Mode.Name = "LIGHTING_2_MODE";
            tb_lighting2Mode.Text = "Unknown";
            tb_lighting2Mode.ReadOnly = true;
            // LIGHTING_2_MODE is the lookup key for network 2's mode display, and the box spans
            // columns 1 and 2 like its network 1 counterpart.
            tlpLIGHTING_UP_SMALL2.Controls.Add(tb_lighting2Mode, 1, rowIndex++);
            tlpLIGHTING_UP_SMALL2.SetColumnSpan(tb_lighting2Mode, 2);

            tlpLIGHTING2.Controls.Add(tlpLIGHTING_UP_SMALL2, 0, 0);

            // adding controls - Digital Lighting Control
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Digital Lighting Control";
            label1.Name = "DIGITAL_LIGHTING_CONTROL_2";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // Caption on row 4 of tlpLIGHTING_UP2, named DIGITAL_LIGHTING_CONTROL_2. The LED and
            // both buttons follow on row 5, leaving the cursor at 6.
            tlpLIGHTING_UP2.Controls.Add(label1, 0, rowIndex++);
            SFAR.LED.LED led3 = new SFAR.LED.LED();
            led3.Name = "LIGHTING_2_CURRENT_STATUS_LED";
            led3.ColorOn = Color.LimeGreen;
            led3.Anchor = AnchorStyles.None;
            // LED keyed LIGHTING_2_CURRENT_STATUS_LED, set only by code that finds it by name.
            tlpLIGHTING_UP2.Controls.Add(led3, 0, rowIndex);

            Button btn3 = new Button();
            btn3.AutoSize = true;
            btn3.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            btn3.Name = "DALI_2_LIGHTING_ON";
            btn3.Text = "Lighting 2 ON";
            btn3.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // Code 1 through DALI_COIL_REG_3 is network 2's ON command. The code values match
                // those used on the network 1 key.
                sendHighToDevice(true, "DALI_COIL_REG_3",1);
            });

            tlpLIGHTING_UP2.Controls.Add(btn3, 1, rowIndex);

            // adding button - DALI Net2 OFF
            Button btn4 = new Button();

            btn4.AutoSize = true;
            btn4.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            btn4.Name = "DALI_2_LIGHTING_OFF";
            btn4.Text = "Lighting 2 OFF";
            // Code 2 on DALI_COIL_REG_3 is the OFF command for network 2.
            btn4.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // sending appropriate control - 0x00000002
                sendHighToDevice(true, "DALI_COIL_REG_3", 2);
            });

            tlpLIGHTING_UP2.Controls.Add(btn4, 2, rowIndex++);

            tlpLIGHTING2.Controls.Add(tlpLIGHTING_UP2, 0, 1);

            TableLayoutPanel tlpLIGHTING_DOWN2 = new FocusableTableLayoutPanel();
            // The Name string is tlpLIGHTING_DOWN_2, not the variable name. Lookups by name must
            // use the string.
            tlpLIGHTING_DOWN2.Name = "tlpLIGHTING_DOWN_2";
            tlpLIGHTING_DOWN2.AutoSize = true;
            tlpLIGHTING_DOWN2.ColumnCount = 3;
            // add columns
            for (int i = 0; i < tlpLIGHTING_DOWN2.ColumnCount; ++i)
                tlpLIGHTING_DOWN2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpLIGHTING_DOWN2.Padding = new Padding(10);
            tlpLIGHTING_DOWN2.Location = new Point(0, 0);
            tlpLIGHTING_DOWN2.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpLIGHTING_DOWN2.RowCount; ++i)
                tlpLIGHTING_DOWN2.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // adding network group box
            GroupBox gb2 = new GroupBox();
            gb2.AutoSize = true;
            gb2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            gb2.Name = "lighting2GroupBox";
            gb2.Text = "DALI 2 Network";

            // Declared with the FocusableTableLayoutPanel type rather than TableLayoutPanel. It is
            // configured and filled exactly like the DALI 1 table.
            FocusableTableLayoutPanel tlpDali2Network = new FocusableTableLayoutPanel();
            tlpDali2Network.Name = "tlpDali2Network";
            tlpDali2Network.AutoSize = true;
            tlpDali2Network.ColumnCount = 6;
            // add columns
            for (int i = 0; i < tlpDali2Network.ColumnCount; ++i)
                tlpDali2Network.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpDali2Network.Padding = new Padding(10);
            tlpDali2Network.Location = new Point(0, 0);
            tlpDali2Network.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpDali2Network.RowCount; ++i)
                tlpDali2Network.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Saves the page cursor (6) and restarts at row 0. The table then uses the same row
            // numbers as DALI 1: switch rows 1-2, discovery 5-10, ballast grid 17-32, settings
            // 35-39 and statistics 42-44.
            pageRowIndex = rowIndex;
            rowIndex = 0;

            // adding controls - Switch
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Switch";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);

            // Switch type
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Switch Type";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_switch_type2 = new BackColorChangingTextBox();
            tb_switch_type2.AutoSize = true;
            tb_switch_type2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_switch_type2.Name = "DALI_2_SWITCH_TYPE";
            tb_switch_type2.Text = "Unknown";
            tb_switch_type2.ReadOnly = true;
            tlpDali2Network.Controls.Add(tb_switch_type2, 1, rowIndex++);

            // Switch control
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Switch Control";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_switch_control2 = new BackColorChangingTextBox();
            tb_switch_control2.AutoSize = true;
            tb_switch_control2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_switch_control2.Name = "DALI_2_SWITCH_CONTROL";
            tb_switch_control2.Text = "Unknown";
            tb_switch_control2.ReadOnly = true;
            tlpDali2Network.Controls.Add(tb_switch_control2, 1, rowIndex++);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);

            // adding controls - Ballast Discovery label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Ballasts Discovery";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);

            // Number Of Ballasts Discovered
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Number Of Ballasts Discovered";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_num_of_ballasts2 = new BackColorChangingTextBox();
            tb_num_of_ballasts2.AutoSize = true;
            tb_num_of_ballasts2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_num_of_ballasts2.Name = "DALI_2_NUMBER_OF_BALLASTS_DISCOVERED";
            tb_num_of_ballasts2.Text = "0";
            tb_num_of_ballasts2.ReadOnly = true;
            tlpDali2Network.Controls.Add(tb_num_of_ballasts2, 1, rowIndex++);

            // Discovery Progress
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Discovery Progress";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_discovery_progress2 = new BackColorChangingTextBox();
            tb_discovery_progress2.AutoSize = true;
            tb_discovery_progress2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_discovery_progress2.Name = "DALI_2_DISCOVERY_PROGRESS";
            tb_discovery_progress2.Text = "0";
            tb_discovery_progress2.ReadOnly = true;
            tlpDali2Network.Controls.Add(tb_discovery_progress2, 1, rowIndex++);

            // Discovery New
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Discovery New";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            Button b21 = new Button();
            b21.AutoSize = true;
            b21.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            b21.Name = "DALI_2_DISCOVERY_NEW";
            b21.Text = "Discovery New";
            b21.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // Discovery New, Replace, Add and Delete Short Addresses send codes 12, 13, 14 and
                // 15 through DALI_COIL_REG_3, in that order down the table.
                sendHighToDevice(true, "DALI_COIL_REG_3", 12);
            });
            tlpDali2Network.Controls.Add(b21, 1, rowIndex++);

            // Discovery Replace
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Discovery Replace";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            Button b22 = new Button();
            b22.AutoSize = true;
            b22.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            b22.Name = "DALI_2_DISCOVERY_REPLACE";
            b22.Text = "Discovery Replace";
            b22.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // Code 13 on the network 2 key.
                sendHighToDevice(true, "DALI_COIL_REG_3", 13);
            });
            tlpDali2Network.Controls.Add(b22, 1, rowIndex++);

            // Discovery Add
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Discovery Add";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            Button b23 = new Button();
            b23.AutoSize = true;
            b23.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            b23.Name = "DALI_2_DISCOVERY_ADD";
            b23.Text = "Discovery Add";
            b23.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // Code 14 on the network 2 key.
                sendHighToDevice(true, "DALI_COIL_REG_3", 14);
            });
            tlpDali2Network.Controls.Add(b23, 1, rowIndex++);

            // Delete Short Addresses
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Delete Short Addresses";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            Button b24 = new Button();
            b24.AutoSize = true;
            b24.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            b24.Name = "DALI_2_DELETE_SHORT_ADDRESSES";
            b24.Text = "Delete Short Addresses";
            b24.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // Code 15 on the network 2 key.
                sendHighToDevice(true, "DALI_COIL_REG_3", 15);
            });
            tlpDali2Network.Controls.Add(b24, 1, rowIndex++);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);

            // adding controls - Ballasts Control label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Ballasts Control";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);

            // added ON/OFF state checkbox control
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "ON/OFF State";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            SFAR.LED.LED led4 = new SFAR.LED.LED();
            led4.Name = "ON_OFF_STATE_2_CURRENT_STATUS_LED";
            led4.ColorOn = Color.LimeGreen;
            led4.Anchor = AnchorStyles.None;
            tlpDali2Network.Controls.Add(led4, 1, rowIndex);

            CheckBox cb2 = new CheckBox();
            cb2.AutoSize = true;
            cb2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Named ON_OFF_STATE_2, while the network 1 toggle is plain ON_OFF_STATE. Name-based
            // lookups cannot derive one name from the other by a number suffix.
            cb2.Name = "ON_OFF_STATE_2";
            cb2.Appearance = Appearance.Button;
            cb2.Text = "OFF";
            cb2.TextAlign = ContentAlignment.MiddleCenter;
            // Same rule as the network 1 toggle, applied to DALI_COIL_REG_3. It relabels first,
            // stops during silentUpdate, then edits bit 0 and marks the entry Changed.
            cb2.CheckedChanged += new System.EventHandler(delegate (Object a, EventArgs b)
            {
                if ((a as CheckBox).Checked == true)
                    (a as CheckBox).Text = "ON";
                else
                    (a as CheckBox).Text = "OFF";

                // During silentUpdate, only the caption follows Checked and the register stays
                // untouched.
                if (silentUpdate)
                    return;

                Control.ControlCollection cc = GetControls().Controls;

                // get lighting 2 config register
                Reg reg = registers["DALI_COIL_REG_3"];

                // convert to binary form
                int bits = Convert.ToInt32(reg.value.ToString());

                // apply bits - note - bit for index 0 is the very right one
                if ((a as CheckBox).Checked == false)
                    bits |= 1 << 0;
                else
                    bits &= ~(1 << 0);

                // save back
                reg.value = bits;

                reg.status = RegisterStatus.Changed;

                // Unchecked sets bit 0 and checked clears it. For example, a stored 2 becomes 3 on
                // uncheck. The entry is then stored back under DALI_COIL_REG_3.
                registers["DALI_COIL_REG_3"] = reg;
            });
            // Toggle in column 2 of row 13, beside the LED keyed
            // ON_OFF_STATE_2_CURRENT_STATUS_LED.
            tlpDali2Network.Controls.Add(cb2, 2, rowIndex++);

            // Dimming State
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Dimming State";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_dimming_state2 = new BackColorChangingTextBox();
            tb_dimming_state2.AutoSize = true;
            tb_dimming_state2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Network 2's broadcast dimming value, keyed DALI_2_BROADCAST_SETPOINT and edited
            // through the shared handlers.
            tb_dimming_state2.Name = "DALI_2_BROADCAST_SETPOINT";
            tb_dimming_state2.Text = "0";
            tb_dimming_state2.Enter += new System.EventHandler(textBoxEnter);
            tb_dimming_state2.Leave += new System.EventHandler(textBoxLeave);
            tlpDali2Network.Controls.Add(tb_dimming_state2, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            label1.Text = "[0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 2, rowIndex++);

            // appending network controls with columns and rows and padding

            gb2.Controls.Add(tlpDali2Network);

            // Same 10 by 15 px offset inside the group box as the DALI 1 table.
            tlpDali2Network.Location = new Point(10, 15);

            // drawing separator
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);
            // ballast configurations label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Ballast Address";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            // actual lvl label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Actual Level [0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 1, rowIndex);

            // setpoint label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Setpoint [0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 2, rowIndex);

            // min value label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Minimum [0-253]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 3, rowIndex);

            // max value label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Maximum [1-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 4, rowIndex);

            // blink value label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Blink";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 5, rowIndex);

            // Same 16-row grid for addresses 0 to 15, keyed DALI_2_BALLAST_{i}_*. The blink combos
            // all share the DALI_2_BALLAST_BLINK register.
            for (int i = 0; i <= 15; i++)
            {
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = i.ToString();
                label1.TextAlign = ContentAlignment.MiddleCenter;
                // Address caption in column 0, on rows 17 to 32 as in the first network.
                tlpDali2Network.Controls.Add(label1, 0, rowIndex + 1 + i);

                TextBox tb_ballast_status2 = new BackColorChangingTextBox();
                tb_ballast_status2.AutoSize = true;
                tb_ballast_status2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_ballast_status2.Name = string.Format("DALI_2_BALLAST_{0}_STATUS", i);
                tb_ballast_status2.Text = "0";
                tb_ballast_status2.ReadOnly = true;
                tlpDali2Network.Controls.Add(tb_ballast_status2, 1, rowIndex + 1 + i);

                TextBox tb_setpoint2 = new BackColorChangingTextBox();
                tb_setpoint2.AutoSize = true;
                tb_setpoint2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_setpoint2.Name = string.Format("DALI_2_BALLAST_{0}_SETPOINT", i);
                tb_setpoint2.Text = "0";
                tb_setpoint2.Enter += new System.EventHandler(textBoxEnter);
                tb_setpoint2.Leave += new System.EventHandler(textBoxLeave);
                tlpDali2Network.Controls.Add(tb_setpoint2, 2, rowIndex + 1 + i);

                TextBox tb_min_value2 = new BackColorChangingTextBox();
                tb_min_value2.AutoSize = true;
                tb_min_value2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_min_value2.Name = string.Format("DALI_2_BALLAST_{0}_MINIMUM", i);
                tb_min_value2.Text = "0";
                tb_min_value2.Enter += new System.EventHandler(textBoxEnter);
                tb_min_value2.Leave += new System.EventHandler(textBoxLeave);
                tlpDali2Network.Controls.Add(tb_min_value2, 3, rowIndex + 1 + i);

                TextBox tb_max_value2 = new BackColorChangingTextBox();
                tb_max_value2.AutoSize = true;
                tb_max_value2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_max_value2.Name = string.Format("DALI_2_BALLAST_{0}_MAXIMUM", i);
                tb_max_value2.Text = "0";
                tb_max_value2.Enter += new System.EventHandler(textBoxEnter);
                tb_max_value2.Leave += new System.EventHandler(textBoxLeave);
                tlpDali2Network.Controls.Add(tb_max_value2, 4, rowIndex + 1 + i);

                var cb3 = new ComboBox();
                cb3.AutoSize = true;
                cb3.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                cb3.Name = string.Format("DALI_2_BALLAST_{0}_BLINK", i);
                cb3.Items.AddRange(new object[] { "OFF", "ON" });
                cb3.SelectedIndex = 0;
                // Focusing any DALI 2 blink combo marks the shared DALI_2_BALLAST_BLINK entry
                // Blocked.
                cb3.Enter += new System.EventHandler(delegate (Object s, EventArgs e)
                {
                    Reg reg = registers["DALI_2_BALLAST_BLINK"];
                    reg.status = RegisterStatus.Blocked;
                    registers["DALI_2_BALLAST_BLINK"] = reg;
                });
                // Selection changes write the address's bit into DALI_2_BALLAST_BLINK unless
                // silentUpdate is set.
                cb3.SelectedIndexChanged += new System.EventHandler(delegate (Object s, EventArgs e)
                {
                    if (silentUpdate)
                        return;

                    Control.ControlCollection cc = GetControls().Controls;

                    // Element 3 of a name such as DALI_2_BALLAST_12_BLINK split on '_' is 12. That
                    // address maps to bit 12 (4096).
                    int index = Convert.ToInt32((s as ComboBox).Name.Split('_')[3]);

                    // get ballast blink register
                    Reg reg = registers["DALI_2_BALLAST_BLINK"];

                    // convert to binary form
                    int bits = Convert.ToInt32(reg.value);

                    // apply bits - note - bit for index 0 is the very right one
                    if ((s as ComboBox).SelectedIndex != 0)
                        bits |= 1 << (index);
                    else
                        bits &= ~(1 << (index));

                    // save back
                    reg.status = RegisterStatus.Changed;
                    // Here value goes to Convert.ToInt32 directly rather than through its string
                    // form, so the stored object must be convertible to Int32 as it is. ON ORs in
                    // 1 << index and OFF masks it out.
                    reg.value = bits;

                    registers["DALI_2_BALLAST_BLINK"] = reg;
                });
                cb3.MouseWheel += new System.Windows.Forms.MouseEventHandler(delegate (Object s, MouseEventArgs e)
                {
                    ((HandledMouseEventArgs)e).Handled = true;
                });

                tlpDali2Network.Controls.Add(cb3, 5, rowIndex + 1 + i);
            }

            // Next free row is again 33 after the heading and the 16 ballast rows.
            rowIndex += 16 + 1;

            // drawing separator
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);

            // ballast configurations label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Ballasts Configurations";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Fade Rate";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_fade_rate2 = new BackColorChangingTextBox();
            tb_fade_rate2.AutoSize = true;
            tb_fade_rate2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_fade_rate2.Name = "DALI_2_FADE_RATE";
            tb_fade_rate2.Text = "0";
            tb_fade_rate2.Enter += new System.EventHandler(textBoxEnter);
            tb_fade_rate2.Leave += new System.EventHandler(textBoxLeave);
            tlpDali2Network.Controls.Add(tb_fade_rate2, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            label1.Text = "[1-15]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 2, rowIndex++);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Fade Time";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_fade_time2 = new BackColorChangingTextBox();
            tb_fade_time2.AutoSize = true;
            tb_fade_time2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_fade_time2.Name = "DALI_2_FADE_TIME";
            tb_fade_time2.Text = "0";
            tb_fade_time2.Enter += new System.EventHandler(textBoxEnter);
            tb_fade_time2.Leave += new System.EventHandler(textBoxLeave);
            tlpDali2Network.Controls.Add(tb_fade_time2, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            label1.Text = "[0-15]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 2, rowIndex++);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Power On Level";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_power_on_level2 = new BackColorChangingTextBox();
            tb_power_on_level2.AutoSize = true;
            tb_power_on_level2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_power_on_level2.Name = "DALI_2_POWER_ON_LEVEL";
            tb_power_on_level2.Text = "0";
            tb_power_on_level2.Enter += new System.EventHandler(textBoxEnter);
            tb_power_on_level2.Leave += new System.EventHandler(textBoxLeave);
            tlpDali2Network.Controls.Add(tb_power_on_level2, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            label1.Text = "[0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 2, rowIndex++);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "System Failure Level";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_system_failure_level2 = new BackColorChangingTextBox();
            tb_system_failure_level2.AutoSize = true;
            tb_system_failure_level2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_system_failure_level2.Name = "DALI_2_SYSTEM_FAILURE_LEVEL";
            tb_system_failure_level2.Text = "0";
            tb_system_failure_level2.Enter += new System.EventHandler(textBoxEnter);
            tb_system_failure_level2.Leave += new System.EventHandler(textBoxLeave);
            tlpDali2Network.Controls.Add(tb_system_failure_level2, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left;
            label1.Text = "[0-254]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 2, rowIndex++);

            // Ballasts Reset
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Ballasts Reset";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            Button b25 = new Button();
            b25.AutoSize = true;
            b25.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            b25.Name = "DALI_2_BALLASTS_RESET";
            b25.Text = "Ballasts Reset";
            b25.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // Ballasts Reset for network 2 sends code 11 through DALI_COIL_REG_3.
                sendHighToDevice(true, "DALI_COIL_REG_3", 11);
            });
            tlpDali2Network.Controls.Add(b25, 1, rowIndex++);

            // drawing separator
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);

            // adding controls - label Statistics
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Statistics";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex++);
            tlpDali2Network.SetColumnSpan(label1, 2);

            // received messages
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Received Frames";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_rx_messages_2 = new BackColorChangingTextBox();
            tb_rx_messages_2.AutoSize = true;
            tb_rx_messages_2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_rx_messages_2.Name = "DALI_2_RECEIVED_FRAMES";
            tb_rx_messages_2.Text = "0";
            tb_rx_messages_2.ReadOnly = true;
            tlpDali2Network.Controls.Add(tb_rx_messages_2, 1, rowIndex++);

            // error messages
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Error Frames";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_error_messages_2 = new BackColorChangingTextBox();
            tb_error_messages_2.AutoSize = true;
            tb_error_messages_2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Counters keyed DALI_2_RECEIVED_FRAMES, DALI_2_ERORR_FRAMES and
            // DALI_2_TRANSMITTED_FRAMES, spelled exactly as the lookups must use them.
            tb_error_messages_2.Name = "DALI_2_ERORR_FRAMES";
            tb_error_messages_2.Text = "0";
            tb_error_messages_2.ReadOnly = true;
            tlpDali2Network.Controls.Add(tb_error_messages_2, 1, rowIndex++);

            // sent messages
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Transmitted Frames";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDali2Network.Controls.Add(label1, 0, rowIndex);
            TextBox tb_tx_messages_2 = new BackColorChangingTextBox();
            tb_tx_messages_2.AutoSize = true;
            tb_tx_messages_2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb_tx_messages_2.Name = "DALI_2_TRANSMITTED_FRAMES";
            tb_tx_messages_2.Text = "0";
            tb_tx_messages_2.ReadOnly = true;
            tlpDali2Network.Controls.Add(tb_tx_messages_2, 1, rowIndex++);

            // restore page row index
            rowIndex = pageRowIndex;

            // adding controls to table layout and padding
            tlpLIGHTING_DOWN2.Controls.Add(gb2);
            // Group box added to the wrapper's first free cell and spanning two columns, as on
            // Lighting 1.
            tlpLIGHTING_DOWN2.SetColumnSpan(gb2, 2);

            // adding controls to page
            tlpLIGHTING2.Controls.Add(tlpLIGHTING_DOWN2, 0, 2);            

            // rowIndex was restored to 6 just above, and the Blind page and the Sensors header
            // continue from that value.
            tpLIGHTING2.Controls.Add(tlpLIGHTING2);


            // page #4 - motoric
            if (is2D1B)
            {
                // Built only when is2D1B is set. Because it is added after Lighting 2, it becomes
                // the third tab and moves every later page up one index.
                TabPage tpMOTOR = new FocusableTabPage();
                tpMOTOR.Name = "tpMOTOR";
                tpMOTOR.Text = "Blind";
                tc.TabPages.Add(tpMOTOR);

                // Three-column grid for the blind settings. Rows are placed by the running
                // rowIndex rather than starting at 0.
                TableLayoutPanel tlpMOTOR = new FocusableTableLayoutPanel();
                tlpMOTOR.Name = "tlpMOTOR";
                tlpMOTOR.AutoSize = true;
                tlpMOTOR.ColumnCount = 3;
                // add columns
                for (int i = 0; i < tlpMOTOR.ColumnCount; ++i)
                    tlpMOTOR.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                tlpMOTOR.Padding = new Padding(10);
                tlpMOTOR.Location = new Point(0, 0);
                tlpMOTOR.RowCount = 20;
                // add rows
                for (int i = 0; i < tlpMOTOR.RowCount; ++i)
                    tlpMOTOR.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                // Configuration label
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Blind Configuration";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                // rowIndex is not reset for this page and still holds 6. The caption takes row 6,
                // and the rows below run to row 18, leaving the cursor at 19 for the Sensors
                // header.
                tlpMOTOR.Controls.Add(label1, 0, rowIndex++);
                tlpMOTOR.SetColumnSpan(label1, 2);

                // adding controls - Blind State
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Blind State [%]";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex);
                TextBox tb_blind_state = new BackColorChangingTextBox();
                tb_blind_state.AutoSize = true;
                tb_blind_state.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Blind state and slats state are editable percentage boxes starting at 1. They
                // use the shared enter and leave handlers under the names BLIND_STATE and
                // SLATS_STATE.
                tb_blind_state.Name = "BLIND_STATE";
                tb_blind_state.Text = "1";
                tb_blind_state.Enter += new System.EventHandler(textBoxEnter);
                tb_blind_state.Leave += new System.EventHandler(textBoxLeave);
                tlpMOTOR.Controls.Add(tb_blind_state, 1, rowIndex++);

                // adding controls - Slats State
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Slats State [%]";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex);
                TextBox tb_slats_state = new BackColorChangingTextBox();
                tb_slats_state.AutoSize = true;
                tb_slats_state.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_slats_state.Name = "SLATS_STATE";
                tb_slats_state.Text = "1";
                tb_slats_state.Enter += new System.EventHandler(textBoxEnter);
                tb_slats_state.Leave += new System.EventHandler(textBoxLeave);
                tlpMOTOR.Controls.Add(tb_slats_state, 1, rowIndex++);

                // drawing separator
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex++);
                tlpMOTOR.SetColumnSpan(label1, 2);

                // adding controls - Blind Up Time
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Blind Up Time [ms]";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex);
                TextBox tb_blind_up_time = new BackColorChangingTextBox();
                tb_blind_up_time.AutoSize = true;
                tb_blind_up_time.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Timing values (BLIND_UP_TIME, BLIND_DOWN_TIME, SLATS_OPENING_TIME) and
                // SLATS_NUMBER_OF_STEPS are editable boxes starting at 1, all through the shared
                // handlers.
                tb_blind_up_time.Name = "BLIND_UP_TIME";
                tb_blind_up_time.Text = "1";
                tb_blind_up_time.Enter += new System.EventHandler(textBoxEnter);
                tb_blind_up_time.Leave += new System.EventHandler(textBoxLeave);
                tlpMOTOR.Controls.Add(tb_blind_up_time, 1, rowIndex++);

                // adding controls - Blind Down Time
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Blind Down Time [ms]";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex);
                TextBox tb_blind_down_time = new BackColorChangingTextBox();
                tb_blind_down_time.AutoSize = true;
                tb_blind_down_time.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_blind_down_time.Name = "BLIND_DOWN_TIME";
                tb_blind_down_time.Text = "1";
                tb_blind_down_time.Enter += new System.EventHandler(textBoxEnter);
                tb_blind_down_time.Leave += new System.EventHandler(textBoxLeave);
                tlpMOTOR.Controls.Add(tb_blind_down_time, 1, rowIndex++);

                // adding controls - Slats Opening Time
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Slats Opening Time [ms]";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex);
                TextBox tb_slats_opening_time = new BackColorChangingTextBox();
                tb_slats_opening_time.AutoSize = true;
                tb_slats_opening_time.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_slats_opening_time.Name = "SLATS_OPENING_TIME";
                tb_slats_opening_time.Text = "1";
                tb_slats_opening_time.Enter += new System.EventHandler(textBoxEnter);
                tb_slats_opening_time.Leave += new System.EventHandler(textBoxLeave);
                tlpMOTOR.Controls.Add(tb_slats_opening_time, 1, rowIndex++);

                // adding controls - Slats Number Of Steps
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Slats Number Of Steps";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex);
                TextBox tb_slats_number_of_steps = new BackColorChangingTextBox();
                tb_slats_number_of_steps.AutoSize = true;
                tb_slats_number_of_steps.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tb_slats_number_of_steps.Name = "SLATS_NUMBER_OF_STEPS";
                tb_slats_number_of_steps.Text = "1";
                tb_slats_number_of_steps.Enter += new System.EventHandler(textBoxEnter);
                tb_slats_number_of_steps.Leave += new System.EventHandler(textBoxLeave);
                tlpMOTOR.Controls.Add(tb_slats_number_of_steps, 1, rowIndex++);

                // drawing separator
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex++);
                tlpMOTOR.SetColumnSpan(label1, 2);

                // adding controls - Blind Off Delay
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Blind Off Delay [%]";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex);
                TextBox tb_blind_off_delay = new BackColorChangingTextBox();
                tb_blind_off_delay.AutoSize = true;
                tb_blind_off_delay.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // BLIND_OFF_DELAY sits alone between two spacers, on row 15.
                tb_blind_off_delay.Name = "BLIND_OFF_DELAY";
                tb_blind_off_delay.Text = "1";
                tb_blind_off_delay.Enter += new System.EventHandler(textBoxEnter);
                tb_blind_off_delay.Leave += new System.EventHandler(textBoxLeave);
                tlpMOTOR.Controls.Add(tb_blind_off_delay, 1, rowIndex++);

                // drawing separator
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex++);
                tlpMOTOR.SetColumnSpan(label1, 2);

                // adding controls - Slats Blocking Local
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Slats Blocking Local";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex);
                CheckBox cb_slats1 = new CheckBox();
                cb_slats1.AutoSize = true;
                cb_slats1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Toggle whose name doubles as its register key, SLATS_BLOCKING_LOCAL.
                cb_slats1.Name = "SLATS_BLOCKING_LOCAL";
                cb_slats1.Appearance = Appearance.Button;
                cb_slats1.Text = "OFF";
                cb_slats1.TextAlign = ContentAlignment.MiddleCenter;
                cb_slats1.CheckedChanged += new System.EventHandler(delegate (Object a, EventArgs b)
                {
                    if ((a as CheckBox).Checked == true)
                        (a as CheckBox).Text = "ON";
                    else
                        (a as CheckBox).Text = "OFF";

                    // During silentUpdate, only the caption follows Checked.
                    if (silentUpdate)
                        return;

                    Control.ControlCollection cc = GetControls().Controls;

                    Reg reg = registers["SLATS_BLOCKING_LOCAL"];
                    // The register takes the whole value from the toggle, 1 when checked and 0
                    // when not. No other bits are kept, unlike the bit edits used on the lighting
                    // pages.
                    reg.value = (a as CheckBox).Checked == true ? 1 : 0;
                    reg.status = RegisterStatus.Changed;
                    registers["SLATS_BLOCKING_LOCAL"] = reg;
                });

                tlpMOTOR.Controls.Add(cb_slats1, 1, rowIndex++);

                // adding controls - Blind Control Mode
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Blind Control Mode";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpMOTOR.Controls.Add(label1, 0, rowIndex);
                TextBox tb_blind_control_mode1 = new BackColorChangingTextBox();
                tb_blind_control_mode1.AutoSize = true;
                tb_blind_control_mode1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Read-only mode display keyed BLIND_CONTROL_MODE, showing Blind until filled.
                tb_blind_control_mode1.Name = "BLIND_CONTROL_MODE";
                tb_blind_control_mode1.Text = "Blind";
                tb_blind_control_mode1.ReadOnly = true;
                tlpMOTOR.Controls.Add(tb_blind_control_mode1, 1, rowIndex++);

                // The grid is attached inside the if, so no blind control or register handler
                // exists without is2D1B.
                tpMOTOR.Controls.Add(tlpMOTOR);
            }
            // page #3 - SI
            TabPage tpSI = new FocusableTabPage();
            // The Sensors page is always built. Its header row uses rowIndex as the earlier pages
            // left it: 6 without the Blind page, 19 with it.
            tpSI.Name = "tpSI";
            tpSI.Text = "Sensors";
            tc.TabPages.Add(tpSI);

            TableLayoutPanel tlpSI = new FocusableTableLayoutPanel();
            tlpSI.Name = "tlpSI";
            tlpSI.AutoSize = true;
            // Ten columns are declared for the sensor grid. The headings and per-sensor controls
            // fill columns 0 to 6.
            tlpSI.ColumnCount = 10;
            // add columns
            for (int i = 0; i < tlpSI.ColumnCount; ++i)
                tlpSI.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpSI.Padding = new Padding(10);
            tlpSI.Location = new Point(0, 0);
            tlpSI.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpSI.RowCount; ++i)
                tlpSI.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Input Name
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Input Name";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpSI.Controls.Add(label1, 0, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // The \n in the caption breaks Input State over two lines so the narrow LED column
            // stays narrow.
            label1.Text = "Input\nState";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpSI.Controls.Add(label1, 1, rowIndex);

            // Input Blocking
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Input Blocking";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpSI.Controls.Add(label1, 2, rowIndex);

            // PIR Type
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "PIR Type";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpSI.Controls.Add(label1, 3, rowIndex);

            // Control Mode
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Control Mode";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpSI.Controls.Add(label1, 4, rowIndex);

            // PIR Off delay
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "PIR Off Delay [s]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpSI.Controls.Add(label1, 5, rowIndex);

            // PIR Status
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "PIR Status";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpSI.Controls.Add(label1, 6, rowIndex);

            // One row per sensor, for noOfSI sensors, at rowIndex + i + 1, directly under the
            // headings. Names use the zero-based i (SI0_..., PIR0_...), while the visible caption
            // shows i + 1 (S1...).
            for (int i = 0; i < noOfSI; i++)
            {
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = string.Format("S{0}", (i + 1));
                label1.TextAlign = ContentAlignment.MiddleCenter;
                // Caption on the sensor's row. With the header at row 6, sensor S1 sits on row 7.
                tlpSI.Controls.Add(label1, 0, rowIndex + i + 1);

                SFAR.LED.LED led = new SFAR.LED.LED();
                // Input state LED keyed SI{i}_FLAG, set by code that finds it by name.
                led.Name = string.Format("SI{0}_FLAG", i);
                led.ColorOn = Color.LimeGreen;
                led.Anchor = AnchorStyles.None;
                tlpSI.Controls.Add(led, 1, rowIndex + i + 1);

                CheckBox tbx1 = new CheckBox();
                tbx1.AutoSize = true;
                tbx1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Name and register key match, SI{i}_INPUT_BLOCKING. Each sensor has its own
                // register rather than a shared bit field.
                tbx1.Name = string.Format("SI{0}_INPUT_BLOCKING", i);
                tbx1.Appearance = Appearance.Button;
                tbx1.Text = "OFF";
                tbx1.TextAlign = ContentAlignment.MiddleCenter;
                // Relabels first, then stops during silentUpdate, then edits bit 3 of the sensor's
                // own register.
                tbx1.CheckedChanged += new System.EventHandler(delegate (Object a, EventArgs b)
                {
                    if ((a as CheckBox).Checked == true)
                        (a as CheckBox).Text = "ON";
                    else
                        (a as CheckBox).Text = "OFF";

                    if (silentUpdate)
                        return;

                    Control.ControlCollection cc = GetControls().Controls;

                    // Takes the one character at position 2 of the name and adds 1. The key below
                    // subtracts it again, so SI3_INPUT_BLOCKING reads 3, becomes 4, and the
                    // register used is SI3_INPUT_BLOCKING.
                    int index = Convert.ToInt32((a as CheckBox).Name.Substring(2, 1)) + 1; // Device count starts from 1

                    // get input blocking register
                    Reg reg = registers[string.Format("SI{0}_INPUT_BLOCKING", index - 1)];

                    // convert to binary form
                    int bits = Convert.ToInt32(reg.value);

                    // apply bits - note - bit for index 0 is the very right one
                    if ((a as CheckBox).Checked == true)
                        bits |= 1 << 3;
                    else
                        bits &= ~(1 << 3);

                    // save back
                    reg.value = bits;

                    // Checked sets bit 3 and unchecked clears it, keeping the other bits. For
                    // example, a stored 1 becomes 9 (1 | 8) when checked.
                    reg.status = RegisterStatus.Changed;
                    // Stored back under the key rebuilt from the parsed index, which equals the
                    // check box's own name.
                    registers[string.Format("SI{0}_INPUT_BLOCKING", index - 1)] = reg;
                });
                tlpSI.Controls.Add(tbx1, 2, rowIndex + i + 1);

                // adding PIR Type combobox
                var cb1 = new ComboBox();
                cb1.Name = string.Format("SI{0}_PIR_TYPE", i);
                // Items are NO and NC padded with spaces. The padding feeds into the width
                // computed just below.
                cb1.Items.AddRange(new[] { "  NO  ", "  NC  " });
                cb1.SelectedIndex = 0;
                // Width comes from DropDownWidth after the items exist, so it is computed from the
                // padded texts.
                cb1.Width = DropDownWidth(cb1);
                // The register key is the combo's own name, for example SI0_PIR_TYPE. The name
                // must match a registers key or the lookup fails. Focus marks that entry Blocked.
                cb1.Enter += new System.EventHandler(delegate (Object s, EventArgs e)
                {
                    Reg reg = registers[(s as ComboBox).Name];
                    reg.status = RegisterStatus.Blocked;
                    registers[(s as ComboBox).Name] = reg;
                });
                // Runs on each selection change after construction, because SelectedIndex was set
                // before this handler was attached.
                cb1.SelectedIndexChanged += new System.EventHandler(delegate (Object s, EventArgs e)
                {
                    if (silentUpdate)
                        return;

                    Reg reg = registers[(s as ComboBox).Name];
                    reg.status = RegisterStatus.Changed;
                    // Writes SelectedIndex + 5 as the whole value: NO (index 0) stores 5 and NC
                    // (index 1) stores 6.
                    UInt16 data = (UInt16)((s as ComboBox).SelectedIndex + 5);
                    reg.value = data;

                    registers[(s as ComboBox).Name] = reg;
                });
                tlpSI.Controls.Add(cb1, 3, rowIndex + i + 1);

                TextBox tb4 = new BackColorChangingTextBox();
                tb4.AutoSize = true;
                tb4.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Read-only control mode box keyed SI{i}_CONTROL_MODE, starting at 1.
                tb4.Name = string.Format("SI{0}_CONTROL_MODE", i);
                tb4.Text = "1";
                tb4.ReadOnly = true;
                tlpSI.Controls.Add(tb4, 4, rowIndex + i + 1);

                TextBox tb2 = new BackColorChangingTextBox();
                tb2.AutoSize = true;
                tb2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // The off delay is named PIR{i}_OFF_DELAY rather than SI{i}_.... It starts as
                // Unknown and is edited through the shared handlers.
                tb2.Name = string.Format("PIR{0}_OFF_DELAY", i);
                tb2.Text = "Unknown";
                tb2.Enter += new System.EventHandler(textBoxEnter);
                tb2.Leave += new System.EventHandler(textBoxLeave);
                tlpSI.Controls.Add(tb2, 5, rowIndex + i + 1);

                // PIR status LED keyed PIR{i}_STATUS, in column 6.
                SFAR.LED.LED ledPir = new SFAR.LED.LED();
                ledPir.Name = string.Format("PIR{0}_STATUS", i);
                ledPir.ColorOn = Color.LimeGreen;
                ledPir.Anchor = AnchorStyles.None;
                tlpSI.Controls.Add(ledPir, 6, rowIndex + i + 1);
            }

            tpSI.Controls.Add(tlpSI);

            // page #5 - DI
            // adding DI layout
            TabPage tpDI = new FocusableTabPage();
            // The Switches page places its rows from fixed numbers rather than rowIndex, so it is
            // unaffected by the lighting pages.
            tpDI.Name = "tpDI";
            tpDI.Text = "Switches";
            tc.TabPages.Add(tpDI);

            // Six-column grid: caption, state LED, blocking toggle, command button, control mode
            // and dimming toggle.
            TableLayoutPanel tlpDI = new FocusableTableLayoutPanel();
            tlpDI.Name = "tlpDI";
            tlpDI.AutoSize = true;
            tlpDI.ColumnCount = 6;
            // add columns
            for (int i = 0; i < tlpDI.ColumnCount; ++i)
                tlpDI.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpDI.Padding = new Padding(10);
            tlpDI.Location = new Point(0, 0);
            tlpDI.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpDI.RowCount; ++i)
                tlpDI.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Name
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = string.Empty;
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // Headings are on row 0, and the spacer below is on row 1. Switch i therefore lands on
            // row 1 + i, so DI1 is on row 2.
            tlpDI.Controls.Add(label1, 0, 0);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Input State";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDI.Controls.Add(label1, 1, 0);

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Input Blocking";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDI.Controls.Add(label1, 2, 0);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Command";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDI.Controls.Add(label1, 3, 0);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Control Mode";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDI.Controls.Add(label1, 4, 0);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Dimming";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDI.Controls.Add(label1, 5, 0);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpDI.Controls.Add(label1, 0, 1);
            tlpDI.SetColumnSpan(label1, 2);

            // Switch numbering starts at 1, unlike the zero-based sensor names, so names run from
            // DI1 up to DI{noOfDI}.
            for (int i = 1; i <= noOfDI; i++)
            {
                // label for switch
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = string.Format("DI{0}", i);
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpDI.Controls.Add(label1, 0, 0 + (1 + i));

                // adding switch plug led
                SFAR.LED.LED led = new SFAR.LED.LED();
                // State LED keyed DI{i}_STATE.
                led.Name = string.Format("DI{0}_STATE", i);
                led.ColorOn = Color.LimeGreen;
                led.Anchor = AnchorStyles.None;
                tlpDI.Controls.Add(led, 1, 0 + (1 + i));

                // adding input blocking checkbox
                CheckBox cbBlocking = new CheckBox();
                cbBlocking.AutoSize = true;
                cbBlocking.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                // Blocking toggle named DI{i}_INPUT_BLOCKING. Its handler combines all such
                // toggles into one shared register instead of editing a register of its own.
                cbBlocking.Name = string.Format("DI{0}_INPUT_BLOCKING", i);
                cbBlocking.Appearance = Appearance.Button;
                cbBlocking.Text = "OFF";
                cbBlocking.TextAlign = ContentAlignment.MiddleCenter;
                // Relabels, stops during silentUpdate, then recomputes DIGITAL_INPUT_BLOCKING from
                // scratch.
                cbBlocking.CheckedChanged += new System.EventHandler(delegate (Object a, EventArgs b)
                {
                    if ((a as CheckBox).Checked == true)
                        (a as CheckBox).Text = "ON";
                    else
                        (a as CheckBox).Text = "OFF";

                    if (silentUpdate)
                        return;

                    Control.ControlCollection cc = GetControls().Controls;

                    // iterate over input blocking checkbox controls and build up register value depending on it
                    UInt16 val = 0;
                    // Rebuilds the whole value rather than toggling one bit: bit k-1 is set when
                    // DI{k}_INPUT_BLOCKING is checked. With is2D1B, all noOfDI toggles count;
                    // otherwise only DI1 and DI2 do. For example, DI1 and DI3 checked gives 1 | 4
                    // = 5.
                    int maxCount = is2D1B ? noOfDI : 2;
                    for (Byte k = 1; k <= maxCount; k++)
                    {
                        // Find searches the tree under GetControls() and takes element [0]. Every
                        // toggle up to maxCount must exist under that exact name, or indexing the
                        // empty result throws.
                        if ((cc.Find(string.Format("DI{0}_INPUT_BLOCKING", k), true)[0] as CheckBox).Checked == true)
                            val |= (UInt16)(1 << (k - 1));
                    }

                    Reg reg = registers["DIGITAL_INPUT_BLOCKING"];
                    // The rebuilt mask replaces the stored value, so a bit set elsewhere and not
                    // matched by a toggle is lost.
                    reg.value = val;
                    reg.status = RegisterStatus.Changed;
                    registers["DIGITAL_INPUT_BLOCKING"] = reg;
                });
                tlpDI.Controls.Add(cbBlocking, 2, 0 + (1 + i));

                // adding switch commands
                var lcb = new MixConfigurator.Widgets.Components.LongClickButton();
                // Long-click button named DI{i}_COMMAND. Its loopTimer Elapsed handler sets this
                // switch's bit in DIGITAL_INPUT_COMMAND, and its MouseUp handler clears it.
                lcb.AutoSize = true;
                lcb.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                lcb.Name = string.Format("DI{0}_COMMAND", i);
                lcb.Text = "OFF";
                lcb.TextAlign = ContentAlignment.MiddleCenter;

                // sets register to value
                lcb.loopTimer.Elapsed += new System.Timers.ElapsedEventHandler(delegate (Object a, System.Timers.ElapsedEventArgs b)
                {
                    // During silentUpdate, the timer tick makes no register change.
                    if (silentUpdate)
                    {
                        return;
                    }

                    Control.ControlCollection cc = GetControls().Controls;

                    // Starts from the stored command value, so bits of other switches are carried
                    // over.
                    Reg reg = registers["DIGITAL_INPUT_COMMAND"];
                    // The value must convert to UInt16.
                    UInt16 val = Convert.ToUInt16(reg.value);

                    // parse control index to byte value
                    byte index = Convert.ToByte(lcb.Name.Substring(2, 1)); // Device count starts from 1

                    // extract only DI[index]_COMMAND controls
                    if ((cc.Find(string.Format("DI{0}_COMMAND", index), true)[0] as CheckBox).Checked == true)
                        val |= (UInt16)(1 << (index - 1));

                    // The handler uses the captured lcb's name, not a sender argument. Since lcb
                    // is declared inside the loop, each handler reads its own button. Bit index-1
                    // is ORed in only when the control found under DI{index}_COMMAND reads as
                    // checked; for DI2, the mask is 2.
                    reg.value = val;
                    reg.status = RegisterStatus.Changed;
                    registers["DIGITAL_INPUT_COMMAND"] = reg;
                });

                // resets the state of button (reg bit)
                lcb.MouseUp += new MouseEventHandler(delegate (Object a, MouseEventArgs b)
                {
                    // Release makes no register change during silentUpdate.
                    if (silentUpdate)
                        return;

                    Control.ControlCollection cc = GetControls().Controls;

                    Reg reg = registers["DIGITAL_INPUT_COMMAND"];
                    UInt16 val = Convert.ToUInt16(reg.value);

                    // parse control index to byte value
                    byte index = Convert.ToByte(lcb.Name.Substring(2, 1)); // Device count starts from 1

                    // Clears this switch's bit. For DI3, ~(1 << 2) keeps every bit except 4, so a
                    // stored 6 becomes 2.
                    val &= (UInt16)~(1 << (index - 1));

                    // Marked Changed even when the bit was already clear.
                    reg.value = val;
                    reg.status = RegisterStatus.Changed;
                    registers["DIGITAL_INPUT_COMMAND"] = reg;
                });

                tlpDI.Controls.Add(lcb, 3, 0 + (1 + i));

                // host control mode 
                if (i <= 2)
                {
                    // Only switches 1 and 2 get a control mode box and a dimming toggle. Rows for
                    // higher switches leave columns 4 and 5 empty.
                    TextBox tbxHostControl = new BackColorChangingTextBox();
                    tbxHostControl.AutoSize = true;
                    tbxHostControl.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                    tbxHostControl.Name = string.Format("DI{0}_CONTROL_MODE", i);
                    tbxHostControl.Text = "1";
                    tbxHostControl.ReadOnly = true;
                    tlpDI.Controls.Add(tbxHostControl, 4, 0 + (1 + i));

                    // adding switch dimming up/down
                    CheckBox cbDimming = new CheckBox();
                    // Dimming toggle named DI{i}_DIMMING. Name and register key are the same
                    // string.
                    cbDimming.AutoSize = true;

                    cbDimming.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                    cbDimming.Name = string.Format("DI{0}_DIMMING", i);
                    cbDimming.Appearance = Appearance.Button;
                    cbDimming.Text = "OFF";
                    cbDimming.TextAlign = ContentAlignment.MiddleCenter;
                    // Relabels, stops during silentUpdate, then edits bit 4 of the switch's own
                    // register.
                    cbDimming.CheckedChanged += new System.EventHandler(delegate (Object a, EventArgs b)
                    {
                        if ((a as CheckBox).Checked == true)
                            (a as CheckBox).Text = "ON";
                        else
                            (a as CheckBox).Text = "OFF";

                        if (silentUpdate)
                            return;

                        Control.ControlCollection cc = GetControls().Controls;

                        // The one character at position 2 gives the switch number directly here,
                        // with no +1 adjustment: DI2_DIMMING reads 2.
                        int index = Convert.ToInt32((a as CheckBox).Name.Substring(2, 1)); // Device count starts from 1

                        // get dimming register
                        Reg reg = registers[string.Format("DI{0}_DIMMING", index)];

                        // convert to binary form
                        int bits = Convert.ToInt32(reg.value);

                        // apply bits - note - bit for index 0 is the very right one
                        if ((a as CheckBox).Checked == true)
                            bits &= ~(1 << 4);
                        else
                            bits |= 1 << 4;

                        // save back
                        reg.value = bits;

                        // Checked clears bit 4 and unchecked sets it, keeping the other bits. For
                        // example, a stored 0 becomes 16 when unchecked.
                        reg.status = RegisterStatus.Changed;
                        registers[string.Format("DI{0}_DIMMING", index)] = reg;
                    });
                    tlpDI.Controls.Add(cbDimming, 5, 0 + (1 + i));
                }
            }

            tpDI.Controls.Add(tlpDI);

            // page #6 - digital output
            TabPage tpDO = new FocusableTabPage();
            // The Digital Outputs page uses fixed rows as well.
            tpDO.Name = "tpDO";
            tpDO.Text = "Digital Outputs";
            tc.TabPages.Add(tpDO);

            // Three-column grid: output caption, state LED, and an unused third column.
            var tlpDO = new FocusableTableLayoutPanel();
            tlpDO.Name = "tlpDO";
            tlpDO.AutoSize = true;
            tlpDO.ColumnCount = 3;
            // add columns
            for (int i = 0; i < tlpDO.ColumnCount; ++i)
                tlpDO.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpDO.Padding = new Padding(10);
            tlpDO.Location = new Point(0, 0);
            tlpDO.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpDO.RowCount; ++i)
                tlpDO.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Command name
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Output Name";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(label1, 0, 0);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Output State";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(label1, 1, 0);
            // command name
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Light 1";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // Light 1 and Light 2 captions sit on rows 1 and 2.
            tlpDO.Controls.Add(label1, 0, 1);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Light 2";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpDO.Controls.Add(label1, 0, 2);

            // Blind Up and Blind Down captions on rows 3 and 4 exist only with is2D1B.
            if (is2D1B)
            {
                // command name
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Blind Up";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpDO.Controls.Add(label1, 0, 3);
                label1 = new Label();
                label1.AutoSize = true;
                label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
                label1.Text = "Blind Down";
                label1.TextAlign = ContentAlignment.MiddleCenter;
                tlpDO.Controls.Add(label1, 0, 4);
            }

            // output states leds
            for (int i = 1; i <= noOfDO; i++)
            {
                // One LED per output, DO1 to DO{noOfDO}, on row i. Output n's LED sits beside the
                // nth caption.
                SFAR.LED.LED led = new SFAR.LED.LED();
                led.Name = string.Format("DO{0}_STATE", i);
                led.ColorOn = Color.LimeGreen;
                led.Anchor = AnchorStyles.None;
                tlpDO.Controls.Add(led, 1, i);
            }

            // watchdog
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Watchdog time [s]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // The watchdog row is placed at 2 + noOfDO, leaving row 1 + noOfDO blank as a gap.
            // With 4 outputs, it sits on row 6.
            tlpDO.Controls.Add(label1, 0, 2 + noOfDO);
            TextBox tbx2 = new BackColorChangingTextBox();
            tbx2.AutoSize = true;
            tbx2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tbx2.Name = "WATCHDOG";
            // Editable through the shared handlers, starting at 10000, under the name WATCHDOG.
            tbx2.Text = "10000";
            tbx2.Enter += new System.EventHandler(textBoxEnter);
            tbx2.Leave += new System.EventHandler(textBoxLeave);
            tlpDO.Controls.Add(tbx2, 1, 2 + noOfDO);

            // The outputs page needs no local handlers, because all its edits go through the
            // shared text box handlers.
            tpDO.Controls.Add(tlpDO);

            // page #7 - comm page

            TabPage tpCOMM = new FocusableTabPage();
            // The RS485 page holds communication settings with their own local handlers and the
            // Reload Settings button.
            tpCOMM.Name = "tpCOMM";
            tpCOMM.Text = "RS485 Configuration";
            tc.TabPages.Add(tpCOMM);

            TableLayoutPanel tlpCOMM = new FocusableTableLayoutPanel();
            tlpCOMM.Name = "tlpCOMM";
            tlpCOMM.AutoSize = true;
            // Width comes from DeviceInformationWidth, while AutoSize is also on.
            tlpCOMM.Width = DeviceInformationWidth;
            tlpCOMM.ColumnCount = 3;
            // add columns
            for (int i = 0; i < tlpCOMM.ColumnCount; ++i)
                tlpCOMM.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpCOMM.Padding = new Padding(10);
            tlpCOMM.Location = new Point(0, 0);
            tlpCOMM.RowCount = 20;
            // add rows
            for (int i = 0; i < tlpCOMM.RowCount; ++i)
                tlpCOMM.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Restarts the cursor at 0 for this page's own rows.
            rowIndex = 0;
            // baudrate label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Communication Configuration";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex++);
            tlpCOMM.SetColumnSpan(label1, 2);
            // adding controls - bandrage configuration
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Actual baud rate";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb7 = new BackColorChangingTextBox();
            tb7.AutoSize = true;
            tb7.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Read-only actualBaudrate display showing "0 baud" until filled.
            tb7.Name = "actualBaudrate";
            tb7.Text = "0 baud";
            tb7.ReadOnly = true;
            tlpCOMM.Controls.Add(tb7, 1, rowIndex++);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "User baud rate";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb8 = new BackColorChangingTextBox();
            tb8.AutoSize = true;
            tb8.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // The user baud rate box is named baudrate, while its register key is BOUD_RATE. The
            // Enter and Leave handlers use that key.
            tb8.Name = "baudrate";
            tb8.Text = "0";
            // Shows the entered value times 10 in baudrateLbl, so typing 960 shows 9600 baud. Text
            // set to "0" just above, before this handler was attached, fires nothing.
            tb8.TextChanged += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // Any exception is swallowed and the label is left as it was. Such exceptions
                // include text that does not parse as UInt32, empty text, or no baudrateLbl found
                // yet.
                try
                {
                    Control.ControlCollection cc = GetControls().Controls;

                    ((cc.Find("baudrateLbl", true)[0] as Label)).Text =
                        string.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10);
                }
                catch
                { }
            });
            // Focus blocks BOUD_RATE and records the current text in the shared oldValue field, so
            // Leave can tell whether the text was edited.
            tb8.Enter += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                Reg reg = registers["BOUD_RATE"];
                reg.status = RegisterStatus.Blocked;
                registers["BOUD_RATE"] = reg;
                oldValue = (s as TextBox).Text;
            });
            // On leaving, the box decides between Changed and Unblocked by comparing with
            // oldValue.
            tb8.Leave += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // During silentUpdate, this returns before any status change, so the register
                // keeps the Blocked status set on Enter.
                if (silentUpdate)
                    return;

                TextBox box = s as TextBox;
                Reg reg = registers["BOUD_RATE"];

                // Only an actual edit marks the register Changed. Leaving with the same text sets
                // it back to Unblocked in the else branch.
                if (!box.Text.Equals(oldValue))
                {
                    reg.status = RegisterStatus.Changed;

                    // Text that does not parse as Int64 is replaced with "0" before storing. The
                    // register then receives the box's text, a string, rather than a number.
                    Int64 address = 0;
                    // check whether user not typed too small or big values, if so reset value to minimum
                    if (!Int64.TryParse(box.Text, out address))
                        box.Text = "0";

                    reg.value = box.Text;

                    registers["BOUD_RATE"] = reg;

                    // The box's red text, a red reload button reading "! Reload Settings !" and
                    // the info message all signal that a reload is needed after writing. The
                    // Reload Settings handler sets them back.
                    box.ForeColor = System.Drawing.Color.Red;
                    Control.ControlCollection cc = GetControls().Controls;
                    (cc.Find("reloadSettings", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                    (cc.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                    (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text =
                        "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                }
                else
                    reg.status = RegisterStatus.Unblocked;

                // Stores the status set in either branch, Changed with the new text or Unblocked.
                registers["BOUD_RATE"] = reg;
            });
            tlpCOMM.Controls.Add(tb8, 1, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Name = "baudrateLbl";
            // baudrateLbl is found by name from the baud rate box's TextChanged handler, so its
            // Name must stay as written.
            label1.Text = "0 baud";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 2, rowIndex++);

            // adding controls - bandrage configuration

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Stop bits";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb9 = new BackColorChangingTextBox();
            tb9.AutoSize = true;
            tb9.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Stop bits, data bits and parity are read-only boxes with fixed initial texts: 1, 8
            // and None.
            tb9.Name = "stopbits";
            tb9.Text = "1";
            tb9.ReadOnly = true;
            tlpCOMM.Controls.Add(tb9, 1, rowIndex++);

            // adding controls - bandrage configuration

            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Data bits";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb10 = new BackColorChangingTextBox();
            tb10.AutoSize = true;
            tb10.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb10.ReadOnly = true;
            tb10.Name = "databits";
            tb10.Text = "8";
            tlpCOMM.Controls.Add(tb10, 1, rowIndex++);

            // adding controls - bandrage configuration
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Parity bits";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb11 = new BackColorChangingTextBox();
            tb11.AutoSize = true;
            tb11.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb11.ReadOnly = true;
            tb11.Name = "parity";
            tb11.Text = "None";
            tlpCOMM.Controls.Add(tb11, 1, rowIndex++);

            // adding controls - bandrage configuration
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Response delay [ms]";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb12 = new BackColorChangingTextBox();
            tb12.AutoSize = true;
            tb12.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb12.Name = "response";
            tb12.Text = "0";
            // Focus blocks REPLY_DELAY.
            tb12.Enter += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                Reg reg = registers["REPLY_DELAY"];
                reg.status = RegisterStatus.Blocked;
                registers["REPLY_DELAY"] = reg;
            });
            // Leaving always marks REPLY_DELAY Changed, even with no edit. Text outside 0 to 65535
            // or not numeric stores 0, because TryParse sets its output to 0 on failure.
            tb12.Leave += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                Reg reg = registers["REPLY_DELAY"];
                reg.status = RegisterStatus.Changed;
                ushort number = 0;
                ushort.TryParse((s as TextBox).Text, out number);
                // Unlike the baud rate, the delay is stored as a number (ushort), not as text.
                reg.value = number;
                registers["REPLY_DELAY"] = reg;
            });
            tlpCOMM.Controls.Add(tb12, 1, rowIndex++);

            // drawing separator
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpCOMM.Controls.Add(label1, 0, rowIndex++);
            tlpCOMM.SetColumnSpan(label1, 2);

            // adding controls - device configuration label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Device Configuration";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex++);
            tlpCOMM.SetColumnSpan(label1, 2);
            // adding controls - modbus address
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Modbus Address";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb13 = new BackColorChangingTextBox();
            tb13.AutoSize = true;
            tb13.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Modbus address is shown read-only here.
            tb13.Name = "MODBUS_ADDRESS";
            tb13.Text = "0";
            tb13.ReadOnly = true;
            tlpCOMM.Controls.Add(tb13, 1, rowIndex++);

            // adding controls - protocol type
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Protocol Type";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            // Protocol type and the message counters use plain TextBox rather than
            // BackColorChangingTextBox.
            TextBox tb14 = new TextBox();
            tb14.AutoSize = true;
            tb14.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb14.Name = "ProtocolType";
            tb14.Text = "Unknown";
            tb14.ReadOnly = true;
            tlpCOMM.Controls.Add(tb14, 1, rowIndex++);

            // drawing separator
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpCOMM.Controls.Add(label1, 0, rowIndex++);
            tlpCOMM.SetColumnSpan(label1, 2);

            // adding controls - device status label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Statistics";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex++);
            tlpCOMM.SetColumnSpan(label1, 2);
            // received messages
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Received Messages";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb15 = new TextBox();
            tb15.AutoSize = true;
            tb15.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // Read-only counters keyed RECEIVED_MESSAGES, ERROR_MESSAGES and SENT_MESSAGES.
            tb15.Name = "RECEIVED_MESSAGES";
            tb15.Text = "0";
            tb15.ReadOnly = true;
            tlpCOMM.Controls.Add(tb15, 1, rowIndex++);

            // error messages
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Error Messages";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb16 = new TextBox();
            tb16.AutoSize = true;
            tb16.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb16.Name = "ERROR_MESSAGES";
            tb16.Text = "0";
            tb16.ReadOnly = true;
            tlpCOMM.Controls.Add(tb16, 1, rowIndex++);

            // sent messages
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Sent Messages";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb17 = new TextBox();
            tb17.AutoSize = true;
            tb17.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tb17.Name = "SENT_MESSAGES";
            tb17.Text = "0";
            tb17.ReadOnly = true;
            tlpCOMM.Controls.Add(tb17, 1, rowIndex++);

            // drawing separator
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tlpCOMM.Controls.Add(label1, 0, rowIndex++);
            tlpCOMM.SetColumnSpan(label1, 2);



            // adding controls - device status label
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Info";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex++);
            tlpCOMM.SetColumnSpan(label1, 2);
            // page time in ms
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Uptime";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            TextBox tb18 = new TextBox();
            tb18.AutoSize = true;
            tb18.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            // The Uptime box is keyed LIVE_TIME.
            tb18.Name = "LIVE_TIME";
            tb18.Text = "0";
            tb18.ReadOnly = true;
            tlpCOMM.Controls.Add(tb18, 1, rowIndex++);

            // firmware version
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "Firmware Version";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 0, rowIndex);
            label1 = new Label();
            label1.AutoSize = true;
            label1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            label1.Text = "?.?";
            // Firmware version is a named label rather than a box, showing ?.? until set.
            label1.Name = "FIRMWARE_VERSION";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label1, 1, rowIndex++);

            Button b1111 = new Button();
            b1111.AutoSize = true;
            b1111.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            b1111.Name = "reloadSettings";
            b1111.Text = "Reload Settings";
            b1111.Click += new System.EventHandler(delegate (Object s, EventArgs e)
            {
                // When onlineSwitch is off, the user is asked to allow a full write before
                // reloading. Answering No, or a busy worker, returns before reloadModule.
                if (!onlineSwitch.Checked)
                {
                    // Yes continues to the write, and No falls through to the abort message.
                    if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        // A write starts only if the worker is idle.
                        if (!readWriteWorker.IsBusy)
                        {
                            // Queues READ_WRITE_ALL on the background worker, then holds the UI
                            // thread for 1.5 s before continuing to reloadModule.
                            readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                            System.Threading.Thread.Sleep(1500);
                        }
                        else
                        {
                            // A busy worker ends the click with an error and no reload.
                            MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        // Answering No ends the click with an information message and no reload.
                        MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }

                // Reached directly when online mode is on, or after starting the write when it is
                // off.
                reloadModule();

                // reset tlpCOMM textboxes to black forecolor
                foreach (Control c in tlpCOMM.Controls)
                {
                    // Only direct children of tlpCOMM are reset to black. The baud rate box turned
                    // red on Leave is one of them.
                    if (c is TextBox)
                    {
                        (c as TextBox).ForeColor = System.Drawing.Color.Black;
                    }

                    // Combo boxes are included, though this page builds none.
                    if (c is ComboBox)
                    {
                        (c as ComboBox).ForeColor = System.Drawing.Color.Black;
                    }
                }

                (s as Button).Text = "Reload Settings";
                (s as Button).ForeColor = System.Drawing.Color.Black;
                (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
            });
            // The reload button sits in column 1 of the last row, with the info label beside it.
            tlpCOMM.Controls.Add(b1111, 1, rowIndex);
            // The info label is found by name from the baud rate Leave handler and from the reload
            // handler, which set and clear its text.
            Label infoLabel1 = new Label();
            infoLabel1.AutoSize = true;
            infoLabel1.Anchor = AnchorStyles.Left;
            infoLabel1.Name = "reloadSettingsInfoLabel";
            infoLabel1.Text = string.Empty;
            infoLabel1.ForeColor = System.Drawing.Color.Red;
            // Red text, empty until a baud rate edit fills it.
            tlpCOMM.Controls.Add(infoLabel1, 2, rowIndex++);

            // Attaches the finished grid to the last tab.
            tpCOMM.Controls.Add(tlpCOMM);

            // Hands the finished tab control to the module. The names, handlers and pages built
            // above become reachable through GetControls() only after this call.
            AddControl(tc);
        } // protected void createControls()
    } // public partial class Module2D1B : Module
} // namespace MixConfigurator.Modules
