/*
 * Helpers that move the module's settings between its registers, its form controls and text. The
 * shared state is the registers collection, keyed by register name and holding Reg entries with a
 * status and a boxed value. Every setter here reads an entry, sets status Changed and a new value,
 * and assigns it back under the same key. Controls are looked up by name through
 * GetControls().Controls.Find, usually with the same name as the register they show. A 4-character
 * text field travels as one uint with the bytes of each 16-bit half swapped, and onlineSwitch
 * decides whether loaded settings go to registers or to controls.
 */
#region using

using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Data;
using System.IO.Ports;
using System.Runtime;
using System.Globalization;
using MixConfigurator.Classes;

#endregion

namespace MixConfigurator.Modules
{
    public partial class ModuleLP : Module
    {
        /// <summary>
        /// Function changes endianness from Big to Little and the other way around
        /// </summary>
        private void SwapRegistersEndianness(byte[] input, byte[] output)
        {
            // Walks the input one 16-bit word at a time and writes the two bytes of each word to
            // output in reverse order, so [a, b, c, d] becomes [b, a, d, c]. Output must hold at
            // least the input length rounded up to an even number.
            for (int index = 0; index < input.Length; index += 2)
            {
                // With an odd-length input the last byte has no partner; its slot output[index] is
                // left as it was, and the byte itself moves to output[index + 1]. For [a, b, c]
                // into a zeroed buffer the result is [b, a, 0, c].
                if (input.Length > (index + 1))
                    output[index] = input[index + 1];
                // This write runs even for the unpaired last byte, which is why output needs one
                // spare slot for odd-length input.
                output[index + 1] = input[index];
            }
        }
        /// <summary>
        /// Allocating overload that always returns 4 zero-initialised bytes, the size of one uint.
        /// Shorter input leaves the trailing bytes zero. Input longer than 4 bytes does not fit,
        /// because the loop writes past index 3.
        /// </summary>
        private byte[] SwapRegistersEndianness(byte[] input)
        {
            byte[] output = new byte[4];
            SwapRegistersEndianness(input, output);
            return output;
        }
        /// <summary>
        /// Changed endianess of register value from "Little" to "Big" and XXXX to XXXX
        /// Example conversions:
        /// 0xFEAF to 0xAFFE
        /// 0xAFFE to 0xFEAF
        /// </summary>
        private string UIntToString(uint input)
        {
            // BitConverter produces the bytes in machine order, so on a little-endian machine
            // 0x41424344 gives [0x44, 0x43, 0x42, 0x41]. After the pairwise swap this is [0x43,
            // 0x44, 0x41, 0x42], which decodes as "CDAB".
            byte[] bytes = BitConverter.GetBytes(input);
            byte[] output = SwapRegistersEndianness(bytes);
            // The result is always 4 characters. Zero bytes come out as NUL characters, which
            // callers strip. Bytes above 0x7F decode as '?' under ASCII.
            return Encoding.ASCII.GetString(output);
        }

        /// <summary>
        /// Inverse of UIntToString for text of up to 4 ASCII characters. For example, "ABC" gives
        /// bytes [0x41, 0x42, 0x43], and the swap turns these into [0x42, 0x41, 0x00, 0x43], which
        /// reads as 0x43004142 on a little-endian machine. Feeding that number back through
        /// UIntToString yields "ABC\0".
        /// </summary>
        private uint StringToUInt(string input)
        {
            // An empty string maps to 0 directly. A null string is not handled and fails on the
            // Length check.
            if (input.Length == 0)
                return 0;
            else
            {
                // Characters outside ASCII are encoded as '?'. More than 4 characters overflow the
                // fixed 4-byte buffer inside the swap.
                byte[] output = Encoding.ASCII.GetBytes(input);
                return BitConverter.ToUInt32(SwapRegistersEndianness(output), 0);
            }
        }

