/*
 * A warning label shown only while a reload is pending: ReloadHighlight makes it visible and
 * ReloadNormalize hides it, while its red text stays fixed; other broadcast types change nothing.
 */
using System.Windows.Forms;
using System.Drawing;

namespace MixConfigurator.Controls
{
    class ReloadLabel : Label, IControlBroadcastReceiver
    {
        public ReloadLabel()
        {
            Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            ForeColor = Color.Red;
            // Hidden from creation until the first highlight broadcast.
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
            Visible = true;
        }

        private void Normalize()
        {
            Visible = false;
        }
    }
}
