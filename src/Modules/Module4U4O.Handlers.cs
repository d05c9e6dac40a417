/*
 * Flags a text box's register entry Blocked while the box has focus, then on leaving stores its
 * text and flags it Changed, unless silentUpdate is set.
 */
using System;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public partial class Module4U4O : Module
    {
        private void textBoxEnter(object sender, EventArgs e)
        {
            TextBox edit = sender as TextBox;
            Reg reg = registers[edit.Name];
            reg.status = RegisterStatus.Blocked;
            // The modified entry is written back under the box's Name.
            registers[edit.Name] = reg;
        }

        private void textBoxLeave(object sender, EventArgs e)
        {
            // While silentUpdate is set, leaving leaves the entry as it was, including its Blocked
            // status.
            if (silentUpdate)
                return;
            TextBox edit = sender as TextBox;
            Reg reg = registers[edit.Name];
            reg.status = RegisterStatus.Changed;
            reg.value = edit.Text;
            registers[edit.Name] = reg;
        }
    }
}
