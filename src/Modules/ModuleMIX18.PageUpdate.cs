/*
 * Refreshes one page of the module configuration form from register values that have already been
 * read. A page number picks the tab: inputs, outputs, universal inputs, analog outputs, or
 * communication and device details. The Modbus path decodes typed integers with bitmasks and scale
 * factors. The BACnet path reads the same facts through ToString and Convert, often from one
 * register per channel. Firmware version gates several fields. For example, channel calibration
 * boxes need 5.1, and hardware version and the newer BACnet settings need 5.6. The silentUpdate
 * flag is raised before any control is touched and lowered after the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SFAR.LED;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using MixConfigurator.Classes;

namespace MixConfigurator.Modules
{
    public partial class ModuleMIX18 : Module
    {

        /// <summary>
        /// Fills the controls of a single page: 0 is digital inputs, 1 is digital outputs, 2 is
        /// universal inputs, 3 is analog outputs and 4 is communication and device details. Any
        /// other page number sets no control and only toggles silentUpdate. Values come from
        /// registers, plus specialRegisters on the Modbus path and bacnetSpecialRegisters on the
        /// BACnet page 4. Each page reads only the registers it needs.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            // Held true for the whole refresh and reset only at the end of the method.
            silentUpdate = true;

            // Every lookup below goes through this collection. Find with true also searches nested
            // containers. Taking [0] throws when nothing matches, so every control name built from
            // an index or register key must exist on the form.
            System.Windows.Forms.Control.ControlCollection cc = GetControls().Controls;
            // tmp holds the firmware byte. Page 4 reuses it to print the firmware label.
            int tmp;
            Version fw;

            // A Modbus module stores raw integers, which are unboxed with exact casts (UInt16,
            // UInt32 or Int16), so each register must hold exactly that boxed type. A BACnet
            // module is read through ToString and Convert instead.
            if (!isBacnetModule)    // MODBUS
            {
                // The firmware number is the high byte of MODULE_TYPE_VERSION. This register is
                // read without a null check, so it must already be loaded before any Modbus page
                // is refreshed.
                tmp = (((UInt16)registers["MODULE_TYPE_VERSION"].value) & 0xFF00)>>8;

                // The byte is split into decimal digits to form a Version. For example, 0x33 is
                // 51, which becomes "5.1", and 48 becomes "4.8". This fw drives the 5.0, 5.1 and
                // 5.6 gates further down.
                fw = new Version($"{tmp / 10}.{tmp % 10}");

                switch (page)
                {
                    // Each digital input i maps to bit i of DIGITAL_INPUT. A value of 0x0005
                    // lights DI0 and DI2 and leaves the others dark.
                    case 0:     // I/O -> DIs
                        for (byte i = 0; i < noOfDI; i++)
                        {
                            if (registers["DIGITAL_INPUT"].value != null)
                            {
                                ((LED)cc.Find($"DI{i}State", true)[0]).Active = Convert.ToBoolean(((UInt16?)registers["DIGITAL_INPUT"].value ?? 0) & (1 << i));
                            }
                            // Register names count from 1 while control names count from 0, so
                            // DI0Counter shows DI1_COUNTER. Counters are unboxed as 32-bit values.
                            if (registers[$"DI{i + 1}_COUNTER"].value != null)
                            {
                                ((TextBox)cc.Find($"DI{i}Counter", true)[0]).Text = ((UInt32)registers[$"DI{i + 1}_COUNTER"].value).ToString();
                            }
                            // Bit i of COUNTER_RESET_FLAG ticks the reset box of input i.
                            if (registers["COUNTER_RESET_FLAG"].value != null)
                            {
                                ((CheckBox)cc.Find($"DI{i}Reset", true)[0]).Checked = Convert.ToBoolean((UInt16)registers["COUNTER_RESET_FLAG"].value & (1 << i));
                            }
                        }
                        break;

                    case 1:     // I/O -> DOs
                        // Both bitmasks must be present before any box changes. One holds the
                        // current output state and the other the state applied at power-up, with
                        // bit i driving output i in each.
                        if (registers["DIGITAL_OUTPUT"].value != null && registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value != null)
                        {
                            for (byte i = 0; i < noOfDO; i++)
                            {
                                ((CheckBox)cc.Find($"DO{i}State", true)[0]).Checked = Convert.ToBoolean((UInt16)registers["DIGITAL_OUTPUT"].value & (1 << i));
                                ((CheckBox)cc.Find($"DO{i}DefState", true)[0]).Checked = Convert.ToBoolean((UInt16)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value & (1 << i));
                            }
                        }
                        // The DO watchdog value is shown as the plain register number.
                        if (registers["WATCHDOG-DO"].value != null)
                        {
                            ((TextBox)cc.Find($"watchdog_do", true)[0]).Text = ((UInt16)registers["WATCHDOG-DO"].value).ToString();
                        }
                        break;

                    case 2:     // UI
                        for (byte i = 0; i < noOfUI; i++)
                        {
                            // Bit i of UNIVERSAL_INPUT_FLAG drives the state LED of input i. For
                            // example, 0x0002 lights only UI1.
                            if (registers["UNIVERSAL_INPUT_FLAG"].value != null)
                            {
                                ((LED)cc.Find($"UI{i}State", true)[0]).Active = Convert.ToBoolean(((UInt16?)registers["UNIVERSAL_INPUT_FLAG"].value ?? 0) & (1 << i));
                            }

                            // The measurement registers UI{i}_VOLTAGE, UI{i}_TEMP and
                            // UI{i}_RESISTANCE use the 0-based index. The configuration registers
                            // use i + 1, so UI0 pairs UI0_VOLTAGE with UI1_TEMP_CFG. The voltage
                            // is shown as the raw number followed by mV.
                            if (registers[$"UI{i}_VOLTAGE"].value != null)
                            {
                                ((Label)cc.Find($"UI{i}Voltage", true)[0]).Text = $"{((UInt16)(registers[$"UI{i}_VOLTAGE"].value ?? (UInt16)0)).ToString()} mV";
                            }
                            // Temperature and resistance are only refreshed when the channel's
                            // sensor configuration is known. Their formatting depends on that
                            // configuration.
                            if (registers[$"UI{i + 1}_TEMP_CFG"].value != null)
                            {
                                // Only the low seven bits select the sensor. For example, 0x0085
                                // masks to 5. A code missing from the Modbus name table is
                                // labelled with UnknownSensor.
                                int cfg = ((Int16)registers[$"UI{i + 1}_TEMP_CFG"].value) & 0x7F;
                                ((Label)cc.Find($"UI{i}CfgLbl", true)[0]).Text = MixConfigurator.UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(cfg) ? MixConfigurator.UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[cfg] : MixConfigurator.UIConfig.SensorTypes.UnknownSensor;
                                // The unit stored per channel is updated from the sensor code,
                                // with the current unit passed in. The temperature label just
                                // below uses the updated value.
                                universalInputTemperatureUnits[i] = MixConfigurator.UIConfig.SensorTypes.GetTemperatureUnitForModbus(cfg, universalInputTemperatureUnits[i]);

                                // Temperature arrives as signed tenths. For example, 235 is shown
                                // as 23.5 and -105 as -10.5, followed by the channel's unit.
                                if (registers[$"UI{i}_TEMP"].value != null)
                                {
                                    ((Label)cc.Find($"UI{i}Temperature", true)[0]).Text = $"{((Int16)(registers[$"UI{i}_TEMP"].value ?? (Int16)0)) / 10.0} {universalInputTemperatureUnits[i]}";
                                }

                                // Resistance is scaled only for sensor codes listed in
                                // SensorsWith16BitAccuracy, and only when the resistance register
                                // was read. Other codes show the raw integer, with 0 when the
                                // register is empty.
                                if (MixConfigurator.UIConfig.SensorTypes.SensorsWith16BitAccuracy.Contains(cfg) && registers[$"UI{i}_RESISTANCE"].value != null)
                                {
                                    // Recomputes the same firmware version as fw, from the same
                                    // register.
                                    int tmp2 = (((UInt16)registers[$"MODULE_TYPE_VERSION"].value) & 0xFF00) >> 8;
                                    Version fw2 = new Version($"{tmp2 / 10}.{tmp2 % 10}");

                                    // Firmware 4.8 or later, 3.4 to 3.9, or an IP module at 4.0 or
                                    // later reports tenths of an ohm. A raw 10953 then shows
                                    // "1095.3 Ω". Otherwise the raw value is already whole ohms.
                                    // For example, a non-IP module at 4.5 shows 10953 as "10953
                                    // Ω".
                                    if (fw2 >= new Version("4.8") || (fw2 >= new Version("3.4") && fw2 <= new Version("3.9")) || (isIpModule && fw2 >= new Version("4.0")))
                                    {
                                        ((Label)cc.Find($"UI{i}Resistance", true)[0]).Text = $"{((UInt32?)(registers[$"UI{i}_RESISTANCE"].value) ?? 0u) / 10.0:0.0} Ω";
                                    }
                                    else
                                    {
                                        ((Label)cc.Find($"UI{i}Resistance", true)[0]).Text = $"{(UInt32?)(registers[$"UI{i}_RESISTANCE"].value) ?? 0u} Ω";
                                    }
                                }
                                else
                                {
                                    ((Label)cc.Find($"UI{i}Resistance", true)[0]).Text = $"{(UInt32?)(registers[$"UI{i}_RESISTANCE"].value) ?? 0u} Ω";
                                }
                            }
                            // The filter setting uses the 1-based register name and is shown as
                            // the raw number.
                            if (registers[$"UI{i + 1}_FILTER_CFG"].value != null)
                            {
                                ((TextBox)cc.Find($"UI{i}Filter", true)[0]).Text = ((UInt16)registers[$"UI{i + 1}_FILTER_CFG"].value).ToString();
                            }

                            // Both radio buttons are set explicitly, so the pair reflects the
                            // register even when the form's grouping would not clear the other
                            // button.
                            if (registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value != null)
                            {
                                // A set bit i means 16-bit resolution and a clear bit means
                                // 12-bit. For example, 0x0001 gives UI0 16-bit and every other
                                // channel 12-bit.
                                if (Convert.ToBoolean(((UInt16)registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value & (1 << i))))
                                {
                                    ((RadioButton)cc.Find($"UI{i}Resolution12", true)[0]).Checked = false;
                                    ((RadioButton)cc.Find($"UI{i}Resolution16", true)[0]).Checked = true;
                                }
                                else
                                {
                                    ((RadioButton)cc.Find($"UI{i}Resolution12", true)[0]).Checked = true;
                                    ((RadioButton)cc.Find($"UI{i}Resolution16", true)[0]).Checked = false;
                                }
                            }
                        }

                        // The UCI boxes are numbered from 1 to noOfUI. They are editable only from
                        // firmware 5.1 on, so a 5.0 module shows them read-only.
                        for (byte i = 1; i <= noOfUI; i++)
                        {
                            ((TextBox)cc.Find($"UCI{i}", true)[0]).ReadOnly = fw < new Version("5.1");
                        }

                        // From 5.1, every specialRegisters entry with a value is copied into the
                        // control of the same name. The keys are taken into a list first and the
                        // loop walks that list. Each key with a value needs a control of that
                        // name, but controls that are not TextBoxes are skipped. The analog output
                        // page runs the same copy, so both pages fill all the special registers,
                        // not only their own.
                        if (fw >= new Version("5.1"))
                        {
                            foreach (var sr in new List<string>(specialRegisters.Keys))
                            {
                                if (specialRegisters[sr].value != null)
                                {
                                    if (cc.Find(sr, true)[0] is TextBox)
                                    {
                                        ((TextBox)cc.Find(sr, true)[0]).Text = specialRegisters[sr].value.ToString();
                                    }
                                }
                            }
                        }

                        break;

                    case 3:     // AO
                        // The low three bits of AO{n}_CFG index this table. For example, 0 shows
                        // "0-10V" and 5 shows "PWM 0.01Hz". The table has six entries, so a masked
                        // value of 6 or 7 would index past its end and throw.
                        string[] ao_functions = { "0-10V", "PWM 1Hz", "PWM 10Hz", "PWM 100Hz", "PWM 0.1Hz", "PWM 0.01Hz" };

                        for (byte i = 0; i < noOfAO; i++)
                        {
                            // Bit i of ANALOG_OUTPUT_FLAG ticks the enable box of output i.
                            if (registers["ANALOG_OUTPUT_FLAG"].value != null)
                            {
                                ((CheckBox)cc.Find($"AO{i}State", true)[0]).Checked = Convert.ToBoolean(((UInt16)registers["ANALOG_OUTPUT_FLAG"].value & (1 << i)));
                            }
                            // The output value and the power-up value below use 1-based register
                            // names and are shown as raw numbers.
                            if (registers[$"AO{i + 1}_VALUE"].value != null)
                            {
                                ((TextBox)cc.Find($"AO{i}Value", true)[0]).Text = ((UInt16)registers[$"AO{i + 1}_VALUE"].value).ToString();
                            }
                            // The power-up enable state uses its own bitmask with the same bit i
                            // per output.
                            if (registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value != null)
                            {
                                ((CheckBox)cc.Find($"AO{i}DefState", true)[0]).Checked = Convert.ToBoolean(((UInt16)registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value & (1 << i)));
                            }
                            if (registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value != null)
                            {
                                ((TextBox)cc.Find($"AO{i}DefValue", true)[0]).Text = ((UInt16)registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value).ToString();
                            }
                            // For example, a configuration value of 0x0003 masks to 3 and shows
                            // "PWM 100Hz".
                            if (registers[$"AO{i + 1}_CFG"].value != null)
                            {
                                ((Label)cc.Find($"AO{i}CfgLbl", true)[0]).Text = ao_functions[(UInt16)registers[$"AO{i + 1}_CFG"].value & 0x07];
                            }
                        }
                        // The AO watchdog is filled once, after the per-channel loop.
                        if (registers["WATCHDOG-AO"].value != null)
                        {
                            ((TextBox)cc.Find($"watchdog_ao", true)[0]).Text = ((UInt16)registers["WATCHDOG-AO"].value).ToString();
                        }

                        // The ACI boxes follow the same rule as the UCI boxes: they are editable
                        // only from firmware 5.1.
                        for (byte i = 1; i <= noOfAO; i++)
                        {
                            ((TextBox)cc.Find($"ACI{i}", true)[0]).ReadOnly = fw < new Version("5.1");
                        }

                        // Same special-register copy as on the universal input page.
                        if (fw >= new Version("5.1"))
                        {
                            foreach (var sr in new List<string>(specialRegisters.Keys))
                            {
                                if (specialRegisters[sr].value != null)
                                {
                                    if (cc.Find(sr, true)[0] is TextBox)
                                    {
                                        ((TextBox)cc.Find(sr, true)[0]).Text = specialRegisters[sr].value.ToString();
                                    }
                                }
                            }
                        }

                        break;

                    case 4:     // others
                        // The DIP switch register packs the baud code in bits 0 to 2 and the
                        // protocol in bits 3 to 4. For example, 0x000B gives baud code 3, shown as
                        // 57600, and protocol 1, shown as BACnet.
                        if (registers[$"CFG_DIP_SWITCH"].value != null)
                        {
                            UInt16 baud = (UInt16)registers[$"CFG_DIP_SWITCH"].value;

                            // Codes 1 to 7 map to fixed rates. Code 0 falls to the user-set rate.
                            switch (baud & 0x0007)
                            {
                                case 1: ((TextBox)cc.Find($"actualBaudrate", true)[0]).Text = "19200 baud"; break;
                                case 2: ((TextBox)cc.Find($"actualBaudrate", true)[0]).Text = "4800 baud"; break;
                                case 3: ((TextBox)cc.Find($"actualBaudrate", true)[0]).Text = "57600 baud"; break;
                                case 4: ((TextBox)cc.Find($"actualBaudrate", true)[0]).Text = "76800 baud"; break;
                                case 5: ((TextBox)cc.Find($"actualBaudrate", true)[0]).Text = "38400 baud"; break;
                                case 6: ((TextBox)cc.Find($"actualBaudrate", true)[0]).Text = "9600 baud"; break;
                                case 7: ((TextBox)cc.Find($"actualBaudrate", true)[0]).Text = "115200 baud"; break;
                                default:
                                    // USER_BAUDRATE is stored divided by ten. For example, 960 is
                                    // shown as "9600 baud".
                                    if (registers[$"USER_BAUDRATE"].value != null)
                                    {
                                        ((TextBox)cc.Find($"actualBaudrate", true)[0]).Text = ((UInt16)registers["USER_BAUDRATE"].value * 10).ToString() + " baud";
                                    }
                                    break;
                            }

                            // This field is cleared and then set again only for protocol code 3.
                            // It feeds the BACnet ID fallback below. When CFG_DIP_SWITCH is empty,
                            // the field keeps the value from an earlier refresh.
                            isBacNetSlave = false;
                            string proto = "";
                            // Masking with 0x0018 and shifting by 3 leaves a value from 0 to 3.
                            switch ((baud & 0x0018) >> 3)
                            {
                                case 0: proto = "Modbus RTU"; break;
                                case 1: proto = "BACnet"; break;
                                case 2: proto = "Modbus ASCII"; break;
                                // Code 3 is shown as plain BACnet on IP modules and as BACnet
                                // SLAVE otherwise. Both cases mark the module as a BACnet slave.
                                case 3:
                                    if (isIpModule)
                                    {
                                        proto = "BACnet";
                                    }
                                    else
                                    {
                                        proto = "BACnet SLAVE";
                                    }
                                    isBacNetSlave = true;
                                    break;

                                default: proto = "Unknown"; break;
                            }
                            ((TextBox)cc.Find($"ProtocolType", true)[0]).Text = proto;

                            // Only labels containing "Modbus" (RTU or ASCII) enable the serial
                            // framing controls and fill them from registers. The BACnet labels
                            // lock these controls and show fixed values of 1, 8, None and 0.
                            if (proto.Contains("Modbus"))
                            {
                                ((ComboBox)cc.Find($"stopbits", true)[0]).Enabled = true;
                                ((ComboBox)cc.Find($"databits", true)[0]).Enabled = true;
                                ((ComboBox)cc.Find($"parity", true)[0]).Enabled = true;
                                ((TextBox)cc.Find($"response", true)[0]).Enabled = true;

                                // The register values become list positions. Stop bits 1 and 2 map
                                // to indexes 0 and 1, data bits 7 and 8 map to indexes 0 and 1,
                                // and parity is used as the index directly. A stop-bit value of 0
                                // gives -1, which clears the ComboBox selection.
                                if (registers[$"STOP_BITS"].value != null)
                                {
                                    ((ComboBox)cc.Find($"stopbits", true)[0]).SelectedIndex = (UInt16)registers[$"STOP_BITS"].value - 1;
                                }
                                if (registers[$"DATA_BITS"].value != null)
                                {
                                    ((ComboBox)cc.Find($"databits", true)[0]).SelectedIndex = (UInt16)registers[$"DATA_BITS"].value - 7;
                                }
                                if (registers[$"PARITY_BITS"].value != null)
                                {
                                    ((ComboBox)cc.Find($"parity", true)[0]).SelectedIndex = (UInt16)registers[$"PARITY_BITS"].value;
                                }
                                if (registers[$"RESPONSE_DELAY"].value != null)
                                {
                                    ((TextBox)cc.Find($"response", true)[0]).Text = ((UInt16)registers[$"RESPONSE_DELAY"].value).ToString();
                                }
                            }
                            else
                            {
                                ((ComboBox)cc.Find($"stopbits", true)[0]).Enabled = false;
                                ((ComboBox)cc.Find($"databits", true)[0]).Enabled = false;
                                ((ComboBox)cc.Find($"parity", true)[0]).Enabled = false;
                                ((TextBox)cc.Find($"response", true)[0]).Enabled = false;

                                ((ComboBox)cc.Find($"stopbits", true)[0]).Text = "1";
                                ((ComboBox)cc.Find($"databits", true)[0]).Text = "8";
                                ((ComboBox)cc.Find($"parity", true)[0]).Text = "None";
                                ((TextBox)cc.Find($"response", true)[0]).Text = "0";
                            }
                        }
                        else if (registers["USER_BAUDRATE"].value != null)
                        {
                            ((TextBox)cc.Find($"actualBaudrate", true)[0]).Text = ((UInt16)registers["USER_BAUDRATE"].value * 10).ToString() + " baud";
                        }

                        // The device ID joins two 16-bit words with the high word first. For
                        // example, HI 0x0001 and LO 0x0002 give 65538.
                        if (registers[$"BACNET_DEVICE_ID_HI"].value != null && registers[$"BACNET_DEVICE_ID_LO"].value != null)
                        {
                            UInt32 bac = ((UInt32)(UInt16)registers[$"BACNET_DEVICE_ID_HI"].value << 16) + (UInt16)registers[$"BACNET_DEVICE_ID_LO"].value;

                            // When both words are 0xFFFF, the displayed ID comes from the DIP
                            // address instead. With address 5, a non-IP slave shows 826133, an IP
                            // slave shows 826131 and any other module shows 826005. If the address
                            // register is empty, the box is left unchanged.
                            if (bac == UInt32.MaxValue)
                            {
                                if (registers[$"ADDR_DIP_SWITCH"].value != null)
                                {
                                    if (isBacNetSlave && !isIpModule)
                                    {
                                        ((TextBox)cc.Find($"BacnetId", true)[0]).Text = (826128 + (UInt16)registers[$"ADDR_DIP_SWITCH"].value).ToString();
                                    }
                                    else
                                    {
                                        ((TextBox)cc.Find($"BacnetId", true)[0]).Text = ((isBacNetSlave ? 826126 : 826000) + (UInt16)registers[$"ADDR_DIP_SWITCH"].value).ToString();
                                    }
                                }
                            }
                            else
                            {
                                ((TextBox)cc.Find($"BacnetId", true)[0]).Text = bac.ToString();
                            }
                        }

                        // The Modbus address comes straight from the address DIP switch. IP
                        // modules skip it.
                        if (!isIpModule && registers[$"ADDR_DIP_SWITCH"].value != null)
                        {
                            ((TextBox)cc.Find($"ModbusAddress", true)[0]).Text = ((UInt16)registers[$"ADDR_DIP_SWITCH"].value).ToString();
                        }

                        // This box shows the stored number as it is, without the ×10 used for
                        // actualBaudrate. A register value of 960 shows "960" here and "9600 baud"
                        // there.
                        if (registers["USER_BAUDRATE"].value != null)
                        {
                            ((TextBox)cc.Find($"baudrate", true)[0]).Text = ((UInt16)registers["USER_BAUDRATE"].value).ToString();
                        }

                        // The firmware label uses the same digit split as fw. For example, 56 is
                        // shown as "5.6".
                        if (registers[$"MODULE_TYPE_VERSION"].value != null)
                        {
                            tmp = (((UInt16)registers[$"MODULE_TYPE_VERSION"].value) & 0xFF00) >> 8;

                            ((Label)cc.Find($"FirmwareVersion", true)[0]).Text = $"{tmp / 10}.{tmp % 10}";
                        }

                        // From firmware 5.6, the hardware version is split into decimal digits the
                        // same way, so 12 is shown as "1.2". Older firmware, or an empty register,
                        // shows a fixed notice instead.
                        if (fw >= new Version("5.6") && registers["HARDWARE_VERSION"].value != null)
                        {
                            int hardwareVersion = (UInt16)registers[$"HARDWARE_VERSION"].value;
                            ((Label)cc.Find($"HARDWARE_VERSION", true)[0]).Text = $"{hardwareVersion / 10}.{hardwareVersion % 10}";
                        }
                        else
                        {
                            ((Label)cc.Find($"HARDWARE_VERSION", true)[0]).Text = "Not supported by this firmware";
                        }

                        // The three frame counters are unboxed as 32-bit values and shown as they
                        // are.
                        if (registers[$"RECEIVED_FRAMES_COUNTER"].value != null)
                        {
                            ((TextBox)cc.Find($"RECEIVED_FRAMES_COUNTER", true)[0]).Text = ((UInt32)registers[$"RECEIVED_FRAMES_COUNTER"].value).ToString();
                        }
                        if (registers[$"ERROR_FRAMES_COUNTER"].value != null)
                        {
                            ((TextBox)cc.Find($"ERROR_FRAMES_COUNTER", true)[0]).Text = ((UInt32)registers[$"ERROR_FRAMES_COUNTER"].value).ToString();
                        }
                        if (registers[$"TRANSMITTED_FRAME_COUNTER"].value != null)
                        {
                            ((TextBox)cc.Find($"TRANSMITTED_FRAME_COUNTER", true)[0]).Text = ((UInt32)registers[$"TRANSMITTED_FRAME_COUNTER"].value).ToString();
                        }
                        // Live time is a 32-bit count of seconds split over two words. For
                        // example, HI 1 and LO 0 give 65536 seconds. The shift happens in int, so
                        // a HI of 0x8000 or more turns negative until the unchecked UInt32 cast
                        // restores the full count. CustomTimeSpan produces the displayed text.
                        if (registers[$"LIVE_TIME_HI"].value != null && registers[$"LIVE_TIME_LO"].value != null)
                        {
                            TimeSpan ts = TimeSpan.FromSeconds(((UInt32)(((UInt16)registers[$"LIVE_TIME_HI"].value << 16) + (UInt16)registers[$"LIVE_TIME_LO"].value)));
                            ((TextBox)cc.Find($"LIVE_TIME", true)[0]).Text = ts.CustomTimeSpan();
                        }

                        // Runs after every page-4 field is filled, with the firmware version and
                        // the "5.0" threshold.
                        CheckIfModbusErrorsEnabled(fw, "5.0", cc);
                        break;
                }
            }
            else    //BACNET
            {
                // BACnet reports its firmware as text, which Version parses. It must have at least
                // a major and a minor part, such as "5.6", or the constructor throws. An unread
                // value fails at ToString.
                string firmware = registers["FIRMWARE-VERSION"].value.ToString();
                Version fw2 = new Version(firmware);

                switch (page)
                {
                    // Each input has its own register. Any text other than "0" counts as active,
                    // so "1" lights the LED.
                    case 0:     // I/O -> DIs
                        for (byte i = 0; i < noOfDI; i++)
                        {
                            if (registers[$"DI{i + 1}"].value != null)
                            {
                                ((LED)cc.Find($"DI{i}State", true)[0]).Active = (registers[$"DI{i + 1}"].value.ToString() != "0");
                            }
                            // The counter is shown exactly as the register text.
                            if (registers[$"DI{i + 1}_COUNTER"].value != null)
                            {
                                ((TextBox)cc.Find($"DI{i}Counter", true)[0]).Text = registers[$"DI{i + 1}_COUNTER"].value.ToString();
                            }
                        }
                        break;

                    case 1:     // I/O -> DOs
                        // Unlike Modbus, each output has a separate register for its state and
                        // another for its default. Any text other than "0" ticks the box.
                        for (byte i = 0; i < noOfDO; i++)
                        {
                            if (registers[$"DO{i + 1}"].value != null)
                            {
                                ((CheckBox)cc.Find($"DO{i}State", true)[0]).Checked = (registers[$"DO{i + 1}"].value.ToString() != "0");
                            }
                            if (registers[$"DO{i + 1}_DEFAULT"].value != null)
                            {
                                ((CheckBox)cc.Find($"DO{i}DefState", true)[0]).Checked = (registers[$"DO{i + 1}_DEFAULT"].value.ToString() != "0");
                            }
                        }
                        // The DO watchdog is shown as the register text.
                        if (registers[$"WATCHDOG-DO"].value != null)
                        {
                            ((TextBox)cc.Find($"watchdog_do", true)[0]).Text = registers[$"WATCHDOG-DO"].value.ToString();
                        }
                        break;

                    case 2:     //UI
                        for (byte i = 0; i < noOfUI; i++)
                        {
                            // The dry-contact register drives the state LED. Any text other than
                            // "0" lights it.
                            if (registers[$"UI{i + 1}_DRY_CONTACT"].value != null)
                            {
                                ((LED)cc.Find($"UI{i}State", true)[0]).Active = (registers[$"UI{i + 1}_DRY_CONTACT"].value.ToString() != "0");
                            }
                            if (registers[$"UI{i + 1}_TEMP_CFG"].value != null)
                            {
                                // The configuration is parsed from text as an unsigned 16-bit
                                // number and looked up in the BACnet table. Text that is not
                                // numeric throws a FormatException.
                                ushort cfg = Convert.ToUInt16(registers[$"UI{i + 1}_TEMP_CFG"].value.ToString());
                                ((Label)cc.Find($"UI{i}CfgLbl", true)[0]).Text = MixConfigurator.UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames.ContainsKey(cfg) ? MixConfigurator.UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames[cfg] : MixConfigurator.UIConfig.SensorTypes.UnknownSensor;

                                // The units register decides which single label gets the value.
                                // The other two labels show "N/A". A unit outside the handled
                                // cases leaves all three labels unchanged.
                                if (registers[$"UI{i + 1}"].value != null && registers[$"UI{i + 1}_UNITS"].value != null)
                                {
                                    string val = registers[$"UI{i + 1}"].value.ToString();
                                    // The reading is used as text, with no scaling, unlike the
                                    // tenths used on the Modbus path.
                                    ushort sensorType = Convert.ToUInt16(registers[$"UI{i + 1}_UNITS"].value.ToString());

                                    switch (sensorType)
                                    {
                                        case (ushort)MixConfigurator.UIConfig.SensorTypes.BacnetSensorsRegisterValues.Measure_Resistance:
                                            ((Label)cc.Find($"UI{i}Resistance", true)[0]).Text = $"{val} Ω";
                                            ((Label)cc.Find($"UI{i}Temperature", true)[0]).Text = "N/A";
                                            ((Label)cc.Find($"UI{i}Voltage", true)[0]).Text = "N/A";
                                            break;

                                        case (ushort)MixConfigurator.UIConfig.SensorTypes.BacnetSensorsRegisterValues.Deg_Celsius:
                                        case (ushort)MixConfigurator.UIConfig.SensorTypes.BacnetSensorsRegisterValues.Deg_Fahrenheit:
                                            // Celsius and Fahrenheit share one branch. The unit
                                            // suffix is looked up from the units code.
                                            string analogUnits = MixConfigurator.UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromUnits(sensorType);
                                            ((Label)cc.Find($"UI{i}Temperature", true)[0]).Text = $"{val} {analogUnits}";
                                            ((Label)cc.Find($"UI{i}Resistance", true)[0]).Text = "N/A";
                                            ((Label)cc.Find($"UI{i}Voltage", true)[0]).Text = "N/A";
                                            break;

                                        // The voltage reading is shown with an mV suffix.
                                        case (ushort)MixConfigurator.UIConfig.SensorTypes.BacnetSensorsRegisterValues.Measure_Voltage_mV:
                                            ((Label)cc.Find($"UI{i}Voltage", true)[0]).Text = val + " mV";
                                            ((Label)cc.Find($"UI{i}Resistance", true)[0]).Text = "N/A";
                                            ((Label)cc.Find($"UI{i}Temperature", true)[0]).Text = "N/A";
                                            break;
                                    }
                                }
                            }
                            // The filter setting is shown as the register text.
                            if (registers[$"UI{i + 1}_FILTER_CFG"].value != null)
                            {
                                ((TextBox)cc.Find($"UI{i}Filter", true)[0]).Text = registers[$"UI{i + 1}_FILTER_CFG"].value.ToString();
                            }
                            ((TextBox)cc.Find($"UCI{i + 1}", true)[0]).ReadOnly = fw2 < new Version("5.1");

                            // From firmware 5.1, the calibration value is shown with one decimal
                            // place. For example, 3 becomes "3.0". The decimal separator follows
                            // the current culture.
                            if (fw2 >= new Version("5.1") && registers[$"UCI{i + 1}"].value != null)
                            {
                                float uci = (Convert.ToSingle(registers[$"UCI{i + 1}"].value));
                                ((TextBox)cc.Find($"UCI{i + 1}", true)[0]).Text = uci.ToString("0.0");
                            }

                            // Here "1" means 12-bit and any other text means 16-bit. This is the
                            // opposite of the Modbus flag, where a set bit selects 16-bit.
                            if (registers[$"UI{i + 1}_RESOLUTION"].value != null)
                            {
                                if (registers[$"UI{i + 1}_RESOLUTION"].value.ToString() == "1")
                                {
                                    ((RadioButton)cc.Find($"UI{i}Resolution12", true)[0]).Checked = true;
                                    ((RadioButton)cc.Find($"UI{i}Resolution16", true)[0]).Checked = false;
                                }
                                else
                                {
                                    ((RadioButton)cc.Find($"UI{i}Resolution12", true)[0]).Checked = false;
                                    ((RadioButton)cc.Find($"UI{i}Resolution16", true)[0]).Checked = true;
                                }
                            }
                        }
                        break;

                    case 3:     // AO
                        {
                            // The BACnet configuration counts from 1, so 1 shows "0-10V" and 6
                            // shows "PWM 0.01Hz". A value of 0 would index at -1 and throw.
                            string[] ao_functions = { "0-10V", "PWM 1Hz", "PWM 10Hz", "PWM 100Hz", "PWM 0.1Hz", "PWM 0.01Hz" };
                            for (byte i = 0; i < noOfAO; i++)
                            {
                                // BACnet has no enable flag for outputs. A value above zero ticks
                                // the state box, and the power-up value ticks the default box the
                                // same way.
                                if (registers[$"AO{i + 1}_VALUE"].value != null)
                                {
                                    ((CheckBox)cc.Find($"AO{i}State", true)[0]).Checked = Convert.ToUInt16(registers[$"AO{i + 1}_VALUE"].value) > 0;
                                }
                                if (registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value != null)
                                {
                                    ((CheckBox)cc.Find($"AO{i}DefState", true)[0]).Checked = Convert.ToUInt16(registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value) > 0;
                                }
                                // The same value registers are also shown as text in the value
                                // boxes.
                                if (registers[$"AO{i + 1}_VALUE"].value != null)
                                {
                                    ((TextBox)cc.Find($"AO{i}Value", true)[0]).Text = registers[$"AO{i + 1}_VALUE"].value.ToString();
                                }
                                if (registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value != null)
                                {
                                    ((TextBox)cc.Find($"AO{i}DefValue", true)[0]).Text = registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value.ToString();
                                }
                                // The configuration text is parsed and shifted down by one to
                                // index the table.
                                if (registers[$"AO{i + 1}_CFG"].value != null)
                                {
                                    ((Label)cc.Find($"AO{i}CfgLbl", true)[0]).Text = ao_functions[Convert.ToUInt16(registers[$"AO{i + 1}_CFG"].value.ToString()) - 1];
                                }

                                ((TextBox)cc.Find($"ACI{i + 1}", true)[0]).ReadOnly = fw2 < new Version("5.1");

                                // From firmware 5.1, the ACI calibration value is shown with one
                                // decimal place, like the UCI value.
                                if (fw2 >= new Version("5.1") && registers[$"ACI{i + 1}"].value != null)
                                {
                                    float aci = (Convert.ToSingle(registers[$"ACI{i + 1}"].value));
                                    ((TextBox)cc.Find($"ACI{i + 1}", true)[0]).Text = aci.ToString("0.0");
                                }
                            }
                            // The AO watchdog is shown as the register text.
                            if (registers["WATCHDOG-AO"].value != null)
                            {
                                ((TextBox)cc.Find($"watchdog_ao", true)[0]).Text = registers["WATCHDOG-AO"].value.ToString();
                            }
                        }
                        break;

                    case 4:     // others
                        // Runs first on this page, before the firmware gate.
                        ReadDHCPControls();

                        // From 5.6, USER_BAUDRATE becomes editable and both baud fields are
                        // filled. Hardware version is printed with one decimal, with any comma
                        // replaced by a dot, so 1.2 reads "1.2" in every culture. Then the frame
                        // counters are filled for serial modules, or the network fields for IP
                        // modules.
                        if (fw2 >= new Version("5.6"))    // use new Bacnet only config regs
                        {
                            ((TextBox)cc.Find($"USER_BAUDRATE", true)[0]).ReadOnly = false;

                            // BAUDRATE is shown in the baudrateBacnet box, separate from the
                            // editable USER_BAUDRATE box.
                            if (registers[$"BAUDRATE"].value != null)
                            {
                                ((TextBox)cc.Find($"baudrateBacnet", true)[0]).Text = registers[$"BAUDRATE"].value.ToString();
                            }
                            if (registers[$"USER_BAUDRATE"].value != null)
                            {
                                ((TextBox)cc.Find($"USER_BAUDRATE", true)[0]).Text = registers[$"USER_BAUDRATE"].value.ToString();
                            }
                            ((Label)cc.Find($"HARDWARE_VERSION", true)[0]).Text = Convert.ToDouble(registers[$"HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.');
                            // Serial modules show four frame counters. IP modules show editable
                            // network settings instead.
                            if (!isIpModule)
                            {
                                // VALID_FRAMES feeds the same received-frames box that the Modbus
                                // path uses.
                                if (registers[$"VALID_FRAMES"].value != null)
                                {
                                    ((TextBox)cc.Find($"RECEIVED_FRAMES_COUNTER", true)[0]).Text = registers[$"VALID_FRAMES"].value.ToString();
                                }
                                if (registers[$"VALID_FRAMES_NOT_FOR_US"].value != null)
                                {
                                    ((TextBox)cc.Find($"VALID_FRAMES_NOT_FOR_US", true)[0]).Text = registers[$"VALID_FRAMES_NOT_FOR_US"].value.ToString();
                                }
                                if (registers[$"ERROR_FRAMES"].value != null)
                                {
                                    ((TextBox)cc.Find($"ERROR_FRAMES_COUNTER", true)[0]).Text = registers[$"ERROR_FRAMES"].value.ToString();
                                }
                                if (registers[$"TRANSMITTED_FRAMES"].value != null)
                                {
                                    ((TextBox)cc.Find($"TRANSMITTED_FRAME_COUNTER", true)[0]).Text = registers[$"TRANSMITTED_FRAMES"].value.ToString();
                                }
                            }
                            else
                            {
                                ((TextBox)cc.Find($"IP", true)[0]).ReadOnly = false;
                                ((TextBox)cc.Find($"MASK", true)[0]).ReadOnly = false;
                                ((TextBox)cc.Find($"GATEWAY", true)[0]).ReadOnly = false;
                                ((TextBox)cc.Find($"HTTP_PORT", true)[0]).ReadOnly = false;
                                ((TextBox)cc.Find($"UDP_PORT", true)[0]).ReadOnly = false;

                                // Each network field is filled only when its register has a value.
                                // An empty register leaves the box's existing text in place.
                                if (registers[$"IP"].value != null)
                                {
                                    ((TextBox)cc.Find($"IP", true)[0]).Text = registers[$"IP"].value.ToString();
                                }
                                if (registers[$"MASK"].value != null)
                                {
                                    ((TextBox)cc.Find($"MASK", true)[0]).Text = registers[$"MASK"].value.ToString();
                                }
                                if (registers[$"GATEWAY"].value != null)
                                {
                                    ((TextBox)cc.Find($"GATEWAY", true)[0]).Text = registers[$"GATEWAY"].value.ToString();
                                }
                                if (registers[$"HTTP_PORT"].value != null)
                                {
                                    ((TextBox)cc.Find($"HTTP_PORT", true)[0]).Text = registers[$"HTTP_PORT"].value.ToString();
                                }
                                if (registers[$"UDP_PORT"].value != null)
                                {
                                    ((TextBox)cc.Find($"UDP_PORT", true)[0]).Text = registers[$"UDP_PORT"].value.ToString();
                                }

                                // For BACnet/IP, the DHCP checkbox is written back into the
                                // DHCP_SERVICE register as "2" when ticked and "0" when not. The
                                // entry is read, changed and stored back under the same key. A
                                // control named DHCP must exist and is cast to CheckBox.
                                if (devInterface == DeviceInterface.BACnetIP)
                                {
                                    // ReadDHCPControls is called again only when the DHCP control
                                    // is a CheckBox.
                                    if (cc.Find($"DHCP", true)[0] is CheckBox)
                                    {
                                        ReadDHCPControls();
                                    }

                                    var reg = registers["DHCP_SERVICE"];
                                    reg.value = ((CheckBox)cc.Find($"DHCP", true)[0]).Checked ? "2" : "0";
                                    registers["DHCP_SERVICE"] = reg;
                                }

                                // The network boxes, just filled from registers, are copied into
                                // bacnetSpecialRegisters under short keys. IP goes to IP, MASK to
                                // SN, GATEWAY to GW, HTTP_PORT to HP and UDP_PORT to BP. A box
                                // whose register was empty passes on whatever text it already
                                // held.
                                var reg2 = bacnetSpecialRegisters["IP"];
                                reg2.value = ((TextBox)cc.Find($"IP", true)[0]).Text;
                                bacnetSpecialRegisters["IP"] = reg2;
                                reg2 = bacnetSpecialRegisters["SN"];
                                reg2.value = ((TextBox)cc.Find($"MASK", true)[0]).Text;
                                bacnetSpecialRegisters["SN"] = reg2;
                                reg2 = bacnetSpecialRegisters["GW"];
                                reg2.value = ((TextBox)cc.Find($"GATEWAY", true)[0]).Text;
                                bacnetSpecialRegisters["GW"] = reg2;
                                reg2 = bacnetSpecialRegisters["HP"];
                                reg2.value = ((TextBox)cc.Find($"HTTP_PORT", true)[0]).Text;
                                bacnetSpecialRegisters["HP"] = reg2;
                                reg2 = bacnetSpecialRegisters["BP"];
                                reg2.value = ((TextBox)cc.Find($"UDP_PORT", true)[0]).Text;
                                bacnetSpecialRegisters["BP"] = reg2;
                                reg2 = bacnetSpecialRegisters["IP"];
                                reg2.value = ((TextBox)cc.Find($"IP", true)[0]).Text;
                                bacnetSpecialRegisters["IP"] = reg2;
                            }
                        }
                        else
                        {
                            ((TextBox)cc.Find($"USER_BAUDRATE", true)[0]).ReadOnly = true;
                            ((Label)cc.Find($"HARDWARE_VERSION", true)[0]).Text = "Not supported by this firmware";
                            ((TextBox)cc.Find($"baudrateBacnet", true)[0]).Text = "Not supported by this firmware";
                            ((TextBox)cc.Find($"USER_BAUDRATE", true)[0]).Text = "Not supported by this firmware";
                            // Firmware below 5.6 gets a placeholder in every field of this page.
                            // IP modules also lock their network boxes so the placeholder can't be
                            // edited.
                            if (!isIpModule)
                            {
                                ((TextBox)cc.Find($"RECEIVED_FRAMES_COUNTER", true)[0]).Text = "Not supported by this firmware";
                                ((TextBox)cc.Find($"VALID_FRAMES_NOT_FOR_US", true)[0]).Text = "Not supported by this firmware";
                                ((TextBox)cc.Find($"ERROR_FRAMES_COUNTER", true)[0]).Text = "Not supported by this firmware";
                                ((TextBox)cc.Find($"TRANSMITTED_FRAME_COUNTER", true)[0]).Text = "Not supported by this firmware";
                            }
                            else
                            {
                                ((TextBox)cc.Find($"IP", true)[0]).ReadOnly = true;
                                ((TextBox)cc.Find($"MASK", true)[0]).ReadOnly = true;
                                ((TextBox)cc.Find($"GATEWAY", true)[0]).ReadOnly = true;
                                ((TextBox)cc.Find($"HTTP_PORT", true)[0]).ReadOnly = true;
                                ((TextBox)cc.Find($"UDP_PORT", true)[0]).ReadOnly = true;

                                ((TextBox)cc.Find($"IP", true)[0]).Text = "Not supported by this firmware";
                                ((TextBox)cc.Find($"MASK", true)[0]).Text = "Not supported by this firmware";
                                ((TextBox)cc.Find($"GATEWAY", true)[0]).Text = "Not supported by this firmware";
                                ((TextBox)cc.Find($"HTTP_PORT", true)[0]).Text = "Not supported by this firmware";
                                ((TextBox)cc.Find($"UDP_PORT", true)[0]).Text = "Not supported by this firmware";
                            }
                        }

                        TimeSpan ts2 = TimeSpan.FromSeconds(Convert.ToDouble(registers[$"UP-TIME"].value));
                        ((TextBox)cc.Find($"LIVE_TIME", true)[0]).Text = ts2.CustomTimeSpan();
                        ((Label)cc.Find($"FirmwareVersion", true)[0]).Text = firmware;

                        break;
                }
            }

            // Cleared only after every control of the page has been set, so the flag covers the
            // whole refresh.
            silentUpdate = false;
        }
    }
}