        /// <summary>
        /// Convenience overload for the common case where the text box and the register share one
        /// name.
        /// </summary>
        private void UpdateStringTextBox(string sharedName, bool ignoreLocked)
        {
            UpdateStringTextBox(sharedName, sharedName, ignoreLocked);
        }

        /// <summary>
        /// Shows a register holding packed text in a text box, through UIntToString. When
        /// ignoreLocked is false, only registers whose status is Updated are shown, so a value the
        /// user has staged as Changed is not overwritten by this refresh.
        /// </summary>
        private void UpdateStringTextBox(string textBoxName, string registerName, bool ignoreLocked)
        {
            // The registerName key must exist in registers; the indexer lookup is not guarded.
            Reg reg = registers[registerName];
            if (ignoreLocked || reg.status == RegisterStatus.Updated)
            {
                // A register that has never received a value is skipped, and the text box keeps
                // whatever it showed before.
                if (reg.value != null)
                {
                    string stringValue = UIntToString((uint)reg.value);
                    // Upper-casing normalises the display, and removing NUL characters drops the
                    // padding that shorter strings carry. For example, "ab\0\0" is shown as "AB".
                    SetTextBoxValue(textBoxName, stringValue.ToUpper().Replace("\0", ""));
                }
            }
        }

        /// <summary>
        /// Stages a SUBTYPE value supplied directly by the caller. This is the same register that
        /// GetLpName and GetLpNameFromRegister later read.
        /// </summary>
        private void InitSubtypeRegister(int value)
        {
            Reg reg = registers["SUBTYPE"];
            reg.status = RegisterStatus.Changed;
            reg.value = value;
            registers["SUBTYPE"] = reg;
        }
        /// <summary>
        /// Stages SUBTYPE from whatever readFunc returns. Only the delegate decides how the value
        /// is obtained. This method passes it the register name and 49 and stores the returned
        /// ushort unchanged.
        /// </summary>
        private void InitSubtypeRegister(Func<string, ushort, ushort> readFunc)
        {
            Reg reg = registers["SUBTYPE"];
            reg.status = RegisterStatus.Changed;
            reg.value = readFunc("SUBTYPE", 49);
            registers["SUBTYPE"] = reg;
        }

