/*
 * Text box that turns orange while it has focus and white after losing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MixConfigurator.Widgets.Components
{
  internal class BackColorChangingTextBox : TextBox
  {
    protected override void OnEnter(EventArgs e)
    {
      // Read-only boxes also skip the base call, so their Enter and Leave events are not raised.
      if (this.ReadOnly)
        return;
      base.OnEnter(e);
      this.BackColor = Color.Orange;
    }

    protected override void OnLeave(EventArgs e)
    {
      if (this.ReadOnly)
        return;
      base.OnLeave(e);
      this.BackColor = Color.White;
    }
  }
}
