/*
 * A button that reacts to broadcasts: ReloadHighlight turns its text red with exclamation marks
 * and ReloadNormalize restores the plain black caption; other broadcast types are ignored.
 */
using System.Windows.Forms;
using System.Drawing;

namespace MixConfigurator.Controls
{
    class ReloadButton : Button, IControlBroadcastReceiver
    {
        public ReloadButton()
        {
            // Starts in the normal state, so the caption is set here.
            Normalize();
        }

        public void BroadcastReceive(BroadcastType type)
        {
            switch (type)
            {
                case BroadcastType.ReloadHighlight:
                    Highlight();
                    break;
                case BroadcastType.ReloadNormalize:
                    Normalize();
                    break;
            }
        }

        private void Highlight()
        {
            Text = "! Reload Settings !";
            ForeColor = Color.Red;
        }

        private void Normalize()
        {
            Text = "Reload Settings";
            ForeColor = Color.Black;
        }
    }
}
