/*
 * Refreshes the widgets of one configuration page of the 2D1B module from the cached register
 * values, given a page index from 0 to 6. Each case reads entries of the shared registers table
 * and skips any whose value is still null. It converts the value or decodes bits and writes the
 * result into controls found by name anywhere under the page's control tree. The two lighting
 * pages also enable or disable groups of controls according to the DALI or digital mode decoded
 * from a dip-switch register, and they enable only as many ballast rows as were discovered.
 * silentUpdate is raised for the whole pass and lowered at the end.
 */
using SFAR.LED;
using System;
using System.Windows.Forms;
using MixConfigurator.Classes;
using System.Linq;

namespace MixConfigurator.Modules
{
    public partial class Module2D1B : Module
    {
        /// <summary>
        /// The page index picks one case; any other value writes nothing and only toggles
        /// silentUpdate. Every name passed to Find must exist under the page, because indexing [0]
        /// on an empty result throws IndexOutOfRangeException. The as-cast must also match the
        /// control's real type, or the following property write throws NullReferenceException.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            // Raised before any control is written, so every Text, Checked, Enabled or
            // SelectedIndex change made in this pass happens while the flag is true.
            this.silentUpdate = true;
            // Find with true searches all nested children, so controls inside group boxes and
            // table panels are reached by name alone.
            Control.ControlCollection controlsInPage = this.GetControls().Controls;
            switch (page)
            {
                case 0: // Lighting 1 page !
                    // Decodes the first channel's dip-switch byte: bit 0x20 picks digital over
                    // DALI mode, bit 0x01 bistable over monostable switches, and bit 0x02 whether
                    // the switch controls both channels. Example: 0x21 gives Digital Mode,
                    // Bistable and DALI 1 Only.
                    if (registers["DALI_1_DIPSWITCH"].value != null)
                    {
                        // Convert.ToUInt32 accepts any boxed integer type, unlike the direct
                        // unboxing casts used on the communication page.
                        UInt32 dalidip = Convert.ToUInt32(registers["DALI_1_DIPSWITCH"].value);
                        (controlsInPage.Find("LIGHTING_1_MODE", true)[0] as TextBox).Text = (dalidip & 0x20) == 0x20 ? "Digital Mode" : "DALI Mode";
                        (controlsInPage.Find("DALI_1_SWITCH_TYPE", true)[0] as TextBox).Text = (dalidip & 0x01) == 0x01 ? "Bistable" : "Monostable";
                        (controlsInPage.Find("DALI_1_SWITCH_CONTROL", true)[0] as TextBox).Text = (dalidip & 0x02) == 0x02 ? "DALI 1 + DALI 2" : "DALI 1 Only";

                        // Once the dip switch is known, every TextBox, ComboBox, Button and Label
                        // held by a TableLayoutPanel in the group box is enabled. The mode check
                        // below disables them again in digital mode, so this step must stay before
                        // it.
                        foreach (Control ctrl in (controlsInPage.Find("lighting1GroupBox", true)[0] as GroupBox).Controls)
                        {
                            // Only direct children of table panels are touched; controls placed
                            // straight in the group box, and controls nested deeper, keep their
                            // Enabled state.
                            if (ctrl is TableLayoutPanel)
                            {
                                foreach (Control c in ctrl.Controls)
                                {
                                    // on is fixed to true in this loop, so every matched control
                                    // is enabled.
                                    bool on = true;
                                    // Other types, such as LED or CheckBox, are left as they are;
                                    // CheckBox derives from ButtonBase, not Button, so the Button
                                    // branch does not catch it.
                                    if (c is TextBox)
                                    {
                                        (c as TextBox).Enabled = on;
                                    }
                                    else if (c is ComboBox)
                                    {
                                        (c as ComboBox).Enabled = on;
                                    }
                                    else if (c is Button)
                                    {
                                        (c as Button).Enabled = on;
                                    }
                                    else if (c is Label)
                                    {
                                        (c as Label).Enabled = on;
                                    }
                                }
                            }
                        }
                    }

                    // The mode is read back from the text box rather than from the register. When
                    // the dip switch is still null, the text left by a previous pass, or the
                    // designer's text, decides the branch. "DALI Mode" contains DALI, but "Digital
                    // Mode" does not.
                    if ((controlsInPage.Find("LIGHTING_1_MODE", true)[0] as TextBox).Text.Contains("DALI"))
                    {
                        (controlsInPage.Find("DIGITAL_LIGHTING_CONTROL_1", true)[0] as Label).Enabled = false;
                        (controlsInPage.Find("LIGHTING_1_CURRENT_STATUS_LED", true)[0] as LED).Enabled = false;
                        (controlsInPage.Find("DALI_1_LIGHTING_ON", true)[0] as Button).Enabled = false;
                        (controlsInPage.Find("DALI_1_LIGHTING_OFF", true)[0] as Button).Enabled = false;
                        // Discovery details, the on/off state and the ballast rows are refreshed
                        // only once the discovered count is known. The fade, level and frame
                        // values after this block are refreshed without that condition.
                        if (registers["DALI_1_NUMBER_OF_BALLASTS_DISCOVERED"].value != null)
                        {
                            // The value is parsed from its string form, so any boxed numeric type
                            // works; the count decides how many ballast rows the loops below fill
                            // and enable.
                            Int32 noOfballasts = Convert.ToInt32(registers["DALI_1_NUMBER_OF_BALLASTS_DISCOVERED"].value.ToString());
                            (controlsInPage.Find("DALI_1_NUMBER_OF_BALLASTS_DISCOVERED", true)[0] as TextBox).Text = noOfballasts.ToString();
                            // Discovery progress and the broadcast setpoint are shown as raw
                            // numbers whenever present.
                            if (registers["DALI_1_DISCOVERY_PROGRESS"].value != null)
                            {
                                (controlsInPage.Find("DALI_1_DISCOVERY_PROGRESS", true)[0] as TextBox).Text = registers["DALI_1_DISCOVERY_PROGRESS"].value.ToString();
                            }
                            if (registers["DALI_1_BROADCAST_SETPOINT"].value != null)
                            {
                                (controlsInPage.Find("DALI_1_BROADCAST_SETPOINT", true)[0] as TextBox).Text = registers["DALI_1_BROADCAST_SETPOINT"].value.ToString();
                            }
                            if (registers["DALI_COIL_REG_2_LIGHTING_1"].value != null)
                            {
                                // Bit 0 of the coil register holds the lighting state. The check
                                // box shows its inverse and the LED's Active shows it directly, so
                                // a set bit clears the box and sets Active.
                                bool on = Convert.ToBoolean((Convert.ToUInt16(registers["DALI_COIL_REG_2_LIGHTING_1"].value ?? (UInt16)0)) & 1);
                                (controlsInPage.Find("ON_OFF_STATE", true)[0] as CheckBox).Checked = !on;
                                (controlsInPage.Find("ON_OFF_STATE_1_CURRENT_STATUS_LED", true)[0] as LED).Active = on;
                            }

                            // Fills and enables rows 0 to count minus one. A row's text box keeps
                            // its previous text when its own register is null, but it is still
                            // enabled. Every index reached needs its five named controls on the
                            // page.
                            for (int i = 0; i < noOfballasts; i++)
                            {
                                // ctrlIndex only copies i, and both are used for the names and the
                                // bit test.
                                int ctrlIndex = i;

                                if (registers[string.Format("DALI_1_BALLAST_{0}_STATUS", ctrlIndex)].value != null)
                                {
                                    string ballastStatus = registers[string.Format("DALI_1_BALLAST_{0}_STATUS", ctrlIndex)].value.ToString();
                                    // A raw status of 255 is shown as FAULT, and any other value
                                    // is shown as its number; the comparison is made on the text
                                    // after ToString.
                                    if (ballastStatus.Equals("255"))
                                    {
                                        ballastStatus = "FAULT";
                                    }
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_STATUS", ctrlIndex), true)[0] as TextBox).Text = ballastStatus;
                                }

                                // Setpoint, minimum and maximum of each ballast are shown as raw
                                // values when present.
                                if (registers[string.Format("DALI_1_BALLAST_{0}_SETPOINT", ctrlIndex)].value != null)
                                {
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_SETPOINT", ctrlIndex), true)[0] as TextBox).Text = registers[string.Format("DALI_1_BALLAST_{0}_SETPOINT", ctrlIndex)].value.ToString();
                                }
                                if (registers[string.Format("DALI_1_BALLAST_{0}_MINIMUM", ctrlIndex)].value != null)
                                {
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_MINIMUM", ctrlIndex), true)[0] as TextBox).Text = registers[string.Format("DALI_1_BALLAST_{0}_MINIMUM", ctrlIndex)].value.ToString();
                                }
                                if (registers[string.Format("DALI_1_BALLAST_{0}_MAXIMUM", ctrlIndex)].value != null)
                                {
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_MAXIMUM", ctrlIndex), true)[0] as TextBox).Text = registers[string.Format("DALI_1_BALLAST_{0}_MAXIMUM", ctrlIndex)].value.ToString();
                                }
                                // The blink register is one bitmask for the whole channel, with
                                // bit i for ballast i, and it is read again on each pass. The
                                // combo box gets index 1 when the bit is set, else 0. Example: 5
                                // (binary 101) selects 1 for ballasts 0 and 2 and 0 for ballast 1.
                                if (registers["DALI_1_BALLAST_BLINK"].value != null)
                                {
                                    UInt32 blinkvalue = Convert.ToUInt32(registers["DALI_1_BALLAST_BLINK"].value);
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_BLINK", ctrlIndex), true)[0] as ComboBox).SelectedIndex = (blinkvalue & (1 << i)) == (1 << i) ? 1 : 0;
                                }
                                (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_STATUS", ctrlIndex), true)[0] as TextBox).Enabled = true;
                                (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_SETPOINT", ctrlIndex), true)[0] as TextBox).Enabled = true;
                                (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_MINIMUM", ctrlIndex), true)[0] as TextBox).Enabled = true;
                                (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_MAXIMUM", ctrlIndex), true)[0] as TextBox).Enabled = true;
                                (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_BLINK", ctrlIndex), true)[0] as ComboBox).Enabled = true;
                            }

                            // Rows from index 15 down to the count are disabled, out of 16 rows in
                            // all. With a count of 3, rows 3 to 15 are disabled and rows 0 to 2
                            // stay enabled. A count of 16 or more skips this step, and a count of
                            // 0 disables all 16.
                            if (noOfballasts < 16)
                            {
                                for (int i = 15; i > noOfballasts - 1; i--)
                                {
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_STATUS", i), true)[0] as TextBox).Enabled = false;
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_SETPOINT", i), true)[0] as TextBox).Enabled = false;
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_MINIMUM", i), true)[0] as TextBox).Enabled = false;
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_MAXIMUM", i), true)[0] as TextBox).Enabled = false;
                                    (controlsInPage.Find(string.Format("DALI_1_BALLAST_{0}_BLINK", i), true)[0] as ComboBox).Enabled = false;
                                }
                            }
                        }
                        // The remaining channel parameters are copied as plain text whenever
                        // present, whether or not any ballast count has been read.
                        if (registers["DALI_1_FADE_RATE"].value != null)
                        {
                            (controlsInPage.Find("DALI_1_FADE_RATE", true)[0] as TextBox).Text = registers["DALI_1_FADE_RATE"].value.ToString();
                        }

                        if (registers["DALI_1_FADE_TIME"].value != null)
                        {
                            (controlsInPage.Find("DALI_1_FADE_TIME", true)[0] as TextBox).Text = registers["DALI_1_FADE_TIME"].value.ToString();
                        }

                        if (registers["DALI_1_POWER_ON_LEVEL"].value != null)
                        {
                            (controlsInPage.Find("DALI_1_POWER_ON_LEVEL", true)[0] as TextBox).Text = registers["DALI_1_POWER_ON_LEVEL"].value.ToString();
                        }

                        if (registers["DALI_1_SYSTEM_FAILURE_LEVEL"].value != null)
                        {
                            (controlsInPage.Find("DALI_1_SYSTEM_FAILURE_LEVEL", true)[0] as TextBox).Text = registers["DALI_1_SYSTEM_FAILURE_LEVEL"].value.ToString();
                        }
                        // Received, error and transmitted frame counters are written as their raw
                        // numbers with no scaling.
                        if (registers["DALI_1_RECEIVED_FRAMES"].value != null)
                        {
                            (controlsInPage.Find("DALI_1_RECEIVED_FRAMES", true)[0] as TextBox).Text = registers["DALI_1_RECEIVED_FRAMES"].value.ToString();
                        }
                        if (registers["DALI_1_ERORR_FRAMES"].value != null)
                        {
                            (controlsInPage.Find("DALI_1_ERORR_FRAMES", true)[0] as TextBox).Text = registers["DALI_1_ERORR_FRAMES"].value.ToString();
                        }
                        if (registers["DALI_1_TRANSMITTED_FRAMES"].value != null)
                        {
                            (controlsInPage.Find("DALI_1_TRANSMITTED_FRAMES", true)[0] as TextBox).Text = registers["DALI_1_TRANSMITTED_FRAMES"].value.ToString();
                        }
                    }
                    else
                    {
                        (controlsInPage.Find("DIGITAL_LIGHTING_CONTROL_1", true)[0] as Label).Enabled = true;
                        (controlsInPage.Find("LIGHTING_1_CURRENT_STATUS_LED", true)[0] as LED).Enabled = true;
                        (controlsInPage.Find("DALI_1_LIGHTING_ON", true)[0] as Button).Enabled = true;
                        (controlsInPage.Find("DALI_1_LIGHTING_OFF", true)[0] as Button).Enabled = true;
                        // In digital mode the status LED is driven by the same bit 0 of the coil
                        // register that feeds the on/off check box in DALI mode.
                        if (registers["DALI_COIL_REG_2_LIGHTING_1"].value != null)
                        {
                            (controlsInPage.Find("LIGHTING_1_CURRENT_STATUS_LED", true)[0] as LED).Active = Convert.ToBoolean((Convert.ToUInt16(registers["DALI_COIL_REG_2_LIGHTING_1"].value ?? (UInt16)0)) & 1);
                        }
                        // Mirrors the enable loop above with false, so the table contents are
                        // disabled while the digital controls just enabled stay usable. This runs
                        // even when the dip-switch register is null.
                        foreach (Control ctrl in (controlsInPage.Find("lighting1GroupBox", true)[0] as GroupBox).Controls)
                        {

                            if (ctrl is TableLayoutPanel)
                            {
                                foreach (Control c in ctrl.Controls)
                                {
                                    // on is fixed to false here, and the same four type checks
                                    // decide which controls are disabled.
                                    bool on = false;
                                    if (c is TextBox)
                                    {
                                        (c as TextBox).Enabled = on;
                                    }
                                    else if (c is ComboBox)
                                    {
                                        (c as ComboBox).Enabled = on;
                                    }
                                    else if (c is Button)
                                    {
                                        (c as Button).Enabled = on;
                                    }
                                    else if (c is Label)
                                    {
                                        (c as Label).Enabled = on;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case 1: // Lighting 2 page !
                    // The second channel repeats the first channel's steps with DALI_2 names. The
                    // differences are that the switch-control line tests bit 0x08 instead of 0x02,
                    // and the on/off state comes from DALI_COIL_REG_3.
                    if (registers["DALI_2_DIPSWITCH"].value != null)
                    {
                        // Example: a dip byte of 0x08 gives DALI Mode, Monostable and DALI 1 +
                        // DALI 2.
                        UInt32 dalidip = Convert.ToUInt32(registers["DALI_2_DIPSWITCH"].value);
                        (controlsInPage.Find("LIGHTING_2_MODE", true)[0] as TextBox).Text = (dalidip & 0x20) == 0x20 ? "Digital Mode" : "DALI Mode";
                        (controlsInPage.Find("DALI_2_SWITCH_TYPE", true)[0] as TextBox).Text = (dalidip & 0x01) == 0x01 ? "Bistable" : "Monostable";
                        (controlsInPage.Find("DALI_2_SWITCH_CONTROL", true)[0] as TextBox).Text = (dalidip & 0x08) == 0x08 ? "DALI 1 + DALI 2" : "DALI 2 Only";

                        foreach (Control ctrl in (controlsInPage.Find("lighting2GroupBox", true)[0] as GroupBox).Controls)
                        {
                            if (ctrl is TableLayoutPanel)
                            {
                                foreach (Control c in ctrl.Controls)
                                {
                                    bool on = true;
                                    if (c is TextBox)
                                    {
                                        (c as TextBox).Enabled = on;
                                    }
                                    else if (c is ComboBox)
                                    {
                                        (c as ComboBox).Enabled = on;
                                    }
                                    else if (c is Button)
                                    {
                                        (c as Button).Enabled = on;
                                    }
                                    else if (c is Label)
                                    {
                                        (c as Label).Enabled = on;
                                    }
                                }
                            }
                        }
                    }
                    // As on the first page, the text box content, not the register, selects DALI
                    // or digital handling.
                    if ((controlsInPage.Find("LIGHTING_2_MODE", true)[0] as TextBox).Text.Contains("DALI"))
                    {
                        (controlsInPage.Find("DIGITAL_LIGHTING_CONTROL_2", true)[0] as Label).Enabled = false;
                        (controlsInPage.Find("LIGHTING_2_CURRENT_STATUS_LED", true)[0] as LED).Enabled = false;
                        (controlsInPage.Find("DALI_2_LIGHTING_ON", true)[0] as Button).Enabled = false;
                        (controlsInPage.Find("DALI_2_LIGHTING_OFF", true)[0] as Button).Enabled = false;
                        if (registers["DALI_2_NUMBER_OF_BALLASTS_DISCOVERED"].value != null)
                        {
                            Int32 noOfballasts = Convert.ToInt32(registers["DALI_2_NUMBER_OF_BALLASTS_DISCOVERED"].value.ToString());
                            (controlsInPage.Find("DALI_2_NUMBER_OF_BALLASTS_DISCOVERED", true)[0] as TextBox).Text = noOfballasts.ToString();
                            if (registers["DALI_2_DISCOVERY_PROGRESS"].value != null)
                            {
                                (controlsInPage.Find("DALI_2_DISCOVERY_PROGRESS", true)[0] as TextBox).Text = registers["DALI_2_DISCOVERY_PROGRESS"].value.ToString();
                            }
                            if (registers["DALI_2_BROADCAST_SETPOINT"].value != null)
                            {
                                (controlsInPage.Find("DALI_2_BROADCAST_SETPOINT", true)[0] as TextBox).Text = registers["DALI_2_BROADCAST_SETPOINT"].value.ToString();
                            }
                            // Bit 0 of this coil register sets the second channel's on/off check
                            // box inverted and the Active of its LED directly.
                            if (registers["DALI_COIL_REG_3"].value != null)
                            {
                                bool on = Convert.ToBoolean((Convert.ToUInt16(registers["DALI_COIL_REG_3"].value ?? (UInt16)0)) & 1);
                                (controlsInPage.Find("ON_OFF_STATE_2", true)[0] as CheckBox).Checked = !on;
                                (controlsInPage.Find("ON_OFF_STATE_2_CURRENT_STATUS_LED", true)[0] as LED).Active = on;
                            }
                            // Same row handling as channel 1: rows below the discovered count are
                            // filled and enabled.
                            for (int i = 0; i < noOfballasts; i++)
                            {
                                int ctrlIndex = i;

                                if (registers[string.Format("DALI_2_BALLAST_{0}_STATUS", ctrlIndex)].value != null)
                                {
                                    string ballastStatus = registers[string.Format("DALI_2_BALLAST_{0}_STATUS", ctrlIndex)].value.ToString();
                                    if (ballastStatus.Equals("255"))
                                    {
                                        ballastStatus = "FAULT";
                                    }
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_STATUS", ctrlIndex), true)[0] as TextBox).Text = ballastStatus;
                                }

                                if (registers[string.Format("DALI_2_BALLAST_{0}_SETPOINT", ctrlIndex)].value != null)
                                {
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_SETPOINT", ctrlIndex), true)[0] as TextBox).Text = registers[string.Format("DALI_2_BALLAST_{0}_SETPOINT", ctrlIndex)].value.ToString();
                                }
                                if (registers[string.Format("DALI_2_BALLAST_{0}_MINIMUM", ctrlIndex)].value != null)
                                {
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_MINIMUM", ctrlIndex), true)[0] as TextBox).Text = registers[string.Format("DALI_2_BALLAST_{0}_MINIMUM", ctrlIndex)].value.ToString();
                                }
                                if (registers[string.Format("DALI_2_BALLAST_{0}_MAXIMUM", ctrlIndex)].value != null)
                                {
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_MAXIMUM", ctrlIndex), true)[0] as TextBox).Text = registers[string.Format("DALI_2_BALLAST_{0}_MAXIMUM", ctrlIndex)].value.ToString();
                                }
                                // The blink key has no index placeholder, so Format returns it
                                // unchanged. Every row therefore tests its own bit i of the one
                                // DALI_2_BALLAST_BLINK value.
                                if (registers[string.Format("DALI_2_BALLAST_BLINK", ctrlIndex)].value != null)
                                {
                                    UInt32 blinkvalue = Convert.ToUInt32(registers[string.Format("DALI_2_BALLAST_BLINK", ctrlIndex)].value);
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_BLINK", ctrlIndex), true)[0] as ComboBox).SelectedIndex = (blinkvalue & (1 << i)) == (1 << i) ? 1 : 0;
                                }
                                (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_STATUS", ctrlIndex), true)[0] as TextBox).Enabled = true;
                                (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_SETPOINT", ctrlIndex), true)[0] as TextBox).Enabled = true;
                                (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_MINIMUM", ctrlIndex), true)[0] as TextBox).Enabled = true;
                                (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_MAXIMUM", ctrlIndex), true)[0] as TextBox).Enabled = true;
                                (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_BLINK", ctrlIndex), true)[0] as ComboBox).Enabled = true;
                            }

                            // Rows from the count up to 15 are disabled; with 16 or more
                            // discovered, nothing is disabled.
                            if (noOfballasts < 16)
                            {
                                for (int i = 15; i > noOfballasts - 1; i--)
                                {
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_STATUS", i), true)[0] as TextBox).Enabled = false;
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_SETPOINT", i), true)[0] as TextBox).Enabled = false;
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_MINIMUM", i), true)[0] as TextBox).Enabled = false;
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_MAXIMUM", i), true)[0] as TextBox).Enabled = false;
                                    (controlsInPage.Find(string.Format("DALI_2_BALLAST_{0}_BLINK", i), true)[0] as ComboBox).Enabled = false;
                                }
                            }
                        }
                        if (registers["DALI_2_FADE_RATE"].value != null)
                        {
                            (controlsInPage.Find("DALI_2_FADE_RATE", true)[0] as TextBox).Text = registers["DALI_2_FADE_RATE"].value.ToString();
                        }

                        if (registers["DALI_2_FADE_TIME"].value != null)
                        {
                            (controlsInPage.Find("DALI_2_FADE_TIME", true)[0] as TextBox).Text = registers["DALI_2_FADE_TIME"].value.ToString();
                        }

                        if (registers["DALI_2_POWER_ON_LEVEL"].value != null)
                        {
                            (controlsInPage.Find("DALI_2_POWER_ON_LEVEL", true)[0] as TextBox).Text = registers["DALI_2_POWER_ON_LEVEL"].value.ToString();
                        }

                        if (registers["DALI_2_SYSTEM_FAILURE_LEVEL"].value != null)
                        {
                            (controlsInPage.Find("DALI_2_SYSTEM_FAILURE_LEVEL", true)[0] as TextBox).Text = registers["DALI_2_SYSTEM_FAILURE_LEVEL"].value.ToString();
                        }
                        if (registers["DALI_2_RECEIVED_FRAMES"].value != null)
                        {
                            (controlsInPage.Find("DALI_2_RECEIVED_FRAMES", true)[0] as TextBox).Text = registers["DALI_2_RECEIVED_FRAMES"].value.ToString();
                        }
                        if (registers["DALI_2_ERORR_FRAMES"].value != null)
                        {
                            (controlsInPage.Find("DALI_2_ERORR_FRAMES", true)[0] as TextBox).Text = registers["DALI_2_ERORR_FRAMES"].value.ToString();
                        }
                        if (registers["DALI_2_TRANSMITTED_FRAMES"].value != null)
                        {
                            (controlsInPage.Find("DALI_2_TRANSMITTED_FRAMES", true)[0] as TextBox).Text = registers["DALI_2_TRANSMITTED_FRAMES"].value.ToString();
                        }
                    }
                    else
                    {
                        (controlsInPage.Find("DIGITAL_LIGHTING_CONTROL_2", true)[0] as Label).Enabled = true;
                        (controlsInPage.Find("LIGHTING_2_CURRENT_STATUS_LED", true)[0] as LED).Enabled = true;
                        (controlsInPage.Find("DALI_2_LIGHTING_ON", true)[0] as Button).Enabled = true;
                        (controlsInPage.Find("DALI_2_LIGHTING_OFF", true)[0] as Button).Enabled = true;
                        if (registers["DALI_COIL_REG_3"].value != null)
                        {
                            (controlsInPage.Find("LIGHTING_2_CURRENT_STATUS_LED", true)[0] as LED).Active = Convert.ToBoolean((Convert.ToUInt16(registers["DALI_COIL_REG_3"].value ?? (UInt16)0)) & 1);
                        }
                        // Disables the second channel's table contents in digital mode, as on the
                        // first page.
                        foreach (Control ctrl in (controlsInPage.Find("lighting2GroupBox", true)[0] as GroupBox).Controls)
                        {

                            if (ctrl is TableLayoutPanel)
                            {
                                foreach (Control c in ctrl.Controls)
                                {
                                    bool on = false;
                                    if (c is TextBox)
                                    {
                                        (c as TextBox).Enabled = on;
                                    }
                                    else if (c is ComboBox)
                                    {
                                        (c as ComboBox).Enabled = on;
                                    }
                                    else if (c is Button)
                                    {
                                        (c as Button).Enabled = on;
                                    }
                                    else if (c is Label)
                                    {
                                        (c as Label).Enabled = on;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case 2: // Blind page !
                    // The blind page is filled only when is2D1B is true; otherwise none of its
                    // controls are written.
                    if (this.is2D1B)
                    {
                        // Each blind and slat value is copied as its raw number when present.
                        if (registers["BLIND_STATE"].value != null)
                        {
                            (controlsInPage.Find("BLIND_STATE", true)[0] as TextBox).Text = registers["BLIND_STATE"].value.ToString();
                        }
                        if (registers["SLATS_STATE"].value != null)
                        {
                            (controlsInPage.Find("SLATS_STATE", true)[0] as TextBox).Text = registers["SLATS_STATE"].value.ToString();
                        }
                        if (registers["BLIND_OFF_DELAY"].value != null)
                        {
                            (controlsInPage.Find("BLIND_OFF_DELAY", true)[0] as TextBox).Text = registers["BLIND_OFF_DELAY"].value.ToString();
                        }

                        if (registers["BLIND_UP_TIME"].value != null)
                        {
                            (controlsInPage.Find("BLIND_UP_TIME", true)[0] as TextBox).Text = registers["BLIND_UP_TIME"].value.ToString();
                        }

                        if (registers["BLIND_DOWN_TIME"].value != null)
                        {
                            (controlsInPage.Find("BLIND_DOWN_TIME", true)[0] as TextBox).Text = registers["BLIND_DOWN_TIME"].value.ToString();
                        }

                        if (registers["SLATS_OPENING_TIME"].value != null)
                        {
                            (controlsInPage.Find("SLATS_OPENING_TIME", true)[0] as TextBox).Text = registers["SLATS_OPENING_TIME"].value.ToString();
                        }

                        if (registers["SLATS_NUMBER_OF_STEPS"].value != null)
                        {
                            (controlsInPage.Find("SLATS_NUMBER_OF_STEPS", true)[0] as TextBox).Text = registers["SLATS_NUMBER_OF_STEPS"].value.ToString();
                        }

                        // The stored value is parsed from its string form, and any non-zero number
                        // checks the box.
                        if (registers["SLATS_BLOCKING_LOCAL"].value != null)
                        {
                            (controlsInPage.Find("SLATS_BLOCKING_LOCAL", true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["SLATS_BLOCKING_LOCAL"].value.ToString()));
                        }
                        if (registers["DALI_1_DIPSWITCH_MOTOR"].value != null)
                        {
                            // Bit 0x80 of the motor dip-switch register selects the label. A set
                            // bit gives Shutter and a clear bit gives Blind, so 0x80 shows Shutter
                            // and 0x7F shows Blind.
                            bool on = Convert.ToBoolean((Convert.ToUInt16(registers["DALI_1_DIPSWITCH_MOTOR"].value ?? (UInt16)0)) & 0x80);
                            (controlsInPage.Find("BLIND_CONTROL_MODE", true)[0] as TextBox).Text = on ? "Shutter" : "Blind";
                        }
                    }
                    break;
                case 3: // Inputs PIR !
                    // All per-input fields sit inside this check, not only the flag LEDs, so none
                    // of these inputs' controls are refreshed until SI_FLAG has a value.
                    if (registers["SI_FLAG"].value != null)
                    {
                        // Inputs are numbered from 0, and input i uses bit i of SI_FLAG, so 0x0003
                        // lights both SI0 and SI1. The (UInt16) cast unboxes, so SI_FLAG must hold
                        // a boxed UInt16.
                        for (int i = 0; i < this.noOfSI; i++)
                        {
                            (controlsInPage.Find(string.Format("SI{0}_FLAG", i), true)[0] as LED).Active =
                            Convert.ToBoolean((UInt16)(registers["SI_FLAG"].value ?? (UInt16)0) & (1 << i));
                            if (registers[string.Format("SI{0}_PIR_TYPE", i)].value != null)
                            {
                                // Only the values 5 and 6 map to a selection, index 0 and 1; any
                                // other value leaves the combo box's current selection unchanged.
                                switch (Convert.ToUInt16(registers[string.Format("SI{0}_PIR_TYPE", i)].value))
                                {
                                    case 5:
                                        (controlsInPage.Find(string.Format("SI{0}_PIR_TYPE", i), true)[0] as ComboBox).SelectedIndex = 0;
                                        break;
                                    case 6:
                                        (controlsInPage.Find(string.Format("SI{0}_PIR_TYPE", i), true)[0] as ComboBox).SelectedIndex = 1;
                                        break;
                                }
                            }

                            // Blocking is bit 0x08 of each input's own register, not one bit per
                            // input as on the digital page.
                            if (registers[string.Format("SI{0}_INPUT_BLOCKING", i)].value != null)
                            {
                                (controlsInPage.Find(string.Format("SI{0}_INPUT_BLOCKING", i), true)[0] as CheckBox).Checked =
                                Convert.ToBoolean(Convert.ToUInt16(registers[string.Format("SI{0}_INPUT_BLOCKING", i)].value ?? (UInt16)0) & 0x08);
                            }

                            if (registers[string.Format("PIR{0}_OFF_DELAY", i)].value != null)
                            {
                                (controlsInPage.Find(string.Format("PIR{0}_OFF_DELAY", i), true)[0] as TextBox).Text = registers[string.Format("PIR{0}_OFF_DELAY", i)].value.ToString();
                            }
                        }
                    }

                    // PIR_STATUS packs both sensors: bit 0 drives PIR0_STATUS and bit 1 drives
                    // PIR1_STATUS, so 0x0002 activates only PIR1.
                    if (registers["PIR_STATUS"].value != null)
                    {
                        (controlsInPage.Find("PIR0_STATUS", true)[0] as LED).Active =
                        Convert.ToBoolean(Convert.ToUInt16(registers["PIR_STATUS"].value ?? (UInt16)0) & 0x0001);
                        (controlsInPage.Find("PIR1_STATUS", true)[0] as LED).Active =
                        Convert.ToBoolean(Convert.ToUInt16(registers["PIR_STATUS"].value ?? (UInt16)0) & 0x0002);
                    }

                    // Bit 0x04 links input 0 to both channels and bit 0x10 links input 1. When a
                    // bit is clear, that input is shown bound to its own channel only.
                    if (registers["SI_CONTROL_MODE"].value != null)
                    {
                        (controlsInPage.Find("SI0_CONTROL_MODE", true)[0] as TextBox).Text = (Convert.ToUInt32(registers["SI_CONTROL_MODE"].value) & 0x04) == 0x04 ? "DALI 1 + DALI 2" : "DALI 1 Only";
                        (controlsInPage.Find("SI1_CONTROL_MODE", true)[0] as TextBox).Text = (Convert.ToUInt32(registers["SI_CONTROL_MODE"].value) & 0x10) == 0x10 ? "DALI 1 + DALI 2" : "DALI 2 Only";
                    }
                    break;

                case 4: // Inputs Digital !
                    // Both the state mask and the blocking mask must be known before any input row
                    // is written.
                    if (registers["DIGITAL_INPUT"].value != null && registers["DIGITAL_INPUT_BLOCKING"].value != null)
                    {
                        // Inputs are numbered from 1 here, so input i reads bit i - 1. A state of
                        // 0x0002 lights DI2 only, and a blocking mask of 0x0001 checks DI1 only.
                        for (int i = 1; i <= this.noOfDI; i++)
                        {
                            (controlsInPage.Find(string.Format("DI{0}_STATE", i), true)[0] as LED).Active =
                            Convert.ToBoolean((UInt16)(registers["DIGITAL_INPUT"].value ?? (UInt16)0) & (1 << (i - 1)));
                            (controlsInPage.Find(string.Format("DI{0}_INPUT_BLOCKING", i), true)[0] as CheckBox).Checked =
                            Convert.ToBoolean(Convert.ToUInt16(registers["DIGITAL_INPUT_BLOCKING"].value ?? (UInt16)0) & (1 << (i - 1)));
                        }
                    }

                    // Bit 0x02 of the control-mode register shows whether input 1 drives both
                    // channels.
                    if (registers["DIGITAL_INPUT_CONTROL_MODE"].value != null)
                    {
                        (controlsInPage.Find("DI1_CONTROL_MODE", true)[0] as TextBox).Text = (Convert.ToUInt32(registers["DIGITAL_INPUT_CONTROL_MODE"].value) & 0x02) == 0x02 ? "DALI 1 + DALI 2" : "DALI 1 Only";
                    }

                    // The same register is read again for input 2, this time with bit 0x08.
                    if (registers["DIGITAL_INPUT_CONTROL_MODE"].value != null)
                    {
                        (controlsInPage.Find("DI2_CONTROL_MODE", true)[0] as TextBox).Text = (Convert.ToUInt32(registers["DIGITAL_INPUT_CONTROL_MODE"].value) & 0x08) == 0x08 ? "DALI 1 + DALI 2" : "DALI 2 Only";
                    }

                    // Bit 0x10 of each dimming register is shown inverted, so a box is checked
                    // when its bit is clear. Both registers must be present for either box to
                    // change.
                    if (registers["DI1_DIMMING"].value != null && registers["DI2_DIMMING"].value != null)
                    {
                        // Example: a register value of 0x10 leaves DI1_DIMMING unchecked, and 0x00
                        // checks it.
                        bool on = Convert.ToBoolean((Convert.ToUInt16(registers["DI1_DIMMING"].value ?? (UInt16)0)) & 0x10);
                        (controlsInPage.Find("DI1_DIMMING", true)[0] as CheckBox).Checked = !on;
                        on = Convert.ToBoolean((Convert.ToUInt16(registers["DI2_DIMMING"].value ?? (UInt16)0)) & 0x10);
                        (controlsInPage.Find("DI2_DIMMING", true)[0] as CheckBox).Checked = !on;
                    }
                    break;
                case 5: // Outputs !
                    if (registers["DIGITAL_OUTPUT"].value != null)
                    {
                        // Outputs are labelled from 1 but the loop runs from 0, so DO1 uses bit 0;
                        // for example, 0x0005 lights DO1 and DO3.
                        for (int i = 0; i < this.noOfDO; i++)
                        {
                            (controlsInPage.Find(string.Format("DO{0}_STATE", i + 1), true)[0] as LED).Active =
                            Convert.ToBoolean((UInt16)(registers["DIGITAL_OUTPUT"].value ?? (UInt16)0) & (1 << i));
                        }
                    }

                    // The watchdog value is shown raw.
                    if (registers["WATCHDOG"].value != null)
                    {
                        (controlsInPage.Find("WATCHDOG", true)[0] as TextBox).Text = registers["WATCHDOG"].value.ToString();
                    }
                    break;

                case 6: //Communication params
                    // When the configuration dip switch is known, it decides the displayed baud
                    // rate and protocol; without it, the rate comes from the BOUD_RATE register
                    // alone.
                    if (registers["CFG_DIP_SWITCH"].value != null)
                    {
                        // This is a direct unboxing cast, so the stored value must be a boxed
                        // UInt16 or an InvalidCastException is thrown.
                        UInt16 dipsw = (UInt16)registers["CFG_DIP_SWITCH"].value;
                        // The low three bits select a fixed rate. Code 0 has no fixed rate and
                        // falls to the default case. Example: 0x13 has low bits 3, so 57600 baud
                        // is shown.
                        int boudrate = dipsw & 0x7;
                        switch (boudrate) {
                            case 1:
                                (controlsInPage.Find("actualBaudrate", true)[0] as TextBox).Text = "19200 baud";
                                break;
                            case 2:
                                (controlsInPage.Find("actualBaudrate", true)[0] as TextBox).Text = "4800 baud";
                                break;
                            case 3:
                                (controlsInPage.Find("actualBaudrate", true)[0] as TextBox).Text = "57600 baud";
                                break;
                            case 4:
                                (controlsInPage.Find("actualBaudrate", true)[0] as TextBox).Text = "76800 baud";
                                break;
                            case 5:
                                (controlsInPage.Find("actualBaudrate", true)[0] as TextBox).Text = "38400 baud";
                                break;
                            case 6:
                                (controlsInPage.Find("actualBaudrate", true)[0] as TextBox).Text = "9600 baud";
                                break;
                            case 7:
                                (controlsInPage.Find("actualBaudrate", true)[0] as TextBox).Text = "115200 baud";
                                break;
                            default:
                                // For code 0 the register holds the rate in tens of baud, so 960
                                // is shown as 9600 baud. If the register is null, the text box
                                // keeps its old text.
                                if (registers["BOUD_RATE"].value != null)
                                    (controlsInPage.Find("actualBaudrate", true)[0] as TextBox).Text = ((ushort)(registers["BOUD_RATE"].value) * 10).ToString() + " baud";
                                break;
                        }
                        // Set to false on every pass with a known dip switch; no protocol code
                        // below sets it back to true.
                        isBacNetSlave = false;
                        string procotolType = "";
                        // Bits 3 and 4 give a port code from 0 to 3. Only 0 and 2 have names, and
                        // 1 and 3 show Unknown. Example: 0x13 masks to 0x10, which shifts to 2,
                        // Modbus ASCII.
                        int portType = (dipsw & 0x18) >> 3;
                        switch (portType)
                        {
                            case 0:
                                procotolType = "Modbus RTU";
                                break;
                            case 2:
                                procotolType = "Modbus ASCII";
                                break;
                            default:
                                procotolType = "Unknown";
                                break;
                        }
                        (controlsInPage.Find(string.Format("ProtocolType", new Object[] { }), true)[0] as TextBox).Text = procotolType;
                    }
                    else
                    {
                        // Uses the same tens-of-baud scaling as the default case above.
                        if (registers["BOUD_RATE"].value != null) (controlsInPage.Find("actualBaudrate", true)[0] as TextBox).Text = ((ushort)registers["BOUD_RATE"].value * 10).ToString() + " baud";
                    }
                    // Format with an empty argument array returns the key unchanged, so this is a
                    // plain lookup of LIVE_TIME.
                    if (registers[string.Format("LIVE_TIME", new Object[] { })].value != null)
                    {
                        // Uptime is stored as a count of seconds in a boxed UInt32 and formatted
                        // through the CustomTimeSpan extension. For example, 3661 becomes a span
                        // of 1 hour, 1 minute and 1 second.
                        TimeSpan elapseTime = TimeSpan.FromSeconds((UInt32)registers[string.Format("LIVE_TIME", new Object[] { })].value);
                        (controlsInPage.Find(string.Format("LIVE_TIME", new Object[] { }), true)[0] as TextBox).Text = elapseTime.CustomTimeSpan();
                    }
                    if (registers[string.Format("FIRMWARE_VERSION", new Object[] { })].value != null)
                    {
                        // Only the high byte is used, and the low byte is discarded.
                        UInt16 firmwareN = ((ushort)registers[string.Format("FIRMWARE_VERSION", new Object[] { })].value);
                        // The high byte's decimal value is split into tens and units, so 0x1500
                        // gives 21 and is shown as 2.1.
                        int firmwareMasked = (firmwareN & 0xFF00) >> 8;
                        (controlsInPage.Find(string.Format("FIRMWARE_VERSION", new Object[] { }), true)[0] as Label).Text = string.Format("{0}.{1}", firmwareMasked / 10, firmwareMasked % 10);
                    }

                    if (registers["MODBUS_ADDRESS"].value != null)
                    {
                        (controlsInPage.Find("MODBUS_ADDRESS", true)[0] as TextBox).Text = registers["MODBUS_ADDRESS"].value.ToString();
                    }

                    // Unlike actualBaudrate, this box shows the raw register value without the
                    // times-ten scaling.
                    if (registers["BOUD_RATE"].value != null)
                    {
                        (controlsInPage.Find("baudrate", true)[0] as TextBox).Text = ((ushort)registers["BOUD_RATE"].value).ToString();
                    }

                    // The reply delay goes to the control named response, unboxed from a UInt16.
                    if (registers["REPLY_DELAY"].value != null)
                    {
                        (controlsInPage.Find("response", true)[0] as TextBox).Text =
                        ((ushort)registers["REPLY_DELAY"].value).ToString();
                    }

                    // Message counters are shown as their raw numbers.
                    if (registers["RECEIVED_MESSAGES"].value != null)
                    {
                        (controlsInPage.Find("RECEIVED_MESSAGES", true)[0] as TextBox).Text = registers["RECEIVED_MESSAGES"].value.ToString();
                    }

                    if (registers["ERROR_MESSAGES"].value != null)
                    {
                        (controlsInPage.Find("ERROR_MESSAGES", true)[0] as TextBox).Text =
                        registers["ERROR_MESSAGES"].value.ToString();
                    }

                    if (registers["SENT_MESSAGES"].value != null)
                    {
                        (controlsInPage.Find("SENT_MESSAGES", true)[0] as TextBox).Text =
                        registers["SENT_MESSAGES"].value.ToString();
                    }
                    break;
            }
            // Cleared only after the selected page has been written completely.
            this.silentUpdate = false;
        }

    }
}
