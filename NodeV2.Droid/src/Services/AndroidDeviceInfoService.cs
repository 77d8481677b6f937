/*
 * Supplies device, display and controller details on Android. The 24-hour clock setting and the
 * display metrics object are taken once, when the service is constructed. Controller serial
 * number, firmware versions and station count come from DeviceInfoService helpers, which get the
 * injected state manager on every read.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Text.Format;
using Android.Util;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Interfaces;
using Plugin.CurrentActivity;
using static NodeV2.Services.DeviceInfoService;

namespace NodeV2.Droid.Services
{
    public class AndroidDeviceInfoService : IDeviceInfoService
    {
        DisplayMetrics _displayMetrics;

        IDeviceStateManager _deviceStateManager;
        public AndroidDeviceInfoService(IDeviceStateManager deviceStateManager)
        {
            Context context = Application.Context;
            Is24HourClock = DateFormat.Is24HourFormat(context);
            _displayMetrics = context.Resources.DisplayMetrics;
            _deviceStateManager = deviceStateManager;
        }

        public bool Is24HourClock { get; }

        public string DevicePlatform => "Android";

        /// <summary>
        /// Build.Device is the device's design name, not the marketed model name in Build.Model.
        /// </summary>
        public string DeviceModel => Android.OS.Build.Device;

        public string OSVersion => Android.OS.Build.VERSION.Release;

        /// <summary>
        /// Height and width are in raw pixels. Density is the scale factor, so 2.0 means two pixels
        /// per density-independent pixel.
        /// </summary>
        public double DeviceScreenHeight => _displayMetrics.HeightPixels;

        public double DeviceScreenWidth => _displayMetrics.WidthPixels;

        public double DeviceScreenDensity => _displayMetrics.Density;

        public string CurrentLanguage => System.Globalization.CultureInfo.CurrentCulture.Name;

        public string ControllerSerialNumber => GetControllerSerialNumber(_deviceStateManager);

        public string BootloaderFirmwareVersion => GetControllerBootloaderVersion(_deviceStateManager);

        public string BluetoothFirmwareVersion => GetBluetoothFirmwareVersion(_deviceStateManager);

        public string ControllerFirmwareVersion => GetControllerFirmwareVersion(_deviceStateManager);

        public string StationCount => GetStationCount(_deviceStateManager);

        /// <summary>
        /// Same package manager lookup as AndroidAppVersion, done on every read.
        /// </summary>
        public string AppVersionName
        {
            get
            {
                var context = Application.Context;
                var version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                return version;
            }
        }

        /// <summary>
        /// Returns -1 when there is no current activity or the system status_bar_height dimension
        /// is not found (GetIdentifier returns 0). Otherwise it returns the height in pixels.
        /// </summary>
        public int StatusBarHeight
        {
            get
            {
                var activity = CrossCurrentActivity.Current.Activity;

                var result = -1;
                if (activity != null)
                {
                    int resourceId = activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
                    if (resourceId > 0)
                    {
                        result = activity.Resources.GetDimensionPixelSize(resourceId);
                    }
                }
                return result;
            }
        }
    }
}
