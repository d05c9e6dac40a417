/*
 * Refreshes the MIX18 module's on-screen controls for one page from register values already held
 * in the class's register dictionaries. updateControls picks a decoding path with isBacnetModule.
 * The Modbus path unpacks bitmap registers, takes the firmware version from the high byte of
 * MODULE_TYPE_VERSION and scales raw readings. The BACnet path reads one register per point and
 * mostly shows each value's text. Page 0 covers digital inputs, 1 digital outputs, 2 universal
 * inputs, 3 analog outputs and 4 communication and diagnostics; page 4 also sets isBacNetSlave
 * and, on IP BACnet modules, bacnetSpecialRegisters.
 */
using System;
using System.Windows.Forms;
using SFAR.LED;
using MixConfigurator.Classes;
using static MixConfigurator.Modules.Module;
using Timer = System.Windows.Forms.Timer;

namespace MixConfigurator.Modules
{
    public partial class ModuleMIX18 : Module
    {
        /// <summary>
        /// Each page case touches only the controls of that page, looked up by name anywhere under
        /// GetControls(). Every name passed to Find must exist, because taking [0] of an empty
        /// result throws, and an "as" cast to the wrong control type gives null. Register values
        /// are unboxed with exact casts such as (ushort) or (uint), so each value must be boxed as
        /// exactly that type or an InvalidCastException stops the refresh partway.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            // Raised before any control is written and lowered only at the end. It is class state,
            // so other members that read it during this refresh see it set while these
            // programmatic writes happen.
            silentUpdate = true;
            // Control collection searched recursively by every Find call below. Find returns an
            // array of matches and the code always uses element 0.
            var c = GetControls().Controls;
            // Modbus modules keep many points packed as bits in shared registers. BACnet modules
            // have one register per point, so the two branches decode the same pages differently.
            if (!isBacnetModule)
            {
                // The high byte holds the firmware version as a two-digit number. Example: 0x3300
                // gives 0x33 = 51, which /10 and %10 turn into "5.1". This runs before any page
                // case, so MODULE_TYPE_VERSION must already hold a boxed ushort here.
                var version = ((ushort)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                // v is compared against thresholds such as 5.1 and 5.6 using Version ordering, so
                // "5.1" counts as older than "5.6".
                var v = new Version($"{version / 10}.{version % 10}");
                switch (pageId)
                {
                    // Digital inputs page.
                    case 0:
                        // The whole loop is skipped while the input bitmap is unread, so counters
                        // and reset boxes also keep their old contents then. Bit i lights LED i.
                        // Because << binds tighter than &, a value of 0x0005 lights inputs 0 and
                        // 2.
                        if (registers["DIGITAL_INPUT"].value != null)
                            for (byte i = 0; i < noOfDI; ++i)
                            {
                                (c.Find($"DI{i}State", true)[0] as LED).Active = Convert.ToBoolean((ushort)(registers["DIGITAL_INPUT"].value ?? (ushort)0) & 1 << i);

                                // Counter registers are numbered from 1 and controls from 0, so
                                // input i reads DI{i+1}_COUNTER. The count is unboxed as a 32-bit
                                // uint.
                                if (registers[$"DI{i + 1}_COUNTER"].value != null && registers[$"DI{i + 1}_COUNTER"].status == NoError)
                                {
                                    var l = c.Find($"DI{i}Counter", true)[0] as TextBox;
                                    var dicounter = (uint)registers[$"DI{i + 1}_COUNTER"].value;
                                    l.Text = dicounter.ToString();
                                }

                                // One reset-flag register holds a bit per input and is read again
                                // on every loop pass. A set bit i ticks the reset box of input i.
                                if (registers["COUNTER_RESET_FLAG"].value != null && registers["COUNTER_RESET_FLAG"].status == NoError)
                                {
                                    (c.Find($"DI{i}Reset", true)[0] as CheckBox).Checked = Convert.ToBoolean((ushort)registers["COUNTER_RESET_FLAG"].value & 1 << i);
                                }
                            }

                        break;
                    // Digital outputs page.
                    case 1:
                        for (byte i = 0; i < noOfDO; ++i)
                        {
                            // The current state and the power-up state come from two separate
                            // bitmaps, with bit i for output i. Each bitmap is applied only when
                            // it was read without error; otherwise the check box keeps its prior
                            // state.
                            if (registers["DIGITAL_OUTPUT"].value != null && registers["DIGITAL_OUTPUT"].status == NoError)
                            {
                                (c.Find($"DO{i}State", true)[0] as CheckBox).Checked = Convert.ToBoolean((ushort)registers["DIGITAL_OUTPUT"].value & 1 << i);
                            }

                            if (registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value != null && registers["DIGITAL_OUTPUT_STATEONPOWERUP"].status == NoError)
                            {
                                (c.Find($"DO{i}DefState", true)[0] as CheckBox).Checked = Convert.ToBoolean((ushort)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value & 1 << i);
                            }
                        }
                        // The watchdog value is shown raw as an unsigned 16-bit number and is
                        // updated only when read without error.
                        if (registers["WATCHDOG-DO"].value != null && registers["WATCHDOG-DO"].status == NoError)
                        {
                            var l = c.Find($"watchdog_do", true)[0] as TextBox;
                            var watchdog = (ushort)registers["WATCHDOG-DO"].value;
                            l.Text = watchdog.ToString();
                        }

                        break;
                    // Universal inputs page. For each input it fills the calibration box, state
                    // LED, voltage, sensor label, temperature, resistance, filter and resolution
                    // controls.
                    case 2:
                        for (byte i = 0; i < noOfUI; ++i)
                        {
                            (c.Find($"UCI{i + 1}", true)[0] as TextBox).ReadOnly = (v < new Version("5.1"));
                            // Calibration boxes are read-only below firmware 5.1. They are filled
                            // from specialRegisters only at 5.1 or later, so older firmware leaves
                            // whatever text the box already had.
                            if (specialRegisters[$"UCI{i+1}"].value != null && specialRegisters[$"UCI{i+1}"].status == NoError && v >= new Version("5.1"))
                            {
                                (c.Find($"UCI{i + 1}", true)[0] as TextBox).Text = specialRegisters[$"UCI{i+1}"].value.ToString();
                            }

                            // Bit i of the universal input bitmap drives LED i, using the same
                            // masking as the digital inputs.
                            if (registers["UNIVERSAL_INPUT_FLAG"].value != null)
                            {
                                (c.Find($"UI{i}State", true)[0] as LED).Active = Convert.ToBoolean((ushort)(registers["UNIVERSAL_INPUT_FLAG"].value ?? (ushort)0) & 1 << i);
                            }

                            // Voltage is shown as the raw register count followed by "mV", with no
                            // scaling.
                            if (registers[$"UI{i}_VOLTAGE"].value != null)
                            {

                                var l = c.Find($"UI{i}Voltage", true)[0] as Label;
                                var voltage = (ushort)(registers[$"UI{i}_VOLTAGE"].value ?? (ushort)0);
                                l.Text = string.Format("{0} mV", voltage.ToString());
                            }

                            // Sensor type, temperature and resistance are only refreshed when this
                            // input's configuration register has a value.
                            if (registers[$"UI{i + 1}_TEMP_CFG"].value != null)
                            {
                                // Only the low seven bits name the sensor type, so 0x85 gives 5.
                                // This value is unboxed as short, so the register must hold a
                                // boxed short, unlike the ushort registers around it.
                                var sensorType = (short)registers[$"UI{i + 1}_TEMP_CFG"].value & 0x7F;

                                var uiCfg = (c.Find($"UI{i}CfgLbl", true)[0] as Label);
                                // Sensor types missing from the Modbus table show the shared
                                // unknown-sensor text instead of throwing.
                                uiCfg.Text = UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(sensorType)
                                    ? UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[sensorType]
                                    : UIConfig.SensorTypes.UnknownSensor;

                                // The previous unit is passed in and the result stored back in
                                // universalInputTemperatureUnits. That array keeps each input's
                                // unit between refreshes, and the temperature text just below uses
                                // it.
                                universalInputTemperatureUnits[i] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(sensorType, universalInputTemperatureUnits[i]);

                                // Temperature sits inside the configuration block, so it is shown
                                // only after a sensor configuration has been read.
                                if (registers[$"UI{i}_TEMP"].value != null)
                                {
                                    var l = c.Find($"UI{i}Temperature", true)[0] as Label;

                                    // The raw temperature is a signed count of tenths. For
                                    // example, -55 shows as "-5.5" followed by the stored unit.
                                    l.Text = string.Format("{0} {1}", ((short)(registers[$"UI{i}_TEMP"].value ?? (short)0)) / 10.0, universalInputTemperatureUnits[i]);
                                }

                                // Sensor types listed as 16-bit accurate get a resistance scale
                                // chosen by firmware version. All other sensor types go to the
                                // else-if below and always show whole ohms.
                                if (UIConfig.SensorTypes.SensorsWith16BitAccuracy.Contains(sensorType) && registers["MODULE_TYPE_VERSION"].value != null)
                                {
                                    // Same decoding as at the top of the method: the high byte
                                    // 0x30 = 48 becomes version 4.8.
                                    var moduleVersion = ((ushort)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                                    var currentVersion = new Version($"{moduleVersion / 10}.{moduleVersion % 10}");
                                    if (registers[$"UI{i}_RESISTANCE"].value != null)
                                    {
                                        // Firmware 4.8 or later, 3.4 through 3.9, or an IP module
                                        // at 4.0 or later reports resistance in tenths of an ohm,
                                        // so raw 12345 shows as "1234.5 Ω". A non-IP module at 4.2
                                        // takes the else branch and shows "12345 Ω".
                                        if (currentVersion >= new Version("4.8")
                                        || (currentVersion >= new Version("3.4") && currentVersion <= new Version("3.9") || isIpModule && currentVersion >= new Version("4.0")))
                                        {
                                            var l2 = c.Find($"UI{i}Resistance", true)[0] as Label;
                                            l2.Text = $"{((uint)(registers[$"UI{i}_RESISTANCE"].value ?? 0u) / 10.0):0.0} Ω";
                                        }
                                        else
                                        {
                                            var l2 = c.Find($"UI{i}Resistance", true)[0] as Label;
                                            l2.Text = $"{(uint)(registers[$"UI{i}_RESISTANCE"].value ?? 0u)} Ω";
                                        }
                                    }
                                }
                                else if (registers[$"UI{i}_RESISTANCE"].value != null)
                                {
                                    var l2 = c.Find($"UI{i}Resistance", true)[0] as Label;
                                    l2.Text = $"{(uint)(registers[$"UI{i}_RESISTANCE"].value ?? 0u)} Ω";
                                }
                            }

                            // The filter setting is numbered from 1 like the other per-input
                            // configuration registers and is shown as a raw number.
                            if (registers[$"UI{i + 1}_FILTER_CFG"].value != null && registers[$"UI{i + 1}_FILTER_CFG"].status == NoError)
                            {
                                var l = c.Find($"UI{i}Filter", true)[0] as TextBox;
                                var uifilter = (ushort)registers[$"UI{i + 1}_FILTER_CFG"].value;
                                l.Text = uifilter.ToString();
                            }

                            // A set bit i selects the 16-bit radio button and a clear bit selects
                            // 12-bit. Both buttons are written explicitly so that exactly one of
                            // the pair ends up checked.
                            if (registers[$"UNIVERSAL_INPUT_RESOLUTION_FLAG"].value != null && registers[$"UNIVERSAL_INPUT_RESOLUTION_FLAG"].status == NoError)
                            {
                                if (registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value != null
                                    && Convert.ToBoolean((ushort)registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value & 1 << i))
                                {
                                    (c.Find($"UI{i}Resolution12", true)[0] as RadioButton).Checked = false;
                                    (c.Find($"UI{i}Resolution16", true)[0] as RadioButton).Checked = true;
                                }
                                else
                                {
                                    (c.Find($"UI{i}Resolution12", true)[0] as RadioButton).Checked = true;
                                    (c.Find($"UI{i}Resolution16", true)[0] as RadioButton).Checked = false;
                                }
                            }
                        }

                        break;
                    // Analog outputs page.
                    case 3:
                        // Labels indexed by analog output mode. On this Modbus path the low three
                        // bits of the output configuration index the array directly, so mode 0 is
                        // "0-10V" and mode 3 is "PWM 100Hz".
                        var cfgLabels = new string[] {
                            "0-10V",
                            "PWM 1Hz",
                            "PWM 10Hz",
                            "PWM 100Hz",
                            "PWM 0.1Hz",
                            "PWM 0.01Hz"
                        };
                        // Calibration boxes follow the same 5.1 rule as the universal inputs:
                        // read-only below it, and filled only at or above it.
                        for (byte i = 0; i < noOfAO; ++i)
                        {
                            (c.Find($"ACI{i + 1}", true)[0] as TextBox).ReadOnly = (v < new Version("5.1"));
                            if (specialRegisters[$"ACI{i+1}"].value != null && specialRegisters[$"ACI{i+1}"].status == NoError && v >= new Version("5.1"))
                            {
                                (c.Find($"ACI{i + 1}", true)[0] as TextBox).Text = specialRegisters[$"ACI{i+1}"].value.ToString();
                            }
                            // A flag bitmap holds one enable bit per output, and bit i ticks the
                            // state box of output i.
                            if (registers["ANALOG_OUTPUT_FLAG"].value != null && registers["ANALOG_OUTPUT_FLAG"].status == NoError)
                            {
                                (c.Find($"AO{i}State", true)[0] as CheckBox).Checked = Convert.ToBoolean((ushort)registers["ANALOG_OUTPUT_FLAG"].value & 1 << i);
                            }

                            // The output value and its power-up value below are shown as raw
                            // unsigned 16-bit numbers, without any unit conversion.
                            if (registers[$"AO{i + 1}_VALUE"].value != null && registers[$"AO{i + 1}_VALUE"].status == NoError)
                            {
                                var l = c.Find($"AO{i}Value", true)[0] as TextBox;
                                var aotransfer = (ushort)registers[$"AO{i + 1}_VALUE"].value;
                                l.Text = aotransfer.ToString();
                            }

                            // The power-up enable bitmap is decoded the same way as the live flag
                            // bitmap above.
                            if (registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value != null && registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].status == NoError)
                            {
                                (c.Find($"AO{i}DefState", true)[0] as CheckBox).Checked = Convert.ToBoolean((ushort)registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value & 1 << i);
                            }

                            if (registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value != null && registers[$"AO{i + 1}_VALUE_ONPOWERUP"].status == NoError)
                            {
                                var l = c.Find($"AO{i}DefValue", true)[0] as TextBox;
                                var aonpowertransfer = (ushort)registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value;
                                l.Text = aonpowertransfer.ToString();
                            }

                            // Unlike the other analog output fields, this configuration label is
                            // updated even if the register's status reports an error, as long as
                            // it has a value.
                            if (registers[$"AO{i + 1}_CFG"].value != null)
                            {
                                (c.Find($"AO{i}CfgLbl", true)[0] as Label).Text = cfgLabels[((ushort)registers[$"AO{i + 1}_CFG"].value & 0x007)];
                            }
                        }

                        // The analog watchdog is shown raw and only when read without error.
                        if (registers["WATCHDOG-AO"].value != null && registers["WATCHDOG-AO"].status == NoError)
                        {
                            var control = c.Find($"watchdog_ao", true)[0] as TextBox;
                            var lastReceived = (ushort)registers["WATCHDOG-AO"].value;
                            control.Text = lastReceived.ToString();
                        }

                        break;
                    // Communication and diagnostics page.
                    case 4:
                        if (registers["CFG_DIP_SWITCH"].value != null)
                        {
                            // The low three bits of the configuration DIP switch pick a fixed baud
                            // rate, and bits 3 and 4 pick the protocol. Example: 0x0B gives rate
                            // code 3, shown as 57600 baud, and protocol code 1, BACnet.
                            var dipsw = (ushort)registers["CFG_DIP_SWITCH"].value;
                            switch (dipsw & 0x07)
                            {
                                case 0x01:
                                    (c.Find("actualBaudrate", true)[0] as TextBox).Text = "19200 baud";
                                    break;
                                case 0x02:
                                    (c.Find("actualBaudrate", true)[0] as TextBox).Text = "4800 baud";
                                    break;
                                case 0x03:
                                    (c.Find("actualBaudrate", true)[0] as TextBox).Text = "57600 baud";
                                    break;
                                case 0x04:
                                    (c.Find("actualBaudrate", true)[0] as TextBox).Text = "76800 baud";
                                    break;
                                case 0x05:
                                    (c.Find("actualBaudrate", true)[0] as TextBox).Text = "38400 baud";
                                    break;
                                case 0x06:
                                    (c.Find("actualBaudrate", true)[0] as TextBox).Text = "9600 baud";
                                    break;
                                case 0x07:
                                    (c.Find("actualBaudrate", true)[0] as TextBox).Text = "115200 baud";
                                    break;
                                // Rate code 0 has no fixed rate, so the user baud rate register is
                                // shown instead. It is stored in tens of baud, so 960 shows as
                                // "9600 baud".
                                default:
                                    if (registers["USER_BAUDRATE"].value != null)
                                    {
                                        (c.Find("actualBaudrate", true)[0] as TextBox).Text = (((ushort)registers["USER_BAUDRATE"].value) * 10).ToString() + " baud";
                                    }
                                    break;
                            }

                            // Cleared first so that it ends up true only when this refresh decodes
                            // protocol code 3. The BACnet ID fallback further down reads it.
                            isBacNetSlave = false;

                            var protType = "";
                            // Masks bits 3 and 4 and shifts them down, which gives a protocol code
                            // from 0 to 3.
                            switch ((dipsw & 0x18) >> 3)
                            {
                                case 0x00:
                                    protType = "Modbus RTU";
                                    break;
                                case 0x01:
                                    protType = "BACnet";
                                    break;
                                case 0x02:
                                    protType = "Modbus ASCII";
                                    break;
                                case 0x03:
                                    protType = "BACnet SLAVE";
                                    isBacNetSlave = true;
                                    break;
                                default:
                                    protType = "Unknown";
                                    break;
                            }

                            (c.Find("ProtocolType", true)[0] as TextBox).Text = protType;

                            // Only the Modbus protocols use the serial framing controls. Under
                            // BACnet they are disabled and reset to 1 stop bit, 8 data bits, no
                            // parity and a 0 response delay.
                            if (protType.Contains("Modbus"))
                            {
                                (c.Find("stopbits", true)[0] as ComboBox).Enabled = true;
                                (c.Find("databits", true)[0] as ComboBox).Enabled = true;
                                (c.Find("parity", true)[0] as ComboBox).Enabled = true;
                                (c.Find("response", true)[0] as TextBox).Enabled = true;

                                // Stop bits are stored as the count itself, so 1 maps to combo
                                // index 0.
                                if (registers[$"STOP_BITS"].value != null && registers[$"STOP_BITS"].status == NoError)
                                {
                                    (c.Find("stopbits", true)[0] as ComboBox).SelectedIndex = (ushort)registers[$"STOP_BITS"].value - 1;
                                }

                                // Data bits start at 7, so a register value of 8 maps to combo
                                // index 1.
                                if (registers[$"DATA_BITS"].value != null && registers[$"DATA_BITS"].status == NoError)
                                {
                                    (c.Find("databits", true)[0] as ComboBox).SelectedIndex = (ushort)registers[$"DATA_BITS"].value - 7;
                                }

                                // The parity code is used directly as the combo index, so the
                                // combo item order has to match the device's parity codes.
                                if (registers[$"PARITY_BITS"].value != null && registers[$"PARITY_BITS"].status == NoError)
                                {
                                    (c.Find("parity", true)[0] as ComboBox).SelectedIndex = (ushort)registers[$"PARITY_BITS"].value;
                                }

                                // Response delay is shown as a raw number and stays editable only
                                // while a Modbus protocol is active.
                                if (registers[$"RESPONSE_DELAY"].value != null && registers[$"RESPONSE_DELAY"].status == NoError)
                                {
                                    var response = (c.Find("response", true)[0] as TextBox);
                                    var t = (ushort)registers[$"RESPONSE_DELAY"].value;
                                    response.Text = t.ToString();
                                }
                            }
                            else
                            {
                                (c.Find("stopbits", true)[0] as ComboBox).Enabled = false;
                                (c.Find("databits", true)[0] as ComboBox).Enabled = false;
                                (c.Find("parity", true)[0] as ComboBox).Enabled = false;
                                (c.Find("response", true)[0] as TextBox).Enabled = false;

                                (c.Find("stopbits", true)[0] as ComboBox).Text = "1";
                                (c.Find("databits", true)[0] as ComboBox).Text = "8";
                                (c.Find("parity", true)[0] as ComboBox).Text = "None";
                                (c.Find("response", true)[0] as TextBox).Text = "0";
                            }
                        }
                        else if (registers["USER_BAUDRATE"].value != null)
                        {
                            (c.Find("actualBaudrate", true)[0] as TextBox).Text = (((ushort)registers["USER_BAUDRATE"].value) * 10).ToString() + " baud";
                        }

                        // Serial, non-IP modules only: both the BACnet device ID and the Modbus
                        // address depend on the address DIP switch.
                        if (!isIpModule && registers["ADDR_DIP_SWITCH"].value != null)
                        {
                            if (registers["BACNET_DEVICE_ID_LO"].value != null && registers["BACNET_DEVICE_ID_LO"].status == NoError
                                && registers["BACNET_DEVICE_ID_HI"].value != null && registers["BACNET_DEVICE_ID_HI"].status == NoError)
                            {
                                // The high word is widened to uint before the shift so that the
                                // combined 32-bit ID stays unsigned and can match 0xFFFFFFFF.
                                // Example: HI 0x0001 and LO 0x0002 give 65538.
                                var l = ((uint)(ushort)registers["BACNET_DEVICE_ID_HI"].value << 16) + (ushort)registers["BACNET_DEVICE_ID_LO"].value;
                                // An all-ones ID is treated as unset and replaced by a base value
                                // plus the DIP address, with a different base for a BACnet slave.
                                // Example: a slave at address 5 shows 826133.
                                if (l == 0xFFFFFFFF)
                                {
                                    if (isBacNetSlave)
                                    {
                                        (c.Find("BacnetId", true)[0] as TextBox).Text = (826128 + (ushort)registers["ADDR_DIP_SWITCH"].value).ToString();
                                    }
                                    else
                                    {
                                        (c.Find("BacnetId", true)[0] as TextBox).Text = (826000 + (ushort)registers["ADDR_DIP_SWITCH"].value).ToString();
                                    }
                                }
                                else
                                {
                                    (c.Find("BacnetId", true)[0] as TextBox).Text = l.ToString();
                                }
                            }

                            // The Modbus address shown is the address DIP switch value itself.
                            var text1 = (c.Find("ModbusAddress", true)[0] as TextBox);
                            var modbusAddr = (ushort)registers["ADDR_DIP_SWITCH"].value;
                            text1.Text = modbusAddr.ToString();
                        }

                        // The raw value in tens of baud goes into the editable baudrate box
                        // unscaled, while actualBaudrate above shows it multiplied by ten.
                        if (registers["USER_BAUDRATE"].value != null && registers["USER_BAUDRATE"].status == NoError)
                        {
                            var baudrate = (c.Find("baudrate", true)[0] as TextBox);
                            var t = (ushort)registers["USER_BAUDRATE"].value;
                            baudrate.Text = t.ToString();
                        }

                        // Writes the firmware label with the same two-digit split used for v, so
                        // 56 shows as "5.6".
                        if (registers["MODULE_TYPE_VERSION"].value != null)
                        {
                            version = ((ushort)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                            (c.Find("FirmwareVersion", true)[0] as Label).Text = $"{version / 10}.{version % 10}";
                        }

                        // Hardware version is read only from firmware 5.6 on and is also a
                        // two-digit number, so 12 shows as "1.2". Older firmware gets a
                        // not-supported text.
                        if (v >= new Version("5.6") && registers["HARDWARE_VERSION"].value != null)
                        {
                            var hw = (ushort)registers["HARDWARE_VERSION"].value;
                            (c.Find("HARDWARE_VERSION", true)[0] as Label).Text = $"{hw / 10}.{hw % 10}";
                        }
                        else
                        {
                            (c.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                        }

                        // Frame counters are 32-bit uint values and are shown whenever present,
                        // whatever their read status.
                        if (registers["RECEIVED_FRAMES_COUNTER"].value != null)
                        {
                            var control = c.Find("RECEIVED_FRAMES_COUNTER", true);
                            var l = control[0] as TextBox;
                            var frames = (uint)registers["RECEIVED_FRAMES_COUNTER"].value;
                            l.Text = frames.ToString();
                        }

                        if (registers["ERROR_FRAMES_COUNTER"].value != null)
                        {
                            var control = c.Find("ERROR_FRAMES_COUNTER", true);
                            var errors = (uint)registers["ERROR_FRAMES_COUNTER"].value;
                            var l = control[0] as TextBox;
                            l.Text = errors.ToString();
                        }

                        if (registers["TRANSMITTED_FRAME_COUNTER"].value != null)
                        {
                            var l = c.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox;
                            var transframes = (uint)registers["TRANSMITTED_FRAME_COUNTER"].value;
                            l.Text = transframes.ToString();
                        }

                        // Uptime in seconds spans two 16-bit registers. Only HI is checked for
                        // null, so LO must already hold a value as well. HI 1 and LO 10 give 65546
                        // seconds, which is 18 h 12 min 26 s.
                        if (registers["LIVE_TIME_HI"].value != null)
                        {
                            var l = c.Find("LIVE_TIME", true)[0] as TextBox;
                            var time = (uint)(((ushort)registers["LIVE_TIME_HI"].value << 16) + (ushort)registers["LIVE_TIME_LO"].value);
                            var uptime = TimeSpan.FromSeconds(time);
                            l.Text = uptime.CustomTimeSpan();
                        }

                        // Called last on this page with the decoded firmware version, the
                        // threshold "5.0" and the control collection.
                        CheckIfModbusErrorsEnabled(v, "5.0", c);

                        break;
                    default:
                        break;
                }
            }
            else
            {
                // FIRMWARE-VERSION is parsed as a version string such as "5.6". It must be
                // non-null and have at least major and minor parts, or the Version constructor
                // throws before any page is drawn.
                var v = new Version(registers["FIRMWARE-VERSION"].value.ToString());
                switch (pageId)
                {
                    case 0:
                        // Each input has its own register numbered from 1. Any value whose text is
                        // not "0" counts as active.
                        for (byte i = 0; i < noOfDI; ++i)
                        {
                            if (registers[$"DI{i + 1}"].value != null)
                            {
                                (c.Find($"DI{i}State", true)[0] as LED).Active = registers[$"DI{i + 1}"].value.ToString() != "0";
                            }
                            if (registers[$"DI{i + 1}_COUNTER"].value != null && registers[$"DI{i + 1}_COUNTER"].status == NoError)
                            {
                                (c.Find($"DI{i}Counter", true)[0] as TextBox).Text = registers[$"DI{i + 1}_COUNTER"].value.ToString();
                            }
                        }
                        break;
                    case 1:
                        // Output state and power-up default each have their own register per
                        // output. Each is applied only when read without error, and any text other
                        // than "0" counts as on.
                        for (byte i = 0; i < noOfDO; ++i)
                        {
                            if (registers[$"DO{i + 1}"].value != null && registers[$"DO{i + 1}"].status == NoError)
                            {
                                (c.Find($"DO{i}State", true)[0] as CheckBox).Checked = registers[$"DO{i + 1}"].value.ToString() != "0";
                            }

                            if (registers[$"DO{i + 1}_DEFAULT"].value != null && registers[$"DO{i + 1}_DEFAULT"].status == NoError)
                            {
                                (c.Find($"DO{i}DefState", true)[0] as CheckBox).Checked = registers[$"DO{i + 1}_DEFAULT"].value.ToString() != "0";
                            }
                        }
                        // The watchdog value is shown as the register's text.
                        if (registers["WATCHDOG-DO"].value != null && registers["WATCHDOG-DO"].status == NoError)
                        {
                            (c.Find($"watchdog_do", true)[0] as TextBox).Text = registers["WATCHDOG-DO"].value.ToString();
                        }
                        break;
                    case 2:
                        // BACnet universal inputs page; calibration boxes use the same 5.1 cutoff
                        // as the Modbus path.
                        for (byte i = 0; i < noOfUI; ++i)
                        {
                            (c.Find($"UCI{i + 1}", true)[0] as TextBox).ReadOnly = (v < new Version("5.1"));
                            if (v >= new Version("5.1") && registers[$"UCI{i + 1}"].value != null && registers[$"UCI{i + 1}"].status == NoError)
                            {
                                // Calibration is shown with one decimal, so 3 displays as "3.0".
                                var value = Convert.ToSingle(registers[$"UCI{i + 1}"].value);
                                (c.Find($"UCI{i + 1}", true)[0] as TextBox).Text = value.ToString("0.0");
                            }
                            // The dry-contact register drives the input's LED, and any text other
                            // than "0" lights it.
                            if (registers[$"UI{i + 1}_DRY_CONTACT"].value != null)
                            {
                                (c.Find($"UI{i}State", true)[0] as LED).Active = registers[$"UI{i + 1}_DRY_CONTACT"].value.ToString() != "0";
                            }

                            if (registers[$"UI{i + 1}_TEMP_CFG"].value != null && registers[$"UI{i + 1}_TEMP_CFG"].status == NoError)
                            {
                                // The sensor type is parsed from the register's text and looked up
                                // in the BACnet table, which is separate from the Modbus one.
                                // Codes not in the table show the unknown-sensor text.
                                var sensorType = Convert.ToUInt16(registers[$"UI{i + 1}_TEMP_CFG"].value.ToString());
                                (c.Find($"UI{i}CfgLbl", true)[0] as Label).Text = UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames.ContainsKey(sensorType)
                                        ? UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames[(int)sensorType]
                                        : UIConfig.SensorTypes.UnknownSensor;
                            }

                            // The units register decides which of the three measurement labels
                            // gets the value and which two show "N/A". Any other unit code leaves
                            // all three labels unchanged.
                            if (registers[$"UI{i + 1}"].value != null && registers[$"UI{i + 1}_UNITS"].value != null)
                            {
                                var value = registers[$"UI{i + 1}"].value.ToString();
                                var units = Convert.ToUInt16(registers[$"UI{i + 1}_UNITS"].value.ToString());
                                switch (units)
                                {
                                    // Unit code 4 sends the value to the resistance label.
                                    case 4:
                                        (c.Find($"UI{i}Resistance", true)[0] as Label).Text = $"{value} Ω";
                                        (c.Find($"UI{i}Temperature", true)[0] as Label).Text = "N/A";
                                        (c.Find($"UI{i}Voltage", true)[0] as Label).Text = "N/A";
                                        break;
                                    // Codes 62 and 64 both send the value to the temperature
                                    // label. The unit text comes from
                                    // GetTemperatureUnitForBacnetFromUnits for that code.
                                    case 62:
                                    case 64:
                                        var tempMeasurementUnits = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromUnits(units);
                                        (c.Find($"UI{i}Temperature", true)[0] as Label).Text = $"{value} {tempMeasurementUnits}";
                                        (c.Find($"UI{i}Resistance", true)[0] as Label).Text = "N/A";
                                        (c.Find($"UI{i}Voltage", true)[0] as Label).Text = "N/A";
                                        break;
                                    // Unit code 124 sends the value to the voltage label with an
                                    // mV suffix.
                                    case 124:
                                        (c.Find($"UI{i}Voltage", true)[0] as Label).Text = $"{value} mV";
                                        (c.Find($"UI{i}Resistance", true)[0] as Label).Text = "N/A";
                                        (c.Find($"UI{i}Temperature", true)[0] as Label).Text = "N/A";
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // The filter setting is shown as the register's text when read without
                            // error.
                            if (registers[$"UI{i + 1}_FILTER_CFG"].value != null && registers[$"UI{i + 1}_FILTER_CFG"].status == NoError)
                            {
                                (c.Find($"UI{i}Filter", true)[0] as TextBox).Text = registers[$"UI{i + 1}_FILTER_CFG"].value.ToString();
                            }

                            if (registers[$"UI{i + 1}_RESOLUTION"].value != null && registers[$"UI{i + 1}_RESOLUTION"].status == NoError)
                            {
                                // The resolution register uses 1 for 12-bit and 2 for 16-bit. Any
                                // other value leaves both radio buttons as they were.
                                if (registers[$"UI{i + 1}_RESOLUTION"].value.ToString().Equals("1"))
                                {
                                    (c.Find($"UI{i}Resolution12", true)[0] as RadioButton).Checked = true;
                                    (c.Find($"UI{i}Resolution16", true)[0] as RadioButton).Checked = false;
                                }
                                else if (registers[$"UI{i + 1}_RESOLUTION"].value.ToString().Equals("2"))
                                {
                                    (c.Find($"UI{i}Resolution12", true)[0] as RadioButton).Checked = false;
                                    (c.Find($"UI{i}Resolution16", true)[0] as RadioButton).Checked = true;
                                }
                            }
                        }
                        break;
                    case 3:
                        // Here output configuration codes start at 1, so the index is the code
                        // minus one: 1 shows "0-10V" and 6 shows "PWM 0.01Hz".
                        var cfgLabels = new string[] {
                            "0-10V",
                            "PWM 1Hz",
                            "PWM 10Hz",
                            "PWM 100Hz",
                            "PWM 0.1Hz",
                            "PWM 0.01Hz"
                        };
                        // Calibration boxes use the same 5.1 rule as on the Modbus path.
                        for (byte i = 0; i < noOfAO; ++i)
                        {
                            (c.Find($"ACI{i + 1}", true)[0] as TextBox).ReadOnly = (v < new Version("5.1"));
                            if (v >= new Version("5.1") && registers[$"ACI{i + 1}"].value != null && registers[$"ACI{i + 1}"].status == NoError)
                            {
                                var value = Convert.ToSingle(registers[$"ACI{i + 1}"].value);
                                (c.Find($"ACI{i + 1}", true)[0] as TextBox).Text = value.ToString("0.0");
                            }

                            // There is no separate enable register here, so the state box is
                            // ticked whenever the output value is above zero. The power-up box
                            // below is set the same way from the power-up value.
                            if (registers[$"AO{i + 1}_VALUE"].value != null && registers[$"AO{i + 1}_VALUE"].status == NoError)
                            {
                                (c.Find($"AO{i}State", true)[0] as CheckBox).Checked = Convert.ToUInt16(registers[$"AO{i + 1}_VALUE"].value) > 0;
                            }

                            if (registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value != null && registers[$"AO{i + 1}_VALUE_ONPOWERUP"].status == NoError)
                            {
                                (c.Find($"AO{i}DefState", true)[0] as CheckBox).Checked = Convert.ToUInt16(registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value) > 0;
                            }

                            // The same value registers also fill the numeric text boxes, showing
                            // their text unchanged.
                            if (registers[$"AO{i + 1}_VALUE"].value != null && registers[$"AO{i + 1}_VALUE"].status == NoError)
                            {
                                (c.Find($"AO{i}Value", true)[0] as TextBox).Text = registers[$"AO{i + 1}_VALUE"].value.ToString();
                            }

                            if (registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value != null && registers[$"AO{i + 1}_VALUE_ONPOWERUP"].status == NoError)
                            {
                                (c.Find($"AO{i}DefValue", true)[0] as TextBox).Text = registers[$"AO{i + 1}_VALUE_ONPOWERUP"].value.ToString();
                            }

                            // The configuration label is updated only when the register was read
                            // without error.
                            if (registers[$"AO{i + 1}_CFG"].value != null && registers[$"AO{i + 1}_CFG"].status == NoError)
                            {
                                (c.Find($"AO{i}CfgLbl", true)[0] as Label).Text = cfgLabels[Convert.ToUInt16(registers[$"AO{i + 1}_CFG"].value.ToString()) - 1];
                            }
                        }
                        // The watchdog value is shown as the register's text.
                        if (registers["WATCHDOG-AO"].value != null && registers["WATCHDOG-AO"].status == NoError)
                        {
                            (c.Find($"watchdog_ao", true)[0] as TextBox).Text = registers["WATCHDOG-AO"].value.ToString();
                        }
                        break;
                    case 4:
                        // Firmware below 5.6 cannot report these settings, so every field gets a
                        // not-supported text and the editable ones become read-only. After either
                        // branch, uptime in seconds and the firmware text are always written.
                        if (v >= new Version("5.6"))
                        {
                            (c.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = false;
                            (c.Find("baudrateBacnet", true)[0] as TextBox).Text = registers["BAUDRATE"].value.ToString();
                            // The user baud rate box is filled only on a clean read. The hardware
                            // version that follows is formatted with one decimal and any comma
                            // replaced by a point, so cultures that use a decimal comma still show
                            // "1.2".
                            if (registers["USER_BAUDRATE"].status == NoError)
                            {
                                (c.Find("USER_BAUDRATE", true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                            }
                            (c.Find("HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers["HARDWARE_VERSION"].value)
                                .ToString("0.0").Replace(',', '.');
                            // Serial modules show frame counters from their BACnet register names;
                            // IP modules instead get editable network settings.
                            if (!isIpModule)
                            {
                                (c.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["VALID_FRAMES"].value.ToString();
                                (c.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = registers["VALID_FRAMES_NOT_FOR_US"].value.ToString();
                                (c.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["ERROR_FRAMES"].value.ToString();
                                (c.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                            }
                            else
                            {
                                (c.Find("IP", true)[0] as TextBox).ReadOnly = false;
                                (c.Find("MASK", true)[0] as TextBox).ReadOnly = false;
                                (c.Find("GATEWAY", true)[0] as TextBox).ReadOnly = false;
                                (c.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (c.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = false;
                                // Each network box is filled only when its register was read
                                // without error; otherwise it keeps its earlier text.
                                if (registers["IP"].status == NoError)
                                {
                                    (c.Find("IP", true)[0] as TextBox).Text = registers["IP"].value.ToString();
                                }
                                if (registers["MASK"].status == NoError)
                                {
                                    (c.Find("MASK", true)[0] as TextBox).Text = registers["MASK"].value.ToString();
                                }
                                if (registers["GATEWAY"].status == NoError)
                                {
                                    (c.Find("GATEWAY", true)[0] as TextBox).Text = registers["GATEWAY"].value.ToString();
                                }
                                if (registers["HTTP_PORT"].status == NoError)
                                {
                                    (c.Find("HTTP_PORT", true)[0] as TextBox).Text = registers["HTTP_PORT"].value.ToString();
                                }
                                if (registers["UDP_PORT"].status == NoError)
                                {
                                    (c.Find("UDP_PORT", true)[0] as TextBox).Text = registers["UDP_PORT"].value.ToString();
                                }
                                // The box text, fresh from the device or left from earlier, is
                                // copied into bacnetSpecialRegisters under the short keys IP, SN,
                                // GW, HP and BP. Each entry is read, changed and stored back,
                                // which keeps the change in the dictionary even if the entry type
                                // is a struct.
                                var r = bacnetSpecialRegisters["IP"];
                                r.value = (c.Find("IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = r;

                                r = bacnetSpecialRegisters["SN"];
                                r.value = (c.Find("MASK", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["SN"] = r;

                                r = bacnetSpecialRegisters["GW"];
                                r.value = (c.Find("GATEWAY", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["GW"] = r;

                                r = bacnetSpecialRegisters["HP"];
                                r.value = (c.Find("HTTP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["HP"] = r;

                                r = bacnetSpecialRegisters["BP"];
                                r.value = (c.Find("UDP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["BP"] = r;

                                r = bacnetSpecialRegisters["IP"];
                                r.value = (c.Find("IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = r;
                            }
                        }
                        else
                        {
                            (c.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = true;
                            (c.Find("baudrateBacnet", true)[0] as TextBox).Text = "Not supported by this firmware";
                            (c.Find("USER_BAUDRATE", true)[0] as TextBox).Text = "Not supported by this firmware";
                            (c.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                            // For old firmware the serial counters, or the IP network boxes, show
                            // the not-supported text instead of values.
                            if (!isIpModule)
                            {
                                (c.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (c.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (c.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (c.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                            }
                            else
                            {
                                (c.Find("IP", true)[0] as TextBox).ReadOnly = true;
                                (c.Find("MASK", true)[0] as TextBox).ReadOnly = true;
                                (c.Find("GATEWAY", true)[0] as TextBox).ReadOnly = true;
                                (c.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (c.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = true;

                                (c.Find("IP", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (c.Find("MASK", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (c.Find("GATEWAY", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (c.Find("HTTP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (c.Find("UDP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                            }
                        }

                        (c.Find("LIVE_TIME", true)[0] as TextBox).Text = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value)).CustomTimeSpan();
                        (c.Find("FirmwareVersion", true)[0] as Label).Text = registers["FIRMWARE-VERSION"].value.ToString();
                        break;
                    default:
                        break;
                }
            }
            // Lowered after every page, including page ids that match no case and write nothing.
            silentUpdate = false;
        }
    }
}
