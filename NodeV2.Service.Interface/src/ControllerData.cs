/*
 * SQLite row of cached controller data, one per device since DeviceId is the primary key. The
 * command model is kept as text.
 */
namespace NodeV2.Service.Interface
{
    using System;
    using SQLite;

    public class ControllerData
    {
        [PrimaryKey]
        public Guid DeviceId { get; set; }
        public string CommandModel { get; set; }

        public DateTime BatteryChangeDate { get; set; }

        public int BatteryReminderDuration { get; set; }
    }
}
