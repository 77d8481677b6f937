/*
 * Declares access to local firmware files: file info for each firmware type, path lookup by
 * filename, and deletion.
 */
using System.Collections.Generic;

namespace NodeV2.Service.Interface
{
    public interface ILocalFirmwareService
    {
        Dictionary<FirmwareType, FirmwareFileInfo> GetFirmwareFileInfo();

        string GetFirmwareFilePath(string firmwareFilename);

        void DeleteOldFirmwareFile(string firmwareFilename);
    }
}
