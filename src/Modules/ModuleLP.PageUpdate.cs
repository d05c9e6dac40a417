/*
 * Reads the module's cached register values and writes them into the named controls of one
 * configuration page, turning raw numbers into combo box indexes, scaled decimal text, baud rate
 * labels and identifiers. `updateControlsPageByPage` first checks `isBacnetModule`. A BACnet
 * module shows only a counters page; every other module has pages 0 to 9, plus page 10 when the
 * device name is "CP-VAV". Each page looks up its controls by name under `GetControls()` and its
 * values in `registers`. A value that is null usually leaves its control untouched. `silentUpdate`
 * is held true for the whole refresh. The method also reads and writes the `confirmedCO2Alarm` and
 * `isBacNetSlave` fields and pushes the calculated flow values to `flowCalibration` when that
 * window is open.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;
using MixConfigurator.Classes;

namespace MixConfigurator.Modules
{
    public partial class ModuleLP : Module
    {
        /// <summary>
        /// Refreshes only the controls of the given page index, so a caller refreshes each visible
        /// page separately. Every control name used below must exist somewhere under
        /// `GetControls()`: `Find(name, true)[0]` throws when the recursive search returns nothing.
        /// A control of an unexpected type makes the `as` cast yield null, and the next member
        /// access then throws. A page number with no matching block writes nothing and only toggles
        /// `silentUpdate`.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            // Raised before any control is written and lowered as the last step, so code that
            // checks `silentUpdate` sees true during every programmatic `Text` and `SelectedIndex`
            // change made here.
            silentUpdate = true;
            
            // The online switch state is read once, here, and the same snapshot is passed to
            // `unitIsImperial` and `getKfactor` on page 10, so both calls see the same value.
            bool local_value = onlineSwitch.Checked;
            
            // `Find` with `true` searches all nested containers, so controls on tab pages and
            // group boxes are found by name without knowing where they sit in the layout.
            Control.ControlCollection controls = GetControls().Controls;
            
            // Modules that are not BACnet modules get the full register map of pages 0 to 10.
            // BACnet modules take the else branch, which handles only page 0 and reads a different
            // set of registers.
            if (!isBacnetModule)
            {
                // Page 0 holds the general device settings: a packed configuration word, the
                // password and timeouts, the model name, firmware version and uptime.
                if (page == 0)
                {
                //  BEGIN READ CONTROLS
                    
                    if (registers["DEVICE_CONFIGURATION"].value != null)
                    {
                        // Each flag below selects index 1 of its two-entry combo box when its bit
                        // is set, and index 0 when it is clear. Example: a value of 0x0805 sets
                        // bits 0x0001, 0x0004 and 0x0800, so `BEEPER`, `TEMPERATURE_UNIT` and
                        // `PANEL_MODE` show index 1 and the other three show index 0. Bits not
                        // tested here have no effect on page 0.
                        UInt32 value = Convert.ToUInt32(registers["DEVICE_CONFIGURATION"].value);

                        (controls.Find("BEEPER", true)[0] as ComboBox).SelectedIndex = ((value & 0x0001) == 0x0001) ? 1 : 0;
                        (controls.Find("TIME_FORMAT", true)[0] as ComboBox).SelectedIndex = ((value & 0x0002) == 0x0002) ? 1 : 0;
                        (controls.Find("TEMPERATURE_UNIT", true)[0] as ComboBox).SelectedIndex = ((value & 0x0004) == 0x0004) ? 1 : 0;
                        (controls.Find("LCD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex = ((value & 0x0008) == 0x0008) ? 1 : 0;
                        (controls.Find("KEYPAD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex = ((value & 0x0010) == 0x0010) ? 1 : 0;
                        (controls.Find("PANEL_MODE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0800) == 0x0800) ? 1 : 0;
                    }

                    // Plain numeric registers are shown with `ToString()` of whatever object the
                    // register holds, with no scaling; null keeps the previous text in the box.
                    if (registers["PANEL_PASSWORD"].value != null)
                    {
                        (controls.Find("PANEL_PASSWORD", true)[0] as TextBox).Text = registers["PANEL_PASSWORD"].value.ToString();
                    }
                    
                    if (registers["ENTER_MENU_TIME"].value != null)
                    {
                        (controls.Find("ENTER_MENU_TIME", true)[0] as TextBox).Text = registers["ENTER_MENU_TIME"].value.ToString();
                    }

                    if (registers["EXIT_EDIT_TIME"].value != null)
                    {
                        (controls.Find("EXIT_EDIT_TIME", true)[0] as TextBox).Text = registers["EXIT_EDIT_TIME"].value.ToString();
                    }

                    if (registers["EXIT_MENU_TIME"].value != null)
                    {
                        (controls.Find("EXIT_MENU_TIME", true)[0] as TextBox).Text = registers["EXIT_MENU_TIME"].value.ToString();
                    }

                    if (registers["REFRESH_TIME"].value != null)
                    {
                        (controls.Find("REFRESH_TIME", true)[0] as TextBox).Text = registers["REFRESH_TIME"].value.ToString();
                    }

                    // The device name is fetched before the switch because every `SENSORS` case
                    // appends its suffix to this same base string.
                    string deviceName = GetLpNameFromRegister();

                    // `Convert.ToUInt32` accepts any numeric boxed type here, unlike the direct
                    // `(ushort)` casts further down.
                    if (registers["SENSORS"].value != null)
                    {
                        // Only the values 4 to 7 produce a model name. Example: 6 gives the base
                        // name followed by "-C". Any other value leaves `MODEL_NAME` holding
                        // whatever it showed before.
                        switch (Convert.ToUInt32(registers["SENSORS"].value))
                        {
                            case 4:
                                (controls.Find("MODEL_NAME", true)[0] as TextBox).Text = deviceName;
                                break;
                            case 5: 
                                (controls.Find("MODEL_NAME", true)[0] as TextBox).Text = deviceName + "- H";
                                break;
                            case 6:
                                (controls.Find("MODEL_NAME", true)[0] as TextBox).Text = deviceName + "-C";
                                break;
                            case 7:
                                (controls.Find("MODEL_NAME", true)[0] as TextBox).Text = deviceName + "-HC";
                                break;
                        }
                    }

                    // The null check guards the unbox on the next line. `(ushort)` on a boxed
                    // object succeeds only when the register holds exactly a `ushort`; any other
                    // boxed type throws `InvalidCastException`.
                    if (registers["MODULE_TYPE_VERSION"].value != null)
                    {
                        // The version is the high byte of the register, read as tenths. Example:
                        // 0x1F05 masks to 0x1F00 and shifts down to 31, which is shown as "3.1".
                        // The low byte is ignored.
                        int version = ((ushort)registers["MODULE_TYPE_VERSION"].value & 0xff00) >> 8;

                        (controls.Find("FirmwareVersion", true)[0] as Label).Text = String.Format("{0}.{1}", version / 10, version % 10);
                    }

                    // Uptime is stored in seconds. As with the version, the cast requires the
                    // register to hold a boxed `UInt32`. `TimeSpanExtensions.CustomTimeSpan`
                    // decides how the span is rendered.
                    if (registers["LIVE_TIME"].value != null)
                    {
                        TimeSpan time = TimeSpan.FromSeconds((UInt32)registers["LIVE_TIME"].value);

                        (controls.Find("LIVE_TIME", true)[0] as TextBox).Text = TimeSpanExtensions.CustomTimeSpan(time);
                    }
                    //  END READ CONTROLS
                }

                // Page 1 holds the LCD backlight timing and levels, all shown as raw numbers
                // except one illumination flag.
                if (page == 1)
                {
                // BEGIN READ CONTROLS
                    if (registers["LCD_ADDITIONAL"].value != null)
                    {
                        // On this page a set bit 0x0008 selects index 0 and a clear bit selects
                        // index 1. This is the reverse of the `LCD_ILLUMINATION` mapping on page
                        // 0, which writes the same control name from `DEVICE_CONFIGURATION`.
                        UInt32 value = Convert.ToUInt32(registers["LCD_ADDITIONAL"].value);

                        (controls.Find("LCD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex = ((value & 0x0008) == 0x0008) ? 0 : 1;
                    }

                    // Idle and standby times and the three illumination levels are copied
                    // unscaled, each only when its register holds a value.
                    if (registers["LCD_TIME_TO_IDLE"].value != null)
                    {
                        (controls.Find("LCD_TIME_TO_IDLE", true)[0] as TextBox).Text = registers["LCD_TIME_TO_IDLE"].value.ToString();
                    }

                    if (registers["LCD_TIME_TO_STANDBY"].value != null)
                    {
                        (controls.Find("LCD_TIME_TO_STANDBY", true)[0] as TextBox).Text = registers["LCD_TIME_TO_STANDBY"].value.ToString();
                    }

                    if (registers["LCD_ILLUMINATION_CURRENT_VALUE"].value != null)
                    {
                        (controls.Find("LCD_ILLUMINATION_CURRENT_VALUE", true)[0] as TextBox).Text = registers["LCD_ILLUMINATION_CURRENT_VALUE"].value.ToString();
                    }

                    if (registers["LCD_ILLUMINATION_FOR_ACTIVE_MODE"].value != null)
                    {
                        (controls.Find("LCD_ILLUMINATION_FOR_ACTIVE_MODE", true)[0] as TextBox).Text = registers["LCD_ILLUMINATION_FOR_ACTIVE_MODE"].value.ToString();
                    }

                    if (registers["LCD_ILLUMINATION_FOR_IDLE_MODE"].value != null)
                    {
                        (controls.Find("LCD_ILLUMINATION_FOR_IDLE_MODE", true)[0] as TextBox).Text = registers["LCD_ILLUMINATION_FOR_IDLE_MODE"].value.ToString();
                    }

                    if (registers["LCD_ILLUMINATION_FOR_STANDBY_MODE"].value != null)
                    {
                        (controls.Find("LCD_ILLUMINATION_FOR_STANDBY_MODE", true)[0] as TextBox).Text = registers["LCD_ILLUMINATION_FOR_STANDBY_MODE"].value.ToString();
                    }
                //  END READ CONTROLS
                }

                // Page 2 holds the keypad backlight settings and follows the same layout as page
                // 1.
                if (page == 2)
                {
                // BEGIN READ CONTROLS
                    if (registers["KEYPAD_ADDITIONAL"].value != null)
                    {
                        // `KEYPAD_MODE` follows bit 0x1000 directly, so a set bit gives index 1.
                        // `KEYPAD_ILLUMINATION` is reversed: a set bit 0x0010 gives index 0.
                        // Example: 0x1010 sets both bits, so the mode shows index 1 and the
                        // illumination shows index 0.
                        UInt32 value = Convert.ToUInt32(registers["KEYPAD_ADDITIONAL"].value);

                        (controls.Find("KEYPAD_MODE", true)[0] as ComboBox).SelectedIndex = ((value & 0x1000) == 0x1000) ? 1 : 0;
                        (controls.Find("KEYPAD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex = ((value & 0x0010) == 0x0010) ? 0 : 1;
                    }

                    if (registers["KEYPAD_TIME_TO_IDLE"].value != null)
                    {
                        (controls.Find("KEYPAD_TIME_TO_IDLE", true)[0] as TextBox).Text = registers["KEYPAD_TIME_TO_IDLE"].value.ToString();
                    }

                    if (registers["KEYPAD_TIME_TO_STANDBY"].value != null)
                    {
                        (controls.Find("KEYPAD_TIME_TO_STANDBY", true)[0] as TextBox).Text = registers["KEYPAD_TIME_TO_STANDBY"].value.ToString();
                    }

                    if (registers["KEYPAD_ILLUMINATION_CURRENT_VALUE"].value != null)
                    {
                        (controls.Find("KEYPAD_ILLUMINATION_CURRENT_VALUE", true)[0] as TextBox).Text = registers["KEYPAD_ILLUMINATION_CURRENT_VALUE"].value.ToString();
                    }

                    if (registers["KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE"].value != null)
                    {
                        (controls.Find("KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE", true)[0] as TextBox).Text = registers["KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE"].value.ToString();
                    }

                    if (registers["KEYPAD_ILLUMINATION_FOR_IDLE_MODE"].value != null)
                    {
                        (controls.Find("KEYPAD_ILLUMINATION_FOR_IDLE_MODE", true)[0] as TextBox).Text = registers["KEYPAD_ILLUMINATION_FOR_IDLE_MODE"].value.ToString();
                    }

                    if (registers["KEYPAD_ILLUMINATION_FOR_STANDBY_MODE"].value != null)
                    {
                        (controls.Find("KEYPAD_ILLUMINATION_FOR_STANDBY_MODE", true)[0] as TextBox).Text = registers["KEYPAD_ILLUMINATION_FOR_STANDBY_MODE"].value.ToString();
                    }
                //  END READ CONTROLS
                }

                // Page 3 holds the temperature channel: enable flags, the reading, filter, offset
                // and name.
                if (page == 3)
                 {
                // BEGIN READ CONTROLS
                    if (registers["TEMPERATURE_CONFIGURATION"].value != null)
                    {
                        // `ACTIVE` is index 1 when bit 0x0001 is clear, so a value of 0 shows
                        // index 1 and a value of 1 shows index 0. `THIRD_POINT_ACTIVE` uses the
                        // direct mapping on bit 0x0010.
                        UInt32 value = Convert.ToUInt32(registers["TEMPERATURE_CONFIGURATION"].value);

                        (controls.Find("ACTIVE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0001) == 0x0000) ? 1 : 0;
                        (controls.Find("THIRD_POINT_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0010) == 0x0010) ? 1 : 0;
                    }

                    if (registers["TEMPERATURE_SENSOR"].value != null)
                    {
                        // The temperature register counts tenths of a degree. Example: 215 becomes
                        // 21.5f and is shown as "21.5". The `"0.0"` format uses the current
                        // culture, so the decimal separator can be a comma.
                        Single temperature = Convert.ToSingle(registers["TEMPERATURE_SENSOR"].value) / 10.0f;
                        (controls.Find("TEMPERATURE_SENSOR", true)[0] as TextBox).Text = temperature.ToString("0.0");
                    }

                    if (registers["TEMPERATURE_FILTER"].value != null)
                    {
                        (controls.Find("TEMPERATURE_FILTER", true)[0] as TextBox).Text = registers["TEMPERATURE_FILTER"].value.ToString();
                    }

                    if (registers["TEMPERATURE_OFFSET"].value != null)
                    {
                        // The offset uses the same tenths scaling. Example: a register value of
                        // -15 becomes -1.5f and is shown as "-1.5".
                        Single temperature = Convert.ToSingle(registers["TEMPERATURE_OFFSET"].value) / 10.0f;
                        (controls.Find("TEMPERATURE_OFFSET", true)[0] as TextBox).Text = temperature.ToString("0.0"); 
                    }

                    if (registers["TEMPERATURE_NAME"].value != null)
                    {
                        // Text registers are rendered through `UpdateStringTextBox` by register
                        // name, not by `ToString()`. The call is made only when the register has a
                        // value.
                        UpdateStringTextBox("TEMPERATURE_NAME", true);
                    }
                //  END READ CONTROLS
                }

                if (page == 4)
                {
                // BEGIN READ CONTROLS
                    bool isHumiditySensor = (registers["HUMIDITY_SENSOR_PRESENT"].value != null) ? ((Convert.ToUInt32(registers["HUMIDITY_SENSOR_PRESENT"].value) & 0x0001) == 0x0001) : false;

                    // The presence flag is bit 0x0001 of `HUMIDITY_SENSOR_PRESENT`, and a null
                    // register counts as absent. When the sensor is present, the six humidity
                    // controls are re-enabled on every refresh, since an earlier refresh without
                    // the sensor disabled them.
                    if (isHumiditySensor)
                    {
                        (controls.Find("HUMIDITY_ACTIVE", true)[0] as ComboBox).Enabled = true;
                        (controls.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0] as ComboBox).Enabled = true;
                        (controls.Find("HUMIDITY_SENSOR", true)[0] as TextBox).Enabled = true;
                        (controls.Find("HUMIDITY_FILTER", true)[0] as TextBox).Enabled = true;
                        (controls.Find("HUMIDITY_OFFSET", true)[0] as TextBox).Enabled = true;
                        (controls.Find("HUMIDITY_NAME", true)[0] as TextBox).Enabled = true;

                        if (registers["HUMIDITY_CONFIGURATION"].value != null)
                        {
                            // These flags use the same mapping as the temperature ones on page 3:
                            // an active bit that is clear selects index 1, and the third-point bit
                            // 0x0010 selects index 1 when set.
                            UInt32 value = Convert.ToUInt32(registers["HUMIDITY_CONFIGURATION"].value);

                            (controls.Find("HUMIDITY_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0001) == 0x0000) ? 1 : 0;
                            (controls.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0010) == 0x0010) ? 1 : 0;
                        }

                        if (registers["HUMIDITY_SENSOR"].value != null)
                        {
                            // Humidity is stored in tenths. Example: 453 is shown as "45.3".
                            Single humidity = Convert.ToSingle(registers["HUMIDITY_SENSOR"].value) / 10.0f;
                            (controls.Find("HUMIDITY_SENSOR", true)[0] as TextBox).Text = humidity.ToString("0.0");
                        }

                        if (registers["HUMIDITY_FILTER"].value != null)
                        {
                            (controls.Find("HUMIDITY_FILTER", true)[0] as TextBox).Text = registers["HUMIDITY_FILTER"].value.ToString();
                        }

                        if (registers["HUMIDITY_OFFSET"].value != null)
                        {
                            // The offset is divided by ten but formatted with plain `ToString()`.
                            // Example: 25 shows as "2.5", while 20 shows as "2" with no decimal
                            // place.
                            Single offset = Convert.ToSingle(registers["HUMIDITY_OFFSET"].value) / 10.0f;
                            (controls.Find("HUMIDITY_OFFSET", true)[0] as TextBox).Text = offset.ToString();
                        }

                        if (registers["HUMIDITY_NAME"].value != null)
                        {
                            UpdateStringTextBox("HUMIDITY_NAME", true);
                        }
                    }
                    else
                    {
                        (controls.Find("HUMIDITY_ACTIVE", true)[0] as ComboBox).Enabled = false;
                        (controls.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0] as ComboBox).Enabled = false;
                        (controls.Find("HUMIDITY_SENSOR", true)[0] as TextBox).Enabled = false;
                        (controls.Find("HUMIDITY_FILTER", true)[0] as TextBox).Enabled = false;
                        (controls.Find("HUMIDITY_OFFSET", true)[0] as TextBox).Enabled = false;
                        (controls.Find("HUMIDITY_NAME", true)[0] as TextBox).Enabled = false;

                        (controls.Find("HUMIDITY_ACTIVE", true)[0] as ComboBox).Text = "Sensor not present";
                        (controls.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0] as ComboBox).Text = "Sensor not present";
                        (controls.Find("HUMIDITY_SENSOR", true)[0] as TextBox).Text = "Sensor not present";
                        (controls.Find("HUMIDITY_FILTER", true)[0] as TextBox).Text = "Sensor not present";
                        (controls.Find("HUMIDITY_OFFSET", true)[0] as TextBox).Text = "Sensor not present";
                        (controls.Find("HUMIDITY_NAME", true)[0] as TextBox).Text = "Sensor not present";
                    }
                //  END READ CONTROLS
                }

                if (page == 5)
                {
                // BEGIN READ CONTROLS
                    bool isCO2Sensor = (registers["CO2_SENSOR_PRESENT"].value != null) ? ((Convert.ToUInt32(registers["CO2_SENSOR_PRESENT"].value) & 0x0002) == 0x0002) : false;

                    // CO2 presence is bit 0x0002 of `CO2_SENSOR_PRESENT`, a different bit from the
                    // one tested for humidity. A null register counts as absent. When present, all
                    // CO2 controls are enabled first, then the placeholder text left by an earlier
                    // absent-sensor refresh is cleared.
                    if (isCO2Sensor)
                    {
                        (controls.Find("CO2_STATE", true)[0] as TextBox).Enabled = true;
                        (controls.Find("CO2_ACTIVE", true)[0] as ComboBox).Enabled = true;
                        (controls.Find("IN_ALARM_LCD_FLASHING", true)[0] as ComboBox).Enabled = true;
                        (controls.Find("IN_ALARM_BUZZER", true)[0] as ComboBox).Enabled = true;
                        (controls.Find("IN_ALARM_SHOW_HIGH", true)[0] as ComboBox).Enabled = true;
                        (controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0] as ComboBox).Enabled = true;
                        (controls.Find("CO2_SENSOR", true)[0] as TextBox).Enabled = true;
                        (controls.Find("CO2_FILTER", true)[0] as TextBox).Enabled = true;
                        (controls.Find("CO2_OFFSET", true)[0] as TextBox).Enabled = true;
                        (controls.Find("CO2_SETPOINT", true)[0] as TextBox).Enabled = true;
                        (controls.Find("CO2_HYSTERESIS", true)[0] as TextBox).Enabled = true;
                        (controls.Find("CO2_NAME", true)[0] as TextBox).Enabled = true;

                        // A combo box keeps the "Sensor not present" text when its register below
                        // is null and no `SelectedIndex` is assigned. Setting `Text` to null
                        // clears that placeholder for these five combo boxes. The text boxes are
                        // overwritten further down instead.
                        if ((controls.Find("CO2_ACTIVE", true)[0] as ComboBox).Text == "Sensor not present")
                            (controls.Find("CO2_ACTIVE", true)[0] as ComboBox).Text = null;

                        if ((controls.Find("IN_ALARM_BUZZER", true)[0] as ComboBox).Text == "Sensor not present")
                            (controls.Find("IN_ALARM_BUZZER", true)[0] as ComboBox).Text = null;

                        if ((controls.Find("IN_ALARM_SHOW_HIGH", true)[0] as ComboBox).Text == "Sensor not present")
                            (controls.Find("IN_ALARM_SHOW_HIGH", true)[0] as ComboBox).Text = null;

                        if ((controls.Find("IN_ALARM_LCD_FLASHING", true)[0] as ComboBox).Text == "Sensor not present")
                            (controls.Find("IN_ALARM_LCD_FLASHING", true)[0] as ComboBox).Text = null;

                        if ((controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0] as ComboBox).Text == "Sensor not present")
                            (controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0] as ComboBox).Text = null;

                        if (registers["CO2_CONFIGURATION"].value != null)
                        {
                            // `CO2_ACTIVE` is reversed relative to its bit: a set bit 0x0001
                            // selects index 0.
                            UInt32 value = Convert.ToUInt32(registers["CO2_CONFIGURATION"].value);
                            (controls.Find("CO2_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0001) == 0x0001) ? 0 : 1;
                        }

                        if (registers["CO2_ADDITIONAL"].value != null)
                        {
                            // Four alarm options come from bits 0x0020, 0x0040, 0x0080 and 0x0100,
                            // each selecting index 1 when set. Example: 0x00A0 sets 0x0020 and
                            // 0x0080, so LCD flashing and show-high are on while buzzer and
                            // confirm are off.
                            UInt32 value = Convert.ToUInt32(registers["CO2_ADDITIONAL"].value);
                            (controls.Find("IN_ALARM_LCD_FLASHING", true)[0] as ComboBox).SelectedIndex = ((value & 0x0020) == 0x0020) ? 1 : 0;
                            (controls.Find("IN_ALARM_BUZZER", true)[0] as ComboBox).SelectedIndex = ((value & 0x0040) == 0x0040) ? 1 : 0;
                            (controls.Find("IN_ALARM_SHOW_HIGH", true)[0] as ComboBox).SelectedIndex = ((value & 0x0080) == 0x0080) ? 1 : 0;
                            (controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0100) == 0x0100) ? 1 : 0;
                        }

                        if (registers["CO2_ALARM_STATUS"].value != null)
                        {
                            // The status is parsed from its string form, so any boxed integer type
                            // works. A non-numeric string would make `int.Parse` throw.
                            int value = int.Parse(registers["CO2_ALARM_STATUS"].value.ToString());

                            // Only status values 0, 1 and 3 are handled. Any other value, such as
                            // 2, changes neither the state text nor the confirm button.
                            switch (value)
                            {
                                case 0:
                                {
                                    (controls.Find("CONFIRM_ALARM", true)[0] as Button).Enabled = false;

							        // With no alarm active, the confirmation flag and the "NO
							        // ALARM" text are reset only once the current CO2 reading
							        // differs from `confirmedCO2AlarmValue`. While the two are
							        // equal, both keep their previous values. A null `CO2_SENSOR`
							        // converts to 0 in this comparison.
							        if (confirmedCO2AlarmValue != Convert.ToUInt32(registers["CO2_SENSOR"].value))
							        {
								        // Clearing `confirmedCO2Alarm` means a later status of 1
								        // or 3 will enable the confirm button again.
								        confirmedCO2Alarm = false;

                                        (controls.Find("CO2_STATE", true)[0] as TextBox).Text = "NO ALARM";
							        }
                                }
                                break;

                                // Statuses 1 and 3 both count as an alarm. The confirm button is
                                // enabled only while `confirmedCO2Alarm` is false, so after a
                                // confirmation the button stays in the state it already had.
                                case 1: 
                                case 3: 
                                {
                                    (controls.Find("CO2_STATE", true)[0] as TextBox).Text = "ALARM";

                                    if (!confirmedCO2Alarm)
                                        (controls.Find("CONFIRM_ALARM", true)[0] as Button).Enabled = true;
                                }
                                break;
                            }
                        }

                        // This register has no null check. `Convert.ToUInt32` returns 0 for null,
                        // so the box then shows "0".
                        UInt32 co2Sensor = Convert.ToUInt32(registers["CO2_SENSOR"].value);
                        (controls.Find("CO2_SENSOR", true)[0] as TextBox).Text = co2Sensor.ToString();

                        if (registers["CO2_FILTER"].value != null)
                        {
                            (controls.Find("CO2_FILTER", true)[0] as TextBox).Text = registers["CO2_FILTER"].value.ToString();
                        }

                        if (registers["CO2_OFFSET"].value != null)
                        {
                            (controls.Find("CO2_OFFSET", true)[0] as TextBox).Text = registers["CO2_OFFSET"].value.ToString();
                        }

                        // The setpoint is read the same way as the sensor above: a null register
                        // becomes 0 and is shown as "0".
                        UInt32 co2Setpoint = Convert.ToUInt32(registers["CO2_SETPOINT"].value);
                        (controls.Find("CO2_SETPOINT", true)[0] as TextBox).Text = co2Setpoint.ToString();

                        if (registers["CO2_HYSTERESIS"].value != null)
                        {
                            (controls.Find("CO2_HYSTERESIS", true)[0] as TextBox).Text = registers["CO2_HYSTERESIS"].value.ToString();
                        }

                        // In the absent-sensor branch that follows, the confirm button is disabled
                        // along with the twelve CO2 controls, and every control gets the same
                        // placeholder text that the present-sensor branch clears.
                        if (registers["CO2_NAME"].value != null)
                        {
                            UpdateStringTextBox("CO2_NAME", true);
                        }
                    }
                    else
                    {
                        (controls.Find("CO2_STATE", true)[0] as TextBox).Enabled = false;
                        (controls.Find("CO2_ACTIVE", true)[0] as ComboBox).Enabled = false;
                        (controls.Find("IN_ALARM_LCD_FLASHING", true)[0] as ComboBox).Enabled = false;
                        (controls.Find("IN_ALARM_BUZZER", true)[0] as ComboBox).Enabled = false;
                        (controls.Find("IN_ALARM_SHOW_HIGH", true)[0] as ComboBox).Enabled = false;
                        (controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0] as ComboBox).Enabled = false;
                        (controls.Find("CO2_SENSOR", true)[0] as TextBox).Enabled = false;
                        (controls.Find("CO2_FILTER", true)[0] as TextBox).Enabled = false;
                        (controls.Find("CO2_OFFSET", true)[0] as TextBox).Enabled = false;
                        (controls.Find("CO2_SETPOINT", true)[0] as TextBox).Enabled = false;
                        (controls.Find("CO2_HYSTERESIS", true)[0] as TextBox).Enabled = false;
                        (controls.Find("CO2_NAME", true)[0] as TextBox).Enabled = false;
                        (controls.Find("CONFIRM_ALARM", true)[0] as Button).Enabled = false;

                        (controls.Find("CO2_STATE", true)[0] as TextBox).Text = "Sensor not present";
                        (controls.Find("CO2_ACTIVE", true)[0] as ComboBox).Text = "Sensor not present";
                        (controls.Find("IN_ALARM_LCD_FLASHING", true)[0] as ComboBox).Text = "Sensor not present";
                        (controls.Find("IN_ALARM_BUZZER", true)[0] as ComboBox).Text = "Sensor not present";
                        (controls.Find("IN_ALARM_SHOW_HIGH", true)[0] as ComboBox).Text = "Sensor not present";
                        (controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0] as ComboBox).Text = "Sensor not present";
                        (controls.Find("CO2_SENSOR", true)[0] as TextBox).Text = "Sensor not present";
                        (controls.Find("CO2_FILTER", true)[0] as TextBox).Text = "Sensor not present";
                        (controls.Find("CO2_OFFSET", true)[0] as TextBox).Text = "Sensor not present";
                        (controls.Find("CO2_SETPOINT", true)[0] as TextBox).Text = "Sensor not present";
                        (controls.Find("CO2_HYSTERESIS", true)[0] as TextBox).Text = "Sensor not present";
                        (controls.Find("CO2_NAME", true)[0] as TextBox).Text = "Sensor not present";
                    }
                //  END READ CONTROLS
                }

                // Page 6 holds the setpoint settings. Limits and defaults are stored in tenths,
                // and the step is stored in hundredths.
                if (page == 6)
                {
                // BEGIN READ CONTROLS
                    if (registers["SETPOINT_CONFIGURATION"].value != null)
                    {
                        // `SETPOINT_ACTIVE` is index 1 when bit 0x0001 is clear. The other five
                        // flags, bits 0x0002 to 0x0020, select index 1 when set. Example: 0x0006
                        // gives active index 1, editable index 1, operating mode index 1, and
                        // index 0 for display, third point and fast edit.
                        UInt32 value = Convert.ToUInt32(registers["SETPOINT_CONFIGURATION"].value);

                        (controls.Find("SETPOINT_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0001) == 0x0000) ? 1 : 0;
                        (controls.Find("SETPOINT_EDITABLE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0002) == 0x0002) ? 1 : 0;
                        (controls.Find("SETPOINT_OPERATING_MODE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0004) == 0x0004) ? 1 : 0;
                        (controls.Find("SETPOINT_DISPLAY", true)[0] as ComboBox).SelectedIndex = ((value & 0x0008) == 0x0008) ? 1 : 0;
                        (controls.Find("SETPOINT_THIRD_POINT_ACTIVE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0010) == 0x0010) ? 1 : 0;
                        (controls.Find("SETPOINT_FAST_EDIT_MODE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0020) == 0x0020) ? 1 : 0;
                    }

                    // The actual, effective and offset setpoints are shown as stored, with no
                    // division by ten, unlike the default and limit values below.
                    if (registers["ACTUAL_SETPOINT"].value != null)
                    {
                        (controls.Find("ACTUAL_SETPOINT", true)[0] as TextBox).Text = registers["ACTUAL_SETPOINT"].value.ToString();
                    }

                    if (registers["EFFECTIVE_SETPOINT"].value != null)
                    {
                        (controls.Find("EFFECTIVE_SETPOINT", true)[0] as TextBox).Text = registers["EFFECTIVE_SETPOINT"].value.ToString();
                    }

                    if (registers["OFFSET_SETPOINT"].value != null)
                    {
                        (controls.Find("OFFSET_SETPOINT", true)[0] as TextBox).Text = registers["OFFSET_SETPOINT"].value.ToString();
                    }

                    if (registers["SETPOINT_DEFAULT"].value != null)
                    {
                        // The default and both limits are tenths. Example: a low limit of 160
                        // shows as "16.0".
                        Single value = Convert.ToSingle(registers["SETPOINT_DEFAULT"].value) / 10.0f;

                        (controls.Find("SETPOINT_DEFAULT", true)[0] as TextBox).Text = value.ToString("0.0");
                    }

                    if (registers["SETPOINT_LOW_LIMIT"].value != null)
                    {
                        Single value = Convert.ToSingle(registers["SETPOINT_LOW_LIMIT"].value) / 10.0f;

                        (controls.Find("SETPOINT_LOW_LIMIT", true)[0] as TextBox).Text = value.ToString("0.0");
                    }

                    if (registers["SETPOINT_HIGH_LIMIT"].value != null)
                    {
                        Single value = Convert.ToSingle(registers["SETPOINT_HIGH_LIMIT"].value) / 10.0f;

                        (controls.Find("SETPOINT_HIGH_LIMIT", true)[0] as TextBox).Text = value.ToString("0.0");
                    }

                    if (registers["SETPOINT_OFFSET_RANGE"].value != null)
                    {
                        // The offset range uses the same tenths scaling. Example: 30 shows as
                        // "3.0".
                        Single value = Convert.ToSingle(registers["SETPOINT_OFFSET_RANGE"].value) / 10.0f;
                        (controls.Find("SETPOINT_OFFSET_RANGE", true)[0] as TextBox).Text = value.ToString("0.0");
                    }

                    if (registers["SETPOINT_STEP"].value != null)
                    {
                        // The step is stored in hundredths, not tenths. Example: 50 becomes 0.5f
                        // and shows as "0.5", and 150 shows as "1.5". The one-decimal format
                        // rounds away any second digit.
                        Single step = Convert.ToSingle(registers["SETPOINT_STEP"].value) / 100.0f;
                        (controls.Find("SETPOINT_STEP", true)[0] as TextBox).Text = step.ToString("0.0");
                    }

                    if (registers["SETPOINT_NAME"].value != null)
                    {
                        UpdateStringTextBox("SETPOINT_NAME", true);
                    }
                    //  END READ CONTROLS
                }

                // Page 7 holds the fan configuration flags, the current speed, mode and type, and
                // five mode names.
                if (page == 7)
                {
                //  BEGIN READ CONTROLS
                    if (registers["FAN_CONFIGURATION"].value != null)
                    {
                        // Five flags come from bits 0x0001, 0x0002, 0x0004, 0x0020 and 0x0040,
                        // each selecting index 1 when set. Bits 0x0008 and 0x0010 are not read on
                        // this page.
                        UInt32 value = Convert.ToUInt32(registers["FAN_CONFIGURATION"].value);

                        (controls.Find("VISIBLE_FAN_CURRENT_SPEED", true)[0] as ComboBox).SelectedIndex = ((value & 0x0001) == 0x0001) ? 1 : 0;
                        (controls.Find("FAN_EDITABLE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0002) == 0x0002) ? 1 : 0;
                        (controls.Find("FAN_PART_EDITABLE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0004) == 0x0004) ? 1 : 0;
                        (controls.Find("FAN_FAST_EDIT_MODE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0020) == 0x0020) ? 1 : 0;
                        (controls.Find("FAN_LOCAL_MODE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0040) == 0x0040) ? 1 : 0;
                    }

                    if (registers["FAN_ICON_FLASHING_TIME"].value != null)
                    {
                        (controls.Find("FAN_ICON_FLASHING_TIME", true)[0] as TextBox).Text = registers["FAN_ICON_FLASHING_TIME"].value.ToString();
                    }

                    // The register value is used directly as the list index, and anything at 7 or
                    // above falls back to 0. Example: 3 selects index 3, and 9 selects index 0.
                    // The combo box must therefore hold at least seven entries for value 6 to
                    // select.
                    if (registers["FAN_CURRENT_SPEED"].value != null)
                    {
                        (controls.Find("FAN_CURRENT_SPEED", true)[0] as ComboBox).SelectedIndex = (Convert.ToUInt16(registers["FAN_CURRENT_SPEED"].value) >= 7) ? 0 : Convert.ToUInt16(registers["FAN_CURRENT_SPEED"].value);
                    }

                    // Same clamping as the speed, with a bound of 6: values 0 to 5 select
                    // themselves and larger values select index 0.
                    if (registers["FAN_MODE"].value != null)
                    {
                        (controls.Find("FAN_MODE", true)[0] as ComboBox).SelectedIndex = (Convert.ToUInt16(registers["FAN_MODE"].value) >= 6) ? 0 : Convert.ToUInt16(registers["FAN_MODE"].value);
                    }

                    // Same clamping, with a bound of 7, so values 0 to 6 map one-to-one.
                    if (registers["FAN_TYPE"].value != null)
                    {
                        (controls.Find("FAN_TYPE", true)[0] as ComboBox).SelectedIndex = (Convert.ToUInt16(registers["FAN_TYPE"].value) >= 7) ? 0 : Convert.ToUInt16(registers["FAN_TYPE"].value);
                    }

                    // Five mode-name registers, `FAN_MODE_0_NAME` to `FAN_MODE_4_NAME`, are built
                    // from the index. Each name must be a key of `registers`. A name with a null
                    // value is skipped.
                    for (int index = 0; index < 5; ++index)
                    {
                        String registerName = String.Format("FAN_MODE_{0}_NAME", index);

                        if (registers[registerName].value != null)
                        {
                            UpdateStringTextBox(registerName, true);
                        }
                    }
                    //  END READ CONTROLS
                }

                // Page 8 holds the occupancy flags, the current status and mode, and the two
                // display texts.
                if (page == 8)
                {
                // BEGIN READ CONTROLS
                    if (registers["OCCUPANCY_CONFIGURATION"].value != null)
                    {
                        // Four flags from bits 0x0001, 0x0002, 0x0020 and 0x0040, each selecting
                        // index 1 when set, laid out like the fan flags on page 7.
                        UInt32 value = Convert.ToUInt32(registers["OCCUPANCY_CONFIGURATION"].value);

                        (controls.Find("VISIBLE_OCCUPIED_STATUS", true)[0] as ComboBox).SelectedIndex = ((value & 0x0001) == 0x0001) ? 1 : 0;
                        (controls.Find("OCCUPANCY_EDITABLE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0002) == 0x0002) ? 1 : 0;
                        (controls.Find("OCCUPANCY_FAST_EDIT_MODE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0020) == 0x0020) ? 1 : 0;
                        (controls.Find("OCCUPANCY_LOCAL_MODE", true)[0] as ComboBox).SelectedIndex = ((value & 0x0040) == 0x0040) ? 1 : 0;
                    }

                    // The status is used as an index when below 4, and otherwise falls back to 0.
                    // Example: 2 selects index 2, and 5 selects index 0.
                    if (registers["OCCUPANCY_CURRENT_STATUS"].value != null)
                    {
                        (controls.Find("OCCUPANCY_CURRENT_STATUS", true)[0] as ComboBox).SelectedIndex = (Convert.ToUInt16(registers["OCCUPANCY_CURRENT_STATUS"].value) >= 4) ? 0 : Convert.ToUInt16(registers["OCCUPANCY_CURRENT_STATUS"].value);
                    }

                    // Only 0 and 1 are used as indexes. Any larger mode value selects index 0.
                    if (registers["OCCUPANCY_MODE"].value != null)
                    {
                        (controls.Find("OCCUPANCY_MODE", true)[0] as ComboBox).SelectedIndex = (Convert.ToUInt16(registers["OCCUPANCY_MODE"].value) >= 2) ? 0 : Convert.ToUInt16(registers["OCCUPANCY_MODE"].value);
                    }

                    // Both display strings go through `UpdateStringTextBox`, each only when its
                    // register holds a value.
                    if (registers["LCD_DISPLAY_FOR_OCC_MODE"].value != null)
                    {
                        UpdateStringTextBox("LCD_DISPLAY_FOR_OCC_MODE", true);
                    }

                    if (registers["LCD_DISPLAY_FOR_UNOC_MODE"].value != null)
                    {
                        UpdateStringTextBox("LCD_DISPLAY_FOR_UNOC_MODE", true);
                    }
                //  END READ CONTROLS
                }

                // Page 9 holds communication settings: the effective baud rate, protocol, BACnet
                // device id, serial framing and message counters.
                if (page == 9)
                {
                // BEGIN READ CONTROLS
                    if (registers["CFG_DIP_SWITCH"].value != null)
                    {
                        // Only the low three bits of the DIP switch register select the baud rate.
                        // Example: 0x000E masks to 6, which shows "9600 baud". Higher bits are
                        // ignored. The direct cast needs the register to hold a boxed `ushort`.
                        int index = ((ushort)registers["CFG_DIP_SWITCH"].value & 0x7);

                        // Switch positions 1 to 7 each have a fixed label. Position 0 takes the
                        // default branch, which shows the configured rate instead.
                        switch (index)
                        {
                            case 1:
                                (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "19200 baud";
                                break;
                            case 2:
                                (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "4800 baud";
                                break;
                            case 3:
                                (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "57600 baud";
                                break;
                            case 4:
                                (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "76800 baud";
                                break;
                            case 5:
                                (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "38400 baud";
                                break;
                            case 6:
                                (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "9600 baud";
                                break;
                            case 7:
                                (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "115200 baud";
                                break;
                            default:
                                // The configured rate register stores the baud rate divided by
                                // ten. Example: 11520 times 10 shows "115200 baud". The
                                // multiplication is done in `int`, so the result is not limited to
                                // the `ushort` range.
                                if (registers["BOUD_RATE"].value != null)
                                {
                                    (controls.Find("actualBaudrate", true)[0] as TextBox).Text = (((ushort)registers["BOUD_RATE"].value) * 10).ToString() + " baud";
                                }
                                break;
                        }

                        // This is set to false whenever the DIP switch register has a value,
                        // before the device id is handled below. In that case the `isBacNetSlave`
                        // branch of the id calculation cannot be taken during this call.
                        isBacNetSlave = false;
                    }
                    else
                    {
                        // Without a DIP switch value, the label comes straight from the configured
                        // rate register, and `isBacNetSlave` keeps whatever value it had before
                        // this call.
                        if (registers["BOUD_RATE"].value != null)
                        {
                            (controls.Find("actualBaudrate", true)[0] as TextBox).Text = (((ushort)registers["BOUD_RATE"].value) * 10).ToString() + " baud";
                        }
                    }

                    if (registers["PROTOCOL_TYPE"].value != null)
                    {
                        int protocolIndex = 0;

                        // The protocol type must be a boxed `ushort`. Only 0, 1 and 2 select their
                        // own index; every other value selects index 0.
                        int protocolType = (ushort)registers["PROTOCOL_TYPE"].value;

                        switch (protocolType)
                        {
                            case 0:
                                protocolIndex = 0;
                                break;
                            case 1:
                                protocolIndex = 1; 
                                break;
                            case 2:
                                protocolIndex = 2; 
                                break;
                            default:
                                protocolIndex = 0; 
                                break;
                        }

                        (controls.Find(String.Format("ProtocolType"), true)[0] as ComboBox).SelectedIndex = protocolIndex;
                    }

                    if (registers["BACNET_DEVICE_ID_HI"].value != null && registers["BACNET_DEVICE_ID_LO"].value != null)
                    {
                        // The 32-bit device id is built from two 16-bit halves. Example: HI 0x0001
                        // and LO 0x86A0 give 65536 + 34464 = 100000. Shifting after widening to
                        // `UInt32` keeps the high half intact.
                        UInt32 deviceId = ((UInt32)((ushort)registers["BACNET_DEVICE_ID_HI"].value) << 16) + (ushort)registers["BACNET_DEVICE_ID_LO"].value;

                        // 4294967295 is `UInt32.MaxValue`, which occurs only when both halves are
                        // 0xFFFF. In that case the id shown is derived from the Modbus address
                        // instead of the stored value.
                        if (deviceId == 4294967295)
                        {
                            // For a slave that is not an IP module, the id is 826128 plus the
                            // address, so address 12 shows 826140. Otherwise it is 826000 plus the
                            // address, giving 826012. The second branch runs only when the address
                            // register holds a value.
                            if (isBacNetSlave && !isIpModule)
                            {
                                (controls.Find("BacnetId", true)[0] as TextBox).Text = (826128 + ((ushort)registers["MODBUS_ADDRESS"].value)).ToString();
                            }
                            else if (registers["MODBUS_ADDRESS"].value != null)
                            {
                                (controls.Find("BacnetId", true)[0] as TextBox).Text = (826000 + ((ushort)registers["MODBUS_ADDRESS"].value)).ToString();
                            }
                        }
                        else
                        {
                            (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = deviceId.ToString();
                        }
                    }

                    // The remaining serial settings follow. The counters and Modbus address are
                    // shown with `ToString()`. The framing registers are cast directly to
                    // `ushort`, so they must hold that exact boxed type.
                    if (registers["MODBUS_ADDRESS"].value != null)
                    {
                        (controls.Find("MODBUS_ADDRESS", true)[0] as TextBox).Text = registers["MODBUS_ADDRESS"].value.ToString();
                    }

                    // This box shows the raw stored rate without the factor of ten. Example: 960
                    // appears here as "960", while the label above may read "9600 baud".
                    if (registers["BOUD_RATE"].value != null)
                    {
                        (controls.Find("baudrate", true)[0] as TextBox).Text = ((ushort)registers["BOUD_RATE"].value).ToString();
                    }

                    // Stop bits are stored as a count starting at 1, so 1 selects index 0 and 2
                    // selects index 1.
                    if (registers["STOP_BITS"].value != null)
                    {
                        (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex = ((ushort)registers["STOP_BITS"].value - 1);
                    }

                    // Data bits start at 7, so 7 selects index 0 and 8 selects index 1.
                    if (registers["DATA_BITS"].value != null)
                    {
                        (controls.Find("databits", true)[0] as ComboBox).SelectedIndex = ((ushort)registers["DATA_BITS"].value - 7);
                    }

                    // Parity is used as the index unchanged, so the combo box order must match the
                    // stored codes.
                    if (registers["PARITY_BITS"].value != null)
                    {
                        (controls.Find("parity", true)[0] as ComboBox).SelectedIndex = (ushort)registers["PARITY_BITS"].value;
                    }

                    if (registers["REPLY_DELAY"].value != null)
                    {
                        (controls.Find("response", true)[0] as TextBox).Text = ((ushort)registers["REPLY_DELAY"].value).ToString();
                    }

                    if (registers["RECEIVED_MESSAGES"].value != null)
                    {
                        (controls.Find("RECEIVED_MESSAGES", true)[0] as TextBox).Text = registers["RECEIVED_MESSAGES"].value.ToString();
                    }

                    if (registers["ERROR_MESSAGES"].value != null)
                    {
                        (controls.Find("ERROR_MESSAGES", true)[0] as TextBox).Text = registers["ERROR_MESSAGES"].value.ToString();
                    }

                    if (registers["SENT_MESSAGES"].value != null)
                    {
                        (controls.Find("SENT_MESSAGES", true)[0] as TextBox).Text = registers["SENT_MESSAGES"].value.ToString();
                    }
                //  END READ CONTROLS
                }

                // The VAV page exists only for a module whose name from `GetLpNameFromRegister` is
                // exactly "CP-VAV". For any other name, page 10 shows nothing.
                if (page == 10 && GetLpNameFromRegister() == "CP-VAV")
                {
                // BEGIN READ CONTROLS
                    if (registers["VAV_CONFIGURATION_UNITS"].value != null & registers["VAV_CONFIGURATION_UNITS"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_UNITS", true)[0] as ComboBox).SelectedIndex = (unitIsImperial(local_value) == true) ? 1 : 0;

                    // Most VAV registers require a non-null value and `RegisterStatus.Unblocked`.
                    // The single `&` evaluates both sides, so `status` is read even when the value
                    // is null. The device type is used as a zero-based index directly.
                    if (registers["VAV_CONFIGURATION_DEVICE_TYPE"].value != null & registers["VAV_CONFIGURATION_DEVICE_TYPE"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_DEVICE_TYPE", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_DEVICE_TYPE"].value.ToString());

                    // These selections are stored starting at 1 and shifted to zero-based indexes.
                    // Example: a reheater value of 2 selects index 1. A stored 0 would give -1,
                    // which a `ComboBox` accepts as "no selection".
                    if (registers["VAV_CONFIGURATION_REHEATER"].value != null & registers["VAV_CONFIGURATION_REHEATER"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_REHEATER", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_REHEATER"].value.ToString()) - 1;

                    if (registers["VAV_CONFIGURATION_PERIMETER"].value != null & registers["VAV_CONFIGURATION_PERIMETER"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_PERIMETER", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_PERIMETER"].value.ToString()) - 1;

                    if (registers["VAV_CONFIGURATION_FAN"].value != null & registers["VAV_CONFIGURATION_FAN"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_FAN", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_FAN"].value.ToString()) - 1;

                    if (registers["VAV_CONFIGURATION_DISCARGE"].value != null & registers["VAV_CONFIGURATION_DISCARGE"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_DISCARGE", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_DISCARGE"].value.ToString()) - 1;

                    if (registers["VAV_CONFIGURATION_ROOM"].value != null & registers["VAV_CONFIGURATION_ROOM"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_ROOM", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_ROOM"].value.ToString()) - 1;


                    // The VAV setpoint checks only for null, not for the unblocked status. It uses
                    // tenths, formatted with the invariant culture so the separator is always a
                    // dot. Example: 225 shows "22.5".
                    if (registers["VAV_CONFIGURATION_SETPOINT"].value != null)
                    {
                        Single temperature = Convert.ToSingle(registers["VAV_CONFIGURATION_SETPOINT"].value) / 10.0f;
                        (controls.Find("VAV_CONFIGURATION_SETPOINT", true)[0] as TextBox).Text = temperature.ToString("0.0", CultureInfo.InvariantCulture);
                    }

                    // The CO2 value is shown unscaled, only when present and unblocked.
                    if (registers["VAV_CONFIGURATION_CO2"].value != null & registers["VAV_CONFIGURATION_CO2"].status == RegisterStatus.Unblocked)
                    {
                        (controls.Find("VAV_CONFIGURATION_CO2", true)[0] as TextBox).Text = registers["VAV_CONFIGURATION_CO2"].value.ToString();
                    }

                    // Heater priority is one-based like the reheater settings. Dual heat,
                    // occupancy, window and damper direction below are used as zero-based indexes
                    // unchanged.
                    if (registers["VAV_CONFIGURATION_HEATER_PRIORITY"].value != null & registers["VAV_CONFIGURATION_HEATER_PRIORITY"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_HEATER_PRIORITY", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_HEATER_PRIORITY"].value.ToString()) - 1;

                    if (registers["VAV_CONFIGURATION_DUAL_HEAT"].value != null & registers["VAV_CONFIGURATION_DUAL_HEAT"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_DUAL_HEAT", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_DUAL_HEAT"].value.ToString());

                    if (registers["VAV_CONFIGURATION_OCCUPANCY"].value != null & registers["VAV_CONFIGURATION_OCCUPANCY"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_OCCUPANCY", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_OCCUPANCY"].value.ToString());

                    if (registers["VAV_CONFIGURATION_WINDOW"].value != null & registers["VAV_CONFIGURATION_WINDOW"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_WINDOW", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_WINDOW"].value.ToString());


                    if (registers["VAV_CONFIGURATION_DAMP_DIR"].value != null & registers["VAV_CONFIGURATION_DAMP_DIR"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_CONFIGURATION_DAMP_DIR", true)[0] as ComboBox).SelectedIndex = short.Parse(registers["VAV_CONFIGURATION_DAMP_DIR"].value.ToString());


                    // The airflow settings test only `RegisterStatus.Unblocked`. Their values are
                    // shown unscaled with `ToString()`, so an unblocked register must also hold a
                    // value.
                    if (registers["VAV_SETTINGS_MIN_HEATING"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_SETTINGS_MIN_HEATING", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MIN_HEATING"].value.ToString();

                    if (registers["VAV_SETTINGS_MAX_HEATING"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_SETTINGS_MAX_HEATING", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MAX_HEATING"].value.ToString();

                    if (registers["VAV_SETTINGS_MIN_COOLING"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_SETTINGS_MIN_COOLING", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MIN_COOLING"].value.ToString();

                    if (registers["VAV_SETTINGS_MAX_COOLING"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_SETTINGS_MAX_COOLING", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MAX_COOLING"].value.ToString();

                    if (registers["VAV_SETTINGS_MIN_STANDBY"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_SETTINGS_MIN_STANDBY", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MIN_STANDBY"].value.ToString();

                    if (registers["VAV_SETTINGS_MIN_UNOCCUPIED"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_SETTINGS_MIN_UNOCCUPIED", true)[0] as TextBox).Text = registers["VAV_SETTINGS_MIN_UNOCCUPIED"].value.ToString();

                    if (registers["VAV_SETTINGS_FAN_START"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_SETTINGS_FAN_START", true)[0] as TextBox).Text = registers["VAV_SETTINGS_FAN_START"].value.ToString();

                    // The K factor is formatted by unit system: imperial gets a whole number and
                    // metric gets one decimal. Both `unitIsImperial` and `getKfactor` receive the
                    // online switch snapshot taken at the start.
                    if (registers["VAV_SETTINGS_K_FACTOR_VALUE"].value != null && registers["VAV_SETTINGS_K_FACTOR_VALUE"].status == RegisterStatus.Unblocked)
                        (controls.Find("VAV_SETTINGS_K_FACTOR_VALUE", true)[0] as TextBox).Text = (unitIsImperial(local_value)) ? getKfactor(local_value).ToString("0") : getKfactor(local_value).ToString("0.0");

                    // The calibration window gets the calculated flow and damper position only
                    // while it exists. Both values are parsed from their string forms, so each
                    // register must hold a parseable value whenever the window is open.
                    if (flowCalibration != null)
                    {
                        // When the refresh runs on a thread other than the one that created the
                        // window, `Invoke` runs the update on the window's own thread and waits
                        // for it to finish. Both paths pass the same two parsed values.
                        if (flowCalibration.InvokeRequired)
                        {
                            flowCalibration.Invoke(new MethodInvoker(delegate { flowCalibration.Update_Parameters(float.Parse(registers["VAV_CALCULATED_FLOW"].value.ToString()), int.Parse(registers["VAV_DAMPER_CALCLATED_POSITION"].value.ToString())); }));
                        }
                        else
                        {
                            flowCalibration.Update_Parameters(float.Parse(registers["VAV_CALCULATED_FLOW"].value.ToString()), int.Parse(registers["VAV_DAMPER_CALCLATED_POSITION"].value.ToString()));
                        }
                    }
                }
            }
            else
            {
                // BACnet modules expose only frame counters, the baud rate, uptime and firmware
                // version on page 0. Every other page index leaves the controls unchanged.
                if (page == 0)
                {
                // BEGIN READ CONTROLS
                    if (registers["VALID_FRAMES"].value != null)
                    {
                        (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["VALID_FRAMES"].value.ToString();
                    }

                    if (registers["ERROR_FRAMES"].value != null)
                    {
                        (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["ERROR_FRAMES"].value.ToString();
                    }

                    if (registers["TRANSMITTED_FRAMES"].value != null)
                    {
                        (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                    }

                    // The BACnet baud rate is shown as stored, without the factor of ten used for
                    // the Modbus rate on page 9.
                    if (registers["BAUDRATE"].value != null)
                    {
                        (controls.Find("baudrateBacnet", true)[0] as TextBox).Text = registers["BAUDRATE"].value.ToString();
                    }

                    if (registers["UP-TIME"].value != null)
                    {
                        TimeSpan time = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value));

                        (controls.Find("LIVE_TIME", true)[0] as TextBox).Text = TimeSpanExtensions.CustomTimeSpan(time);
                    
                        // The firmware label shows the first "digits.digits" run found in the
                        // version string. Example: "V 2.14 build" shows "2.14". The version is
                        // read only when uptime is present, and a string with no such run makes
                        // `[0]` throw.
                        Regex rx = new Regex(@"[0-9]+\.[0-9]+");

                        (controls.Find("FirmwareVersion", true)[0] as Label).Text = rx.Matches(registers["FIRMWARE-VERSION"].value.ToString())[0].Value;
                    }
                //  END READ CONTROLS
                }
            }
            
            // Reset after every page block so that later user edits are no longer treated as part
            // of this refresh.
            silentUpdate = false;
        }
    }
}
