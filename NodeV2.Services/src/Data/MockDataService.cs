/*
 * Supplies fixed answers for the IDataService contract and keeps no state. Most save, update and
 * delete calls finish at once and discard their arguments. Lookups return constant values whatever
 * device id is passed. The only outside data it reads is a JSON resource embedded in the same
 * assembly, which GetDeviceDataAsync returns as text. No field is shared, so calls may run in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using System.IO;

namespace NodeV2.Services.Data
{
    public class MockDataService : IDataService
    {
        /// <summary>
        /// Builds a new empty list on each call, so a caller that adds to it does not change what
        /// later calls return.
        /// </summary>
        public Task<List<PeripheralDevice>> GetPreviouslyConnectedDevicesAsync()
        {
            return Task.FromResult(new List<PeripheralDevice>());
        }

        public Task InitializeAsync()
        {
            // Task.FromResult(0) gives an already-completed task whose int result is ignored,
            // because the signature returns plain Task. The other methods that return plain Task
            // use the same pattern.
            return Task.FromResult(0);
        }

        public Task SaveConnectedDeviceAsync(PeripheralDevice bleDevice)
        {
            return Task.FromResult(0);
        }

        public Task SaveDeviceDataAsync(Guid deviceId, string commandModel)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// deviceId is ignored, so every device gets the same embedded JSON text.
        /// </summary>
        public async Task<string> GetDeviceDataAsync(Guid deviceId)
        {
            var assembly = GetType().Assembly;
            // The name must match the assembly's default namespace, folder path and file name
            // exactly. If it does not, GetManifestResourceStream returns null and the method falls
            // through to return null.
            using (var stream = assembly.GetManifestResourceStream("NodeV2.Services.Mock.ReadAll.json"))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        // ReadToEndAsync reads the whole resource into one string. The using
                        // blocks unwind innermost first, so the reader is disposed before the
                        // stream.
                        return await reader.ReadToEndAsync();
                    }
                }
            }

            // Reached only when the resource stream is missing. Callers then receive a null result
            // rather than an exception.
            return null;
        }

        public Task UpdateControllerImageLocationAsync(Guid deviceId, string imagePath, string location)
        {
            return Task.FromResult(0);
        }

        public Task UpdateControllerNameAsync(Guid deviceId, string deviceName)
        {
            return Task.FromResult(0);
        }

        public Task UpdateControllerLocationAsync(Guid deviceId, Position position)
        {
            return Task.FromResult(0);
        }

        public Task SaveStationImageInfoAsync(Guid deviceId, int stationNumber, string destinationPath)
        {
            return Task.FromResult(0);
        }

        public Task DeleteStationImageDataAsync(Guid deviceId, int stationNumber)
        {
            return Task.FromResult(0);
        }

        public Task InsertDataAsync<T>(object objectToSave) where T : class, new()
        {
            throw new NotImplementedException();
        }

        public Task<T> GetDataByIdAsync<T>(int i) where T : class, new()
        {
            throw new NotImplementedException();
        }

        public Task<T> GetDataByExpression<T>(Expression<Func<T, bool>> expression) where T : class, new()
        {
            throw new NotImplementedException();
        }

        public Task<List<T>> GetData<T>() where T : class, new()
        {
            throw new NotImplementedException();
        }

        public Task DeleteDataByExpression<T>(Expression<Func<T, bool>> expression) where T : class, new()
        {
            throw new NotImplementedException();
        }

        public Task DeleteDataAsync<T>() where T : class, new()
        {
            throw new NotImplementedException();
        }

        public Task DeleteControllerImageAsync(Guid deviceId)
        {
            return Task.FromResult(0);
        }

        public Task<string> GetControllerImageAsync(Guid deviceId)
        {
            // Returns the same file name that GetStationImageDataAsync puts in ImagePath, so
            // controller and station lookups yield one path.
            return Task.FromResult("Sprinkler_512.png");
        }

        public Task<string> GetControllerLocationAsync(Guid deviceId)
        {
            return Task.FromResult("Area 51");
        }

        public Task<StationImageData> GetStationImageDataAsync(Guid deviceId, int stationNumber)
        {
            return Task.FromResult(new StationImageData{ImagePath = "Sprinkler_512.png"});
        }

        public Task RemoveControllerLocalDataAsync(Guid deviceId)
        {
            return Task.FromResult(0);
        }

        public Task UpdateDevicePasscodeAsync(Guid deviceId, string passcode)
        {
            return Task.FromResult(0);
        }

        public Task ClearAllPreviouslyConnectedDevicesAsync()
        {
            return Task.FromResult(0);
        }

        public Task<PeripheralDevice> GetConnectedDeviceAsync(Guid deviceId)
        {
            // The cast gives the null a type so Task.FromResult produces Task<PeripheralDevice>.
            // The caller gets a completed task with a null result.
            return Task.FromResult((PeripheralDevice)null);
        }

        public Task<System.Collections.Generic.IEnumerable<NamedSchedule>> GetNamedSchedulesAsync()
        {
            // The cast makes Task.FromResult infer the interface type the signature needs, because
            // a Task<NamedSchedule[]> would not convert to it. The empty array yields no
            // schedules.
            return Task.FromResult((System.Collections.Generic.IEnumerable<NamedSchedule>)new NamedSchedule[0]);
        }

        public Task UpdateScheduleLastUsedDateAsync(int scheduleId, string nameOfDeviceJustPushedTo)
        {
            throw new NotImplementedException();
        }
    }
}
