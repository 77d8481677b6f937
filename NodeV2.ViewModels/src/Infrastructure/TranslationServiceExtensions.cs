/*
 * Extension methods that turn second counts and durations into localized text. Each one picks its
 * unit word through GetTimeUnitTranslationName, which builds a resource key from the unit, the
 * abbreviation flag and plurality. TranslateSecondsMultipleUnits splits a count into whole days,
 * hours, minutes and seconds. TranslateSecondsSingleUnit shows only the largest fitting unit,
 * possibly as a fraction or rounded up.
 */
using System;
using System.Collections.Generic;
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Utilities;

namespace NodeV2.ViewModels.Infrastructure
{
    public static class TranslationServiceExtensions
    {
        private const int SecondsInAMinute = 60;
        private const int SecondsInAnHour = 3600;
        private const int SecondsInADay = 86400;

        public static string TranslateRoundSecondsUpToDays(this ITranslationService service, int numberOfSeconds, bool isAbbreviated = true)
        {
            // Rounds up, so 90000 seconds gives 2 days and 0 seconds gives 0 days.
            int wholeDays = (int)Math.Ceiling(numberOfSeconds / (double)SecondsInADay);

            // The plural key is chosen for any count except 1, including 0.
            return $"{wholeDays} {service.Translate(GetTimeUnitTranslationName(TimeUnits.Days, isAbbreviated, wholeDays != 1))}";
        }

        public static string TranslateDays(this ITranslationService service, int days, bool isAbbreviated = true)
        {
            return $"{days} {service.Translate(GetTimeUnitTranslationName(TimeUnits.Days, isAbbreviated, days != 1))}";
        }

        /// <summary>
        /// Takes units from largest to smallest, truncating each, and stops once maxUnits units are
        /// shown. For example, 93784 seconds with maxUnits 3 gives 1 day, 2 hours and 3 minutes,
        /// and the 4 seconds are dropped.
        /// </summary>
        public static string TranslateSecondsMultipleUnits(this ITranslationService service, int numberOfSeconds, TimeUnits defaultTimeUnit = TimeUnits.Minutes, bool isAbbreviated = true, int maxUnits = 3)
        {
            var unitsUsed = new List<TimeUnits>(maxUnits);
            var translatedString = string.Empty;

            if (numberOfSeconds >= SecondsInADay)
            {

                unitsUsed.Add(TimeUnits.Days);
                if (translatedString.Length > 0)
                {
                    translatedString += " ";
                }
                var days = numberOfSeconds / SecondsInADay;
                // Here a count of 1 uses the singular key, and 2 or more uses the plural key.
                translatedString += $"{days} {service.Translate(GetTimeUnitTranslationName(TimeUnits.Days, isAbbreviated, days >= 2))}";
                numberOfSeconds = numberOfSeconds % SecondsInADay;
            }
            if (unitsUsed.Count < maxUnits && numberOfSeconds >= SecondsInAnHour)
            {

                unitsUsed.Add(TimeUnits.Hours);
                if (translatedString.Length > 0)
                {
                    translatedString += " ";
                }
                var hours = numberOfSeconds / SecondsInAnHour;
                translatedString += $"{hours} {service.Translate(GetTimeUnitTranslationName(TimeUnits.Hours, isAbbreviated, hours >= 2))}";
                numberOfSeconds = numberOfSeconds % SecondsInAnHour;
            }
            if (unitsUsed.Count < maxUnits && numberOfSeconds >= SecondsInAMinute)
            {
                unitsUsed.Add(TimeUnits.Minutes);
                if (translatedString.Length > 0)
                {
                    translatedString += " ";
                }
                var minutes = numberOfSeconds / SecondsInAMinute;
                translatedString += $"{minutes} {service.Translate(GetTimeUnitTranslationName(TimeUnits.Minutes, isAbbreviated, minutes >= 2))}";
                numberOfSeconds = numberOfSeconds % SecondsInAMinute;
            }
            // Seconds come last, so they need no entry in unitsUsed.
            if (unitsUsed.Count < maxUnits && numberOfSeconds > 0)
            {

                if (translatedString.Length > 0)
                {
                    translatedString += " ";
                }
                translatedString += $"{numberOfSeconds} {service.Translate(GetTimeUnitTranslationName(TimeUnits.Seconds, isAbbreviated, numberOfSeconds >= 2))}";
            }

            // Zero or negative input produces nothing in the steps above, so it ends as "0" with
            // the plural default unit.
            if (translatedString.Length == 0)
            {
                translatedString = $"0 {service.Translate(GetTimeUnitTranslationName(defaultTimeUnit, isAbbreviated, true))}";
            }

            return translatedString;
        }

