/*
 * Contract for fetching firmware. It checks the network, looks up the latest version for each
 * firmware type and exposes them through LatestFirmwareVersions. It downloads files by name,
 * raising progress events and returning a string. GetFirmwareList turns a version map into a list.
 */
namespace NodeV2.Service.Interface
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    public interface IFirmwareService
    {
        bool NetworkAvailable { get; }

        Dictionary<FirmwareType, FirmwareFileInfo> LatestFirmwareVersions { get; set; }

        Task<Dictionary<FirmwareType, FirmwareFileInfo>> GetLatestFirmwareVersionsAsync();

        Task<string> DownloadFirmwareAsync(string filename, CancellationToken cancelToken);

        Task<string> DownloadFirmwareToPhoneAsync(string filename, CancellationToken cancelToken);

        event Action<TransferProgress> DownloadProgress;

        Task Initialize();

        List<FirmwareFileInfo> GetFirmwareList(Dictionary<FirmwareType, FirmwareFileInfo> lastFirmwareInfo);
    }
}
