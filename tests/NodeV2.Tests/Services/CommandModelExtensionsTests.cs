/*
 * Checks the CommandModel extension methods against a model parsed from the mock data service's
 * JSON. Each case changes a few fields and reads the derived flags and values. Every test builds
 * its own model, so changes made in one case never reach another.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Services.Data;
using NodeV2.Utilities;
using Xunit;

namespace NodeV2.Tests.Services
{
    public class CommandModelExtensionsTests
    {
        /// <summary>
        /// Each call deserializes the JSON that MockDataService returns for Guid.Empty into a new
        /// model, which the test may then change freely.
        /// </summary>
        private static async Task<CommandModel> MockModelAsync() =>
            JsonConvert.DeserializeObject<CommandModel>(await new MockDataService().GetDeviceDataAsync(Guid.Empty));

        /// <summary>
        /// Each row is a state followed by the expected off, suspended and unknown-next-watering
        /// flags. For example, RainOff is suspended with an unknown next watering, while RainDelay
        /// is suspended with a known one. Idle sets none of the three.
        /// </summary>
        [Theory]
        [InlineData(ControllerState.Idle, false, false, false)]
        [InlineData(ControllerState.SystemOff, true, false, true)]
        [InlineData(ControllerState.RainOff, false, true, true)]
        [InlineData(ControllerState.SoilOff, false, true, true)]
        [InlineData(ControllerState.RainDelay, false, true, false)]
        public async Task ControllerState_TellsOffSuspendedAndUnknownNextWatering(ControllerState state, bool off, bool suspended, bool unknown)
        {
            var model = await MockModelAsync();
            // The model stores the state as an int, so the enum value is cast before it is
            // assigned.
            model.State.ControllerState = (int)state;

            Assert.Equal(off, model.IsControllerOff());
            Assert.Equal(suspended, model.IsControllerSuspended());
            Assert.Equal(unknown, model.IsNextWateringTimeUnknown());
        }

        [Fact]
        public async Task SeasonalAdjustStationsAndClikDelay_FollowTheController()
        {
            var model = await MockModelAsync();
            model.Controller.SeasonAdjust = 80;
            // DateTime.Now.Month runs from 1 to 12 and the array is zero-based, so in May this
            // writes index 4.
            model.Controller.SeasonAdjustByMonth[DateTime.Now.Month - 1] = 120;
            // While the by-month flag is off, the flat 80 is returned. Once it is on, the current
            // month's 120 replaces it.
            Assert.Equal(80, model.GetSeasonalAdjust());
            model.Controller.SeasonAdjustByMonthEnable = true;
            Assert.Equal(120, model.GetSeasonalAdjust());

            model.Controller.StationCount = 2;
            Assert.Equal(new[] { 1, 2 }, model.StationStates().Select(s => s.Number));
            // For an argument of 2 the expected array has three entries, with 600 only in the
            // first.
            Assert.Equal(new[] { 600, 0, 0 }, model.StationDefaultRunTimes(2));

            model.Controller.ClickSensorEnabled = true;
            model.Controller.ClickDelaySeconds = 3600;
            model.Sensor.ClickSensorRestore = DateTime.Now.ToUnixTimestamp();
            // The restore time is now and the delay is 3600 seconds, so the delay counts as
            // active. Once the sensor reports active, the delay no longer does, and the rain click
            // reads as triggered instead.
            Assert.True(model.IsClikDelayActive());
            model.Sensor.ClickSensorActive = true;
            Assert.False(model.IsClikDelayActive());
            Assert.True(model.IsRainClikTriggered());
        }
    }
}
