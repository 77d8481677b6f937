/*
 * SQLite row recording that a saved named schedule was applied to a device. Id is auto-numbered,
 * and DeviceId and NamedScheduleId are indexed for lookups.
 */
namespace NodeV2.Service.Interface
{
    using System;
    using SQLite;

    public class AppliedSchedule
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public Guid DeviceId { get; set; }

        [Indexed]
        public int NamedScheduleId { get; set; }

        public DateTime DateTimeApplied { get; set; }
    }
}
