/*
 * Copies the register values cached in this module object into the WinForms controls of one
 * configuration page, and for BACnet IP modules copies some edited network fields back into the
 * register maps. A Modbus path reads unsigned bit fields, splits registers into bytes and scales
 * tenths. A BACnet path reads values that are already converted and turns them into text with
 * ToString and Convert. Each control is looked up by name through a recursive Find on the page
 * container. silentUpdate stays true while the controls change and is cleared at the end. The
 * shared fields isBacNetSlave and universalInputTemperatureUnits are updated along the way.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MixConfigurator.Classes;
using MixConfigurator.Widgets.Components;
using SFAR.LED;
namespace MixConfigurator.Modules
{
    public partial class Module4U4O : Module
    {
        /// <summary>
        /// Page 0 handles the universal inputs, page 1 the digital outputs, and page 2
        /// communication and diagnostics; any other page number skips the switch entirely. Every
        /// control name used for the selected page must exist, because each Find result is indexed
        /// at [0] without a length check, and an empty result array throws.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            // Held true for the whole refresh and set back to false only on the last line, so the
            // flag marks every control change made here as a programmatic update.
            silentUpdate = true;
            // The collection is taken once, and every lookup below calls Find with
            // searchAllChildren set to true, so controls nested inside panels or tab pages are
            // found too.
            Control.ControlCollection CC = GetControls().Controls;
            // Chooses between the two register layouts. The Modbus branch works on ushort or short
            // registers indexed by Modbus names, and the else branch works on BACnet object values
            // keyed by names such as FIRMWARE-VERSION.
            if (isBacnetModule == false)
            {
                #region Parseed data

                // The firmware number sits in the high byte of MODULE_TYPE_VERSION. For example,
                // 0x3A07 masks to 0x3A00 and shifts down to 58.
                int fwVersion = (((ushort)registers[string.Format("MODULE_TYPE_VERSION")].value & 0xFF00) >> 8);
                // Splits the byte into tens and units to build a two-part Version, so 58 becomes
                // 5.8. Because the minor part is always one digit, System.Version comparisons such
                // as >= 5.0 order the values correctly.
                Version fwToUse = new Version(string.Format("{0}.{1}", fwVersion / 10, fwVersion % 10));
                // The UCI controls are numbered from 1, so this loop runs from 1 through noOfUI
                // inclusive. The UI controls on page 0 are numbered from 0. The boxes are editable
                // only from firmware 5.0.
                for (byte i = 1; i <= noOfUI; i++)
                {
                    ((TextBox)CC.Find(string.Format("UCI{0}", i), true)[0]).ReadOnly = (fwToUse >= new Version("5.0")) ? false : true;
                }

                // RS485 biasing applies only to IP modules. It needs firmware 6.0 or later, and on
                // older firmware the box is cleared and disabled so it cannot be changed.
                if (isIpModule == true)
                {
                    // On firmware 6.0 and later, the biasing state is bit 0x100 of STOP_BITS. A
                    // value of 0x102 gives a checked box, and 0x002 gives an unchecked one.
                    if (fwToUse >= new Version("6.0"))
                    {
                        ((CheckBox)CC.Find("RS485_BIASING", true)[0]).Enabled = true;
                        // When STOP_BITS has not been read yet, the box is enabled but keeps its
                        // previous checked state.
                        if (registers["STOP_BITS"].value != null)
                            ((CheckBox)CC.Find("RS485_BIASING", true)[0]).Checked = (((ushort)registers["STOP_BITS"].value & 0x100) == 0x100);
                    }
                    else
                    {
                        ((CheckBox)CC.Find("RS485_BIASING", true)[0]).Checked = false;
                        ((CheckBox)CC.Find("RS485_BIASING", true)[0]).Enabled = false;
                    }
                }

                // Recomputes the same high-byte firmware number as above and shows it as text. For
                // example, 56 is shown as "5.6".
                if (registers[string.Format("MODULE_TYPE_VERSION")].value != null)
                {
                    // The register is checked for null here before this read, whereas the read
                    // that builds fwToUse has no check.
                    fwVersion = (((ushort)registers[string.Format("MODULE_TYPE_VERSION")].value & 0xFF00) >> 8);
                    ((Label)CC.Find(string.Format("FirmwareVersion"), true)[0]).Text = string.Format("{0}.{1}", fwVersion / 10, fwVersion % 10);
                }

                // Hardware version is shown only for firmware 5.6 or later, scaled the same way as
                // the firmware. A raw value of 12 is shown as "1.2".
                if (fwToUse >= new Version("5.6"))
                {
                    // A null HARDWARE_VERSION on new firmware leaves the label with whatever text
                    // it had before.
                    if (registers["HARDWARE_VERSION"].value != null)
                    {
                        // The value is the whole register, not its high byte as with the firmware
                        // version.
                        int hwVersion = (ushort)registers["HARDWARE_VERSION"].value;
                        ((Label)CC.Find("HARDWARE_VERSION", true)[0]).Text = string.Format("{0}.{1}", hwVersion / 10, hwVersion % 10);
                    }
                }
                else
                    ((Label)CC.Find("HARDWARE_VERSION", true)[0]).Text = "Not supported by this firmware";

                // Passes the parsed firmware and the "5.0" threshold string, along with the
                // control collection, for every page before the page-specific switch runs.
                CheckIfModbusErrorsEnabled(fwToUse, "5.0", CC);
                // Each case writes only its own page's controls. The version labels and UCI
                // read-only flags above are refreshed whatever the page.
                switch (page)
                {
                    // Page 0 holds the universal inputs. Bit-field registers are indexed by the
                    // 0-based i, while per-input registers use i+1 in their names (UI1_TEMP_CFG
                    // for control UI0CfgLbl). Voltage, temperature and resistance registers use i
                    // directly.
                    case 0:
                        {
                            // Each field is guarded by its own null check, so a partly read
                            // register set still updates whatever is available.
                            for (byte i = 0; i < noOfUI; i++)
                            {
                                // Bit i of UNIVERSAL_INPUT_FLAG drives the LED for input i. A flag
                                // of 0x0005 lights inputs 0 and 2.
                                if (registers["UNIVERSAL_INPUT_FLAG"].value != null)
                                    ((LED)CC.Find(string.Format("UI{0}State", i), true)[0]).Active = Convert.ToBoolean((ushort)registers["UNIVERSAL_INPUT_FLAG"].value & (1 << i));
                                // Voltage is shown as the raw unsigned register value followed by
                                // "mV".
                                if (registers[string.Format("UI{0}_VOLTAGE", i)].value != null)
                                    ((Label)CC.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = string.Format("{0} mV", ((ushort)registers[string.Format("UI{0}_VOLTAGE", i)].value).ToString());

                                // Sensor type, temperature and resistance are refreshed only when
                                // the configuration register for this input has been read.
                                if (registers[string.Format("UI{0}_TEMP_CFG", i + 1)].value != null)
                                {
                                    // Only the low seven bits select the sensor type. 0x0083 gives
                                    // 3, and any higher bits are ignored. Values not in the Modbus
                                    // sensor table are labelled with
                                    // UIConfig.SensorTypes.UnknownSensor.
                                    int parseValue = (short)registers[string.Format("UI{0}_TEMP_CFG", i + 1)].value & 0x7F;
                                    ((Label)CC.Find(string.Format("UI{0}CfgLbl", i), true)[0]).Text = UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(parseValue) ? UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[parseValue] : UIConfig.SensorTypes.UnknownSensor;
                                    // The unit is chosen from the sensor type and is also given
                                    // the input's previous unit. It is stored in
                                    // universalInputTemperatureUnits so the temperature, setpoint
                                    // and hysteresis labels all show the same unit. Temperature is
                                    // a signed value in tenths, with a missing reading shown as 0,
                                    // so 215 is shown as 21.5 and -40 as -4.
                                    universalInputTemperatureUnits[i] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(parseValue, universalInputTemperatureUnits[i]);
                                    ((Label)CC.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = string.Format("{0} {1}", ((short)(registers[string.Format("UI{0}_TEMP", i)].value ?? (short)0) / 10.0), universalInputTemperatureUnits[i]);
                                    // For sensors listed in SensorsWith16BitAccuracy, the
                                    // resistance is in tenths of an ohm on firmware 4.0 and later.
                                    // For example, 10950 is shown as "1095.0 Ω". On older firmware
                                    // and for other sensors it is shown in whole ohms.
                                    if (UIConfig.SensorTypes.SensorsWith16BitAccuracy.Contains(parseValue))
                                    {
                                        // If MODULE_TYPE_VERSION is null, the resistance label is
                                        // left untouched for these sensors.
                                        if (registers[string.Format("MODULE_TYPE_VERSION")].value != null)
                                        {
                                            // Builds the same version as fwToUse, from the same
                                            // high byte with the same tens/units split.
                                            int parseFirmareVersion = ((ushort)registers[string.Format("MODULE_TYPE_VERSION")].value & 0xFF00) >> 8;
                                            // The 4.0 threshold selects between the tenths format
                                            // and the whole-ohm format.
                                            if (new Version(string.Format("{0}.{1}", parseFirmareVersion / 10, parseFirmareVersion % 10)) >= new Version("4.0"))
                                            {
                                                ((Label)CC.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = string.Format("{0:0.0} Ω", ((uint)(registers[string.Format("UI{0}_RESISTANCE", i)].value ?? 0u) / 10.0));
                                            }
                                            else
                                            {
                                                ((Label)CC.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = string.Format("{0} Ω", ((uint)(registers[string.Format("UI{0}_RESISTANCE", i)].value ?? 0u)));
                                            }
                                        }
                                    }
                                    else
                                        ((Label)CC.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = string.Format("{0} Ω", ((uint)(registers[string.Format("UI{0}_RESISTANCE", i)].value ?? 0u)));
                                }

                                // The time value is shown unscaled.
                                if (registers[string.Format("UI{0}_TIME", i + 1)].value != null)
                                    ((TextBox)CC.Find(string.Format("UI{0}_TIME", i), true)[0]).Text = ((ushort)registers[string.Format("UI{0}_TIME", i + 1)].value).ToString();
                                // The setpoint is a signed value in tenths. -55 is shown as
                                // "-5.5". The unit label beside it is refreshed even when the
                                // setpoint register is null.
                                if (registers[string.Format("UI{0}_SETPOINT", i + 1)].value != null)
                                    ((TextBox)CC.Find(string.Format("UI{0}Setpoint", i), true)[0]).Text = ((short)registers[string.Format("UI{0}_SETPOINT", i + 1)].value / 10.0f).ToString("0.0");
                                ((Label)CC.Find(string.Format("UniversalInput{0}Setpoint", i), true)[0]).Text = universalInputTemperatureUnits[i];
                                // Hysteresis is unsigned tenths, so 15 is shown as "1.5". Like the
                                // setpoint, its unit label is updated unconditionally.
                                if (registers[string.Format("UI{0}_HYSTERESIS", i + 1)].value != null)
                                    ((TextBox)CC.Find(string.Format("UI{0}Hysteresis", i), true)[0]).Text = ((ushort)registers[string.Format("UI{0}_HYSTERESIS", i + 1)].value / 10.0f).ToString("0.0");
                                ((Label)CC.Find(string.Format("UniversalInput{0}Difference", i), true)[0]).Text = universalInputTemperatureUnits[i];

                                // Bit i of INPUT_BLOCKING sets the block checkbox for input i.
                                if (registers["INPUT_BLOCKING"].value != null)
                                    ((CheckBox)CC.Find(string.Format("UI{0}Block", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["INPUT_BLOCKING"].value & (1 << i));
                                // Bit i of DIGITAL_COMMAND sets the command flag for input i.
                                if (registers["DIGITAL_COMMAND"].value != null)
                                    ((CheckBox)CC.Find(string.Format("UI{0}Flag", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["DIGITAL_COMMAND"].value & (1 << i));
                                // The raw input-mode value is handed to setCombo, which selects
                                // the combo entry.
                                if (registers[string.Format("UI{0}_INPUT_MODE", i + 1)].value != null)
                                    setCombo((ComboBox)CC.Find(string.Format("UI{0}_CFG", i), true)[0], (ushort)registers[string.Format("UI{0}_INPUT_MODE", i + 1)].value);
                                // The filter value is shown unscaled.
                                if (registers[string.Format("UI{0}_FILTER_CFG", i + 1)].value != null)
                                    ((TextBox)CC.Find(string.Format("UI{0}Filter", i), true)[0]).Text = ((ushort)registers[string.Format("UI{0}_FILTER_CFG", i + 1)].value).ToString();
                                // Bit i of UNIVERSAL_INPUT_RESOLUTION_FLAG set means 16-bit, and
                                // clear means 12-bit. Both radio buttons are written every time,
                                // so the pair never ends up with both checked.
                                if (registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value != null)
                                {
                                    // For example, a flag of 0x0002 selects 16-bit for input 1 and
                                    // 12-bit for the others.
                                    if (Convert.ToBoolean((ushort)registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value & (1 << i)))
                                    {
                                        ((RadioButton)CC.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = false;
                                        ((RadioButton)CC.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = true;
                                    }
                                    else
                                    {
                                        ((RadioButton)CC.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = true;
                                        ((RadioButton)CC.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = false;
                                    }
                                }
                            }
                            // From firmware 5.0, every special register with a value is copied
                            // into the control with the same name as its key, but only if that
                            // control is a TextBox. The loop walks a copy of the key list rather
                            // than the dictionary itself.
                            if (fwToUse >= new Version("5.0"))
                                foreach (string key in new List<string>(specialRegisters.Keys))
                                {
                                    // A special register whose value is null leaves its control
                                    // unchanged, but a control of that name must still exist once
                                    // a value arrives.
                                    if (specialRegisters[key].value != null)
                                        if (CC.Find(key, true)[0] is TextBox)
                                            ((TextBox)CC.Find(key, true)[0]).Text = specialRegisters[key].value.ToString();
                                }
                        }
                        // Page 0 ends here.
                        break;
                    // Page 1 holds the digital outputs, with bit i of each output register
                    // belonging to output i.
                    case 1:
                        {
                            // The current state and the power-up default both come from one bit
                            // each.
                            for (byte i = 0; i < noOfDO; i++)
                            {
                                // A DIGITAL_OUTPUT of 0x0003 checks outputs 0 and 1.
                                if (registers["DIGITAL_OUTPUT"].value != null)
                                    ((CheckBox)CC.Find(string.Format("DO{0}State", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["DIGITAL_OUTPUT"].value & (1 << i));
                                // DIGITAL_OUTPUT_STATEONPOWERUP uses the same bit layout as
                                // DIGITAL_OUTPUT.
                                if (registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value != null)
                                    ((CheckBox)CC.Find(string.Format("DO{0}DefState", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value & (1 << i));
                                // The hand status uses two bits per output, at bit positions 2i
                                // and 2i+1. For 0x0024, output 1 gets (0x24 & 0x0C) >> 2 = 1, and
                                // output 2 gets (0x24 & 0x30) >> 4 = 2.
                                if (registers["OUTPUT_HAND_STATUS"].value != null)
                                    ((HandLabel)CC.Find(string.Format("DO{0}HandState", i), true)[0]).setState((ushort)(((ushort)registers["OUTPUT_HAND_STATUS"].value & (3 << i * 2)) >> i * 2));
                            }
                            // The watchdog time is shown unscaled. Page 2 fills the same box
                            // again.
                            if (registers[string.Format("WATCHDOG_TIME_CFG")].value != null)
                                ((TextBox)CC.Find(string.Format("watchdog"), true)[0]).Text = ((ushort)registers[string.Format("WATCHDOG_TIME_CFG")].value).ToString();
                        }
                        // Page 1 ends here.
                        break;
                    // Page 2 holds communication settings, BACnet ID, counters and uptime.
                    case 2:
                        {
                            // CFG_DIP_SWITCH packs the baud-rate code in bits 0–2 and the protocol
                            // code in bits 3–4. If this register is null, the baud text falls back
                            // to USER_BAUDRATE × 10 and the protocol fields are left as they were.
                            if (registers[string.Format("CFG_DIP_SWITCH")].value != null)
                            {
                                // For example, 0x0D gives baud code 5, which is 38400, and
                                // protocol code 1, which is BACnet.
                                int resOfDip = (ushort)registers[string.Format("CFG_DIP_SWITCH")].value;
                                // Codes 1–7 map to fixed baud-rate texts.
                                switch (resOfDip & 0x07)
                                {
                                    case 1:
                                        ((TextBox)CC.Find(string.Format("actualBaudrate"), true)[0]).Text = "19200 baud";
                                        break;
                                    case 2:
                                        ((TextBox)CC.Find(string.Format("actualBaudrate"), true)[0]).Text = "4800 baud";
                                        break;
                                    case 3:
                                        ((TextBox)CC.Find(string.Format("actualBaudrate"), true)[0]).Text = "57600 baud";
                                        break;
                                    case 4:
                                        ((TextBox)CC.Find(string.Format("actualBaudrate"), true)[0]).Text = "76800 baud";
                                        break;
                                    case 5:
                                        ((TextBox)CC.Find(string.Format("actualBaudrate"), true)[0]).Text = "38400 baud";
                                        break;
                                    case 6:
                                        ((TextBox)CC.Find(string.Format("actualBaudrate"), true)[0]).Text = "9600 baud";
                                        break;
                                    case 7:
                                        ((TextBox)CC.Find(string.Format("actualBaudrate"), true)[0]).Text = "115200 baud";
                                        break;
                                    // Code 0 uses the user-set rate, stored in tens of baud. 960
                                    // is shown as "9600 baud".
                                    default:
                                        // If USER_BAUDRATE is also null, the actual baud-rate box
                                        // keeps its old text.
                                        if (registers["USER_BAUDRATE"].value != null)
                                            ((TextBox)CC.Find(string.Format("actualBaudrate"), true)[0]).Text = ((ushort)registers["USER_BAUDRATE"].value * 10).ToString() + " baud";
                                        break;
                                }

                                // isBacNetSlave is reset on every page-2 refresh and set only for
                                // protocol code 3. The BACnet ID calculation further down reads
                                // it.
                                isBacNetSlave = false;
                                string protocol = string.Empty;
                                // Two bits give codes 0–3.
                                switch ((resOfDip >> 3) & 0x03)
                                {
                                    case 0:
                                        protocol = "Modbus RTU";
                                        break;
                                    case 1:
                                        protocol = "BACnet";
                                        break;
                                    case 2:
                                        protocol = "Modbus ASCII";
                                        break;
                                    // Code 3 is labelled "BACnet" on IP modules and "BACnet SLAVE"
                                    // otherwise, but sets isBacNetSlave in both cases.
                                    case 3:
                                        protocol = (isIpModule == true) ? "BACnet" : "BACnet SLAVE";
                                        isBacNetSlave = true;
                                        break;
                                    default:
                                        protocol = "Unknown";
                                        break;
                                }
                                ((TextBox)CC.Find(string.Format("ProtocolType"), true)[0]).Text = protocol;

                                // The serial framing controls are editable only for the two Modbus
                                // protocols. For BACnet they are disabled and show the fixed
                                // values 1, 8, None and 0.
                                if (protocol.Contains("Modbus"))
                                {
                                    ((ComboBox)CC.Find(string.Format("stopbits"), true)[0]).Enabled = true;
                                    ((ComboBox)CC.Find(string.Format("databits"), true)[0]).Enabled = true;
                                    ((ComboBox)CC.Find(string.Format("parity"), true)[0]).Enabled = true;
                                    ((TextBox)CC.Find(string.Format("response"), true)[0]).Enabled = true;

                                    // The low part of STOP_BITS is the stop-bit count, 1 or 2,
                                    // possibly with the 0x100 biasing bit set. After subtracting
                                    // 1, both forms map to combo index 0 or 1. For example, 0x102
                                    // − 1 = 0x101 gives index 1. Any other value leaves the
                                    // selection unchanged.
                                    if (registers["STOP_BITS"].value != null)
                                        switch ((ushort)registers["STOP_BITS"].value - 1)
                                        {
                                            // Plain values 1 and 2 give indices 0 and 1.
                                            case 0:
                                            case 1:
                                                // This inner null check repeats the outer one, so it
                                                // always passes here.
                                                if (registers[string.Format("STOP_BITS")].value != null)
                                                    ((ComboBox)CC.Find(string.Format("stopbits"), true)[0]).SelectedIndex = (ushort)registers[string.Format("STOP_BITS")].value - 1;
                                                break;
                                            // 0x101, which is one stop bit with biasing, gives
                                            // index 0.
                                            case 0x100:
                                                ((ComboBox)CC.Find(string.Format("stopbits"), true)[0]).SelectedIndex = 0;
                                                break;
                                            // 0x102, which is two stop bits with biasing, gives
                                            // index 1.
                                            case 0x100 + 1:
                                                ((ComboBox)CC.Find(string.Format("stopbits"), true)[0]).SelectedIndex = 1;
                                                break;
                                        }
                                    // Data bits 7 and 8 map to combo indices 0 and 1.
                                    if (registers[string.Format("DATA_BITS")].value != null)
                                        ((ComboBox)CC.Find(string.Format("databits"), true)[0]).SelectedIndex = (ushort)registers[string.Format("DATA_BITS")].value - 7;
                                    // The parity value is used directly as the combo index.
                                    if (registers[string.Format("PARITY_BITS")].value != null)
                                        ((ComboBox)CC.Find(string.Format("parity"), true)[0]).SelectedIndex = (ushort)registers[string.Format("PARITY_BITS")].value;
                                    // The response delay is shown unscaled.
                                    if (registers[string.Format("RESPONSE_DELAY")].value != null)
                                        ((TextBox)CC.Find(string.Format("response"), true)[0]).Text = ((ushort)registers[string.Format("RESPONSE_DELAY")].value).ToString();
                                }
                                else
                                {
                                    ((ComboBox)CC.Find(string.Format("stopbits"), true)[0]).Enabled = false;
                                    ((ComboBox)CC.Find(string.Format("databits"), true)[0]).Enabled = false;
                                    ((ComboBox)CC.Find(string.Format("parity"), true)[0]).Enabled = false;
                                    ((TextBox)CC.Find(string.Format("response"), true)[0]).Enabled = false;

                                    ((ComboBox)CC.Find(string.Format("stopbits"), true)[0]).Text = "1";
                                    ((ComboBox)CC.Find(string.Format("databits"), true)[0]).Text = "8";
                                    ((ComboBox)CC.Find(string.Format("parity"), true)[0]).Text = "None";
                                    ((TextBox)CC.Find(string.Format("response"), true)[0]).Text = "0";
                                }
                            }
                            else if (registers["USER_BAUDRATE"].value != null)
                                ((TextBox)CC.Find(string.Format("actualBaudrate"), true)[0]).Text = ((ushort)registers["USER_BAUDRATE"].value * 10).ToString() + " baud";

                            // The device ID is a 32-bit value split across two registers, HI << 16
                            // plus LO. HI 0x000C with LO 0x9A10 gives 825872. Both halves must
                            // have been read before the BacnetId box is updated.
                            if (registers[string.Format("BACNET_DEVICE_ID_HI")].value != null && registers[string.Format("BACNET_DEVICE_ID_LO")].value != null)
                            {
                                // Casting HI to uint before the shift keeps the result unsigned,
                                // so a HI of 0xFFFF yields a value above int.MaxValue without a
                                // sign change.
                                uint deviceId = ((uint)(ushort)registers[string.Format("BACNET_DEVICE_ID_HI")].value << 16) + (ushort)registers[string.Format("BACNET_DEVICE_ID_LO")].value;
                                // When both halves are 0xFFFF, the ID shown is derived from the
                                // address DIP switch instead of the stored value.
                                if (deviceId == uint.MaxValue)
                                {
                                    // Without a DIP address the box keeps its old text.
                                    if (registers[string.Format("ADDR_DIP_SWITCH")].value != null)
                                        if (isBacNetSlave == true && isIpModule == false)
                                            ((TextBox)CC.Find(string.Format("BacnetId"), true)[0]).Text = (826128 + (ushort)registers[string.Format("ADDR_DIP_SWITCH")].value).ToString();
                                        else
                                            ((TextBox)CC.Find(string.Format("BacnetId"), true)[0]).Text = ((isBacNetSlave ? 826126 : 826000) + (ushort)registers[string.Format("ADDR_DIP_SWITCH")].value).ToString();
                                }
                                else
                                    ((TextBox)CC.Find(string.Format("BacnetId"), true)[0]).Text = deviceId.ToString();
                            }
                            // The Modbus address box is filled from the DIP switch only for non-IP
                            // modules.
                            if (isIpModule == false)
                            {
                                // The address is shown as the raw register value.
                                if (registers[string.Format("ADDR_DIP_SWITCH")].value != null)
                                    ((TextBox)CC.Find(string.Format("ModbusAddress"), true)[0]).Text = ((ushort)registers[string.Format("ADDR_DIP_SWITCH")].value).ToString();
                            }

                            // This box shows USER_BAUDRATE in its stored units, while
                            // actualBaudrate above shows it multiplied by 10.
                            if (registers["USER_BAUDRATE"].value != null)
                                ((TextBox)CC.Find(string.Format("baudrate"), true)[0]).Text = ((ushort)registers["USER_BAUDRATE"].value).ToString();

                            // The same watchdog box that page 1 fills.
                            if (registers[string.Format("WATCHDOG_TIME_CFG")].value != null)
                                ((TextBox)CC.Find(string.Format("watchdog"), true)[0]).Text = ((ushort)registers[string.Format("WATCHDOG_TIME_CFG")].value).ToString();
                            ((TextBox)CC.Find(string.Format("RECEIVED_FRAMES_COUNTER"), true)[0]).Text = ((uint)registers[string.Format("RECEIVED_FRAMES_COUNTER")].value).ToString();
                            ((TextBox)CC.Find(string.Format("ERROR_FRAMES_COUNTER"), true)[0]).Text = ((uint)registers[string.Format("ERROR_FRAMES_COUNTER")].value).ToString();
                            ((TextBox)CC.Find(string.Format("TRANSMITTED_FRAME_COUNTER"), true)[0]).Text = ((uint)registers[string.Format("TRANSMITTED_FRAME_COUNTER")].value).ToString();
                            // Uptime is a 32-bit count of seconds split across two registers. HI 1
                            // with LO 0x5180 gives 65536 + 20864 = 86400 s, one day, formatted by
                            // CustomTimeSpan. If either half is null, the LIVE_TIME box keeps its
                            // old text.
                            if (registers[string.Format("LIVE_TIME_HI")].value != null && registers[string.Format("LIVE_TIME_LO")].value != null)
                            {
                                // The cast to uint is applied after the shift of HI, before LO is
                                // added.
                                TimeSpan liveTime = TimeSpan.FromSeconds((uint)((ushort)registers[string.Format("LIVE_TIME_HI")].value << 16) + (ushort)registers[string.Format("LIVE_TIME_LO")].value);
                                ((TextBox)CC.Find(string.Format("LIVE_TIME"), true)[0]).Text = liveTime.CustomTimeSpan();
                            }
                        }
                        // Page 2 of the Modbus path ends here.
                        break;
                }
            }
            #endregion
            else
            {
                // In the BACnet path the firmware register already holds version text such as
                // "5.6". The registers read in this branch have no null guards, so each one needs
                // a value before this runs, or ToString and the Version constructor throw.
                Version fwToUse = new Version(registers["FIRMWARE-VERSION"].value.ToString());
                // The same page numbers as the Modbus path, filled from BACnet register names.
                switch (page)
                {
                    // Page 0 holds the universal inputs.
                    case 0:
                        // The loop is 0-based. UCI controls use i+1 here, matching their 1-based
                        // names, and their register values are shown as floats with one decimal.
                        for (byte i = 0; i < noOfUI; i++)
                        {
                            ((TextBox)CC.Find(string.Format("UCI{0}", i + 1), true)[0]).ReadOnly = (fwToUse >= new Version("5.0")) ? false : true;
                            // UCI values are read and displayed only from firmware 5.0. On older
                            // firmware the box is only made read-only.
                            if (fwToUse >= new Version("5.0"))
                            {
                                // Convert.ToSingle accepts the boxed register value directly, with
                                // no scaling by ten.
                                float parseValue = Convert.ToSingle(registers[string.Format("UCI{0}", i + 1)].value);
                                ((TextBox)CC.Find(string.Format("UCI{0}", i + 1), true)[0]).Text = parseValue.ToString("0.0");
                            }
                            ((LED)CC.Find(string.Format("UI{0}State", i), true)[0]).Active = ((registers[string.Format("UI{0}_DRY_CONTACT", i + 1)].value.ToString() == "0") ? false : true);

                            // The sensor type is parsed from text and looked up in the BACnet
                            // sensor table, not the Modbus one. Unknown codes fall back to
                            // UnknownSensor.
                            ushort SensorType = Convert.ToUInt16(registers[string.Format("UI{0}_TEMP_CFG", i + 1)].value.ToString());
                            ((Label)CC.Find(string.Format("UI{0}CfgLbl", i), true)[0]).Text = UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames.ContainsKey(SensorType) ? UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames[SensorType] : UIConfig.SensorTypes.UnknownSensor;

                            // The input's present value is shown verbatim, without scaling. Which
                            // label receives it depends on the units register.
                            string temp = registers[string.Format("UI{0}", i + 1)].value.ToString();
                            // A units text that is not a valid ushort makes Convert.ToUInt16
                            // throw.
                            ushort AnalogUnits = Convert.ToUInt16(registers[string.Format("UI{0}_UNITS", i + 1)].value.ToString());
                            // Units 4 put the reading in the resistance label, 62 or 64 put it in
                            // the temperature label, and 124 puts it in the voltage label. The
                            // other two labels show "N/A". Any other units value leaves all three
                            // labels, and the unit labels, unchanged.
                            if (AnalogUnits == 4)
                            {
                                ((Label)CC.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = temp + " Ω";
                                ((Label)CC.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = "N/A";
                                ((Label)CC.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = "N/A";
                            }
                            else if (AnalogUnits == 62 || AnalogUnits == 64)
                            {
                                // Only the temperature branch also refreshes the setpoint and
                                // difference unit labels.
                                string unit = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromUnits(AnalogUnits);

                                ((Label)CC.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = temp + " " + unit;
                                ((Label)CC.Find(string.Format("UniversalInput{0}Setpoint", i), true)[0]).Text = unit;
                                ((Label)CC.Find(string.Format("UniversalInput{0}Difference", i), true)[0]).Text = unit;

                                ((Label)CC.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = "N/A";
                                ((Label)CC.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = "N/A";
                            }
                            else if (AnalogUnits == 124)
                            {
                                ((Label)CC.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = temp + " mV";
                                ((Label)CC.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = "N/A";
                                ((Label)CC.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = "N/A";
                            }

                            ((TextBox)CC.Find(string.Format("UI{0}Filter", i), true)[0]).Text = registers[string.Format("UI{0}_FILTER_CFG", i + 1)].value.ToString();

                            // Here "1" selects 12-bit and anything else selects 16-bit, which is
                            // the reverse polarity of the Modbus resolution flag bit, where set
                            // means 16-bit.
                            if (registers[string.Format("UI{0}_RESOLUTION", i + 1)].value.ToString() == "1")
                            {
                                ((RadioButton)CC.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = true;
                                ((RadioButton)CC.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = false;
                            }
                            else
                            {
                                ((RadioButton)CC.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = false;
                                ((RadioButton)CC.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = true;
                            }

                            // Blocking, mode, command, time, setpoint and hysteresis are shown
                            // only from firmware 5.0. On older firmware these controls keep their
                            // previous values.
                            if (fwToUse >= new Version("5.0"))
                            {
                                ((CheckBox)CC.Find(string.Format("UI{0}Block", i), true)[0]).Checked = registers[string.Format("UI{0}_BLOCK_INPUT", i + 1)].value.ToString().Equals("1") ? true : false;
                                ((ComboBox)CC.Find(string.Format("UI{0}_CFG", i), true)[0]).SelectedIndex = Convert.ToUInt16(registers[string.Format("UI{0}_INPUT_MODE", i + 1)].value.ToString()) - 1;
                                ((CheckBox)CC.Find(string.Format("UI{0}Flag", i), true)[0]).Checked = registers[string.Format("UI{0}_COMMAND", i + 1)].value.ToString().Equals("1") ? true : false;
                                ((TextBox)CC.Find(string.Format("UI{0}_TIME", i), true)[0]).Text = registers[string.Format("UI{0}_TIME", i + 1)].value.ToString();
                                // The setpoint and hysteresis are already in engineering units, so
                                // they are formatted without dividing by ten.
                                float parseValue = Convert.ToSingle(registers[string.Format("UI{0}_SETPOINT", i + 1)].value);
                                ((TextBox)CC.Find(string.Format("UI{0}Setpoint", i), true)[0]).Text = parseValue.ToString("0.0");
                                // Hysteresis is formatted with one decimal.
                                float parseValue2 = Convert.ToSingle(registers[string.Format("UI{0}_HYSTERESIS", i + 1)].value);
                                ((TextBox)CC.Find(string.Format("UI{0}Hysteresis", i), true)[0]).Text = parseValue2.ToString("0.0");
                            }
                        }
                        // Page 0 of the BACnet path ends here.
                        break;
                    // Page 1 holds the digital outputs.
                    case 1:
                        // "0" means off, and any other text means on, for both the current state
                        // and the power-up default.
                        for (byte i = 0; i < noOfDO; i++)
                        {
                            ((CheckBox)CC.Find(string.Format("DO{0}State", i), true)[0]).Checked = ((registers[string.Format("DO{0}", i + 1)].value.ToString() == "0") ? false : true);
                            ((CheckBox)CC.Find(string.Format("DO{0}DefState", i), true)[0]).Checked = ((registers[string.Format("DO{0}_DEFAULT", i + 1)].value.ToString() == "0") ? false : true);
                            // The hand-status register name uses a dash and a 1-based index, for
                            // example DO-1_HAND_STATUS for control DO0HandState.
                            ushort AutoState = Convert.ToUInt16(registers[string.Format("DO-{0}_HAND_STATUS", i + 1)].value.ToString());
                            // The state is decremented by one before being passed to setState. The
                            // value is a ushort, so a register value of 0 wraps to 65535.
                            --AutoState;
                            ((HandLabel)CC.Find(string.Format("DO{0}HandState", i), true)[0]).setState(AutoState);
                        }
                        ((TextBox)CC.Find(string.Format("watchdog"), true)[0]).Text = registers[string.Format("WATCHDOG_TIME_CFG")].value.ToString();
                        // Page 1 of the BACnet path ends here.
                        break;
                    // Page 2 holds network settings, counters, hardware version and uptime.
                    case 2:
                        {
                            // Called at the start of page 2, before the firmware-dependent fields
                            // are filled.
                            ReadDHCPControls();
                            // The baud, hardware-version, counter and IP fields are filled and
                            // made editable only from firmware 5.6. Older firmware gets read-only
                            // boxes with placeholder text.
                            if (fwToUse >= new Version("5.6"))
                            {
                                ((TextBox)CC.Find("USER_BAUDRATE", true)[0]).ReadOnly = false;
                                ((TextBox)CC.Find("baudrateBacnet", true)[0]).Text = registers["BAUDRATE"].value.ToString();
                                ((TextBox)CC.Find("USER_BAUDRATE", true)[0]).Text = registers["USER_BAUDRATE"].value.ToString();
                                ((Label)CC.Find("HARDWARE_VERSION", true)[0]).Text = Convert.ToDouble(registers["HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.');
                                // Non-IP modules show serial frame counters. IP modules instead
                                // get editable address and port boxes and an enabled biasing
                                // checkbox.
                                if (isIpModule == false)
                                {
                                    ((TextBox)CC.Find("RECEIVED_FRAMES_COUNTER", true)[0]).Text = registers["VALID_FRAMES"].value.ToString();
                                    ((TextBox)CC.Find("VALID_FRAMES_NOT_FOR_US", true)[0]).Text = registers["VALID_FRAMES_NOT_FOR_US"].value.ToString();
                                    ((TextBox)CC.Find("ERROR_FRAMES_COUNTER", true)[0]).Text = registers["ERROR_FRAMES"].value.ToString();
                                    ((TextBox)CC.Find("TRANSMITTED_FRAME_COUNTER", true)[0]).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                                }
                                else
                                {
                                    ((TextBox)CC.Find("IP", true)[0]).ReadOnly = false;
                                    ((TextBox)CC.Find("MASK", true)[0]).ReadOnly = false;
                                    ((TextBox)CC.Find("GATEWAY", true)[0]).ReadOnly = false;
                                    ((TextBox)CC.Find("HTTP_PORT", true)[0]).ReadOnly = false;
                                    ((TextBox)CC.Find("UDP_PORT", true)[0]).ReadOnly = false;
                                    ((CheckBox)CC.Find("RS485_BIASING", true)[0]).Enabled = true;
                                    ((TextBox)CC.Find("IP", true)[0]).Text = registers["IP"].value.ToString();
                                    ((TextBox)CC.Find("MASK", true)[0]).Text = registers["MASK"].value.ToString();
                                    ((TextBox)CC.Find("GATEWAY", true)[0]).Text = registers["GATEWAY"].value.ToString();
                                    ((TextBox)CC.Find("HTTP_PORT", true)[0]).Text = registers["HTTP_PORT"].value.ToString();
                                    ((TextBox)CC.Find("UDP_PORT", true)[0]).Text = registers["UDP_PORT"].value.ToString();
                                    ((CheckBox)CC.Find("RS485_BIASING", true)[0]).Checked = registers["RS485_BIASING"].value.ToString().ToLower().Equals("true");

                                    // For BACnet IP, the DHCP checkbox state is written into
                                    // DHCP_SERVICE, "2" when checked and "0" when not. The Reg is
                                    // read out, changed and stored back; if Reg is a struct, that
                                    // store is what changes the dictionary entry.
                                    if (devInterface == DeviceInterface.BACnetIP)
                                    {
                                        // The type check guards only the ReadDHCPControls call;
                                        // the cast on the next lines still expects a CheckBox.
                                        if ((CC.Find("DHCP", true)[0]) is CheckBox)
                                            ReadDHCPControls();
                                        Reg dhcp = registers["DHCP_SERVICE"];
                                        dhcp.value = ((CheckBox)CC.Find("DHCP", true)[0]).Checked ? "2" : "0";
                                        registers["DHCP_SERVICE"] = dhcp;
                                    }

                                    // The IP, mask, gateway and port values just written into the
                                    // text boxes are copied back into bacnetSpecialRegisters under
                                    // the short keys IP, SN, GW, HP and BP. Each uses the same
                                    // read-modify-store pattern as DHCP_SERVICE.
                                    Reg IP = bacnetSpecialRegisters["IP"];
                                    IP.value = ((TextBox)CC.Find("IP", true)[0]).Text;
                                    bacnetSpecialRegisters["IP"] = IP;

                                    // The mask goes under key SN.
                                    Reg MASK = bacnetSpecialRegisters["SN"];
                                    MASK.value = ((TextBox)CC.Find("MASK", true)[0]).Text;
                                    bacnetSpecialRegisters["SN"] = MASK;

                                    // The gateway goes under key GW.
                                    Reg GATEWAY = bacnetSpecialRegisters["GW"];
                                    GATEWAY.value = ((TextBox)CC.Find("GATEWAY", true)[0]).Text;
                                    bacnetSpecialRegisters["GW"] = GATEWAY;

                                    // The HTTP port goes under key HP.
                                    Reg HTTP_PORT = bacnetSpecialRegisters["HP"];
                                    HTTP_PORT.value = ((TextBox)CC.Find("HTTP_PORT", true)[0]).Text;
                                    bacnetSpecialRegisters["HP"] = HTTP_PORT;

                                    // The UDP port goes under key BP.
                                    Reg UDP_PORT = bacnetSpecialRegisters["BP"];
                                    UDP_PORT.value = ((TextBox)CC.Find("UDP_PORT", true)[0]).Text;
                                    bacnetSpecialRegisters["BP"] = UDP_PORT;

                                    Reg RS485_BIASING = bacnetSpecialRegisters["IP"];
                                    RS485_BIASING.value = ((TextBox)CC.Find("IP", true)[0]).Text;
                                    bacnetSpecialRegisters["IP"] = RS485_BIASING;
                                }
                            }
                            else
                            {
                                ((TextBox)CC.Find("USER_BAUDRATE", true)[0]).ReadOnly = true;
                                ((Label)CC.Find("HARDWARE_VERSION", true)[0]).Text = "Not supported by this firmware";
                                ((TextBox)CC.Find("baudrateBacnet", true)[0]).Text = "Not supported by this firmware";
                                ((TextBox)CC.Find("USER_BAUDRATE", true)[0]).Text = "Not supported by this firmware";

                                // On firmware older than 5.6, the counters for serial modules, or
                                // the network fields for IP modules, show the placeholder text.
                                // The network boxes are also locked and the biasing box is
                                // cleared.
                                if (isIpModule == false)
                                {
                                    ((TextBox)CC.Find("RECEIVED_FRAMES_COUNTER", true)[0]).Text = "Not supported by this firmware";
                                    ((TextBox)CC.Find("VALID_FRAMES_NOT_FOR_US", true)[0]).Text = "Not supported by this firmware";
                                    ((TextBox)CC.Find("ERROR_FRAMES_COUNTER", true)[0]).Text = "Not supported by this firmware";
                                    ((TextBox)CC.Find("TRANSMITTED_FRAME_COUNTER", true)[0]).Text = "Not supported by this firmware";
                                }
                                else
                                {
                                    ((TextBox)CC.Find("IP", true)[0]).ReadOnly = true;
                                    ((TextBox)CC.Find("MASK", true)[0]).ReadOnly = true;
                                    ((TextBox)CC.Find("GATEWAY", true)[0]).ReadOnly = true;
                                    ((TextBox)CC.Find("HTTP_PORT", true)[0]).ReadOnly = true;
                                    ((TextBox)CC.Find("UDP_PORT", true)[0]).ReadOnly = true;
                                    ((CheckBox)CC.Find("RS485_BIASING", true)[0]).Enabled = false;
                                    ((TextBox)CC.Find("IP", true)[0]).Text = "Not supported by this firmware";
                                    ((TextBox)CC.Find("MASK", true)[0]).Text = "Not supported by this firmware";
                                    ((TextBox)CC.Find("GATEWAY", true)[0]).Text = "Not supported by this firmware";
                                    ((TextBox)CC.Find("HTTP_PORT", true)[0]).Text = "Not supported by this firmware";
                                    ((TextBox)CC.Find("UDP_PORT", true)[0]).Text = "Not supported by this firmware";
                                    ((CheckBox)CC.Find("RS485_BIASING", true)[0]).Checked = false;
                                }
                            }
                            // UP-TIME is treated as a count of seconds. 3600 is formatted by
                            // CustomTimeSpan as one hour. A value that cannot be converted to
                            // double throws.
                            TimeSpan liveTime = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value));
                            ((TextBox)CC.Find("LIVE_TIME", true)[0]).Text = liveTime.CustomTimeSpan();
                            ((Label)CC.Find("FirmwareVersion", true)[0]).Text = registers["FIRMWARE-VERSION"].value.ToString();
                            // On the BACnet path the firmware label is refreshed only here, on
                            // page 2, whereas the Modbus path refreshes it on every page.
                            break;
                        }
                }
            }
            // Cleared only after all pages' controls have been written.
            silentUpdate = false;
        }
    }
}
