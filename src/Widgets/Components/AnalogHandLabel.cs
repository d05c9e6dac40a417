/*
 * Label that shows a ushort as a percentage, in green when the caller marks it enabled.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MixConfigurator.Widgets.Components
{
  public class AnalogHandLabel: Label
  {
    private Color standardColor;
    public AnalogHandLabel(ushort state = 0)
    {
      this.setState(state, false);
      this.standardColor = this.ForeColor;
    }

    public void setState(ushort state, bool enabled = false)
    {
      this.ForeColor = enabled ? Color.ForestGreen : this.standardColor;
      AnalogHandLabel analogHandLabel = this;
      ushort num = state;
      // No clamping or scaling: 75 gives "75 %", and 150 gives "150 %".
      string str = num.ToString() + " %";
      analogHandLabel.Text = str;
    }
  }
}
