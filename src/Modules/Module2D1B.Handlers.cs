/*
 * Handlers for the Module2D1B form that pulse a single register bit on the device and validate
 * edits in register text boxes. sendHighToDevice clears one bit in the cached register, writes it,
 * waits, then sets the bit and writes again, pausing online mode around the writes. textBoxEnter
 * and textBoxLeave share oldValue: entering saves the text and marks the register Blocked, and
 * leaving either restores that text or stores the new text as Changed.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace MixConfigurator.Modules
{
    public partial class Module2D1B : Module
    {
        private void sendHighToDevice(Boolean showWarning, String regKey, int SHL)
        {
            if (showWarning && MessageBox.Show("Are you sure to invoke selected command?", "Continue", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // If online mode was running, it is stopped for the writes and restarted at the end.
            Boolean restart = false;
            if (this.onlineWorker.IsBusy)
            {
                restart = true;
                this.StopOnlineMode();
            }

            Reg tmp = registers[regKey];
            if (tmp.value == null) tmp.value = 0;
            // A null value counts as 0, and the value is read through its string form, so text
            // stored by textBoxLeave also converts.
            int result = Convert.ToInt32(tmp.value.ToString());
            result = ((result) & (~(1 << SHL)));
            tmp.value = result;
            registers[regKey] = tmp;
            if (writeCommandTo2D1B(regKey))
            {
                // The USART interface gets a longer pause (750 ms, against 250 ms) before the high
                // write.
                Thread.Sleep(devInterface == DeviceInterface.USART ? 750 : 250);
                result = ((result) | (1 << SHL));
                tmp.value = result;
                registers[regKey] = tmp;
                if (writeCommandTo2D1B(regKey))
                {
                    MessageBox.Show("Action sent successfully.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Failed to send chosen action.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                // A failed low write skips the high write.
                MessageBox.Show("Failed to send chosen action.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            if (restart)
            {
                this.StartOnlineMode();
            }
        }

        private void textBoxEnter(Object sender, EventArgs e)
        {
            var textBox = sender as TextBox;
            // oldValue lets textBoxLeave undo text that fails to parse.
            this.oldValue = textBox.Text;
            Reg tmp = this.registers[textBox.Name];
            tmp.status = RegisterStatus.Blocked;
            this.registers[textBox.Name] = tmp;
        }

        private void textBoxLeave(Object sender, EventArgs e)
        {
            // During silentUpdate, leaving a box neither validates nor marks the register.
            if (this.silentUpdate)
                return;

            var textBox = sender as TextBox;
            Reg tmp = this.registers[textBox.Name];
            RegisterSize regSize = this.registers[textBox.Name].size;
            // Sizes outside these four cases pass without a range check.
            switch (regSize)
            {
                case RegisterSize.u16:
                    ushort ushrt;
                    if (!ushort.TryParse(textBox.Text, out ushrt))
                    {
                        // For example, "-1" in a u16 box reverts to oldValue, and the register
                        // keeps the Blocked status set on enter.
                        textBox.Text = this.oldValue;
                        return;
                    }
                    break;
                case RegisterSize.s16:
                    Int16 shrt;
                    if (!Int16.TryParse(textBox.Text, out shrt))
                    {
                        textBox.Text = this.oldValue;
                        return;
                    }
                    break;
                case RegisterSize.u32:
                    uint uint32;
                    if (!uint.TryParse(textBox.Text, out uint32))
                    {
                        textBox.Text = this.oldValue;
                        return;
                    }
                    break;
                case RegisterSize.s32:
                    Int32 int32;
                    if (!Int32.TryParse(textBox.Text, out int32))
                    {
                        textBox.Text = this.oldValue;
                        return;
                    }
                    break;
            }

            tmp.status = RegisterStatus.Changed;
            tmp.value = textBox.Text;
            this.registers[textBox.Name] = tmp;
        }
    }
}
