/*
 * Derives firmware type and version from file names and picks the newest file of a given type.
 * AddVersionInfo runs GetVersionInfo over each file and drops names without a version.
 * FindLatestVersion keeps files of the requested type and returns the highest version, or null
 * when none remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NodeV2.Service.Interface;
using System.Globalization;

namespace NodeV2.Utilities
{
    public class FirmwareServiceBase
    {
        private static Regex regexHasVersion = new Regex(@".+_(\d\d)_(\d\d)\.(efi|gbl)");
        
        protected FirmwareFileInfo FindLatestVersion(FirmwareType type, IEnumerable<FirmwareFileInfo> fileInfos)
        {
            // Go through each fileInfo, get its version, and match it against the firmware type that we're trying to find
            return AddVersionInfo(fileInfos).Where(fi => fi.Type == type).OrderByDescending(fi => fi.Version).FirstOrDefault();
        }

        /// <summary>
        /// Checks run in order, so a name containing both "_Target_" and "_Bootloader_" counts as
        /// Controller.
        /// </summary>
        protected FirmwareType GetFirmwareTypeFromFilename(string filename)
        {
            if (filename.Contains("_Target_")) return FirmwareType.Controller;

            if (filename.Contains("_Bootloader_")) return FirmwareType.Bootloader;

            if (filename.Contains("_BluetoothLE_")) return FirmwareType.Bluetooth;

            return FirmwareType.Unknown;
        }

        protected IEnumerable<FirmwareFileInfo> AddVersionInfo(IEnumerable<FirmwareFileInfo> fileInfos)
        {
            return fileInfos.Select(GetVersionInfo).Where(fi => fi != null);
        }

        /// <summary>
        /// For example, "Node_Target_01_23.gbl" yields "1" and "23", so "1.23" parses to 1.23. The
        /// minor part is always two digits, so 1.05 sorts below 1.10. The en-US culture keeps '.'
        /// as the decimal separator. The passed object is modified and returned.
        /// </summary>
        public FirmwareFileInfo GetVersionInfo(FirmwareFileInfo fileInfo)
        {
            var match = regexHasVersion.Match(fileInfo.Filename);
            if (!match.Success) return null;
            
            var v1 = TrimZero(match.Groups[1]);
            var v2 = match.Groups[2].ToString();
            var versionString = $"{v1}.{v2}";
            if (double.TryParse(versionString, NumberStyles.Number, CultureInfo.CreateSpecificCulture("en-US"),
                    out var parsed))
            {
                fileInfo.Version = parsed;
                fileInfo.VersionString = versionString;
                return fileInfo;
            }

            return null;
        }

        /// <summary>
        /// Removes only one leading zero: "07" becomes "7", and "00" becomes "0".
        /// </summary>
        private static string TrimZero(Group group)
        {
            var result = group.ToString();
            if (result[0] == '0') result = result[1].ToString();
            return result;
        }
    }
}
