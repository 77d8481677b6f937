/*
 * Fills a calendar's Events with one marker per day: days in the upcoming 90-day schedule and days
 * in the six-month history. A value of true gets the watering color and false gets the suspended
 * color. Device logs are downloaded only while WateringScheduleService.HistoricalLogs is null, and
 * the result is stored there for later visits. Upcoming days are added before historical ones, and
 * any date already present is skipped, so on an overlapping date the 90-day schedule's color is
 * the one shown.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Constants;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Plugin.Calendar.Interfaces;
using Xamarin.Plugin.Calendar.Models;

namespace NodeV2.ViewModels.Dashboard
{
    public class VisualWateringScheduleViewModel : PageViewModelBase
    {
        IDeviceStateManager _deviceStateManager { get; set; }
        ITranslationService _translationService { get; set; }
        /// <summary>
        /// Start at the current date and month; DayTapped updates them.
        /// </summary>
        private DateTime _today = DateTime.Today;
        private int _month = DateTime.Today.Month;

        public VisualWateringScheduleViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager) : base(navigationService, dialogService, translationService)
        {
            Title = "Visual Watering Schedule";
            Events = new EventCollection();
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;
        }

        /// <summary>
        /// Both marker colors are read from application resources on every access.
        /// </summary>
        public Color WateringDayColor => (Color)Application.Current.Resources[nameof(ApplicationResourcesConstants.ToolbarButtonColor)];

        public Color SuspendedWateringDayColor => (Color)Application.Current.Resources[nameof(ApplicationResourcesConstants.SecondaryColor)];

        public string WaterDayLabel => _translationService.Translate("WaterDayLegendLabel");

        public string SuspendDayLabel => _translationService.Translate("SuspendDayLegendLabel");

        /// <summary>
        /// A new Command is created on each read; a tap resets Today to the current date and moves
        /// Month to the tapped date's month.
        /// </summary>
        public Command DayTapped => new Command<DateTime>(async (date) =>
        {
            Today = DateTime.Today;
            Month = date.Month;
        });

        public DateTime Today { get => _today; set => SetProperty(ref _today, value); }

        public int Month { get => _month; set => SetProperty(ref _month, value); }

        public override async Task NavigatedToAsync()
        {
            // The download happens only while the cache is empty; a filled cache is reused on
            // later visits.
            if (WateringScheduleService.HistoricalLogs == null)
            {
                var cancelLogDownload = new CancellationTokenSource();
                var logs = await this.GetDeviceAsync(async () =>
                {
                    return await _deviceStateManager.Connection.DeviceCommunication.DownloadLogsAsync(cancelLogDownload.Token);
                }, _deviceStateManager.Connection?.Device);
                // When no logs come back the cache stays null, so the next visit tries the
                // download again.
                if (logs != null)
                {
                    WateringScheduleService.HistoricalLogs = logs;
                }
            }
            // Markers are rebuilt from scratch on every visit.
            Events.Clear();

            WateringScheduleService.Get90DayWateringSchedule(_deviceStateManager.Current, DateTime.Now).Where(d => !Events.ContainsKey(d.Key)).ForEach(d =>
            {
                Events.Add(d.Key, new DayEventCollection<EventModel>(GetCalendarMarkerColor(d.Value), GetCalendarMarkerColor(d.Value)));
            });

            // Runs after the upcoming schedule, and dates already added are skipped, so the
            // schedule's color wins where both cover a day.
            WateringScheduleService.Get6MonthHistoricalWateringSchedule().Where(d => !Events.ContainsKey(d.Key)).ForEach(l =>
            {
                Events.Add(l.Key, new DayEventCollection<EventModel>(GetCalendarMarkerColor(l.Value), GetCalendarMarkerColor(l.Value)));
            }
            );
        }

        private Color GetCalendarMarkerColor(bool value)
        {
            return value ? WateringDayColor : SuspendedWateringDayColor;
        }

        public EventCollection Events { get; set; }

        public class EventModel
        {
            public string Name { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Per-day event list carrying the indicator colors the calendar reads through
        /// IPersonalizableDayEvent; here the lists stay empty and only the colors matter, with the
        /// same color passed for the normal and selected states.
        /// </summary>
        public class DayEventCollection<T> : System.Collections.Generic.List<T>, IPersonalizableDayEvent
        {
            public DayEventCollection()
            {
            }

            public DayEventCollection(Color? eventIndicatorColor, Color? eventIndicatorSelectedColor)
            {
                EventIndicatorColor = eventIndicatorColor;
                EventIndicatorSelectedColor = eventIndicatorSelectedColor;
            }

            public DayEventCollection(System.Collections.Generic.IEnumerable<T> collection) : base(collection)
            {
            }

            public DayEventCollection(int capacity) : base(capacity)
            {
            }

            public Color? EventIndicatorColor { get; set; }

            public Color? EventIndicatorSelectedColor { get; set; }

            public Color? EventIndicatorTextColor { get; set; }

            public Color? EventIndicatorSelectedTextColor { get; set; }
        }
    }
}
