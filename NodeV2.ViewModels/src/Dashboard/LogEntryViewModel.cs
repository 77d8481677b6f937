/*
 * Turns one downloaded device log record into display strings. The Unix timestamp becomes a
 * DateTime plus translated date and time texts. The first element of the event array picks the
 * event type and its translated text. For known codes up to 99, the following elements form a
 * detail line holding the program or station, the duration and the state.
 */
using System;
using System.Linq;
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;

namespace NodeV2.ViewModels.Dashboard
{
    public class LogEntryViewModel : ViewModelBase
    {
        public LogEntryViewModel(ITranslationService translationService, IDeviceInfoService deviceInfoService, LogEntry log)
        {
            DateTime = log.Time.UnixTimestampToDateTime();
            Date = translationService.TranslateDate(DateTime);
            Time = translationService.TranslateTime(DateTime, deviceInfoService.Is24HourClock);

            LogEventType = (LogEvent)log.Event.First();
            var eventCode = log.Event.First();

            // A zero code goes to the unknown text before the enum check, so the raw number is
            // shown with no named event text.
            if (eventCode == 0 || !Enum.IsDefined(typeof(LogEvent), eventCode))
            {
                Text = translationService.Translate("LogEventUnknown", eventCode);
            }
            else
            {
                var logEvent = (LogEvent)eventCode;
                var eventText = $"LogEvent{logEvent}";
                Text = translationService.Translate(eventText);

                // Only codes up to 99 get a Detail line, and higher known codes leave Detail null.
                // These entries need at least three elements, because Event[1] and Event[2] are
                // read directly; a fourth element, when present, gives the state.
                if (eventCode <= 99)
                {
                    // A zero value becomes an empty string, so that slot stays blank in the
                    // formatted detail; for example, Event[1] = 2 gives "2".
                    var programOrStation = log.Event[1] > 0 ? log.Event[1].ToString() : string.Empty;
                    var secondsDuration = log.Event[2] > 0 ? translationService.TranslateSecondsMultipleUnits(log.Event[2], TimeUnits.Minutes, true) : string.Empty;

                    var stateDetail = string.Empty;
                    if (log.Event.Count > 3)
                    {
                        var stateValue = (LogEventDetail)log.Event[3];
                        stateDetail = log.Event[3] > 0 ? translationService.Translate($"LogEventDetail{stateValue}") : string.Empty;
                    }

                    Detail = string.Format(translationService.Translate("LogEventDetail", programOrStation, secondsDuration, stateDetail));
                }
            }
        }

        public string Date { get; set; }

        public string Time { get; set; }

        public DateTime DateTime { get; set; }

        public string Text { get; set; }

        public string Detail { get; set; }

        public LogEvent LogEventType { get; set; }
    }
}
