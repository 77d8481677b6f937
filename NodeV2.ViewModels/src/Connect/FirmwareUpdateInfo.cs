/*
 * Holds a firmware type, download file name, and the new and on-device versions of a firmware
 * update.
 */
using NodeV2.Service.Interface;

namespace NodeV2.ViewModels.Connect
{
    public class FirmwareUpdateInfo
    {
        public FirmwareType FirmwareType { get; internal set; }
        public string DownloadFilename { get; internal set; }
        public string NewVersion { get; internal set; }
        public string DeviceVersion { get; internal set; }
    }
}
