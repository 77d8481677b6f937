/*
 * Compares dotted version strings with System.Version to decide whether firmware or an app is out
 * of date. Both methods treat an unparsable string on either side, or a current version of exactly
 * 0.0, as no upgrade needed.
 */
using System;
using System.Diagnostics;
using NodeV2.Service.Interface;

namespace NodeV2.ViewModels.Services
{
    public static class VersionComparisonService
    {
        /// <summary>
        /// Returns the controller's current version string for the given firmware type when it is
        /// older than the file version, otherwise null; a missing current device or a type other
        /// than the three handled leaves the device version null, which fails parsing and gives
        /// null.
        /// </summary>
        public static string GetDeviceVersionIfNeedsUpgrade(IDeviceStateManager deviceStateManager, FirmwareType firmwareType, string firmwareFileVersionString)
        {
            Trace.WriteLine($"NODEV2TRACE:GetDeviceVersionIfNeedsUpgrade: firmwareFileVersionString=" + firmwareFileVersionString);
            string deviceVersionString = null;
            if (firmwareType == FirmwareType.Bootloader)
            {
                deviceVersionString = deviceStateManager.Current?.Controller.BootloaderVersion;
            }

            if (firmwareType == FirmwareType.Bluetooth)
            {
                deviceVersionString = deviceStateManager.Current?.Controller.BluetoothVersion;
            }

            if (firmwareType == FirmwareType.Controller)
            {
                deviceVersionString = deviceStateManager.Current?.Controller.Version;
            }

            var deviceVersionParsed = Version.TryParse(deviceVersionString, out _);
            if (!deviceVersionParsed)
            {
                return null;
            }

            var destinationVersionParsed = Version.TryParse(firmwareFileVersionString, out _);
            if (!destinationVersionParsed)
            {
                return null;
            }

            var deviceVersion = Version.Parse(deviceVersionString);
            var firmwareVersion = Version.Parse(firmwareFileVersionString);
            var zeroVersion = Version.Parse("0.0");
            // A device reporting 0.0 is never offered an upgrade. Version compares each component
            // numerically, so device 1.2 against file 1.10 is older and returns "1.2", while 1.10
            // against 1.9 returns null.
            if (deviceVersion == zeroVersion)
            {
                return null;
            }
            if (deviceVersion >= firmwareVersion)
            {
                return null;
            }

            Trace.WriteLine($"NODEV2TRACE:GetDeviceVersionIfNeedsUpgrade: " + deviceVersionString + " >= " + firmwareFileVersionString + "?");
            return deviceVersionString;

        }



        /// <summary>
        /// Same rules as above on two plain strings: true only when both parse, the local one is
        /// not 0.0 and it is strictly lower than the remote one.
        /// </summary>
        public static bool IsLocalVersionOutdated(string localVersionString, string remoteVersionString)
        {
            if (!Version.TryParse(localVersionString, out _))
            {
                return false;
            }

            if (!Version.TryParse(remoteVersionString, out _))
            {
                return false;
            }
            var currentVersion = Version.Parse(localVersionString);
            var latestVersion = Version.Parse(remoteVersionString);
            var zeroVersion = Version.Parse("0.0");
            if (currentVersion == zeroVersion)
            {
                return false;
            }

            return currentVersion < latestVersion;
        }
    }
}
