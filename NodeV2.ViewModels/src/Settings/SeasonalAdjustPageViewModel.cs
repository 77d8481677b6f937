/*
 * Shows and edits the controller's global seasonal adjustment, and shows whether the monthly mode
 * is on. The slider value is the controller's SeasonAdjust divided by 10. Saving sends the slider
 * value multiplied by 10, then reloads the labels from the device state and hides the global
 * editor. SaveAsync does the same save and then pops the page. Another command opens the monthly
 * editor page.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class SeasonalAdjustPageViewModel
        : PageViewModelBase
    {
        private readonly IDeviceStateManager _deviceStateManager;
        private string _globalSeasonalAdjust;
        private string _monthlySeasonalAdjust;
        private readonly ITranslationService _translationService;
        private bool _isGlobalAdjustVisible;
        private bool _enableSave;
        private int _seasonalAdjustSliderValue;
        /// <summary>
        /// Public fields used only to build the minimum and maximum percentage labels.
        /// </summary>
        public int MinimumPercentage = 10;
        public int MaximumPercentage = 300;


        public SeasonalAdjustPageViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IDeviceStateManager deviceStateManager,
            ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;
            // CanSave is passed as the can-execute check, so the command's enabled state follows
            // EnableSave.
            SaveCommand = new Command(async () => await SaveAsync(), CanSave);
            NavigateToMonthlySeasonalAdjustCommand = new Command(async () => await NavigateToMonthlySeasonalAdjust());
            SaveGlobalSeasonalAdjustCommand = new Command(async () => await SaveGlobalSeasonalAdjustAsync());
            ToggleGlobalAdjustVisibleCommand = new Command(ToggleGlobalAdjustVisible);
            ResetGlobalSeasonalAdjustCommand = new Command(ResetGlobalSeasonalAdjust);

            TextGlobalAdjustment = translationService.Translate("SeasonalAdjustPageGlobalAdjustment");
            TextMonthlyAdjustment = translationService.Translate("SeasonalAdjustPageMonthlyAdjustment");
            Title = translationService.Translate("SeasonalAdjustPageTitle");
            // Must come after SaveCommand is assigned, because the EnableSave setter calls
            // ChangeCanExecute on it.
            EnableSave = true;
        }

        bool CanSave()
        {
            return EnableSave;
        }

        public bool EnableSave
        {
            get => _enableSave;
            set
            {
                _enableSave = value;
                SaveCommand.ChangeCanExecute();
            }
        }

        public string SaveText => _translationService.Translate("SaveButtonLabel");

        public string TextGlobalAdjustment { get; set; }
        public string TextMonthlyAdjustment { get; set; }
        public string GlobalSeasonalAdjust
        {
            get => _globalSeasonalAdjust;
            set => SetProperty(ref _globalSeasonalAdjust, value);
        }

        public string MonthlySeasonalAdjust
        {
            get => _monthlySeasonalAdjust;
            set => SetProperty(ref _monthlySeasonalAdjust, value);
        }

        public bool IsGlobalAdjustVisible
        {
            get => _isGlobalAdjustVisible;
            set => SetProperty(ref _isGlobalAdjustVisible, value);
        }

        public int SeasonalAdjustSliderValue
        {
            get => _seasonalAdjustSliderValue;
            set => SetProperty(ref _seasonalAdjustSliderValue, value);
        }


        public string TextMinimumPercentage => _translationService.Translate("Percentage", MinimumPercentage);
        public string TextMaximumPercentage => _translationService.Translate("Percentage", MaximumPercentage);
        public string ResetLabel => _translationService.Translate("ResetLabel");

        public Command SaveCommand { get; }
        public Command NavigateToMonthlySeasonalAdjustCommand { get; }
        public Command SaveGlobalSeasonalAdjustCommand { get; }

        public Command ToggleGlobalAdjustVisibleCommand { get; }

        public Command ResetGlobalSeasonalAdjustCommand { get; }

        /// <summary>
        /// The very first phase of page navigation where the instance is available
        /// </summary>
        /// <returns>Task</returns>
        public override Task NavigatedToAsync()
        {
            LoadSeasonalAdjustData();
            return Task.FromResult(0);
        }

        void LoadSeasonalAdjustData()
        {
            // A SeasonAdjust of 1000 puts the slider at 100. Integer division drops any remainder,
            // so 1005 also gives 100.
            SeasonalAdjustSliderValue = _deviceStateManager.Current.Controller.SeasonAdjust / 10;

            // When monthly adjustment is on, the global setting is shown as Off.
            if(_deviceStateManager.Current.Controller.SeasonAdjustByMonthEnable)
            {
                MonthlySeasonalAdjust = _translationService.Translate("SettingsOn");
                GlobalSeasonalAdjust = _translationService.Translate("SettingsOff");
            }
            else
            {
                GlobalSeasonalAdjust = _translationService.Translate("Percentage", _deviceStateManager.Current.Controller.SeasonAdjust);
                MonthlySeasonalAdjust = _translationService.Translate("SettingsOff");
            }
        }

        async Task NavigateToMonthlySeasonalAdjust()
        {
            await NavigationService.PushAsync<MonthlySeasonalAdjustPageViewModel>();
        }

        async Task SaveAsync()
        {
            await SaveGlobalSeasonalAdjustAsync();

            await NavigationService.PopAsync();
        }

        async Task SaveGlobalSeasonalAdjustAsync()
        {
            // The slider value is multiplied by 10 before sending, so 100 goes out as 1000. The
            // labels are then reloaded from the device state and the editor is hidden.
            await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.GlobalSeasonAdjust(SeasonalAdjustSliderValue * 10)), _deviceStateManager.Connection?.Device);
            LoadSeasonalAdjustData();
            IsGlobalAdjustVisible = false;
        }

        void ResetGlobalSeasonalAdjust()
        {
            // Puts the slider at 10, which a later save sends as 100.
            SeasonalAdjustSliderValue = 10;
        }

        void ToggleGlobalAdjustVisible()
        {
            IsGlobalAdjustVisible = !IsGlobalAdjustVisible;
        }
    }
}
