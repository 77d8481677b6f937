/*
 * Read-only device, screen, app and controller details. Most of them are strings, including
 * StationCount; the screen values are doubles, the status bar height is an int and the clock
 * format is a bool.
 */
namespace NodeV2.ViewModels.Interfaces
{
    public interface IDeviceInfoService
    {
        bool Is24HourClock { get; }

        string DevicePlatform { get; }

        string DeviceModel { get; }

        string OSVersion { get; }

        double DeviceScreenHeight { get; }

        double DeviceScreenWidth { get; }

        double DeviceScreenDensity { get; }

        string AppVersionName { get; }

        string ControllerSerialNumber { get; }

        string BootloaderFirmwareVersion { get; }

        string BluetoothFirmwareVersion { get; }

        string ControllerFirmwareVersion { get; }

        string StationCount { get; }

        string CurrentLanguage { get; }

        int StatusBarHeight { get; }
    }
}
