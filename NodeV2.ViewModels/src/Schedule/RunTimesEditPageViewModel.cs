/*
 * Edits the per-station run times of one program. On first display, LoadProgramData builds one row
 * per station, each holding the stored unadjusted time and a seasonally adjusted display string.
 * Tapping a row pushes the time picker, and when the page is shown again with
 * SelectedNumberOfSeconds set, only that station's row is rebuilt. Saving sends the unadjusted
 * seconds of every row, in row order, as one ProgramRunTime command under SelectedProgramCode,
 * then pops the page. SelectedProgram must be set before the first NavigatedToAsync call.
 */
using NodeV2.Services;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;
using NodeV2.ViewModels.Services;
using NodeV2.ViewModels.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NodeV2.Language;
using NodeV2.Service;
using NodeV2.ViewModels.Dialogs;
using Xamarin.Forms;
using CommandModel = NodeV2.Service.Interface.CommandModel;

namespace NodeV2.ViewModels.Schedule
{
    public class RunTimesEditPageViewModel : PageViewModelBase, ISelectedTimeForStation
    {
        private readonly ITranslationService _translationService;
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly NameHelper _nameHelper;
        private int _seasonalAdjust;

        public RunTimesEditPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager)
            : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;
            _nameHelper = new NameHelper(_translationService, _deviceStateManager);

            StationRunTimes = new ObservableCollection<StationOperationTime>();
            // Picker choices: hours 0 to 11, minutes and seconds 0 to 59.
            Hours = Enumerable.Range(0, 12).ToList();
            Minutes = Enumerable.Range(0, 60).ToList();
            Seconds = Enumerable.Range(0, 60).ToList();

            Title = RunTimesLabel;
        }

        public IEnumerable<int> Hours { get; set; }

        public IEnumerable<int> Minutes { get; set; }

        public IEnumerable<int> Seconds { get; set; }

        public Program SelectedProgram { get; set; }

        public char SelectedProgramCode { get; set; }

        public int StationNumber { get; set; }

        /// <summary>
        /// Null means the whole program is loaded. A value is the picked run time for the one-based
        /// StationNumber.
        /// </summary>
        public int? SelectedNumberOfSeconds { get; set; }

        public ObservableCollection<StationOperationTime> StationRunTimes { get; set; }

        /// <summary>
        /// Each read builds a new Command.
        /// </summary>
        public ICommand SetRunTimeCommand => new Command<int>(SetRunTime);

        public ICommand SaveProgramRunTimesCommand => new Command(SaveProgramRunTimes);

        public string RunTimesLabel => _translationService.Translate("SchedulePageRunTimesLabel");

        public string SaveButtonLabel => _translationService.Translate("SaveButtonLabel");

        public override Task NavigatedToAsync()
        {
            // Read again on every navigation, so display times follow the current adjustment.
            _seasonalAdjust = _deviceStateManager.Current.GetSeasonalAdjust();

            if(!SelectedNumberOfSeconds.HasValue)
            {
                LoadProgramData(SelectedProgram);
            }
            else
            {
                // StationNumber is one-based. Removing and reinserting the row at the same
                // position makes the collection raise change notifications for that row.
                var editStation = StationRunTimes[StationNumber - 1];
                StationRunTimes.RemoveAt(StationNumber - 1);

                // The unadjusted value is what gets saved. Time shows the adjusted seconds, so
                // 5400 seconds appears as "1:30:00".
                editStation.UnAdjustedRunTime = TimeSpan.FromSeconds(SelectedNumberOfSeconds.Value);
                var adjustedRunTimeInSeconds = SelectedNumberOfSeconds.Value.ToSingleStationCappedAdjustedTime(_seasonalAdjust);
                editStation.Time = TimeSpan.FromSeconds(adjustedRunTimeInSeconds).ToString("g");

                StationRunTimes.Insert(StationNumber - 1, editStation);
            }

            return Task.FromResult(0);
        }

        public void LoadProgramData(Program program)
        {
            // Replaces the constructor's RunTimesLabel title with the program name.
            Title = program.Name;

            StationRunTimes.Clear();

            // program.RunTime needs at least StationCount entries, because it is read by station
            // index.
            for (int index = 0; index < _deviceStateManager.Current.Controller.StationCount; index++)
            {
                var adjustedTimeInSeconds = program.RunTime[index].ToSingleStationCappedAdjustedTime(_seasonalAdjust);

                // With PmvEnabled, row 0 hides its time, matching NameHelper, which names that
                // station by its PMV label.
                var displayTime = new StationOperationTime()
                {
                    Index = index,
                    Name = _nameHelper.GetStationNameByIndex(index),
                    Time = TimeSpan.FromSeconds(adjustedTimeInSeconds).ToString("g"),
                    UnAdjustedRunTime = TimeSpan.FromSeconds(program.RunTime[index]),
                    ShowTime = !(index == 0 && _deviceStateManager.Current.Controller.PmvEnabled)
                };

                StationRunTimes.Add(displayTime);
            }
        }

        private async void SetRunTime(int stationIndex)
        {
            // Matched by Index rather than by position. An unknown index returns without
            // navigating.
            var station = StationRunTimes.FirstOrDefault(x => x.Index == stationIndex);

            if(station == null)
            {
                return;
            }

            // The picker gets the one-based station number, the unadjusted time as its start
            // value, and the seasonal adjust both as a number and as text.
            await NavigationService.PushAsync<StartStationTimePickerPageViewModel>(vm =>
            {
                vm.MinTimeInSeconds = 0;
                vm.ReturnType = GetType();
                vm.StationNumber = stationIndex + 1;
                vm.SeasonalAdjustment = _seasonalAdjust;
                vm.SelectedTimeSpan = station.UnAdjustedRunTime;
                vm.SeasonalAdjust = _seasonalAdjust.ToString();
            });
        }

        private async void SaveProgramRunTimes()
        {
            // Row order sets the array order, and the int cast drops fractional seconds.
            var runTimesInSeconds = StationRunTimes.Select(x => (int) x.UnAdjustedRunTime.TotalSeconds).ToArray();

            // Connection may be null, in which case a null device is passed.
            await CallDeviceAsync(async () =>
            {
                await _deviceStateManager.UpdateAsync(Service.Interface.Commands.ProgramRunTime(SelectedProgramCode, runTimesInSeconds));
            }, device: _deviceStateManager.Connection?.Device);

            // Pops the page once CallDeviceAsync has completed.
            await NavigationService.PopAsync();
        }
    }
}
