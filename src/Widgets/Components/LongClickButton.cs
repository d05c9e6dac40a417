/*
 * Checkbox drawn as a button that stays checked and reads ON only while the mouse is held down.
 * loopTimer runs only during that time.
 */
using System.Windows.Forms;
using System.Timers;

namespace MixConfigurator.Widgets.Components
{
  public class LongClickButton: CheckBox
  {
    public System.Timers.Timer loopTimer;

    public LongClickButton()
    {
      this.loopTimer = new System.Timers.Timer();
      // Elapsed fires every 10 ms while the timer is enabled, and SynchronizingObject makes it run
      // on this control's thread.
      this.loopTimer.Interval = 10.0;
      this.loopTimer.Enabled = false;
      this.loopTimer.AutoReset = true;
      this.loopTimer.SynchronizingObject = this;
      this.Appearance = Appearance.Button;
      this.MouseDown += new MouseEventHandler(this.mouseDownEvent);
      this.MouseUp += new MouseEventHandler(this.mouseUpEvent);
    }

    /// <summary>
    /// Any mouse button starts the timer, and releasing it stops the timer and unchecks the box.
    /// </summary>
    private void mouseDownEvent(object sender, MouseEventArgs e)
    {
      this.loopTimer.Enabled = true;
      (sender as CheckBox).Checked = true;
      (sender as CheckBox).Text = "ON";
    }

    private void mouseUpEvent(object sender, MouseEventArgs e)
    {
      this.loopTimer.Enabled = false;
      (sender as CheckBox).Checked = false;
      (sender as CheckBox).Text = "OFF";
    }
  }
}
