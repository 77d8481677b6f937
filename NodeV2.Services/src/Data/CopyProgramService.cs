/*
 * Copies a device's schedule (programs, stations and seasonal adjustment) either into memory or
 * into SQLite as a named saved schedule, and pushes such a copy back onto the current device.
 * SaveSchedule or the id-taking PushSavedToDevice fill CommandModelToCopy, which the parameterless
 * PushSavedToDevice then sends piece by piece through the device state manager. Saved rows keep
 * the command model and dates as JSON text, which GetScheduleList decodes for display and
 * ordering. The limit and name checks reuse that list.
 */
using Newtonsoft.Json;
using NodeV2.Service.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NodeV2.Services.Data
{
    public class CopyProgramService : ICopyProgramService
    {
        /// <summary>
        /// Holds the schedule to push. It must be set, by SaveSchedule or by loading a schedule by
        /// id, before the parameterless PushSavedToDevice, which dereferences it.
        /// </summary>
        public CommandModel CommandModelToCopy { get; set; }
        private readonly IDeviceStateManager deviceStateManager;
        private readonly IDataService dataService;
        /// <summary>
        /// Maximum number of saved schedules; CanAddSchedule compares the saved count against it.
        /// </summary>
        private const int scheduleLimit = 20;

        public CopyProgramService(IDeviceStateManager _deviceStateManager, IDataService _dataService)
        {
            deviceStateManager = _deviceStateManager;
            dataService = _dataService;
        }

        public void SaveSchedule()
        {
            // Round-tripping through JSON gives an independent copy, so later changes to the
            // device's current state don't alter what will be pushed.
            var jsonOfCurrentCommandModel = JsonConvert.SerializeObject(deviceStateManager.Current);
            CommandModelToCopy = JsonConvert.DeserializeObject<CommandModel>(jsonOfCurrentCommandModel);
        }

        public void SaveScheduleWithNameAndCreatedDate(string scheduleName, DateTime createdDate)
        {
            var jsonOfCurrentCommandModel = JsonConvert.SerializeObject(deviceStateManager.Current);
            // The date is kept as its JSON text; GetScheduleList deserializes it back to a string
            // and parses it.
            var jsonDate = JsonConvert.SerializeObject(createdDate);
            var newSavedSchedule = new SavedSchedules
            {
                Name = scheduleName,
                CommandModel = jsonOfCurrentCommandModel,
                CreatedOn = jsonDate
            };

            dataService.InsertDataAsync<SavedSchedules>(newSavedSchedule);
        }

        /// <summary>
        /// Sends each non-null program and station as its own awaited update, in the order A, B, C,
        /// then stations 1 to 4. From the controller, only the seasonal adjustment values are sent.
        /// </summary>
        public async Task PushSavedToDevice()
        {
            if (CommandModelToCopy.Program_A != null)
            {
                await deviceStateManager.UpdateAsync(DeviceProperty.Program_A(CommandModelToCopy.Program_A));
            }

            if (CommandModelToCopy.Program_B != null)
            {
                await deviceStateManager.UpdateAsync(DeviceProperty.Program_B(CommandModelToCopy.Program_B));
            }

            if (CommandModelToCopy.Program_C != null)
            {
                await deviceStateManager.UpdateAsync(DeviceProperty.Program_C(CommandModelToCopy.Program_C));
            }

            if (CommandModelToCopy.Station_1 != null)
            {
                await deviceStateManager.UpdateAsync(DeviceProperty.Station_1(CommandModelToCopy.Station_1));
            }

            if (CommandModelToCopy.Station_2 != null)
            {
                await deviceStateManager.UpdateAsync(DeviceProperty.Station_2(CommandModelToCopy.Station_2));
            }

            if (CommandModelToCopy.Station_3 != null)
            {
                await deviceStateManager.UpdateAsync(DeviceProperty.Station_3(CommandModelToCopy.Station_3));
            }

            if (CommandModelToCopy.Station_4 != null)
            {
                await deviceStateManager.UpdateAsync(DeviceProperty.Station_4(CommandModelToCopy.Station_4));
            }

            if (CommandModelToCopy.Controller != null)
            {
                SeasonalAdjust seasonalAdjust = new SeasonalAdjust(
                    CommandModelToCopy.Controller.SeasonAdjust,
                    CommandModelToCopy.Controller.SeasonAdjustByMonth,
                    CommandModelToCopy.Controller.SeasonAdjustByMonthEnable);

                await deviceStateManager.UpdateAsync(DeviceProperty.Seasonal_Adjust(seasonalAdjust));
            }
        }

        /// <summary>
        /// Replaces CommandModelToCopy with the stored schedule, pushes it, then records the
        /// last-used date against the current controller's name, so the current device must have a
        /// controller.
        /// </summary>
        public async Task PushSavedToDevice(int scheduleId)
        {
            var dataModel = await dataService.GetDataByExpression<SavedSchedules>(x => x.Id == scheduleId);
            CommandModelToCopy = JsonConvert.DeserializeObject<CommandModel>(dataModel.CommandModel);

            await PushSavedToDevice();

            await dataService.UpdateScheduleLastUsedDateAsync(scheduleId, deviceStateManager.Current.Controller.Name);
        }

        public async Task<List<ScheduleListItem>> GetScheduleList()
        {
            var savedDataSchedulesList = await dataService.GetData<SavedSchedules>();
            var scheduleListItems = new List<ScheduleListItem>();
            foreach (var schedule in savedDataSchedulesList)
            {
                // Null dates become DateTime.MinValue, so undated or never-used schedules sort
                // after dated ones in the descending order below.
                DateTime dateCreated = schedule.CreatedOn != null ? DateTime.Parse(JsonConvert.DeserializeObject<string>(schedule.CreatedOn)) : DateTime.MinValue;
                DateTime dateLastUsed = schedule.LastUsedDate != null ? DateTime.Parse(JsonConvert.DeserializeObject<string>(schedule.LastUsedDate)) : DateTime.MinValue;

                var item = new ScheduleListItem()
                {
                    Id = schedule.Id,
                    Name = schedule.Name,
                    CreatedDate = dateCreated,
                    LastUsed = dateLastUsed,
                    NameOfDeviceJustPushedTo = schedule.NameOfDeviceJustPushedTo
                };
                scheduleListItems.Add(item);
            }

            // Most recently used first; ties, including all never-used schedules, fall back to
            // newest created first.
            return scheduleListItems.OrderByDescending(s => s.LastUsed).ThenByDescending(s => s.CreatedDate).ToList();
        }

        public async Task DeleteScheduleById(int i)
        {
            await dataService.DeleteDataByExpression<SavedSchedules>(x => x.Id == i);
        }

        public async Task DeleteAllSchedules()
        {
            await dataService.DeleteDataAsync<SavedSchedules>();
        }

        public async Task<bool> CanAddSchedule()
        {
            // With 20 saved, the count is not below 20, so no more may be added.
            return (await GetScheduleList()).Count < scheduleLimit;
        }

        public async Task<bool> IsScheduleNameUnique(string name)
        {
            var scheduleList = await GetScheduleList();
            // The comparison ignores surrounding spaces and case, so " Lawn " clashes with "LAWN".
            return scheduleList.All(x => x.Name.Trim().ToUpper() != name.Trim().ToUpper());
        }
    }
}
