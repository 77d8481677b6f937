/*
 * SQLite row of one station's image, keyed by an Id composed from the device and the station
 * number.
 */
namespace NodeV2.Service.Interface
{
    using System;
    using SQLite;

    public class StationImageData
    {
        private Guid _deviceId;
        private int _stationNumber;

        [PrimaryKey]
        [Unique]
        public string Id { get; set; }

        public Guid DeviceId
        {
            get { return _deviceId; }
            set
            {
                _deviceId = value;
                this.UpdateId();
            }
        }

        public int StationNumber
        {
            get { return _stationNumber; }
            set
            {
                _stationNumber = value;
                this.UpdateId();
            }
        }

        public string ImagePath { get; set; }

        /// <summary>
        /// Rebuilt on every DeviceId or StationNumber assignment, so the key tracks both. For
        /// station 3, the Id is the device Guid followed by "_3". A value written straight to Id is
        /// replaced at the next such assignment.
        /// </summary>
        private void UpdateId()
        {
            this.Id = string.Format("{0}_{1}", DeviceId, StationNumber);
        }
    }
}
