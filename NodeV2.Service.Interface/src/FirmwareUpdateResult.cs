/*
 * Outcome of a firmware update: either success or the step that failed.
 */
namespace NodeV2.Service.Interface
{
    public enum FirmwareUpdateResult
    {
        Unknown,
        Success,
        UnableToUpload,
        UnableToReconnect,
        UnableToRestore,
        UnableToDownload
    }
}
