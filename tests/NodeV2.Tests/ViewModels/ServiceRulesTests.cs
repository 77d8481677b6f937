/*
 * Tests service rules apart from the started app: version comparison, station and program names,
 * translated durations, alerts and the tap debouncer. Dependencies are Fake<T> proxies whose
 * single function answers every call, so each test controls exactly what the services read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Tests.Services;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Services;
using Xunit;

namespace NodeV2.Tests.ViewModels
{
    public class ServiceRulesTests
    {
        /// <summary>
        /// Fixing the culture to en-US keeps the expected English texts such as "1 hr" stable.
        /// </summary>
        private readonly TranslationService _translator = new TranslationService { Ci = new CultureInfo("en-US") };

        /// <summary>
        /// This fake answers only the Current getter; every other call on it returns null.
        /// </summary>
        private static IDeviceStateManager Holding(CommandModel current) =>
            Fake<IDeviceStateManager>.Of((method, args) => method.Name == "get_Current" ? current : null);

        [Theory]
        [InlineData(FirmwareType.Bootloader, "1.3", "1.2")]
        [InlineData(FirmwareType.Bluetooth, "2.0", null)]
        [InlineData(FirmwareType.Controller, "x", null)]
        public void VersionComparison_OffersAnUpdateOnlyForAnOlderDeviceVersion(FirmwareType type, string fileVersion, string expected)
        {
            var manager = Holding(new CommandModel { Controller = new Controller { BootloaderVersion = "1.2", BluetoothVersion = "2.0", Version = "0.87" } });

            // The device version is expected back only when the file is newer: bootloader 1.2
            // against 1.3 gives "1.2". An equal version or an unparsable file version gives null.
            Assert.Equal(expected, VersionComparisonService.GetDeviceVersionIfNeedsUpgrade(manager, type, fileVersion));
        }

        [Fact]
        public void LocalVersionOutdated_ComparesNumbersAndNeverForZero()
        {
            // The parts are compared as numbers, so 1.2 is older than 1.10 because 2 < 10.
            Assert.True(VersionComparisonService.IsLocalVersionOutdated("1.2", "1.10"));
            // A local version of 0.0 is expected never to count as outdated.
            Assert.False(VersionComparisonService.IsLocalVersionOutdated("0.0", "1.0"));
        }

        [Fact]
        public void NameHelper_UsesCustomNamesElseTranslatedLabels()
        {
            // PmvEnabled makes station 1 the pump/master valve, so "/master valve" is appended to
            // its name.
            var names = new NameHelper(_translator, Holding(new CommandModel
            {
                Controller = new Controller { StationCount = 3, PmvEnabled = true },
                Station_1 = new Station { Name = "Pump" },
                Station_2 = new Station { Name = "Roses" },
                Station_3 = new Station { Name = "Station 3" },
                Program_A = new Program { Name = "Lawn" },
                Program_B = new Program { Name = "Program B" },
                Program_C = new Program(),
            }));

            Assert.Equal("Pump/master valve", names.GetStationNameByIndex(0));
            Assert.Equal("P/MV", names.GetStationNameByIndex(0, abbreviate: true));
            Assert.Equal("Roses", names.GetStationNameByIndex(1));
            Assert.Equal("Station 3", names.GetStationNameByIndex(2));
            // Index 3 is beyond StationCount 3, yet it still gets the default label.
            Assert.Equal("Station 4", names.GetStationNameByIndex(3));
            Assert.Equal("Lawn", names.GetProgramNameByIndex(0));
            Assert.Equal("Program B", names.GetProgramNameByIndex(1));
            // Program index 3 is beyond A to C, so it reads as "Undefined".
            Assert.Equal("Undefined", names.GetProgramNameByIndex(3));
        }

        [Theory]
        [InlineData(90061, true, "1 d 1 hr 1 min")]
        [InlineData(3600, true, "1 hr")]
        [InlineData(0, true, "0 min")]
        [InlineData(3600, false, "60 min")]
        [InlineData(172800, false, "2 d")]
        [InlineData(45, false, "45 sec")]
        public void SecondsTranslate_InSeveralUnitsOrOne(int seconds, bool severalUnits, string expected)
        {
            Assert.Equal(expected, severalUnits ? _translator.TranslateSecondsMultipleUnits(seconds) : _translator.TranslateSecondsSingleUnit(seconds));
        }

        [Fact]
        public async Task Alerts_ListDueBatteryRemindersThenNewerFirmware()
        {
            // All three batteries were changed 4 months ago. Front's 3-month reminder is due,
            // Back's 6-month reminder is not, and Side has no reminder at all.
            var devices = new List<PeripheralDevice>
            {
                new PeripheralDevice { DeviceName = "Front", BatteryChangeDate = DateTime.Now.AddMonths(-4), BatteryReminderDuration = 3, BatteryReminderTimeUnit = TimeUnits.Months },
                new PeripheralDevice { DeviceName = "Back", BatteryChangeDate = DateTime.Now.AddMonths(-4), BatteryReminderDuration = 6, BatteryReminderTimeUnit = TimeUnits.Months },
                new PeripheralDevice { DeviceName = "Side", BatteryChangeDate = DateTime.Now.AddMonths(-4), BatteryReminderDuration = 0, BatteryReminderTimeUnit = TimeUnits.Unknown },
            };
            // Whatever the method called, this fake answers with the same device list.
            var data = Fake<IDataService>.Of((method, args) => Task.FromResult(devices));
            var latest = new Dictionary<FirmwareType, FirmwareFileInfo>
            {
                [FirmwareType.Controller] = new FirmwareFileInfo { Type = FirmwareType.Controller, VersionString = "0.90" },
                [FirmwareType.Bluetooth] = new FirmwareFileInfo { Type = FirmwareType.Bluetooth, VersionString = "2.0" },
            };
            // The remote controller firmware 0.90 is newer than the local 0.87, so an alert is
            // expected. Bluetooth 2.0 matches on both sides and raises none.
            var firmware = Fake<IFirmwareService>.Of((method, args) => latest);
            var local = Fake<ILocalFirmwareService>.Of((method, args) => new Dictionary<FirmwareType, FirmwareFileInfo>
            {
                [FirmwareType.Controller] = new FirmwareFileInfo { VersionString = "0.87" },
                [FirmwareType.Bluetooth] = new FirmwareFileInfo { VersionString = "2.0" },
            });
            // The firmware alert's image is read from the app's assembly; no Forms platform runs here.
            Xamarin.Forms.Application.Current ??= (Xamarin.Forms.Application)RuntimeHelpers.GetUninitializedObject(typeof(Xamarin.Forms.Application));

            var alerts = await new AlertsService(data, _translator, firmware, local).GetAlertsAsync();

            // Battery reminders are expected before firmware alerts.
            Assert.Collection(alerts,
                a => Assert.Equal((AlertType.BatteryChangeAlert, "Front", "Battery change reminder: every 3 months"), (a.AlertType, a.DeviceName, a.ReminderType)),
                a => Assert.Equal((AlertType.FirmwareUpdateAlert, "Controller Update", "Version 0.90"), (a.AlertType, a.DeviceName, a.ReminderType)));
        }

        [Fact]
        public async Task Debouncer_RefusesTapsUntilThreeSecondsAfterTheActionEnds()
        {
            // The action stays running until SetResult, which lets the test check CanExecute
            // during the action and after it ends.
            var action = new TaskCompletionSource<bool>();
            var runs = 0;
            var command = Debouncer.CreateCommand(_ => { runs++; return action.Task; });

            command.Execute(null);
            Assert.False(command.CanExecute(null));
            action.SetResult(true);
            await Task.Delay(1000);
            // One second after the action ends, the command is still refused. At 3.5 s it is
            // accepted, and it has run only once.
            Assert.False(command.CanExecute(null));
            await Task.Delay(2500);

            Assert.True(command.CanExecute(null));
            Assert.Equal(1, runs);
        }
    }
}
