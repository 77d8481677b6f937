/*
 * Checks TranslationService: Translate applies formatting only when arguments are passed,
 * TranslateTimespan turns zero into the NotSet text unless its second argument is false, and month
 * and weekday names follow Ci.
 */
using System;
using System.Globalization;
using NodeV2.Services;
using Xunit;

namespace NodeV2.Tests.Foundation
{
    public class TranslationServiceTests
    {
        /// <summary>
        /// A new service per test, so the switch to de-DE in one test does not reach the others.
        /// </summary>
        private readonly TranslationService _service = new TranslationService { Ci = new CultureInfo("en-US") };

        [Fact]
        public void Translate_FormatsArgumentsOnlyWhenGiven()
        {
            Assert.Equal("{0}%", _service.Translate("Percentage"));
            Assert.Equal("42%", _service.Translate("Percentage", 42));
        }

        [Fact]
        public void TranslateTimespan_GivesNotSetForZeroUnlessReplacementIsOff()
        {
            // The default replaces zero with the NotSet text; 90 minutes prints as 1:30:00 under
            // en-US.
            Assert.Equal(_service.Translate("NotSet"), _service.TranslateTimespan(TimeSpan.Zero));
            Assert.Equal("0:00:00", _service.TranslateTimespan(TimeSpan.Zero, false));
            Assert.Equal("1:30:00", _service.TranslateTimespan(TimeSpan.FromMinutes(90)));
        }

        [Fact]
        public void MonthAndWeekdayNames_FollowTheCulture()
        {
            _service.Ci = new CultureInfo("de-DE");
            Assert.Equal("März", _service.GetMonthFromInteger(3));
            // Weekday 0 is Sunday, the same numbering as DayOfWeek.
            Assert.Equal("Sonntag", _service.GetDayOfWeekFromInteger(0));
            Assert.Equal("Mittwoch", _service.GetDayOfWeekFromInteger(3));
        }
    }
}
