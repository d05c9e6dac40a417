/*
 * Copies the values shown on this module's configuration form into its register tables, but only
 * when the module is not a BACnet module. Each control is looked up by name in the whole control
 * tree, with names built from a channel index or a fixed key. Its check state, text or list index
 * is turned into a number or bit mask. Each register entry is fetched by key, its value set, and
 * stored back under the same key.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public partial class Module4U4O : Module
    {
        protected override void readControls()
        {
            // For a BACnet module nothing here runs, so the register tables keep their current
            // values.
            if (!isBacnetModule)
            {
                Control.ControlCollection controls = GetControls().Controls;

                // Read DO state
                UInt16 newDOState = 0;
                UInt16 newDOStateOnPowerUp = 0;
                byte i;
                // Output i sets bit i in each mask. For example, with DO0 and DO2 checked the
                // state mask is 0x0005.
                for (i = 0; i < noOfDO; i++)
                {
                    // Find(...)[0] fails if no control has that name, so the form must hold one
                    // DO{i}State and one DO{i}DefState check box for every output.
                    if ((controls.Find(String.Format("DO{0}State", i), true)[0] as CheckBox).Checked)
                        newDOState |= (UInt16)(0x01 << i);
                    if ((controls.Find(String.Format("DO{0}DefState", i), true)[0] as CheckBox).Checked)
                        newDOStateOnPowerUp |= (UInt16)(0x01 << i);
                }
                Reg currReg;
                // String.Format with no arguments returns the key text unchanged.
                currReg = registers[String.Format("DIGITAL_OUTPUT")];
                currReg.value = newDOState;
                registers[String.Format("DIGITAL_OUTPUT")] = currReg;
                currReg = registers[String.Format("DIGITAL_OUTPUT_STATEONPOWERUP")];
                currReg.value = newDOStateOnPowerUp;
                registers[String.Format("DIGITAL_OUTPUT_STATEONPOWERUP")] = currReg;

                // Read Special registers
                UInt16 factorInUI123 = 0;
                UInt16 blockingUI123 = 0;
                UInt16 flagUI123PtPState = 0;
                // The keys are copied to a list first, so the loop walks that copy while entries
                // are reassigned.
                foreach (string key in specialRegisters.Keys.ToList<string>())
                {
                    SpecialReg currSReg = specialRegisters[key];
                    // Only text boxes supply a new value. For any other control type the entry is
                    // written back unchanged.
                    if (controls.Find(key, true)[0] is TextBox)
                    {
                        currSReg.value = (controls.Find(key, true)[0] as TextBox).Text;
                    }
                    specialRegisters[key] = currSReg;
                }
                // Control names count from 0 (UI0Filter) while register names count from 1
                // (UI1_FILTER_CFG), hence i + 1.
                for (i = 0; i < noOfUI; i++)
                {
                    currReg = registers[String.Format("UI{0}_FILTER_CFG", i + 1)];
                    UInt16 value = 0;
                    // TryParse leaves 0 when the text is empty, non-numeric or above 65535, so
                    // such input stores 0.
                    UInt16.TryParse((controls.Find(String.Format("UI{0}Filter", i), true)[0] as TextBox).Text, out value);
                    currReg.value = value;
                    registers[String.Format("UI{0}_FILTER_CFG", i + 1)] = currReg;

                    // Read UI i+1 Flag
                    if ((controls.Find(String.Format("UI{0}Resolution16", i), true)[0] as RadioButton).Checked)
                        flagUI123PtPState |= (UInt16)(0x01 << i);
                    // Read UI i+1 blocking
                    if ((controls.Find(String.Format("UI{0}Block", i), true)[0] as CheckBox).Checked)
                        blockingUI123 |= (UInt16)(0x01 << i);
                    // Read UI i+1 Factory1
                    if ((controls.Find(String.Format("UI{0}Flag", i), true)[0] as CheckBox).Checked)
                        factorInUI123 |= (UInt16)(0x01 << i);
                    // Read UI i+1 UI1_TIME
                    currReg = registers[String.Format("UI{0}_TIME", i + 1)];
                    // The time is parsed as uint rather than UInt16, so values above 65535 are
                    // accepted. Invalid text still gives 0.
                    uint value2 = 0;
                    uint.TryParse((controls.Find(String.Format("UI{0}_TIME", i), true)[0] as TextBox).Text, out value2);
                    currReg.value = value2;
                    registers[String.Format("UI{0}_TIME", i + 1)] = currReg;
                }

                // Write UI1,2,3,4 resolution
                currReg = registers[String.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")];
                currReg.value = flagUI123PtPState;
                registers[String.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")] = currReg;

                // Write UI1,2,3,4 BLOCKING
                currReg = registers[String.Format("INPUT_BLOCKING")];
                currReg.value = blockingUI123;
                registers[String.Format("INPUT_BLOCKING")] = currReg;

                // Write UI1,2,3,4 COMMAND
                currReg = registers[String.Format("DIGITAL_COMMAND")];
                currReg.value = factorInUI123;
                registers[String.Format("DIGITAL_COMMAND")] = currReg;

                currReg = registers["USER_BAUDRATE"];
                {
                    UInt16 value = 0;
                    UInt16.TryParse((controls.Find(String.Format("baudrate"), true)[0] as TextBox).Text, out value);
                    currReg.value = value;
                    registers["USER_BAUDRATE"] = currReg;

                    currReg = registers["STOP_BITS"];
                    // List index 0 becomes 1 and index 1 becomes 2.
                    currReg.value = (UInt16)((controls.Find("stopbits", true)[0] as ComboBox).SelectedIndex + 1);
                    if (isIpModule && (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked)
                        currReg.value = (UInt16)currReg.value | (0x01 << 8);
                    registers["STOP_BITS"] = currReg;

                    currReg = registers[String.Format("DATA_BITS")];
                    // List index 0 becomes 7 data bits and index 1 becomes 8.
                    currReg.value = (controls.Find(String.Format("databits"), true)[0] as ComboBox).SelectedIndex + 7;
                    registers[String.Format("DATA_BITS")] = currReg;

                    currReg = registers[String.Format("PARITY_BITS")];
                    // The register takes the list position directly, so the order of the parity
                    // list sets the stored code.
                    currReg.value = (controls.Find(String.Format("parity"), true)[0] as ComboBox).SelectedIndex;
                    registers[String.Format("PARITY_BITS")] = currReg;

                    currReg = registers[String.Format("RESPONSE_DELAY")];
                    // The shared value is reset before each parse, so this field never keeps the
                    // previous field's number.
                    value = 0;
                    UInt16.TryParse((controls.Find(String.Format("response"), true)[0] as TextBox).Text, out value);
                    currReg.value = value;
                    registers[String.Format("RESPONSE_DELAY")] = currReg;

                    currReg = registers[String.Format("WATCHDOG_TIME_CFG")];
                    value = 0;
                    UInt16.TryParse((controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text, out value);
                    currReg.value = value;
                    registers[String.Format("WATCHDOG_TIME_CFG")] = currReg;
                }
            }
            // else no need to read control if read from BACnet
        }
    }
}