        /// <summary>
        /// Flags a settings change that needs a reload. The edited control turns red, the
        /// reloadSettings button turns red and gets a warning caption, and reloadSettingsInfoLabel
        /// explains the required step.
        /// </summary>
        private void ReloadSettingsRequired(object s, bool isBox)
        {
            // isBox must match the control's real type; with the wrong flag the `as` cast yields
            // null.
            if (isBox)
                (s as ComboBox).ForeColor = Color.Red;
            else
                (s as TextBox).ForeColor = Color.Red;
            // Find searches child controls recursively, and only the first match is used. Both
            // named controls must exist somewhere under GetControls().
            Control.ControlCollection controls = GetControls().Controls;
            (controls.Find("reloadSettings", true)[0] as Button).ForeColor = Color.Red;
            (controls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
            (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform "
                + "reload settings action AFTER writing information to the module in order to save changed settings.";
        }

        /// <summary>
        /// Reduces the device to one of two family names, "LP" or "CP". A BACnet module is
        /// classified by its stored device name. Any other module is classified by the SUBTYPE
        /// register value.
        /// </summary>
        private string GetLpName()
        {
            if (isBacnetModule)
            {
                // "CP" and "CP-VAV" both map to "CP". The first listed name and any unknown name
                // map to "LP", so the result is never anything other than these two strings.
                switch (this.deviceName)
                {
                    case "eldaLio-B-LP":
                        return "LP";
                    case "CP":
                        return "CP";
                    case "CP-VAV":
                        return "CP";
                    default:
                        return "LP";
                }
            }
            else
            {
                // Convert.ToUInt16 turns a null value into 0, which yields "LP". For example,
                // SUBTYPE 2 gives "CP", and 7 falls to the default "LP". A value outside the
                // ushort range cannot be converted.
                uint lpType = Convert.ToUInt16(registers["SUBTYPE"].value);
                switch (lpType)
                {
                    case 0:
                        return "LP";
                    case 1:
                        return "CP";
                    case 2:
                        return "CP";
                    default:
                        return "LP";
                }
            }
        }

        /// <summary>
        /// Stages a one-shot reset command by writing 1 to the pressure sensor reset register with
        /// status Changed.
        /// </summary>
        private void SetZeroing()
        {
            Reg reg = registers["VAV_PRESSURE_SENSOR_RESET"];
            reg.status = RegisterStatus.Changed;
            reg.value = 1;
            registers["VAV_PRESSURE_SENSOR_RESET"] = reg;
        }

        /// <summary>
        /// Stages a damper command as the numeric value of the DamperCommand member. A full-close
        /// command first needs the user's confirmation.
        /// </summary>
        private void SetDamperCommand(DamperCommand command)
        {
            // Only full close asks for confirmation, and every other command is staged without a
            // prompt.
            if (command == DamperCommand.DAMPER_COMMAND_SET_FULL_CLOSE)
            {
                if (MessageBox.Show("Full close may be dangerous. Would you like to continue?", "Setting mode",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                {
                    // Answering No leaves the damper command register exactly as it was.
                    return;
                }
            }

            Reg reg = registers["VAV_CURRENT_DAMPER_COMMAND"];
            reg.status = RegisterStatus.Changed;
            // Convert.ToUInt16 takes the enum's underlying number, so the register stores the
            // member's numeric value, not its name.
            reg.value = Convert.ToUInt16(command);
            registers["VAV_CURRENT_DAMPER_COMMAND"] = reg;
        }

        /// <summary>
        /// Returns the K factor in real units. In online mode the register holds tenths, so a
        /// stored 125 gives 12.5. In offline mode the text box already holds the real value and is
        /// read as-is.
        /// </summary>
        private float getKfactor(bool onlineMode)
        {
            float kFactorValue = 0;
            if (onlineMode)
            {
                // The value goes through ToString and int.Parse, so the register must hold an
                // integer. Dividing by 10 undoes the ×10 scaling that deserializeToRegisters
                // applies when it writes this register.
                kFactorValue = (Convert.ToSingle(int.Parse(registers["VAV_SETTINGS_K_FACTOR_VALUE"].value.ToString())) / 10);
            }
            else
            {
                // Parsing uses the invariant culture, so "12.5" is read with a dot. Text that
                // fails to parse leaves kFactorValue at 0, because TryParse resets its out
                // argument on failure.
                float.TryParse((GetControls().Controls.Find("VAV_SETTINGS_K_FACTOR_VALUE", true)[0] as TextBox).Text, NumberStyles.Float,
                    CultureInfo.InvariantCulture, out kFactorValue);
            }
            return kFactorValue;
        }

        /// <summary>
        /// Online, the imperial flag is bit 2 (mask 4) of the units register, so 6 (binary 110) is
        /// imperial and 3 (binary 011) is not. A null register converts to 0, which means not
        /// imperial. Offline, any combo box index other than 0 counts as imperial.
        /// </summary>
        private bool unitIsImperial(bool onlineMode)
        {
            bool unitIsImperial;
            if (onlineMode)
                unitIsImperial = ((Convert.ToUInt32(registers["VAV_CONFIGURATION_UNITS"].value) & 4) > 0);
            else
                unitIsImperial = ((GetControls().Controls.Find("VAV_CONFIGURATION_UNITS", true)[0] as ComboBox).SelectedIndex != 0);

            return unitIsImperial;
        }

        /// <summary>
        /// Applies a loaded settings set. In online mode each known key is staged into its register
        /// with status Changed. In offline mode the matching form control is filled instead. In
        /// both branches a key whose value is null or fails to parse leaves its register or control
        /// untouched.
        /// </summary>
        private void deserializeToRegisters(VAVSeralizableParams seralizableParams)
        {
            Control.ControlCollection controls = GetControls().Controls;
            // Only the offline branch reads this flag, and there it is always reassigned from the
            // units combo box before the K factor is formatted.
            bool unitIsImperial = true;

            // Online mode writes registers in the units the module uses. Boolean keys become 1 or
            // 0, and integer keys are stored unchanged. Fractional keys are scaled to tenths.
            if (onlineSwitch.Checked)
            {
                // bool.TryParse accepts only "True" or "False", ignoring case and surrounding
                // whitespace. Any other text, such as "1", is skipped.
                object value = seralizableParams.getValueFromKey("deviceType");
                if (value != null && bool.TryParse(value.ToString(), out bool bValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_DEVICE_TYPE"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = bValue ? 1 : 0;
                    registers["VAV_CONFIGURATION_DEVICE_TYPE"] = reg;
                }

                value = seralizableParams.getValueFromKey("damperDirection");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_DAMP_DIR"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = bValue ? 1 : 0;
                    registers["VAV_CONFIGURATION_DAMP_DIR"] = reg;
                }

                // Integer keys such as this one are stored as parsed. The offline branch maps the
                // same value to a combo box index of value - 1.
                value = seralizableParams.getValueFromKey("reheaterType");
                if (value != null && int.TryParse(value.ToString(), out int iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_REHEATER"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_REHEATER"] = reg;
                }

                value = seralizableParams.getValueFromKey("perimeterType");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_PERIMETER"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_PERIMETER"] = reg;
                }

                value = seralizableParams.getValueFromKey("fanType");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_FAN"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_FAN"] = reg;
                }

                value = seralizableParams.getValueFromKey("spaceTemperatureSource");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_SPACE_SOURCE"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_SPACE_SOURCE"] = reg;
                }

