/*
 * Time picker for a station run time that returns its result to the page beneath it. Accept turns
 * the selection into whole seconds. PopAndSetProperties then pops back while writing those seconds
 * and StationNumber into the view model whose type matches ReturnType. StationNumber and
 * ReturnType must therefore be set before the page is shown. IsSeasonalAdjustEnabled reports any
 * SeasonalAdjustment other than the default 100.
 */
using NodeV2.Language;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Schedule;
using System;
using System.Threading.Tasks;

namespace NodeV2.ViewModels.UserControls
{
    public class StartStationTimePickerPageViewModel : BaseTimePickerPageViewModel
    {
        private readonly ITranslationService _translationService;
        private bool _isManualRun;
        private string _seasonalAdjust;

        public StartStationTimePickerPageViewModel(INavigationService navigationService,
            IDialogService dialogService, ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            IsManualRun = false;
            Title = _translationService.Translate("RunTimeTitle");
        }

        public int StationNumber { get; set; }
        /// <summary>
        /// Compared for exact type equality against three view model types, so a subclass of one of
        /// them does not match.
        /// </summary>
        public Type ReturnType { get; set; }

        public string SelectStartTimeLabel
        {
            get { return _translationService.Translate("SelectStartTimeLabel"); }
        }

        public string StartButtonLabel
        {
            get { return _translationService.Translate("Start"); }
        }

        public string StartStationRuntimeText
        {
            get { return _translationService.Translate("StartStationRuntimeText"); }
        }

        public string SeasonalAdjustLabel
        {
            get { return _translationService.Translate("SeasonalAdjustLabel"); }
        }

        public string SeasonalAdjustText
        {
            get { return _translationService.Translate("SeasonalAdjustPageTitle"); }
        }

        public string StationRunTimeSetButtonLabel
        {
            get { return _translationService.Translate("StationRunTimeSetButtonLabel"); }
        }

        public bool IsSeasonalAdjustEnabled
        {
            get { return SeasonalAdjustment != 100; }
        }

        public string AdjustedRunTimeLabel
        {
            get { return _translationService.Translate("AdjustedRunTimeLabel"); }
        }

        public string SeasonalAdjust
        {
            get { return _seasonalAdjust; }
            set { SetProperty(ref _seasonalAdjust, value); }
        }

        public bool IsManualRun
        {
            get { return _isManualRun; }
            set { SetProperty(ref _isManualRun, value); }
        }

        /// <summary>
        /// Writes the same field the base MinimumTimeInSeconds reads, so it moves the lower bound
        /// that CanAccept checks the next time the command is re-evaluated.
        /// </summary>
        public int MinTimeInSeconds
        {
            get { return _minimumTimeInSeconds; }
            set { _minimumTimeInSeconds = value; }
        }
        protected  override async void Accept(object arg)
        {
            // No selection counts as 0 and fractional seconds are cut; for example, 2 minutes 30.5
            // seconds gives 150.
            var selectedSeconds = (int)(SelectedTimeSpan?.TotalSeconds ?? 0);
            await PopAndSetProperties(selectedSeconds);
        }

        private async Task PopAndSetProperties(int selectedSeconds)
        {
            // Each branch pops with a callback that fills in the chosen seconds and the station
            // number on the matching view model type. If ReturnType matches none of them,
            // including when it is null, the page is not popped.
            if (ReturnType == typeof(RunPageViewModel))
            {
                await NavigationService.PopAsync<RunPageViewModel>(vm =>
                {
                    vm.SelectedNumberOfSeconds = selectedSeconds;
                    vm.StationNumber = StationNumber;
                });
            }
            else if (ReturnType == typeof(StartStationPageViewModel))
            {
                await NavigationService.PopAsync<StartStationPageViewModel>(vm =>
                {
                    vm.SelectedNumberOfSeconds = selectedSeconds;
                    vm.StationNumber = StationNumber;
                });
            }
            else if (ReturnType == typeof(RunTimesEditPageViewModel))
            {
                await NavigationService.PopAsync<RunTimesEditPageViewModel>(vm =>
                {
                    vm.SelectedNumberOfSeconds = selectedSeconds;
                    vm.StationNumber = StationNumber;
                });
            }
        }
    }
}
