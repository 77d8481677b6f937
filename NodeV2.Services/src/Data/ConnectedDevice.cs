/*
 * SQLite row for one connected device, keyed by its Guid, with its name, passcode, location, image
 * path, battery-change reminder settings and map coordinates.
 */
using System;
using SQLite;

namespace NodeV2.Services.Data
{
    public class ConnectedDevice
    {
        [PrimaryKey]
        public Guid DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string Passcode { get; set; }

        public string Location { get; set; }

        public string ImagePath { get; set; }
        public DateTime? BatteryChangeDate { get; set; }
        public int BatteryReminderDuration { get; set; }
        public int BatteryReminderTimeUnit { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
