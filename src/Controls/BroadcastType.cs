/*
 * Lists the two kinds of broadcast passed to IControlBroadcastReceiver.BroadcastReceive.
 */
namespace MixConfigurator.Controls
{
    public enum BroadcastType
    {
        ReloadHighlight,
        ReloadNormalize
    }
}
