/*
 * Runs the settings page that records when the controller's battery was last changed, with a date
 * picker range from three years ago to today. On arrival it converts the controller's stored Unix
 * timestamp to a date, preselects today and builds a label that either gives the last date or says
 * none was set. Save sends the selected date to the controller as a Unix timestamp. It then stores
 * the date on the locally saved connected-device record, creating one if none exists, and pops the
 * page.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Threading.Tasks;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class LastBatteryChangeDatePageViewModel : PageViewModelBase
    {
        ITranslationService _translationService;
        IDeviceStateManager _deviceStateManager;
        readonly IDataService _dataService;

        DateTime _lastSetDate;
        DateTime _selectedDate;
        string _lastSetDateText;

        public LastBatteryChangeDatePageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager, IDataService dataService)
            : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;
            _dataService = dataService;

            Title = _translationService.Translate("LastBatteryChangeDateTitle");

            // No can-execute predicate is given, so the command is always enabled.
            SaveCommand = new Command(Save);
        }

        /// <summary>
        /// Both bounds are recomputed from DateTime.Today on every read.
        /// </summary>
        public DateTime MinimumDate => DateTime.Today.AddYears(-3);

        public DateTime MaximumDate => DateTime.Today;

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                SetProperty(ref _selectedDate, value);
                SaveCommand.ChangeCanExecute();
            }
        }

        public DateTime LastSetDate
        {
            get => _lastSetDate;
            set
            {
                SetProperty(ref _lastSetDate, value);
            }
        }

        public Command SaveCommand { get; set; }

        public string SaveText => _translationService.Translate("SaveButtonLabel");
        public string SetLastBatteryChangeDateText => _translationService.Translate("SettingsSetLastBatteryChangeDate");

        public string LastSetDateText
        {
            get => _lastSetDateText;
            set => SetProperty(ref _lastSetDateText, value);
        }

        public override Task NavigatedToAsync()
        {
            LastSetDate = _deviceStateManager.Current.Controller.BatteryChangeDate.UnixTimestampToDateTime();
            SelectedDate = DateTime.Today;
            var noLastSetDate = _translationService.Translate("LastBatteryChangeDateNoLastSetDate");
            // Both label variants are built, and the comparison below picks one.
            var lastSetDate = _translationService.Translate("LastBatteryChangeDateLastSetDate", _translationService.TranslateDate(LastSetDate));
            LastSetDateText = LastSetDate == 0.UnixTimestampToDateTime() ? noLastSetDate : lastSetDate;
            return base.NavigatedToAsync();
        }

        async void Save(object arg)
        {
            // The controller is written first, and the local record is updated only afterwards.
            await CallDeviceAsync(() => _deviceStateManager.UpdateAsync(Commands.UpdateLastBatteryChangedDate(SelectedDate.ToUnixTimestamp())), _deviceStateManager.Connection?.Device);
            var connectedDevice = _deviceStateManager.Connection?.Device;
            // Without a connection nothing is stored locally and the page stays open.
            if (connectedDevice == null)
            {
                return;
            }
            var device = await _dataService.GetConnectedDeviceAsync(connectedDevice.DeviceId);
            if (device == null)
            {
                // First local record for this device, named after the controller's current name.
                device = new PeripheralDevice
                {
                    DeviceId = connectedDevice.DeviceId,
                    DeviceName = _deviceStateManager.Current.Controller.Name
                };
            }
            // The local record keeps a DateTime, while the controller was sent a Unix timestamp.
            device.BatteryChangeDate = SelectedDate;
            await _dataService.SaveConnectedDeviceAsync(device);

            await NavigationService.PopAsync(true);
        }
    }
}
