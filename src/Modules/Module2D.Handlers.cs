/*
 * Holds the 2D page's edit handlers and a few register-to-control helpers. A text box blocks its
 * register on Enter, so reads leave it alone. On Leave it either puts back the earlier text and
 * unblocks the register, or stores the new value and marks it Changed for the next write. The LED
 * helper copies one bit of a register to an indicator. sendHighToDevice drives a DALI command bit
 * low and then high, pausing online polling around it. The shared oldValue holds the text saved on
 * Enter and only means something between Enter and Leave of the same box.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using SFAR.LED;

namespace MixConfigurator.Modules
{
    public partial class Module2D : Module
    {
        /// <summary>
        /// Application the 2D runs, chosen by its DIP switch: the plain two-circuit lighting controller (2D1A) or light level control.
        /// </summary>
        private enum LightingMode
        {
            Standard,
            LLC
        }

        /// <summary>DIP switch bit that selects the light level control application.</summary>
        private const uint LLC_DIP_MASK = 0x40;

        private LightingMode GetLightingMode(uint dipSwitch)
        {
            // Only the 0x40 bit decides: a DIP value of 0x61 selects LLC, 0x21 selects Standard.
            return (dipSwitch & LLC_DIP_MASK) == LLC_DIP_MASK ? LightingMode.LLC : LightingMode.Standard;
        }

        #region register <-> control by shared name
        private void UpdateTextBox(string sharedName, bool ignoreLocked)
        {
            UpdateTextBox(sharedName, sharedName, ignoreLocked);
        }

        private void UpdateComboBox(string sharedName, bool ignoreLocked, int offset)
        {
            UpdateComboBox(sharedName, sharedName, ignoreLocked, offset);
        }

        private void UpdateLED(string ledName, string regName, byte bit, bool ignoreLocked)
        {
            Reg reg = registers[regName];
            // A register not yet read leaves the LED as it was.
            if (reg.value == null) return;
            // A register the user is editing is skipped unless the caller forces the update.
            if (!ignoreLocked && reg.status == RegisterStatus.Blocked) return;
            // Plain bit test: a value of 0x05 lights the LED for bit 2 but not for bit 1.
            FindControl<LED>(ledName).Active = (Convert.ToUInt32(reg.value) & (1u << bit)) != 0;
        }
        #endregion

        #region handlers
        private void BlockRegisterOnEnter(object sender, EventArgs e)
        {
            // Relies on the control's Name being the same as its register key.
            BlockRegister((sender as Control).Name);
        }

        private void textBoxEnter(object sender, EventArgs e)
        {
            var textBox = sender as TextBox;
            // Saved so that textBoxLeave can restore the text when the new entry does not parse.
            oldValue = textBox.Text;
            Reg tmp = registers[textBox.Name];
            // Blocked keeps an online read from overwriting the box while the user types.
            tmp.status = RegisterStatus.Blocked;
            registers[textBox.Name] = tmp;
        }

        private void textBoxLeave(object sender, EventArgs e)
        {
            // Set while the page itself fills the controls, so those changes are not taken as user
            // edits.
            if (silentUpdate)
                return;

            var textBox = sender as TextBox;
            Reg tmp = registers[textBox.Name];
            bool valid;
            // Only the integer sizes are range-checked: 70000 fails for u16 and -1 fails for u32,
            // while str and flt text is accepted as typed.
            switch (tmp.size)
            {
                case RegisterSize.u16:
                    ushort u16;
                    valid = ushort.TryParse(textBox.Text, out u16);
                    break;
                case RegisterSize.s16:
                    short s16;
                    valid = short.TryParse(textBox.Text, out s16);
                    break;
                case RegisterSize.u32:
                    uint u32;
                    valid = uint.TryParse(textBox.Text, out u32);
                    break;
                case RegisterSize.s32:
                    int s32;
                    valid = int.TryParse(textBox.Text, out s32);
                    break;
                default:
                    valid = true;
                    break;
            }
            if (!valid)
            {
                // An invalid entry brings back the text from before the edit and returns the
                // register to Unblocked, so nothing is written.
                textBox.Text = oldValue;
                tmp.status = RegisterStatus.Unblocked;
                registers[textBox.Name] = tmp;
                return;
            }

            tmp.status = RegisterStatus.Changed;
            // The register holds the text, not a number, from here until it is written.
            tmp.value = textBox.Text;
            registers[textBox.Name] = tmp;
        }

        /// <summary>
        /// LLC gains are IEEE floats kept in 32-bit registers: the typed number goes to the register as its bit pattern.
        /// </summary>
        private void floatTextBoxLeave(object sender, EventArgs e)
        {
            if (silentUpdate)
                return;

            var textBox = sender as TextBox;
            Reg tmp = registers[textBox.Name];
            float f;
            if (!float.TryParse(textBox.Text, out f))
            {
                textBox.Text = oldValue;
                tmp.status = RegisterStatus.Unblocked;
                registers[textBox.Name] = tmp;
                return;
            }

            // The float's four bytes are reinterpreted, not converted: 1.5 becomes 0x3FC00000
            // (1069547520), and -1.0 becomes 0xBF800000, stored as -1082130432 for s32 or
            // 3212836864 otherwise.
            byte[] bytes = BitConverter.GetBytes(f);
            if (tmp.size == RegisterSize.s32)
                tmp.value = BitConverter.ToInt32(bytes, 0);
            else
                tmp.value = BitConverter.ToUInt32(bytes, 0);
            tmp.status = RegisterStatus.Changed;
            registers[textBox.Name] = tmp;
        }
        #endregion

        /// <summary>
        /// Sends a DALI command: the command bit SHL of the coil register is written low and then high (the device acts on the rising edge).
        /// </summary>
        private void sendHighToDevice(bool showWarning, string regKey, int SHL)
        {
            if (showWarning && MessageBox.Show("Are you sure to invoke selected command?", "Continue", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // Online polling is stopped for the length of the command and restarted at the end
            // only if it was running before.
            bool restart = false;
            if (onlineWorker != null && onlineWorker.IsBusy)
            {
                restart = true;
                StopOnlineMode();
            }

            Reg tmp = registers[regKey];
            // The value may be a number or text taken from a text box, so it goes through ToString
            // before conversion; an unread register counts as 0.
            int result = tmp.value == null ? 0 : Convert.ToInt32(tmp.value.ToString());
            // With value 5 and SHL 2, the low write sends 1 and the high write below sends 5
            // again.
            result &= ~(1 << SHL);
            tmp.value = result;
            registers[regKey] = tmp;
            bool sent = writeCommandTo2D1B(regKey);
            // The high write is tried only if the low write succeeded, and the message box reports
            // the result of the last write attempted.
            if (sent)
            {
                // The device gets 750 ms between the two writes on the serial RTU link and 250 ms
                // on any other link.
                Thread.Sleep(devInterface == DeviceInterface.USART ? 750 : 250);
                result |= 1 << SHL;
                tmp.value = result;
                registers[regKey] = tmp;
                sent = writeCommandTo2D1B(regKey);
            }

            if (sent)
                MessageBox.Show("Action sent successfully.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("Failed to send chosen action.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            if (restart)
            {
                StartOnlineMode();
            }
        }
    }
}
