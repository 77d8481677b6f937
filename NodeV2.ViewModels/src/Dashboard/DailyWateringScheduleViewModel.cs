/*
 * Holds one daily watering schedule entry whose display text RunningTime is rebuilt by the
 * translation service each time RunningTimeInSeconds is set.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.ViewModels.Dashboard
{
    public class DailyWateringScheduleViewModel : ViewModelBase
    {
        private readonly ITranslationService _translationService;
        private int _runningTimeInSeconds;
        private string _runningTime;

        public DailyWateringScheduleViewModel(ITranslationService translationService)
        {
            _translationService = translationService;
        }

        public int Id { get; set; }

        public string Description { get; set; }

        public string RunningTime { get => _runningTime; set => SetProperty(ref _runningTime, value); }

        public int RunningTimeInSeconds
        {
            get => _runningTimeInSeconds;
            set
            {
                SetProperty(ref _runningTimeInSeconds, value);
                // Runs on every set, even when SetProperty found the value unchanged; formats with
                // Minutes as the unit argument and at most three units.
                RunningTime = _translationService.TranslateSecondsMultipleUnits(RunningTimeInSeconds, TimeUnits.Minutes, true, maxUnits: 3);
            }
        }
    }
}
