/*
 * Record of a known controller: its identity, stored passcode, display details, battery reminder
 * and map position. Equality covers six identity and display fields, and ToString masks the
 * passcode.
 */
using System;
using System.Text;

namespace NodeV2.Service.Interface
{
    public class PeripheralDevice
    {
        public Guid DeviceId { get; set; }
        public string DeviceName { get; set; }

        public string Passcode { get; set; }
        public string AdvertisedName { get; set; }
        public string Location { get; set; }
        public string ImagePath { get; set; }
        public DateTime? BatteryChangeDate { get; set; }
        public int BatteryReminderDuration { get; set; }
        public TimeUnits BatteryReminderTimeUnit { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a base one.
        /// BatteryChangeDate, the reminder fields, Latitude and Longitude are ignored, so records
        /// differing only there are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var peripheralDevice = (PeripheralDevice)obj;

            return DeviceId == peripheralDevice.DeviceId &&
                DeviceName == peripheralDevice.DeviceName &&
                AdvertisedName == peripheralDevice.AdvertisedName &&
                Passcode == peripheralDevice.Passcode &&
                Location == peripheralDevice.Location &&
                ImagePath == peripheralDevice.ImagePath;
        }

        /// <summary>
        /// XORs the hashes of the six fields Equals compares, treating null strings as 0, so equal
        /// objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return DeviceId.GetHashCode() ^
                (DeviceName?.GetHashCode() ?? 0) ^
                (AdvertisedName?.GetHashCode() ?? 0) ^
                (Passcode?.GetHashCode() ?? 0) ^
                (Location?.GetHashCode() ?? 0) ^
                (ImagePath?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder(string.Format("DeviceId={0}, DeviceName={1}, AdvertisedName={2}", DeviceId, DeviceName, AdvertisedName));

            // The passcode appears only as asterisks matching its length, and is left out when
            // null or made only of '0' characters. For example, "0000" and "" add nothing, while
            // "1234" adds "****".
            if (Passcode != null && !string.IsNullOrEmpty(Passcode.Trim(new char[] { '0' })))
            {
                stringBuilder.Append(", Passcode=" + new string('*', Passcode.Length));
            }

            if (!string.IsNullOrEmpty(Location))
            {
                stringBuilder.Append(", Location=" + Location);
            }

            if (!string.IsNullOrEmpty(ImagePath))
            {
                stringBuilder.Append(", ImagePath=" + ImagePath);
            }

            return stringBuilder.ToString();
        }
    }

    public struct Position
    {
        public Position (double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Compares both coordinates with exact double equality. object.Equals and GetHashCode are
        /// not overridden, so calls through object use the default struct comparison.
        /// </summary>
        public bool Equals(Position other)
        {
            return Latitude == other.Latitude && Longitude == other.Longitude;
        }
    }
}
