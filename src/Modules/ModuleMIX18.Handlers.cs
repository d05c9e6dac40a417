/*
 * Tracks text box editing in the registers entry keyed by the box's Name: entering marks it
 * Blocked, and leaving marks it Changed and stores the box's text.
 */
using System;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
	public partial class ModuleMIX18 : Module
	{
		private void textBoxEnter(Object sender, EventArgs e)
		{
			TextBox obj = sender as TextBox;
			Reg tmp = registers[obj.Name];
			tmp.status = RegisterStatus.Blocked;
			registers[obj.Name] = tmp;
		}

        private void textBoxLeave(Object sender, EventArgs e)
        {
            // While silentUpdate is set, leaving changes nothing, so a register marked Blocked on
            // enter stays Blocked.
            if(silentUpdate) { return; }

            TextBox obj = sender as TextBox;
            Reg tmp = registers[obj.Name];
            tmp.status = RegisterStatus.Changed;
            tmp.value = obj.Text;
            registers[obj.Name] = tmp;
        }
    }
}
