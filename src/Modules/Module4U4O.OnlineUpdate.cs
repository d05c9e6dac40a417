/*
 * Refreshes one page of the 4U4O module form from polled register values, on the Modbus or BACnet
 * path chosen by isBacnetModule. Page 0 covers universal inputs with their setpoint, hysteresis,
 * time and blocking settings, page 1 the digital outputs, and page 2 communication and device
 * data. silentUpdate is raised for the whole call and lowered at the end, and also before the
 * early return taken while the Modbus version register is empty. Editable boxes are written only
 * when their register's status is OK, so a value the user is changing stays as typed. Read-only
 * labels, LEDs and counters follow every poll.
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
        /// <para>Online refresh of one page: like updateControlsPageByPage, but a value the user is editing (status not OK) is left alone.</para>
        /// </summary>
        protected override void updateControls(int pageId)
        {
            // Raised for the whole refresh; the early return below lowers it before leaving.
            silentUpdate = true;
            Control.ControlCollection CC = GetControls().Controls;
            if (!isBacnetModule)
            {
                if (registers["MODULE_TYPE_VERSION"].value == null)
                {
                    silentUpdate = false;
                    return;
                }
                // The high byte holds the firmware version as a two-digit decimal: high byte 0x38
                // = 56 gives 5.6 in fwToUse. The integer form is kept for the firmware label on
                // page 2.
                int fwVersion = (Convert.ToUInt16(registers["MODULE_TYPE_VERSION"].value) & 0xFF00) >> 8;
                Version fwToUse = new Version(string.Format("{0}.{1}", fwVersion / 10, fwVersion % 10));
                switch (pageId)
                {
                    case 0:
                        // Bit i of each flag word maps to input i. The _VOLTAGE, _RESISTANCE and
                        // _TEMP registers use index i, while the other per-input registers use i +
                        // 1; control names use i.
                        for (byte i = 0; i < noOfUI; i++)
                        {
                            if (registers["UNIVERSAL_INPUT_FLAG"].value != null)
                                ((LED)CC.Find(string.Format("UI{0}State", i), true)[0]).Active = Convert.ToBoolean(Convert.ToUInt16(registers["UNIVERSAL_INPUT_FLAG"].value) & (1 << i));
                            if (registers[string.Format("UI{0}_VOLTAGE", i)].value != null)
                                ((Label)CC.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = string.Format("{0} mV", Convert.ToUInt16(registers[string.Format("UI{0}_VOLTAGE", i)].value));

                            if (registers[string.Format("UI{0}_TEMP_CFG", i + 1)].value != null)
                            {
                                // The low seven bits select the sensor, so 0x85 names sensor 5.
                                // Its unit is stored per input and also shown on the setpoint and
                                // difference labels after this block, which are written even
                                // without a config, using the last stored unit.
                                int sensor = Convert.ToInt32(registers[string.Format("UI{0}_TEMP_CFG", i + 1)].value) & 0x7F;
                                ((Label)CC.Find(string.Format("UI{0}CfgLbl", i), true)[0]).Text = UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(sensor) ? UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[sensor] : UIConfig.SensorTypes.UnknownSensor;
                                // The temperature register holds signed tenths, so -25 shows -2.5
                                // and a missing value shows 0.
                                universalInputTemperatureUnits[i] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(sensor, universalInputTemperatureUnits[i]);
                                ((Label)CC.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = string.Format("{0} {1}", (short)(registers[string.Format("UI{0}_TEMP", i)].value ?? (short)0) / 10.0, universalInputTemperatureUnits[i]);
                                uint resistance = (uint)(registers[string.Format("UI{0}_RESISTANCE", i)].value ?? 0u);
                                // Sensors with 16-bit accuracy on firmware 4.0 or later report
                                // tenths of an ohm, so 1234 shows 123.4 Ω. Others show whole ohms,
                                // and a missing value shows 0.
                                if (UIConfig.SensorTypes.SensorsWith16BitAccuracy.Contains(sensor) && fwToUse >= new Version("4.0"))
                                    ((Label)CC.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = string.Format("{0:0.0} Ω", resistance / 10.0);
                                else
                                    ((Label)CC.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = string.Format("{0} Ω", resistance);
                            }
                            ((Label)CC.Find(string.Format("UniversalInput{0}Setpoint", i), true)[0]).Text = universalInputTemperatureUnits[i];
                            ((Label)CC.Find(string.Format("UniversalInput{0}Difference", i), true)[0]).Text = universalInputTemperatureUnits[i];

                            // Each editable setting is written only when its register has a value
                            // and status OK; one Reg variable is reused for each setting.
                            Reg reg = registers[string.Format("UI{0}_TIME", i + 1)];
                            if (reg.value != null && reg.status == RegisterStatus.OK)
                                ((TextBox)CC.Find(string.Format("UI{0}_TIME", i), true)[0]).Text = Convert.ToUInt16(reg.value).ToString();
                            reg = registers[string.Format("UI{0}_SETPOINT", i + 1)];
                            // The setpoint is signed tenths shown with one decimal, so -55 shows
                            // -5.5.
                            if (reg.value != null && reg.status == RegisterStatus.OK)
                                ((TextBox)CC.Find(string.Format("UI{0}Setpoint", i), true)[0]).Text = (Convert.ToInt16(reg.value) / 10.0f).ToString("0.0");
                            reg = registers[string.Format("UI{0}_HYSTERESIS", i + 1)];
                            // The hysteresis is unsigned tenths, so 15 shows 1.5.
                            if (reg.value != null && reg.status == RegisterStatus.OK)
                                ((TextBox)CC.Find(string.Format("UI{0}Hysteresis", i), true)[0]).Text = (Convert.ToUInt16(reg.value) / 10.0f).ToString("0.0");
                            reg = registers[string.Format("UI{0}_INPUT_MODE", i + 1)];
                            // The raw input mode is handed to setCombo for the input's mode combo
                            // box.
                            if (reg.value != null && reg.status == RegisterStatus.OK)
                                setCombo((ComboBox)CC.Find(string.Format("UI{0}_CFG", i), true)[0], Convert.ToUInt16(reg.value));
                            reg = registers[string.Format("UI{0}_FILTER_CFG", i + 1)];
                            if (reg.value != null && reg.status == RegisterStatus.OK)
                                ((TextBox)CC.Find(string.Format("UI{0}Filter", i), true)[0]).Text = Convert.ToUInt16(reg.value).ToString();

                            // Blocking, command and resolution are flag words shared by all inputs
                            // and read through bit i. A set resolution bit means 16-bit.
                            if (registers["INPUT_BLOCKING"].value != null && registers["INPUT_BLOCKING"].status == RegisterStatus.OK)
                                ((CheckBox)CC.Find(string.Format("UI{0}Block", i), true)[0]).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["INPUT_BLOCKING"].value) & (1 << i));
                            if (registers["DIGITAL_COMMAND"].value != null && registers["DIGITAL_COMMAND"].status == RegisterStatus.OK)
                                ((CheckBox)CC.Find(string.Format("UI{0}Flag", i), true)[0]).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["DIGITAL_COMMAND"].value) & (1 << i));
                            if (registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value != null && registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].status == RegisterStatus.OK)
                            {
                                bool bits16 = Convert.ToBoolean(Convert.ToUInt16(registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value) & (1 << i));
                                ((RadioButton)CC.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = !bits16;
                                ((RadioButton)CC.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = bits16;
                            }
                        }
                        // Increment boxes keyed UCI in specialRegisters are filled only from
                        // firmware 5.0, walking a copy of the key list. Each key must name a text
                        // box on the form.
                        if (fwToUse >= new Version("5.0"))
                        {
                            foreach (string key in new List<string>(specialRegisters.Keys))
                            {
                                if (specialRegisters[key].value != null && specialRegisters[key].status == RegisterStatus.OK && key.StartsWith("UCI"))
                                    ((TextBox)CC.Find(key, true)[0]).Text = specialRegisters[key].value.ToString();
                            }
                        }
                        break;
                    case 1:
                        // Output state and power-up state are bit i of two flag words and follow
                        // the OK rule. The hand state is display-only and is written whenever
                        // present.
                        for (byte i = 0; i < noOfDO; i++)
                        {
                            if (registers["DIGITAL_OUTPUT"].value != null && registers["DIGITAL_OUTPUT"].status == RegisterStatus.OK)
                                ((CheckBox)CC.Find(string.Format("DO{0}State", i), true)[0]).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["DIGITAL_OUTPUT"].value) & (1 << i));
                            if (registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value != null && registers["DIGITAL_OUTPUT_STATEONPOWERUP"].status == RegisterStatus.OK)
                                ((CheckBox)CC.Find(string.Format("DO{0}DefState", i), true)[0]).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value) & (1 << i));
                            // Hand status packs two bits per output, and output i is (status >>
                            // 2i) & 3. For example, status 0x0C gives 3 for output 1 and 0 for
                            // output 0.
                            if (registers["OUTPUT_HAND_STATUS"].value != null)
                                ((HandLabel)CC.Find(string.Format("DO{0}HandState", i), true)[0]).setState((ushort)((Convert.ToUInt16(registers["OUTPUT_HAND_STATUS"].value) & (3 << i * 2)) >> i * 2));
                        }
                        // The watchdog time is shared by all outputs and set once after the loop.
                        if (registers["WATCHDOG_TIME_CFG"].value != null && registers["WATCHDOG_TIME_CFG"].status == RegisterStatus.OK)
                            ((TextBox)CC.Find("watchdog", true)[0]).Text = (Convert.ToUInt16(registers["WATCHDOG_TIME_CFG"].value)).ToString();
                        break;
                    case 2:
                        ((Label)CC.Find("FirmwareVersion", true)[0]).Text = string.Format("{0}.{1}", fwVersion / 10, fwVersion % 10);
                        // The hardware version exists from firmware 5.6 and is a two-digit
                        // decimal, so 23 shows 2.3. With 5.6 or later and no value yet, the label
                        // keeps its text.
                        if (fwToUse >= new Version("5.6") && registers["HARDWARE_VERSION"].value != null)
                        {
                            int hwVersion = Convert.ToUInt16(registers["HARDWARE_VERSION"].value);
                            ((Label)CC.Find("HARDWARE_VERSION", true)[0]).Text = string.Format("{0}.{1}", hwVersion / 10, hwVersion % 10);
                        }
                        else if (fwToUse < new Version("5.6"))
                            ((Label)CC.Find("HARDWARE_VERSION", true)[0]).Text = "Not supported by this firmware";

                        if (registers["USER_BAUDRATE"].value != null && registers["USER_BAUDRATE"].status == RegisterStatus.OK)
                            ((TextBox)CC.Find("baudrate", true)[0]).Text = (Convert.ToUInt16(registers["USER_BAUDRATE"].value)).ToString();
                        // The response delay is refreshed only while its box is enabled.
                        if (registers["RESPONSE_DELAY"].value != null && registers["RESPONSE_DELAY"].status == RegisterStatus.OK && ((TextBox)CC.Find("response", true)[0]).Enabled)
                            ((TextBox)CC.Find("response", true)[0]).Text = (Convert.ToUInt16(registers["RESPONSE_DELAY"].value)).ToString();
                        // The DIP address is read-only and is copied whenever present.
                        if (!isIpModule && registers["ADDR_DIP_SWITCH"].value != null)
                            ((TextBox)CC.Find("ModbusAddress", true)[0]).Text = (Convert.ToUInt16(registers["ADDR_DIP_SWITCH"].value)).ToString();
                        if (registers["BACNET_DEVICE_ID_HI"].value != null && registers["BACNET_DEVICE_ID_LO"].value != null
                            && registers["BACNET_DEVICE_ID_HI"].status == RegisterStatus.OK && registers["BACNET_DEVICE_ID_LO"].status == RegisterStatus.OK)
                        {
                            // HI and LO form a 32-bit ID, so HI 1 and LO 2 give 65538. All ones
                            // means there is no explicit ID. The box then shows a base picked by
                            // isBacNetSlave and isIpModule plus the DIP address, or keeps its text
                            // if that address is missing. isBacNetSlave is not assigned in this
                            // method, so its current value decides.
                            uint deviceId = ((uint)Convert.ToUInt16(registers["BACNET_DEVICE_ID_HI"].value) << 16) + Convert.ToUInt16(registers["BACNET_DEVICE_ID_LO"].value);
                            if (deviceId == uint.MaxValue)
                            {
                                if (registers["ADDR_DIP_SWITCH"].value != null)
                                    ((TextBox)CC.Find("BacnetId", true)[0]).Text = (((isBacNetSlave && !isIpModule) ? 826128 : 826000) + Convert.ToUInt16(registers["ADDR_DIP_SWITCH"].value)).ToString();
                            }
                            else
                                ((TextBox)CC.Find("BacnetId", true)[0]).Text = deviceId.ToString();
                        }
                        if (registers["RECEIVED_FRAMES_COUNTER"].value != null)
                            ((TextBox)CC.Find("RECEIVED_FRAMES_COUNTER", true)[0]).Text = ((uint)registers["RECEIVED_FRAMES_COUNTER"].value).ToString();
                        if (registers["ERROR_FRAMES_COUNTER"].value != null)
                            ((TextBox)CC.Find("ERROR_FRAMES_COUNTER", true)[0]).Text = ((uint)registers["ERROR_FRAMES_COUNTER"].value).ToString();
                        if (registers["TRANSMITTED_FRAME_COUNTER"].value != null)
                            ((TextBox)CC.Find("TRANSMITTED_FRAME_COUNTER", true)[0]).Text = ((uint)registers["TRANSMITTED_FRAME_COUNTER"].value).ToString();
                        // Uptime is 32-bit seconds across two registers; HI 1 and LO 0 give 65536
                        // s.
                        if (registers["LIVE_TIME_HI"].value != null && registers["LIVE_TIME_LO"].value != null)
                        {
                            TimeSpan liveTime = TimeSpan.FromSeconds(((uint)Convert.ToUInt16(registers["LIVE_TIME_HI"].value) << 16) + Convert.ToUInt16(registers["LIVE_TIME_LO"].value));
                            ((TextBox)CC.Find("LIVE_TIME", true)[0]).Text = liveTime.CustomTimeSpan();
                        }
                        CheckIfModbusErrorsEnabled(fwToUse, "5.0", CC);
                        break;
                }
            }
            else
            {
                // The BACnet path parses FIRMWARE-VERSION as a version string and reads most
                // values directly, so every register a page uses must already hold a value. Status
                // OK still gates the editable boxes.
                Version fwToUse = new Version(registers["FIRMWARE-VERSION"].value.ToString());
                switch (pageId)
                {
                    case 0:
                        for (byte i = 0; i < noOfUI; i++)
                        {
                            ((LED)CC.Find(string.Format("UI{0}State", i), true)[0]).Active = registers[string.Format("UI{0}_DRY_CONTACT", i + 1)].value.ToString() != "0";
                            string value = registers[string.Format("UI{0}", i + 1)].value.ToString();
                            // Only the label that matches the units code is updated: 4 with Ω, 62
                            // or 64 as a temperature, and 124 in mV. The other two labels keep
                            // their previous text.
                            ushort units = Convert.ToUInt16(registers[string.Format("UI{0}_UNITS", i + 1)].value.ToString());
                            if (units == 4)
                                ((Label)CC.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = value + " Ω";
                            else if (units == 62 || units == 64)
                                ((Label)CC.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = value + " " + UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromUnits(units);
                            else if (units == 124)
                                ((Label)CC.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = value + " mV";

                            // Increment, blocking, command, time, setpoint and hysteresis apply
                            // from firmware 5.0. Blocking and command are on only for the text
                            // "1", and the numeric values show one decimal.
                            if (registers[string.Format("UCI{0}", i + 1)].status == RegisterStatus.OK && fwToUse >= new Version("5.0"))
                                ((TextBox)CC.Find(string.Format("UCI{0}", i + 1), true)[0]).Text = Convert.ToSingle(registers[string.Format("UCI{0}", i + 1)].value).ToString("0.0");
                            if (registers[string.Format("UI{0}_FILTER_CFG", i + 1)].status == RegisterStatus.OK)
                                ((TextBox)CC.Find(string.Format("UI{0}Filter", i), true)[0]).Text = registers[string.Format("UI{0}_FILTER_CFG", i + 1)].value.ToString();
                            if (fwToUse >= new Version("5.0"))
                            {
                                if (registers[string.Format("UI{0}_BLOCK_INPUT", i + 1)].status == RegisterStatus.OK)
                                    ((CheckBox)CC.Find(string.Format("UI{0}Block", i), true)[0]).Checked = registers[string.Format("UI{0}_BLOCK_INPUT", i + 1)].value.ToString().Equals("1");
                                if (registers[string.Format("UI{0}_COMMAND", i + 1)].status == RegisterStatus.OK)
                                    ((CheckBox)CC.Find(string.Format("UI{0}Flag", i), true)[0]).Checked = registers[string.Format("UI{0}_COMMAND", i + 1)].value.ToString().Equals("1");
                                if (registers[string.Format("UI{0}_TIME", i + 1)].status == RegisterStatus.OK)
                                    ((TextBox)CC.Find(string.Format("UI{0}_TIME", i), true)[0]).Text = registers[string.Format("UI{0}_TIME", i + 1)].value.ToString();
                                if (registers[string.Format("UI{0}_SETPOINT", i + 1)].status == RegisterStatus.OK)
                                    ((TextBox)CC.Find(string.Format("UI{0}Setpoint", i), true)[0]).Text = Convert.ToSingle(registers[string.Format("UI{0}_SETPOINT", i + 1)].value).ToString("0.0");
                                if (registers[string.Format("UI{0}_HYSTERESIS", i + 1)].status == RegisterStatus.OK)
                                    ((TextBox)CC.Find(string.Format("UI{0}Hysteresis", i), true)[0]).Text = Convert.ToSingle(registers[string.Format("UI{0}_HYSTERESIS", i + 1)].value).ToString("0.0");
                            }
                        }
                        break;
                    case 1:
                        for (byte i = 0; i < noOfDO; i++)
                        {
                            // Output registers are numbered i + 1, and any text other than "0"
                            // checks the box.
                            if (registers[string.Format("DO{0}", i + 1)].status == RegisterStatus.OK)
                                ((CheckBox)CC.Find(string.Format("DO{0}State", i), true)[0]).Checked = registers[string.Format("DO{0}", i + 1)].value.ToString() != "0";
                            if (registers[string.Format("DO{0}_DEFAULT", i + 1)].status == RegisterStatus.OK)
                                ((CheckBox)CC.Find(string.Format("DO{0}DefState", i), true)[0]).Checked = registers[string.Format("DO{0}_DEFAULT", i + 1)].value.ToString() != "0";
                            // BACnet hand status is one higher than the HandLabel state, so status
                            // 1 maps to state 0.
                            ushort handState = Convert.ToUInt16(registers[string.Format("DO-{0}_HAND_STATUS", i + 1)].value.ToString());
                            ((HandLabel)CC.Find(string.Format("DO{0}HandState", i), true)[0]).setState((ushort)(handState - 1));
                        }
                        if (registers["WATCHDOG_TIME_CFG"].status == RegisterStatus.OK)
                            ((TextBox)CC.Find("watchdog", true)[0]).Text = registers["WATCHDOG_TIME_CFG"].value.ToString();
                        break;
                    case 2:
                        // Before firmware 5.6 only uptime and the firmware version are written on
                        // this page; the baud rate, counters and network fields are left
                        // untouched.
                        if (fwToUse >= new Version("5.6"))
                        {
                            ((TextBox)CC.Find("baudrateBacnet", true)[0]).Text = registers["BAUDRATE"].value.ToString();
                            if (registers["USER_BAUDRATE"].status == RegisterStatus.OK)
                                ((TextBox)CC.Find("USER_BAUDRATE", true)[0]).Text = registers["USER_BAUDRATE"].value.ToString();
                            // Serial modules show read-only frame counters, written on every poll.
                            // IP modules instead get network settings and biasing, each gated by
                            // status OK.
                            if (!isIpModule)
                            {
                                ((TextBox)CC.Find("RECEIVED_FRAMES_COUNTER", true)[0]).Text = registers["VALID_FRAMES"].value.ToString();
                                ((TextBox)CC.Find("VALID_FRAMES_NOT_FOR_US", true)[0]).Text = registers["VALID_FRAMES_NOT_FOR_US"].value.ToString();
                                ((TextBox)CC.Find("ERROR_FRAMES_COUNTER", true)[0]).Text = registers["ERROR_FRAMES"].value.ToString();
                                ((TextBox)CC.Find("TRANSMITTED_FRAME_COUNTER", true)[0]).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                            }
                            else
                            {
                                foreach (string name in new string[] { "IP", "MASK", "GATEWAY", "HTTP_PORT", "UDP_PORT" })
                                {
                                    if (registers[name].status == RegisterStatus.OK)
                                        ((TextBox)CC.Find(name, true)[0]).Text = registers[name].value.ToString();
                                }
                                // Biasing is on when the register text equals "true", ignoring
                                // case.
                                if (registers["RS485_BIASING"].status == RegisterStatus.OK)
                                    ((CheckBox)CC.Find("RS485_BIASING", true)[0]).Checked = registers["RS485_BIASING"].value.ToString().ToLower().Equals("true");
                            }
                        }
                        ((TextBox)CC.Find("LIVE_TIME", true)[0]).Text = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value)).CustomTimeSpan();
                        ((Label)CC.Find("FirmwareVersion", true)[0]).Text = registers["FIRMWARE-VERSION"].value.ToString();
                        break;
                }
            }
            silentUpdate = false;
        }
    }
}
