/*
 * Locates firmware images stored under the app folder, one subfolder per firmware type, and
 * derives each image's type and version from its file name. GetFirmwareType picks the subfolder,
 * so a given name maps to the same folder in GetFirmwareFilePath and DeleteOldFirmwareFile. The
 * info lookups read the first file in a folder and turn any failure into
 * NoFirmwareAvailableException. The dictionary overload swallows that exception for each type.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using NodeV2.Service.Interface;

using System.Linq;

namespace NodeV2.Services.Firmware
{
    public class LocalFirmwareService : ILocalFirmwareService
    {
        IFileService _fileService;

        public LocalFirmwareService(IFileService fileService) {
            _fileService = fileService;
        }

        /// <summary>
        /// Classification goes by filename markers, checked in this order; a name with none of them
        /// counts as Controller.
        /// </summary>
        public FirmwareType GetFirmwareType(string filename)
        {
            if (filename.Contains("_Target_"))
                return FirmwareType.Controller;

            if (filename.Contains("_Bootloader_"))
                return FirmwareType.Bootloader;

            if (filename.Contains("_BluetoothLE_"))
                return FirmwareType.Bluetooth;

            return FirmwareType.Controller;
        }
        /// <summary>
        /// The two-digit major and minor parts come from the regex groups. For example,
        /// "Node_Target_03_12.gbl" yields "03" and "12" and is returned as "3.12".
        /// </summary>
        public string GetFirmwareVersion(string filename)
        {
            Match match = regexHasVersion.Match(filename);
            if (match.Groups.Count < 2 ) return null;

            return TrimZero(match.Groups[1]) + "." + match.Groups[2]?.ToString();

        }

        /// <summary>
        /// Drops a leading zero by keeping only the second character, so "03" becomes "3" while
        /// "10" stays "10".
        /// </summary>
        string TrimZero(Group group) {
            string version = group.ToString();
            if (version[0] == '0') {
                version = version[1].ToString();
            }
            return version;
        }



        /// <summary>
        /// Reports the first file in the type's folder. A missing folder, an empty folder, or a
        /// name the regex can't match all surface as NoFirmwareAvailableException.
        /// </summary>
        public FirmwareFileInfo GetFirmwareFileInfo(FirmwareType firmwareType)
        {
            try
            {
                var files = GetDirectoryPath(firmwareType).GetFiles();

                return new FirmwareFileInfo
                {
                    Type = firmwareType,
                    Filename = files[0].Name,
                    VersionString = GetFirmwareVersion(files[0].Name)
                };
            }
            catch (Exception)
            {
                throw new NoFirmwareAvailableException();
            }

        }

        DirectoryInfo GetDirectoryPath(FirmwareType firmwareType)
        {
            // The layout is <app folder>/firmware/<type name>, with one folder per firmware type.
            return new DirectoryInfo(System.IO.Path.Combine(_fileService.GetAppFolder(), "firmware", firmwareType.ToString()));
        }

        public string GetFirmwareFilePath(string firmwareFilename)
        {
            var firmwareType = GetFirmwareType(firmwareFilename);
            var dir = GetDirectoryPath(firmwareType);
            // Creates the folder so a file can be written to the returned path; the file itself
            // need not exist yet.
            if(!dir.Exists) {
                Directory.CreateDirectory(dir.ToString());
            }
            return System.IO.Path.Combine(dir.ToString(), firmwareFilename);
        }

        public void DeleteOldFirmwareFile(string firmwareFilename)
        {
            FirmwareType firmwareType = GetFirmwareType(firmwareFilename);
            var files = GetDirectoryPath(firmwareType).GetFiles();

            // Deletes at most one file per call: the first one whose name differs from the file to
            // keep.
            if (files.Length > 1)
            {
                files.FirstOrDefault(x => x.Name != firmwareFilename).Delete();
            }
        }

        public Dictionary<FirmwareType, FirmwareFileInfo> GetFirmwareFileInfo()
        {
            Dictionary<FirmwareType, FirmwareFileInfo> infoDictionary = new Dictionary<FirmwareType, FirmwareFileInfo>();

            foreach (var firmwareType in Enum.GetValues(typeof(FirmwareType)))
            {
                try
                {
                    // A type whose lookup throws is left out, so the dictionary holds only the
                    // types where a file was found.
                    infoDictionary.Add((FirmwareType)firmwareType, GetFirmwareFileInfo((FirmwareType)firmwareType));
                }
                catch (Exception)
                {
                    ////ignore missing paths
                }
            }

            return infoDictionary;
        }


        /// <summary>
        /// Matches any prefix, then _NN_NN and an .efi or .gbl extension; the two digit pairs are
        /// groups 1 and 2.
        /// </summary>
        static Regex regexHasVersion = new Regex(@".+_(\d\d)_(\d\d)\.(efi|gbl)");

        public class NoFirmwareAvailableException : Exception
        {
            public NoFirmwareAvailableException()
            {
            }
        }
    }
}
