/*
 * Backs the alerts page: it loads alerts into AlertsList, shows them grouped by date, and lets the
 * user refresh, clear one alert or clear them all. Every load or removal is followed by change
 * notifications for GroupedAlertsList and HasNoAlerts, because AlertsList is a plain list and does
 * not notify the view. Clearing a non-firmware alert also sets the related device's
 * BatteryReminderDuration to 0 and saves the device through the data service. Firmware update
 * alerts are never cleared one at a time; tapping one opens the firmware downloads page instead.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.More;
using NodeV2.ViewModels.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Connect
{
    public class AlertsPageViewModel : PageViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        private readonly IDataService _dataService;
        private readonly IAlertsService _alertsService;
        private bool _isRefreshing;
        private bool _canExecuteClear;

        /// <summary>
        /// Replaced on refresh and shrunk on clear; callers must raise the derived property
        /// notifications themselves after changing it.
        /// </summary>
        public List<AlertViewModel> AlertsList { get; set; } = new List<AlertViewModel>();

        public AlertsPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDataService dataService, IAlertsService alertsService) : base(navigationService, dialogService, translationService)
        {
            _navigationService = navigationService;
            _translationService = translationService;
            _dataService = dataService;
            _alertsService = alertsService;
            Title = translationService.Translate("AlertPageTitle");
            ClearAllAlertsCommand = new Command(async () => await ClearAllAlerts());
            ClearAlertCommand = new Command<AlertViewModel>(async a => await ClearAlert(a));
            RefreshAlertsCommand = new Command(async () => await RefreshAlerts());
        }

        public IEnumerable<IGrouping<System.DateTime, AlertViewModel>> GroupedAlertsList
        {
            get
            {
                // Rebuilt on every read: groups by Date, sorts each group by DeviceName, then
                // orders groups by date, so alerts on the 3rd for "B" and "A" and one on the 1st
                // give [1st], then [3rd: A, B].
                return AlertsList.GroupBy(a => a.Date)
                    .Select(g => new AlertGroup(g.Key, g.OrderBy(i => i.DeviceName)))
                    .OrderBy(g => g.Key);
            }
        }

        public Command ClearAllAlertsCommand { get; }

        public Command<AlertViewModel> ClearAlertCommand { get; }

        public Command RefreshAlertsCommand { get; }

        /// <summary>
        /// A new Command is created each time this property is read.
        /// </summary>
        public Command NavigateToFirmwareDownloadsPageCommand => new Command<AlertViewModel>(async a => await NavigateToFirmwareDownloadsPage(a));

        public bool HasNoAlerts => AlertsList.Count == 0;

        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }

        /// <summary>
        /// Alerts are reloaded on every visit to the page, not only the first.
        /// </summary>
        public override async Task NavigatedToAsync()
        {
            await RefreshAlerts();
        }

        private async Task RefreshAlerts()
        {
            // The finally block turns IsRefreshing off even when GetAlertsAsync throws, so the
            // refresh indicator cannot stay on.
            IsRefreshing = true;
            try
            {
                AlertsList = await _alertsService.GetAlertsAsync(4);
                RaisePropertyChanged(nameof(GroupedAlertsList));
                RaisePropertyChanged(nameof(HasNoAlerts));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// A firmware update alert opens the downloads page; any other tapped alert goes through
        /// ClearAlert and its confirmation prompt.
        /// </summary>
        private async Task NavigateToFirmwareDownloadsPage(AlertViewModel alert)
        {
            if (alert.AlertType == AlertType.FirmwareUpdateAlert)
            {
                await NavigationService.PushAsync<FirmwareDownloadsViewModel>();
            }
            else
            {
                await ClearAlert(alert);
            }
        }

        private async Task ClearAllAlerts()
        {
            // One confirmation covers the whole list; answering No leaves everything unchanged.
            if (await DialogService.ShowUntitledPromptAsync("AlertsPageClearAllAlerts", "Yes", "No", null))
            {
                // Enumerates a snapshot, because removing from the list being enumerated would
                // throw InvalidOperationException.
                foreach (var alert in AlertsList.ToArray())
                {
                    // Firmware alerts have no device to reset, but they are still removed from the
                    // list below.
                    if (alert.AlertType != AlertType.FirmwareUpdateAlert)
                    {
                        var device = await _dataService.GetConnectedDeviceAsync(alert.DeviceId);
                        device.BatteryReminderDuration = 0;
                        await _dataService.SaveConnectedDeviceAsync(device);
                    }
                    AlertsList.Remove(alert);
                }
                // Notifications are raised once after the loop rather than per removed alert.
                RaisePropertyChanged(nameof(GroupedAlertsList));
                RaisePropertyChanged(nameof(HasNoAlerts));
            }
        }

        private async Task ClearAlert(AlertViewModel alert)
        {
            // Firmware update alerts are skipped here entirely: no prompt, no removal and no
            // notification.
            if (alert.AlertType != AlertType.FirmwareUpdateAlert)
            {
                if (await DialogService.ShowUntitledPromptAsync("DeleteButtonLabel", "Yes", "No", null))
                {
                    var device = await _dataService.GetConnectedDeviceAsync(alert.DeviceId);
                    device.BatteryReminderDuration = 0;
                    await _dataService.SaveConnectedDeviceAsync(device);
                    AlertsList.Remove(alert);
                }
                // Raised whether or not the user confirmed the deletion.
                RaisePropertyChanged(nameof(GroupedAlertsList));
                RaisePropertyChanged(nameof(HasNoAlerts));
            }

        }
    }
}
