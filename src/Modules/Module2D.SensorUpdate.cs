/*
 * Refreshes the Module2D LLC, PIR and lux sensor tabs from the values held in the registers
 * dictionary. Each update reads a Reg by name and writes it into a control found with FindControl.
 * A register is skipped when its value is null, or when it is locked and ignoreLocked is false.
 * The lighting mode, decoded from a dipswitch register, picks the input labels and which registers
 * drive the input-blocking checkboxes and flag LEDs.
 */
using System;
using System.Windows.Forms;
using MixConfigurator.Classes;


namespace MixConfigurator.Modules
{
    public partial class Module2D : Module
    {
        #region private methods
        private void UpdateLLCTab(bool ignoreLocked)
        {
            UpdateComboBox("LLC_ZONE_COUNT", ignoreLocked, -1);

            // Zone controls and registers use the 1-based zone number, so i = 0 reads
            // "LLC_SETPOINT_ZONE_1". Only zones 2 and up get an offset.
            for (int i = 0; i < MAX_LLC_ZONE_COUNT; i++)
            {
                UpdateTextBox("LLC_SETPOINT_ZONE_" + (i + 1), ignoreLocked);
                UpdateFloatTextBox("LLC_KP_ZONE_" + (i + 1), ignoreLocked);
                UpdateFloatTextBox("LLC_KI_ZONE_" + (i + 1), ignoreLocked);
                UpdateFloatTextBox("LLC_KD_ZONE_" + (i + 1), ignoreLocked);
                if (i > 0)
                    UpdateTextBox("LLC_OFFSET_ZONE_" + (i + 1), ignoreLocked);
            }
        }
        
        private void UpdateFloatTextBox(string sharedName, bool ignoreLocked)
        {
            UpdateFloatTextBox(sharedName, sharedName, ignoreLocked);
        }
        private void UpdateFloatTextBox(string controlName, string regName, bool ignoreLocked)
        {
            Reg reg = registers[regName];
            // Returns without touching the textbox when there is no value, or when the register is
            // Blocked and the caller honours locks.
            if (reg.value == null || (!ignoreLocked && reg.status == RegisterStatus.Blocked)) return;
            byte[] bytes = null;
            // The register holds the raw bit pattern of a single-precision float. Getting its
            // bytes and reading them with ToSingle reinterprets the bits rather than converting
            // the number, e.g. 0x3F800000 gives 1.0.
            switch (reg.size)
            {
                case RegisterSize.u32:
                    bytes = BitConverter.GetBytes((uint)reg.value);
                    break;
                case RegisterSize.s32:
                    bytes = BitConverter.GetBytes((Int32)reg.value);
                    break;
                // Any other register size leaves the textbox unchanged.
                default:
                    return;
            }
            float f = BitConverter.ToSingle(bytes, 0);
            // ToString uses the current culture, so the decimal separator follows the machine
            // settings.
            FindControl<TextBox>(controlName).Text = f.ToString();
        }

        private void UpdatePirSensorsTab(bool ignoreLocked)
        {
            // Convert.ToUInt32 turns a null value into 0, so the lighting mode is still decoded
            // when the dipswitch has not been read.
            uint dip = Convert.ToUInt32(registers["PIR_DIPSWITCH"].value);
            LightingMode lightingMode = GetLightingMode(dip);

            UpdatePirSensorLabels(lightingMode);

            // PIR and SI names use the zero-based index, e.g. "PIR0_OFF_DELAY" and "SI0_FLAG".
            for (byte i = 0; i < noOfSI; i++)
            {
                UpdateTextBox(string.Format("PIR{0}_OFF_DELAY", i), ignoreLocked);
                UpdateTextBox(string.Format("PIR{0}_DIMM_TIME", i), ignoreLocked);
                UpdateTextBox(string.Format("PIR{0}_DIMM_LEVEL", i), ignoreLocked);

                UpdateLED(string.Format("PIR{0}_STATUS", i), "PIR_STATUS", i, ignoreLocked);
                UpdatePirTypeComboBox(string.Format("SI{0}_PIR_TYPE", i), ignoreLocked);

                // check if it's LLC or 2D1A app
                if (lightingMode == LightingMode.LLC)
                {
                    UpdateCheckBox(string.Format("SI_{0}_INPUT_BLOCKING", i), "DI_INPUT_BLOCKING", (byte)(2 + i), ignoreLocked); // select bit 2 or 3 (SI0, SI1)
                    UpdateLED(string.Format("SI{0}_FLAG", i), "PIR_DI_STATUS", (byte)(2 + i), ignoreLocked); // digital inputs start at PIR_DI_STATUS.bit2
                }
                else
                {
                    // Outside LLC mode each input has its own blocking register, always tested at
                    // index 3, and its flag comes from SI_FLAG at the input index.
                    UpdateCheckBox(string.Format("SI_{0}_INPUT_BLOCKING", i), string.Format("SI_{0}_INPUT_BLOCKING", i), 3, ignoreLocked);
                    UpdateLED(string.Format("SI{0}_FLAG", i), "SI_FLAG", i, ignoreLocked);
                }

            }

            // Bits 2 and 4 of SI_CONTROL_MODE decide whether each input drives both DALI lines.
            // When a bit is clear, SI0 shows DALI 1 only and SI1 shows DALI 2 only.
            var controlModeString0 = ReadRegisterBit("SI_CONTROL_MODE", 2) ? "DALI 1 + DALI 2" : "DALI 1 Only";
            SetTextBoxValue("SI0_CONTROL_MODE", controlModeString0);
            var controlModeString1 = ReadRegisterBit("SI_CONTROL_MODE", 4) ? "DALI 1 + DALI 2" : "DALI 2 Only";
            SetTextBoxValue("SI1_CONTROL_MODE", controlModeString1);
        }

