/*
 * Takes firmware file info keyed by firmware type, then checks and updates asynchronously,
 * returning a bool.
 */
using NodeV2.Service.Interface;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Services
{
    public interface IFirmwareUpdateService
    {
        Task<bool> CheckAndUpdateFirmwareIfNecessaryAsync(Dictionary<FirmwareType, FirmwareFileInfo> firmwareInfo);
    }
}
