/*
 * Builds the module's whole editing interface as one tab control with five pages: digital inputs,
 * digital outputs, universal inputs, analog outputs and a communication and device-information
 * page. Every editable control gets anonymous handlers that read and write entries of the shared
 * registers dictionary, and for some non-BACnet fields the specialRegisters dictionary. An entry
 * is usually marked Blocked on Enter and Changed on Leave or when a state changes. Handlers find
 * sibling controls by name through GetControls().Controls.Find and take the channel index from
 * their own Name, so the names given here must match those lookups. Most handlers branch on
 * isBacnetModule: the non-BACnet path packs a whole column of toggles into one bitmask register,
 * and the BACnet path writes a per-channel register.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO.BACnet;



namespace MixConfigurator.Modules
{
    public partial class ModuleMIX18 : Module
    {
        /// <summary>
        /// Reads noOfDI, noOfDO, noOfUI, noOfAO, isBacnetModule and isIpModule at build time to
        /// size every grid, choose which communication rows exist and decide how handlers store
        /// values, so these must be set before the call. Control names follow a fixed pattern of a
        /// prefix, a zero-based channel index and a suffix, and the handlers rely on that pattern
        /// to recover the index.
        /// </summary>
        protected void CreateControls()
        {           
            // CreatePanel runs before any page is built, and the finished tab control is handed to
            // AddControl as the last step.
            CreatePanel();

            // The single container for all pages. Pages are added in the order digital inputs,
            // digital outputs, universal inputs, analog outputs, communication, so tab index 0 is
            // the digital input page and index 4 the communication page.
            TabControl tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;
            // Keeps currentPage equal to the index of the visible tab each time the user switches
            // pages; for example, opening the analog output tab stores 3.
            tc.SelectedIndexChanged += delegate(System.Object o, System.EventArgs e)
            {
                currentPage = tc.SelectedIndex;
            };

            #region Digital Inputs

            // Each page is a FocusableTabPage with a fixed Name such as tpDI, so it can be found
            // by name like the controls inside it.
            var digitalInputsPage = new Widgets.Components.FocusableTabPage();
            digitalInputsPage.Name = "tpDI";
            digitalInputsPage.Text = "Digital Inputs";
            tc.TabPages.Add(digitalInputsPage);
            // The digital input grid has four columns (name, LED state, counter, counter reset).
            // It has one header row plus one row per input.
            var digitalInputs = new Widgets.Components.FocusableTableLayoutPanel
            {
                Name = "tlpDI",
                AutoSize = true,
                ColumnCount = 4
            };
            // One AutoSize style is added per column so each column takes the width of its widest
            // cell. The loop reads ColumnCount, so ColumnCount must already be set by the
            // initializer.
            for (int i = 0; i < digitalInputs.ColumnCount; i++)
                digitalInputs.ColumnStyles.Add(
                    new ColumnStyle(SizeType.AutoSize));

            digitalInputs.Padding = new Padding(10);
            digitalInputs.Location = new Point(0, 0);
            // Row 0 holds the headers and row i + 1 holds input i. With 8 inputs the grid has 9
            // rows, numbered 0 to 8.
            digitalInputs.RowCount = 1 + noOfDI;
            // Row styles are added only after RowCount is assigned, because the loop bound is
            // RowCount itself.
            for (int i = 0; i < digitalInputs.RowCount; i++)
                digitalInputs.RowStyles.Add(
                    new RowStyle(SizeType.AutoSize));

            // Header labels go in row 0, columns 0 to 3, in the same order as the per-input
            // controls added in the loop below.
            Label label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;            
            label.Text = "Input Name";
            label.TextAlign = ContentAlignment.MiddleCenter;
            digitalInputs.Controls.Add(label, 0, 0); 
            
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;            
            label.Text = "Input State";
            label.TextAlign = ContentAlignment.MiddleCenter;
            digitalInputs.Controls.Add(label, 1, 0); 

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Counter";
            label.TextAlign = ContentAlignment.MiddleCenter;
            digitalInputs.Controls.Add(label, 2, 0); 

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Counter Reset";
            label.TextAlign = ContentAlignment.MiddleCenter;
            digitalInputs.Controls.Add(label, 3, 0); 
                    
            // Inside a row the control names use the zero-based index i (DI0State, DI0Counter,
            // DI0Reset), while the visible text and the register keys use i + 1. Every handler
            // below converts back by parsing the name and adding one.
            for (int i = 0; i < noOfDI; i++)
            {
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The name label is the one control in the row named with i + 1, so the third
                // input's label is DIName3 while its LED is DI2State.
                label.Name = String.Format("DIName{0}", i + 1);
                label.Text = String.Format("Input {0}", (i + 1));                
                label.TextAlign = ContentAlignment.MiddleCenter;
                digitalInputs.Controls.Add(label, 0, i + 1);

                // The LED only displays the input state; it has no handler and is reached
                // elsewhere by its name DI{i}State.
                SFAR.LED.LED led = new SFAR.LED.LED();
                led.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                led.Name = String.Format("DI{0}State", i);
                led.ColorOn = Color.LimeGreen;
                // This second Anchor assignment replaces the first. With AnchorStyles.None the LED
                // stays centred in its cell instead of stretching.
                led.Anchor = AnchorStyles.None;
                digitalInputs.Controls.Add(led, 1, i + 1);

                // The counter box is editable. Its Enter and Leave handlers bracket an edit of the
                // matching DI{n}_COUNTER register.
                TextBox textBox = new Widgets.Components.BackColorChangingTextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("DI{0}Counter", i);
                textBox.Text = "0";
                // Takes the index from the box's own name. "DI3Counter" yields the two characters
                // "3C"; because the second one is 'C', only "3" is kept, while "DI12Counter" keeps
                // "12". Adding one gives the key, so DI3Counter blocks DI4_COUNTER and turns
                // orange while it has focus.
                textBox.Enter += delegate (Object s, EventArgs e)
                {
                    var dinumber = (s as TextBox).Name.Substring(2, 2);
                    if (dinumber.Substring(1,1) == "C")
                        dinumber = (s as TextBox).Name.Substring(2, 1);
                    // The entry is read, changed and written back under the same key. Without the
                    // write-back the new status would not be seen through the dictionary.
                    Reg de = registers[string.Format("DI{0}_COUNTER", Convert.ToInt32(dinumber) + 1)];
                    de.status = RegisterStatus.Blocked;
                    registers[string.Format("DI{0}_COUNTER", Convert.ToInt32(dinumber) + 1)] = de;
                    (s as TextBox).BackColor = Color.Orange;
                };
                // Restores the white background first, so the colour is reset even during a silent
                // update. With silentUpdate set it stops there and leaves the register status as
                // it was.
                textBox.Leave += delegate(Object s, EventArgs e)
                {
                    (s as TextBox).BackColor = Color.White;
                    // Returning early means a programmatic text change while the box has focus
                    // does not get marked Changed.
                    if (silentUpdate) return;
                    var dinumber = (s as TextBox).Name.Substring(2, 2);
                    if (dinumber.Substring(1, 1) == "C")
                        dinumber = (s as TextBox).Name.Substring(2, 1);
                    // The same index parsing as on Enter: "DI3Counter" resolves to register
                    // DI4_COUNTER.
                    Reg de = registers[string.Format("DI{0}_COUNTER", Convert.ToInt32(dinumber) + 1)];
                    de.status = RegisterStatus.Changed;
                    uint newValue = 0;
                    // A checked reset button for the same input forces the stored count to 0
                    // whatever was typed. Otherwise the text is parsed as an unsigned 32-bit
                    // number, and text that fails to parse also leaves 0; for example, "12a" is
                    // stored as 0 and "250" as 250.
                    if (!(GetControls().Controls.Find("DI" + dinumber + "Reset", true)[0] as CheckBox).Checked)
                    {
                        UInt32.TryParse((s as TextBox).Text, out newValue);
                    }
                    de.value = newValue;
                    registers[string.Format("DI{0}_COUNTER", Convert.ToInt32(dinumber) + 1)] = de;
                };
                digitalInputs.Controls.Add(textBox, 2, i + 1);

                // The reset toggle uses Appearance.Button so it works as an ON/OFF push button.
                // Its caption is kept in step with its state by the handler.
                CheckBox checkBox2 = new CheckBox();
                checkBox2.AutoSize = true;
                checkBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                checkBox2.Name = String.Format("DI{0}Reset", i);                
                checkBox2.Appearance = Appearance.Button;
                checkBox2.Text = "OFF";
                checkBox2.TextAlign = ContentAlignment.MiddleCenter;
                // One handler serves every reset toggle; which toggle fired is known only from the
                // sender's name.
                checkBox2.CheckedChanged += delegate(Object a, EventArgs b)
                {
                    // The caption is updated before the silentUpdate check, so programmatic state
                    // changes still show ON or OFF correctly.
                    if ((a as CheckBox).Checked) (a as CheckBox).Text = "ON"; else (a as CheckBox).Text = "OFF";
                    if (silentUpdate) return;

                    Control.ControlCollection controlCollectionA = GetControls().Controls;
                    
                    // The non-BACnet path rebuilds the whole COUNTER_RESET_FLAG word from every
                    // reset toggle, not only the one that changed: bit j is set when DI{j}Reset is
                    // checked. With inputs 0 and 2 checked the value is 1 | 4 = 5.
                    if (!isBacnetModule)
                    {
                        ushort newValue = 0;
                        for (byte j = 0; j < noOfDI; j++)
                        {
                            if ((controlCollectionA.Find(String.Format("DI{0}Reset", j), true)[0] as CheckBox).Checked)
                                newValue = (ushort)(newValue | (1 << j));
                        }
                        Reg de = registers[string.Format("COUNTER_RESET_FLAG")];
                        de.value = newValue;
                        de.status = RegisterStatus.Changed;
                        registers[string.Format("COUNTER_RESET_FLAG")] = de;
                    }
                    else 
                    {
                        // The BACnet path parses the index from "DI{i}Reset" with 'R' as the
                        // marker, the same way the counter box uses 'C', and writes the per-input
                        // DI{i+1}_COUNTER register instead of a flag word.
                        var dinumber = (a as CheckBox).Name.Substring(2, 2);
                        if (dinumber.Substring(1, 1) == "R")
                            dinumber = (a as CheckBox).Name.Substring(2, 1);
                        Reg di = registers[string.Format("DI{0}_COUNTER", Convert.ToInt32(dinumber) + 1)];
                        // Checking the toggle sets that counter to 0. Unchecking keeps the
                        // register's current value but still marks it Changed.
                        di.value = (controlCollectionA.Find(String.Format("DI{0}Reset", dinumber), true)[0] as CheckBox).Checked ? 0 : di.value;
                        di.status = RegisterStatus.Changed;
                        registers[string.Format("DI{0}_COUNTER", Convert.ToInt32(dinumber) + 1)] = di;
                    }
                };
                digitalInputs.Controls.Add(checkBox2, 3, i + 1);
            }

            // The grid is attached to its page only after all rows are filled.
            digitalInputsPage.Controls.Add(digitalInputs);
            #endregion

            #region Digital Outputs

            // The digital output page follows the same pattern as the input page: a fixed page
            // name, then a grid filled row by row.
            var digitalOutputsPage = new Widgets.Components.FocusableTabPage();
            digitalOutputsPage.Name = "tpDO";
            digitalOutputsPage.Text = "Digital Outputs";
            tc.TabPages.Add(digitalOutputsPage);
            // The output grid has three columns (name, live state, power-up default) and noOfDO +
            // 2 rows: the header, one row per output, and a last row for the watchdog time.
            TableLayoutPanel relays = new  Widgets.Components.FocusableTableLayoutPanel
            {
                Name = "tlpDO",
                AutoSize = true,
                ColumnCount = 3
            };
            for (int i = 0; i < relays.ColumnCount; i++)
                relays.ColumnStyles.Add(
                    new ColumnStyle(SizeType.AutoSize));

            relays.Padding = new Padding(10);
            relays.Location = new Point(0, 0);
            // The extra row at index noOfDO + 1 holds the watchdog label and box added after the
            // loop. For example, with 6 outputs it is row 7.
            relays.RowCount = 2 + noOfDO;
            for (int i = 0; i < relays.RowCount; i++)
                relays.RowStyles.Add(
                    new RowStyle(SizeType.AutoSize));            
            
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Output Name";
            label.TextAlign = ContentAlignment.MiddleCenter;            
            relays.Controls.Add(label, 0, 0); 
            
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Output State";
            label.TextAlign = ContentAlignment.MiddleCenter;
            relays.Controls.Add(label, 1, 0); 

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Default state of\ndigital outputs";
            label.TextAlign = ContentAlignment.MiddleCenter;
            relays.Controls.Add(label, 2, 0); 
                 
            // Each output row has a name label and two toggles, named DO{i}State and DO{i}DefState
            // after the zero-based index.
            for (int i = 0; i < noOfDO; i++)
            {
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("DOName{0}", i + 1);
                label.Text = String.Format("Output {0}", (i + 1));                
                label.TextAlign = ContentAlignment.MiddleCenter;
                relays.Controls.Add(label, 0, i + 1);

                // The live state toggle writes to DIGITAL_OUTPUT on non-BACnet modules, or to
                // DO{i+1} on BACnet modules.
                CheckBox checkBox = new CheckBox();
                checkBox.AutoSize = true;
                checkBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                checkBox.Name = String.Format("DO{0}State", i);                
                checkBox.Appearance = Appearance.Button;
                checkBox.Text = "OFF";
                checkBox.TextAlign = ContentAlignment.MiddleCenter;
                // As with the input toggles, the caption follows the state even during silent
                // updates, and only user changes reach the registers.
                checkBox.CheckedChanged += delegate(Object a, EventArgs b)
                {
                    if ((a as CheckBox).Checked) (a as CheckBox).Text = "ON"; else (a as CheckBox).Text = "OFF";
                    if (silentUpdate) return;

                    Control.ControlCollection controlCollectionSt = GetControls().Controls;
                
                    // Packs every DO{j}State toggle into the DIGITAL_OUTPUT bitmask, so a single
                    // click rewrites all output bits from the current screen state. For example,
                    // outputs 1 and 3 on give 2 | 8 = 10.
                    if (!isBacnetModule)
                    {
                        ushort newValue = 0;
                        for (byte j = 0; j < noOfDO; j++)
                        {
                            if ((controlCollectionSt.Find(String.Format("DO{0}State", j), true)[0] as CheckBox).Checked)
                                newValue = (ushort)(newValue | (1 << j));
                        }
                        Reg ds = registers[string.Format("DIGITAL_OUTPUT")];
                        ds.value = newValue;
                        ds.status = RegisterStatus.Changed;
                        registers[string.Format("DIGITAL_OUTPUT")] = ds;
                    }
                    else 
                    {
                        // Takes the index from "DO{i}State". For a single-digit index the second
                        // character is 'S', so one digit is kept; for example, "DO3State" maps to
                        // register DO4, which gets 1 when on and 0 when off.
                        var relayNo = (a as CheckBox).Name.Substring(2, 2);
                        if (relayNo.Substring(1, 1) == "S")
                            relayNo = (a as CheckBox).Name.Substring(2, 1);
                        Reg rd = registers[string.Format("DO{0}", Convert.ToByte(relayNo) + 1)];
                        rd.value = ((controlCollectionSt.Find(String.Format("DO{0}State", relayNo), true)[0] as CheckBox).Checked ? 1 : 0);
                        rd.status = RegisterStatus.Changed;
                        registers[string.Format("DO{0}", Convert.ToByte(relayNo) + 1)] = rd;
                    }
                };
                relays.Controls.Add(checkBox, 1, i + 1);

                // The power-up default toggle has the same shape as the state toggle, but it
                // writes separate registers, so the stored power-up pattern is independent of the
                // live outputs.
                checkBox = new CheckBox();
                checkBox.AutoSize = true;
                checkBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                checkBox.Name = String.Format("DO{0}DefState", i);
                checkBox.Appearance = Appearance.Button;
                checkBox.Text = "OFF";
                checkBox.TextAlign = ContentAlignment.MiddleCenter;
                checkBox.CheckedChanged += delegate(Object a, EventArgs b)
                {
                    if ((a as CheckBox).Checked) (a as CheckBox).Text = "ON"; else (a as CheckBox).Text = "OFF";
                    if (silentUpdate) return;

                    Control.ControlCollection controlCollectionRd = GetControls().Controls;

                    // Builds the DIGITAL_OUTPUT_STATEONPOWERUP bitmask from every DO{j}DefState
                    // toggle in the same way as the live mask; for example, only output 0 checked
                    // gives 1.
                    if (!isBacnetModule)
                    {
                        ushort newValue = 0;
                        for (byte j = 0; j < noOfDO; j++)
                        {
                            if ((controlCollectionRd.Find(String.Format("DO{0}DefState", j), true)[0] as CheckBox).Checked)
                                newValue = (ushort)(newValue | (1 << j));
                        }
                        Reg ds = registers[string.Format("DIGITAL_OUTPUT_STATEONPOWERUP")];
                        ds.value = newValue;
                        ds.status = RegisterStatus.Changed;
                        registers[string.Format("DIGITAL_OUTPUT_STATEONPOWERUP")] = ds;
                    }
                    else
                    {
                        // Here the marker character is 'D' from "DefState". For example,
                        // "DO2DefState" writes DO3_DEFAULT with 1 or 0.
                        var relayNo = (a as CheckBox).Name.Substring(2, 2);
                        if (relayNo.Substring(1, 1) == "D")
                            relayNo = (a as CheckBox).Name.Substring(2, 1);
                        Reg rd = registers[string.Format("DO{0}_DEFAULT", Convert.ToByte(relayNo) + 1)];
                        rd.value = ((controlCollectionRd.Find(String.Format("DO{0}DefState", relayNo), true)[0] as CheckBox).Checked ? 1 : 0);
                        rd.status = RegisterStatus.Changed;
                        registers[string.Format("DO{0}_DEFAULT", Convert.ToByte(relayNo) + 1)] = rd;
                    }
                };
                relays.Controls.Add(checkBox, 2, i + 1);
            }

            // The watchdog row spans the first two columns of the extra row after the outputs.
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = string.Format("Watchdog time [s]", 0);
            label.TextAlign = ContentAlignment.MiddleCenter;            
            relays.Controls.Add(label, 0, noOfDO + 1);

            // The watchdog box starts at the text 10000 until the module is read.
            TextBox textBox1 = new Widgets.Components.BackColorChangingTextBox();
            textBox1.AutoSize = true;
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Name = string.Format("watchdog_do");
            textBox1.Text = "10000";
            // Blocks WATCHDOG-DO while the box has focus.
            textBox1.Enter += delegate(Object s, EventArgs e)
            {
                Reg de = registers["WATCHDOG-DO"];
                de.status = RegisterStatus.Blocked;
                registers["WATCHDOG-DO"] = de;
            };
            // Copies the typed text into the watchdog_ao box on the analog output page, so both
            // pages show the same value, then stores it in WATCHDOG-DO and marks it Changed.
            textBox1.Leave += delegate(Object s, EventArgs e)
            {
                (GetControls().Controls.Find(string.Format("watchdog_ao"), true)[0] as TextBox).Text = (s as TextBox).Text;
                Reg de = registers["WATCHDOG-DO"];
                de.status = RegisterStatus.Changed;
                ushort val = 0;
                // Parses an unsigned 16-bit value; anything outside 0 to 65535 or non-numeric is
                // stored as 0. For example, "70000" becomes 0.
                ushort.TryParse((s as TextBox).Text, out val);
                de.value = val;
                registers["WATCHDOG-DO"] = de;
            };            
            relays.Controls.Add(textBox1, 1, noOfDO + 1);

            digitalOutputsPage.Controls.Add(relays);

            #endregion

            #region Universal Inputs

            // Universal Input controls
            var universalInputsPage = new Widgets.Components.FocusableTabPage();
            // The universal input page is tpUI.
            universalInputsPage.Name = "tpUI";
            universalInputsPage.Text = "Universal Inputs";
            tc.TabPages.Add(universalInputsPage);
            // The universal input grid has ten columns: name, state LED, voltage, temperature,
            // resistance, sensor type, configure button, filter, resolution and COV increment. It
            // has one header row plus one row per input.
            var universalInputs = new Widgets.Components.FocusableTableLayoutPanel
            {
                Name = "tlpUI",
                AutoSize = true,
                ColumnCount = 10
            };
            for (int i = 0; i < universalInputs.ColumnCount; i++)
                universalInputs.ColumnStyles.Add(
                    new ColumnStyle(SizeType.AutoSize));

            universalInputs.Padding = new Padding(10);
            universalInputs.Location = new Point(0, 0);
            universalInputs.RowCount = 1 + noOfUI;
            for (int i = 0; i < universalInputs.RowCount; i++)
                universalInputs.RowStyles.Add(
                    new RowStyle(SizeType.AutoSize));
            
            // The header labels are placed in columns 0 to 9 in the same order as the per-input
            // controls in the loop below.
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Input Name";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 0, 0); 
            
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Input\nState";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 1, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Voltage";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 2, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Temperature";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 3, 0);

            // Add Resistance
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Resistance";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 4, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Actual Type";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 5, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Configuration";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 6, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Filter [s]";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 7, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Resolution";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 8, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "BACnet COV \nIncrement";
            label.TextAlign = ContentAlignment.MiddleCenter;
            universalInputs.Controls.Add(label, 9, 0);  
                    
            // Each row's readouts are named UI{i}Voltage, UI{i}Temperature and UI{i}Resistance
            // after the zero-based index, so code that updates them must use that index.
            for (int i = 0; i < noOfUI; i++)
            {
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("UIName{0}", i + 1);
                label.Text = String.Format("UI {0}", (i + 1));                
                label.TextAlign = ContentAlignment.MiddleCenter;
                universalInputs.Controls.Add(label, 0, i + 1);

                // The state LED is centred by AnchorStyles.None and has no handler.
                var led = new SFAR.LED.LED();
                led.Name = String.Format("UI{0}State", i);
                led.ColorOn = Color.LimeGreen;
                led.Anchor = AnchorStyles.None;
                universalInputs.Controls.Add(led, 1, i + 1);

                // The voltage, temperature and resistance labels are display-only readouts that
                // start at zero with their unit text.
                label = new Label();
                label.AutoSize = true;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("UI{0}Voltage", i);
                label.Text = "0 mV";
                universalInputs.Controls.Add(label, 2, i + 1);

                label = new Label();
                label.AutoSize = true;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("UI{0}Temperature", i);
                label.Text = "0 °C";
                universalInputs.Controls.Add(label, 3, i + 1);

                label = new Label();
                label.AutoSize = true;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("UI{0}Resistance", i);
                label.Text = "0 Ω";
                label.Width = 20;
                universalInputs.Controls.Add(label, 4, i + 1);

                // Shows the name of the configured sensor type. It starts at the UIConfig default
                // name and is replaced with the chosen list entry after the configure dialog
                // returns OK.
                label = new Label();
                label.AutoSize = true;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("UI{0}CfgLbl", i);
                label.Text = UIConfig.SensorTypes.DefaultSensorName;
                universalInputs.Controls.Add(label, 5, i + 1);

                // Opens the sensor-type dialog for this input and writes the result to
                // UI{n}_TEMP_CFG.
                var button = new Button();                
                button.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                button.Name = String.Format("UI{0}Cfg", i);
                button.Text = "Configure";
                // Reads the single digit after "UI" in the button name; for example, "UI4Cfg"
                // gives input 4, whose setting is kept in UI5_TEMP_CFG.
                button.Click += delegate(Object s, EventArgs e)
                {
                    short input = Convert.ToInt16((s as Button).Name.Substring(2, 1));
                    Reg rd = registers[string.Format("UI{0}_TEMP_CFG", Convert.ToByte(input) + 1)];
                    if (!isBacnetModule)
                    {
                        // On the non-BACnet path the dialog opens in non-BACnet mode, with the
                        // current raw register value and firmwareVersion so it can preselect the
                        // current type.
                        var uiConfigWindow = new UIConfig(false, Convert.ToUInt16(rd.value), firmwareVersion);

                        if (uiConfigWindow.ShowDialog() == DialogResult.OK)
                        {
                            // We need to do a two way mapping between the modbus value and the
                            // combobox selectedindex since they're not the same when sensor numbers
                            // are not used consecutively in the UIConfig.comboBox1.Items
                            rd.value = UIConfig.SensorTypes.GetModbusRegisterValueFromComboBoxSelectedIndex(uiConfigWindow.comboBox1.SelectedIndex);
                            // Set the ModBus AutoRange bit to indicate the desired state of the checkbox
                            if (Convert.ToUInt16(rd.value) < 128 && uiConfigWindow.checkBox1.Checked)
                                rd.value = Convert.ToUInt16(rd.value) + 128;

                            // By this point a sensor value of 5 with auto range ticked has become
                            // 133. The register is marked Changed only when the dialog returns OK,
                            // so cancelling leaves it as it was.
                            rd.status = RegisterStatus.Changed;
                            // Next the type label is updated and the temperature readback is
                            // recomputed from the raw UI temperature register divided by 10. For
                            // example, 215 shows as 21.5 with the unit just derived, and a null
                            // register shows 0.
                            registers[string.Format("UI{0}_TEMP_CFG", input + 1)] = rd;    // Write new register value
                            (GetControls().Controls.Find(String.Format("UI{0}CfgLbl", input), true)[0] as Label).Text = uiConfigWindow.comboBox1.SelectedItem.ToString();

                            // Determine the temperature units configured and set up local member variable
                            universalInputTemperatureUnits[input] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(Convert.ToUInt16(rd.value), universalInputTemperatureUnits[input]);
                            // Update the temperature readback
                            (GetControls().Controls.Find(String.Format("UI{0}Temperature", input), true)[0] as Label).Text = string.Format("{0} {1}", (Convert.ToInt64(registers[string.Format("UI{0}_TEMP", input)].value ?? 0)/10.0), universalInputTemperatureUnits[input]);
                        }
                    }
                    else
                    {
                        // Determine the temperature units configured and set up bnuiConfigWindow accordingly
                        // This is done so that upon entering the configuration dialog the units are displayed
                        // correctly (since we don't upload the temperature units from the device)
                        UIConfig bnuiConfigWindow = (rd.value != null) ? new UIConfig(true, Convert.ToUInt16(rd.value), firmwareVersion) : new UIConfig(true, 127, firmwareVersion);

                        // The dialog was opened with the register value, or with 127 when the
                        // register has not been read yet (null). Only an OK result changes
                        // anything.
                        if (bnuiConfigWindow.ShowDialog() == DialogResult.OK)
                        {
                            // BACnet stores the one-based list position. For example, the third
                            // entry (index 2) is written as 3, whereas the Modbus path maps the
                            // index through SensorTypes.
                            rd.value = bnuiConfigWindow.comboBox1.SelectedIndex + 1;
                            rd.status = RegisterStatus.Changed;
                            // The BACnet readback that follows shows the UI{n+1} register value as
                            // it is, without the division by 10 used on the Modbus path, or "0"
                            // when it is null.
                            registers[string.Format("UI{0}_TEMP_CFG", Convert.ToByte(input) + 1)] = rd;
                            (GetControls().Controls.Find(String.Format("UI{0}CfgLbl", input), true)[0] as Label).Text = bnuiConfigWindow.comboBox1.SelectedItem.ToString();
                            // Determine the temperature units configured and set up local member variable
                            universalInputTemperatureUnits[input] = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromRegisterValue(Convert.ToUInt16(rd.value), universalInputTemperatureUnits[input]);
                            // Update the temperature readback
                            (GetControls().Controls.Find(String.Format("UI{0}Temperature", input), true)[0] as Label).Text = string.Format("{0} {1}", registers[string.Format("UI{0}", input + 1)].value ?? "0", universalInputTemperatureUnits[input]);
                        }
                    }
                };
                universalInputs.Controls.Add(button, 6, i + 1);

                // The filter box writes UI{n+1}_FILTER_CFG. Its index comes from the single
                // character after "UI" in "UI{i}Filter".
                var textBox = new Widgets.Components.BackColorChangingTextBox();
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("UI{0}Filter", i);
                textBox.Text = "0";
                textBox.Width = 20;
                universalInputs.Controls.Add(textBox, 7, i + 1);
                // Blocks the filter register while the box has focus.
                textBox.Enter += delegate(Object s, EventArgs e)
                {
                    short input = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    Reg rd = registers[string.Format("UI{0}_FILTER_CFG", Convert.ToByte(input) + 1)];
                    rd.status = RegisterStatus.Blocked;
                    registers[string.Format("UI{0}_FILTER_CFG", Convert.ToByte(input) + 1)] = rd;
                };
                // Stores the text as an unsigned 16-bit value and marks it Changed; unparsable or
                // out-of-range text is stored as 0. For example, "-3" becomes 0.
                textBox.Leave += delegate(Object s, EventArgs e)
                {
                    short input = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    Reg rd = registers[string.Format("UI{0}_FILTER_CFG", Convert.ToByte(input) + 1)];
                    rd.status = RegisterStatus.Changed;
                    ushort newValue = 0;
                    UInt16.TryParse((s as TextBox).Text, out newValue);
                    rd.value = newValue;
                    registers[string.Format("UI{0}_FILTER_CFG", Convert.ToByte(input) + 1)] = rd;
                };

                // A small nested two-column panel holds the 12-bit and 16-bit radio buttons. Radio
                // buttons are mutually exclusive within their parent container, so each input
                // needs its own panel, or all inputs' buttons would form one group.
                var resolutionLayoutPanel = new TableLayoutPanel
                {
                    AutoSize = true,
                    ColumnCount = 2
                };
                resolutionLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                resolutionLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                resolutionLayoutPanel.Padding = new Padding(1);
                resolutionLayoutPanel.Location = new Point(0, 0);
                resolutionLayoutPanel.RowCount = 1;
                resolutionLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                var radioButton = new RadioButton();
                radioButton.AutoSize = true;
                radioButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                radioButton.Name = String.Format("UI{0}Resolution12", i);
                // 12 bit is preselected before the handler is attached, so building the row does
                // not write a register.
                radioButton.Checked = true;
                radioButton.Text = "12 bit";
                // Only the 12-bit button has a handler. Choosing either button of the pair
                // unchecks the other, so this CheckedChanged fires on every change of the pair.
                radioButton.CheckedChanged += delegate(Object s, EventArgs e)
                {
                    if(silentUpdate) return;

                    Control.ControlCollection controlCollection = GetControls().Controls;

                    // On the non-BACnet path every input's 16-bit button becomes one bit of
                    // UNIVERSAL_INPUT_RESOLUTION_FLAG. For example, inputs 0 and 1 at 16 bit give
                    // 1 | 2 = 3.
                    if (!isBacnetModule)
                    {
                        ushort newValue = 0;
                        for (byte j = 0; j < noOfUI; j++)
                        {
                            if ((controlCollection.Find(String.Format("UI{0}Resolution16", j), true)[0] as RadioButton).Checked)
                                newValue = (ushort)(newValue | (1 << j));
                        }
                        Reg de = registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")];
                        de.value = newValue;
                        de.status = RegisterStatus.Changed;
                        registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")] = de;
                    }
                    else 
                    {
                        // The BACnet path writes the per-input UI{n+1}_RESOLUTION register: 1 when
                        // the 12-bit button is checked and 2 when the 16-bit button is.
                        var input_no = (s as RadioButton).Name.Substring(2, 1);
                        Reg rd = registers[string.Format("UI{0}_RESOLUTION", Convert.ToByte(input_no) + 1)];
                        rd.value = ((controlCollection.Find(String.Format("UI{0}Resolution12", input_no), true)[0] as RadioButton).Checked ? 1 : 2);
                        rd.status = RegisterStatus.Changed;
                        registers[string.Format("UI{0}_RESOLUTION", Convert.ToByte(input_no) + 1)] = rd;
                    }
                };
                resolutionLayoutPanel.Controls.Add(radioButton, 0, 0);

                // The 16-bit button carries no handler of its own; its changes reach the registers
                // through the 12-bit button's handler.
                radioButton = new RadioButton();
                radioButton.AutoSize = true;
                radioButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                radioButton.Name = String.Format("UI{0}Resolution16", i);
                radioButton.Text = "16 bit";
                resolutionLayoutPanel.Controls.Add(radioButton, 1, 0);
                universalInputs.Controls.Add(resolutionLayoutPanel, 8, i + 1);

                // The COV increment box is read-only and is named UCI{i+1}, one-based unlike the
                // rest of the row, so its number is used directly as the key.
                textBox = new Widgets.Components.BackColorChangingTextBox();
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("UCI{0}", (i + 1)); 
                textBox.ReadOnly = true;
                textBox.Text = "0";
                textBox.Width = 20;
                universalInputs.Controls.Add(textBox, 9, i + 1);
                // Skips the three letters "UCI" and reads one digit; for example, "UCI3" gives 3
                // and the key "UCI3". Non-BACnet modules keep this value in specialRegisters and
                // BACnet modules in registers.
                textBox.Enter += delegate(Object s, EventArgs e)
                {
                    short input_no = Convert.ToInt16((s as TextBox).Name.Substring(3, 1));
                    if (!isBacnetModule)
                    {
                        SpecialReg xr = specialRegisters[string.Format("UCI{0}", input_no)];
                        xr.status = RegisterStatus.Blocked;
                        specialRegisters[string.Format("UCI{0}", input_no)] = xr;
                    }
                    else 
                    {
                        Reg rd = registers[string.Format("UCI{0}", input_no)];
                        rd.status = RegisterStatus.Blocked;
                        registers[string.Format("UCI{0}", input_no)] = rd;
                    }
                };
                // Stores the box text itself as the value (a string, not a parsed number) and
                // marks it Changed, unless silentUpdate is set.
                textBox.Leave += delegate(Object s, EventArgs e)
                {
                    if(silentUpdate) return;
                    short input_no = Convert.ToInt16((s as TextBox).Name.Substring(3, 1));
                    if (!isBacnetModule)
                    {
                        SpecialReg xr = specialRegisters[string.Format("UCI{0}", input_no)];
                        xr.status = RegisterStatus.Changed;
                        xr.value = (s as TextBox).Text;
                        specialRegisters[string.Format("UCI{0}", input_no)] = xr;
                    }
                    else 
                    {
                        Reg rd = registers[string.Format("UCI{0}", input_no)];
                        rd.status = RegisterStatus.Changed;
                        rd.value = (s as TextBox).Text;
                        registers[string.Format("UCI{0}", input_no)] = rd;
                    }
                };
            }

            universalInputsPage.Controls.Add(universalInputs);
#endregion

#region Analog Outputs
            // The analog output page is tpAO.
            var analogOutputsPage = new Widgets.Components.FocusableTabPage();
            analogOutputsPage.Name = "tpAO";
            analogOutputsPage.Text = "Analog Outputs";
            tc.TabPages.Add(analogOutputsPage);
            // The analog output grid has ten columns and noOfAO + 2 rows: the header, one row per
            // output, and a final row for the analog watchdog.
            var analogOutputs = new Widgets.Components.FocusableTableLayoutPanel
            {
                Name = "tlpAO",
                AutoSize = true,
                ColumnCount = 10
            };
            for (int i = 0; i < analogOutputs.ColumnCount; i++)
                analogOutputs.ColumnStyles.Add(
                    new ColumnStyle(SizeType.AutoSize));

            analogOutputs.Padding = new Padding(10);
            analogOutputs.Location = new Point(0, 0);
            analogOutputs.RowCount = 2 + noOfAO;
            for (int i = 0; i < analogOutputs.RowCount; i++)
                analogOutputs.RowStyles.Add(
                    new RowStyle(SizeType.AutoSize));

            // Column cursor: every Add uses cols++, so columns fill from left to right without
            // fixed indices. It is reset to 0 for each output row, and each added control must
            // increment it exactly once to stay under its header.
            int cols = 0;

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Output Name";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Output State";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0); 
            
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Output Value";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Unit";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Default state of the\nanalog outputs (digital)";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Default state\nof the analog output";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Unit";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0); 

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Actual Type";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "Configuration";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = "BACnet COV \nIncrement";
            label.TextAlign = ContentAlignment.MiddleCenter;
            analogOutputs.Controls.Add(label, cols++, 0); ;

            // Each output row fills all ten columns: name, state toggle, value box, unit, default
            // toggle, default value box, unit, type label, configure button and COV box.
            for (int i = 0; i < noOfAO; i++)
            {
                cols = 0;

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("AOName{0}", i + 1);
                label.Text = String.Format("Output {0}", (i + 1));                
                label.TextAlign = ContentAlignment.MiddleCenter;
                analogOutputs.Controls.Add(label, cols++, i + 1);

                // The on/off toggle for the output is named AO{i}State after the zero-based index.
                var checkBox = new CheckBox();
                checkBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                checkBox.Name = String.Format("AO{0}State", i);                
                checkBox.AutoSize = true;
                checkBox.Appearance = Appearance.Button;
                checkBox.Text = "OFF";
                checkBox.TextAlign = ContentAlignment.MiddleCenter;
                checkBox.CheckedChanged += delegate(Object a, EventArgs b)
                {
                    if ((a as CheckBox).Checked) (a as CheckBox).Text = "ON"; else (a as CheckBox).Text = "OFF";
                    if (silentUpdate) return;

                    Control.ControlCollection controlCollectionAo = GetControls().Controls;

                    // On the non-BACnet path every AO{j}State toggle becomes one bit of
                    // ANALOG_OUTPUT_FLAG. For example, outputs 0 and 2 on give 5.
                    if (!isBacnetModule)
                    {
                        ushort newValue = 0;
                        for (byte j = 0; j < noOfAO; j++)
                        {
                            if ((controlCollectionAo.Find(String.Format("AO{0}State", j), true)[0] as CheckBox).Checked)
                                newValue = (ushort)(newValue | (1 << j));
                        }
                        Reg de = registers[string.Format("ANALOG_OUTPUT_FLAG")];
                        de.value = newValue;
                        de.status = RegisterStatus.Changed;
                        registers[string.Format("ANALOG_OUTPUT_FLAG")] = de;
                    }
                    else 
                    {
                        // The BACnet path writes the output value register itself: 10000 when on
                        // and 0 when off. This toggle and the value box next to it therefore both
                        // write AO{n+1}_VALUE.
                        var input_no = (a as CheckBox).Name.Substring(2, 1);
                        Reg rd = registers[string.Format("AO{0}_VALUE", Convert.ToByte(input_no) + 1)];
                        rd.value = ((controlCollectionAo.Find(String.Format("AO{0}State", input_no), true)[0] as CheckBox).Checked ? 10000 : 0);
                        rd.status = RegisterStatus.Changed;
                        registers[string.Format("AO{0}_VALUE", Convert.ToByte(input_no) + 1)] = rd;
                    }
                };
                analogOutputs.Controls.Add(checkBox, cols++, i + 1);
                
                // The value box is named AO{i}Value; its unit label beside it is AO{i}Value_Unit.
                var textBox = new Widgets.Components.BackColorChangingTextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("AO{0}Value", i);
                textBox.Text = "0";
                textBox.Width = 20;
                // Blocks AO{n+1}_VALUE while the box has focus; for example, "AO0Value" blocks
                // AO1_VALUE.
                textBox.Enter += delegate(Object s, EventArgs e)
                {
                    short input = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    Reg rd = registers[string.Format("AO{0}_VALUE", Convert.ToByte(input) + 1)];
                    rd.status = RegisterStatus.Blocked;
                    registers[string.Format("AO{0}_VALUE", Convert.ToByte(input) + 1)] = rd;
                };
                // Stores the typed number as an unsigned 32-bit value and marks it Changed;
                // unparsable text stores 0.
                textBox.Leave += delegate(Object s, EventArgs e)
                {
                    short input = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    Reg rd = registers[string.Format("AO{0}_VALUE", Convert.ToByte(input) + 1)];
                    rd.status = RegisterStatus.Changed;
                    uint newValue = 0;
                    UInt32.TryParse((s as TextBox).Text, out newValue);
                    rd.value = newValue;
                    registers[string.Format("AO{0}_VALUE", Convert.ToByte(input) + 1)] = rd;
                };
                analogOutputs.Controls.Add(textBox, cols++, i + 1);
                // Starts as mV. It is switched to % by the type label's TextChanged handler when a
                // PWM type is shown.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("AO{0}Value_Unit", i);
                label.Text = "mV";
                label.TextAlign = ContentAlignment.MiddleCenter;
                analogOutputs.Controls.Add(label, cols++, i + 1);

                // The power-up default toggle writes ANALOG_OUTPUT_FLAG_STATEONPOWERUP on
                // non-BACnet modules, or AO{n+1}_VALUE_ONPOWERUP on BACnet modules.
                checkBox = new CheckBox();
                checkBox.Name = String.Format("AO{0}DefState", i);                
                checkBox.AutoSize = true;
                checkBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                checkBox.Appearance = Appearance.Button;
                checkBox.Text = "OFF";
                checkBox.TextAlign = ContentAlignment.MiddleCenter;
                checkBox.CheckedChanged += delegate(Object a, EventArgs b)
                {
                    if ((a as CheckBox).Checked) (a as CheckBox).Text = "ON"; else (a as CheckBox).Text = "OFF";
                    if (silentUpdate) return;

                    Control.ControlCollection controlCollectionAd = GetControls().Controls;

                    // Builds the power-up bitmask from every AO{j}DefState toggle, independent of
                    // the live state mask.
                    if (!isBacnetModule)
                    {
                        ushort newValue = 0;
                        for (byte j = 0; j < noOfAO; j++)
                        {
                            if ((controlCollectionAd.Find(String.Format("AO{0}DefState", j), true)[0] as CheckBox).Checked)
                                newValue = (ushort)(newValue | (1 << j));
                        }
                        Reg de = registers[string.Format("ANALOG_OUTPUT_FLAG_STATEONPOWERUP")];
                        de.value = newValue;
                        de.status = RegisterStatus.Changed;
                        registers[string.Format("ANALOG_OUTPUT_FLAG_STATEONPOWERUP")] = de;
                    }
                    else 
                    {
                        // On BACnet the default toggle writes 10000 or 0 into the same
                        // AO{n+1}_VALUE_ONPOWERUP register that the default value box writes.
                        var input_no = (a as CheckBox).Name.Substring(2, 1);
                        Reg rd = registers[string.Format("AO{0}_VALUE_ONPOWERUP", Convert.ToByte(input_no) + 1)];
                        rd.value = ((controlCollectionAd.Find(String.Format("AO{0}DefState", input_no), true)[0] as CheckBox).Checked ? 10000 : 0);
                        rd.status = RegisterStatus.Changed;
                        registers[string.Format("AO{0}_VALUE_ONPOWERUP", Convert.ToByte(input_no) + 1)] = rd;
                    }
                };
                analogOutputs.Controls.Add(checkBox, cols++, i + 1);

                // The default value box writes AO{n+1}_VALUE_ONPOWERUP, blocking it on Enter and
                // storing the parsed number on Leave.
                textBox = new Widgets.Components.BackColorChangingTextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("AO{0}DefValue", i);
                textBox.Text = "0";
                textBox.Width = 20;
                textBox.Enter += delegate(Object s, EventArgs e)
                {
                    short input = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    Reg rd = registers[string.Format("AO{0}_VALUE_ONPOWERUP", Convert.ToByte(input) + 1)];
                    rd.status = RegisterStatus.Blocked;
                    registers[string.Format("AO{0}_VALUE_ONPOWERUP", Convert.ToByte(input) + 1)] = rd;
                };
                // As with the live value box, text that does not parse as an unsigned 32-bit
                // number is stored as 0.
                textBox.Leave += delegate(Object s, EventArgs e)
                {
                    short input = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    Reg rd = registers[string.Format("AO{0}_VALUE_ONPOWERUP", Convert.ToByte(input) + 1)];
                    rd.status = RegisterStatus.Changed;
                    uint newValue = 0;
                    UInt32.TryParse((s as TextBox).Text, out newValue);
                    rd.value = newValue;
                    registers[string.Format("AO{0}_VALUE_ONPOWERUP", Convert.ToByte(input) + 1)] = rd;
                };
                analogOutputs.Controls.Add(textBox, cols++, i + 1);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("AO{0}DefValue_Unit", i);
                label.Text = "mV";
                label.TextAlign = ContentAlignment.MiddleCenter;
                analogOutputs.Controls.Add(label, cols++, i + 1);

                // The type label shows the output type name, starting at "0-10V".
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Name = String.Format("AO{0}CfgLbl", i);
                label.Text = String.Format("0-10V");
                label.TextAlign = ContentAlignment.MiddleCenter;
                // Whenever the type text changes, both unit labels in the same row follow it: a
                // type containing "PWM" gives "%", anything else gives "mV". The row digit is
                // Name[2]; for example, "AO1CfgLbl" gives '1'. The initial text is set before this
                // subscription, so it does not run the handler.
                label.TextChanged += delegate(Object s, EventArgs e)
                {
                    Control.ControlCollection controlCollection = GetControls().Controls;
                    char el = (s as Label).Name[2];
                    string sigil = (s as Label).Text.Contains("PWM") ? "%" : "mV";
                    (controlCollection.Find(String.Format("AO{0}DefValue_Unit", el), true)[0] as Label).Text = sigil;
                    (controlCollection.Find(String.Format("AO{0}Value_Unit", el), true)[0] as Label).Text = sigil;
                };
                analogOutputs.Controls.Add(label, cols++, i + 1);

                // Opens the output-type dialog for this row and stores the choice in AO{n+1}_CFG.
                var button = new Button();                
                button.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                button.Name = String.Format("AO{0}Cfg", i);
                button.Text = "Configure";
                // Blocks AO{n+1}_CFG for as long as the modal dialog is open. OK writes the
                // selection and marks it Changed; any other result sets the register to Unblocked.
                button.Click += delegate(Object s, EventArgs e)
                {
                    short input = Convert.ToInt16((s as Button).Name.Substring(2, 1));
                    Reg rd = registers[string.Format("AO{0}_CFG", input + 1)];
                    // The dialog receives the BACnet flag, the current register value and
                    // _extendedAO, which are read when the button is clicked, not when the row is
                    // built.
                    AOConfig config = new AOConfig(isBacnetModule ? true : false, Convert.ToUInt16(rd.value), _extendedAO);
                    rd.status = RegisterStatus.Blocked;
                    registers[string.Format("AO{0}_CFG", input + 1)] = rd;

                    if (config.ShowDialog() == DialogResult.OK)
                    {
                        // BACnet stores index + 1 and other modules store the index itself, so the
                        // second entry is 2 on BACnet and 1 otherwise. Setting the type label
                        // afterwards fires its TextChanged handler, which switches the unit
                        // labels.
                        rd.value = (isBacnetModule ? config.comboBox1.SelectedIndex + 1 : config.comboBox1.SelectedIndex);
                        rd.status = RegisterStatus.Changed;
                        registers[string.Format("AO{0}_CFG", input + 1)] = rd;
                        (GetControls().Controls.Find(String.Format("AO{0}CfgLbl", input), true)[0] as Label).Text = config.comboBox1.SelectedItem.ToString();
                    }
                    else 
                    {
                        rd.status = RegisterStatus.Unblocked;
                        registers[string.Format("AO{0}_CFG", input + 1)] = rd;
                    }
                };
                analogOutputs.Controls.Add(button, cols++, i + 1);

                // The analog COV increment box is read-only and named ACI{i+1}, one-based like UCI
                // on the input page.
                textBox = new Widgets.Components.BackColorChangingTextBox();
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("ACI{0}", (i + 1));
                textBox.ReadOnly = true;
                textBox.Text = "0";
                textBox.Width = 20;
                analogOutputs.Controls.Add(textBox, cols++, i + 1);
                // Reads the digit after "ACI"; for example, "ACI2" gives the key "ACI2". The value
                // is kept in specialRegisters or registers depending on isBacnetModule.
                textBox.Enter += delegate(Object s, EventArgs e)
                {
                    short input = Convert.ToInt16((s as TextBox).Name.Substring(3, 1));
                    if (!isBacnetModule)
                    {
                        SpecialReg xr = specialRegisters[string.Format("ACI{0}", input)];
                        xr.status = RegisterStatus.Blocked;
                        specialRegisters[string.Format("ACI{0}", input)] = xr;
                    }
                    else 
                    {
                        Reg rd = registers[string.Format("ACI{0}", input)];
                        rd.status = RegisterStatus.Blocked;
                        registers[string.Format("ACI{0}", input)] = rd;
                    }
                };
                // Stores the raw text as the value unless silentUpdate is set.
                textBox.Leave += delegate(Object s, EventArgs e)
                {
                    if(silentUpdate) return;
                    short input = Convert.ToInt16((s as TextBox).Name.Substring(3, 1));
                    if (!isBacnetModule)
                    {
                        SpecialReg xr = specialRegisters[string.Format("ACI{0}", input)];
                        xr.status = RegisterStatus.Changed;
                        xr.value = (s as TextBox).Text;
                        specialRegisters[string.Format("ACI{0}", input)] = xr;
                    }
                    else
                    {
                        Reg rd = registers[string.Format("ACI{0}", input)];
                        rd.status = RegisterStatus.Changed;
                        rd.value = (s as TextBox).Text;
                        registers[string.Format("ACI{0}", input)] = rd;
                    }
                };
            }

            // The analog watchdog row sits after the last output, at row noOfAO + 1.
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = string.Format("Watchdog time [s]", 0);
            label.TextAlign = ContentAlignment.MiddleCenter;            
            analogOutputs.Controls.Add(label, 0, noOfAO + 1);

            // The textBox1 variable is reused; the digital output watchdog box was already added
            // to its grid, so reassigning the variable does not affect it.
            textBox1 = new Widgets.Components.BackColorChangingTextBox();
            textBox1.AutoSize = true;
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Name = string.Format("watchdog_ao");
            textBox1.Text = "10000";
            // Blocks WATCHDOG-AO while this box has focus.
            textBox1.Enter += delegate(Object s, EventArgs e)
            {
                Reg de = registers["WATCHDOG-AO"];
                de.status = RegisterStatus.Blocked;
                registers["WATCHDOG-AO"] = de;
            };
            // Stores the parsed watchdog value in WATCHDOG-AO and marks it Changed; text outside 0
            // to 65535 stores 0.
            textBox1.Leave += delegate(Object s, EventArgs e)
            {
                (GetControls().Controls.Find(string.Format("watchdog_ao"), true)[0] as TextBox).Text = (s as TextBox).Text;
                Reg de = registers["WATCHDOG-AO"];
                de.status = RegisterStatus.Changed;
                ushort val = 0;
                ushort.TryParse((s as TextBox).Text, out val);
                de.value = val;
                registers["WATCHDOG-AO"] = de;
            };            
            analogOutputs.Controls.Add(textBox1, 1, noOfAO + 1);

            analogOutputsPage.Controls.Add(analogOutputs);
            #endregion

            #region COMM Configuration
            //Communication and other device configuration
            var commPage = new Widgets.Components.FocusableTabPage();
            // The page title depends on the module kind: BACnet modules show device information,
            // and other modules show the RS485 settings first.
            commPage.Name = "tpCOMM";
            commPage.Text = isBacnetModule ? "Device Information" : "RS485 Configuration";
            tc.TabPages.Add(commPage);
            
            // Three columns: labels, values, and a third column used for the baud rate in baud and
            // the reload message. The width comes from DeviceInformationWidth.
            var tlpCOMM = new Widgets.Components.FocusableTableLayoutPanel
            {
                Name = "tlpCOMM",
                AutoSize = true,
                Width = DeviceInformationWidth,
                ColumnCount = 3
            };            

            for (int i = 0; i < tlpCOMM.ColumnCount; i++)
                tlpCOMM.ColumnStyles.Add(
                    new ColumnStyle(SizeType.AutoSize));

            tlpCOMM.Padding = new Padding(10);
            tlpCOMM.Location = new Point(0, 0);
            // RowCount is fixed at 20 and rows are placed through tlpCOMM_row_count. Which
            // sections exist depends on the module flags, so the number of rows actually used
            // varies.
            tlpCOMM.RowCount = 20;
            for (int i = 0; i < tlpCOMM.RowCount; i++)
                tlpCOMM.RowStyles.Add(
                    new RowStyle(SizeType.AutoSize));


            // Next free row. Each row adds its label at the current row without advancing and then
            // its value control with tlpCOMM_row_count++, so label and value share a row. Section
            // headings and spacers advance it on their own.
            int tlpCOMM_row_count = 0;
            // Declared outside the branch, but assigned and used only on the non-BACnet path.
            Widgets.Components.BackColorChangingTextBox tbBaudrate;

            // Create controls for this page
            //Communication Configuration
            if (!isBacnetModule)
            {
                // The non-BACnet section covers the serial settings: actual and user baud rate,
                // stop bits, data bits, parity and the response or intermessage delay.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Communication Configuration", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);
                // The heading spans the label and value columns.
                tlpCOMM.SetColumnSpan(label, 2);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Actual baud rate", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // A plain read-only TextBox, not the colour-changing kind, because the actual baud
                // rate is only displayed.
                textBox1 = new TextBox();
                textBox1.AutoSize = true;
                textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox1.Name = string.Format("actualBaudrate");
                textBox1.Text = "0 baud";
                textBox1.ReadOnly = true;
                tlpCOMM.Controls.Add(textBox1, 1, tlpCOMM_row_count++);                

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("User baudrate", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // The only editable baud-rate control; it drives both the USER_BAUDRATE register
                // and the baud readout in the third column.
                tbBaudrate = new Widgets.Components.BackColorChangingTextBox();
                tbBaudrate.AutoSize = true;
                tbBaudrate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbBaudrate.Name = string.Format("baudrate");
                tbBaudrate.Text = "0";
                // Shows ten times the entered number in the baudrateLbl label; for example, 960
                // shows "9600 baud". Text that is not a valid unsigned number throws in
                // Convert.ToUInt32, the exception is caught, and the label keeps its previous
                // text.
                tbBaudrate.TextChanged += delegate(Object s, EventArgs e)
                {
                    try
                    {
                        (GetControls().Controls.Find("baudrateLbl", true)[0] as Label).Text = string.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10);
                    }
                    catch { }
                };
                // Blocks USER_BAUDRATE and remembers the text on entry. oldValue is a single field
                // shared with the three combo boxes below, and each Enter overwrites it.
                tbBaudrate.Enter += delegate(Object s, EventArgs e)
                {
                    Reg de = registers["USER_BAUDRATE"];
                    de.status = RegisterStatus.Blocked;
                    registers["USER_BAUDRATE"] = de;
                    oldValue = (s as TextBox).Text;
                };
                // Only a real edit counts. If the text equals what it was on Enter, the register
                // goes back to Unblocked. Otherwise the value is stored, the box turns red, and
                // the reload button and info label are flagged.
                tbBaudrate.Leave += delegate(Object s, EventArgs e)
                {
                    if (silentUpdate) return;

                    var tb = s as TextBox;
                    Reg de = registers["USER_BAUDRATE"];
                    if (!tb.Text.Equals(oldValue))
                    {
                        de.status = RegisterStatus.Changed;
                        long val_tx = 0;
                        // Non-numeric text is replaced by "0" before storing, and the text string
                        // itself is stored as the value. For example, "96x" becomes "0", which
                        // also fires TextChanged and sets the readout to "0 baud".
                        if (!Int64.TryParse(tb.Text, out val_tx)) tb.Text = "0";
                        de.value = tb.Text;
                        registers["USER_BAUDRATE"] = de;
                        // The red text marks a changed serial setting. The reload button's click
                        // handler resets it to black for every text and combo box on this page.
                        tb.ForeColor = Color.Red;

                        Control.ControlCollection controlCollection = GetControls().Controls;
                        (controlCollection.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (controlCollection.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                    else
                    {
                        de.status = RegisterStatus.Unblocked;
                        registers["USER_BAUDRATE"] = de;
                    }
                };
                tlpCOMM.Controls.Add(tbBaudrate, 1, tlpCOMM_row_count);

                // The baud readout is anchored left only and named baudrateLbl, the name the
                // TextChanged handler looks up.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Left;
                label.Name = "baudrateLbl";
                label.Text = "0 baud";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 2, tlpCOMM_row_count++);

                // Stop bits
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Stop bits", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // Stop bits offer "1" or "2"; the register value comes from the selected index.
                var comboBox = new ComboBox();
                comboBox.Items.Add("1");
                comboBox.Items.Add("2");
                comboBox.AutoSize = true;
                comboBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The initial selection is set before any handler is attached, so building the box
                // writes nothing.
                comboBox.SelectedIndex = 0;
                comboBox.Name = "stopbits";
                // Blocks STOP_BITS and saves the current text in the shared oldValue.
                comboBox.Enter += delegate(Object s, EventArgs e)
                {
                    Reg de = registers["STOP_BITS"];
                    de.status = RegisterStatus.Blocked;
                    registers["STOP_BITS"] = de;
                    oldValue = (s as ComboBox).Text;
                };
                // Acts only when the selected text differs from the text saved on Enter. STOP_BITS
                // then becomes SelectedIndex + 1, so "1" stores 1 and "2" stores 2.
                comboBox.SelectedIndexChanged += delegate(Object s, EventArgs e)
                {
                    if (silentUpdate) return;

                    var tb = s as ComboBox;
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg de = registers["STOP_BITS"];
                        de.status = RegisterStatus.Changed;
                        byte val_tx = 0;
                        if (!byte.TryParse(tb.Text, out val_tx)) tb.Text = "0";                        
                        ushort val_data = (ushort)((s as ComboBox).SelectedIndex + 1);
                        de.value = val_data;
                        registers["STOP_BITS"] = de;
                        tb.ForeColor = Color.Red;

                        Control.ControlCollection controlCollection = GetControls().Controls;
                        (controlCollection.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (controlCollection.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(comboBox, 1, tlpCOMM_row_count++);

                // Data bits
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Data bits", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // Data bits offer "7" and "8", with 8 preselected.
                comboBox = new ComboBox();
                comboBox.Items.Add("7");
                comboBox.Items.Add("8");
                comboBox.AutoSize = true;
                comboBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                comboBox.SelectedIndex = 1;
                comboBox.Name = "databits";
                comboBox.Enter += delegate(Object s, EventArgs e)
                {
                    Reg de = registers["DATA_BITS"];
                    de.status = RegisterStatus.Blocked;
                    registers["DATA_BITS"] = de;
                    oldValue = (s as ComboBox).Text;
                };
                // On a real change DATA_BITS becomes SelectedIndex + 7, so "7" stores 7 and "8"
                // stores 8.
                comboBox.SelectedIndexChanged += delegate(Object s, EventArgs e)
                {
                    if (silentUpdate) return;

                    var tb = s as ComboBox;
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg de = registers["DATA_BITS"];
                        de.status = RegisterStatus.Changed;
                        byte val_tx = 0;
                        if (!byte.TryParse(tb.Text, out val_tx)) tb.Text = "0";
                        ushort val_data = (ushort)((s as ComboBox).SelectedIndex + 7);
                        de.value = val_data;
                        registers["DATA_BITS"] = de;
                        tb.ForeColor = Color.Red;

                        Control.ControlCollection controlCollection = GetControls().Controls;
                        (controlCollection.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (controlCollection.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(comboBox, 1, tlpCOMM_row_count++);

                // Parity
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Parity bits", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // Parity is stored as the index itself: None 0, Odd 1, Even 2, Force 1 = 3, Force
                // 0 = 4.
                comboBox = new ComboBox();
                comboBox.Items.Add("None");
                comboBox.Items.Add("Odd");
                comboBox.Items.Add("Even");
                comboBox.Items.Add("Force 1");
                comboBox.Items.Add("Force 0");
                comboBox.AutoSize = true;
                comboBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                comboBox.SelectedIndex = 0;
                comboBox.Name = String.Format("parity");
                comboBox.Enter += delegate(Object s, EventArgs e)
                {
                    Reg de = registers["PARITY_BITS"];
                    de.status = RegisterStatus.Blocked;
                    registers["PARITY_BITS"] = de;
                    oldValue = (s as ComboBox).Text;
                };
                // Same change test against oldValue as the other serial settings; a changed parity
                // also flags the reload button.
                comboBox.SelectedIndexChanged += delegate(Object s, EventArgs e)
                {
                    if (silentUpdate) return;

                    var tb = s as ComboBox;
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg de = registers["PARITY_BITS"];
                        de.status = RegisterStatus.Changed;
                        ushort val_data = (ushort)((s as ComboBox).SelectedIndex);
                        de.value = val_data;
                        registers["PARITY_BITS"] = de;
                        tb.ForeColor = Color.Red;

                        Control.ControlCollection controlCollection = GetControls().Controls;
                        (controlCollection.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                        (controlCollection.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(comboBox, 1, tlpCOMM_row_count++);

                // Response delay
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

                // The same register is labelled as an intermessage delay on IP modules and as a
                // response delay otherwise.
                if (isIpModule)
                    label.Text = string.Format("Intermessage delay [ms]", 0);
                else
                    label.Text = string.Format("Response delay [ms]", 0);

                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // Writes RESPONSE_DELAY; it does not flag the reload button the way the baud,
                // stop, data and parity settings do.
                textBox1 = new Widgets.Components.BackColorChangingTextBox();
                textBox1.AutoSize = true;
                textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox1.Name = String.Format("response");
                textBox1.Text = "0";
                textBox1.Enter += delegate(Object s, EventArgs e)
                {
                    Reg de = registers[string.Format("RESPONSE_DELAY")];
                    de.status = RegisterStatus.Blocked;
                    registers[string.Format("RESPONSE_DELAY")] = de;
                };
                // Stores the delay as an unsigned 16-bit number and marks it Changed; unparsable
                // text stores 0.
                textBox1.Leave += delegate(Object s, EventArgs e)
                {
                    Reg de = registers[string.Format("RESPONSE_DELAY")];
                    de.status = RegisterStatus.Changed;
                    ushort val = 0;
                    ushort.TryParse((s as TextBox).Text, out val);
                    de.value = val;
                    registers[string.Format("RESPONSE_DELAY")] = de;
                };
                tlpCOMM.Controls.Add(textBox1, 1, tlpCOMM_row_count++);
            }



            //Device Configuration
            if (!isIpModule && !isBacnetModule)
            {
                //Only available for RS485 versions
                label = new Label();
                // A blank label spanning two columns acts as a spacer row before the Device
                // Configuration heading.
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);
                tlpCOMM.SetColumnSpan(label, 2);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Device Configuration", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);
                tlpCOMM.SetColumnSpan(label, 2);
 
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("MAC Address", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // Read-only display named ModbusAddress, placed beside the MAC Address label.
                textBox1 = new TextBox();
                textBox1.AutoSize = true;
                textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox1.Name = string.Format("ModbusAddress");
                textBox1.Text = "0";
                textBox1.ReadOnly = true;
                tlpCOMM.Controls.Add(textBox1, 1, tlpCOMM_row_count++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("BACnet Id", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // An editable BACnet ID for non-BACnet RS485 modules. The 32-bit number is split
                // across BACNET_DEVICE_ID_LO and BACNET_DEVICE_ID_HI.
                var textBox = new Widgets.Components.BackColorChangingTextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("BacnetId");
                textBox.Text = "0";
                // Both halves are blocked together, so neither is changed alone while the ID is
                // being edited.
                textBox.Enter += delegate(Object s, EventArgs e)
                {
                    Reg de = registers["BACNET_DEVICE_ID_LO"];
                    de.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_LO"] = de;
                    de = registers["BACNET_DEVICE_ID_HI"];
                    de.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_HI"] = de;
                };
                // Splits the typed ID into two 16-bit registers. For example, 826005 gives HI = 12
                // and LO = 39573, since 12 × 65536 + 39573 = 826005. Both halves are always marked
                // Changed.
                textBox.Leave += delegate(Object s, EventArgs e)
                {
                    Reg do_lo = registers["BACNET_DEVICE_ID_LO"];
                    do_lo.status = RegisterStatus.Changed;
                    Reg do_hi = registers["BACNET_DEVICE_ID_HI"];
                    do_hi.status = RegisterStatus.Changed;
                    uint val = 0;
                    bool parse = uint.TryParse((s as TextBox).Text, out val);
                    try
                    {
                        // If the typed ID does not parse, or equals the base (826128 for a BACnet
                        // slave that is not an IP module, 826000 otherwise) plus the
                        // ADDR_DIP_BACNET register, both halves are set to 65535. For example,
                        // base 826000 with register value 5 turns 826005 into 65535/65535.
                        if ((int)val == ((isBacNetSlave && !isIpModule ? 826128 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value) || !parse)
                        {
                            do_lo.value = (ushort)65535;
                            do_hi.value = (ushort)65535;
                        }
                        else
                        {
                            do_lo.value = (ushort)(val & 0xffff);
                            do_hi.value = (ushort)((val >> 16) & 0xffff);
                        }
                    }
                    catch
                    {
                        do_lo.value = (ushort)65535;
                        do_hi.value = (ushort)65535;
                    }
                    registers["BACNET_DEVICE_ID_LO"] = do_lo;
                    registers["BACNET_DEVICE_ID_HI"] = do_hi;
                };
                tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Protocol Type", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // Read-only protocol display that starts as "Unknown".
                textBox1 = new TextBox();
                textBox1.AutoSize = true;
                textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox1.Name = String.Format("ProtocolType");
                textBox1.Text = "Unknown";
                textBox1.ReadOnly = true;
                tlpCOMM.Controls.Add(textBox1, 1, tlpCOMM_row_count++);
                // CreateModbusErrorCheckbox adds its own rows from the given row and returns the
                // next free row, which must be assigned back before more rows are added.
                tlpCOMM_row_count = CreateModbusErrorCheckbox(tlpCOMM, tlpCOMM_row_count);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);
                tlpCOMM.SetColumnSpan(label, 2);
            }

            //MSTP / IP Information
            if (isBacnetModule)
            {
                // Declared once for the BACnet section; both the IP and BACnet information rows
                // below reuse it.
                TextBox textBox;

                if (isIpModule)
                {
                    // Network rows exist only for BACnet IP modules.
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("Network Information", 0);
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.SetColumnSpan(label, 2);
                    tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);                                        

                    // CreateDHCPControls advances the row counter through ref, so the IP address
                    // row lands after whatever rows it added.
                    CreateDHCPControls(tlpCOMM, ref tlpCOMM_row_count);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("Ip Address", 0);
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                    textBox = new Widgets.Components.BackColorChangingTextBox();
                    textBox.AutoSize = true;
                    textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    textBox.Name = String.Format("IP");
                    textBox.Text = "192.168.1.123";
                    textBox.MaxLength = 15;
                    textBox.Enter += textBoxEnter;
                    textBox.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("BACnet UDP Port", 0);
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                    textBox = new Widgets.Components.BackColorChangingTextBox();
                    textBox.AutoSize = true;
                    textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    textBox.Name = String.Format("UDP_PORT");
                    textBox.Text = "Unknown";
                    textBox.Enter += textBoxEnter;
                    textBox.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("Mask", 0);
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                    textBox = new Widgets.Components.BackColorChangingTextBox();
                    textBox.AutoSize = true;
                    textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    textBox.Name = String.Format("MASK");
                    textBox.Text = "Unknown";
                    textBox.Enter += textBoxEnter;
                    textBox.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("Gateway", 0);
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                    textBox = new Widgets.Components.BackColorChangingTextBox();
                    textBox.AutoSize = true;
                    textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    textBox.Name = String.Format("GATEWAY");
                    textBox.Text = "Unknown";
                    textBox.Enter += textBoxEnter;
                    textBox.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("HTTP Port", 0);
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                    textBox = new Widgets.Components.BackColorChangingTextBox();
                    textBox.AutoSize = true;
                    textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    textBox.Name = String.Format("HTTP_PORT");
                    textBox.Text = "Unknown";
                    textBox.Enter += textBoxEnter;
                    textBox.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("Protocol Type", 0);
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                    textBox1 = new TextBox();
                    textBox1.AutoSize = true;
                    textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    textBox1.Name = String.Format("ProtocolType");
                    // Shows the transport type of bacnetClient when the page is built; for
                    // example, a transport type named "IP" would show as "BACnet IP".
                    textBox1.Text = string.Format("BACnet {0}", bacnetClient.Transport.Type.ToString());
                    textBox1.ReadOnly = true;
                    tlpCOMM.Controls.Add(textBox1, 1, tlpCOMM_row_count++);

                    // A blank label as a spacer row after the network section.
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);
                    
                }
                
                // The BACnet information section appears for every BACnet module, IP or not.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("BACnet Information", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.SetColumnSpan(label, 2);
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);               
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("BACnet Id", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // The ID comes from bacDevice.device_id when the page is built and is read-only
                // here; the Change BACnet ID button below handles editing it.
                textBox = new TextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("BacnetId");
                textBox.ReadOnly = true;
                textBox.Text = bacDevice.device_id.ToString();
                tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                var button = new Button();
                button.AutoSize = true;
                button.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                button.Name = String.Format("changeBacnetId");
                button.Text = "Change BACnet ID";
                // Forwards the click and its arguments unchanged to changeBacnetID.
                button.Click += delegate(Object s, EventArgs e)
                {
                    changeBacnetID(s, e);
                };
                tlpCOMM.Controls.Add(button, 1, tlpCOMM_row_count++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Baudrate", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // Read-only display of the current BACnet baud rate, showing "Unknown" until
                // updated.
                textBox = new TextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("baudrateBacnet");
                textBox.ReadOnly = true;
                textBox.Text = "Unknown";
                tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("User Baudrate", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // The editable BACnet user baud rate is named USER_BAUDRATE and uses the shared
                // Enter and Leave handlers, unlike the inline handlers of the non-BACnet baud box.
                textBox = new Widgets.Components.BackColorChangingTextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("USER_BAUDRATE");
                textBox.Text = "Unknown";
                textBox.Enter += textBoxEnter;
                textBox.Leave += textBoxLeave;
                tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Vendor ID", 0);
                label.Name = String.Format("vendorId");
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // The vendor ID display is fixed text and read-only.
                textBox = new TextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("deviceVendorId");
                textBox.Text = "826";
                textBox.ReadOnly = true;
                tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Vendor Name", 0);
                label.Name = String.Format("vendorName");
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // The vendor name comes from DeviceVendorName when the page is built.
                textBox = new TextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("deviceVendorName");
                textBox.Text = DeviceVendorName;
                textBox.ReadOnly = true;
                tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);
                tlpCOMM.SetColumnSpan(label, 2);
            }

            //Statistics
            if (!isIpModule || !isBacnetModule)
            {
                //Not available for BACnet IP versions of modules
                label = new Label();
                // With isIpModule and isBacnetModule both true this section is skipped; the three
                // other combinations all show it.
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Statistics", 0);
                label.TextAlign = ContentAlignment.MiddleCenter;                
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);
                tlpCOMM.SetColumnSpan(label, 2);
                 
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Received Frames", 0);
                label.Name = String.Format("ReceivedFrames");
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                // Frame counters are read-only boxes that start at "0". Their names
                // (RECEIVED_FRAMES_COUNTER, ERROR_FRAMES_COUNTER and so on) are how they are found
                // by name.
                var textBox = new TextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("RECEIVED_FRAMES_COUNTER");
                textBox.Text = "0";
                textBox.ReadOnly = true;
                tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                // The frames-not-for-us counter is added only for BACnet modules, so on other
                // modules the error counter takes its row.
                if (isBacnetModule)
                { 
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = string.Format("Received Frames Not For Us", 0);
                    label.Name = String.Format("receivedFramesNotForUs");
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                    textBox = new TextBox();
                    textBox.AutoSize = true;
                    textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    textBox.Name = String.Format("VALID_FRAMES_NOT_FOR_US");
                    textBox.Text = "0";
                    textBox.ReadOnly = true;
                    tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);
                
                }
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Error Frames", 0);
                label.Name = String.Format("ErrorFrames");
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                textBox = new TextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("ERROR_FRAMES_COUNTER");
                textBox.Text = "0";
                textBox.ReadOnly = true;
                tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = string.Format("Transmitted Frames", 0);
                label.Name = String.Format("TransmittedFrames");
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

                textBox = new TextBox();
                textBox.AutoSize = true;
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Name = String.Format("TRANSMITTED_FRAME_COUNTER");
                textBox.Text = "0";
                textBox.ReadOnly = true;
                tlpCOMM.Controls.Add(textBox, 1, tlpCOMM_row_count++);

                // A blank label closes the statistics section as a spacer row.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);
                tlpCOMM.SetColumnSpan(label, 2);
            }


            //Information
            label = new Label();
            // The Information rows (uptime, firmware and hardware version) are built for every
            // module kind.
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = string.Format("Information", 0);
            label.TextAlign = ContentAlignment.MiddleCenter;            
            tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count++);
            tlpCOMM.SetColumnSpan(label, 2);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = string.Format("Uptime", 0);
            label.Name = String.Format("LiveTime");
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

            // Read-only uptime box named LIVE_TIME, starting at "0".
            var tbLiveTime = new TextBox();
            tbLiveTime.AutoSize = true;
            tbLiveTime.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbLiveTime.Name = String.Format("LIVE_TIME");
            tbLiveTime.Text = "0";
            tbLiveTime.ReadOnly = true;
            tlpCOMM.Controls.Add(tbLiveTime, 1, tlpCOMM_row_count++);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = string.Format("Firmware Version", 0);
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

            // The firmware and hardware versions are labels, not text boxes, and show "?.?" until
            // filled in.
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = string.Format("?.?", 0);
            label.Name = String.Format("FirmwareVersion");
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 1, tlpCOMM_row_count++);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = string.Format("Hardware Version", 0);
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 0, tlpCOMM_row_count);

            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = string.Format("?.?", 0);
            label.Name = String.Format("HARDWARE_VERSION");
            label.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(label, 1, tlpCOMM_row_count++);

            // Reload Settings
            var reloadSettings = new Button();
            // Reload Settings is the button that the serial-setting handlers turn red, with the
            // caption "! Reload Settings !", after a change.
            reloadSettings.AutoSize = true;
            reloadSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            reloadSettings.Name = String.Format("reloadSettings");
            reloadSettings.Text = "Reload Settings";
            // Without online mode, the user must agree to write everything first. With online mode
            // on, or after that write has been started, reloadModule runs and the page's change
            // markers are cleared.
            reloadSettings.Click += delegate(Object s, EventArgs e)
            {
                // If the user declines, or the worker is busy, the handler returns before
                // reloadModule, and the red markers stay in place.
                if (!onlineSwitch.Checked)
                {
                    if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        // Starts a full read/write pass on the background worker when it is idle,
                        // then pauses 1500 ms on the UI thread before going on to reloadModule.
                        if (readWriteWorker.IsBusy == false)
                        {
                            readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                            System.Threading.Thread.Sleep(1500);

                        }
                        else
                        {
                            // A second pass cannot start while readWriteWorker is busy, so the
                            // reload is abandoned with an error message.
                            MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                // Runs only after online mode is confirmed or the write pass has been started.
                reloadModule();             

                // Sets the text back to black on every text and combo box of this page. It then
                // restores the button caption and clears the info label, undoing what the
                // serial-setting handlers set.
                foreach(object control in tlpCOMM.Controls)
                {
                    if (control is TextBox)
                        (control as TextBox).ForeColor = Color.Black;
                    if (control is ComboBox)
                        (control as ComboBox).ForeColor = Color.Black;
                }
                
                (s as Button).Text = "Reload Settings";
                (s as Button).ForeColor = Color.Black;
                (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = String.Empty;
            };
            

            // The reload button goes in the value column; its info label goes in the third column
            // of the same row, which is why the row counter advances only after the label.
            tlpCOMM.Controls.Add(reloadSettings, 1, tlpCOMM_row_count);
            
            label = new Label();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;            
            // The handlers that flag a needed reload find this label by the name
            // reloadSettingsInfoLabel; it starts empty and shows red text.
            label.Name = String.Format("reloadSettingsInfoLabel");
            label.Text = String.Empty;
            label.ForeColor = Color.Red;            
            tlpCOMM.Controls.Add(label, 2, tlpCOMM_row_count++);            

            commPage.Controls.Add(tlpCOMM);

            #endregion
            
            // The finished tab control, with all five pages, is attached through AddControl as the
            // last step.
            AddControl(tc);
        }

    }

}
