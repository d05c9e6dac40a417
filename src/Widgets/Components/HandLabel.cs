/*
 * Label that maps a ushort state code to AUTO, OFF, ON or PWM text with a matching colour. The two
 * setState overloads use different code tables.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MixConfigurator.Widgets.Components
{
  public class HandLabel: Label
  {
    private Color standardColor;
    public HandLabel(ushort state = 0)
    {
      this.setState(state);
      this.standardColor = this.ForeColor;
    }

    public void setState(ushort state)
    {
      // 2 gives OFF, 3 gives ON, and any other code, including the default 0, gives AUTO.
      switch (state)
      {
        case 2:
          this.Text = "OFF";
          this.ForeColor = Color.Tomato;
          break;
        case 3:
          this.Text = "ON";
          this.ForeColor = Color.ForestGreen;
          break;
        default:
          this.Text = "AUTO";
          this.ForeColor = this.standardColor;
          break;
      }
    }

    /// <summary>
    /// This is the 4TO table: 2 gives PWM, 3 gives OFF, 4 gives ON, and anything else gives AUTO.
    /// With is4TO false the label keeps its current text and colour.
    /// </summary>
    public void setState(ushort state, bool is4TO)
    {
      if (!is4TO)
        return;
      switch (state)
      {
        case 2:
          this.Text = "PWM";
          this.ForeColor = Color.Orange;
          break;
        case 3:
          this.Text = "OFF";
          this.ForeColor = Color.Tomato;
          break;
        case 4:
          this.Text = "ON";
          this.ForeColor = Color.ForestGreen;
          break;
        default:
          this.Text = "AUTO";
          this.ForeColor = this.standardColor;
          break;
      }
    }
  }
}