                value = seralizableParams.getValueFromKey("u1dischargeTemperatureType");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_DISCARGE"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_DISCARGE"] = reg;
                }

                value = seralizableParams.getValueFromKey("u2spaceTemperatureType");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_ROOM"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_ROOM"] = reg;
                }

                value = seralizableParams.getValueFromKey("setpointOffsetSource");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_SETPOINT_SOURCE"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_SETPOINT_SOURCE"] = reg;
                }

                // Convert.ToString with the invariant culture renders a boxed float or double with
                // a dot. That keeps the invariant-culture parse below working when the current
                // culture uses a comma for decimals.
                value = seralizableParams.getValueFromKey("setpointOffsetRange");
                string strValue = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (value != null && float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float fValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_SETPOINT"];
                    reg.status = RegisterStatus.Changed;
                    // Stored in tenths, truncated toward zero. For example, 2.5 becomes 25 and
                    // 1.25 becomes 12, because 12.5 is cut to 12.
                    reg.value = (int)(fValue * 10);
                    registers["VAV_CONFIGURATION_SETPOINT"] = reg;
                }

                value = seralizableParams.getValueFromKey("co2Source");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_CO2_SOURCE"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_CO2_SOURCE"] = reg;
                }

                value = seralizableParams.getValueFromKey("co2Range");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_CO2"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_CO2"] = reg;
                }

                value = seralizableParams.getValueFromKey("heaterPriority");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_HEATER_PRIORITY"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_CONFIGURATION_HEATER_PRIORITY"] = reg;
                }

                value = seralizableParams.getValueFromKey("dualHeat");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_DUAL_HEAT"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = bValue ? 1 : 0;
                    registers["VAV_CONFIGURATION_DUAL_HEAT"] = reg;
                }

                value = seralizableParams.getValueFromKey("occupancyContactType");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_OCCUPANCY"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = bValue ? 1 : 0;
                    registers["VAV_CONFIGURATION_OCCUPANCY"] = reg;
                }

                value = seralizableParams.getValueFromKey("windowContactType");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_WINDOW"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = bValue ? 1 : 0;
                    registers["VAV_CONFIGURATION_WINDOW"] = reg;
                }

                // Units is a single bit within a register that holds other configuration bits. The
                // current value is read and only bit 2 (mask 4) is changed, so the other bits
                // survive.
                value = seralizableParams.getValueFromKey("units");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    Reg reg = registers["VAV_CONFIGURATION_UNITS"];
                    reg.status = RegisterStatus.Changed;
                    // Convert.ToInt32 treats a null value as 0, so in that case only the units bit
                    // ends up set or cleared.
                    int iReg = Convert.ToInt32(reg.value);
                    if (bValue)
                    {
                        unitIsImperial = true;
                        // Setting the bit on 3 gives 7. Clearing it on 7 gives 3.
                        iReg |= 4;
                    }
                    else
                    {
                        unitIsImperial = false;
                        iReg &= ~4;
                    }
                    reg.value = iReg;
                    registers["VAV_CONFIGURATION_UNITS"] = reg;
                }

                // Same parse as setpointOffsetRange. The value is stored ×10 and truncated, so
                // 12.34 becomes 123, and getKfactor later reads this back as 12.3.
                value = seralizableParams.getValueFromKey("kFactor");
                strValue = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (value != null && float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float fKfactor))
                {
                    Reg reg = registers["VAV_SETTINGS_K_FACTOR_VALUE"];
                    reg.status = RegisterStatus.Changed;
                    // The register holds the K factor in tenths. getKfactor divides by 10 to
                    // recover the real value.
                    reg.value = (int)(fKfactor * 10);
                    registers["VAV_SETTINGS_K_FACTOR_VALUE"] = reg;
                }

                value = seralizableParams.getValueFromKey("maxFlowCool");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_SETTINGS_MAX_COOLING"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_SETTINGS_MAX_COOLING"] = reg;
                }

                value = seralizableParams.getValueFromKey("minFlowCool");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_SETTINGS_MIN_COOLING"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_SETTINGS_MIN_COOLING"] = reg;
                }

                value = seralizableParams.getValueFromKey("maxFlowHeat");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_SETTINGS_MAX_HEATING"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_SETTINGS_MAX_HEATING"] = reg;
                }

                value = seralizableParams.getValueFromKey("minFlowHeat");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_SETTINGS_MIN_HEATING"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_SETTINGS_MIN_HEATING"] = reg;
                }

                value = seralizableParams.getValueFromKey("minFlowUnoccupied");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_SETTINGS_MIN_UNOCCUPIED"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_SETTINGS_MIN_UNOCCUPIED"] = reg;
                }

                value = seralizableParams.getValueFromKey("minFlowStandby");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_SETTINGS_MIN_STANDBY"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_SETTINGS_MIN_STANDBY"] = reg;
                }

                value = seralizableParams.getValueFromKey("fanStart");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    Reg reg = registers["VAV_SETTINGS_FAN_START"];
                    reg.status = RegisterStatus.Changed;
                    reg.value = iValue;
                    registers["VAV_SETTINGS_FAN_START"] = reg;
                }
            }
            else
            {
                // Offline mode only fills the controls; no register is touched. Boolean keys
                // select index 1 for true and 0 for false. This assumes each such combo box has at
                // least two items.
                object value = seralizableParams.getValueFromKey("deviceType");
                if (value != null && bool.TryParse(value.ToString(), out bool bValue))
                {
                    (controls.Find("VAV_CONFIGURATION_DEVICE_TYPE", true)[0] as ComboBox).SelectedIndex = (bValue == true ? 1 : 0);
                }

                value = seralizableParams.getValueFromKey("damperDirection");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    (controls.Find("VAV_CONFIGURATION_DAMP_DIR", true)[0] as ComboBox).SelectedIndex = (bValue == true ? 1 : 0);
                }

                // The serialized value is treated as 1-based. The index is value - 1, capped at
                // the last item. For example, 3 on a two-item box gives min(1, 2) = 1, and 0 gives
                // -1, which clears the selection.
                value = seralizableParams.getValueFromKey("reheaterType");
                if (value != null && int.TryParse(value.ToString(), out int iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_REHEATER", true)[0] as ComboBox).SelectedIndex = 
                        Math.Min((controls.Find("VAV_CONFIGURATION_REHEATER", true)[0] as ComboBox).Items.Count - 1, iValue - 1);
                }

                value = seralizableParams.getValueFromKey("perimeterType");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_PERIMETER", true)[0] as ComboBox).SelectedIndex =
                        Math.Min((controls.Find("VAV_CONFIGURATION_PERIMETER", true)[0] as ComboBox).Items.Count - 1, iValue - 1);
                }

                value = seralizableParams.getValueFromKey("fanType");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_FAN", true)[0] as ComboBox).SelectedIndex =
                        Math.Min((controls.Find("VAV_CONFIGURATION_FAN", true)[0] as ComboBox).Items.Count - 1, iValue - 1);
                }

                value = seralizableParams.getValueFromKey("spaceTemperatureSource");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_SPACE_SOURCE", true)[0] as ComboBox).SelectedIndex =
                        Math.Min((controls.Find("VAV_CONFIGURATION_SPACE_SOURCE", true)[0] as ComboBox).Items.Count - 1, iValue - 1);
                }

                value = seralizableParams.getValueFromKey("u1dischargeTemperatureType");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_DISCARGE", true)[0] as ComboBox).SelectedIndex =
                        Math.Min((controls.Find("VAV_CONFIGURATION_DISCARGE", true)[0] as ComboBox).Items.Count - 1, iValue - 1);
                }

                value = seralizableParams.getValueFromKey("u2spaceTemperatureType");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_ROOM", true)[0] as ComboBox).SelectedIndex =
                        Math.Min((controls.Find("VAV_CONFIGURATION_ROOM", true)[0] as ComboBox).Items.Count - 1, iValue - 1);
                }

                value = seralizableParams.getValueFromKey("setpointOffsetSource");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_SETPOINT_SOURCE", true)[0] as ComboBox).SelectedIndex =
                        Math.Min((controls.Find("VAV_CONFIGURATION_SETPOINT_SOURCE", true)[0] as ComboBox).Items.Count - 1, iValue - 1);
                }

                // The text box receives the real value with a dot, for example "2.5", with no ×10
                // scaling. The register path stores this same input as 25.
                value = seralizableParams.getValueFromKey("setpointOffsetRange");
                if (value != null && float.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out float fValue))
                {
                    (controls.Find("VAV_CONFIGURATION_SETPOINT", true)[0] as TextBox).Text = fValue.ToString(CultureInfo.InvariantCulture);
                }

                value = seralizableParams.getValueFromKey("co2Source");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_CO2_SOURCE", true)[0] as ComboBox).SelectedIndex =
                        Math.Min((controls.Find("VAV_CONFIGURATION_CO2_SOURCE", true)[0] as ComboBox).Items.Count - 1, iValue - 1);
                }

                value = seralizableParams.getValueFromKey("co2Range");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_CO2", true)[0] as TextBox).Text = iValue.ToString();
                }

                value = seralizableParams.getValueFromKey("heaterPriority");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_CONFIGURATION_HEATER_PRIORITY", true)[0] as ComboBox).SelectedIndex =
                        Math.Min((controls.Find("VAV_CONFIGURATION_HEATER_PRIORITY", true)[0] as ComboBox).Items.Count - 1, iValue - 1);
                }

                value = seralizableParams.getValueFromKey("dualHeat");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    (controls.Find("VAV_CONFIGURATION_DUAL_HEAT", true)[0] as ComboBox).SelectedIndex = (bValue == true ? 1 : 0);
                }

                value = seralizableParams.getValueFromKey("occupancyContactType");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    (controls.Find("VAV_CONFIGURATION_OCCUPANCY", true)[0] as ComboBox).SelectedIndex = (bValue == true ? 1 : 0);
                }

                value = seralizableParams.getValueFromKey("windowContactType");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    (controls.Find("VAV_CONFIGURATION_WINDOW", true)[0] as ComboBox).SelectedIndex = (bValue == true ? 1 : 0);
                }

                // Units must be applied before the K factor is formatted. The format below depends
                // on the combo box selection that this step sets.
                value = seralizableParams.getValueFromKey("units");
                if (value != null && bool.TryParse(value.ToString(), out bValue))
                {
                    (controls.Find("VAV_CONFIGURATION_UNITS", true)[0] as ComboBox).SelectedIndex = (bValue == true ? 1 : 0);
                }
                // This reads the selection as it now stands. If the units key is absent, the K
                // factor follows whatever units the form already showed.
                unitIsImperial = ((controls.Find("VAV_CONFIGURATION_UNITS", true)[0] as ComboBox).SelectedIndex != 0);
                value = seralizableParams.getValueFromKey("kFactor");
                // Imperial units show the K factor as a whole number and metric units with one
                // decimal. For example, 12.3 shows as "12" in imperial and "12.3" in metric.
                // Neither format call passes a culture, so the current culture controls the
                // decimal separator.
                if (value != null && float.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float fKfactor))
                {
                    (controls.Find("VAV_SETTINGS_K_FACTOR_VALUE", true)[0] as TextBox).Text = 
                        (unitIsImperial == true ? fKfactor.ToString("0") : fKfactor.ToString("0.0"));
                }

                value = seralizableParams.getValueFromKey("maxFlowCool");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_SETTINGS_MAX_COOLING", true)[0] as TextBox).Text = iValue.ToString();
                }

                value = seralizableParams.getValueFromKey("minFlowCool");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_SETTINGS_MIN_COOLING", true)[0] as TextBox).Text = iValue.ToString();
                }

                value = seralizableParams.getValueFromKey("maxFlowHeat");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_SETTINGS_MAX_HEATING", true)[0] as TextBox).Text = iValue.ToString();
                }

                value = seralizableParams.getValueFromKey("minFlowHeat");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_SETTINGS_MIN_HEATING", true)[0] as TextBox).Text = iValue.ToString();
                }

                value = seralizableParams.getValueFromKey("minFlowStandby");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_SETTINGS_MIN_STANDBY", true)[0] as TextBox).Text = iValue.ToString();
                }

                value = seralizableParams.getValueFromKey("minFlowUnoccupied");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_SETTINGS_MIN_UNOCCUPIED", true)[0] as TextBox).Text = iValue.ToString();
                }

                value = seralizableParams.getValueFromKey("fanStart");
                if (value != null && int.TryParse(value.ToString(), out iValue))
                {
                    (controls.Find("VAV_SETTINGS_FAN_START", true)[0] as TextBox).Text = iValue.ToString();
                }
            }
        }

        /// <summary>
        /// Turns the SUBTYPE register into a full device name. Values 0, 1 and 2 give the names
        /// that GetLpName's BACnet branch recognises, and anything else gives "LP". For values 0 to
        /// 2, passing this name through GetLpName gives the same family as reading SUBTYPE
        /// directly.
        /// </summary>
        private string GetLpNameFromRegister()
        {
            // Convert.ToUInt32 turns a null value into 0, so a register with no value is reported
            // as the case 0 name.
            uint deviceType = Convert.ToUInt32(registers["SUBTYPE"].value);

            switch (deviceType)
            {
                case 0:
                    return "eldaLio-B-LP";
                case 1:
                    return "CP";
                case 2:
                    return "CP-VAV";
                default:
                    return "LP";
            }
        }
    }
}
