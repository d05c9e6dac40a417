/*
 * Renders register values read from a 4U4A module into its configuration form, one page at a time:
 * page 0 universal inputs, page 1 analog outputs, page 2 communication and device data. Both
 * overrides funnel into UpdatePage, which raises silentUpdate, takes the Modbus or BACnet path by
 * isBacnetModule and lowers the flag again, also after the Modbus path's early return. With online
 * set, editable boxes pass through Shown and keep what the user typed unless their register is
 * Unchanged. Labels, LEDs and counters are written whenever their data is there. Controls are
 * looked up by name with recursive Find, so every name built here must exist on the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MixConfigurator.Classes;
using MixConfigurator.Widgets.Components;
using SFAR.LED;

namespace MixConfigurator.Modules
{
    public partial class Module4U4A : Module
    {
        /// <summary>
        /// Analog output mode names. Both paths reduce the mode number modulo the array length, so
        /// any number picks one of the six entries.
        /// </summary>
        private static readonly string[] AO_TYPES = new string[] { "0-10V", "PWM 1Hz", "PWM 10Hz", "PWM 100Hz", "PWM 0.1Hz", "PWM 0.01Hz" };

        /// <summary>
        /// <para>Shows a freshly read page in the GUI controls.</para>
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            UpdatePage(page, false);
        }

        /// <summary>
        /// <para>Online refresh of one page: as updateControlsPageByPage, but values the user is editing (status not Unchanged) stay as typed.</para>
        /// </summary>
        protected override void updateControls(int pageId)
        {
            UpdatePage(pageId, true);
        }

        /// <summary>
        /// True when the register has a value and, in an online refresh, its status is Unchanged;
        /// offline only the null check applies. This gates the editable fields.
        /// </summary>
        private bool Shown(Reg reg, bool online)
        {
            return reg.value != null && (!online || reg.status == RegisterStatus.Unchanged);
        }

        private void UpdatePage(int page, bool online)
        {
            // Stays raised while controls are written and is lowered only after either path has
            // returned.
            silentUpdate = true;
            Control.ControlCollection controls = GetControls().Controls;
            if (!isBacnetModule)
            {
                UpdateModbusPage(controls, page, online);
            }
            else
            {
                UpdateBacnetPage(controls, page, online);
            }
            silentUpdate = false;
        }

        private void UpdateModbusPage(Control.ControlCollection controls, int page, bool online)
        {
            // No page is drawn until the type/version register has been read, since the firmware
            // version taken from it gates several displays.
            if (registers["MODULE_TYPE_VERSION"].value == null)
            {
                return;
            }
            // The high byte holds the firmware version as a two-digit decimal: 0x3A05 has high
            // byte 0x3A = 58, which gives Version 5.8.
            int fw = (Convert.ToUInt16(registers["MODULE_TYPE_VERSION"].value) & 0xFF00) >> 8;
            Version fwVersion = new Version(string.Format("{0}.{1}", fw / 10, fw % 10));
            switch (page)
            {
                case 0:
                    // Flag bits, _VOLTAGE, _RESISTANCE and _TEMP use the zero-based i, while
                    // _TEMP_CFG and _FILTER_CFG use i + 1; control names are zero-based. Bit i of
                    // the flag word lights the LED of input i, so 0x0005 lights inputs 0 and 2.
                    for (int i = 0; i < noOfUI; i++)
                    {
                        if (registers["UNIVERSAL_INPUT_FLAG"].value != null)
                            ((LED)controls.Find(string.Format("UI{0}State", i), true)[0]).Active = (Convert.ToUInt16(registers["UNIVERSAL_INPUT_FLAG"].value) & (1 << i)) != 0;
                        if (registers[string.Format("UI{0}_VOLTAGE", i)].value != null)
                            ((Label)controls.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = string.Format("{0} mV", registers[string.Format("UI{0}_VOLTAGE", i)].value);
                        Reg cfg = registers[string.Format("UI{0}_TEMP_CFG", i + 1)];
                        if (cfg.value != null)
                        {
                            // Only the low seven bits pick the sensor, so 0x85 names sensor 5.
                            // Codes missing from the table show UnknownSensor.
                            int sensor = Convert.ToInt32(cfg.value) & 0x7F;
                            ((Label)controls.Find(string.Format("UI{0}CfgLbl", i), true)[0]).Text = UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(sensor) ? UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[sensor] : UIConfig.SensorTypes.UnknownSensor;
                            // The unit kept here also feeds the temperature label after this
                            // block. That label is written even without a config and reads _TEMP
                            // as signed tenths: -25 shows -2.5, and a missing value shows 0.
                            universalInputTemperatureUnits[i] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(sensor, universalInputTemperatureUnits[i]);
                            // A missing resistance shows 0. Sensors with 16-bit accuracy on
                            // firmware 4.0 or later report tenths of an ohm, so 1234 shows 123.4
                            // Ω.
                            uint resistance = (uint)(registers[string.Format("UI{0}_RESISTANCE", i)].value ?? 0u);
                            ((Label)controls.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = (UIConfig.SensorTypes.SensorsWith16BitAccuracy.Contains(sensor) && fwVersion >= new Version("4.0"))
                                ? string.Format("{0:0.0} Ω", resistance / 10.0) : string.Format("{0} Ω", resistance);
                        }
                        ((Label)controls.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = string.Format("{0} {1}", (short)(registers[string.Format("UI{0}_TEMP", i)].value ?? (short)0) / 10.0, universalInputTemperatureUnits[i]);
                        if (Shown(registers[string.Format("UI{0}_FILTER_CFG", i + 1)], online))
                            ((TextBox)controls.Find(string.Format("UI{0}Filter", i), true)[0]).Text = registers[string.Format("UI{0}_FILTER_CFG", i + 1)].value.ToString();
                        if (Shown(registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"], online))
                        {
                            // A set bit i means 16-bit and a clear bit means 12-bit; exactly one
                            // radio button of the pair is checked.
                            bool bits16 = (Convert.ToUInt16(registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value) & (1 << i)) != 0;
                            ((RadioButton)controls.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = !bits16;
                            ((RadioButton)controls.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = bits16;
                        }
                    }
                    // The input increment boxes are filled from specialRegisters keys that start
                    // with UCI.
                    UpdateCovIncrements(controls, "UCI", online);
                    break;
                case 1:
                    // State and power-up state are bit i of two flag words. The value, power-up
                    // value and config registers use i + 1, while the hand value register uses i.
                    for (int i = 0; i < noOfAO; i++)
                    {
                        if (Shown(registers["ANALOG_OUTPUT_FLAG"], online))
                            ((CheckBox)controls.Find(string.Format("AO{0}State", i), true)[0]).Checked = (Convert.ToUInt16(registers["ANALOG_OUTPUT_FLAG"].value) & (1 << i)) != 0;
                        if (Shown(registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"], online))
                            ((CheckBox)controls.Find(string.Format("AO{0}DefState", i), true)[0]).Checked = (Convert.ToUInt16(registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value) & (1 << i)) != 0;
                        if (Shown(registers[string.Format("AO{0}_VALUE", i + 1)], online))
                            ((TextBox)controls.Find(string.Format("AO{0}Value", i), true)[0]).Text = registers[string.Format("AO{0}_VALUE", i + 1)].value.ToString();
                        if (Shown(registers[string.Format("AO{0}_VALUE_ONPOWERUP", i + 1)], online))
                            ((TextBox)controls.Find(string.Format("AO{0}DefValue", i), true)[0]).Text = registers[string.Format("AO{0}_VALUE_ONPOWERUP", i + 1)].value.ToString();
                        // The mode label is read-only, so it ignores the online rule. Config 7
                        // gives index 7 % 6 = 1, which is PWM 1Hz.
                        if (registers[string.Format("AO{0}_CFG", i + 1)].value != null)
                            ((Label)controls.Find(string.Format("AO{0}CfgLbl", i), true)[0]).Text = AO_TYPES[Convert.ToUInt16(registers[string.Format("AO{0}_CFG", i + 1)].value) % AO_TYPES.Length];
                        // Needs both the output's hand value and bit i of the shared hand status
                        // word; if either is missing, the label keeps its text.
                        if (registers[string.Format("AO{0}_HAND_VALUE", i)].value != null && registers["OUTPUT_HAND_STATUS"].value != null)
                            ((AnalogHandLabel)controls.Find(string.Format("AO{0}HandState", i), true)[0]).setState(Convert.ToUInt16(registers[string.Format("AO{0}_HAND_VALUE", i)].value),
                                (Convert.ToUInt16(registers["OUTPUT_HAND_STATUS"].value) & (1 << i)) != 0);
                    }
                    if (Shown(registers["WATCHDOG-AO"], online))
                        ((TextBox)controls.Find("watchdog", true)[0]).Text = registers["WATCHDOG-AO"].value.ToString();
                    UpdateCovIncrements(controls, "ACI", online);
                    break;
                case 2:
                    UpdateModbusCommunication(controls, fwVersion, online);
                    break;
            }
        }

        /// <summary>
        /// Copies each special register whose key starts with prefix into the text box named
        /// exactly as the key. It applies the same rule as Shown and walks a copy of the key list.
        /// </summary>
        private void UpdateCovIncrements(Control.ControlCollection controls, string prefix, bool online)
        {
            foreach (string name in new List<string>(specialRegisters.Keys))
            {
                if (name.StartsWith(prefix) && specialRegisters[name].value != null && (!online || specialRegisters[name].status == RegisterStatus.Unchanged))
                {
                    ((TextBox)controls.Find(name, true)[0]).Text = specialRegisters[name].value.ToString();
                }
            }
        }

        /// <summary>
        /// Fills the communication page. The DIP word is decoded twice: its low three bits give a
        /// fixed baud rate, and bits 3-4 give the protocol, which either unlocks the serial fields
        /// or fills them with fixed values. isBacNetSlave is set before the BACnet device ID is
        /// derived, because that ID depends on it.
        /// </summary>
        private void UpdateModbusCommunication(Control.ControlCollection controls, Version fwVersion, bool online)
        {
            ((Label)controls.Find("FirmwareVersion", true)[0]).Text = fwVersion.ToString();
            // The hardware version is read only from firmware 5.6 and is a two-digit decimal, so
            // 23 shows 2.3. With 5.6 or later and no value yet, the label keeps its text.
            if (fwVersion >= new Version("5.6") && registers["HARDWARE_VERSION"].value != null)
            {
                int hw = Convert.ToUInt16(registers["HARDWARE_VERSION"].value);
                ((Label)controls.Find("HARDWARE_VERSION", true)[0]).Text = string.Format("{0}.{1}", hw / 10, hw % 10);
            }
            else if (fwVersion < new Version("5.6"))
            {
                ((Label)controls.Find("HARDWARE_VERSION", true)[0]).Text = "Not supported by this firmware";
            }
            if (isIpModule)
            {
                // Bit 8 of STOP_BITS holds biasing, which is available from firmware 6.0. For
                // example, 0x0102 means biasing is on, and its low byte 2 is the stop-bits value
                // used below.
                CheckBox biasing = (CheckBox)controls.Find("RS485_BIASING", true)[0];
                biasing.Enabled = fwVersion >= new Version("6.0");
                if (biasing.Enabled && Shown(registers["STOP_BITS"], online))
                    biasing.Checked = (Convert.ToUInt16(registers["STOP_BITS"].value) & 0x100) == 0x100;
            }

            TextBox actual = (TextBox)controls.Find("actualBaudrate", true)[0];
            // A missing DIP word counts as 0, so the user baud rate is shown instead. That rate is
            // stored in tens, so 960 shows as 9600 baud.
            int dip = registers["CFG_DIP_SWITCH"].value != null ? Convert.ToUInt16(registers["CFG_DIP_SWITCH"].value) : 0;
            // Indexed by the low three DIP bits. Entry 0 is never shown, because a zero selection
            // falls back to the user rate. DIP 0x1E has low bits 6, which gives 9600 baud.
            int[] dipBaudrates = { 0, 19200, 4800, 57600, 76800, 38400, 9600, 115200 };
            if ((dip & 0x07) != 0)
                actual.Text = dipBaudrates[dip & 0x07] + " baud";
            else if (registers["USER_BAUDRATE"].value != null)
                actual.Text = (Convert.ToUInt16(registers["USER_BAUDRATE"].value) * 10) + " baud";

            // For 0x1E, (30 >> 3) & 3 = 3, which marks a BACnet slave and picks the last protocol
            // label; on IP modules that label reads BACnet.
            isBacNetSlave = ((dip >> 3) & 0x03) == 3;
            string[] protocols = { "Modbus RTU", "BACnet", "Modbus ASCII", isIpModule ? "BACnet" : "BACnet SLAVE" };
            string protocol = protocols[(dip >> 3) & 0x03];
            if (!isIpModule)
                ((TextBox)controls.Find("ProtocolType", true)[0]).Text = protocol;

            // Only Modbus RTU and ASCII allow editing stop bits, data bits, parity and response
            // delay. Under other protocols these fields are disabled and given fixed values, even
            // online.
            bool modbus = protocol.Contains("Modbus");
            foreach (string name in new string[] { "stopbits", "databits", "parity", "response" })
                controls.Find(name, true)[0].Enabled = modbus;
            if (modbus)
            {
                // A low byte of 2 selects the second stop-bits entry; any other value selects the
                // first.
                if (Shown(registers["STOP_BITS"], online))
                    ((ComboBox)controls.Find("stopbits", true)[0]).SelectedIndex = (Convert.ToUInt16(registers["STOP_BITS"].value) & 0xFF) == 2 ? 1 : 0;
                // Data bits are offset by 7, so 8 selects entry 1. Parity is used directly as the
                // combo index.
                if (Shown(registers["DATA_BITS"], online))
                    ((ComboBox)controls.Find("databits", true)[0]).SelectedIndex = Convert.ToUInt16(registers["DATA_BITS"].value) - 7;
                if (Shown(registers["PARITY_BITS"], online))
                    ((ComboBox)controls.Find("parity", true)[0]).SelectedIndex = Convert.ToUInt16(registers["PARITY_BITS"].value);
                if (Shown(registers["RESPONSE_DELAY"], online))
                    ((TextBox)controls.Find("response", true)[0]).Text = registers["RESPONSE_DELAY"].value.ToString();
            }
            else
            {
                ((ComboBox)controls.Find("stopbits", true)[0]).Text = "1";
                ((ComboBox)controls.Find("databits", true)[0]).Text = "8";
                ((ComboBox)controls.Find("parity", true)[0]).Text = "None";
                ((TextBox)controls.Find("response", true)[0]).Text = "0";
            }

            // This box shows the raw stored rate in tens of baud, unlike the converted actual rate
            // above.
            if (Shown(registers["USER_BAUDRATE"], online))
                ((TextBox)controls.Find("baudrate", true)[0]).Text = registers["USER_BAUDRATE"].value.ToString();
            if (!isIpModule && registers["ADDR_DIP_SWITCH"].value != null)
                ((TextBox)controls.Find("ModbusAddress", true)[0]).Text = registers["ADDR_DIP_SWITCH"].value.ToString();
            // HI and LO form the 32-bit ID, so HI 1 and LO 2 give 65538. All ones means there is
            // no explicit ID. The box then shows a base picked by isBacNetSlave and isIpModule
            // plus the DIP BACnet address, or keeps its text if that address is missing.
            if (Shown(registers["BACNET_DEVICE_ID_LO"], online) && Shown(registers["BACNET_DEVICE_ID_HI"], online))
            {
                uint deviceId = ((uint)Convert.ToUInt16(registers["BACNET_DEVICE_ID_HI"].value) << 16) + Convert.ToUInt16(registers["BACNET_DEVICE_ID_LO"].value);
                if (deviceId == 0xFFFFFFFF && registers["ADDR_DIP_BACNET"].value != null)
                    ((TextBox)controls.Find("BacnetId", true)[0]).Text = ((isBacNetSlave ? (isIpModule ? 826126 : 826128) : 826000) + Convert.ToUInt16(registers["ADDR_DIP_BACNET"].value)).ToString();
                else if (deviceId != 0xFFFFFFFF)
                    ((TextBox)controls.Find("BacnetId", true)[0]).Text = deviceId.ToString();
            }

            // Frame counters are read-only and are copied whenever present, online or not.
            foreach (string name in new string[] { "RECEIVED_FRAMES_COUNTER", "ERROR_FRAMES_COUNTER", "TRANSMITTED_FRAME_COUNTER" })
            {
                if (registers[name].value != null)
                    ((TextBox)controls.Find(name, true)[0]).Text = registers[name].value.ToString();
            }
            // Uptime is a 32-bit count of seconds split over two registers; HI 1 and LO 0 give
            // 65536 s.
            if (registers["LIVE_TIME_HI"].value != null && registers["LIVE_TIME_LO"].value != null)
            {
                TimeSpan liveTime = TimeSpan.FromSeconds(((uint)Convert.ToUInt16(registers["LIVE_TIME_HI"].value) << 16) + Convert.ToUInt16(registers["LIVE_TIME_LO"].value));
                ((TextBox)controls.Find("LIVE_TIME", true)[0]).Text = liveTime.CustomTimeSpan();
            }
            CheckIfModbusErrorsEnabled(fwVersion, "5.0", controls);
        }

        /// <summary>
        /// BACnet values are read as objects without null tests, so every register a page uses must
        /// already hold a value. The firmware version comes as a version string.
        /// </summary>
        private void UpdateBacnetPage(Control.ControlCollection controls, int page, bool online)
        {
            Version fwVersion = new Version(registers["FIRMWARE-VERSION"].value.ToString());
            switch (page)
            {
                case 0:
                    // Registers here are numbered i + 1 and controls i. Any dry-contact text other
                    // than "0" lights the LED.
                    for (int i = 0; i < noOfUI; i++)
                    {
                        ((LED)controls.Find(string.Format("UI{0}State", i), true)[0]).Active = registers[string.Format("UI{0}_DRY_CONTACT", i + 1)].value.ToString() != "0";
                        string value = registers[string.Format("UI{0}", i + 1)].value.ToString();
                        // The units code decides which single label shows the value: 4 with Ω, 62
                        // or 64 as a temperature, and 124 in mV; the other two labels read N/A.
                        // For example, units 124 with value 512 show 512 mV.
                        ushort units = Convert.ToUInt16(registers[string.Format("UI{0}_UNITS", i + 1)].value.ToString());
                        ((Label)controls.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = units == 4 ? value + " Ω" : "N/A";
                        ((Label)controls.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = (units == 62 || units == 64) ? value + " " + UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromUnits(units) : "N/A";
                        ((Label)controls.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = units == 124 ? value + " mV" : "N/A";

                        ushort sensor = Convert.ToUInt16(registers[string.Format("UI{0}_TEMP_CFG", i + 1)].value.ToString());
                        ((Label)controls.Find(string.Format("UI{0}CfgLbl", i), true)[0]).Text = UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames.ContainsKey(sensor) ? UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames[sensor] : UIConfig.SensorTypes.UnknownSensor;
                        if (Shown(registers[string.Format("UI{0}_FILTER_CFG", i + 1)], online))
                            ((TextBox)controls.Find(string.Format("UI{0}Filter", i), true)[0]).Text = registers[string.Format("UI{0}_FILTER_CFG", i + 1)].value.ToString();
                        if (Shown(registers[string.Format("UI{0}_RESOLUTION", i + 1)], online))
                        {
                            // Resolution here is a value, not a bit: "1" means 12-bit and anything
                            // else means 16-bit.
                            bool bits12 = registers[string.Format("UI{0}_RESOLUTION", i + 1)].value.ToString() == "1";
                            ((RadioButton)controls.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = bits12;
                            ((RadioButton)controls.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = !bits12;
                        }
                        // The increment register is shown with one decimal, so 2 appears as 2.0.
                        if (Shown(registers[string.Format("UCI{0}", i + 1)], online))
                            ((TextBox)controls.Find(string.Format("UCI{0}", i + 1), true)[0]).Text = Convert.ToSingle(registers[string.Format("UCI{0}", i + 1)].value).ToString("0.0");
                    }
                    break;
                case 1:
                    for (int i = 0; i < noOfAO; i++)
                    {
                        // The state box follows the value and is on when the value is above zero,
                        // under the same Shown check. The power-up pair below works the same way.
                        Reg value = registers[string.Format("AO{0}_VALUE", i + 1)];
                        if (Shown(value, online))
                        {
                            ((CheckBox)controls.Find(string.Format("AO{0}State", i), true)[0]).Checked = Convert.ToSingle(value.value) > 0;
                            ((TextBox)controls.Find(string.Format("AO{0}Value", i), true)[0]).Text = value.value.ToString();
                        }
                        Reg def = registers[string.Format("AO{0}_VALUE_ONPOWERUP", i + 1)];
                        if (Shown(def, online))
                        {
                            ((CheckBox)controls.Find(string.Format("AO{0}DefState", i), true)[0]).Checked = Convert.ToSingle(def.value) > 0;
                            ((TextBox)controls.Find(string.Format("AO{0}DefValue", i), true)[0]).Text = def.value.ToString();
                        }
                        // BACnet types are one-based: (type + 5) % 6 maps 1 to 0-10V and 6 to PWM
                        // 0.01Hz. The hand value is truncated to ushort, so 37.8 becomes 37.
                        ushort type = Convert.ToUInt16(registers[string.Format("AO{0}_CFG", i + 1)].value.ToString());
                        ((Label)controls.Find(string.Format("AO{0}CfgLbl", i), true)[0]).Text = AO_TYPES[(type + AO_TYPES.Length - 1) % AO_TYPES.Length];
                        ((AnalogHandLabel)controls.Find(string.Format("AO{0}HandState", i), true)[0]).setState((ushort)Convert.ToSingle(registers[string.Format("AO{0}_HAND_VALUE", i + 1)].value));
                        if (Shown(registers[string.Format("ACI{0}", i + 1)], online))
                            ((TextBox)controls.Find(string.Format("ACI{0}", i + 1), true)[0]).Text = Convert.ToSingle(registers[string.Format("ACI{0}", i + 1)].value).ToString("0.0");
                    }
                    if (Shown(registers["WATCHDOG-AO"], online))
                        ((TextBox)controls.Find("watchdog", true)[0]).Text = registers["WATCHDOG-AO"].value.ToString();
                    break;
                case 2:
                    // Baud rate, hardware version, counters and network settings need firmware
                    // 5.6; older firmware shows a fixed message and locks the editable boxes. The
                    // hardware version gets one decimal, with any comma turned into a dot. Uptime
                    // and the firmware label are written for any version.
                    bool supported = fwVersion >= new Version("5.6");
                    ((TextBox)controls.Find("USER_BAUDRATE", true)[0]).ReadOnly = !supported;
                    ((TextBox)controls.Find("baudrateBacnet", true)[0]).Text = supported ? registers["BAUDRATE"].value.ToString() : "Not supported by this firmware";
                    // On unsupported firmware the message is written even during an online
                    // refresh, since the box is then read-only.
                    if (!supported || Shown(registers["USER_BAUDRATE"], online))
                        ((TextBox)controls.Find("USER_BAUDRATE", true)[0]).Text = supported ? registers["USER_BAUDRATE"].value.ToString() : "Not supported by this firmware";
                    ((Label)controls.Find("HARDWARE_VERSION", true)[0]).Text = supported ? Convert.ToDouble(registers["HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.') : "Not supported by this firmware";
                    if (!isIpModule)
                    {
                        // Each row pairs a control name with the register whose value it shows.
                        string[,] counters = { { "RECEIVED_FRAMES_COUNTER", "VALID_FRAMES" }, { "VALID_FRAMES_NOT_FOR_US", "VALID_FRAMES_NOT_FOR_US" }, { "ERROR_FRAMES_COUNTER", "ERROR_FRAMES" }, { "TRANSMITTED_FRAME_COUNTER", "TRANSMITTED_FRAMES" } };
                        for (int c = 0; c < counters.GetLength(0); c++)
                            ((TextBox)controls.Find(counters[c, 0], true)[0]).Text = supported ? registers[counters[c, 1]].value.ToString() : "Not supported by this firmware";
                    }
                    else
                    {
                        // Each row holds the control and register name plus a
                        // bacnetSpecialRegisters key. After each box is updated, its text is
                        // stored back into that special entry. The entry therefore mirrors
                        // whatever the box shows, including the message or a pending edit.
                        string[,] net = { { "IP", "IP" }, { "MASK", "SN" }, { "GATEWAY", "GW" }, { "HTTP_PORT", "HP" }, { "UDP_PORT", "BP" } };
                        for (int n = 0; n < net.GetLength(0); n++)
                        {
                            TextBox tb = (TextBox)controls.Find(net[n, 0], true)[0];
                            tb.ReadOnly = !supported;
                            if (!supported)
                                tb.Text = "Not supported by this firmware";
                            else if (Shown(registers[net[n, 0]], online))
                                tb.Text = registers[net[n, 0]].value.ToString();
                            Reg special = bacnetSpecialRegisters[net[n, 1]];
                            special.value = tb.Text;
                            bacnetSpecialRegisters[net[n, 1]] = special;
                        }
                        // On old firmware the box is disabled and unchecked. Otherwise it is
                        // checked when the register text equals "true", ignoring case.
                        CheckBox biasing = (CheckBox)controls.Find("RS485_BIASING", true)[0];
                        biasing.Enabled = supported;
                        if (!supported)
                            biasing.Checked = false;
                        else if (Shown(registers["RS485_BIASING"], online))
                            biasing.Checked = registers["RS485_BIASING"].value.ToString().ToLower().Equals("true");
                    }
                    ((TextBox)controls.Find("LIVE_TIME", true)[0]).Text = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value)).CustomTimeSpan();
                    ((Label)controls.Find("FirmwareVersion", true)[0]).Text = registers["FIRMWARE-VERSION"].value.ToString();
                    break;
            }
        }
    }
}
