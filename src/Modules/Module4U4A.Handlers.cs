/*
 * Focus handlers tie each TextBox to the register keyed by its Name: entering marks it Blocked,
 * and leaving stores the text and marks it Changed.
 */
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    public partial class Module4U4A : Module
    {
        void textBoxEnter(object sender, System.EventArgs e)
        {
            TextBox tb = (sender as TextBox);
            Reg r = registers[tb.Name];
            r.status = RegisterStatus.Blocked;
            registers[tb.Name] = r;
        }

        void textBoxLeave(object sender, System.EventArgs e)
        {
            // While silentUpdate is set, losing focus keeps the register Blocked and its old
            // value.
            if (silentUpdate)
                return;

            TextBox tb = (sender as TextBox);
            Reg r = registers[tb.Name];
            r.status = RegisterStatus.Changed;
            r.value = tb.Text;
            registers[tb.Name] = r;
        }

    }
}
