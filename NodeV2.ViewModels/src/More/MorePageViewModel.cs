/*
 * Hub page offering translated labels and commands that lead to app info, controller settings,
 * saved schedules and firmware downloads. Each command pushes the matching view model onto the
 * navigation stack; the saved-schedules command also turns off the import buttons. Although it
 * derives from the RSSI-polling base class, it overrides NavigatedToAsync with an empty body that
 * does not call the base, so polling never starts on this page.
 */
using System;
using System.Diagnostics;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Dialogs;
using NodeV2.Service.Interface;
using System.Threading.Tasks;
using NodeV2.ViewModels.Settings;
using NodeV2.Language;

namespace NodeV2.ViewModels.More
{
    public class MorePageViewModel : CustomContentPageViewModelBase
    {
        private readonly ITranslationService _translationService;
        private readonly ICopyProgramService _copyProgramService;
        private readonly IDeviceStateManager _deviceStateManager;
        public MorePageViewModel(
            INavigationService navigationService, 
            IDialogService dialogService, 
            IDeviceStateManager deviceStateManager,
            ITranslationService translationService,
            ICopyProgramService copyProgramService)
            : base(navigationService, dialogService, deviceStateManager, translationService)
        {
            // Writes this instance's hash code to the trace output.
            Trace.WriteLine(string.Format("MorePageViewModel {0}", GetHashCode()));
            _translationService = translationService;
            _copyProgramService = copyProgramService;
            _deviceStateManager = deviceStateManager;
            
            // These two commands are created once here, while SavedSchedulesCommand and
            // FirmwareDownloadsCommand build a new Command on every read.
            AppInfoCommand = new Xamarin.Forms.Command(async() => await AppInfo());
            ControllerSettingsCommand = new Xamarin.Forms.Command(async() => await ControllerSettings());

            // The title is translated once at construction and is not refreshed later.
            Title = translationService.Translate("MorePageTitle");
        }

        public string ControllerSettingsLabel
        {
            get { return _translationService.Translate("ControllerSettingsPageTitle"); }
        }

        public string SavedSchedulesLabel
        {
            get { return _translationService.Translate("SavedSchedulesLabel"); }
        }

        public string AppInfoLabel
        {
            get { return _translationService.Translate("AppInfo"); }
        }

        public string FirmwareDownloadLabel
        {
            // A fixed English string, unlike the other labels, which go through the translation
            // service.
            get { return "Firmware Downloads"; }
        }

        public Xamarin.Forms.Command AppInfoCommand { get; private set; }

        public Xamarin.Forms.Command ControllerSettingsCommand { get; private set; }

        public Xamarin.Forms.Command SavedSchedulesCommand
        {
            get { return new Xamarin.Forms.Command(SavedSchedules); }
        }

        public Xamarin.Forms.Command FirmwareDownloadsCommand
        {
            get { return new Xamarin.Forms.Command(FirmwareDownloads); }
        }

        /// <summary>
        /// With no call to the base, _cancelRssiSubscription stays null here. The inherited
        /// NavigatedFrom still calls TryCancel, which accepts null.
        /// </summary>
        public override async Task NavigatedToAsync()
        {
        }

        #region internals

        private async Task AppInfo()
        {
            await NavigationService.PushAsync<AppInfoPageViewModel>();
        }

        private async Task ControllerSettings()
        {
            await NavigationService.PushAsync<SettingsPageViewModel>();
        }

        private async void SavedSchedules()
        {
            await NavigationService.PushAsync<SchedulesPageViewModel>(vm =>
            {
                // Passes an initializer that sets ShowImportButtons to false on the schedules view
                // model.
                vm.ShowImportButtons = false;
            });
        }

        private async void FirmwareDownloads()
        {
            await NavigationService.PushAsync<FirmwareDownloadsViewModel>();
        }
        #endregion internals
    }
}
