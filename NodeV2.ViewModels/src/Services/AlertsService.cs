/*
 * Collects alerts for display from two sources. The first is stored battery change reminders of
 * previously connected devices. The second is firmware types whose latest known version is newer
 * than the local copy or has no local copy. GetAlertsAsync returns the battery alerts first, then
 * the firmware alerts, each in the order its source enumerates them. AddDuration computes the
 * reminder due time, and AlertViewModel carries the display data for either kind.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Services
{
    public class AlertsService : IAlertsService
    {
        private readonly IDataService _dataService;
        private readonly ITranslationService _translationService;
        private readonly IFirmwareService _firmwareService;
        private readonly ILocalFirmwareService _localFirmwareService;

        public AlertsService(IDataService dataService, ITranslationService translationService, IFirmwareService firmwareService, ILocalFirmwareService localFirmwareService)
        {
            _dataService = dataService;
            _translationService = translationService;
            _firmwareService = firmwareService;
            _localFirmwareService = localFirmwareService;
        }

        public async Task<List<AlertViewModel>> GetAlertsAsync(int numberOfDevices = 4)
        {
            List<AlertViewModel> alerts = new List<AlertViewModel>();
            // Battery alerts need the device store and are awaited. Firmware alerts are built
            // synchronously from data the two firmware services already hold.
            alerts.AddRange(await GetBatteryChangeAlertAsync());
            alerts.AddRange(GetNewFirmWareAlert());
            return alerts;
        }

        /// <summary>
        /// Returns a list of BatteryChangeViewModels for devices containing battery change alert.
        /// </summary>
        /// <returns>List of BatteryChangeViewModels for devices containing battery change alert.</returns>
        private async Task<List<AlertViewModel>> GetBatteryChangeAlertAsync()
        {
            List<AlertViewModel> batteryChangeAlerts = new List<AlertViewModel>();
            // Local time is read once, so every device is compared against the same moment.
            var today = DateTime.Now;
            var devices = await _dataService.GetPreviouslyConnectedDevicesAsync();
            foreach (var device in devices)
            {
                AlertViewModel batteryChangeViewModel;
                // Devices with no change date, a zero duration or an Unknown unit are skipped, so
                // AddDuration only receives units that were set.
                if (device.BatteryChangeDate != null &&
                   device.BatteryReminderDuration != 0 &&
                   device.BatteryReminderTimeUnit != TimeUnits.Unknown)
                {
                    Trace.WriteLine($"Checking reminder {device.BatteryChangeDate.Value} {device.BatteryReminderDuration} {device.BatteryReminderTimeUnit}");
                    var reminderDate = AddDuration(
                            device.BatteryChangeDate.Value,
                            device.BatteryReminderDuration,
                            device.BatteryReminderTimeUnit);
                    // Reminders count as due when they fall exactly at now or earlier. For
                    // example, a change date plus 3 Months that has already passed gives an alert
                    // dated at that computed day.
                    if (reminderDate <= today)
                    {
                        // The unit name is translated in plural form when the duration is above 1,
                        // as in 3 months against 1 month.
                        var timeUnitName = _translationService.Translate(device.BatteryReminderTimeUnit.GetTimeUnitTranslationName(false, device.BatteryReminderDuration > 1));
                        batteryChangeViewModel = new AlertViewModel
                        {
                            DeviceId = device.DeviceId,
                            AlertType = AlertType.BatteryChangeAlert,
                            DeviceName = device.DeviceName,
                            ControllerImage = string.IsNullOrWhiteSpace(device.ImagePath) ? null : (ImageSource)device.ImagePath,
                            ReminderType = _translationService.Translate("BatteryChangeReminderType", device.BatteryReminderDuration, timeUnitName),
                            Date = reminderDate,
                            AlertIcon = "NodeV2.Resources.Drawable.md-battery-alert.svg"
                        };

                        batteryChangeAlerts.Add(batteryChangeViewModel);
                    }
                }
            }
            return batteryChangeAlerts;
        }

        private List<AlertViewModel> GetNewFirmWareAlert()
        {
            Dictionary<FirmwareType, FirmwareFileInfo> localFirmware = _localFirmwareService.GetFirmwareFileInfo();
            Dictionary<FirmwareType, FirmwareFileInfo> latestFirmware = _firmwareService.LatestFirmwareVersions;
            List<AlertViewModel> firmWareAlertList = new List<AlertViewModel>();

            foreach (var firmwareInfo in latestFirmware)
            {
                // A type listed in the latest versions but missing locally always alerts. Types
                // present only locally produce no alert. The two version strings are compared by
                // VersionComparisonService.
                if (!localFirmware.ContainsKey(firmwareInfo.Key) || VersionComparisonService.IsLocalVersionOutdated(localFirmware[firmwareInfo.Key].VersionString, firmwareInfo.Value.VersionString))
                {
                    firmWareAlertList.Add(new AlertViewModel()
                    {
                        AlertType = AlertType.FirmwareUpdateAlert,
                        DeviceName = firmwareInfo.Value.Type.ToString() + " " + _translationService.Translate("Update"),
                        ReminderType = _translationService.Translate("Version") + " " + firmwareInfo.Value.VersionString,
                        AlertIcon = "NodeV2.Resources.Drawable.warning.svg",
                        ControllerImage = ImageSource.FromResource("NodeV2.Resources.Drawable.firmwares-alert-icon.png", Application.Current.GetType().Assembly),
                    });
                }
            }


            return firmWareAlertList;
        }

        /// <summary>
        /// Only Minutes and Months are handled; any other unit throws. Minutes add a plain span, so
        /// 90 gives one and a half hours later. Months go through AddMonths, which clamps the day
        /// when it does not exist, so day 31 plus one month lands on the last day of a shorter
        /// month.
        /// </summary>
        internal DateTime AddDuration(DateTime dateTime, int duration, TimeUnits timeUnit)
        {
            if (timeUnit == TimeUnits.Minutes)
                return dateTime + TimeSpan.FromMinutes(duration);
            if (timeUnit == TimeUnits.Months)
                return dateTime.AddMonths(duration);
            throw new Exception($"Unknown type of TimeUnit {timeUnit}");
        }
    }

    /// <summary>
    /// Display data for one alert. Firmware alerts leave DeviceId as Guid.Empty and Date at its
    /// default because they set neither.
    /// </summary>
    public class AlertViewModel : ViewModelBase
    {
        private ImageSource _controllerImage;
        private string _deviceName;
        private string _reminderType;
        private DateTime _date;

        public AlertType AlertType { get; set; }

        public Guid DeviceId { get; set; }

        public ImageSource ControllerImage
        {
            get { return _controllerImage; }
            set { SetProperty(ref _controllerImage, value); }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { SetProperty(ref _deviceName, value); }
        }

        public string ReminderType
        {
            get { return _reminderType; }
            set { SetProperty(ref _reminderType, value); }
        }

        public string AlertIcon { get; set; }

        public DateTime Date
        {
            get { return _date; }
            set { SetProperty(ref _date, value); }
        }
    }
}
