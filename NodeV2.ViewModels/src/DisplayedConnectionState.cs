/*
 * Connection states shown for a device; GroupedDevices orders its groups by them.
 */
namespace NodeV2.ViewModels
{
    public enum DisplayedConnectionState
    {
        Unknown,
        Connected,
        Available,
        PreviouslyConnected
    }
}
