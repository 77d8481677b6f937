/*
 * Turns resource keys, dates, times and spans into display text using the culture in Ci, which is
 * read at each call; the resource manager is built once and shared by all instances.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;


namespace NodeV2.Services
{
    public class TranslationService : NodeV2.Language.ITranslationService
    {
        static readonly Lazy<ResourceManager> Resmgr = new Lazy<ResourceManager>(() => new ResourceManager("NodeV2.Language.Resources.AppResources", typeof(Language.Resources.AppResources).GetTypeInfo().Assembly));
        
        public CultureInfo Ci { get; set; }
        const string ResourceId = "NodeV2.Language.Resources.AppResources";

        public TranslationService()
        {
            // Captured once, so later changes to the thread culture are ignored unless Ci is
            // reset.
            Ci = CultureInfo.CurrentCulture;
        }
        
        public string Translate(string resourceId, params object[] args)
        {
            var translation = Resmgr.Value.GetString(resourceId, Ci);
            // Without arguments the template is returned unformatted, so its braces stay as
            // written.
            return args.Length == 0 ? translation : string.Format(translation, args);
        }

        public string TranslateDate(DateTime date)
        {
            return date.ToString("d", Ci);
        }

        public string TranslateDateLong(DateTime date)
        {
            return date.ToString(Ci.DateTimeFormat.LongDatePattern, Ci);
        }

        public string TranslateDateWithWeekday(DateTime date)
        {
            return date.ToString("ddd, MMM d", Ci);
        }

        public string TranslateTime(DateTime date, bool is24HourClock)
        {
            // The 24-hour branch uses a fixed pattern, e.g. 14:05, rather than Ci.
            return is24HourClock ? date.ToString("HH:mm") : date.ToString("t", Ci);
        }

        public string TranslateTime(TimeSpan timeSpan, bool is24HourClock)
        {
            // Spans of a day or more wrap around, e.g. 25 hours shows as 01:00.
            return TranslateTime(DateTime.Today.Add(timeSpan), is24HourClock);
        }

        public string TranslateTimespan(TimeSpan timeSpan, bool replaceDefaultValue = true)
        {
            // A zero span counts as unset.
            if (timeSpan == TimeSpan.Zero && replaceDefaultValue)
            {
                return Translate("NotSet");
            }
            return timeSpan.ToString("g");
        }
        public string GetMonthFromInteger(int i)
        {
            // Only 1 to 12 are valid; other values throw from the DateTime constructor.
            var firstOfTheMonth = new DateTime(2000, i, 1);
            return firstOfTheMonth.ToString("MMMM", Ci);
        }
        public string GetDayOfWeekFromInteger(int dayOfWeekIndex)
        {
            // 17 January 2021 is a Sunday, so 0 gives Sunday and 6 gives Saturday.
            var firstOfTheMonth = new DateTime(2021, 1, 17 + dayOfWeekIndex);
            return firstOfTheMonth.ToString("dddd", Ci);
        }

    }
}
