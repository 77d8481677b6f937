/*
 * Contract for local storage of device records, cached controller data and station images, each
 * keyed by the device's Guid. The typed members cover per-device fields such as passcode, name,
 * image, location and schedule use. The generic members read, insert and delete rows of any table
 * type.
 */
namespace NodeV2.Service.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public interface IDataService
    {
        Task InitializeAsync();
        Task SaveConnectedDeviceAsync(PeripheralDevice bleDevice);
        Task<PeripheralDevice> GetConnectedDeviceAsync(Guid deviceId);
        Task<List<PeripheralDevice>> GetPreviouslyConnectedDevicesAsync();
        Task UpdateDevicePasscodeAsync(Guid deviceId, string passcode);
        Task UpdateControllerImageLocationAsync(Guid deviceId, string imagePath, string location);
        Task UpdateControllerNameAsync(Guid deviceId, string deviceName);
        Task UpdateControllerLocationAsync(Guid deviceId, Position position);
        Task UpdateScheduleLastUsedDateAsync(int scheduleId, string nameOfDeviceJustPushedTo);
        Task RemoveControllerLocalDataAsync(Guid deviceId);
        Task ClearAllPreviouslyConnectedDevicesAsync();
        Task<string> GetDeviceDataAsync(Guid deviceId);
        Task SaveDeviceDataAsync(Guid deviceId, string commandModel);
        Task DeleteControllerImageAsync(Guid deviceId);
        Task<StationImageData> GetStationImageDataAsync(Guid deviceId, int stationNumber);
        Task SaveStationImageInfoAsync(Guid deviceId, int stationNumber, string imagePath);
        Task DeleteStationImageDataAsync(Guid deviceId, int stationNumber);

        /// <summary>
        /// Generic members take any class with a parameterless constructor, as table types such as
        /// NamedSchedule have. InsertDataAsync takes the row as object, while T names the table.
        /// </summary>
        Task InsertDataAsync<T>(object objectToSave) where T : class, new();
        Task<T> GetDataByIdAsync<T>(int i) where T : class, new();
        /// <summary>
        /// The expression overloads filter with a predicate over T, so the lookup or delete applies
        /// to the matching rows rather than going by key.
        /// </summary>
        Task<T> GetDataByExpression<T>(Expression<Func<T, bool>> expression) where T : class, new();
        Task<List<T>> GetData<T>() where T : class, new();
        Task DeleteDataByExpression<T>(Expression<Func<T, bool>> expression) where T : class, new();
        Task DeleteDataAsync<T>() where T : class, new();
    }
}
