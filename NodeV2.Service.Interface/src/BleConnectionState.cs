/*
 * Phases of a Bluetooth Low Energy link, from disconnected through connecting to connected.
 */
namespace NodeV2.Service.Interface
{
    public enum BleConnectionState
    {
        Disconnected,
        Disconnecting,
        Connecting,
        Connected
    }
}
