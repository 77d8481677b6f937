/*
 * Device-linked schedule with its name, a recency bucket and a CommandModel. NotificationDateText
 * gives the bucket's enum name, such as "LastWeek".
 */
using System;

namespace NodeV2.Service.Interface
{
    public class Schedule
    {
        public string DeviceName { get; set; }

        public Guid DeviceId { get; set; }

        public string ScheduleName { get; set; }

        public DateType NotificationDate { get; set; }

        public string NotificationDateText
        {
            get { return NotificationDate.ToString(); }
        }

        public CommandModel NewSchedule { get; set; }
    }
}
