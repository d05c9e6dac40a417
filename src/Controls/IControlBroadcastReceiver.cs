/*
 * Contract for objects that are handed a BroadcastType through BroadcastReceive.
 */
namespace MixConfigurator.Controls
{
    public interface IControlBroadcastReceiver
    {
        void BroadcastReceive(BroadcastType type);
    }
}
