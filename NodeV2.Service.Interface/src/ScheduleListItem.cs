/*
 * List entry for a saved schedule: id, name, dates and the device last pushed to.
 */
namespace NodeV2.Service.Interface
{
    using System;

    public class ScheduleListItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastUsed { get; set; }

        public string NameOfDeviceJustPushedTo { get; set; }

        public bool HasCreatedDate
        {
            get
            {
                // DateTime.MinValue is the default of an unset DateTime, so an unassigned date
                // reports false, and HasLastUsed works the same way.
                return CreatedDate != DateTime.MinValue;
            }
        }

        public bool HasLastUsed
        {
            get
            {
                return LastUsed != DateTime.MinValue;
            }
        }
    }
}
