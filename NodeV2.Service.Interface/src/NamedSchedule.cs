/*
 * SQLite row of a saved schedule, with an auto-numbered Id, a name, the model stored as text and
 * the save time.
 */
namespace NodeV2.Service.Interface
{
    using System;
    using SQLite;

    public class NamedSchedule
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }

        public string ScheduleModel { get; set; }

        public DateTime DateTimeSaved { get; set; }
    }
}
