/*
 * Turns the current controller of a device state manager into display strings for firmware,
 * bootloader, serial number and station count. When there is no manager, model or controller, it
 * returns fixed message text instead.
 */
using NodeV2.Service.Interface;

namespace NodeV2.Services
{
    public class DeviceInfoService
    {
        public static string GetControllerFirmwareVersion(IDeviceStateManager deviceStateManager)
        {
            if (deviceStateManager?.Current?.Controller is null)
                return "No selected controller available";

            // Both parts must be present, and the result joins them with a single space, a version
            // followed by its letter.
            if (deviceStateManager?.Current?.Controller?.Version != null &&
                deviceStateManager?.Current?.Controller?.VersionLetter != null)
            {
                return $"{deviceStateManager?.Current?.Controller?.Version} {deviceStateManager?.Current?.Controller?.VersionLetter}";
            }

            return "Selected controller version not valid";
        }

        /// <summary>
        /// The fallback text also appears when a controller exists but has no Bluetooth version.
        /// </summary>
        public static string GetBluetoothFirmwareVersion(IDeviceStateManager deviceStateManager) =>
            deviceStateManager?.Current?.Controller?.BluetoothVersion ?? "No selected controller available";

        public static string GetControllerBootloaderVersion(IDeviceStateManager deviceStateManager) =>
            deviceStateManager?.Current?.Controller?.BootloaderVersion ?? "No selected controller available";

        public static string GetControllerSerialNumber(IDeviceStateManager deviceStateManager) =>
            deviceStateManager?.Current?.Controller?.SerialNumber.ToString() ?? "No selected controller available";

        public static string GetStationCount(IDeviceStateManager deviceStateManager) =>
            deviceStateManager?.Current?.Controller?.StationCount.ToString() ?? "No selected controller available";
    }
}