        private void UpdateLuxSensorsTab(bool ignoreLocked)
        {
            UpdateLuxSensorLabels();

            for (byte i = 0; i < noOfLux; i++)
            {
                UpdateComboBox(string.Format("LUX_SENSOR_TYPE_{0}", i), ignoreLocked, 0);

                UpdateCheckBox(string.Format("LUX_SENSOR_ENABLE_{0}", i), "LUX_SENSOR_ENABLE", i, ignoreLocked);

                UpdateTextBox(string.Format("LUX_SENSOR_MIN_{0}", i), ignoreLocked);
                UpdateTextBox(string.Format("LUX_SENSOR_MAX_{0}", i), ignoreLocked);

                // The live reading is passed true for ignoreLocked, whatever the caller's flag.
                UpdateTextBox(string.Format("LUX_SENSOR_READ_{0}", i), true);

                SetTextBoxValue(string.Format("LUX_INPUT_VALUE_{0}", i), GetSIInputString(i));
            }
        }

        private string GetSIInputString(int inputIndex)
        {
            // Returns an empty string while the sensor type is unknown. Otherwise the type id
            // indexes LUX_SENSOR_UNITS. An "mA" unit shows the current register, any other unit
            // the voltage register, e.g. "12  mA".
            if (registers[string.Format("LUX_SENSOR_TYPE_{0}", inputIndex)].value != null)
            {
                int id = Convert.ToInt32(registers[string.Format("LUX_SENSOR_TYPE_{0}", inputIndex)].value);
                String unitString = LUX_SENSOR_UNITS[id];

                string valueString = unitString.Equals("mA")
                    ? registers[string.Format("LUX_SENSOR_CURRENT_{0}", inputIndex)].value.ToString()
                    : registers[string.Format("LUX_SENSOR_VOLTAGE_{0}", inputIndex)].value.ToString();

                return valueString + "  " + unitString;
            }
            return "";
        }

        private void UpdatePirSensorLabels(LightingMode lightingMode)
        {
            if (lightingMode == LightingMode.LLC)
            {
                FindControl<Label>("PIR_LABEL_1").Text = "DI3";
                FindControl<Label>("PIR_LABEL_2").Text = "DI4";
            }
            else
            {
                FindControl<Label>("PIR_LABEL_1").Text = "SI1";
                FindControl<Label>("PIR_LABEL_2").Text = "SI2";
            }
        }

        private void UpdateLuxSensorLabels()
        {
            // A null dipswitch leaves both labels as they were.
            if (registers["LUX_DIPSWITCH"].value != null)
            {
                uint dip = Convert.ToUInt32(registers["LUX_DIPSWITCH"].value);

                if (GetLightingMode(dip) == LightingMode.LLC)
                {
                    FindControl<Label>("LUX_INPUT_NAME_0").Text = "S1";
                    FindControl<Label>("LUX_INPUT_NAME_1").Text = "S2";
                }
                else
                {
                    FindControl<Label>("LUX_INPUT_NAME_0").Text = "-";
                    FindControl<Label>("LUX_INPUT_NAME_1").Text = "-";
                }
            }
        }

        private void UpdatePirTypeComboBox(string sharedName, bool ignoreLocked)
        {
            UpdatePirTypeComboBox(sharedName, sharedName, ignoreLocked);
        }

        private void UpdatePirTypeComboBox(string comboBoxName, string registerName, bool ignoreLocked)
        {
            Reg reg = registers[registerName];

            if (reg.value != null)
            {
                // Unlike the float textboxes, this needs status Ok, so any status other than Ok is
                // skipped unless ignoreLocked.
                if (ignoreLocked || reg.status == RegisterStatus.Ok)
                {
                    // The register byte is mapped to a combobox index by its position in
                    // PIR_TYPE_REGISTER_VALUES.
                    SetComboBoxIndex(comboBoxName,
                        ArrayUtils.IndexOf(PIR_TYPE_REGISTER_VALUES, Convert.ToByte(reg.value)));
                }
            }
        }

        /// <summary>
        /// Recurses down the control tree and sets Enabled only on controls with no children, so
        /// containers keep their own Enabled state.
        /// </summary>
        private void SetControlsEnable(Control control, bool enabledValue)
        {
            if (control.Controls.Count == 0)
                control.Enabled = enabledValue;
            else
                foreach (Control ctrl in control.Controls)
                    SetControlsEnable(ctrl, enabledValue);
        }

        #endregion

    }
}
