/*
 * Copies the 2D register values to the controls of one tab at a time, and takes over an edit still
 * in progress before a write. Both the full read and the online read go through UpdatePage. The
 * full read passes ignoreLocked, so every control is refreshed. Online reads skip registers the
 * user has blocked. UpdatePage raises silentUpdate for the whole refresh, so the edit handlers do
 * not treat the new text as user input. Most tabs decode bit fields of DIP switch, coil and status
 * registers into text, LED states and control enable states.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MixConfigurator.Classes;
using SFAR.LED;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// <para>eldaLio-B-2D: two DALI lighting circuits (16 ballasts each), light level control (LLC), 2 PIR sensors, 2 lux sensors, 2 switches and 2 outputs.</para>
    /// <para>Pages (= tabs and register groups): 0 Lighting 1, 1 Lighting 2, 2 LLC, 3 PIR, 4 LUX, 5 switches, 6 outputs, 7 RS485.</para>
    /// </summary>
    public partial class Module2D : Module
    {
        protected override void updateControlsPageByPage(int page)
        {
            // After a full read every control is refreshed, whether its register is blocked or
            // not.
            UpdatePage(page, true);
        }

        protected override void updateControls(int pageId)
        {
            // Online reads pass ignoreLocked false, so fields being edited keep the user's text.
            UpdatePage(pageId, false);
        }

        /// <summary>
        /// Every control writes its register in its own handler; here only an edit still in progress
        /// (register blocked by textBoxEnter, Leave not yet fired) is taken over before a write.
        /// </summary>
        protected override void readControls()
        {
            foreach (string name in new List<string>(registers.Keys))
            {
                // Only registers still Blocked matter here; any other edit has already been
                // handled by its Leave handler.
                if (registers[name].status != RegisterStatus.Blocked)
                    continue;
                Control[] found = GetControls().Controls.Find(name, true);
                // The edit is taken over only while its text box still has focus, by calling the
                // Leave handler directly with the current text.
                if (found.Length > 0 && found[0] is TextBox && found[0].Focused)
                {
                    // Registers whose names start with LLC_K are the float gains and need the
                    // bit-pattern conversion instead of integer parsing.
                    if (name.StartsWith("LLC_K"))
                        floatTextBoxLeave(found[0], EventArgs.Empty);
                    else
                        textBoxLeave(found[0], EventArgs.Empty);
                }
            }
        }

        private void UpdatePage(int page, bool ignoreLocked)
        {
            // Keeps the edit handlers from marking registers Changed while values are put into the
            // controls; it is cleared again after the switch.
            silentUpdate = true;
            switch (page)
            {
                case 0:
                    UpdateLightingTab(1, ignoreLocked);
                    break;
                case 1:
                    UpdateLightingTab(2, ignoreLocked);
                    break;
                case 2:
                    UpdateLLCTab(ignoreLocked);
                    break;
                case 3:
                    // The PIR tab is refreshed only once its DIP switch register has been read.
                    if (registers["PIR_DIPSWITCH"].value != null)
                        UpdatePirSensorsTab(ignoreLocked);
                    break;
                case 4:
                    UpdateLuxSensorsTab(ignoreLocked);
                    break;
                case 5:
                    UpdateSwitchesTab(ignoreLocked);
                    break;
                case 6:
                    for (byte i = 0; i < noOfDO; i++)
                        UpdateLED(string.Format("DO{0}_STATE", i + 1), "DIGITAL_OUTPUT", i, true);
                    UpdateTextBox("WATCHDOG", ignoreLocked);
                    break;
                case 7:
                    UpdateCommunicationTab(ignoreLocked);
                    break;
            }
            silentUpdate = false;
        }

        private void UpdateLightingTab(int circuit, bool ignoreLocked)
        {
            string prefix = string.Format("DALI_{0}_", circuit);
            // DIP bits of a circuit: 0x20 means digital mode, 0x01 a bistable switch, and 0x02
            // (circuit 1) or 0x08 (circuit 2) means switches act on both circuits. A value of 0x21
            // on circuit 1 reads Digital Mode, Bistable, DALI 1 Only.
            Reg dip = registers[prefix + "DIPSWITCH"];
            if (dip.value != null)
            {
                uint dipValue = Convert.ToUInt32(dip.value);
                SetTextBoxValue(string.Format("LIGHTING_{0}_MODE", circuit), (dipValue & 0x20) == 0x20 ? "Digital Mode" : "DALI Mode");
                SetTextBoxValue(prefix + "SWITCH_TYPE", (dipValue & 0x01) == 0x01 ? "Bistable" : "Monostable");
                uint bothMask = circuit == 1 ? 0x02u : 0x08u;
                SetTextBoxValue(prefix + "SWITCH_CONTROL", (dipValue & bothMask) == bothMask ? "DALI 1 + DALI 2" : string.Format("DALI {0} Only", circuit));

                // In DALI mode the circuit's group box is enabled and the digital ON/OFF buttons,
                // label and LED are disabled; in digital mode it is the other way round.
                bool daliMode = (dipValue & 0x20) != 0x20;
                SetControlsEnable(FindControl<GroupBox>(string.Format("lighting{0}GroupBox", circuit)), daliMode);
                FindControl<Label>(string.Format("DIGITAL_LIGHTING_CONTROL_{0}", circuit)).Enabled = !daliMode;
                FindControl<LED>(string.Format("LIGHTING_{0}_CURRENT_STATUS_LED", circuit)).Enabled = !daliMode;
                FindControl<Button>(prefix + "LIGHTING_ON").Enabled = !daliMode;
                FindControl<Button>(prefix + "LIGHTING_OFF").Enabled = !daliMode;
            }
            // The current status of circuit n is bit n-1 of DIGITAL_OUTPUT, shown even while that
            // register is blocked.
            UpdateLED(string.Format("LIGHTING_{0}_CURRENT_STATUS_LED", circuit), "DIGITAL_OUTPUT", (byte)(circuit - 1), true);

            Reg coils = registers[prefix + "COIL_REG_2"];
            if (coils.value != null && (ignoreLocked || coils.status != RegisterStatus.Blocked))
            {
                // Bit 0 of COIL_REG_2 set means the circuit is off, so the check box and LED show
                // its inverse.
                bool off = (Convert.ToUInt32(coils.value) & 0x1) == 0x1;
                FindControl<CheckBox>(prefix + "ON_OFF_STATE").Checked = !off;
                FindControl<LED>(prefix + "ON_OFF_STATUS_LED").Active = !off;
            }

            UpdateTextBox(prefix + "NUMBER_OF_BALLASTS_DISCOVERED", true);
            UpdateTextBox(prefix + "DISCOVERY_PROGRESS", true);
            UpdateTextBox(prefix + "BROADCAST_SETPOINT", ignoreLocked);

            // Until the discovered count has been read, all 16 ballast rows count as present.
            int ballasts = registers[prefix + "NUMBER_OF_BALLASTS_DISCOVERED"].value != null ? Convert.ToInt32(registers[prefix + "NUMBER_OF_BALLASTS_DISCOVERED"].value) : 16;
            Reg blink = registers[prefix + "BALLAST_BLINK"];
            for (int i = 0; i <= 15; i++)
            {
                string ballast = string.Format("{0}BALLAST_{1}_", prefix, i);
                Reg status = registers[ballast + "STATUS"];
                // A ballast status of 255 is shown as FAULT, and any other value as its number.
                if (status.value != null)
                    SetTextBoxValue(ballast + "STATUS", status.value.ToString().Equals("255") ? "FAULT" : status.value.ToString());
                UpdateTextBox(ballast + "SETPOINT", ignoreLocked);
                UpdateTextBox(ballast + "MINIMUM", ignoreLocked);
                UpdateTextBox(ballast + "MAXIMUM", ignoreLocked);
                // BALLAST_BLINK holds one bit per ballast: 0x0005 sets the blink combo of ballasts
                // 0 and 2 to index 1 and the others to 0.
                if (blink.value != null && (ignoreLocked || blink.status != RegisterStatus.Blocked))
                    SetComboBoxIndex(ballast + "BLINK", (Convert.ToUInt32(blink.value) & (1u << i)) != 0 ? 1 : 0);

                // Rows at or past the discovered count are disabled: with 3 ballasts, rows 0 to 2
                // stay enabled and rows 3 to 15 are greyed out.
                bool present = i < ballasts;
                foreach (string field in new string[] { "STATUS", "SETPOINT", "MINIMUM", "MAXIMUM", "BLINK" })
                    GetControls().Controls.Find(ballast + field, true)[0].Enabled = present;
            }

            UpdateTextBox(prefix + "FADE_RATE", ignoreLocked);
            UpdateTextBox(prefix + "FADE_TIME", ignoreLocked);
            UpdateTextBox(prefix + "POWER_ON_LEVEL", ignoreLocked);
            UpdateTextBox(prefix + "SYSTEM_FAILURE_LEVEL", ignoreLocked);
            // Frame counters are read-only, so they are refreshed even while locked.
            UpdateTextBox(prefix + "RECEIVED_FRAMES", true);
            UpdateTextBox(prefix + "ERORR_FRAMES", true);
            UpdateTextBox(prefix + "TRANSMITTED_FRAMES", true);
        }

        private void UpdateSwitchesTab(bool ignoreLocked)
        {
            for (byte i = 0; i < noOfDI; i++)
            {
                UpdateLED(string.Format("DI{0}_STATE", i + 1), "DIGITAL_INPUT", i, true);
                UpdateCheckBox(string.Format("DI{0}_INPUT_BLOCKING", i + 1), "DIGITAL_INPUT_BLOCKING", i, ignoreLocked);
                UpdateCheckBox(string.Format("DI{0}_COMMAND", i + 1), "DIGITAL_INPUT_COMMAND", i, ignoreLocked);
            }
            if (registers["DIGITAL_INPUT_CONTROL_MODE"].value != null)
            {
                // Bits 1 and 3 of DIGITAL_INPUT_CONTROL_MODE tell whether switch 1 and switch 2
                // act on both circuits or only on their own.
                SetTextBoxValue("DI1_CONTROL_MODE", ReadRegisterBit("DIGITAL_INPUT_CONTROL_MODE", 1) ? "DALI 1 + DALI 2" : "DALI 1 Only");
                SetTextBoxValue("DI2_CONTROL_MODE", ReadRegisterBit("DIGITAL_INPUT_CONTROL_MODE", 3) ? "DALI 1 + DALI 2" : "DALI 2 Only");
            }
            for (int i = 1; i <= 2; i++)
            {
                Reg dimming = registers[string.Format("DI{0}_DIMMING", i)];
                // The dimming box is ticked when bit 0x10 of the switch's register is clear.
                if (dimming.value != null && (ignoreLocked || dimming.status != RegisterStatus.Blocked))
                    FindControl<CheckBox>(string.Format("DI{0}_DIMMING", i)).Checked = (Convert.ToUInt32(dimming.value) & 0x10) == 0;
            }
        }

        private void UpdateCommunicationTab(bool ignoreLocked)
        {
            // The index is the low three DIP bits. Index 0 has no fixed rate, so the user rate
            // from BOUD_RATE is shown in units of 10 baud, and 960 becomes 9600 baud. An unread
            // DIP register counts as 0 and takes the same path.
            string[] dipBaudrates = { null, "19200", "4800", "57600", "76800", "38400", "9600", "115200" };
            Reg dip = registers["CFG_DIP_SWITCH"];
            int dipValue = dip.value != null ? Convert.ToInt32(dip.value) : 0;
            if (dipBaudrates[dipValue & 0x7] != null)
                SetTextBoxValue("actualBaudrate", dipBaudrates[dipValue & 0x7] + " baud");
            else if (registers["BOUD_RATE"].value != null)
                SetTextBoxValue("actualBaudrate", (Convert.ToUInt32(registers["BOUD_RATE"].value) * 10) + " baud");
            if (dip.value != null)
            {
                // Bits 3 and 4 of the DIP value: 0 is Modbus RTU and 2 is Modbus ASCII, while 1
                // and 3 show as Unknown. A value of 0x12 gives 2.
                int protocol = (dipValue & 0x18) >> 3;
                SetTextBoxValue("ProtocolType", protocol == 0 ? "Modbus RTU" : protocol == 2 ? "Modbus ASCII" : "Unknown");
            }

            UpdateTextBox("baudrate", "BOUD_RATE", ignoreLocked);
            UpdateTextBox("response", "REPLY_DELAY", ignoreLocked);
            // Stop bits and data bits are shown even while locked.
            UpdateTextBox("stopbits", "STOP_BITS", true);
            UpdateTextBox("databits", "DATA_BITS", true);
            if (registers["PARITY_BITS"].value != null)
            {
                string[] parities = { "None", "Odd", "Even" };
                int parity = Convert.ToInt32(registers["PARITY_BITS"].value);
                // Parity values past Even are shown as their number.
                SetTextBoxValue("parity", parity < parities.Length ? parities[parity] : parity.ToString());
            }
            UpdateTextBox("MODBUS_ADDRESS", true);
            UpdateTextBox("RECEIVED_MESSAGES", true);
            UpdateTextBox("ERROR_MESSAGES", true);
            UpdateTextBox("SENT_MESSAGES", true);
            // LIVE_TIME is a count of seconds, shown as a time span.
            if (registers["LIVE_TIME"].value != null)
                SetTextBoxValue("LIVE_TIME", TimeSpan.FromSeconds(Convert.ToUInt32(registers["LIVE_TIME"].value)).CustomTimeSpan());
            if (registers["FIRMWARE_VERSION"].value != null)
            {
                // The version is the high byte, in tenths: 0x3B00 gives 59, shown as 5.9.
                int fw = (Convert.ToUInt16(registers["FIRMWARE_VERSION"].value) & 0xFF00) >> 8;
                FindControl<Label>("FIRMWARE_VERSION").Text = string.Format("{0}.{1}", fw / 10, fw % 10);
            }
        }
    }
}
