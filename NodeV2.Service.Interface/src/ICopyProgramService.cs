/*
 * Contract for saved copies of a controller's schedule. It can save the current schedule,
 * optionally with a name and date, list, delete and check names or free room, and push a saved
 * copy to the device.
 */
namespace NodeV2.Service.Interface
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface ICopyProgramService
    {
        void SaveSchedule();

        void SaveScheduleWithNameAndCreatedDate(string scheduleName, System.DateTime createdDate);

        Task PushSavedToDevice();

        Task PushSavedToDevice(int scheduleId);

        Task<List<ScheduleListItem>> GetScheduleList();

        Task DeleteScheduleById(int i);

        Task DeleteAllSchedules();

        Task<bool> CanAddSchedule();

        Task<bool> IsScheduleNameUnique(string name);
    }
}
