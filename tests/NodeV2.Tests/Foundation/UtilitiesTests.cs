/*
 * Checks small helpers: the feature-toggle registry, the TimeSpanParser single- and multi-unit
 * forms, PeripheralDevice equality and ToString, and Unix timestamp conversion.
 */
using System;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using Xunit;

namespace NodeV2.Tests.Foundation
{
    public class UtilitiesTests
    {
        private class ToggledFeature : IFeature { }
        private class UnregisteredFeature : IFeature { }

        [Fact]
        public void FeatureToggles_StartAsRegisteredAndFlip()
        {
            FeatureToggleRegistry.Add<ToggledFeature>(true);
            Assert.True(Feature.IsEnabled<ToggledFeature>());
            Feature.Toggle<ToggledFeature>();
            Assert.False(Feature.IsEnabled<ToggledFeature>());
            // Toggling a feature that was never added leaves it reported as disabled.
            Feature.Toggle<UnregisteredFeature>();
            Assert.False(Feature.IsEnabled<UnregisteredFeature>());
        }

        [Theory]
        [InlineData("3 hours", 180)]
        [InlineData("2 days", 2880)]
        [InlineData("5 weeks", 0)]
        public void TimeSpanParser_SingleUnit(string text, int minutes)
        {
            Assert.Equal(TimeSpan.FromMinutes(minutes), TimeSpanParser.ParseSingleUnitString(text));
        }

        [Theory]
        [InlineData("1 d 2 hr 30 min", 1590)]
        [InlineData("45 sec", 0.75)]
        [InlineData("", 0)]
        [InlineData(null, 0)]
        public void TimeSpanParser_MultipleUnits(string text, double minutes)
        {
            Assert.Equal(TimeSpan.FromMinutes(minutes), TimeSpanParser.ParseMultipleUnitsString(text));
        }

        [Fact]
        public void PeripheralDevice_EqualityIgnoresBatteryAndPosition_AndMasksThePasscode()
        {
            var id = Guid.NewGuid();
            // a and b differ only in Latitude and BatteryReminderDuration, yet are equal with
            // equal hash codes; a different Passcode makes them unequal.
            var a = new PeripheralDevice { DeviceId = id, DeviceName = "Garden", Passcode = "1234", Latitude = 1 };
            var b = new PeripheralDevice { DeviceId = id, DeviceName = "Garden", Passcode = "1234", BatteryReminderDuration = 3 };
            Assert.Equal(a, b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.NotEqual(a, new PeripheralDevice { DeviceId = id, DeviceName = "Garden", Passcode = "9999" });
            // A passcode shows as **** at the end of ToString, while the device with "0000" prints
            // no Passcode field at all.
            Assert.EndsWith("Passcode=****", a.ToString());
            Assert.DoesNotContain("Passcode", new PeripheralDevice { Passcode = "0000" }.ToString());
        }

        [Fact]
        public void UnixTimestamps_RoundTripOnTheWallClock()
        {
            // A DateTime without a Kind comes back unchanged from the round trip.
            var now = new DateTime(2026, 6, 1, 7, 30, 15);
            Assert.Equal(now, now.ToUnixTimestamp().UnixTimestampToDateTime());
            // 1970-01-02 is one day after the epoch: 24 × 3600 = 86400 seconds.
            Assert.Equal(86400L, new DateTime(1970, 1, 2).ToUnixTimestamp());
            Assert.Equal(TimeEpoch.UnixEpoch.EpochStart.DateTime, 0.UnixTimestampToDateTime());
        }
    }
}
