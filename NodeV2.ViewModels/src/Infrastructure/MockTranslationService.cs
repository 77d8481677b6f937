/*
 * An ITranslationService that reads AppResources strings, always in en-US, and formats dates and
 * times with fixed patterns. Its month and weekday lookups return constant names whatever the
 * input.
 */
using NodeV2.Language;
using System;
using System.Globalization;
using System.Resources;
using NodeV2.Language.Resources;

namespace NodeV2.ViewModels.Infrastructure
{
    public class MockTranslationService : ITranslationService
    {
        private const string ResourceId = "NodeV2.Language.Resources.AppResources";

        /// <summary>
        /// Static and lazy, so one ResourceManager is created on the first Translate call and
        /// shared by all instances.
        /// </summary>
        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager> (
            () => new ResourceManager(ResourceId, typeof (AppResources).Assembly));

        public string Translate(string resourceId, params object[] args)
        {
            string translatedString = resmgr.Value.GetString(resourceId, new CultureInfo("en-US"));

            // Without arguments the string is returned unformatted, so braces in it need no
            // escaping.
            if (args.Length == 0)
            {
                return translatedString;
            }

            return string.Format(translatedString, args);
        }

        public string TranslateDate(DateTime date)
        {
            return date.ToString("M/d/yyyy");
        }

        public string TranslateDateLong(DateTime date)
        {
            return date.ToString("MMM d, yyyy");
        }

        public string TranslateDateWithWeekday(DateTime date)
        {
            return date.ToString("ddd, MMM d");
        }

        public string TranslateTime(DateTime date, bool is24HourClock)
        {
            // For 14:05 this gives "2:05 PM" under an en-US current culture, or "14:05" on a
            // 24-hour clock.
            if (!is24HourClock)
            {
                return date.ToString("h:mm tt");
            }
            return date.ToString("HH:mm");
        }

        public string TranslateTime(TimeSpan timeSpan, bool is24HourClock)
        {
            // The span is added to today's midnight, so only the time of day shows: 25:30 becomes
            // "01:30" on a 24-hour clock.
            return TranslateTime(DateTime.Today.Add(timeSpan), is24HourClock);
        }
        
        public string TranslateTimespan(TimeSpan timeSpan, bool replaceDefaultValue = true)
        {
            // replaceDefaultValue is ignored. 5400 seconds gives "1:30:00".
            return timeSpan.ToString("g");
        }

        public string GetMonthFromInteger(int i)
        {
            return "January";
        }

        public string GetDayOfWeekFromInteger(int dayOfWeekIndex)
        {
            return "Monday";
        }

        public CultureInfo Ci { get; set; }
    }
}
