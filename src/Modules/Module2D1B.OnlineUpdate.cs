/*
 * Refreshes the controls of one settings page of the two-circuit DALI controller from the cached
 * register values, and sends nothing to the device. updateControls sets silentUpdate for its whole
 * run, so handlers that react to control changes can tell these writes apart from user edits. It
 * then maps the page index to one of seven groups: lighting circuit 1, lighting circuit 2, blinds,
 * single inputs and PIRs, digital inputs, digital outputs, and the communication interface. Most
 * fields are copied only when the register holds a value whose status is Actual, while counters,
 * live LEDs and some mode texts are copied whenever a value exists. The fields
 * isLighting1InDaliMode, isLighting2InDaliMode, lighting1OldValue and lighting2OldValue keep their
 * values between calls, so the enable and disable passes on the lighting pages run only when the
 * mode or the ballast count changes.
 */
using MixConfigurator.Classes;
using SFAR.LED;
using System;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    /*********************************************************************
     * Designed For: eldaLio-B-2D1B
     * Description: Designed for eldaLio-B-2D1B, This device is DALI controller
     * with 2 separate DALI Interfaces, Controls 2 Lighting Circuits with up to
     * 16 DALI ballasts each, Controls Blinds and Slats, has 2 Single Inputs,
     * 2 PIR(motion sensors), 2 Digital Inputs and 2 Digital Outputs
     * ******************************************************************/
    public partial class Module2D1B : Module
    {
        #region Overload methods
        /// <summary>
        /// Every lookup calls Controls.Find with searchAllChildren and takes element [0]. Each
        /// named control must therefore exist somewhere under the container returned by
        /// GetControls, or the [0] index throws. The as-casts also need the found control to have
        /// the expected type, or the following member access throws.
        /// </summary>
        protected override void updateControls(int pageId)
        {
           // if settings to be updated from controls, prevent update controls
            silentUpdate = true;
            // return list of controls from main container
            Control.ControlCollection controls = GetControls().Controls;

            // shift page id if device doesn't have blinds
            if (!is2D1B && pageId >= 2) pageId++;

            // Indices after the shift are 0 and 1 for the lighting circuits, 2 for blinds, 3 for
            // single inputs, 4 for digital inputs, 5 for digital outputs and 6 for interfaces.
            // Without blinds, a caller's page 2 maps to 3 and page 5 maps to 6, so case 2 is
            // reached only when is2D1B is true.
            switch (pageId)
            {
                // Refreshes the first lighting circuit: the mode texts from its dipswitch, the
                // switching of controls between DALI and digital mode, and then either per-ballast
                // data or a single status LED.
                case 0: // DALI 1 Groub
                    // Dipswitch bits: 0x20 set means Digital Mode, 0x01 set means Bistable, and
                    // 0x02 set means the switch drives both circuits. For example, 0x21 gives
                    // Digital Mode, Bistable and DALI 1 Only.
                    if (registers["DALI_1_DIPSWITCH"].value != null && registers["DALI_1_DIPSWITCH"].status == ModuleRegAttribute.StatusEnum.Actual)
                    {
                        // Convert.ToUInt32 accepts the boxed value whatever its integer type, so
                        // the bit tests below do not depend on how wide the register is stored.
                        uint lighting1DipswitchValue = Convert.ToUInt32(registers["DALI_1_DIPSWITCH"].value);
                        (controls.Find("LIGHTING_1_MODE", true)[0] as TextBox).Text = (lighting1DipswitchValue & 0x20) == 0x20 ? "Digital Mode" : "DALI Mode";
                        (controls.Find("DALI_1_SWITCH_TYPE", true)[0] as TextBox).Text = (lighting1DipswitchValue & 0x01) == (uint)0x01 ? "Bistable" : "Monostable";
                        (controls.Find("DALI_1_SWITCH_CONTROL", true)[0] as TextBox).Text = (lighting1DipswitchValue & 0x02) == (uint)0x02 ? "DALI 1 + DALI 2" : "DALI 1 Only";
                    }

                    // The mode is read back from the text box, not from the register. When the
                    // dipswitch register is null or not Actual, the text already in the box still
                    // decides the mode, and any text containing DALI counts as DALI mode.
                    bool lighting1InDaliMode = (controls.Find("LIGHTING_1_MODE", true)[0] as TextBox).Text.Contains("DALI");
                    // The control walk runs only when the mode differs from the cached
                    // isLighting1InDaliMode, so repeated refreshes in the same mode leave the
                    // enabled states alone.
                    if (isLighting1InDaliMode != lighting1InDaliMode)
                    {
                        bool lighting1InEnabled = lighting1InDaliMode;

                        // Only controls sitting directly inside a TableLayoutPanel of the group
                        // box are toggled. Controls nested deeper, or placed directly on the group
                        // box, keep their state. The four digital-mode controls after the loop get
                        // the opposite state.
                        foreach (Control container in (controls.Find("lighting1GroupBox", true)[0] as GroupBox).Controls)
                            if (container is TableLayoutPanel)
                                foreach (Control control in container.Controls)
                                    if (control is TextBox) (control as TextBox).Enabled = lighting1InEnabled;
                                    else if (control is ComboBox) (control as ComboBox).Enabled = lighting1InEnabled;
                                    else if (control is Button) (control as Button).Enabled = lighting1InEnabled;
                                    else if (control is Label) (control as Label).Enabled = lighting1InEnabled;

                        (controls.Find("DIGITAL_LIGHTING_CONTROL_1", true)[0] as Label).Enabled = !lighting1InEnabled;
                        (controls.Find("LIGHTING_1_CURRENT_STATUS_LED", true)[0] as LED).Enabled = !lighting1InEnabled;
                        (controls.Find("DALI_1_LIGHTING_ON", true)[0] as Button).Enabled = !lighting1InEnabled;
                        (controls.Find("DALI_1_LIGHTING_OFF", true)[0] as Button).Enabled = !lighting1InEnabled;

                        // Caching the mode stops the walk from repeating. Resetting
                        // lighting1OldValue to Int32.MaxValue, which no real ballast count equals,
                        // forces the ballast row pass further down to run on this same call. That
                        // pass then corrects rows the table walk may have enabled beyond the
                        // discovered count.
                        isLighting1InDaliMode = lighting1InDaliMode;
                        lighting1OldValue = Int32.MaxValue;
                    }

                    // Ballast details are shown only in DALI mode and only once a discovered count
                    // exists. Otherwise the else branch mirrors bit 0 of the lighting coil
                    // register onto the status LED.
                    if (lighting1InDaliMode && registers["DALI_1_NUMBER_OF_BALLASTS_DISCOVERED"].value != null)
                        {
                            // The count is parsed through its string form, so any boxed numeric
                            // type works. It bounds the per-ballast loop, and a count of 0 skips
                            // that loop and disables all 16 rows.
                            int numberOfBallasts = Convert.ToInt32((registers["DALI_1_NUMBER_OF_BALLASTS_DISCOVERED"].value).ToString());
                            // The count text box is updated only when the register is Actual, but
                            // the count drives the loop and the row pass whatever its status.
                            if (registers["DALI_1_NUMBER_OF_BALLASTS_DISCOVERED"].value != null && registers["DALI_1_NUMBER_OF_BALLASTS_DISCOVERED"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_1_NUMBER_OF_BALLASTS_DISCOVERED", true)[0] as TextBox).Text = numberOfBallasts.ToString();
                            if (registers["DALI_1_DISCOVERY_PROGRESS"].value != null && registers["DALI_1_DISCOVERY_PROGRESS"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_1_DISCOVERY_PROGRESS", true)[0] as TextBox).Text = (registers["DALI_1_DISCOVERY_PROGRESS"].value).ToString();
                            if (registers["DALI_1_BROADCAST_SETPOINT"].value != null && registers["DALI_1_BROADCAST_SETPOINT"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_1_BROADCAST_SETPOINT", true)[0] as TextBox).Text = (registers["DALI_1_BROADCAST_SETPOINT"].value).ToString();
                            if (registers["DALI_COIL_REG_2_LIGHTING_1"].value != null && registers["DALI_COIL_REG_2_LIGHTING_1"].status == ModuleRegAttribute.StatusEnum.Actual)
                            {
                                // Bit 0 of the coil register is the on/off state. The check box
                                // shows its inverse and the LED shows it directly, so a value of 1
                                // lights ON_OFF_STATE_1_CURRENT_STATUS_LED and clears
                                // ON_OFF_STATE.
                                bool onOffState1 = Convert.ToBoolean(Convert.ToUInt16(registers["DALI_COIL_REG_2_LIGHTING_1"].value ?? (UInt16)0) & 0x01);
                                (controls.Find("ON_OFF_STATE", true)[0] as CheckBox).Checked = !onOffState1;
                                (controls.Find("ON_OFF_STATE_1_CURRENT_STATUS_LED", true)[0] as LED).Active = onOffState1;
                            }

                            // Per-ballast registers and controls are keyed by index; for example,
                            // i = 3 uses DALI_1_BALLAST_3_SETPOINT. Rows at or beyond the
                            // discovered count are not refreshed.
                            for (int i = 0; i < numberOfBallasts; i++)
                            {
                                // Status is shown whenever a value exists, while setpoint, minimum
                                // and maximum also need the Actual status.
                                if (registers[$"DALI_1_BALLAST_{i}_STATUS"].value != null)
                                {
                                    var tmpStatus = registers[$"DALI_1_BALLAST_{i}_STATUS"].value.ToString();
                                    // A raw status of 255 is shown as FAULT. The test compares
                                    // strings, so it matches the decimal text of the value.
                                    if (tmpStatus.Equals("255")) tmpStatus = "FAULT";
                                    (controls.Find($"DALI_1_BALLAST_{i}_STATUS", true)[0] as TextBox).Text = tmpStatus;
                                }
                                if (registers[$"DALI_1_BALLAST_{i}_SETPOINT"].value != null && registers[$"DALI_1_BALLAST_{i}_SETPOINT"].status == ModuleRegAttribute.StatusEnum.Actual)
                                    (controls.Find($"DALI_1_BALLAST_{i}_SETPOINT", true)[0] as TextBox).Text = (registers[$"DALI_1_BALLAST_{i}_SETPOINT"].value).ToString();
                                if (registers[$"DALI_1_BALLAST_{i}_MINIMUM"].value != null && registers[$"DALI_1_BALLAST_{i}_MINIMUM"].status == ModuleRegAttribute.StatusEnum.Actual)
                                    (controls.Find($"DALI_1_BALLAST_{i}_MINIMUM", true)[0] as TextBox).Text = (registers[$"DALI_1_BALLAST_{i}_MINIMUM"].value).ToString();
                                if (registers[$"DALI_1_BALLAST_{i}_MAXIMUM"].value != null && registers[$"DALI_1_BALLAST_{i}_MAXIMUM"].status == ModuleRegAttribute.StatusEnum.Actual)
                                    (controls.Find($"DALI_1_BALLAST_{i}_MAXIMUM", true)[0] as TextBox).Text = (registers[$"DALI_1_BALLAST_{i}_MAXIMUM"].value).ToString();

                                // The blink register is a bitmask with bit i for ballast i, and
                                // combo index 1 means blinking. For example, 0x0005 selects index
                                // 1 for ballasts 0 and 2 and index 0 for ballast 1. The register
                                // is read again on every pass of the loop.
                                if (registers["DALI_1_BALLAST_BLINK"].value != null && registers["DALI_1_BALLAST_BLINK"].status == ModuleRegAttribute.StatusEnum.Actual)
                                {
                                    uint blinkBallast = Convert.ToUInt32(registers["DALI_1_BALLAST_BLINK"].value);
                                    (controls.Find($"DALI_1_BALLAST_{i}_BLINK", true)[0] as ComboBox).SelectedIndex = ((uint)(blinkBallast & (1 << i))) == (1 << i) ? 1 : 0;
                                }
                            }

                            // The row pass runs only when the count differs from the last pass, or
                            // after a mode change set the sentinel. For example, a count of 4
                            // enables rows 0 to 3 and disables rows 4 to 15.
                            if (lighting1OldValue != numberOfBallasts)
                            {
                                // The loop always covers indexes 0 to 15, whatever the count, so
                                // all five named controls must exist for every one of these 16
                                // rows.
                                for (int i = 0; i < 16; i++)
                                {

                                    if (i < numberOfBallasts)
                                    {
                                        (controls.Find($"DALI_1_BALLAST_{i}_STATUS", true)[0] as TextBox).Enabled = true;
                                        (controls.Find($"DALI_1_BALLAST_{i}_SETPOINT", true)[0] as TextBox).Enabled = true;
                                        (controls.Find($"DALI_1_BALLAST_{i}_MINIMUM", true)[0] as TextBox).Enabled = true;
                                        (controls.Find($"DALI_1_BALLAST_{i}_MAXIMUM", true)[0] as TextBox).Enabled = true;
                                        (controls.Find($"DALI_1_BALLAST_{i}_BLINK", true)[0] as ComboBox).Enabled = true;
                                    }
                                    else
                                    {
                                        (controls.Find($"DALI_1_BALLAST_{i}_STATUS", true)[0] as TextBox).Enabled = false;
                                        (controls.Find($"DALI_1_BALLAST_{i}_SETPOINT", true)[0] as TextBox).Enabled = false;
                                        (controls.Find($"DALI_1_BALLAST_{i}_MINIMUM", true)[0] as TextBox).Enabled = false;
                                        (controls.Find($"DALI_1_BALLAST_{i}_MAXIMUM", true)[0] as TextBox).Enabled = false;
                                        (controls.Find($"DALI_1_BALLAST_{i}_BLINK", true)[0] as ComboBox).Enabled = false;
                                    }
                                }
                                // Recording the count lets later refreshes with the same count
                                // skip the row pass.
                                lighting1OldValue = numberOfBallasts;
                            }
                            // Fade rate, fade time, power-on level and failure level follow the
                            // Actual rule. They sit inside the count check, so on this page they
                            // stay unchanged until a ballast count exists.
                            if (registers["DALI_1_FADE_RATE"].value != null && registers["DALI_1_FADE_RATE"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_1_FADE_RATE", true)[0] as TextBox).Text = (registers["DALI_1_FADE_RATE"].value).ToString();
                            if (registers["DALI_1_FADE_TIME"].value != null && registers["DALI_1_FADE_TIME"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_1_FADE_TIME", true)[0] as TextBox).Text = (registers["DALI_1_FADE_TIME"].value).ToString();
                            if (registers["DALI_1_POWER_ON_LEVEL"].value != null && registers["DALI_1_POWER_ON_LEVEL"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_1_POWER_ON_LEVEL", true)[0] as TextBox).Text = (registers["DALI_1_POWER_ON_LEVEL"].value).ToString();
                            if (registers["DALI_1_SYSTEM_FAILURE_LEVEL"].value != null && registers["DALI_1_SYSTEM_FAILURE_LEVEL"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_1_SYSTEM_FAILURE_LEVEL", true)[0] as TextBox).Text = (registers["DALI_1_SYSTEM_FAILURE_LEVEL"].value).ToString();
                            // Frame counters are copied whenever a value exists, with no Actual
                            // check.
                            if (registers["DALI_1_RECEIVED_FRAMES"].value != null)
                                (controls.Find("DALI_1_RECEIVED_FRAMES", true)[0] as TextBox).Text = (registers["DALI_1_RECEIVED_FRAMES"].value).ToString();
                            if (registers["DALI_1_ERORR_FRAMES"].value != null)
                                (controls.Find("DALI_1_ERORR_FRAMES", true)[0] as TextBox).Text = (registers["DALI_1_ERORR_FRAMES"].value).ToString();
                            if (registers["DALI_1_TRANSMITTED_FRAMES"].value != null)
                                (controls.Find("DALI_1_TRANSMITTED_FRAMES", true)[0] as TextBox).Text = (registers["DALI_1_TRANSMITTED_FRAMES"].value).ToString();
                        }
                        else if (registers["DALI_COIL_REG_2_LIGHTING_1"].value != null)
                            (controls.Find("LIGHTING_1_CURRENT_STATUS_LED", true)[0] as LED).Active = Convert.ToBoolean(Convert.ToUInt16(registers["DALI_COIL_REG_2_LIGHTING_1"].value ?? (UInt16)0) & 0x01);
                    break;
                // Mirrors page 0 for the second circuit with its own cached mode and count. Here
                // the both-circuits bit is 0x08 instead of 0x02, and the on/off state comes from
                // DALI_COIL_REG_3.
                case 1: // DALI 2 Groub
                    // For example, a dipswitch value of 0x08 gives DALI Mode, Monostable and DALI
                    // 1 + DALI 2.
                    if (registers["DALI_2_DIPSWITCH"].value != null && registers["DALI_2_DIPSWITCH"].status == ModuleRegAttribute.StatusEnum.Actual)
                    {
                        uint lighting2DipswitchValue = Convert.ToUInt32(registers["DALI_2_DIPSWITCH"].value);
                        (controls.Find("LIGHTING_2_MODE", true)[0] as TextBox).Text = (lighting2DipswitchValue & 0x20) == 0x20 ? "Digital Mode" : "DALI Mode";
                        (controls.Find("DALI_2_SWITCH_TYPE", true)[0] as TextBox).Text = (lighting2DipswitchValue & 0x01) == (uint)0x01 ? "Bistable" : "Monostable";
                        (controls.Find("DALI_2_SWITCH_CONTROL", true)[0] as TextBox).Text = (lighting2DipswitchValue & 0x08) == (uint)0x08 ? "DALI 1 + DALI 2" : "DALI 2 Only";
                    }

                    // As on page 0, the mode is taken from the text box, so a missing or
                    // non-Actual dipswitch keeps the previous mode text.
                    bool lighting2InDaliMode = (controls.Find("LIGHTING_2_MODE", true)[0] as TextBox).Text.Contains("DALI");
                    // The walk over the second group box runs only when the mode differs from
                    // isLighting2InDaliMode.
                    if (isLighting2InDaliMode != lighting2InDaliMode)
                    {
                        bool lighting2InEnabled = lighting2InDaliMode;
                        foreach (Control container in (controls.Find("lighting2GroupBox", true)[0] as GroupBox).Controls)
                            if (container is TableLayoutPanel)
                                foreach (Control control in container.Controls)
                                    if (control is TextBox) (control as TextBox).Enabled = lighting2InEnabled;
                                    else if (control is ComboBox) (control as ComboBox).Enabled = lighting2InEnabled;
                                    else if (control is Button) (control as Button).Enabled = lighting2InEnabled;
                                    else if (control is Label) (control as Label).Enabled = lighting2InEnabled;

                        (controls.Find("DIGITAL_LIGHTING_CONTROL_2", true)[0] as Label).Enabled = !lighting2InEnabled;
                        (controls.Find("LIGHTING_2_CURRENT_STATUS_LED", true)[0] as LED).Enabled = !lighting2InEnabled;
                        (controls.Find("DALI_2_LIGHTING_ON", true)[0] as Button).Enabled = !lighting2InEnabled;
                        (controls.Find("DALI_2_LIGHTING_OFF", true)[0] as Button).Enabled = !lighting2InEnabled;

                        isLighting2InDaliMode = lighting2InDaliMode;
                        // The Int32.MaxValue sentinel forces the row pass below to run on this
                        // call after any mode change.
                        lighting2OldValue = Int32.MaxValue;
                    }

                    if (lighting2InDaliMode)
                    {
                        // Only the count, progress, setpoint, on/off and per-ballast fields wait
                        // for a discovered count. The fade, level and frame fields after this
                        // block refresh in DALI mode even without one.
                        if (registers["DALI_2_NUMBER_OF_BALLASTS_DISCOVERED"].value != null)
                        {
                            // The count is parsed through its string form and bounds both the
                            // per-ballast loop and the enabled rows.
                            int number2OfBallasts = Convert.ToInt32((registers["DALI_2_NUMBER_OF_BALLASTS_DISCOVERED"].value).ToString());
                            if (registers["DALI_2_NUMBER_OF_BALLASTS_DISCOVERED"].value != null && registers["DALI_2_NUMBER_OF_BALLASTS_DISCOVERED"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_2_NUMBER_OF_BALLASTS_DISCOVERED", true)[0] as TextBox).Text = number2OfBallasts.ToString();
                            if (registers["DALI_2_DISCOVERY_PROGRESS"].value != null && registers["DALI_2_DISCOVERY_PROGRESS"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_2_DISCOVERY_PROGRESS", true)[0] as TextBox).Text = (registers["DALI_2_DISCOVERY_PROGRESS"].value).ToString();
                            if (registers["DALI_2_BROADCAST_SETPOINT"].value != null && registers["DALI_2_BROADCAST_SETPOINT"].status == ModuleRegAttribute.StatusEnum.Actual)
                                (controls.Find("DALI_2_BROADCAST_SETPOINT", true)[0] as TextBox).Text = (registers["DALI_2_BROADCAST_SETPOINT"].value).ToString();
                            if (registers["DALI_COIL_REG_3"].value != null && registers["DALI_COIL_REG_3"].status == ModuleRegAttribute.StatusEnum.Actual)
                            {
                                // Bit 0 of DALI_COIL_REG_3 is shown directly on the LED and
                                // inverted on ON_OFF_STATE_2.
                                bool onOffState2 = Convert.ToBoolean(Convert.ToUInt16(registers["DALI_COIL_REG_3"].value ?? (UInt16)0) & 0x01);
                                (controls.Find("ON_OFF_STATE_2", true)[0] as CheckBox).Checked = !onOffState2;
                                (controls.Find("ON_OFF_STATE_2_CURRENT_STATUS_LED", true)[0] as LED).Active = onOffState2;
                            }

                            for (int i = 0; i < number2OfBallasts; i++)
                            {
                                if (registers[$"DALI_2_BALLAST_{i}_STATUS"].value != null)
                                {
                                    var tmpStatus = registers[$"DALI_2_BALLAST_{i}_STATUS"].value.ToString();
                                    // As on page 0, a status string of 255 is shown as FAULT.
                                    if (tmpStatus.Equals("255")) tmpStatus = "FAULT";
                                    (controls.Find($"DALI_2_BALLAST_{i}_STATUS", true)[0] as TextBox).Text = tmpStatus;
                                }
                                if (registers[$"DALI_2_BALLAST_{i}_SETPOINT"].value != null && registers[$"DALI_2_BALLAST_{i}_SETPOINT"].status == ModuleRegAttribute.StatusEnum.Actual)
                                    (controls.Find($"DALI_2_BALLAST_{i}_SETPOINT", true)[0] as TextBox).Text = (registers[$"DALI_2_BALLAST_{i}_SETPOINT"].value).ToString();
                                if (registers[$"DALI_2_BALLAST_{i}_MINIMUM"].value != null && registers[$"DALI_2_BALLAST_{i}_MINIMUM"].status == ModuleRegAttribute.StatusEnum.Actual)
                                    (controls.Find($"DALI_2_BALLAST_{i}_MINIMUM", true)[0] as TextBox).Text = (registers[$"DALI_2_BALLAST_{i}_MINIMUM"].value).ToString();
                                if (registers[$"DALI_2_BALLAST_{i}_MAXIMUM"].value != null && registers[$"DALI_2_BALLAST_{i}_MAXIMUM"].status == ModuleRegAttribute.StatusEnum.Actual)
                                    (controls.Find($"DALI_2_BALLAST_{i}_MAXIMUM", true)[0] as TextBox).Text = (registers[$"DALI_2_BALLAST_{i}_MAXIMUM"].value).ToString();

                                // Bit i of DALI_2_BALLAST_BLINK selects combo index 1 for ballast
                                // i; for example, 0x0002 marks only ballast 1 as blinking.
                                if (registers["DALI_2_BALLAST_BLINK"].value != null && registers["DALI_2_BALLAST_BLINK"].status == ModuleRegAttribute.StatusEnum.Actual)
                                {
                                    uint blinkBallast = Convert.ToUInt32(registers["DALI_2_BALLAST_BLINK"].value);
                                    (controls.Find($"DALI_2_BALLAST_{i}_BLINK", true)[0] as ComboBox).SelectedIndex = ((uint)(blinkBallast & (1 << i))) == (1 << i) ? 1 : 0;
                                }
                            }
                            // Rows 0 to 15 are enabled below the count and disabled from the count
                            // up, only when the count changed or the sentinel was set.
                            if (lighting2OldValue != number2OfBallasts)
                            {
                                for (int i = 0; i < 16; i++)
                                {
                                    if (i < number2OfBallasts)
                                    {
                                        (controls.Find($"DALI_2_BALLAST_{i}_STATUS", true)[0] as TextBox).Enabled = true;
                                        (controls.Find($"DALI_2_BALLAST_{i}_SETPOINT", true)[0] as TextBox).Enabled = true;
                                        (controls.Find($"DALI_2_BALLAST_{i}_MINIMUM", true)[0] as TextBox).Enabled = true;
                                        (controls.Find($"DALI_2_BALLAST_{i}_MAXIMUM", true)[0] as TextBox).Enabled = true;
                                        (controls.Find($"DALI_2_BALLAST_{i}_BLINK", true)[0] as ComboBox).Enabled = true;
                                    }
                                    else
                                    {
                                        (controls.Find($"DALI_2_BALLAST_{i}_STATUS", true)[0] as TextBox).Enabled = false;
                                        (controls.Find($"DALI_2_BALLAST_{i}_SETPOINT", true)[0] as TextBox).Enabled = false;
                                        (controls.Find($"DALI_2_BALLAST_{i}_MINIMUM", true)[0] as TextBox).Enabled = false;
                                        (controls.Find($"DALI_2_BALLAST_{i}_MAXIMUM", true)[0] as TextBox).Enabled = false;
                                        (controls.Find($"DALI_2_BALLAST_{i}_BLINK", true)[0] as ComboBox).Enabled = false;
                                    }
                                }
                                lighting2OldValue = number2OfBallasts;
                            }
                        }

                        // These fields depend only on DALI mode, not on a discovered count.
                        if (registers["DALI_2_FADE_RATE"].value != null && registers["DALI_2_FADE_RATE"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("DALI_2_FADE_RATE", true)[0] as TextBox).Text = (registers["DALI_2_FADE_RATE"].value).ToString();
                        if (registers["DALI_2_FADE_TIME"].value != null && registers["DALI_2_FADE_TIME"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("DALI_2_FADE_TIME", true)[0] as TextBox).Text = (registers["DALI_2_FADE_TIME"].value).ToString();
                        if (registers["DALI_2_POWER_ON_LEVEL"].value != null && registers["DALI_2_POWER_ON_LEVEL"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("DALI_2_POWER_ON_LEVEL", true)[0] as TextBox).Text = (registers["DALI_2_POWER_ON_LEVEL"].value).ToString();
                        if (registers["DALI_2_SYSTEM_FAILURE_LEVEL"].value != null && registers["DALI_2_SYSTEM_FAILURE_LEVEL"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("DALI_2_SYSTEM_FAILURE_LEVEL", true)[0] as TextBox).Text = (registers["DALI_2_SYSTEM_FAILURE_LEVEL"].value).ToString();
                        // Frame counters are copied whenever a value exists, with no Actual check.
                        if (registers["DALI_2_RECEIVED_FRAMES"].value != null)
                            (controls.Find("DALI_2_RECEIVED_FRAMES", true)[0] as TextBox).Text = (registers["DALI_2_RECEIVED_FRAMES"].value).ToString();
                        if (registers["DALI_2_ERORR_FRAMES"].value != null)
                            (controls.Find("DALI_2_ERORR_FRAMES", true)[0] as TextBox).Text = (registers["DALI_2_ERORR_FRAMES"].value).ToString();
                        if (registers["DALI_2_TRANSMITTED_FRAMES"].value != null)
                            (controls.Find("DALI_2_TRANSMITTED_FRAMES", true)[0] as TextBox).Text = (registers["DALI_2_TRANSMITTED_FRAMES"].value).ToString();
                    }
                    else if (registers["DALI_COIL_REG_3"].value != null)
                        (controls.Find("LIGHTING_2_CURRENT_STATUS_LED", true)[0] as LED).Active = Convert.ToBoolean(Convert.ToUInt16(registers["DALI_COIL_REG_3"].value ?? (UInt16)0) & 0x01);
                    break;
                case 2: // BLINDs Groub
                    if (is2D1B)
                    {
                        // Blind and slat states and timings are shown as raw numbers, each only
                        // when its register is Actual.
                        if (registers["SLATS_STATE"].value != null && registers["SLATS_STATE"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("SLATS_STATE", true)[0] as TextBox).Text = (registers["SLATS_STATE"].value).ToString();
                        if (registers["BLIND_STATE"].value != null && registers["BLIND_STATE"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("BLIND_STATE", true)[0] as TextBox).Text = (registers["BLIND_STATE"].value).ToString();
                        if (registers["BLIND_UP_TIME"].value != null && registers["BLIND_UP_TIME"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("BLIND_UP_TIME", true)[0] as TextBox).Text = (registers["BLIND_UP_TIME"].value).ToString();
                        if (registers["BLIND_DOWN_TIME"].value != null && registers["BLIND_DOWN_TIME"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("BLIND_DOWN_TIME", true)[0] as TextBox).Text = (registers["BLIND_DOWN_TIME"].value).ToString();
                        if (registers["BLIND_OFF_DELAY"].value != null && registers["BLIND_OFF_DELAY"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("BLIND_OFF_DELAY", true)[0] as TextBox).Text = (registers["BLIND_OFF_DELAY"].value).ToString();
                        if (registers["SLATS_OPENING_TIME"].value != null && registers["SLATS_OPENING_TIME"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("SLATS_OPENING_TIME", true)[0] as TextBox).Text = (registers["SLATS_OPENING_TIME"].value).ToString();
                        if (registers["SLATS_NUMBER_OF_STEPS"].value != null && registers["SLATS_NUMBER_OF_STEPS"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("SLATS_NUMBER_OF_STEPS", true)[0] as TextBox).Text = (registers["SLATS_NUMBER_OF_STEPS"].value).ToString();
                        // The value goes through its string form and Convert.ToUInt16, so any
                        // nonzero value checks the box and 0 clears it.
                        if (registers["SLATS_BLOCKING_LOCAL"].value != null && registers["SLATS_BLOCKING_LOCAL"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find("SLATS_BLOCKING_LOCAL", true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["SLATS_BLOCKING_LOCAL"].value.ToString()));
                        if (registers["DALI_1_DIPSWITCH_MOTOR"].value != null)
                        {
                            // Bit 0x80 of DALI_1_DIPSWITCH_MOTOR picks the motor text whenever a
                            // value exists, with no Actual check. For example, 0x80 shows Shutter
                            // and 0x00 shows Blind.
                            var motorDipTwo = Convert.ToBoolean(Convert.ToUInt16(registers["DALI_1_DIPSWITCH_MOTOR"].value ?? (UInt16)0) & 0x80); // shutter = 1
                           (controls.Find("BLIND_CONTROL_MODE", true)[0] as TextBox).Text = motorDipTwo ? "Shutter" : "Blind";
                        }
                    }
                    break;
                case 3: // SIs Groub
                    // Single inputs use zero-based indexes, so names run SI0, SI1 and on up to
                    // noOfSI - 1. The shared SI_FLAG register holds one bit per input.
                    for (int i = 0; i < noOfSI; i++)
                    {
                        // The value is unboxed straight to ushort, so it must be stored as a
                        // UInt16. For example, a flag of 0x0002 lights SI1_FLAG and clears
                        // SI0_FLAG.
                        if (registers["SI_FLAG"].value != null && registers["SI_FLAG"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find($"SI{i}_FLAG", true)[0] as LED).Active = Convert.ToBoolean((ushort)(registers["SI_FLAG"].value ?? (UInt16)0) & (1 << i));

                        if (registers[$"SI{i}_PIR_TYPE"].value != null && registers[$"SI{i}_PIR_TYPE"].status == ModuleRegAttribute.StatusEnum.Actual)
                        {
                            // PIR type code 5 selects combo index 0 and code 6 selects index 1.
                            // Any other code leaves the current selection unchanged.
                            switch (Convert.ToUInt16(registers[$"SI{i}_PIR_TYPE"].value))
                            {
                                case 5: (controls.Find($"SI{i}_PIR_TYPE", true)[0] as ComboBox).SelectedIndex = 0; break;
                                case 6: (controls.Find($"SI{i}_PIR_TYPE", true)[0] as ComboBox).SelectedIndex = 1; break;
                            }
                        }
                        // Bit 0x08 of each input's blocking register sets its check box.
                        if (registers[$"SI{i}_INPUT_BLOCKING"].value != null && registers[$"SI{i}_INPUT_BLOCKING"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find($"SI{i}_INPUT_BLOCKING", true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers[$"SI{i}_INPUT_BLOCKING"].value ?? (UInt16)0) & 0x08);

                        // The off delay is shown as a raw number when Actual.
                        if (registers[$"PIR{i}_OFF_DELAY"].value != null && registers[$"PIR{i}_OFF_DELAY"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find($"PIR{i}_OFF_DELAY", true)[0] as TextBox).Text = (registers[$"PIR{i}_OFF_DELAY"].value).ToString();
                    }

                    // Bit 0x01 of PIR_STATUS drives PIR0_STATUS and bit 0x02 drives PIR1_STATUS.
                    // These LEDs and the control-mode texts refresh whenever a value exists.
                    if (registers["PIR_STATUS"].value != null)
                        (controls.Find("PIR0_STATUS", true)[0] as LED).Active = Convert.ToBoolean((Convert.ToUInt16(registers["PIR_STATUS"].value ?? (UInt16)0) & 0x01));
                    if (registers["PIR_STATUS"].value != null)
                        (controls.Find("PIR1_STATUS", true)[0] as LED).Active = Convert.ToBoolean((Convert.ToUInt16(registers["PIR_STATUS"].value ?? (UInt16)0) & 0x02));
                    // Bit 0x04 of SI_CONTROL_MODE widens input 0 to both circuits, and bit 0x10
                    // widens input 1. For example, 0x14 shows DALI 1 + DALI 2 for both inputs.
                    if (registers["SI_CONTROL_MODE"].value != null)
                        (controls.Find("SI0_CONTROL_MODE", true)[0] as TextBox).Text = (Convert.ToUInt32(registers["SI_CONTROL_MODE"].value) & 0x04) == (uint)0x04 ? "DALI 1 + DALI 2" : "DALI 1 Only";
                    if (registers["SI_CONTROL_MODE"].value != null)
                        (controls.Find("SI1_CONTROL_MODE", true)[0] as TextBox).Text = (Convert.ToUInt32(registers["SI_CONTROL_MODE"].value) & 0x10) == (uint)0x10 ? "DALI 1 + DALI 2" : "DALI 2 Only";
                    break;
                case 4: // DIs Groub
                    // Digital inputs are numbered from 1, so input i uses bit i - 1; for example,
                    // DIGITAL_INPUT 0x0002 lights only DI2_STATE. The state LED is written even
                    // when the register is null, because the null falls back to a boxed 0 and
                    // clears it.
                    for (int i = 1; i <= noOfDI; i++)
                    {
                        (controls.Find($"DI{i}_STATE", true)[0] as LED).Active = Convert.ToBoolean((ushort)(registers["DIGITAL_INPUT"].value ?? (UInt16)0) & (1 << (i - 1)));
                        // The blocking mask uses the same bit layout, one bit per input, and is
                        // applied only when Actual.
                        if (registers["DIGITAL_INPUT_BLOCKING"].value != null && registers["DIGITAL_INPUT_BLOCKING"].status == ModuleRegAttribute.StatusEnum.Actual)
                            (controls.Find($"DI{i}_INPUT_BLOCKING", true)[0] as CheckBox).Checked = Convert.ToBoolean(Convert.ToUInt16(registers["DIGITAL_INPUT_BLOCKING"].value ?? (UInt16)0) & (1 << (i - 1)));
                    }
                    // Bit 0x02 widens DI1 to both circuits and bit 0x08 widens DI2, whenever a
                    // value exists.
                    if (registers["DIGITAL_INPUT_CONTROL_MODE"].value != null)
                        (controls.Find("DI1_CONTROL_MODE", true)[0] as TextBox).Text = (Convert.ToUInt32(registers["DIGITAL_INPUT_CONTROL_MODE"].value) & 0x02) == (uint)0x02 ? "DALI 1 + DALI 2" : "DALI 1 Only";
                    if (registers["DIGITAL_INPUT_CONTROL_MODE"].value != null)
                        (controls.Find("DI2_CONTROL_MODE", true)[0] as TextBox).Text = (Convert.ToUInt32(registers["DIGITAL_INPUT_CONTROL_MODE"].value) & 0x08) == (uint)0x08 ? "DALI 1 + DALI 2" : "DALI 2 Only";
                    // Bit 0x10 of each dimming register is inverted onto its check box, so the box
                    // is checked when the bit is clear.
                    if (registers["DI1_DIMMING"].value != null && registers["DI1_DIMMING"].status == ModuleRegAttribute.StatusEnum.Actual)
                    {
                        var di1Dim = Convert.ToBoolean(Convert.ToUInt16(registers["DI1_DIMMING"].value ?? (UInt16)0) & 0x10);
                        (controls.Find("DI1_DIMMING", true)[0] as CheckBox).Checked = !di1Dim;
                    }
                    if (registers["DI2_DIMMING"].value != null && registers["DI2_DIMMING"].status == ModuleRegAttribute.StatusEnum.Actual)
                    {
                        var di2Dim = Convert.ToBoolean(Convert.ToUInt16(registers["DI2_DIMMING"].value ?? (UInt16)0) & 0x10);
                        (controls.Find("DI2_DIMMING", true)[0] as CheckBox).Checked = !di2Dim;
                    }
                    break;
                case 5: // DOs Groub
                    // Bit i of DIGITAL_OUTPUT drives DO(i + 1); for example, 0x0001 lights only
                    // DO1_STATE.
                    if (registers["DIGITAL_OUTPUT"].value != null)
                        for (int i = 0; i < noOfDO; i++)
                            (controls.Find($"DO{i + 1}_STATE", true)[0] as LED).Active = Convert.ToBoolean((ushort)(registers["DIGITAL_OUTPUT"].value ?? (UInt16)0) & (1 << i));
                    // The watchdog value is shown as a raw number when Actual.
                    if (registers["WATCHDOG"].value != null && registers["WATCHDOG"].status == ModuleRegAttribute.StatusEnum.Actual)
                        (controls.Find("WATCHDOG", true)[0] as TextBox).Text = (registers["WATCHDOG"].value).ToString();
                    break;
                case 6: // Interfaces Groub
                    // The low three bits of CFG_DIP_SWITCH pick a fixed baud rate, and the value
                    // must be a boxed UInt16 for the direct cast. For example, 0x0B has low bits
                    // 3, which gives 57600 baud, and bits 3 to 4 equal 1, which gives Unknown.
                    if (registers["CFG_DIP_SWITCH"].value != null)
                    {
                        var dipValue = (UInt16)registers["CFG_DIP_SWITCH"].value;
                        switch (dipValue & 0x07)
                        {
                            case 0x01: (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "19200 baud"; break;
                            case 0x02: (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "4800 baud"; break;
                            case 0x03: (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "57600 baud"; break;
                            case 0x04: (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "76800 baud"; break;
                            case 0x05: (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "38400 baud"; break;
                            case 0x06: (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "9600 baud"; break;
                            case 0x07: (controls.Find("actualBaudrate", true)[0] as TextBox).Text = "115200 baud"; break;
                            // Low bits of 0 fall through to BOUD_RATE times 10; for example, a
                            // register value of 960 shows 9600 baud.
                            default:
                                if (registers["BOUD_RATE"].value != null)
                                    (controls.Find("actualBaudrate", true)[0] as TextBox).Text = ((UInt16)registers["BOUD_RATE"].value * 10).ToString() + " baud";
                                break;
                        }
                        string tmpString = "";
                        // Bits 3 and 4 give the protocol: 0 is Modbus RTU, 2 is Modbus ASCII, and
                        // 1 or 3 show Unknown.
                        switch ((dipValue >> 3) & 0x03)
                        {
                            case 0x00: tmpString = "Modbus RTU"; break;
                            case 0x02: tmpString = "Modbus ASCII"; break;
                            default: tmpString = "Unknown"; break;
                        }
                        (controls.Find($"ProtocolType", true)[0] as TextBox).Text = tmpString;
                    }
                    else if (registers["BOUD_RATE"].value != null)
                        (controls.Find("actualBaudrate", true)[0] as TextBox).Text = ((UInt16)registers["BOUD_RATE"].value * 10).ToString() + " baud";
                    if (registers[$"LIVE_TIME"].value != null)
                    {
                        // LIVE_TIME holds seconds, unboxed as UInt32, and is formatted by the
                        // CustomTimeSpan extension.
                        TimeSpan ts = TimeSpan.FromSeconds((UInt32)registers[$"LIVE_TIME"].value);
                        (controls.Find($"LIVE_TIME", true)[0] as TextBox).Text = ts.CustomTimeSpan();
                    }
                    if (registers[$"FIRMWARE_VERSION"].value != null)
                    {
                        // The high byte is split into tens and units digits and the low byte is
                        // ignored. For example, 0x1700 has a high byte of 23 and shows 2.3.
                        var tempValue = ((UInt16)registers[$"FIRMWARE_VERSION"].value & 0xFF00) >> 8;
                        (controls.Find($"FIRMWARE_VERSION", true)[0] as Label).Text = $"{tempValue / 10}.{tempValue % 10}";
                    }
                    if (registers["MODBUS_ADDRESS"].value != null && registers["MODBUS_ADDRESS"].status == ModuleRegAttribute.StatusEnum.Actual)
                        (controls.Find("MODBUS_ADDRESS", true)[0] as TextBox).Text = (registers["MODBUS_ADDRESS"].value).ToString();
                    // The baudrate box shows the raw register value, unlike actualBaudrate, which
                    // multiplies it by 10 and adds the unit.
                    if (registers["BOUD_RATE"].value != null && registers["BOUD_RATE"].status == ModuleRegAttribute.StatusEnum.Actual)
                        (controls.Find("baudrate", true)[0] as TextBox).Text = ((UInt16)registers["BOUD_RATE"].value).ToString();
                    // The reply delay is unboxed as UInt16 and shown as a raw number when Actual.
                    if (registers["REPLY_DELAY"].value != null && registers["REPLY_DELAY"].status == ModuleRegAttribute.StatusEnum.Actual)
                        (controls.Find("response", true)[0] as TextBox).Text = ((UInt16)registers["REPLY_DELAY"].value).ToString();
                    // Message counters are copied whenever a value exists, with no Actual check.
                    if (registers["RECEIVED_MESSAGES"].value != null)
                        (controls.Find($"RECEIVED_MESSAGES", true)[0] as TextBox).Text = (registers[$"RECEIVED_MESSAGES"].value).ToString();
                    if (registers["ERROR_MESSAGES"].value != null)
                        (controls.Find($"ERROR_MESSAGES", true)[0] as TextBox).Text = (registers[$"ERROR_MESSAGES"].value).ToString();
                    if (registers["SENT_MESSAGES"].value != null)
                        (controls.Find($"SENT_MESSAGES", true)[0] as TextBox).Text = (registers[$"SENT_MESSAGES"].value).ToString();
                    break;
            }
            // enable updating settings after update controls
            silentUpdate = false;
        }
        #endregion
    }
}
