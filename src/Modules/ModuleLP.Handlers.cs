/*
 * Event handlers for a module's text boxes that check edited text, turn it into register values
 * and mark those registers Changed in the shared registers dictionary. Entering a box saves its
 * text in oldValue, and each leave handler puts that text back when the input is rejected. Leave
 * handlers return at once while silentUpdate is set. Each box's Name is used as its key in
 * registers, and each handler reads the Reg, edits it and stores it back under that key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MixConfigurator.Modules {
    public partial class ModuleLP : Module {
        /// <summary>
        /// Runs before the leave handlers so that oldValue holds the text to restore; it throws if
        /// the box's Name is not a key in registers.
        /// </summary>
        void textBoxEnter(object sender, EventArgs e) {
            var tempBox = sender as TextBox;
            oldValue = tempBox.Text;
            Reg regTemp = registers[tempBox.Name];
            regTemp.status = RegisterStatus.Blocked;
            registers[tempBox.Name] = regTemp;
        }

        private void kfactorKeyPress(object sender, KeyPressEventArgs e) {
            InputHelper.textBoxFloat_KeyPress(sender, e);
        }

        /// <summary>
        /// Reads the K factor box by its fixed name rather than through sender, and stores the
        /// value as tenths in a UInt16.
        /// </summary>
        void KFactorBoxLeave(object sender, EventArgs e) {
            if (silentUpdate) {
                return;
            }
            TextBox temp = GetControls().Controls.Find("VAV_SETTINGS_K_FACTOR_VALUE", true)[0] as TextBox;
            Reg k_factor = registers["VAV_SETTINGS_K_FACTOR_VALUE"]; //VAV_SETTINGS_K_FACTOR_VALUE
            Reg units = registers["VAV_CONFIGURATION_UNITS"];
            float k_factor_limit = 5000;
            if(units.value != null) {
                // Bit value 4 of the units register picks the cap: clear gives 500, set gives
                // 5000, and a null units value keeps 5000.
                k_factor_limit = (Convert.ToUInt32(units.value) & 4) == 0 ? 500 : 5000;
            }


            string k_factorString = temp.Text.Trim();
            // A comma is accepted as the decimal separator, so "12,5" becomes "12.5" before the
            // invariant-culture parse.
            k_factorString = k_factorString.Replace(',', '.');
            // Only digits with an optional fraction pass, so signs, spaces inside and empty text
            // are rejected.
            if(!Regex.IsMatch(k_factorString, @"^\d+(\.\d+)?$")) {
                temp.Text = oldValue;
                return;
            }

            float k_factorValue;

            if(float.TryParse(k_factorString,
                      NumberStyles.Float,
                      CultureInfo.InvariantCulture,
                      out k_factorValue)) {
                if(k_factorValue > k_factor_limit) {
                    k_factorValue = k_factor_limit;
                }


                temp.Text = k_factorValue.ToString("F1", CultureInfo.InvariantCulture);
                // Scaled to tenths, for example 12.5 becomes 125; the 5000 cap gives 50000, which
                // still fits a UInt16.
                k_factor.value = Convert.ToUInt16(k_factorValue * 10);
                k_factor.status = RegisterStatus.Changed;
                registers["VAV_SETTINGS_K_FACTOR_VALUE"] = k_factor;
            }
            else {
                temp.Text = oldValue;
            }
        }

        void textBoxLeave(object sender, EventArgs e) {
            if (silentUpdate) {
                return;
            }
            var tempBox = sender as TextBox; //temporal textBox var
            Reg reg = registers[tempBox.Name]; //temporal Reg var
            string[] convertor = { "TEMPERATURE_OFFSET",
                                    "HUMIDITY_OFFSET",
                                    "ACTUAL_SETPOINT",
                                    "EFFECTIVE_SETPOINT",
                                    "OFFSET_SETPOINT",
                                    "SETPOINT_STEP",
                                    "SETPOINT_LOW_LIMIT",
                                    "SETPOINT_HIGH_LIMIT",
                                    "SETPOINT_DEFAULT",
                                    "SETPOINT_OFFSET_RANGE",
                                    "VAV_CONFIGURATION_SETPOINT"};
            // For the listed names the text is scaled by appending digits: one "0" multiplies by
            // 10, and SETPOINT_STEP gets a second "0" for 100.
            bool convert = false;
            foreach(string str in convertor)
                if(tempBox.Name.Equals(str))
                    convert = true;
            // This pattern also matches empty text and a lone "-", so "-" becomes "-0" when the
            // value is scaled.
            Regex integerRegex = new Regex(@"^-?\d*$"); //can be "-", "23", "320"
            Regex oneDecimalRegex = new Regex(@"^-?\d*[,.][0-9]$"); //can be "-23,1", "23.4"
            string temp = "";
            if(integerRegex.IsMatch(tempBox.Text)) {
                if(convert) {
                    // For example "21" becomes "210", and a SETPOINT_STEP of "1" becomes "100".
                    temp = tempBox.Text + "0";
                    if(tempBox.Name == "SETPOINT_STEP")
                        temp += "0";
                }
                else {
                    temp = tempBox.Text;
                }

                // if it's integer just convert it
            }
            else if(oneDecimalRegex.IsMatch(tempBox.Text)) {
                if(convert) {
                    List<char> charsToRemove = new List<char>() { ',', '.' };
                    // Dropping the separator scales one decimal by 10, for example "-23,1" becomes
                    // "-231"; a SETPOINT_STEP of "0.5" becomes "050", which parses as 50.
                    temp = string.Concat(tempBox.Text.Split(charsToRemove.ToArray()));
                    if(tempBox.Name == "SETPOINT_STEP")
                        temp += "0";
                }
                // For the K factor box the separator and the last digit are cut, so "12.5" becomes
                // "12".
                if(tempBox.Name.Equals("VAV_SETTINGS_K_FACTOR_VALUE")) {
                    temp = tempBox.Text.Remove(tempBox.Text.Length - 2, 2);
                }
            }
            else {
                tempBox.Text = oldValue;
                return;
            }
            // Parsing here only checks that the text fits; the parsed number is discarded.
            switch(registers[tempBox.Name].size) {
                case RegisterSize.u16:
                    UInt16 temp_u16 = 0;
                    if(!UInt16.TryParse(temp, out temp_u16)) {
                        tempBox.Text = oldValue;
                        return;
                    }
                    break;
                case RegisterSize.s16:
                    Int16 temp_s16 = 0;
                    if(!Int16.TryParse(temp, out temp_s16)) {
                        tempBox.Text = oldValue;
                        return;
                    }
                    break;
                case RegisterSize.u32:
                    UInt16 temp_u32 = 0;
                    if(!UInt16.TryParse(temp, out temp_u32)) {
                        tempBox.Text = oldValue;
                        return;
                    }
                    break;
                case RegisterSize.s32:
                    UInt16 temp_s32 = 0;
                    if(!UInt16.TryParse(temp, out temp_s32)) {
                        tempBox.Text = oldValue;
                        return;
                    }
                    break;
            }
            reg.status = RegisterStatus.Changed;
            // The value is stored as the text itself, while the K factor and name handlers store
            // numbers.
            reg.value = temp;
            registers[tempBox.Name] = reg;
        }

        void nameTextBoxLeave(object sender, EventArgs e) {
            if(silentUpdate) {
                return;
            }
            TextBox tempBox = sender as TextBox; // textBox with name of module
            // More than four characters is rejected, and the matching "_LABEL" label shows the
            // error in red.
            if(tempBox.Text.Length > 4) { // if more then 4, check fails
                tempBox.Text = oldValue;
                (GetControls().Controls.Find(string.Format("{0}_LABEL", tempBox.Name), true)[0] as Label).Text = "Name must contain max 4 ASCII characters.";
                (GetControls().Controls.Find(string.Format("{0}_LABEL", tempBox.Name), true)[0] as Label).ForeColor = Color.Red;
                return;
            }
            string str = tempBox.Text; //this is for iteration
            for(int i = 0; i < str.Length; i++) //iterates every char in text
            {
                char chr = str[i]; // current char in string stack get's assigned to chr
                // Character codes 48 to 93 cover digits, uppercase letters and some punctuation,
                // 97 to 122 are lowercase letters, and space is also allowed; for example "ab1"
                // passes and "é" fails.
                if(!(chr >= 48 && chr <= 93) && !(chr >= 97 && chr <= 122) && chr != ' ') {
                    tempBox.Text = oldValue; //check if char isn't a digit nor uppercase nor lowercase latin letter
                    (GetControls().Controls.Find(string.Format("{0}_LABEL", tempBox.Name), true)[0] as Label).Text = "Name must contain max 4 ASCII characters.";
                    (GetControls().Controls.Find(string.Format("{0}_LABEL", tempBox.Name), true)[0] as Label).ForeColor = Color.Red;
                    return;
                }
            }
            tempBox.Text = tempBox.Text.ToUpper(); //if everything is OK, text gets converted to uppercase.
            Reg tempReg = registers[tempBox.Name];
            tempReg.status = RegisterStatus.Changed;
            // Only the uppercased text is converted and stored.
            tempReg.value = StringToUInt(tempBox.Text);
            registers[tempBox.Name] = tempReg;
        }
    }
}
