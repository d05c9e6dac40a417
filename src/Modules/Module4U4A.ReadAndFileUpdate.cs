/*
 * Moves the 4U-X module's settings between Windows Forms controls and its named register
 * dictionaries. readControls copies text boxes, check boxes, radio buttons and combo boxes into
 * registers. updateControlsWithDataFromFile works the other way, one page at a time. Controls are
 * found by name anywhere under GetControls(); control names count from 0 and register names count
 * from 1. Packed flags hold one bit per input or output, with bit 0 for the first. Modbus mode
 * converts file data and BACnet mode converts device data, using steps that undo each other, and
 * each rewritten register is marked Changed.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// <para>Code specific to the 4U-X module that is not related to the GUI. See Module.cs for more details.</para>
    /// <para>This module can act both as a "Modbus Slave" on RS485 and a "BACnet Master/Slave" on IP or MS/TP. The "Modbus" register map is the same as the "BACnet described values/files", but we use both names to make it easier to map the two (so that we can transfer data between BACnet and Modbus)</para> 
    /// </summary>
    public partial class Module4U4A : Module
    {
        /// <summary>
        /// <para>Specified code to read settings from GUI controls (TextBoxes, CheckBoxes etc.) and save them as Registers in the registers.</para>
        /// </summary>
        protected override void readControls()
        {
            // Only the Modbus layout is read; for a BACnet module this method copies nothing from
            // the controls.
            if (!isBacnetModule)
            {
                //always runs in a UI thread because it is called from the GUI.
                #region Batch
                Control.ControlCollection controls = GetControls().Controls;

                //Parse UI and AO values one by one.
                ushort UNIVERSAL_INPUT_RESOLUTION_FLAG = 0;
                byte i;
                for (i = 0; i < noOfUI; i++)
                {
                    // Register names count from 1 and control names from 0, so control UI0Filter
                    // feeds register UI1_FILTER_CFG.
                    Reg reg = registers[string.Format("UI{0}_FILTER_CFG", i + 1)];
                    ushort filter = 0;
                    // TryParse leaves filter at 0 for empty, non-numeric, negative or above-65535
                    // text, so such input is stored as 0 rather than rejected. Find(...)[0] needs
                    // the named control to exist, because indexing an empty result throws.
                    ushort.TryParse(((TextBox)controls.Find(string.Format("UI{0}Filter", i), searchAllChildren: true)[0]).Text, out filter);
                    reg.value = filter;
                    // The modified Reg is stored back under the same key so the dictionary holds
                    // the new value.
                    registers[string.Format("UI{0}_FILTER_CFG", i + 1)] = reg;
                    if (((RadioButton)controls.Find(string.Format("UI{0}Resolution16", i), searchAllChildren: true)[0]).Checked)
                    {
                        // Bit i goes with control index i, so input UI1 in register terms is bit
                        // 0.
                        UNIVERSAL_INPUT_RESOLUTION_FLAG |= (ushort)(1 << i);
                    }
                }

                // string.Format with no arguments returns the text unchanged, so this is a plain
                // key lookup.
                Reg ui_reg = registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")];
                ui_reg.value = UNIVERSAL_INPUT_RESOLUTION_FLAG;
                registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")] = ui_reg;

                // Two masks, each using bit j for output j. One follows the AO State check box and
                // the other follows the power-up state check box.
                ushort ANALOG_OUTPUT_FLAG = 0;
                ushort ANALOG_OUTPUT_ON_POWERUP_FLAG = 0;
                byte j;
                for (j = 0; j < noOfAO; j++)
                {
                    if (((CheckBox)controls.Find(string.Format("AO{0}State", j), searchAllChildren: true)[0]).Checked)
                    {
                        // The State bit depends only on the check box, not on whether the value
                        // text is above zero.
                        ANALOG_OUTPUT_FLAG |= (ushort)(1 << j);
                    }
                    Reg ao_reg = registers[string.Format("AO{0}_VALUE", j + 1)];
                    ushort value = 0;
                    // As with the filters, text that fails to parse is stored as 0.
                    ushort.TryParse(((TextBox)controls.Find(string.Format("AO{0}Value", j), searchAllChildren: true)[0]).Text, out value);
                    ao_reg.value = value;
                    registers[string.Format("AO{0}_VALUE", j + 1)] = ao_reg;
                    if (((CheckBox)controls.Find(string.Format("AO{0}DefState", j), searchAllChildren: true)[0]).Checked)
                    {
                        ANALOG_OUTPUT_ON_POWERUP_FLAG |= (ushort)(1 << j);
                    }
                    ao_reg = registers[string.Format("AO{0}_VALUE_ONPOWERUP", j + 1)];
                    value = 0;
                    // The power-up value is parsed the same way from the AO DefValue box into
                    // AO(j+1)_VALUE_ONPOWERUP.
                    ushort.TryParse(((TextBox)controls.Find(string.Format("AO{0}DefValue", j), searchAllChildren: true)[0]).Text, out value);
                    ao_reg.value = value;
                    registers[string.Format("AO{0}_VALUE_ONPOWERUP", j + 1)] = ao_reg;
                }

                // The flags are written only after the loop, once every output has added its bit.
                Reg reg2 = registers[string.Format("ANALOG_OUTPUT_FLAG")];
                reg2.value = ANALOG_OUTPUT_FLAG;
                registers[string.Format("ANALOG_OUTPUT_FLAG")] = reg2;
                reg2 = registers[string.Format("ANALOG_OUTPUT_FLAG_STATEONPOWERUP")];
                reg2.value = ANALOG_OUTPUT_ON_POWERUP_FLAG;
                registers[string.Format("ANALOG_OUTPUT_FLAG_STATEONPOWERUP")] = reg2;
                reg2 = registers[string.Format("USER_BAUDRATE")];
                ushort br = 0;
                // The baud rate text is stored as typed within the ushort range. A rate above
                // 65535 fails to parse and is stored as 0.
                ushort.TryParse(((TextBox)controls.Find(string.Format("baudrate"), searchAllChildren: true)[0]).Text, out br);
                reg2.value = br;
                registers[string.Format("USER_BAUDRATE")] = reg2;
                reg2 = registers[string.Format("STOP_BITS")];
                // Stop bits are the combo index plus one, so index 0 stores 1 and index 1 stores
                // 2. This count sits in the low byte.
                reg2.value = (ushort)(((ComboBox)controls.Find("stopbits", searchAllChildren: true)[0]).SelectedIndex + 1);
                if (isIpModule && ((CheckBox)controls.Find("RS485_BIASING", searchAllChildren: true)[0]).Checked)
                {
                    // On IP modules bit 8 of the same register carries RS485 biasing, so 2 stop
                    // bits with biasing store 0x0102. The update path masks this bit off with
                    // 0xFF.
                    reg2.value = (ushort)reg2.value | (1<<8);
                }
                registers[string.Format("STOP_BITS")] = reg2;
                reg2 = registers[string.Format("DATA_BITS")];
                // Data bits are the combo index plus 7, so index 1 stores 8. Page 2 of the update
                // subtracts 7 to get the index back.
                reg2.value = ((ComboBox)controls.Find(string.Format("databits"), searchAllChildren: true)[0]).SelectedIndex + 7;
                registers[string.Format("DATA_BITS")] = reg2;
                reg2 = registers[string.Format("PARITY_BITS")];
                // Parity is stored as the raw combo index with no offset.
                reg2.value = ((ComboBox)controls.Find(string.Format("parity"), searchAllChildren: true)[0]).SelectedIndex;
                registers[string.Format("PARITY_BITS")] = reg2;
                reg2 = registers[string.Format("RESPONSE_DELAY")];
                ushort responsedelay = 0;
                ushort.TryParse(((TextBox)controls.Find(string.Format("response"), searchAllChildren: true)[0]).Text, out responsedelay);
                reg2.value = responsedelay;
                registers[string.Format("RESPONSE_DELAY")] = reg2;
                // The shared watchdog box goes to WATCHDOG-AO and uses the same parse rule, where
                // failure gives 0.
                reg2 = registers[string.Format("WATCHDOG-AO")];
                ushort watchdog = 0;
                ushort.TryParse(((TextBox)controls.Find(string.Format("watchdog"), searchAllChildren: true)[0]).Text, out watchdog);
                reg2.value = watchdog;
                registers[string.Format("WATCHDOG-AO")] = reg2;
                #endregion
            }
        }

        /// <summary>
        /// <para>Specified code to update the GUI controls (TextBoxes, CheckBoxes etc.) using the current registers.</para>
        /// </summary>
        /// <param name="fileLoadedFromModbusDevice">Boolean that specifies whether the updated was done after reading data from a file (or the default data included in the tool), or whether it was done after reading data from a device.</param>
        /// <param name="page">Linearized index of the register subrange. Used to decide which update code to execute. (eg. 32-65 could mean that we are updating the AO13-24 section)</param>
        protected override void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page)
        {
            // Raised before any control is written and kept while the page is filled in.
            silentUpdate = true;
            Control.ControlCollection controls = GetControls().Controls;

            // Modbus modules use pages 0 to 3 below. BACnet modules take the else branch, which
            // has cases only for pages 0 to 2.
            if (!isBacnetModule)
            {
                #region Modbus
                // Page 0 covers universal inputs, 1 analog outputs, 2 serial settings and device
                // ID, and 3 IP special registers. Any other page changes nothing.
                switch (page)
                {
                    case 0:
                        // False means file or default data, which has no packed resolution flag.
                        // The flag is rebuilt from the per-input UIx_RESOLUTION registers, where 2
                        // means 16-bit. With UI1 and UI3 at 2 the flag is 0b101.
                        if (!fileLoadedFromModbusDevice)
                        {
                            // This means that we are reading from a file and that we should make changes that would appear
                            // to have been made by the GUI if the values were read from an actual device (See above for this distinction).
                            ushort regValue = 0x0000;
                            for (int i = 1; i <= noOfUI; i++)
                            {
                                if (Convert.ToUInt16(registers[String.Format("UI{0}_RESOLUTION", i)].value) == 2)
                                {
                                    regValue |= (ushort)(1 << (i - 1));
                                }
                            }
                            Reg uir_reg = registers[String.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")];
                            uir_reg.value = regValue;
                            // Marking the derived flag Changed records it as modified, like an
                            // edit made in the GUI.
                            uir_reg.status = RegisterStatus.Changed;
                            registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"] = uir_reg;
                        }

                        // First update the universalInputTemperatureUnits and then call the below code which uses the new values to set the labels properly
                        for (byte i = 0; i < noOfUI; i++)
                        {
                            // Reading through ToString lets Convert handle whatever numeric type
                            // the register value holds.
                            ushort sensorType = Convert.ToUInt16(registers[String.Format("UI{0}_TEMP_CFG", i + 1)].value.ToString());
                            if (!fileLoadedFromModbusDevice)
                            {
                                Reg regi = registers[String.Format("UI{0}_TEMP_CFG", i + 1)];
                                // File data is converted in place with ConvertBacnetUICfgToModbus.
                                // The BACnet branch applies ConvertModbusUICfgToBacnet to device
                                // data.
                                sensorType = ConvertBacnetUICfgToModbus(sensorType);
                                regi.value = sensorType;
                                regi.status = RegisterStatus.Changed;
                                registers[String.Format("UI{0}_TEMP_CFG", i + 1)] = regi;
                            }
                            // Only the low seven bits pick the sensor name and unit, so 0x85 is
                            // looked up as type 5. A value not found in the table shows the
                            // unknown-sensor text.
                            int triggerSwitch = (Convert.ToUInt16(registers[String.Format("UI{0}_TEMP_CFG", i + 1)].value.ToString()) & 0b01111111);
                            //select sensor by values
                            ((Label)controls.Find(String.Format("UI{0}CfgLbl", i), searchAllChildren: true)[0]).Text = UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(triggerSwitch) ? UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[triggerSwitch] : UIConfig.SensorTypes.UnknownSensor;
                            // The helper gets the current unit and returns the new one, and the
                            // array is updated before the temperature label uses it. That label
                            // shows the register divided by 10, so 215 reads 21.5, and a null
                            // value shows 0.
                            universalInputTemperatureUnits[i] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(triggerSwitch, universalInputTemperatureUnits[i]);
                            ((Label)controls.Find(String.Format("UI{0}Temperature", i), searchAllChildren: true)[0]).Text = String.Format("{0} {1}", ((short)(registers[String.Format("UI{0}_TEMP", i)].value ?? (short)0) / 10.0), universalInputTemperatureUnits[i]);

                            ((TextBox)controls.Find(String.Format("UI{0}Filter", i), searchAllChildren: true)[0]).Text = registers[String.Format("UI{0}_FILTER_CFG", i + 1)].value.ToString();
                            // Bit i of the packed flag picks the 16-bit button. Both buttons are
                            // set explicitly so exactly one is checked.
                            if (Convert.ToBoolean(Convert.ToUInt16(registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value.ToString()) & (1 << i)))
                            {
                                ((RadioButton)controls.Find(String.Format("UI{0}Resolution12", i), searchAllChildren: true)[0]).Checked = false;
                                ((RadioButton)controls.Find(String.Format("UI{0}Resolution16", i), searchAllChildren: true)[0]).Checked = true;
                            }
                            else
                            {
                                ((RadioButton)controls.Find(String.Format("UI{0}Resolution12", i), searchAllChildren: true)[0]).Checked = true;
                                ((RadioButton)controls.Find(String.Format("UI{0}Resolution16", i), searchAllChildren: true)[0]).Checked = false;
                            }
                        }
                        // Every special register whose name matches a TextBox is copied into it,
                        // skipping null values. The loop walks a list copy of the keys. Each key
                        // must name an existing control, because Find(...)[0] throws otherwise.
                        foreach(string sreg in new List<string>(specialRegisters.Keys)){
                            if (specialRegisters[sreg].value != null)
                            {
                                if (controls.Find(sreg, searchAllChildren: true)[0] is TextBox)
                                {
                                    ((TextBox)controls.Find(sreg, searchAllChildren: true)[0]).Text = specialRegisters[sreg].value.ToString();
                                }
                            }
                        }
                        return;
                    case 1:

                        // Display names indexed by the 0-based Modbus AO type. The BACnet page 1
                        // indexes the same list with the value minus one.
                        string[] AO_Types = new string[] { "0-10V", "PWM 1Hz", "PWM 10Hz", "PWM 100Hz", "PWM 0.1Hz", "PWM 0.01Hz" };

                        // File data has no packed AO flags, so an output counts as on whenever its
                        // value is above zero. With AO1 = 0 and AO2 = 500 the flag is 0b10. The
                        // power-up flag is built the same way from the power-up values.
                        if (!fileLoadedFromModbusDevice)
                        {
                            // This means that we are reading from a file and that we should make changes that would appear
                            // to have been made by the GUI if the values were read from an actual device (See above for this distinction).
                            ushort REG_ANALOG_OUTPUT_FLAG = 0x0000;
                            ushort REG_ANALOG_OUTPUT_ON_POWERUP_FLAG = 0x0000;
                            for (int i = 1; i <= noOfAO; i++)
                            {
                                if (Convert.ToUInt16(registers[String.Format("AO{0}_VALUE", i)].value) > 0)
                                    REG_ANALOG_OUTPUT_FLAG |= (ushort)(1 << (i - 1));
                                if (Convert.ToUInt16(registers[String.Format("AO{0}_VALUE_ONPOWERUP", i)].value) > 0)
                                    REG_ANALOG_OUTPUT_ON_POWERUP_FLAG |= (ushort)(1 << (i - 1));
                            }
                            // Both rebuilt flags are marked Changed before the loop below reads
                            // them back to set the check boxes.
                            Reg flags_reg = registers["ANALOG_OUTPUT_FLAG"];
                            flags_reg.value = REG_ANALOG_OUTPUT_FLAG;
                            flags_reg.status = RegisterStatus.Changed;
                            registers["ANALOG_OUTPUT_FLAG"] = flags_reg;
                            flags_reg = registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"];
                            flags_reg.value = REG_ANALOG_OUTPUT_ON_POWERUP_FLAG;
                            flags_reg.status = RegisterStatus.Changed;
                            registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"] = flags_reg;
                        }

                        // Control index i, flag bit i and register AO(i+1) all refer to the same
                        // output.
                        for (byte i = 0; i < noOfAO; i++)
                        {
                            //Set "SET" checkbox value (AOx State)
                            ((CheckBox)controls.Find(String.Format("AO{0}State", i), searchAllChildren: true)[0]).Checked = Convert.ToBoolean((Convert.ToUInt16(registers["ANALOG_OUTPUT_FLAG"].value.ToString()) & (1 << i)));
                            ((TextBox)controls.Find(String.Format("AO{0}Value", i), searchAllChildren: true)[0]).Text = registers[String.Format("AO{0}_VALUE", i + 1)].value.ToString();
                            ((CheckBox)controls.Find(String.Format("AO{0}DefState", i), searchAllChildren: true)[0]).Checked = Convert.ToBoolean((Convert.ToUInt16(registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value.ToString()) & (1 << i)));
                            ((TextBox)controls.Find(String.Format("AO{0}DefValue", i), searchAllChildren: true)[0]).Text = registers[String.Format("AO{0}_VALUE_ONPOWERUP", i + 1)].value.ToString();

                            // File AO types are one higher than the Modbus encoding, so each is
                            // decremented in place. A stored 2 becomes 1 and the label reads PWM
                            // 1Hz. The BACnet branch adds one to device data.
                            if (!fileLoadedFromModbusDevice)
                            {
                                Reg regio = registers[String.Format("AO{0}_CFG", i + 1)];
                                ushort tempU16 = Convert.ToUInt16(regio.value.ToString());
                                tempU16--;
                                regio.value = tempU16;
                                regio.status = RegisterStatus.Changed;
                                registers[String.Format("AO{0}_CFG", i + 1)] = regio;
                            }
                            ((Label)controls.Find(String.Format("AO{0}CfgLbl", i), searchAllChildren: true)[0]).Text = AO_Types[Convert.ToUInt16(registers[String.Format("AO{0}_CFG", i + 1)].value.ToString()) & 0x7];
                        }
                        ((TextBox)controls.Find(String.Format("watchdog"), searchAllChildren: true)[0]).Text = registers["WATCHDOG-AO"].value.ToString();
                        // The same special-register copy as on page 0, done after the outputs and
                        // the watchdog box are filled in.
                        foreach (string sreg in new List<string>(specialRegisters.Keys))
                        {
                            if (specialRegisters[sreg].value != null)
                            {
                                if (controls.Find(sreg, searchAllChildren: true)[0] is TextBox)
                                {
                                    ((TextBox)controls.Find(sreg, searchAllChildren: true)[0]).Text = specialRegisters[sreg].value.ToString();
                                }
                            }
                        }
                        return;
                    case 2:
                        // Device data fills and enables the serial controls. File data disables
                        // them and shows fixed defaults instead of register contents.
                        if (fileLoadedFromModbusDevice)
                        {
                            ((ComboBox)controls.Find(String.Format("stopbits"), searchAllChildren: true)[0]).Enabled = true;
                            ((ComboBox)controls.Find(String.Format("databits"), searchAllChildren: true)[0]).Enabled = true;
                            ((ComboBox)controls.Find(String.Format("parity"), searchAllChildren: true)[0]).Enabled = true;
                            ((TextBox)controls.Find(String.Format("response"), searchAllChildren: true)[0]).Enabled = true;
                            ((ComboBox)controls.Find(String.Format("stopbits"), searchAllChildren: true)[0]).SelectedIndex = (Convert.ToUInt16(registers[String.Format("STOP_BITS")].value.ToString()) & 0xFF) - 1;
                            ((ComboBox)controls.Find(String.Format("databits"), searchAllChildren: true)[0]).SelectedIndex = Convert.ToUInt16(registers[String.Format("DATA_BITS")].value.ToString()) - 7;
                            ((ComboBox)controls.Find(String.Format("parity"), searchAllChildren: true)[0]).SelectedIndex = Convert.ToUInt16(registers[String.Format("PARITY_BITS")].value.ToString());
                            ((TextBox)controls.Find(String.Format("response"), searchAllChildren: true)[0]).Text = registers[String.Format("RESPONSE_DELAY")].value.ToString();
                            // The device ID is split over two 16-bit registers and rebuilt as HI
                            // shifted left by 16 plus LO. HI = 1 and LO = 2 give 65538.
                            uint deviceIdU32 = ((uint)Convert.ToUInt16(registers[String.Format("BACNET_DEVICE_ID_HI")].value) << 16) + Convert.ToUInt16(registers[String.Format("BACNET_DEVICE_ID_LO")].value);
                            // All bits set, with both halves at 0xFFFF, is treated as no stored
                            // ID. A default is then shown, built from a base value plus the DIP
                            // switch address.
                            if (deviceIdU32 == 0xFFFFFFFF)
                            {
                                if (isBacNetSlave && !isIpModule)
                                {
                                    // MS/TP slaves use base 826128, so a DIP switch value of 3
                                    // shows 826131.
                                    int tempInt = 826128 + Convert.ToUInt16(registers[String.Format("ADDR_DIP_SWITCH")].value.ToString());
                                    ((TextBox)controls.Find(String.Format("BacnetId"), searchAllChildren: true)[0]).Text = tempInt.ToString();
                                }
                                else
                                {
                                    // In the other cases IP slaves use base 826126 and masters use
                                    // 826000.
                                    int tempInt = (isBacNetSlave ? 826126 : 826000) + Convert.ToUInt16(registers[String.Format("ADDR_DIP_SWITCH")].value.ToString());
                                    ((TextBox)controls.Find(String.Format("BacnetId"), searchAllChildren: true)[0]).Text = tempInt.ToString();
                                }
                            }
                            else
                            {
                                ((TextBox)controls.Find(String.Format("BacnetId"), searchAllChildren: true)[0]).Text = deviceIdU32.ToString();
                            }

                        }
                        else
                        {
                            ((ComboBox)controls.Find(String.Format("stopbits"), searchAllChildren: true)[0]).Enabled = false;
                            ((ComboBox)controls.Find(String.Format("databits"), searchAllChildren: true)[0]).Enabled = false;
                            ((ComboBox)controls.Find(String.Format("parity"), searchAllChildren: true)[0]).Enabled = false;
                            ((TextBox)controls.Find(String.Format("response"), searchAllChildren: true)[0]).Enabled = false;
                            ((ComboBox)controls.Find(String.Format("stopbits"), searchAllChildren: true)[0]).Text = "1";
                            ((ComboBox)controls.Find(String.Format("databits"), searchAllChildren: true)[0]).Text = "8";
                            ((ComboBox)controls.Find(String.Format("parity"), searchAllChildren: true)[0]).Text = "None";
                            ((TextBox)controls.Find(String.Format("response"), searchAllChildren: true)[0]).Text = "0";
                            ((TextBox)controls.Find(String.Format("BacnetId"), searchAllChildren: true)[0]).Text = "826000";
                        }
                        // The baud rate is handled after the branch above for both data sources.
                        int baudrateRegValue = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                        // File baud rates are ten times the Modbus register value. The integer
                        // division turns 96000 into 9600 and drops any remainder, and the result
                        // is written back and marked Changed. The BACnet branch multiplies device
                        // values by 10.
                        if (!fileLoadedFromModbusDevice)
                        {
                            // This means that we are reading from a file and that we should make changes that would appear
                            // to have been made by the GUI if the values were read from an actual device (See above for this distinction).
                            baudrateRegValue = baudrateRegValue / 10;
                            Reg bdr_reg = registers["USER_BAUDRATE"];
                            bdr_reg.value = baudrateRegValue;
                            bdr_reg.status = RegisterStatus.Changed;
                            registers["USER_BAUDRATE"] = bdr_reg;
                        }
                        ((TextBox)controls.Find(String.Format("baudrate"), searchAllChildren: true)[0]).Text = registers["USER_BAUDRATE"].value.ToString();
                        return;
                    case 3:
                        // Page 3 applies only to IP modules; for other Modbus modules it changes
                        // nothing.
                        if (isIpModule)
                        {
                            foreach (string sreg in new List<string>(specialRegisters.Keys))
                            {
                                // Names starting with UCI or ACI are skipped here because those
                                // boxes are filled by the BACnet branch.
                                if (specialRegisters[sreg].value != null && !sreg.StartsWith("UCI") && !sreg.StartsWith("ACI"))
                                {
                                    // A TextBox gets the value's text. A CheckBox is ticked only
                                    // when that text equals SwitchOnValue for the same name.
                                    if (controls.Find(sreg, searchAllChildren: true)[0] is TextBox)
                                    {
                                        ((TextBox)controls.Find(sreg, searchAllChildren: true)[0]).Text = specialRegisters[sreg].value.ToString();
                                    }
                                    else if (controls.Find(sreg, searchAllChildren: true)[0] is CheckBox)
                                    {
                                        ((CheckBox)controls.Find(sreg, searchAllChildren: true)[0]).Checked = specialRegisters[sreg].value.ToString().Equals(SwitchOnValue(sreg)) ? true : false;
                                    }
                                }
                            }
                            // For file data the MP, CT and RT boxes are set to 502 (the standard
                            // Modbus TCP port), 1000 and 1000. This replaces anything the loop
                            // above put there.
                            if (!fileLoadedFromModbusDevice)
                            {
                                if (controls.Find("MP", searchAllChildren: true)[0] is TextBox)
                                {
                                    ((TextBox)controls.Find("MP", searchAllChildren: true)[0]).Text = (502).ToString();
                                }
                                if (controls.Find("CT", searchAllChildren: true)[0] is TextBox)
                                {
                                    ((TextBox)controls.Find("CT", searchAllChildren: true)[0]).Text = (1000).ToString();
                                }
                                if (controls.Find("RT", searchAllChildren: true)[0] is TextBox)
                                {
                                    ((TextBox)controls.Find("RT", searchAllChildren: true)[0]).Text = (1000).ToString();
                                }
                            }
                        }
                        return;
                    // Pages with no case leave every control untouched.
                    default:
                        break;
                }
                #endregion
            }
            else
            {
                #region Bacnet
                // BACnet pages are 0 for inputs, 1 for outputs and 2 for baud rate and IP
                // settings.
                switch (page)
                {
                    case 0:
                        for (byte i = 0; i < noOfUI; i++)
                        {
                            ushort sensorType = Convert.ToUInt16(registers[String.Format("UI{0}_TEMP_CFG", i + 1)].value.ToString());
                            // Device data holds the Modbus encoding and is converted in place to
                            // the BACnet one.
                            if (fileLoadedFromModbusDevice)
                            {
                                Reg regu = registers[String.Format("UI{0}_TEMP_CFG", i + 1)];
                                sensorType = ConvertModbusUICfgToBacnet(sensorType);
                                regu.value = sensorType;
                                regu.status = RegisterStatus.Changed;
                                registers[String.Format("UI{0}_TEMP_CFG", i + 1)] = regu;
                            }
                            ((Label)controls.Find(String.Format("UI{0}CfgLbl", i), searchAllChildren: true)[0]).Text = (UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames.ContainsKey(sensorType)) ? UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames[sensorType] : UIConfig.SensorTypes.UnknownSensor;
                            // Unlike Modbus page 0, the lookup uses the whole sensor value with no
                            // seven-bit mask. The temperature label then just shows 0 with the
                            // unit.
                            universalInputTemperatureUnits[i] = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromRegisterValue(sensorType, universalInputTemperatureUnits[i]);
                            ((Label)controls.Find(String.Format("UI{0}Temperature", i), searchAllChildren: true)[0]).Text = "0 " + universalInputTemperatureUnits[i];


                            ((TextBox)controls.Find(String.Format("UI{0}Filter", i), searchAllChildren: true)[0]).Text = registers[String.Format("UI{0}_FILTER_CFG", i + 1)].value.ToString();
                            // UCI boxes use 1-based names, so input 0 fills UCI1. They are filled
                            // only from file data and formatted with one decimal, so 3 shows 3.0.
                            if(!fileLoadedFromModbusDevice)
                            {
                                float tempFl = Convert.ToSingle(registers[String.Format("UCI{0}", i + 1)].value);
                                ((TextBox)controls.Find(String.Format("UCI{0}", i + 1), searchAllChildren: true)[0]).Text = tempFl.ToString("0.0");
                            }
                            // Device data has only the packed flag. A set bit i gives
                            // UI(i+1)_RESOLUTION = 2 and a clear bit gives 1, and the radio
                            // buttons follow that value.
                            if (fileLoadedFromModbusDevice)
                            {
                                Reg regi = registers[String.Format("UI{0}_RESOLUTION", i + 1)];
                                regi.value = (((int)registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value & (1 << i)) == (1 << i)) ? 2 : 1;
                                regi.status = RegisterStatus.Changed;
                                registers[String.Format("UI{0}_RESOLUTION", i + 1)] = regi;
                                if (registers[String.Format("UI{0}_RESOLUTION", i + 1)].value.ToString().Equals("2"))
                                {
                                    ((RadioButton)controls.Find(String.Format("UI{0}Resolution12", i), searchAllChildren: true)[0]).Checked = false;
                                    ((RadioButton)controls.Find(String.Format("UI{0}Resolution16", i), searchAllChildren: true)[0]).Checked = true;
                                }
                                else
                                {
                                    ((RadioButton)controls.Find(String.Format("UI{0}Resolution12", i), searchAllChildren: true)[0]).Checked = true;
                                    ((RadioButton)controls.Find(String.Format("UI{0}Resolution16", i), searchAllChildren: true)[0]).Checked = false;
                                }
                            }
                            else if (registers[String.Format("UI{0}_RESOLUTION", i + 1)].value.ToString() == "1")
                            {
                                ((RadioButton)controls.Find(String.Format("UI{0}Resolution12", i), searchAllChildren: true)[0]).Checked = true;
                                ((RadioButton)controls.Find(String.Format("UI{0}Resolution16", i), searchAllChildren: true)[0]).Checked = false;
                            }
                            else
                            {
                                ((RadioButton)controls.Find(String.Format("UI{0}Resolution12", i), searchAllChildren: true)[0]).Checked = false;
                                ((RadioButton)controls.Find(String.Format("UI{0}Resolution16", i), searchAllChildren: true)[0]).Checked = true;
                            }
                          }
                        return;
                    case 1:

                        // The same type names as the Modbus page, here indexed by the BACnet type
                        // minus one.
                        string[] AO_Types = new string[] { "0-10V", "PWM 1Hz", "PWM 10Hz", "PWM 100Hz", "PWM 0.1Hz", "PWM 0.01Hz" };

                        // With no packed flags here, each State and DefState box is ticked when
                        // its value is above zero.
                        for (byte i = 0; i < noOfAO; i++)
                        {
                            //Set "SET" checkbox value (AOx State)
                            ((CheckBox)controls.Find(String.Format("AO{0}State", i), searchAllChildren: true)[0]).Checked = Convert.ToUInt16(registers[String.Format("AO{0}_VALUE", (i + 1))].value) > 0;
                            ((CheckBox)controls.Find(String.Format("AO{0}DefState", i), searchAllChildren: true)[0]).Checked = Convert.ToUInt16(registers[String.Format("AO{0}_VALUE_ONPOWERUP", i + 1)].value) > 0;
                            ((TextBox)controls.Find(String.Format("AO{0}Value", i), searchAllChildren: true)[0]).Text = registers[String.Format("AO{0}_VALUE", i + 1)].value.ToString();
                            ((TextBox)controls.Find(String.Format("AO{0}DefValue", i), searchAllChildren: true)[0]).Text = registers[String.Format("AO{0}_VALUE_ONPOWERUP", i + 1)].value.ToString();
                            // Device data holds the 0-based Modbus type, so adding one gives the
                            // BACnet value. A device value of 0 becomes 1, and the label at index
                            // 1 - 1 reads 0-10V.
                            if (fileLoadedFromModbusDevice)
                            {
                                Reg regio = registers[String.Format("AO{0}_CFG", i + 1)];
                                ushort tempU16 = Convert.ToUInt16(regio.value.ToString());
                                tempU16++;
                                regio.value = tempU16;
                                regio.status = RegisterStatus.Changed;
                                registers[String.Format("AO{0}_CFG", i + 1)] = regio;
                            }
                            ((Label)controls.Find(String.Format("AO{0}CfgLbl", i), searchAllChildren: true)[0]).Text = AO_Types[Convert.ToUInt16(registers[String.Format("AO{0}_CFG", i + 1)].value.ToString()) - 1];

                            // ACI values are shown only for file data, with one decimal, in boxes
                            // named ACI1 upward.
                            if (!fileLoadedFromModbusDevice)
                            {
                                float tempFl = Convert.ToSingle(registers[String.Format("ACI{0}", i + 1)].value);
                                ((TextBox)controls.Find(String.Format("ACI{0}", i + 1), searchAllChildren: true)[0]).Text = tempFl.ToString("0.0");
                            }
                        }
                        ((TextBox)controls.Find(String.Format("watchdog"), searchAllChildren: true)[0]).Text = registers["WATCHDOG-AO"].value.ToString();
                        return;
                    case 2:

                        int baudrateRegValue = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                        // Device baud rates are multiplied by 10 into the BACnet encoding, so 9600
                        // becomes 96000. The box shows the local value, which matches the register
                        // in both cases.
                        if (fileLoadedFromModbusDevice)
                        {
                            baudrateRegValue = baudrateRegValue * 10;
                            Reg bdr_reg = registers["USER_BAUDRATE"];
                            bdr_reg.value = baudrateRegValue;
                            bdr_reg.status = RegisterStatus.Changed;
                            registers["USER_BAUDRATE"] = bdr_reg;
                        }
                        ((TextBox)controls.Find(String.Format("USER_BAUDRATE"), searchAllChildren: true)[0]).Text = baudrateRegValue.ToString();
                        if (isIpModule)
                        {
                            // For IP modules the network settings come from bacnetSpecialRegisters
                            // under short keys: IP goes to IP, SN to MASK, GW to GATEWAY, HP to
                            // HTTP_PORT and BP to UDP_PORT. Each is stored as a string in
                            // registers, marked Changed and then shown in the text box of the same
                            // register name.
                            Reg ip_reg = registers["IP"];
                            ip_reg.value = bacnetSpecialRegisters["IP"].value.ToString();
                            ip_reg.status = RegisterStatus.Changed;
                            registers["IP"] = ip_reg;
                            ip_reg = registers["MASK"];
                            ip_reg.value = bacnetSpecialRegisters["SN"].value.ToString();
                            ip_reg.status = RegisterStatus.Changed;
                            registers["MASK"] = ip_reg;
                            ip_reg = registers["GATEWAY"];
                            ip_reg.value = bacnetSpecialRegisters["GW"].value.ToString();
                            ip_reg.status = RegisterStatus.Changed;
                            registers["GATEWAY"] = ip_reg;
                            ip_reg = registers["HTTP_PORT"];
                            ip_reg.value = bacnetSpecialRegisters["HP"].value.ToString();
                            ip_reg.status = RegisterStatus.Changed;
                            registers["HTTP_PORT"] = ip_reg;
                            ip_reg = registers["UDP_PORT"];
                            ip_reg.value = bacnetSpecialRegisters["BP"].value.ToString();
                            ip_reg.status = RegisterStatus.Changed;
                            registers["UDP_PORT"] = ip_reg;
                            ((TextBox)controls.Find("IP", searchAllChildren: true)[0]).Text = bacnetSpecialRegisters["IP"].value.ToString();
                            ((TextBox)controls.Find("MASK", searchAllChildren: true)[0]).Text = bacnetSpecialRegisters["SN"].value.ToString();
                            ((TextBox)controls.Find("GATEWAY", searchAllChildren: true)[0]).Text = bacnetSpecialRegisters["GW"].value.ToString();
                            ((TextBox)controls.Find("HTTP_PORT", searchAllChildren: true)[0]).Text = bacnetSpecialRegisters["HP"].value.ToString();
                            ((TextBox)controls.Find("UDP_PORT", searchAllChildren: true)[0]).Text = bacnetSpecialRegisters["BP"].value.ToString();
                        }
                        return;
                    default:
                        break;
                }
                #endregion
            }

            // Reached only when page matches no case in either switch, because every handled case
            // returns before this line.
            silentUpdate = false;
        }
    }
}
