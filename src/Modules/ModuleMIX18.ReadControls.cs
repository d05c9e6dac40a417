/*
 * Copies what the user entered in the module's Windows Forms controls into the register map, but
 * only for modules that are not BACnet. Each control is looked up by name across the whole control
 * tree. Numeric text is parsed into register values, and groups of checkboxes or radio buttons are
 * packed into one bit-flag register per group. Each register is fetched, changed and then stored
 * back under the same key. Every control named here must exist, because indexing the Find result
 * with zero throws when nothing matches.
 */
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public partial class ModuleMIX18 : Module
    {
        protected override void readControls()
        {
            // For a BACnet module the method returns without touching any register.
            if (!isBacnetModule)
            {


                //read pulse counters
                Control.ControlCollection c = this.GetControls().Controls;
                // Collects the pulse-counter reset bits: checkbox i sets bit i.
                ushort data1 = 0;
                for (byte i = 0; i < this.noOfDI; i++)
                {
                    // Control names are zero-based and register names are one-based. At i = 0 the
                    // code reads control DI0Counter into register DI1_COUNTER.
                    Reg r = registers[string.Format("DI{0}_COUNTER", i + 1)];
                    uint dataValue = 0;
                    // Counters are parsed as uint, so they can hold 32-bit values. On empty or
                    // invalid text, TryParse leaves the value at 0, and 0 is stored.
                    uint.TryParse(((TextBox)c.Find(string.Format("DI{0}Counter", i), true)[0]).Text, out dataValue);
                    r.value = dataValue;
                    registers[string.Format("DI{0}_COUNTER", i + 1)] = r;
                    // For example, if the reset boxes for DI0 and DI2 are checked, data1 becomes
                    // binary 101, which is 5.
                    if (((CheckBox)c.Find(string.Format("DI{0}Reset", i), true)[0]).Checked)
                        data1 |= (ushort)(1 << i);
                }
                // The packed reset mask is written once, after every input has been visited.
                Reg r1 = registers["COUNTER_RESET_FLAG"];
                r1.value = data1;
                registers["COUNTER_RESET_FLAG"] = r1;

                //read digital outputs
                data1 = 0;
                // data1 gathers the current output states and data2 the states applied at
                // power-up, each as a bit-per-channel mask.
                ushort data2 = 0;
                for (byte i = 0; i < this.noOfDO; i++)
                {
                    if (((CheckBox)c.Find(string.Format("DO{0}State", i), true)[0]).Checked)
                        data1 |= (ushort)(1 << i);
                    if (((CheckBox)c.Find(string.Format("DO{0}DefState", i), true)[0]).Checked)
                        data2 |= (ushort)(1 << i);
                }
                Reg r2 = registers["DIGITAL_OUTPUT"];
                r2.value = data1;
                registers["DIGITAL_OUTPUT"] = r2;
                Reg r3 = registers["DIGITAL_OUTPUT_STATEONPOWERUP"];
                r3.value = data2;
                registers["DIGITAL_OUTPUT_STATEONPOWERUP"] = r3;

                // data1 is cleared so that the digital-output bits do not leak into the resolution
                // mask.
                data1 = 0;
                //read universal inputs
                for (byte i = 0; i < this.noOfUI; i++)
                {
                    Reg r = registers[string.Format("UI{0}_FILTER_CFG", i + 1)];
                    ushort dataValue = 0;
                    ushort.TryParse(((TextBox)c.Find(string.Format("UI{0}Filter", i), true)[0]).Text, out dataValue);
                    r.value = dataValue;
                    registers[string.Format("UI{0}_FILTER_CFG", i + 1)] = r;

                    // A checked 16-bit resolution radio button sets that input's bit; an unchecked
                    // one leaves it 0.
                    if (((RadioButton)c.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked)
                        data1 |= (ushort)(1 << i);
                }
                r1 = registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"];
                r1.value = data1;
                registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"] = r1;

                //read analog outputs
                data1 = 0;
                data2 = 0;
                for (byte i = 0; i < this.noOfAO; i++)
                {
                    if (((CheckBox)c.Find(string.Format("AO{0}State", i), true)[0]).Checked)
                        data1 |= (ushort)(1 << i);
                    r1 = registers[string.Format("AO{0}_VALUE", i + 1)];
                    ushort dataValue = 0;
                    ushort.TryParse(((TextBox)c.Find(string.Format("AO{0}Value", i), true)[0]).Text, out dataValue);
                    r1.value = dataValue;
                    registers[string.Format("AO{0}_VALUE", i + 1)] = r1;

                    if (((CheckBox)c.Find(string.Format("AO{0}DefState", i), true)[0]).Checked)
                        data2 |= (ushort)(1 << i);
                    // The power-up value uses the same parsing as the live value, so invalid text
                    // becomes 0.
                    r1 = registers[string.Format("AO{0}_VALUE_ONPOWERUP", i + 1)];
                    dataValue = 0;
                    ushort.TryParse(((TextBox)c.Find(string.Format("AO{0}DefValue", i), true)[0]).Text, out dataValue);
                    r1.value = dataValue;
                    registers[string.Format("AO{0}_VALUE_ONPOWERUP", i + 1)] = r1;
                }
                // The enable bits for the live analog outputs and for power-up are written only
                // after the loop.
                r1 = registers["ANALOG_OUTPUT_FLAG"];
                r1.value = data1;
                registers["ANALOG_OUTPUT_FLAG"] = r1;
                r1 = registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"];
                r1.value = data2;
                registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"] = r1;

                r1 = registers["USER_BAUDRATE"];
                ushort dataValue1 = 0;
                // The baud rate is stored as a ushort parsed from the text, not chosen from a
                // list.
                ushort.TryParse(((TextBox)c.Find("baudrate", true)[0]).Text, out dataValue1);
                r1.value = dataValue1;
                registers["USER_BAUDRATE"] = r1;
                r1 = registers["STOP_BITS"];
                // Index 0 becomes 1 stop bit. With no selection, SelectedIndex is -1, so 0 is
                // stored.
                r1.value = ((ComboBox)c.Find("stopbits", true)[0]).SelectedIndex + 1;
                registers["STOP_BITS"] = r1;
                r1 = registers["DATA_BITS"];
                // Index 0 maps to 7 data bits and index 1 to 8.
                r1.value = ((ComboBox)c.Find("databits", true)[0]).SelectedIndex + 7;
                registers["DATA_BITS"] = r1;
                r1 = registers["PARITY_BITS"];
                // Parity is stored as the raw combo-box index with no offset.
                r1.value = ((ComboBox)c.Find("parity", true)[0]).SelectedIndex;
                registers["PARITY_BITS"] = r1;
                r1 = registers["RESPONSE_DELAY"];
                dataValue1 = 0;
                ushort.TryParse(((TextBox)c.Find("response", true)[0]).Text, out dataValue1);
                r1.value = dataValue1;
                registers["RESPONSE_DELAY"] = r1;
                // Both watchdog fields follow the same rule: parsed as ushort, with 0 on invalid
                // text.
                r1 = registers["WATCHDOG-DO"];
                dataValue1 = 0;
                ushort.TryParse(((TextBox)c.Find("watchdog_do", true)[0]).Text, out dataValue1);
                r1.value = dataValue1;
                registers["WATCHDOG-DO"] = r1;
                r1 = registers["WATCHDOG-AO"];
                dataValue1 = 0;
                ushort.TryParse(((TextBox)c.Find("watchdog_ao", true)[0]).Text, out dataValue1);
                r1.value = dataValue1;
                registers["WATCHDOG-AO"] = r1;
             }
        }
    }
}
