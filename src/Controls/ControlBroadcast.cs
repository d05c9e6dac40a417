/*
 * Walks a control tree depth-first and calls BroadcastReceive on every descendant implementing
 * IControlBroadcastReceiver; the container itself is not notified.
 */
using System.Windows.Forms;
using System.Linq;

namespace MixConfigurator.Controls
{
    public class ControlBroadcast
    {
        public static void Broadcast(BroadcastType type, Control container)
        {
            foreach (Control ctn in container.Controls)
            {
                if (ctn.GetType().GetInterfaces().Contains(typeof(IControlBroadcastReceiver)))
                {
                    ((IControlBroadcastReceiver)ctn).BroadcastReceive(type);
                }
                // Recursion continues into receivers too, so nested controls are reached.
                Broadcast(type, ctn);
            }
        }
    }
}
