/*
 * Edits the controller's month-by-month seasonal adjustment percentages. On navigation, each entry
 * of the controller's SeasonAdjustByMonth array becomes a MonthlySeasonalAdjustViewModel, with the
 * value divided by 10. Saving first turns monthly adjustment on, or off if every value is zero,
 * then sends the values multiplied by 10, then pops two pages. CanSave sets whether the save
 * command can run, and Reset rebuilds the list with standard values.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class MonthlySeasonalAdjustPageViewModel
        : PageViewModelBase
    {
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly ITranslationService _translationService;
        private bool _canSave;

        public MonthlySeasonalAdjustPageViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IDeviceStateManager deviceStateManager,
            ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;

            MonthlyAdjustmentList = new ObservableCollection<MonthlySeasonalAdjustViewModel>();

            Title = _translationService.Translate("MonthlySeasonalAdjustPageTitle");
                
            // SaveCanExecute is passed as the can-execute check, so the command's enabled state
            // follows CanSave.
            SaveSeasonalAdjustCommand = new Command(async () => await SaveSeasonalAdjustAsync(), SaveCanExecute);
            ResetCommand = new Command(Reset);

            SaveText = _translationService.Translate("SaveButtonLabel");
            TextSetMonthAndPercentage = _translationService.Translate("SeasonalAdjustSetMonthAndPercentage");
        }

        bool SaveCanExecute()
        {
            return CanSave;
        }

        /// <summary>
        /// The setter raises no property change. Instead it asks the save command to re-query
        /// whether it can execute.
        /// </summary>
        public bool CanSave
        {
            get => _canSave;
            set
            {
                _canSave = value;
                SaveSeasonalAdjustCommand.ChangeCanExecute();
            }
        }

        public ObservableCollection<MonthlySeasonalAdjustViewModel> MonthlyAdjustmentList { get; set; }

        public Command SaveSeasonalAdjustCommand { get; }

        public Command ResetCommand { get; }
        public string ResetLabel => _translationService.Translate("ResetLabel");

        public string SaveText { get; set; }
        public string TextSetMonthAndPercentage { get; set; }

        public override Task NavigatedToAsync()
        {
            GetMonthlyAdjustmentData();
            // Saving is enabled only after the list has been filled.
            CanSave = true;
            return Task.FromResult(0);
        }

        void GetMonthlyAdjustmentData()
        {
            // Each stored entry is ten times the value shown. The number of entries decides how
            // many month rows are created.
            var seasonalInfo = _deviceStateManager.Current.Controller.SeasonAdjustByMonth;

            SetMonthlyAdjustValues(seasonalInfo);
        }

        async Task SaveSeasonalAdjustAsync()
        {
            // If there is not a percentage set to any month, disable the Monthly Adjust
            if (MonthlyAdjustmentList.All(x => x.AdjustmentValue == 0))
            {
                await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.EnableMonthlySeasonalAdjust(false)), _deviceStateManager.Connection?.Device);
            }
            else
            {
                await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.EnableMonthlySeasonalAdjust(true)), _deviceStateManager.Connection?.Device);
            }

            // Values are multiplied back by 10. A stored 1000 is shown as 100 and sent again as
            // 1000, but a stored 1005 is shown as 100 and sent as 1000 because of integer
            // division.
            await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.MonthlySeasonAdjust(MonthlyAdjustmentList.Select(x => x.AdjustmentValue * 10).ToArray())), _deviceStateManager.Connection?.Device);

            // Pops two pages off the navigation stack.
            await NavigationService.PopAsync(2);
        }

        void Reset()
        {
            CanSave = false;
            // Saving is disabled while the list is rebuilt. Twelve entries of 100 are shown as 10
            // after the division in SetMonthlyAdjustValues.
            var standardValues = Enumerable.Range(0, 12).Select(x => 100).ToArray();

            SetMonthlyAdjustValues(standardValues);
            CanSave = true;
        }

        /// <summary>
        /// Public, so callers can load their own values. Existing entries are cleared, and month
        /// names come from the 1-based index.
        /// </summary>
        public void SetMonthlyAdjustValues(int[] seasonalInfo)
        {
            MonthlyAdjustmentList.Clear();

            for (var i = 0; i < seasonalInfo.Length; i++)
            {
                var vm = new MonthlySeasonalAdjustViewModel(_translationService)
                {
                    Month = _translationService.GetMonthFromInteger(i + 1),
                    AdjustmentValue = seasonalInfo[i] / 10,
                };
                MonthlyAdjustmentList.Add(vm);
            }
            // A change for the list property itself is raised after the collection has been
            // replaced.
            RaisePropertyChanged("MonthlyAdjustmentList");
        }
    }

    public class MonthlySeasonalAdjustViewModel
        : ViewModelBase
    {
        private readonly ITranslationService _translationService;
        private string _month;
        private int _adjustmentValue;
        /// <summary>
        /// Public fields used only to build the minimum and maximum percentage labels.
        /// </summary>
        public int MinimumPercentage = 0;
        public int MaximumPercentage = 300;

        public MonthlySeasonalAdjustViewModel(
            ITranslationService translationService)
        {
            _translationService = translationService;
        }

        public string TextMinimumPercentage => _translationService.Translate("Percentage", MinimumPercentage);
        public string TextMaximumPercentage => _translationService.Translate("Percentage", MaximumPercentage);

        public string Month
        {
            get => _month;
            set => SetProperty(ref _month, value);
        }

        public int AdjustmentValue
        {
            get => _adjustmentValue;
            set => SetProperty(ref _adjustmentValue, value);
        }
    }
}
