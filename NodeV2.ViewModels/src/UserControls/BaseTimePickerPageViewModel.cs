/*
 * Backs a time picker page. SelectedTimeSpan is the picked duration, and AdjustedTimeSpan passes
 * it to CalculationService together with SeasonalAdjustment and an 18 hour limit. The accept
 * command is enabled only while the pick lies within the minimum and maximum bounds. Setting
 * SelectedTimeSpan raises change notices for both derived values and re-checks the accept command.
 * Dismiss resets the pick to zero and pops the page; Accept only pops, and overrides may do more.
 */
using NodeV2.Language;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Services;
using System;
using Xamarin.Forms;

namespace NodeV2.ViewModels.UserControls
{
    public class BaseTimePickerPageViewModel : PageViewModelBase
    {
        protected TimeSpan? _selectedTimeSpan;
        private bool _shouldShowSeconds;

        protected int _minimumTimeInSeconds = 1;
        /// <summary>
        /// The defaults allow 1 to 43200 seconds, that is, up to 12 hours; subclasses can change
        /// these fields.
        /// </summary>
        protected int _maximumTimeInSeconds = 43200;

        /// <summary>
        /// Passed to the adjustment calculation; 100 is the default.
        /// </summary>
        public int SeasonalAdjustment { get; set; } = 100;

        public BaseTimePickerPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            DismissCommand = new Command(Dismiss);
            AcceptCommand = new Command(Accept, CanAccept);

            HourAbbreviationLabel = translationService.Translate("TimePickerHourAbbreviationWithDivider");
            MinuteAbbreviationLabel = translationService.Translate("TimePickerMinuteAbbreviationWithDivider");
            SecondAbbreviationLabel = translationService.Translate("TimePickerSecondAbbreviation");
            ShouldShowSeconds = true;
        }

        public virtual int MinimumTimeInSeconds
        {
            get { return _minimumTimeInSeconds; }
        }

        public virtual int MaximumTimeInSeconds
        {
            get { return _maximumTimeInSeconds; }
        }

        public Command DismissCommand { get; set; }
        public Command AcceptCommand { get; set; }

        public TimeSpan AdjustedTimeSpan
        {
            get
            {
                if (!SelectedTimeSpan.HasValue){
                    return TimeSpan.Zero;
                }
                // The cast drops fractional seconds before the adjustment, so 90.7 seconds becomes
                // 90.
                var preCapTime = (int)SelectedTimeSpan.Value.TotalSeconds;
                var adjustedTimeInSeconds = CalculationService.ToCappedAdjustedTime(preCapTime, SeasonalAdjustment, TimeSpan.FromHours(18));
                return TimeSpan.FromSeconds(adjustedTimeInSeconds);
            }
        }

        public bool AtRunTimeThreshold
        {
            get 
            {
                // True when the adjusted time reaches the same 18 hour value that was passed to
                // the calculation above.
                return AdjustedTimeSpan >= TimeSpan.FromHours(18);
            }
        }

        public virtual TimeSpan? SelectedTimeSpan
        {
            get { return _selectedTimeSpan; }
            set
            {
                SetProperty(ref _selectedTimeSpan, value);
                RaisePropertyChanged(nameof(AdjustedTimeSpan));
                RaisePropertyChanged(nameof(AtRunTimeThreshold));
                // AcceptCommand is created in the constructor before any setter runs, so this
                // re-check always has a command to refresh.
                AcceptCommand.ChangeCanExecute();
            }
        }

        public bool ShouldShowSeconds
        {
            get { return _shouldShowSeconds; }
            set
            {
                SetProperty(ref _shouldShowSeconds, value);
                // With seconds shown, the minute label uses its divider variant; otherwise it uses
                // the plain one. The constructor's later ShouldShowSeconds = true therefore sets
                // this label again.
                MinuteAbbreviationLabel = ShouldShowSeconds ?
                    TranslationService.Translate("TimePickerMinuteAbbreviationWithDivider") :
                    TranslationService.Translate("TimePickerMinuteAbbreviation");
            }
        }

        public string HourAbbreviationLabel { get; set; }

        public string MinuteAbbreviationLabel { get; set; }

        public string SecondAbbreviationLabel { get; set; }

        protected virtual async void Dismiss()
        {
            SelectedTimeSpan = TimeSpan.Zero;
            await NavigationService.PopAsync(true);
        }

        protected virtual async void Accept(object arg)
        {
            await NavigationService.PopAsync(true);
        }

        private bool CanAccept(object arg)
        {
            // A null selection compares false on both sides, so nothing picked keeps Accept
            // disabled. With the defaults, 0 seconds fails and 5 minutes passes.
            return SelectedTimeSpan >= TimeSpan.FromSeconds(MinimumTimeInSeconds) &&
                SelectedTimeSpan <= TimeSpan.FromSeconds(MaximumTimeInSeconds);
        }
    }
}
