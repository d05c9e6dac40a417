/*
 * Fills the controls of one settings page from the in-memory register dictionaries. Before filling
 * them, it reconciles the two register layouts the values can arrive in. For a module that is not
 * BACnet, values that did not come from a Modbus device are packed into bitmask registers and
 * shifted to Modbus conventions. For a BACnet module, values that did come from a Modbus device
 * are unpacked into per-input and per-output registers and shifted the other way. Every register
 * rewritten this way is stored back with status Changed, so one call both converts the data and
 * displays it. Page 0 covers the UI registers, page 1 the DO registers and watchdog, page 2 the
 * baud rate with serial or IP settings, and page 3 networking.
 */
#define DEBUG

using System;
using System.Runtime;
using System.IO.BACnet;
using System.Collections.Generic;
using MixConfigurator.Communication;
using System.Windows.Forms;
using MixConfigurator.Properties;

namespace MixConfigurator.Modules
{
    public partial class Module4U4O : Module
    {
        /// <summary>
        /// Every control this method touches must exist under the name it builds, with the type it
        /// casts to. Find(...)[0] throws IndexOutOfRangeException when no control has that name,
        /// and a wrong type leaves the as-cast null, so the following member access throws. Control
        /// names use a zero-based index (UI0...), while register keys use a one-based index
        /// (UI1_...).
        /// </summary>
        protected override void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page)
        {
            // Raised before any control is changed. Each matched case returns before the reset at
            // the end of the method.
            silentUpdate = true;

            // Find with searchAllChildren set to true also searches nested containers, so controls
            // placed inside panels or tabs are still found.
            Control.ControlCollection ctrls = GetControls().Controls;
            // The branch picks the target layout: Modbus bitmask registers when false, per-item
            // BACnet registers when true. fileLoadedFromModbusDevice then tells whether the loaded
            // values already match that layout.
            if (!isBacnetModule)
            {
                // Page numbers other than 0 to 3 match no case, change no control and fall through
                // to the reset of silentUpdate.
                switch (page)
                {
                    case 0:
                        // Values that did not come from a Modbus device arrive as one register per
                        // input, so they are packed into the three bitmask registers that the
                        // display loop below reads.
                        if (!fileLoadedFromModbusDevice)
                        {
                            // Input n sets bit n-1. For example, inputs 1 and 3 with resolution 2
                            // give UIResFlags = 0b101 = 5. UInt16 leaves room for at most 16
                            // inputs.
                            UInt16 UIResFlags = 0, inputBlockFlags = 0, digitalCommandFlags = 0;
                            for (byte i = 1; i <= noOfUI; i++)
                            {
                                // Only the value 2 sets the resolution bit; any other value leaves
                                // it clear.
                                if (Convert.ToUInt16(registers[string.Format("UI{0}_RESOLUTION", i)].value) == 2)
                                    UIResFlags |= (UInt16)(1 << (i - 1));
                                if (Convert.ToUInt16(registers[string.Format("UI{0}_BLOCK_INPUT", i)].value) == 1)
                                    inputBlockFlags |= (UInt16)(1 << (i - 1));
                                if (Convert.ToUInt16(registers[string.Format("UI{0}_COMMAND", i)].value) == 1)
                                    digitalCommandFlags |= (UInt16)(1 << (i - 1));
                            }
                            {
                                // Each packed mask replaces the register value and is marked
                                // Changed, which records that it differs from the loaded data.
                                var reg = registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"];
                                reg.value = UIResFlags;                                
                                reg.status = RegisterStatus.Changed;
                                registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"] = reg;
                            }

                            {
                                var reg = registers["INPUT_BLOCKING"];
                                reg.value = inputBlockFlags;                                
                                reg.status = RegisterStatus.Changed;
                                registers["INPUT_BLOCKING"] = reg;
                            }

                            {
                                var reg = registers["DIGITAL_COMMAND"];
                                reg.value = digitalCommandFlags;                                
                                reg.status = RegisterStatus.Changed;
                                registers["DIGITAL_COMMAND"] = reg;
                            }
                        }

                        // Per-input display loop. It runs for both data sources, and the
                        // conversion inside it runs only for values not read from a Modbus device.
                        for (byte i = 0; i < noOfUI; i++)
                        {
                            // sensorType is read before conversion. When conversion runs, it is
                            // overwritten with the Modbus value returned by
                            // ConvertBacnetUICfgToModbus.
                            UInt16 sensorType = Convert.ToUInt16(registers[string.Format("UI{0}_TEMP_CFG", i + 1)].value.ToString());
                            if (!fileLoadedFromModbusDevice)
                            {
                                var reg = registers[string.Format("UI{0}_TEMP_CFG", i + 1)];
                                sensorType = ConvertBacnetUICfgToModbus(sensorType);
                                reg.value = sensorType;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("UI{0}_TEMP_CFG", i + 1)] = reg;

                                reg = registers[string.Format("UI{0}_INPUT_MODE", i + 1)];
                                UInt16 cfg = Convert.ToUInt16(reg.value.ToString());
                                // The input mode is one lower in the Modbus layout than in the
                                // BACnet layout. The BACnet branch undoes this with cfg++ and uses
                                // mode - 1 as a combo index.
                                cfg--;
                                reg.value = cfg;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("UI{0}_INPUT_MODE", i + 1)] = reg;
                            }

                            // Only the low seven bits of the sensor config are used as the lookup
                            // key, so 0x83 and 0x03 both look up key 3. Keys missing from the
                            // table show the unknown-sensor text.
                            int keyCode = Convert.ToUInt16(registers[string.Format("UI{0}_TEMP_CFG", i + 1)].value.ToString()) & 0x7F;
                            (ctrls.Find(string.Format("UI{0}CfgLbl", i), true)[0] as Label).Text =
                                (UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(keyCode) ?
                                    UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[keyCode] :
                                    UIConfig.SensorTypes.UnknownSensor);
                            
                            // The unit entry for this input is updated here because the
                            // temperature, setpoint and hysteresis labels below all read it.
                            universalInputTemperatureUnits[i] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(keyCode, universalInputTemperatureUnits[i]);

                            (ctrls.Find(string.Format("UI{0}Temperature", i), true)[0] as Label).Text = string.Format("{0} {1}", (short)(registers[string.Format("UI{0}_TEMP", i)].value ?? (short)0) / 10d, universalInputTemperatureUnits[i]);
                            
                            // In this layout the mode value is passed to setCombo as it stands,
                            // already lowered by one on the converted path.
                            setCombo(ctrls.Find(string.Format("UI{0}_CFG", i), true)[0] as ComboBox, Convert.ToUInt16(registers[string.Format("UI{0}_INPUT_MODE", i + 1)].value));

                            (ctrls.Find(string.Format("UI{0}Block", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["INPUT_BLOCKING"].value.ToString()) & (1 << (i)));
                            (ctrls.Find(string.Format("UI{0}Flag", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["DIGITAL_COMMAND"].value.ToString()) & (1 << (i)));

                            (ctrls.Find(string.Format("UI{0}_TIME", i), true)[0] as TextBox).Text = registers[string.Format("UI{0}_TIME", i + 1)].value.ToString();

                            // Setpoints read from a Modbus device are in tenths, while other
                            // values are used as they stand. For example, 225 from the device
                            // shows as 22.5. Both paths are formatted with one decimal.
                            var f = Convert.ToSingle(registers[string.Format("UI{0}_SETPOINT", i + 1)].value);
                            if (fileLoadedFromModbusDevice)
                                f /= 10;
                            (ctrls.Find(string.Format("UI{0}Setpoint", i), true)[0] as TextBox).Text = f.ToString("0.0");
                            (ctrls.Find(string.Format("UniversalInput{0}Setpoint", i), true)[0] as Label).Text = universalInputTemperatureUnits[i];

                            // Hysteresis follows the same scaling rule as the setpoint: divided by
                            // ten only for values read from a Modbus device.
                            f = Convert.ToSingle(registers[string.Format("UI{0}_HYSTERESIS", i + 1)].value);
                            if (fileLoadedFromModbusDevice)
                                f /= 10;

                            (ctrls.Find(string.Format("UI{0}Hysteresis", i), true)[0] as TextBox).Text = f.ToString("0.0");
                            (ctrls.Find(string.Format("UniversalInput{0}Difference", i), true)[0] as Label).Text = universalInputTemperatureUnits[i];

                            (ctrls.Find(string.Format("UI{0}Filter", i), true)[0] as TextBox).Text = registers[string.Format("UI{0}_FILTER_CFG", i + 1)].value.ToString();

                            // A set bit i in the resolution mask selects the 16 radio button and a
                            // clear bit selects the 12 one. Both buttons are set explicitly so
                            // that exactly one stays checked.
                            if (Convert.ToBoolean(Convert.ToUInt16(registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")].value.ToString()) & (1 << (i))))
                            {
                                (ctrls.Find(string.Format("UI{0}Resolution12", i), true)[0] as RadioButton).Checked = false;
                                (ctrls.Find(string.Format("UI{0}Resolution16", i), true)[0] as RadioButton).Checked = true;
                            }
                            else
                            {
                                (ctrls.Find(string.Format("UI{0}Resolution12", i), true)[0] as RadioButton).Checked = true;
                                (ctrls.Find(string.Format("UI{0}Resolution16", i), true)[0] as RadioButton).Checked = false;
                            }
                        }
                        // Only special registers with a non-null value are shown. Each key must
                        // name an existing control, and the value is written only when that
                        // control is a TextBox.
                        List<string> list = new List<string>(specialRegisters.Keys);
                        foreach (string key in list)
                        {
                            if (specialRegisters[key].value != null)
                            {
                                if (ctrls.Find(key, true)[0] is TextBox)
                                    (ctrls.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                            }
                        }
                        // Returning here skips the reset of silentUpdate at the end of the method.
                        return;

                    case 1:
                        // Same packing as page 0, applied to the output states and to the power-up
                        // states.
                        if (!fileLoadedFromModbusDevice)
                        {
                            UInt16 digitalBank = 0, digitalDefBank = 0;
                            // Output n sets bit n-1. For example, DO2 = 1 and DO4 = 1 give 0b1010
                            // = 10.
                            for (byte i = 1; i <= noOfDO; i++)
                            {
                                // Only the value 1 sets a bit; any other value counts as off.
                                if (Convert.ToUInt16(registers[string.Format("DO{0}", i)].value) == 1)
                                    digitalBank |= (UInt16)(1 << (i - 1));
                                if (Convert.ToUInt16(registers[string.Format("DO{0}_DEFAULT", i)].value) == 1)
                                    digitalDefBank |= (UInt16)(1 << (i - 1));
                            }
                            {
                                var reg = registers["DIGITAL_OUTPUT"];
                                reg.value = digitalBank;                                
                                reg.status = RegisterStatus.Changed;
                                registers["DIGITAL_OUTPUT"] = reg;
                            }

                            {
                                var reg = registers["DIGITAL_OUTPUT_STATEONPOWERUP"];
                                reg.value = digitalDefBank;                                
                                reg.status = RegisterStatus.Changed;
                                registers["DIGITAL_OUTPUT_STATEONPOWERUP"] = reg;
                            }
                        }

                        // Each output checkbox i shows bit i of the packed state mask and bit i of
                        // the power-up mask.
                        for (byte i = 0; i < noOfDO; i++)
                        {
                            (ctrls.Find(string.Format("DO{0}State", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["DIGITAL_OUTPUT"].value.ToString()) & (1 << (i)));
                            (ctrls.Find(string.Format("DO{0}DefState", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value.ToString()) & (1 << (i)));
                        }
                        (ctrls.Find(string.Format("watchdog"), true)[0] as TextBox).Text = Convert.ToUInt16(registers["WATCHDOG_TIME_CFG"].value).ToString();
                        // Returns without clearing silentUpdate, like the other cases.
                        return;

                    case 2:
                        // Serial settings are editable and filled from registers only when the
                        // values came from a Modbus device. Otherwise the controls are disabled
                        // and get fixed texts.
                        if (fileLoadedFromModbusDevice)
                        {
                            (ctrls.Find(string.Format("stopbits"), true)[0] as ComboBox).Enabled = true;
                            (ctrls.Find(string.Format("databits"), true)[0] as ComboBox).Enabled = true;
                            (ctrls.Find(string.Format("parity"), true)[0] as ComboBox).Enabled = true;
                            (ctrls.Find(string.Format("response"), true)[0] as TextBox).Enabled = true;

                            (ctrls.Find(string.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = (Convert.ToUInt16(registers[string.Format("STOP_BITS")].value.ToString()) & 0xFF) - 1;
                            (ctrls.Find(string.Format("databits"), true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers[string.Format("DATA_BITS")].value.ToString()) - 7;
                            (ctrls.Find(string.Format("parity"), true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers[string.Format("PARITY_BITS")].value.ToString());
                            (ctrls.Find(string.Format("response"), true)[0] as TextBox).Text = registers[string.Format("RESPONSE_DELAY")].value.ToString();

                            // The 32-bit ID is HI shifted left by 16 plus LO. For example, HI = 1
                            // and LO = 2 give 65538.
                            uint BacnetId = (((UInt32)(Convert.ToUInt16(registers[string.Format("BACNET_DEVICE_ID_HI")].value))) << 16) + Convert.ToUInt16(registers[string.Format("BACNET_DEVICE_ID_LO")].value);
                            // When both halves are 0xFFFF, the ID is derived from ADDR_DIP_SWITCH
                            // plus a base instead. The base is 826128 for a BACnet slave that is
                            // not IP, 826126 for an IP BACnet slave, and 826000 otherwise. For
                            // example, switch address 5 on a non-slave module gives 826005.
                            if (BacnetId == UInt32.MaxValue)
                            {
                                // This expression reaches the 826126 base only when the module is
                                // both a slave and an IP module.
                                if (isBacNetSlave && !isIpModule)
                                    (ctrls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = (826128 + (Convert.ToUInt16(registers[string.Format("ADDR_DIP_SWITCH")].value.ToString()))).ToString();
                                else
                                    (ctrls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = ((isBacNetSlave ? 826126 : 826000) + (Convert.ToUInt16(registers[string.Format("ADDR_DIP_SWITCH")].value.ToString()))).ToString();
                            }
                            else
                                (ctrls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = BacnetId.ToString();
                        }
                        else
                        {
                            (ctrls.Find(string.Format("stopbits"), true)[0] as ComboBox).Enabled = false;
                            (ctrls.Find(string.Format("databits"), true)[0] as ComboBox).Enabled = false;
                            (ctrls.Find(string.Format("parity"), true)[0] as ComboBox).Enabled = false;
                            (ctrls.Find(string.Format("response"), true)[0] as TextBox).Enabled = false;
                            (ctrls.Find(string.Format("stopbits"), true)[0] as ComboBox).Text = "1";
                            (ctrls.Find(string.Format("databits"), true)[0] as ComboBox).Text = "8";
                            (ctrls.Find(string.Format("parity"), true)[0] as ComboBox).Text = "None";
                            (ctrls.Find(string.Format("response"), true)[0] as TextBox).Text = "0";
                            (ctrls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = "826000";
                        }
                        // The Modbus layout holds the baud rate divided by ten, so values not read
                        // from a Modbus device are divided by ten and stored back; 19200 becomes
                        // 1920. Integer division drops any remainder. The BACnet branch multiplies
                        // by ten.
                        var bps = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                        if (!fileLoadedFromModbusDevice)
                        {
                            bps = bps / 10;
                            var reg = registers["USER_BAUDRATE"];
                            reg.value = bps;                            
                            reg.status = RegisterStatus.Changed;
                            registers["USER_BAUDRATE"] = reg;
                        }
                        (ctrls.Find(string.Format("baudrate"), true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                        // The baud text box shows the stored register, which is already converted
                        // on the non-device path.
                        return;

                    case 3:
                    #region networking
                        // Only IP modules fill the networking controls. For other modules this
                        // page changes nothing.
                        if (isIpModule)
                        {
                            // Special registers whose keys start with UCI or ACI are excluded, and
                            // so are those with a null value. Each remaining key must name an
                            // existing control.
                            foreach (var item in specialRegisters.Keys)
                            {
                                if (specialRegisters[item].value != null && !item.StartsWith("UCI") && !item.StartsWith("ACI"))
                                {
                                    
                                    // A TextBox receives the value text. A CheckBox is checked
                                    // only when the value text equals the string SwitchOnValue
                                    // returns for that key.
                                    if (ctrls.Find(item, true)[0] is TextBox)
                                    {
                                        (ctrls.Find(item, true)[0] as TextBox).Text = specialRegisters[item].value.ToString();
                                    }
                                    else if (ctrls.Find(item, true)[0] is CheckBox)
                                    {
                                        (ctrls.Find(item, true)[0] as CheckBox).Checked = specialRegisters[item].value.ToString().Equals(SwitchOnValue(item)) ? true : false;
                                    }

                                }
                            }
                            // When the values did not come from a Modbus device, the MP, CT and RT
                            // text boxes get the fixed values 502, 1000 and 1000. These are
                            // written after the loop, so they replace any special-register values
                            // shown there.
                            if (!fileLoadedFromModbusDevice)
                            {
                                if (ctrls.Find("MP", true)[0] is TextBox)
                                    (ctrls.Find("MP", true)[0] as TextBox).Text = 502.ToString();
                                if (ctrls.Find("CT", true)[0] is TextBox)
                                    (ctrls.Find("CT", true)[0] as TextBox).Text = 1000.ToString();
                                if (ctrls.Find("RT", true)[0] is TextBox)
                                    (ctrls.Find("RT", true)[0] as TextBox).Text = 1000.ToString();
                            }
                        }
                    #endregion
                        // Ends the networking page, which is also the last page in the Modbus
                        // layout.
                        return;
                }
            }
            else
            {
                switch (page)
                {
                    case 0:
                        // Per-input loop for the BACnet layout. When the values came from a Modbus
                        // device, it first unpacks the bitmask registers into per-input registers.
                        for (byte i = 0; i < noOfUI; i++)
                        {
                            UInt16 sensorType = Convert.ToUInt16(registers[string.Format("UI{0}_TEMP_CFG", i + 1)].value.ToString());
                            if (fileLoadedFromModbusDevice)
                            {
                                var reg = registers[string.Format("UI{0}_TEMP_CFG", i + 1)];
                                sensorType = ConvertModbusUICfgToBacnet(sensorType);
                                reg.value = sensorType;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("UI{0}_TEMP_CFG", i + 1)] = reg;

                                reg = registers[string.Format("UI{0}_BLOCK_INPUT", i + 1)];
                                // Bit i of INPUT_BLOCKING becomes 1 or 0 in UI(i+1)_BLOCK_INPUT.
                                // For example, a mask of 5 gives 1 for i = 0 and i = 2, and 0 for
                                // i = 1.
                                reg.value = ((Int32)registers["INPUT_BLOCKING"].value & (1 << (i))) == (1 << (i)) ? 1 : 0;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("UI{0}_BLOCK_INPUT", i + 1)] = reg;

                                reg = registers[string.Format("UI{0}_COMMAND", i + 1)];
                                // DIGITAL_COMMAND is unpacked bit by bit in the same way into
                                // UI(i+1)_COMMAND.
                                reg.value = ((Int32)registers["DIGITAL_COMMAND"].value & (1 << (i))) == (1 << (i)) ? 1 : 0;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("UI{0}_COMMAND", i + 1)] = reg;

                                reg = registers[string.Format("UI{0}_INPUT_MODE", i + 1)];
                                UInt16 cfg = Convert.ToUInt16(reg.value.ToString());
                                cfg++;
                                reg.value = cfg;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("UI{0}_INPUT_MODE", i + 1)] = reg;
                            }

                            (ctrls.Find(string.Format("UI{0}Block", i), true)[0] as CheckBox).Checked = registers[string.Format("UI{0}_BLOCK_INPUT", i + 1)].value.ToString().Equals("1") ? true : false;
                            (ctrls.Find(string.Format("UI{0}Flag", i), true)[0] as CheckBox).Checked = registers[string.Format("UI{0}_COMMAND", i + 1)].value.ToString().Equals("1") ? true : false;

                            (ctrls.Find(string.Format("UI{0}CfgLbl", i), true)[0] as Label).Text = 
                                (UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames.ContainsKey(sensorType) ?
                                    UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames[sensorType] :
                                    UIConfig.SensorTypes.UnknownSensor);

                            // The unit entry is refreshed before the temperature, setpoint and
                            // hysteresis labels below read it.
                            universalInputTemperatureUnits[i] = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromRegisterValue(sensorType, universalInputTemperatureUnits[i]);

                            (ctrls.Find(string.Format("UI{0}Temperature", i), true)[0] as Label).Text = "0 " + universalInputTemperatureUnits[i];
                            (ctrls.Find(string.Format("UI{0}Filter", i), true)[0] as TextBox).Text = registers[string.Format("UI{0}_FILTER_CFG", (i + 1))].value.ToString();
                            (ctrls.Find(string.Format("UI{0}_CFG", i), true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers[string.Format("UI{0}_INPUT_MODE", i + 1)].value.ToString()) - 1;
                            (ctrls.Find(string.Format("UI{0}_TIME", i), true)[0] as TextBox).Text = registers[string.Format("UI{0}_TIME", i + 1)].value.ToString();

                            // Scaling matches the Modbus branch: setpoint and hysteresis from a
                            // Modbus device are in tenths and are divided by ten; other values are
                            // used as they stand.
                            var f = Convert.ToSingle(registers[string.Format("UI{0}_SETPOINT", i + 1)].value);
                            if (fileLoadedFromModbusDevice)
                                f /= 10;
                            (ctrls.Find(string.Format("UI{0}Setpoint", i), true)[0] as TextBox).Text = f.ToString("0.0");
                            (ctrls.Find(string.Format("UniversalInput{0}Setpoint", i), true)[0] as Label).Text = universalInputTemperatureUnits[i];

                            f = Convert.ToSingle(registers[string.Format("UI{0}_HYSTERESIS", i + 1)].value);
                            if (fileLoadedFromModbusDevice)
                                f /= 10;

                            (ctrls.Find(string.Format("UI{0}Hysteresis", i), true)[0] as TextBox).Text = f.ToString("0.0");
                            (ctrls.Find(string.Format("UniversalInput{0}Difference", i), true)[0] as Label).Text = universalInputTemperatureUnits[i];

                            // The UCI text box for this input is filled only for values that did
                            // not come from a Modbus device, formatted with one decimal.
                            if (!fileLoadedFromModbusDevice)
                            {
                                var reg = registers[string.Format("UCI{0}", (i + 1))];
                                float temp = Convert.ToSingle(reg.value);
                                (ctrls.Find(string.Format("UCI{0}", (i + 1)), true)[0] as TextBox).Text = temp.ToString("0.0");
                            }

                            // When the values came from a Modbus device, bit i of
                            // UNIVERSAL_INPUT_RESOLUTION_FLAG becomes resolution 2 if set or 1 if
                            // clear. The radio buttons then follow that stored value.
                            if (fileLoadedFromModbusDevice)
                            {
                                var reg = registers[string.Format("UI{0}_RESOLUTION", (i + 1))];
                                reg.value = ((Int32)registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value & (1 << (i))) == (1 << (i)) ? 2 : 1;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("UI{0}_RESOLUTION", (i + 1))] = reg;

                                // On this path only "2" selects the 16 button, which matches the 2
                                // or 1 just written.
                                if (registers[string.Format("UI{0}_RESOLUTION", (i + 1))].value.ToString().Equals("2"))
                                {
                                    (ctrls.Find(string.Format("UI{0}Resolution12", i), true)[0] as RadioButton).Checked = false;
                                    (ctrls.Find(string.Format("UI{0}Resolution16", i), true)[0] as RadioButton).Checked = true;
                                }
                                else
                                {
                                    (ctrls.Find(string.Format("UI{0}Resolution12", i), true)[0] as RadioButton).Checked = true;
                                    (ctrls.Find(string.Format("UI{0}Resolution16", i), true)[0] as RadioButton).Checked = false;
                                }
                            }
                            else
                            {
                                // On the file path only "1" selects the 12 button; any other
                                // stored value selects the 16 one.
                                if (registers[string.Format("UI{0}_RESOLUTION", (i + 1))].value.ToString() == "1")
                                {
                                    (ctrls.Find(string.Format("UI{0}Resolution12", i), true)[0] as RadioButton).Checked = true;
                                    (ctrls.Find(string.Format("UI{0}Resolution16", i), true)[0] as RadioButton).Checked = false;
                                }
                                else
                                {
                                    (ctrls.Find(string.Format("UI{0}Resolution12", i), true)[0] as RadioButton).Checked = false;
                                    (ctrls.Find(string.Format("UI{0}Resolution16", i), true)[0] as RadioButton).Checked = true;
                                }
                            }
                        }
                        // Returns without clearing silentUpdate, as the other cases do.
                        return;

                    case 1:
                        // Per-output loop. Values from a Modbus device are first unpacked from the
                        // two output masks into DOn and DOn_DEFAULT registers.
                        for (byte i = 0; i < noOfDO; i++)
                        {
                            if (fileLoadedFromModbusDevice)
                            {
                                var reg = registers[string.Format("DO{0}", (i + 1))];
                                // Bit i of DIGITAL_OUTPUT becomes 1 or 0 in DO(i+1). For example,
                                // a mask of 10 gives 1 for DO2 and DO4 and 0 for DO1 and DO3.
                                reg.value = ((Int32)registers["DIGITAL_OUTPUT"].value & (1 << (i))) == (1 << (i)) ? 1 : 0;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("DO{0}", (i + 1))] = reg;

                                reg = registers[string.Format("DO{0}_DEFAULT", (i + 1))];
                                // Power-up states are unpacked from DIGITAL_OUTPUT_STATEONPOWERUP
                                // in the same way.
                                reg.value = ((Int32)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value & (1 << (i))) == (1 << (i)) ? 1 : 0;
                                reg.status = RegisterStatus.Changed;
                                registers[string.Format("DO{0}_DEFAULT", (i + 1))] = reg;
                            }

                            (ctrls.Find(string.Format("DO{0}State", i), true)[0] as CheckBox).Checked = !registers[string.Format("DO{0}", i + 1)].value.ToString().Equals("0");
                            (ctrls.Find(string.Format("DO{0}DefState", i), true)[0] as CheckBox).Checked = !registers[string.Format("DO{0}_DEFAULT", i + 1)].value.ToString().Equals("0");
                        }
                        (ctrls.Find(string.Format("watchdog"), true)[0] as TextBox).Text = registers[string.Format("WATCHDOG_TIME_CFG")].value.ToString();
                        // Returns after showing the watchdog register text as it stands.
                        return;

                    // In this layout page 2 holds the baud rate and, on IP modules, the address
                    // settings.
                    case 2:
                        // The BACnet layout holds the full baud rate, so values from a Modbus
                        // device are multiplied by ten and stored back; 1920 becomes 19200.
                        var bau = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                        if (fileLoadedFromModbusDevice)
                        {
                            bau = bau * 10;
                            var reg = registers["USER_BAUDRATE"];
                            reg.value = bau;
                            reg.status = RegisterStatus.Changed;
                            registers["USER_BAUDRATE"] = reg;
                        }
                        (ctrls.Find(string.Format("USER_BAUDRATE"), true)[0] as TextBox).Text = bau.ToString();
                        // IP modules copy five values from bacnetSpecialRegisters into
                        // same-purpose registers under different keys: SN to MASK, GW to GATEWAY,
                        // HP to HTTP_PORT and BP to UDP_PORT, with IP keeping its key. All five
                        // keys must exist in both dictionaries.
                        if (isIpModule)
                        {
                            Reg reg = registers["IP"];
                            // Values are stored as strings and marked Changed, whatever type the
                            // source entry holds.
                            reg.value = bacnetSpecialRegisters["IP"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["IP"] = reg;

                            reg = registers["MASK"];
                            reg.value = bacnetSpecialRegisters["SN"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["MASK"] = reg;

                            reg = registers["GATEWAY"];
                            reg.value = bacnetSpecialRegisters["GW"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["GATEWAY"] = reg;

                            reg = registers["HTTP_PORT"];
                            reg.value = bacnetSpecialRegisters["HP"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["HTTP_PORT"] = reg;

                            reg = registers["UDP_PORT"];
                            reg.value = bacnetSpecialRegisters["BP"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["UDP_PORT"] = reg;

                            (ctrls.Find("IP", true)[0] as TextBox).Text = bacnetSpecialRegisters["IP"].value.ToString();
                            (ctrls.Find("MASK", true)[0] as TextBox).Text = bacnetSpecialRegisters["SN"].value.ToString();
                            (ctrls.Find("GATEWAY", true)[0] as TextBox).Text = bacnetSpecialRegisters["GW"].value.ToString();
                            (ctrls.Find("HTTP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["HP"].value.ToString();
                            (ctrls.Find("UDP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["BP"].value.ToString();
                        }
                        // There is no page 3 in this layout, so page 3 matches no case here and
                        // reaches the reset below.
                        return;
                }
            }
            // Reached only when page matches no case in the branch taken, because every matched
            // case returns first.
            silentUpdate = false;
        }
    }
}