        public static string TranslateTimestampToDuration(this ITranslationService service, long timestamp)
        {
            var nowUnixTimestamp = (long)DateTime.Now.ToUnixTimestamp();

            // Positive when the timestamp lies ahead of the current time. A past timestamp gives a
            // negative count, which is shown as 0 minutes.
            var durationInSeconds = timestamp - nowUnixTimestamp;

            return service.TranslateSecondsSingleUnit((int)durationInSeconds, TimeUnits.Minutes, isAbbreviated: false, roundUp: true);
        }

        public static string GetTimeUnitTranslationName(this TimeUnits defaultTimeUnit, bool isAbbreviated, bool isPlural = false)
        {
            // Abbreviated keys ignore plurality. For Hours this gives TimeAbbreviationHours, or
            // TimeUnitsHours when plural, or else TimeUnitsSingularHours.
            if (isAbbreviated) return $"TimeAbbreviation{defaultTimeUnit:G}";
            if (isPlural) return $"TimeUnits{defaultTimeUnit:G}";

            return $"TimeUnitsSingular{defaultTimeUnit:G}";
        }

        public static string TranslateSecondsSingleUnit(this ITranslationService service, int numberOfSeconds, TimeUnits defaultTimeUnit = TimeUnits.Minutes, bool isAbbreviated = true, bool roundUp = false)
        {
            // The comparisons are strict, so exactly 86400 seconds falls through to 24 hours.
            // Without roundUp, exactly 60 seconds shows as 60 seconds.
            if (numberOfSeconds > SecondsInADay)
            {
                // Without roundUp the value keeps its fraction, so 129600 seconds gives 1.5 days.
                // With roundUp, 90000 seconds gives 2 days.
                double days = roundUp ? (int)Math.Ceiling(numberOfSeconds / (double)SecondsInADay) : numberOfSeconds / (double)SecondsInADay;

                return days + " " + service.Translate(GetTimeUnitTranslationName(TimeUnits.Days, isAbbreviated, days > 1));
            }

            if (numberOfSeconds > SecondsInAnHour)
            {
                // For example, 5400 seconds gives 1.5 hours, or 2 hours with roundUp.
                double hours = roundUp ? (int)Math.Ceiling(numberOfSeconds / (double)SecondsInAnHour) : numberOfSeconds / (double)SecondsInAnHour;

                return hours + " " + service.Translate(GetTimeUnitTranslationName(TimeUnits.Hours, isAbbreviated, hours > 1));
            }

            // && binds before ||, so with roundUp any positive count up to an hour shows as whole
            // minutes. For example, 30 seconds gives 1 minute.
            if (numberOfSeconds > SecondsInAMinute || numberOfSeconds > 0 && roundUp)
            {
                double minutes = roundUp ? (int)Math.Ceiling(numberOfSeconds / (double)SecondsInAMinute) : numberOfSeconds / (double)SecondsInAMinute;

                return minutes + " " + service.Translate(GetTimeUnitTranslationName(TimeUnits.Minutes, isAbbreviated, minutes > 1));
            }

            if (numberOfSeconds > 0)
            {
                if (roundUp)
                {
                    numberOfSeconds = (int)Math.Ceiling((double)numberOfSeconds);
                }

                // The plural key is used from 2 upward; 1 uses the singular key.
                return numberOfSeconds + " " + service.Translate(GetTimeUnitTranslationName(TimeUnits.Seconds, isAbbreviated, numberOfSeconds > 1));
            }

            return $"0 {service.Translate(GetTimeUnitTranslationName(defaultTimeUnit, isAbbreviated, true))}";
        }

        public static string TranslateDurationAndTimeUnit(this ITranslationService service, int duration, TimeUnits timeUnit)
        {
            // Unknown, the no-reminder unit, shows Off and ignores the duration.
            if (timeUnit == TimeUnits.Unknown)
            {
                return service.Translate("Off");
            }

            // Never abbreviated. The plural key is used only above 1, so 0 gets the singular key.
            return duration + " " + service.Translate(GetTimeUnitTranslationName(timeUnit, false, duration > 1));
        }

    }
}
