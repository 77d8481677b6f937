/*
 * Declares the contract for turning resource identifiers with format arguments, dates, times, time
 * spans, and month or weekday numbers into display strings, leaving all formatting to
 * implementations.
 */
using System;
using System.Globalization;

namespace NodeV2.Language
{
    public interface ITranslationService
    {
        string Translate(string resourceId, params object[] args);
        string TranslateDate(DateTime date);
        string TranslateDateLong(DateTime date);
        string TranslateDateWithWeekday(DateTime date);
        string TranslateTime(DateTime date, bool is24HourClock);
        string TranslateTime(TimeSpan timeSpan, bool is24HourClock);
        /// <summary>
        /// Callers that omit replaceDefaultValue get true.
        /// </summary>
        string TranslateTimespan(TimeSpan timeSpan, bool replaceDefaultValue = true);
        string GetMonthFromInteger(int i);
        string GetDayOfWeekFromInteger(int dayOfWeekIndex);
        CultureInfo Ci { get; set; }
    }
}
