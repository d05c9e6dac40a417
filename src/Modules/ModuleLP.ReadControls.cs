/*
 * Reads the form's combo boxes and text boxes and writes their settings back into the module's
 * registers dictionary. Most updated entries are also marked Unblocked. Flag registers are rebuilt
 * by taking the register's current integer and setting or clearing single bits, so bits that no
 * control covers keep their value. Numeric text fields are parsed and stored, and the serial
 * settings are stored as combo indexes shifted by a fixed amount. Each control is looked up by
 * name through a recursive Find on the module's control container, so every named control must
 * exist with the expected type.
 */
using System;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public partial class ModuleLP : Module
    {
        /// <summary>
        /// Runs top to bottom with no early exit. If a control name is missing, Find returns an
        /// empty array and indexing [0] throws. If a control has another type, the as-cast yields
        /// null and the following SelectedIndex or Text access throws.
        /// </summary>
        protected override void readControls()
        {
            Control.ControlCollection controls = this.GetControls().Controls;
            Reg device_configuration = registers["DEVICE_CONFIGURATION"];
            // While this register holds null, the whole device flag block is skipped and none of
            // its controls are read.
            if (device_configuration.value != null)
            {
                // Starting from the register's current integer means only the bits handled below
                // can change.
                int value = Convert.ToInt32(device_configuration.value);

                // The first three flags are set for any index other than 0. For example, BEEPER at
                // index 1 sets bit 0x001 and index 0 clears it.
                if ((controls.Find("BEEPER", true)[0] as ComboBox).SelectedIndex != 0)
                {
                    value |= 0x001;
                }
                else
                {
                    value &= ~0x001;
                }
                if ((controls.Find("TIME_FORMAT", true)[0] as ComboBox).SelectedIndex != 0)
                {
                    value |= 0x002;
                }
                else
                {
                    value &= ~0x002;
                }
                if ((controls.Find("TEMPERATURE_UNIT", true)[0] as ComboBox).SelectedIndex != 0)
                {
                    value |= 0x004;
                }
                else
                {
                    value &= ~0x004;
                }
                // From here the test is against index 1. Index 1 clears the bit, while index 0 or
                // any other index sets it. For example, LCD_ILLUMINATION at index 0 sets 0x008.
                if ((controls.Find("LCD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex != 1)
                {
                    value |= 0x008;
                }
                else
                {
                    value &= ~0x008;
                }
                if ((controls.Find("KEYPAD_ILLUMINATION", true)[0] as ComboBox).SelectedIndex != 1)
                {
                    value |= 0x010;
                }
                else
                {
                    value &= ~0x010;
                }
                if ((controls.Find("IN_ALARM_LCD_FLASHING", true)[0] as ComboBox).SelectedIndex != 1)
                {
                    value |= 0x020;
                }
                else
                {
                    value &= ~0x020;
                }
                if ((controls.Find("IN_ALARM_BUZZER", true)[0] as ComboBox).SelectedIndex != 1)
                {
                    value |= 0x040;
                }
                else
                {
                    value &= ~0x040;
                }
                if ((controls.Find("IN_ALARM_SHOW_HIGH", true)[0] as ComboBox).SelectedIndex != 1)
                {
                    value |= 0x080;
                }
                else
                {
                    value &= ~0x080;
                }
                if ((controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0] as ComboBox).SelectedIndex != 1)
                {
                    value |= 0x100;
                }
                else
                {
                    value &= ~0x100;
                }
                // No control handles bits 0x200 and 0x400, so they pass through unchanged.
                // PANEL_MODE and KEYPAD_MODE return to the rule where index 0 clears the bit.
                if ((controls.Find("PANEL_MODE", true)[0] as ComboBox).SelectedIndex != 0)
                {
                    value |= 0x800;
                }
                else
                {
                    value &= ~0x800;
                }
                if ((controls.Find("KEYPAD_MODE", true)[0] as ComboBox).SelectedIndex != 0)
                {
                    value |= 0x1000;
                }
                else
                {
                    value &= ~0x1000;
                }
                device_configuration.value = value;
                device_configuration.status = RegisterStatus.Unblocked;
                // The same assembled register is stored under four keys, so the LCD, keypad and
                // CO2 additional entries all take the device configuration value and status.
                registers["DEVICE_CONFIGURATION"] = registers["LCD_ADDITIONAL"] = registers["KEYPAD_ADDITIONAL"] = registers["CO2_ADDITIONAL"] = device_configuration;
            }
            Reg temperature_configuration = registers["TEMPERATURE_CONFIGURATION"];
            {
                // There is no null check here. Convert.ToInt32 turns a null value into 0, so the
                // bit is then applied to 0.
                int value = Convert.ToInt32(temperature_configuration.value);
                {
                    int selectedIndex = (controls.Find("ACTIVE", true)[0] as ComboBox).SelectedIndex;
                    // Index 1 clears bit 0, and any other index sets it, including -1 when nothing
                    // is selected. The humidity and setpoint registers below follow the same rule.
                    if (selectedIndex != 1)
                    {
                        value |= 0b01;
                    }
                    else
                    {
                        value &= ~0b01;
                    }
                    temperature_configuration.value = value;
                    temperature_configuration.status = RegisterStatus.Unblocked;
                    registers["TEMPERATURE_CONFIGURATION"] = temperature_configuration;
                }
                // The variable is reused for each following register. Each one is read from the
                // dictionary, changed, and written back under its own key.
                temperature_configuration = registers["TEMPERATURE_OFFSET"];
                {
                    int new_value;
                    // If the text is not an integer, the register is left as it was, both value
                    // and status.
                    if (int.TryParse((controls.Find("TEMPERATURE_OFFSET", true)[0] as TextBox).Text, out new_value))
                    {
                        temperature_configuration.value = new_value;
                        temperature_configuration.status = RegisterStatus.Unblocked;
                        registers["TEMPERATURE_OFFSET"] = temperature_configuration;
                    }
                    temperature_configuration = registers["HUMIDITY_CONFIGURATION"];
                    value = Convert.ToInt32(temperature_configuration.value);
                    {
                        int selectedIndex = (controls.Find("HUMIDITY_ACTIVE", true)[0] as ComboBox).SelectedIndex;
                        if (selectedIndex != 1)
                        {
                            value |= 0b01;
                        }
                        else
                        {
                            value &= ~0b01;
                        }
                        temperature_configuration.value = value;
                        temperature_configuration.status = RegisterStatus.Unblocked;
                        registers["HUMIDITY_CONFIGURATION"] = temperature_configuration;
                    }
                    temperature_configuration = registers["SETPOINT_CONFIGURATION"];
                    value = Convert.ToInt32(temperature_configuration.value);
                    {
                        int selectedIndex = (controls.Find("SETPOINT_ACTIVE", true)[0] as ComboBox).SelectedIndex;
                        if (selectedIndex != 1)
                        {
                            value |= 0b01;
                        }
                        else
                        {
                            value &= ~0b01;
                        }
                        temperature_configuration.value = value;
                        temperature_configuration.status = RegisterStatus.Unblocked;
                        registers["SETPOINT_CONFIGURATION"] = temperature_configuration;
                    }
                    temperature_configuration = registers["FAN_ICON_FLASHING_TIME"];
                    // Same rule as the offset: text that is not an integer leaves
                    // FAN_ICON_FLASHING_TIME unchanged.
                    if (int.TryParse((controls.Find("FAN_ICON_FLASHING_TIME", true)[0] as TextBox).Text, out new_value))
                    {
                        temperature_configuration.value = new_value;
                        temperature_configuration.status = RegisterStatus.Unblocked;
                        registers["FAN_ICON_FLASHING_TIME"] = temperature_configuration;
                    }
                    temperature_configuration = registers["FAN_CURRENT_SPEED"];
                    // The raw index is stored as the speed, so the combo order is the value order.
                    // If no item is selected, -1 is stored.
                    temperature_configuration.value = (controls.Find("FAN_CURRENT_SPEED", true)[0] as ComboBox).SelectedIndex;
                    temperature_configuration.status = RegisterStatus.Unblocked;
                    registers["FAN_CURRENT_SPEED"] = temperature_configuration;
                    temperature_configuration = registers["BOUD_RATE"];
                    {
                        ushort test;
                        // The TryParse result is not checked. On empty, non-numeric, negative, or
                        // over-65535 text, test is 0 and 0 is stored. This register and the serial
                        // registers after it keep their existing status.
                        ushort.TryParse((controls.Find("baudrate", true)[0] as TextBox).Text, out test);
                        temperature_configuration.value = test;
                        registers["BOUD_RATE"] = temperature_configuration;
                    }
                    temperature_configuration = registers["STOP_BITS"];
                    // Index 0 maps to 1 stop bit and index 1 to 2. With no selection, -1 + 1 gives
                    // 0.
                    temperature_configuration.value = (controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex+1;
                    registers["STOP_BITS"] = temperature_configuration;
                    temperature_configuration = registers["DATA_BITS"];
                    // Index 0 maps to 7 data bits and index 1 to 8.
                    temperature_configuration.value = (controls.Find("databits", true)[0] as ComboBox).SelectedIndex + 7;
                    registers["DATA_BITS"] = temperature_configuration;
                    temperature_configuration = registers["PARITY_BITS"];
                    // Parity is stored as the raw combo index, with no offset.
                    temperature_configuration.value = (controls.Find("parity", true)[0] as ComboBox).SelectedIndex;
                    registers["PARITY_BITS"] = temperature_configuration;
                    temperature_configuration = registers["REPLY_DELAY"];
                    {
                        ushort test;
                        // Same parse as the baud rate: unparsable or out-of-range text stores 0 as
                        // the reply delay.
                        ushort.TryParse((controls.Find("response", true)[0] as TextBox).Text, out test);
                        temperature_configuration.value = test;
                        registers["REPLY_DELAY"] = temperature_configuration;
                    }
                }
            }
        }
    }
}
