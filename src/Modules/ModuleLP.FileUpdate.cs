/*
 * Copies the register values held in `registers` into the WinForms controls of one configuration
 * page of an LP module, with the page chosen by the `page` argument. `silentUpdate` is set to true
 * before any control changes and set back to false at the end. Each case finds its controls by
 * name with a recursive search of `GetControls().Controls` and skips any register whose value is
 * null. Bit-packed configuration words are split into 0/1 combo box indices by masking,
 * tenths-scaled values are divided and shown with one decimal, and name strings are passed to
 * `UpdateStringTextBox`. For BACnet modules no case runs and only the flag is toggled.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace MixConfigurator.Modules {
    public partial class ModuleLP : Module {
        /// <summary>
        /// Pages 0 to 10 each have their own case, and any other page number changes no control.
        /// Every lookup is written as `ctrs.Find(name, true)[0] as T`, so each named control must
        /// exist and be of that type. Otherwise indexing the empty result throws
        /// `IndexOutOfRangeException`, or the `as` cast yields null and the member access throws
        /// `NullReferenceException`.
        /// </summary>
        protected override void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page) {

            // Local helper for registers that hold tenths: it divides by 10 and formats with one
            // decimal, so 215 becomes "21.5" and -5 becomes "-0.5". `String.Format` uses the
            // current culture, so the separator may be a comma, as in "21,5".
            String FormSinglePointValue(float value) {
                float f_value = value / 10;
                return String.Format("{0:0.0}", f_value);
            }
            // Raised before the first control is touched and lowered only at the last line of the
            // method, so every change made in between happens while the flag is true.
            silentUpdate = true;

            // Read once here and used only by page 10, where it is passed to `unitIsImperial` and
            // `getKfactor`.
            bool selectedVolumeUnitIsImperial = onlineSwitch.Checked;

            // With `searchAllChildren` set to true, `Find` also reaches controls nested inside
            // panels or group boxes of this collection.
            System.Windows.Forms.Control.ControlCollection ctrs = GetControls().Controls;
            // The whole page switch applies only when the module is not BACnet.
            if (isBacnetModule == false) {
                switch (page) {
                    case 0:
                        // Each combo box gets index 1 when its bit is set and 0 when it is clear.
                        // The bits are 0, 1, 2, 3, 4 and 11. For example, conf = 0x0805 sets bits
                        // 0, 2 and 11, which gives BEEPER 1, TIME_FORMAT 0, TEMPERATURE_UNIT 1,
                        // LCD_ILLUMINATION 0, KEYPAD_ILLUMINATION 0 and PANEL_MODE 1.
                        if (registers["DEVICE_CONFIGURATION"].value != null) {
                            // `Convert.ToUInt32` accepts a boxed number or a numeric string. A
                            // negative value throws `OverflowException`, and text that is not
                            // numeric throws `FormatException`.
                            uint conf = Convert.ToUInt32(registers["DEVICE_CONFIGURATION"].value);

                            (ctrs.Find("BEEPER", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0001) == 0x0001) ? 1 : 0;
                            (ctrs.Find("TIME_FORMAT", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0002) == 0x0002) ? 1 : 0;
                            (ctrs.Find("TEMPERATURE_UNIT", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0004) == 0x0004) ? 1 : 0;
                            (ctrs.Find("LCD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0008) == 0x0008) ? 1 : 0;
                            (ctrs.Find("KEYPAD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0010) == 0x0010) ? 1 : 0;
                            (ctrs.Find("PANEL_MODE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0800) == 0x0800) ? 1:0;
                        }

                        // The plain numeric registers below are shown exactly as stored, through
                        // `ToString`, with no scaling.
                        if (registers["PANEL_PASSWORD"].value != null) {
                            (ctrs.Find("PANEL_PASSWORD", true)[0] as TextBox).Text = registers["PANEL_PASSWORD"].value.ToString();
                        }


                        if (registers["ENTER_MENU_TIME"].value != null) {
                            (ctrs.Find("ENTER_MENU_TIME", true)[0] as TextBox).Text = registers["ENTER_MENU_TIME"].value.ToString();
                        }

                        if (registers["EXIT_EDIT_TIME"].value != null) {
                            (ctrs.Find("EXIT_EDIT_TIME", true)[0] as TextBox).Text = registers["EXIT_EDIT_TIME"].value.ToString();
                        }

                        if (registers["EXIT_MENU_TIME"].value != null) {
                            (ctrs.Find("EXIT_MENU_TIME", true)[0] as TextBox).Text = registers["EXIT_MENU_TIME"].value.ToString();
                        }

                        if (registers["REFRESH_TIME"].value != null) {
                            (ctrs.Find("REFRESH_TIME", true)[0] as TextBox).Text = registers["REFRESH_TIME"].value.ToString();
                        }
   
                        break;

                    // Page 1 reads the same DEVICE_CONFIGURATION word as page 0 but fills only two
                    // of its flags.
                    case 1:
                        // Page 1 inverts LCD_ILLUMINATION compared with page 0: bit 3 set gives
                        // index 0 here but index 1 on page 0. PANEL_MODE (bit 11) keeps the same
                        // mapping on both pages.
                        if (registers["DEVICE_CONFIGURATION"].value != null) {
                            uint conf = Convert.ToUInt32(registers["DEVICE_CONFIGURATION"].value);
                            
                            (ctrs.Find("PANEL_MODE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0800) == 0x0800) ? 1 : 0;
                            (ctrs.Find("LCD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0008) == 0x0008) ? 0 : 1;
                        }

                        // The time and illumination-level registers are copied without scaling.
                        if (registers["LCD_TIME_TO_IDLE"].value != null) {
                            (ctrs.Find("LCD_TIME_TO_IDLE", true)[0] as TextBox).Text = registers["LCD_TIME_TO_IDLE"].value.ToString();
                        }


                        if (registers["LCD_TIME_TO_STANDBY"].value != null) {
                            (ctrs.Find("LCD_TIME_TO_STANDBY", true)[0] as TextBox).Text = registers["LCD_TIME_TO_STANDBY"].value.ToString();
                        }

                        if (registers["LCD_ILLUMINATION_FOR_ACTIVE_MODE"].value != null) {
                            (ctrs.Find("LCD_ILLUMINATION_FOR_ACTIVE_MODE", true)[0] as TextBox).Text = registers["LCD_ILLUMINATION_FOR_ACTIVE_MODE"].value.ToString();
                        }


                        if (registers["LCD_ILLUMINATION_FOR_IDLE_MODE"].value != null) {
                            (ctrs.Find("LCD_ILLUMINATION_FOR_IDLE_MODE", true)[0] as TextBox).Text = registers["LCD_ILLUMINATION_FOR_IDLE_MODE"].value.ToString();
                        }

                        if (registers["LCD_ILLUMINATION_FOR_STANDBY_MODE"].value != null) {
                            (ctrs.Find("LCD_ILLUMINATION_FOR_STANDBY_MODE", true)[0] as TextBox).Text = registers["LCD_ILLUMINATION_FOR_STANDBY_MODE"].value.ToString();
                        }
                        break;
                    // Page 2 takes its flags from KEYPAD_ADDITIONAL, not from
                    // DEVICE_CONFIGURATION.
                    case 2:
                        // Bit 12 (0x1000) set gives KEYPAD_MODE index 1. Bit 4 is inverted for
                        // KEYPAD_ILLUMINATION: set gives index 0 and clear gives index 1. For
                        // example, conf = 0x1010 gives KEYPAD_MODE 1 and KEYPAD_ILLUMINATION 0.
                        if (registers["KEYPAD_ADDITIONAL"].value != null) {
                            uint conf = Convert.ToUInt32(registers["KEYPAD_ADDITIONAL"].value);

                            (ctrs.Find("KEYPAD_MODE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x1000) == 0x1000) ? 1 : 0;
                            (ctrs.Find("KEYPAD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0010) == 0x0010) ? 0 : 1;
                        }

                        if (registers["KEYPAD_TIME_TO_IDLE"].value != null) {
                            (ctrs.Find("KEYPAD_TIME_TO_IDLE", true)[0] as TextBox).Text = registers["KEYPAD_TIME_TO_IDLE"].value.ToString();
                        }

                        if (registers["KEYPAD_TIME_TO_STANDBY"].value != null) {
                            (ctrs.Find("KEYPAD_TIME_TO_STANDBY", true)[0] as TextBox).Text = registers["KEYPAD_TIME_TO_STANDBY"].value.ToString();
                        }

                        // The current illumination value is shown next to the per-mode settings
                        // below, and all of them are copied unscaled.
                        if (registers["KEYPAD_ILLUMINATION_CURRENT_VALUE"].value != null) {
                            (ctrs.Find("KEYPAD_ILLUMINATION_CURRENT_VALUE", true)[0] as TextBox).Text = registers["KEYPAD_ILLUMINATION_CURRENT_VALUE"].value.ToString();
                        }

                        if (registers["KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE"].value != null) {
                            (ctrs.Find("KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE", true)[0] as TextBox).Text = registers["KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE"].value.ToString();
                        }


                        if (registers["KEYPAD_ILLUMINATION_FOR_IDLE_MODE"].value != null) {
                            (ctrs.Find("KEYPAD_ILLUMINATION_FOR_IDLE_MODE", true)[0] as TextBox).Text = registers["KEYPAD_ILLUMINATION_FOR_IDLE_MODE"].value.ToString();
                        }

                        if (registers["KEYPAD_ILLUMINATION_FOR_STANDBY_MODE"].value != null) {
                            (ctrs.Find("KEYPAD_ILLUMINATION_FOR_STANDBY_MODE", true)[0] as TextBox).Text = registers["KEYPAD_ILLUMINATION_FOR_STANDBY_MODE"].value.ToString();
                        }

                        break;
                    case 3:
                        // Bit 0 maps to ACTIVE and bit 4 maps to THIRD_POINT_ACTIVE. Set gives
                        // index 1. For example, conf = 0x0011 selects index 1 in both.
                        if (registers["TEMPERATURE_CONFIGURATION"].value != null) {
                            uint conf = Convert.ToUInt32(registers["TEMPERATURE_CONFIGURATION"].value);

                            (ctrs.Find("ACTIVE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0001) == 0x0001) ? 1 : 0;
                            (ctrs.Find("THIRD_POINT_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0010) == 0x0010) ? 1 : 0;
                        }

                        // The filter value is shown raw, unlike the offset below, which is scaled.
                        if (registers["TEMPERATURE_FILTER"].value != null) {
                            (ctrs.Find("TEMPERATURE_FILTER", true)[0] as TextBox).Text = registers["TEMPERATURE_FILTER"].value.ToString();
                        }

                        // The offset is stored in tenths and always shown with one decimal in the
                        // current culture. For example, 25 becomes "2.5", -15 becomes "-1.5" and
                        // 20 becomes "2.0".
                        if (registers["TEMPERATURE_OFFSET"].value != null) {
                            (ctrs.Find("TEMPERATURE_OFFSET", true)[0] as TextBox).Text = (Convert.ToSingle(registers["TEMPERATURE_OFFSET"].value) / 10.0f).ToString("0.0");
                        }

                        // The name text box is filled through `UpdateStringTextBox`, not by
                        // copying the register's `ToString`.
                        UpdateStringTextBox("TEMPERATURE_NAME", true);
                        break;
                    // On page 4 the humidity controls are enabled first, so they end up enabled
                    // even when every humidity register below is null.
                    case 4:
                        (ctrs.Find("HUMIDITY_ACTIVE", true)[0] as ComboBox).Enabled = true;
                        (ctrs.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0] as ComboBox).Enabled = true;
                        (ctrs.Find("HUMIDITY_SENSOR", true)[0] as TextBox).Enabled = true;
                        (ctrs.Find("HUMIDITY_FILTER", true)[0] as TextBox).Enabled = true;
                        (ctrs.Find("HUMIDITY_OFFSET", true)[0] as TextBox).Enabled = true;
                        (ctrs.Find("HUMIDITY_NAME", true)[0] as TextBox).Enabled = true;

                        // Uses the same layout as the temperature word: bit 0 maps to
                        // HUMIDITY_ACTIVE and bit 4 maps to HUMIDITY_THIRD_POINT_ACTIVE, with set
                        // giving index 1.
                        if (registers["HUMIDITY_CONFIGURATION"].value != null) {
                            uint conf = Convert.ToUInt32(registers["HUMIDITY_CONFIGURATION"].value);

                            (ctrs.Find("HUMIDITY_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0001) == 0x0001) ? 1 : 0;
                            (ctrs.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0010) == 0x0010) ? 1 : 0;
                        }

                        if (registers["HUMIDITY_FILTER"].value != null) {
                            (ctrs.Find("HUMIDITY_FILTER", true)[0] as TextBox).Text = registers["HUMIDITY_FILTER"].value.ToString();
                        }

                        // This value is also divided by 10, but it is formatted with a plain
                        // `ToString`, not "0.0". So 35 shows "3.5" while 30 shows "3", where the
                        // temperature offset would show "3.0".
                        if (registers["HUMIDITY_OFFSET"].value != null) {
                            (ctrs.Find("HUMIDITY_OFFSET", true)[0] as TextBox).Text = (Convert.ToSingle(registers["HUMIDITY_OFFSET"].value) / 10.0f).ToString();
                        }

                        // Filled after the other humidity fields, the same way as TEMPERATURE_NAME
                        // on page 3.
                        UpdateStringTextBox("HUMIDITY_NAME", true);
                        break;
                    // On page 5 all the CO2 controls, including the read-only state box, are
                    // enabled before any register is checked.
                    case 5:
                        (ctrs.Find("CO2_STATE", true)[0] as TextBox).Enabled = true;
                        (ctrs.Find("CO2_ACTIVE", true)[0] as ComboBox).Enabled = true;
                        (ctrs.Find("IN_ALARM_LCD_FLASHING", true)[0] as ComboBox).Enabled = true;
                        (ctrs.Find("IN_ALARM_BUZZER", true)[0] as ComboBox).Enabled = true;
                        (ctrs.Find("IN_ALARM_SHOW_HIGH", true)[0] as ComboBox).Enabled = true;
                        (ctrs.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0] as ComboBox).Enabled = true;
                        (ctrs.Find("CO2_SENSOR", true)[0] as TextBox).Enabled = true;
                        (ctrs.Find("CO2_FILTER", true)[0] as TextBox).Enabled = true;
                        (ctrs.Find("CO2_OFFSET", true)[0] as TextBox).Enabled = true;
                        (ctrs.Find("CO2_SETPOINT", true)[0] as TextBox).Enabled = true;
                        (ctrs.Find("CO2_HYSTERESIS", true)[0] as TextBox).Enabled = true;
                        (ctrs.Find("CO2_NAME", true)[0] as TextBox).Enabled = true;

                        // CO2_ACTIVE is inverted: bit 0 set gives index 0, and bit 0 clear gives
                        // index 1.
                        if (registers["CO2_CONFIGURATION"].value != null) {
                            uint conf = Convert.ToUInt32(registers["CO2_CONFIGURATION"].value);
                            
                            (ctrs.Find("CO2_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0001) == 0x0001) ? 0 : 1;
                        }

                        // Bits 5 to 8 (0x0020 to 0x0100) of this second word drive the four
                        // alarm-behaviour combo boxes in order, with set giving index 1. For
                        // example, conf = 0x0060 turns on LCD flashing and buzzer and turns off
                        // show-high and confirm.
                        if (registers["CO2_ADDITIONAL"].value != null) {
                            uint conf = Convert.ToUInt32(registers["CO2_ADDITIONAL"].value);
                            (ctrs.Find("IN_ALARM_LCD_FLASHING", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0020) == 0x0020) ? 1 : 0;
                            (ctrs.Find("IN_ALARM_BUZZER", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0040) == 0x0040) ? 1 : 0;
                            (ctrs.Find("IN_ALARM_SHOW_HIGH", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0080) == 0x0080) ? 1 : 0;
                            (ctrs.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0100) == 0x0100) ? 1 : 0;
                        }

                        if (registers["CO2_ALARM_STATUS"].value != null)
                        {
                            // The value is parsed from its string form, so a non-numeric value
                            // throws `FormatException`.
                            int alarm = int.Parse(registers["CO2_ALARM_STATUS"].value.ToString());
                            // Only the status values 0, 1 and 3 are handled. Any other value, such
                            // as 2, leaves the state text, the confirm button and
                            // `confirmedCO2Alarm` as they were.
                            switch(alarm)
                            {
                                case 0:
                                    (ctrs.Find("CO2_STATE", true)[0] as TextBox).Text = "NO ALARM";
                                    (ctrs.Find("CONFIRM_ALARM", true)[0] as Button).Enabled = false;
                                    // The confirmation flag is cleared only when the status reads
                                    // 0. While the status is 1 or 3, the flag keeps whatever value
                                    // it already had.
                                    confirmedCO2Alarm = false;
                                    break;
                                // Statuses 1 and 3 have the same effect on the display: the state
                                // reads ALARM and the confirm button is enabled.
                                case 1:
                                    (ctrs.Find("CO2_STATE", true)[0] as TextBox).Text = "ALARM";
                                    (ctrs.Find("CONFIRM_ALARM", true)[0] as Button).Enabled = true;
                                    break;
                                case 3:
                                    (ctrs.Find("CO2_STATE", true)[0] as TextBox).Text = "ALARM";
                                    (ctrs.Find("CONFIRM_ALARM", true)[0] as Button).Enabled = true;
                                    break;

                            }
                        }

                        // The CO2 filter is copied without scaling.
                        if (registers["CO2_FILTER"].value != null) {
                            (ctrs.Find("CO2_FILTER", true)[0] as TextBox).Text = registers["CO2_FILTER"].value.ToString();

                        }

                        // Unlike the temperature and humidity offsets, the CO2 offset is not
                        // divided by 10 and is shown raw.
                        if (registers["CO2_OFFSET"].value != null) {
                            (ctrs.Find("CO2_OFFSET", true)[0] as TextBox).Text = registers["CO2_OFFSET"].value.ToString();
                        }

                        if (registers["CO2_SETPOINT"].value != null) {
                            // The value goes through `UInt32` before display, so a negative stored
                            // value throws `OverflowException` at this conversion.
                            UInt32 active = Convert.ToUInt32(registers["CO2_SETPOINT"].value);
                            (ctrs.Find("CO2_SETPOINT", true)[0] as TextBox).Text = active.ToString();
                        }

                        if (registers["CO2_HYSTERESIS"].value != null) {
                            (ctrs.Find("CO2_HYSTERESIS", true)[0] as TextBox).Text = registers["CO2_HYSTERESIS"].value.ToString();
                        }

                        UpdateStringTextBox("CO2_NAME", true);

                        break;
                    case 6:
                        // Six flags come from bits 0 to 5 in order: ACTIVE, EDITABLE,
                        // OPERATING_MODE, DISPLAY, THIRD_POINT_ACTIVE and FAST_EDIT_MODE, with set
                        // giving index 1. For example, conf = 0x0003 selects index 1 only for
                        // ACTIVE and EDITABLE.
                        if (registers["SETPOINT_CONFIGURATION"].value != null) {
                            uint conf = Convert.ToUInt32(registers["SETPOINT_CONFIGURATION"].value);
                            (ctrs.Find("SETPOINT_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0001) == 0x0001) ? 1 : 0;
                            (ctrs.Find("SETPOINT_EDITABLE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0002) == 0x0002) ? 1 : 0;
                            (ctrs.Find("SETPOINT_OPERATING_MODE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0004) == 0x0004) ? 1 : 0;
                            (ctrs.Find("SETPOINT_DISPLAY", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0008) == 0x0008) ? 1 : 0;
                            (ctrs.Find("SETPOINT_THIRD_POINT_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0010) == 0x0010) ? 1 : 0;
                            (ctrs.Find("SETPOINT_FAST_EDIT_MODE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0020) == 0x0020) ? 1 : 0;
                        }

                        // The `(int)` cast unboxes directly, so these three registers must hold a
                        // boxed `int`. A boxed `short`, `uint` or string throws
                        // `InvalidCastException`. The helper then shows tenths, so 215 becomes
                        // "21.5".
                        if (registers["ACTUAL_SETPOINT"].value != null)
                            (ctrs.Find("ACTUAL_SETPOINT", true)[0] as TextBox).Text = FormSinglePointValue((int)registers["ACTUAL_SETPOINT"].value);
                        if (registers["EFFECTIVE_SETPOINT"].value != null)
                            (ctrs.Find("EFFECTIVE_SETPOINT", true)[0] as TextBox).Text = FormSinglePointValue((int)registers["EFFECTIVE_SETPOINT"].value);
                        if (registers["OFFSET_SETPOINT"].value != null)
                            (ctrs.Find("OFFSET_SETPOINT", true)[0] as TextBox).Text = FormSinglePointValue((int)registers["OFFSET_SETPOINT"].value);

                        // The default value and both limits are stored in tenths and shown with
                        // one decimal. For example, 180 becomes "18.0" and 275 becomes "27.5".
                        if (registers["SETPOINT_DEFAULT"].value != null) {
                            (ctrs.Find("SETPOINT_DEFAULT", true)[0] as TextBox).Text = (Convert.ToSingle(registers["SETPOINT_DEFAULT"].value) / 10.0f).ToString("0.0");
                        }

                        if (registers["SETPOINT_LOW_LIMIT"].value != null) {
                            (ctrs.Find("SETPOINT_LOW_LIMIT", true)[0] as TextBox).Text = (Convert.ToSingle(registers["SETPOINT_LOW_LIMIT"].value) / 10.0f).ToString("0.0");
                        }

                        if (registers["SETPOINT_HIGH_LIMIT"].value != null) {
                            (ctrs.Find("SETPOINT_HIGH_LIMIT", true)[0] as TextBox).Text = (Convert.ToSingle(registers["SETPOINT_HIGH_LIMIT"].value) / 10.0f).ToString("0.0"); 
                        }

                        // The offset range uses the same tenths scaling as the limits.
                        if (registers["SETPOINT_OFFSET_RANGE"].value != null) {
                            (ctrs.Find("SETPOINT_OFFSET_RANGE", true)[0] as TextBox).Text = (Convert.ToSingle(registers["SETPOINT_OFFSET_RANGE"].value) / 10.0f).ToString("0.0");
                        }

                        // The step is stored in hundredths but shown with only one decimal, so 50
                        // becomes "0.5" and 150 becomes "1.5". Any hundredths digit is rounded
                        // away by the "0.0" format.
                        if (registers["SETPOINT_STEP"].value != null) {
                            (ctrs.Find("SETPOINT_STEP", true)[0] as TextBox).Text = (Convert.ToSingle(registers["SETPOINT_STEP"].value) / 100.0f).ToString("0.0");
                        }
                        // The setpoint name is written last, after every numeric field on this
                        // page.
                        UpdateStringTextBox("SETPOINT_NAME", true);

                        break;
                    case 7:
                        // Bits 0, 1, 2, 5 and 6 are read, in control order, with set giving index
                        // 1. Bits 3 and 4 are not shown on this page.
                        if (registers["FAN_CONFIGURATION"].value != null) {
                            uint conf = Convert.ToUInt32(registers["FAN_CONFIGURATION"].value);

                            (ctrs.Find("VISIBLE_FAN_CURRENT_SPEED", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0001) == 0x0001) ? 1 : 0;
                            (ctrs.Find("FAN_EDITABLE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0002) == 0x0002) ? 1 : 0;
                            (ctrs.Find("FAN_PART_EDITABLE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0004) == 0x0004) ? 1 : 0;
                            (ctrs.Find("FAN_FAST_EDIT_MODE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0020) == 0x0020) ? 1 : 0;
                            (ctrs.Find("FAN_LOCAL_MODE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0040) == 0x0040) ? 1 : 0;
                        }

                        // The flashing time is copied without scaling.
                        if (registers["FAN_ICON_FLASHING_TIME"].value != null) {
                            (ctrs.Find("FAN_ICON_FLASHING_TIME", true)[0] as TextBox).Text =
                                registers["FAN_ICON_FLASHING_TIME"].value.ToString();
                        }

                        // Stored values of 7 or more are replaced by index 0, and smaller values
                        // are used directly as the index. For example, 3 selects index 3 and 9
                        // selects index 0. The register is converted twice, once for the test and
                        // once for the index.
                        if (registers["FAN_CURRENT_SPEED"].value != null) {
                            (ctrs.Find("FAN_CURRENT_SPEED", true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers["FAN_CURRENT_SPEED"].value)>=7?0 : Convert.ToUInt16(registers["FAN_CURRENT_SPEED"].value) ;
                        }

                        // The same clamping is applied with a bound of 6 for FAN_MODE, and with a
                        // bound of 7 for FAN_TYPE below. For example, a stored mode of 6 selects
                        // index 0.
                        if (registers["FAN_MODE"].value != null) {
                            (ctrs.Find("FAN_MODE", true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers["FAN_MODE"].value)>=6?0: Convert.ToUInt16(registers["FAN_MODE"].value);
                        }

                        if (registers["FAN_TYPE"].value != null) {
                            (ctrs.Find("FAN_TYPE", true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers["FAN_TYPE"].value) >= 7 ? 0 : Convert.ToUInt16(registers["FAN_TYPE"].value);
                        }

                        // Fills the five name boxes FAN_MODE_0_NAME to FAN_MODE_4_NAME.
                        for (int i = 0; i < 5; i++) {
                            string reg = string.Format("FAN_MODE_{0}_NAME", i);
                            UpdateStringTextBox(reg, true);
                        }

                        break;

                    case 8:
                        // Bits 0, 1, 5 and 6 map to the four occupancy flags, with set giving
                        // index 1. For example, conf = 0x0041 selects index 1 for
                        // VISIBLE_OCCUPIED_STATUS and LOCAL_MODE.
                        if (registers["OCCUPANCY_CONFIGURATION"].value != null) {
                            uint conf = Convert.ToUInt32(registers["OCCUPANCY_CONFIGURATION"].value);

                            (ctrs.Find("VISIBLE_OCCUPIED_STATUS", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0001) == 0x0001) ? 1 : 0;
                            (ctrs.Find("OCCUPANCY_EDITABLE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0002) == 0x0002) ? 1 : 0;
                            (ctrs.Find("OCCUPANCY_FAST_EDIT_MODE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0020) == 0x0020) ? 1 : 0;
                            (ctrs.Find("OCCUPANCY_LOCAL_MODE", true)[0] as ComboBox).SelectedIndex = ((conf & 0x0040) == 0x0040) ? 1 : 0;
                        }

                        // Status values of 4 or more and mode values of 2 or more fall back to
                        // index 0. For example, a status of 2 selects index 2 and a mode of 3
                        // selects index 0.
                        if (registers["OCCUPANCY_CURRENT_STATUS"].value != null) {
                            (ctrs.Find("OCCUPANCY_CURRENT_STATUS", true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers["OCCUPANCY_CURRENT_STATUS"].value)>=4?0: Convert.ToUInt16(registers["OCCUPANCY_CURRENT_STATUS"].value);
                        }

                        if (registers["OCCUPANCY_MODE"].value != null) {
                            (ctrs.Find("OCCUPANCY_MODE", true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers["OCCUPANCY_MODE"].value)>=2?0: Convert.ToUInt16(registers["OCCUPANCY_MODE"].value);
                        }

                        // Unlike the other name registers, these two display strings reach
                        // `UpdateStringTextBox` only when the register value is not null.
                        if (registers["LCD_DISPLAY_FOR_OCC_MODE"].value != null) {
                            UpdateStringTextBox("LCD_DISPLAY_FOR_OCC_MODE", true);
                        }

                        if (registers["LCD_DISPLAY_FOR_UNOC_MODE"].value != null) {
                            UpdateStringTextBox("LCD_DISPLAY_FOR_UNOC_MODE", true);
                        }

                        break;
                    case 9:
                        // The 32-bit device id is built from two 16-bit halves. For example, HI =
                        // 0x0001 and LO = 0x0002 give 65536 + 2 = 65538. `Convert.ToUInt16` of a
                        // null value returns 0, so a null half counts as zero.
                        UInt32 bacnet_device_id = ((UInt32)Convert.ToUInt16(registers["BACNET_DEVICE_ID_HI"].value) << 16) + Convert.ToUInt16(registers["BACNET_DEVICE_ID_LO"].value);
                        // The id counts as unset only when both halves are 0xFFFF. In that case
                        // the id shown is derived from the DIP switch register instead of from
                        // these two halves.
                        if (bacnet_device_id == 0xFFFFFFFF) {
                            // For a BACnet slave that is not an IP module, the DIP value is added
                            // to 826128. For example, a DIP value of 5 shows "826133".
                            if (isBacNetSlave && !isIpModule) {
                                (ctrs.Find("BacnetId", true)[0] as TextBox).Text = ( 826128 + Convert.ToUInt16(registers[String.Format("ADDR_DIP_SWITCH")].value.ToString())).ToString();
                            } else {
                                // In all other cases the DIP value is added to 826000, so a DIP
                                // value of 5 shows "826005". When the DIP register is null, the
                                // box is left unchanged.
                                if (registers[String.Format("ADDR_DIP_SWITCH")].value != null) {
                                    (ctrs.Find("BacnetId", true)[0] as TextBox).Text = (826000 + Convert.ToUInt16(registers[String.Format("ADDR_DIP_SWITCH")].value.ToString())).ToString();
                                }
                            }

                        } else {
                            (ctrs.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = bacnet_device_id.ToString();
                        }
                        if (registers["MODBUS_ADDRESS"].value != null) {
                            (ctrs.Find("MODBUS_ADDRESS", true)[0] as TextBox).Text = registers["MODBUS_ADDRESS"].value.ToString();
                        }

                        // On this page the register names and control names differ: BOUD_RATE
                        // fills "baudrate", and below STOP_BITS fills "stopbits", DATA_BITS fills
                        // "databits", PARITY_BITS fills "parity" and REPLY_DELAY fills "response".
                        if (registers["BOUD_RATE"].value != null) {
                            (ctrs.Find("baudrate", true)[0] as TextBox).Text = registers["BOUD_RATE"].value.ToString();
                        }

                        // Stop bits of 1 and 2 map to indices 0 and 1. A stored 0 gives -1, which
                        // clears the selection. A value below -1 or past the last item makes the
                        // `ComboBox` throw `ArgumentOutOfRangeException`.
                        if (registers["STOP_BITS"].value != null) {
                            (ctrs.Find("stopbits", true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers["STOP_BITS"].value) - 1;
                        }

                        // Data bits are offset by 7, so 7 maps to index 0 and 8 maps to index 1.
                        // The same range rules as stop bits apply.
                        if (registers["DATA_BITS"].value != null) {
                            (ctrs.Find("databits", true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers["DATA_BITS"].value) - 7;
                        }

                        // The stored parity value is used as the index directly, so the combo box
                        // items must be in register order.
                        if (registers["PARITY_BITS"].value != null) {
                            (ctrs.Find("parity", true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers["PARITY_BITS"].value.ToString());
                        }

                        if (registers["REPLY_DELAY"].value != null) {
                            (ctrs.Find("response", true)[0] as TextBox).Text = registers["REPLY_DELAY"].value.ToString();
                        }

                        break;
                    case 10:
                        // Page 10 fills controls only when the name returned by
                        // `GetLpNameFromRegister` equals "CP-VAV". For any other name the page is
                        // left untouched.
                        if (GetLpNameFromRegister() == "CP-VAV") {
                            // A control is filled only when the value is present and the register
                            // status is `Unblocked`. The single `&` evaluates both sides, so the
                            // status is read even when the value is null. The unit index comes
                            // from `unitIsImperial(selectedVolumeUnitIsImperial)`, not from the
                            // register's own value.
                            if (registers["VAV_CONFIGURATION_UNITS"].value != null & (registers["VAV_CONFIGURATION_UNITS"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_UNITS", true)[0] as ComboBox).SelectedIndex = unitIsImperial(selectedVolumeUnitIsImperial) ? 1 : 0;
                            // These configuration registers are parsed as `short` from their
                            // string form and used directly as combo box indices. For example, a
                            // stored value of 2 selects item 2.
                            if (registers["VAV_CONFIGURATION_DEVICE_TYPE"].value != null & (registers["VAV_CONFIGURATION_DEVICE_TYPE"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_DEVICE_TYPE", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_DEVICE_TYPE"].value.ToString());
                            if (registers["VAV_CONFIGURATION_REHEATER"].value != null & (registers["VAV_CONFIGURATION_REHEATER"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_REHEATER", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_REHEATER"].value.ToString());
                            if (registers["VAV_CONFIGURATION_PERIMETER"].value != null & (registers["VAV_CONFIGURATION_PERIMETER"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_PERIMETER", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_PERIMETER"].value.ToString());
                            if (registers["VAV_CONFIGURATION_FAN"].value != null & (registers["VAV_CONFIGURATION_FAN"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_FAN", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_FAN"].value.ToString());
                            if (registers["VAV_CONFIGURATION_DISCARGE"].value != null & (registers["VAV_CONFIGURATION_DISCARGE"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_DISCARGE", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_DISCARGE"].value.ToString());
                            if (registers["VAV_CONFIGURATION_ROOM"].value != null & (registers["VAV_CONFIGURATION_ROOM"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_ROOM", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_ROOM"].value.ToString());
                            // The setpoint is stored in tenths and formatted with the invariant
                            // culture, so the separator is always a point. For example, 225
                            // becomes "22.5" here, while the earlier pages may show "22,5" under
                            // some cultures.
                            if (registers["VAV_CONFIGURATION_SETPOINT"].value != null & (registers["VAV_CONFIGURATION_SETPOINT"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_SETPOINT", true)[0] as TextBox).Text = (Convert.ToSingle(registers["VAV_CONFIGURATION_SETPOINT"].value) / 10.0f).ToString("0.0", CultureInfo.InvariantCulture);
                            // The CO2 value is copied without scaling.
                            if (registers["VAV_CONFIGURATION_CO2"].value != null & (registers["VAV_CONFIGURATION_CO2"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_CO2", true)[0] as TextBox).Text = registers["VAV_CONFIGURATION_CO2"].value.ToString();

                            // The heater priority and dual heat settings use the same
                            // parse-to-index rule as the other VAV options.
                            if (registers["VAV_CONFIGURATION_HEATER_PRIORITY"].value != null & (registers["VAV_CONFIGURATION_HEATER_PRIORITY"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_HEATER_PRIORITY", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_HEATER_PRIORITY"].value.ToString());
                            if (registers["VAV_CONFIGURATION_DUAL_HEAT"].value != null & (registers["VAV_CONFIGURATION_DUAL_HEAT"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_DUAL_HEAT", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_DUAL_HEAT"].value.ToString());


                            if (registers["VAV_CONFIGURATION_OCCUPANCY"].value != null & (registers["VAV_CONFIGURATION_OCCUPANCY"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_OCCUPANCY", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_OCCUPANCY"].value.ToString());
                            if (registers["VAV_CONFIGURATION_WINDOW"].value != null & (registers["VAV_CONFIGURATION_WINDOW"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_WINDOW", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_WINDOW"].value.ToString());
                            // The three source registers are stored 1-based, so a stored 1 selects
                            // index 0 and a stored 3 selects index 2. A stored 0 gives -1, which
                            // clears the selection.
                            if (registers["VAV_CONFIGURATION_CO2_SOURCE"].value != null & (registers["VAV_CONFIGURATION_CO2_SOURCE"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_CO2_SOURCE", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_CO2_SOURCE"].value.ToString()) - 1;
                            if (registers["VAV_CONFIGURATION_SPACE_SOURCE"].value != null & (registers["VAV_CONFIGURATION_SPACE_SOURCE"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_SPACE_SOURCE", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_SPACE_SOURCE"].value.ToString()) - 1;
                            if (registers["VAV_CONFIGURATION_SETPOINT_SOURCE"].value != null & (registers["VAV_CONFIGURATION_SETPOINT_SOURCE"].status == RegisterStatus.Unblocked))
                                (ctrs.Find("VAV_CONFIGURATION_SETPOINT_SOURCE", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_SETPOINT_SOURCE"].value.ToString()) - 1;

                            // The airflow settings use short-circuit `&&`, so the status is not
                            // read when the value is null. The values are shown raw.
                            if (registers["VAV_SETTINGS_MIN_HEATING"].value != null && registers["VAV_SETTINGS_MIN_HEATING"].status == RegisterStatus.Unblocked)
                                (ctrs.Find("VAV_SETTINGS_MIN_HEATING", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MIN_HEATING"].value.ToString();
                            
                            if (registers["VAV_SETTINGS_MAX_HEATING"].value != null && registers["VAV_SETTINGS_MAX_HEATING"].status == RegisterStatus.Unblocked)
                                (ctrs.Find("VAV_SETTINGS_MAX_HEATING", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MAX_HEATING"].value.ToString();

                            
                            if (registers["VAV_SETTINGS_MIN_COOLING"].value != null && registers["VAV_SETTINGS_MIN_COOLING"].status == RegisterStatus.Unblocked)
                                (ctrs.Find("VAV_SETTINGS_MIN_COOLING", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MIN_COOLING"].value.ToString();

                            
                            if (registers["VAV_SETTINGS_MAX_COOLING"].value != null && registers["VAV_SETTINGS_MAX_COOLING"].status == RegisterStatus.Unblocked)
                                (ctrs.Find("VAV_SETTINGS_MAX_COOLING", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MAX_COOLING"].value.ToString();

                            
                            if (registers["VAV_SETTINGS_MIN_STANDBY"].value != null && registers["VAV_SETTINGS_MIN_STANDBY"].status == RegisterStatus.Unblocked)
                                (ctrs.Find("VAV_SETTINGS_MIN_STANDBY", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MIN_STANDBY"].value.ToString();

                            
                            if (registers["VAV_SETTINGS_MIN_UNOCCUPIED"].value != null && registers["VAV_SETTINGS_MIN_UNOCCUPIED"].status == RegisterStatus.Unblocked)
                                (ctrs.Find("VAV_SETTINGS_MIN_UNOCCUPIED", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MIN_UNOCCUPIED"].value.ToString();
                            
                            // FAN_START follows the same rule as the minimum and maximum settings
                            // above.
                            if (registers["VAV_SETTINGS_FAN_START"].value != null && registers["VAV_SETTINGS_FAN_START"].status == RegisterStatus.Unblocked)
                                (ctrs.Find("VAV_SETTINGS_FAN_START", true)[0] as TextBox).Text = registers["VAV_SETTINGS_FAN_START"].value.ToString();

                            // The shown value comes from `getKfactor`, not from this register's
                            // stored value. In imperial units it is shown with no decimals, and in
                            // metric with one decimal, using the current culture in both cases.
                            if (registers["VAV_SETTINGS_K_FACTOR_VALUE"].value != null && registers["VAV_SETTINGS_K_FACTOR_VALUE"].status == RegisterStatus.Unblocked)
                                (ctrs.Find("VAV_SETTINGS_K_FACTOR_VALUE", true)[0] as TextBox).Text = unitIsImperial(selectedVolumeUnitIsImperial) ? getKfactor(selectedVolumeUnitIsImperial).ToString("0") : getKfactor(selectedVolumeUnitIsImperial).ToString("0.0");
                            // Runs only when a flow calibration control exists. It receives the
                            // calculated flow, parsed as `float`, and the damper position, parsed
                            // as `int`, both from their string forms using the current culture.
                            if (flowCalibration != null)
                            {
                                // When this method runs on a thread other than the one that
                                // created the control, the update is marshalled to that thread.
                                // `Invoke` blocks until the delegate has run there.
                                if (flowCalibration.InvokeRequired)
                                {
                                    flowCalibration.Invoke(new MethodInvoker(delegate { flowCalibration.Update_Parameters(float.Parse(registers["VAV_CALCULATED_FLOW"].value.ToString()), int.Parse(registers["VAV_DAMPER_CALCLATED_POSITION"].value.ToString())); }));
                                }
                                else
                                {
                                    // When already on the control's thread, the same update is
                                    // called directly.
                                    flowCalibration.Update_Parameters(float.Parse(registers["VAV_CALCULATED_FLOW"].value.ToString()), int.Parse(registers["VAV_DAMPER_CALCLATED_POSITION"].value.ToString()));
                                }
                            }
                        }
                        break;
                }
            }

            // Cleared after the page switch, on every path: for BACnet modules, for unknown page
            // numbers and for non-VAV page 10.
            silentUpdate = false;
        }
    }
}
