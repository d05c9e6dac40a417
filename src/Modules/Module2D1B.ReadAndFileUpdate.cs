/*
 * Copies the values held in `registers` into the WinForms controls of one configuration page,
 * picked by the page index 0 to 6. Each control is found by name through a recursive `Find`, and
 * the first match is used. Registers whose value is null are skipped, so those controls keep what
 * they showed before. The writes are bracketed by `silentUpdate`, a flag shared with the rest of
 * the class, which is true while the controls change. `readControls` is a no-op here.
 */
using System;
using System.Windows.Forms;
using MixConfigurator.Communication;
using System.Net.Sockets;
using System.Reflection;

namespace MixConfigurator.Modules
{
    public partial class Module2D1B : Module
    {
        /// <summary>
        /// Empty override, so nothing is read back from the controls into registers by this method.
        /// </summary>
        protected override void readControls()
        {
        }

        /// <summary>
        /// A page value outside 0 to 6 matches no case, so only the `silentUpdate` flag is toggled.
        /// </summary>
        protected override void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page)
        {
            // Raised before any control changes and lowered only at the end; an exception in
            // between, such as `Find` returning no match or a non-numeric value, leaves it true.
            silentUpdate = true;
            // `Find(name, true)` below searches this collection and all nested child controls.
            Control.ControlCollection controlsInPage = GetControls().Controls;
            switch (page) {
                case 0:
                    // Page 0 shows the DALI 1 settings as text; the control name equals the
                    // register key and the text is the value's `ToString()`.
                    if (registers["DALI_1_BROADCAST_SETPOINT"].value != null) {
                        (controlsInPage.Find("DALI_1_BROADCAST_SETPOINT", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_1_BROADCAST_SETPOINT"].value).ToString();
                    }
                    if (registers["DALI_1_FADE_RATE"].value != null) {
                        (controlsInPage.Find("DALI_1_FADE_RATE", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_1_FADE_RATE"].value).ToString();
                    }
                    if (registers["DALI_1_FADE_TIME"].value != null) {
                        (controlsInPage.Find("DALI_1_FADE_TIME", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_1_FADE_TIME"].value).ToString();
                    }
                    if (registers["DALI_1_POWER_ON_LEVEL"].value != null) {
                        (controlsInPage.Find("DALI_1_POWER_ON_LEVEL", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_1_POWER_ON_LEVEL"].value).ToString();
                    }
                    if (registers["DALI_1_SYSTEM_FAILURE_LEVEL"].value != null) {
                        (controlsInPage.Find("DALI_1_SYSTEM_FAILURE_LEVEL", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_1_SYSTEM_FAILURE_LEVEL"].value).ToString();
                    }
                    break;

                case 1:
                    // Page 1 mirrors page 0 with the DALI 2 keys.
                    if (registers["DALI_2_BROADCAST_SETPOINT"].value != null) {
                        (controlsInPage.Find("DALI_2_BROADCAST_SETPOINT", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_2_BROADCAST_SETPOINT"].value).ToString();
                    }
                    if (registers["DALI_2_FADE_RATE"].value != null) {
                        (controlsInPage.Find("DALI_2_FADE_RATE", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_2_FADE_RATE"].value).ToString();
                    }
                    if (registers["DALI_2_FADE_TIME"].value != null) {
                        (controlsInPage.Find("DALI_2_FADE_TIME", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_2_FADE_TIME"].value).ToString();
                    }
                    if (registers["DALI_2_POWER_ON_LEVEL"].value != null) {
                        (controlsInPage.Find("DALI_2_POWER_ON_LEVEL", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_2_POWER_ON_LEVEL"].value).ToString();
                    }
                    if (registers["DALI_2_SYSTEM_FAILURE_LEVEL"].value != null) {
                        (controlsInPage.Find("DALI_2_SYSTEM_FAILURE_LEVEL", true)[0] as System.Windows.Forms.TextBox).Text = (registers["DALI_2_SYSTEM_FAILURE_LEVEL"].value).ToString();
                    }
                    break;

                case 2:
                    // When `is2D1B` is false, page 2 is left untouched.
                    if (is2D1B) {
                        if (registers["BLIND_STATE"].value != null) {
                            (controlsInPage.Find("BLIND_STATE", true)[0] as System.Windows.Forms.TextBox).Text = (registers["BLIND_STATE"].value).ToString();
                        }
                        if (registers["SLATS_STATE"].value != null) {
                            (controlsInPage.Find("SLATS_STATE", true)[0] as System.Windows.Forms.TextBox).Text = (registers["SLATS_STATE"].value).ToString();
                        }
                        if (registers["BLIND_OFF_DELAY"].value != null) {
                            (controlsInPage.Find("BLIND_OFF_DELAY", true)[0] as System.Windows.Forms.TextBox).Text = (registers["BLIND_OFF_DELAY"].value).ToString();
                        }
                        if (registers["BLIND_UP_TIME"].value != null) {
                            (controlsInPage.Find("BLIND_UP_TIME", true)[0] as System.Windows.Forms.TextBox).Text = (registers["BLIND_UP_TIME"].value).ToString();
                        }
                        if (registers["BLIND_DOWN_TIME"].value != null) {
                            (controlsInPage.Find("BLIND_DOWN_TIME", true)[0] as System.Windows.Forms.TextBox).Text = (registers["BLIND_DOWN_TIME"].value).ToString();
                        }
                        if (registers["SLATS_OPENING_TIME"].value != null) {
                            (controlsInPage.Find("SLATS_OPENING_TIME", true)[0] as System.Windows.Forms.TextBox).Text = (registers["SLATS_OPENING_TIME"].value).ToString();
                        }
                        if (registers["SLATS_NUMBER_OF_STEPS"].value != null) {
                            (controlsInPage.Find("SLATS_NUMBER_OF_STEPS", true)[0] as System.Windows.Forms.TextBox).Text = (registers["SLATS_NUMBER_OF_STEPS"].value).ToString();
                        }
                        // The value is turned into a string, parsed as UInt16, and any non-zero
                        // result checks the box: "1" gives checked, "0" gives unchecked, and
                        // non-numeric text throws.
                        if (registers["SLATS_BLOCKING_LOCAL"].value != null) {
                            (controlsInPage.Find("SLATS_BLOCKING_LOCAL", true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16((registers["SLATS_BLOCKING_LOCAL"].value).ToString()));
                        }
                    }
                    break;

                case 3:

                    // Sensor inputs are zero-based (SI0, PIR0 and so on), unlike the one-based
                    // digital inputs on page 4.
                    for (int i = 0; i < noOfSI; i++) {
                        if (registers[String.Format("SI{0}_PIR_TYPE", i)].value != null) {
                            // Value 5 selects combo entry 0 and value 6 selects entry 1; any other
                            // value leaves the selection as it was.
                            switch (Convert.ToUInt16(registers[String.Format("SI{0}_PIR_TYPE", i)].value)) {
                                case 5:
                                    (controlsInPage.Find(String.Format("SI{0}_PIR_TYPE", i), true)[0] as ComboBox).SelectedIndex = 0;
                                    break;

                                case 6:
                                    (controlsInPage.Find(String.Format("SI{0}_PIR_TYPE", i), true)[0] as ComboBox).SelectedIndex = 1;
                                    break;
                            }
                        }
                        // Only bit 0x08 drives the checkbox: 0x0C gives checked, 0x04 gives
                        // unchecked.
                        if (registers[String.Format("SI{0}_INPUT_BLOCKING", i)].value != null) {
                            (controlsInPage.Find(String.Format("SI{0}_INPUT_BLOCKING", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers[string.Format("SI{0}_INPUT_BLOCKING", i)].value ?? (UInt16) 0) & 0x08);
                        }
                        if (registers[String.Format("PIR{0}_OFF_DELAY", i)].value != null) {
                            (controlsInPage.Find(String.Format("PIR{0}_OFF_DELAY", i), true)[0] as TextBox).Text = (registers[String.Format("PIR{0}_OFF_DELAY", i)].value).ToString();
                        }
                    }
                    break;

                case 4:

                    // Each DI checkbox reads bit i-1 of the single shared DIGITAL_INPUT_BLOCKING
                    // register, with no null guard; null counts as 0. For example, value 5 (binary
                    // 101) checks DI1 and DI3 and clears DI2.
                    for (int i = 1; i <= noOfDI; i++) {
                        (controlsInPage.Find(String.Format("DI{0}_INPUT_BLOCKING", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["DIGITAL_INPUT_BLOCKING"].value ?? (UInt16) 0) & (1 << (i - 1)));
                    }

                    // Both registers must be present, or neither box is updated. The checkbox is
                    // the inverse of bit 0x10: 0x10 gives unchecked and 0x00 gives checked.
                    if (registers["DI1_DIMMING"].value != null && registers["DI2_DIMMING"].value != null) {
                        bool temp = Convert.ToBoolean(Convert.ToUInt16(registers["DI1_DIMMING"].value ?? (UInt16) 0) & 0x10) ;
                        (controlsInPage.Find("DI1_DIMMING", true)[0] as CheckBox).Checked = !temp;
                        temp = Convert.ToBoolean(Convert.ToUInt16(registers["DI2_DIMMING"].value ?? (UInt16) 0) & 0x10);
                        (controlsInPage.Find("DI2_DIMMING", true)[0] as CheckBox).Checked = !temp;
                    }

                    break;

                case 5:
                    // Page 5 holds only the watchdog value.
                    if (registers["WATCHDOG"].value != null) {
                        (controlsInPage.Find("WATCHDOG", true)[0] as TextBox).Text = (registers["WATCHDOG"].value).ToString();
                    }
                    break;

                case 6:

                    // Here the register keys differ from the control names: BOUD_RATE fills
                    // "baudrate" and REPLY_DELAY fills "response".
                    if (registers["BOUD_RATE"].value != null) {
                        (controlsInPage.Find("baudrate", true)[0] as TextBox).Text = registers["BOUD_RATE"].value.ToString();
                    }
                    if (registers["REPLY_DELAY"].value != null) {
                        (controlsInPage.Find("response", true)[0] as TextBox).Text = registers["REPLY_DELAY"].value.ToString();
                    }

                    break;
            }
            // Lowered only after the chosen page has been fully written.
            silentUpdate = false;
        }
    }
}
