/*
 * Steps a firmware update passes through, with Unknown as the default value.
 */
namespace NodeV2.Service.Interface
{
    public enum FirmwareUpdateState
    {
        Unknown,
        Downloading,
        Uploading,
        Installing,
        Rebooting,
        Reconnecting
    }
}
