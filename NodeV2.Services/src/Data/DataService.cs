/*
 * Stores and reads device records, controller command data, station image records and schedules in
 * one local SQLite file through SQLite-net. Most public methods open a connection through
 * ConnectionContext<T>.CreateAsync, which also creates the table for T, run one query, and many of
 * them log and rethrow any exception. The database path and file service are static fields set by
 * the constructor, so ConnectionContext and the static helpers work only after a DataService has
 * been built. InitializeAsync applies migration scripts in version order and records each one it
 * applies. Image files named in rows are deleted from disk along with or apart from those rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.IO;
using NodeV2.Service.Interface;
using Newtonsoft.Json;
using SQLite;

namespace NodeV2.Services.Data
{
    public class DataService : IDataService, IDisposable
    {
        /// <summary>
        /// Supplies the migration file names and their SQL; only RunMigrations uses it.
        /// </summary>
        private readonly IMigrationsService _migrationsService;
        /// <summary>
        /// Static, so all instances share one path and each new constructor call replaces it;
        /// ConnectionContext and CheckIfTableExists read it when they open connections.
        /// </summary>
        private static string _dbFilePath;
        /// <summary>
        /// Static so the static mapping helper can turn stored image paths into full paths.
        /// </summary>
        private static IFileService _fileService;

        public DataService(IFileService fileService, IMigrationsService migrationsService)
        {
            _migrationsService = migrationsService;
            _dbFilePath = fileService.GetDatabaseFilePath("nodev2.db");
            _fileService = fileService;
        }

        public static DataService Instance { get; set; }

        #region Connected Devices
        /// <summary>
        /// Returns every stored device, converted to PeripheralDevice; an empty table gives an
        /// empty list.
        /// </summary>
        public async Task<List<PeripheralDevice>> GetPreviouslyConnectedDevicesAsync()
        {
            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
            {
                var connectedDevices = await context.Connection.Table<ConnectedDevice>().ToListAsync();

                return connectedDevices.Select(cd => CreatePeripheralDeviceFromConnectedDevice(cd)).ToList();
            }
        }


        /// <summary>
        /// Returns null when no row has this deviceId.
        /// </summary>
        public async Task<PeripheralDevice> GetConnectedDeviceAsync(Guid deviceId)
        {
            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
            {
                var connectedDevice = await context.Connection.Table<ConnectedDevice>().Where(d => d.DeviceId == deviceId).FirstOrDefaultAsync();

                if (connectedDevice == null)
                    return null;

                return CreatePeripheralDeviceFromConnectedDevice(connectedDevice);
            }

        }

        /// <summary>
        /// Upsert keyed on DeviceId: inserts a new row when none matches, otherwise copies every
        /// mapped field onto the fetched row and updates that row, so the update targets the record
        /// that is already stored.
        /// </summary>
        public async Task SaveConnectedDeviceAsync(PeripheralDevice bleDevice)
        {
            var connectedDevice = CreateConnectedDeviceFromPeripheralDevice(bleDevice);

            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
                try
                {
                    var retrievedConnectedDevice = await context.Connection.Table<ConnectedDevice>().Where(x => x.DeviceId == connectedDevice.DeviceId).FirstOrDefaultAsync();

                    if (retrievedConnectedDevice == null)
                    {
                        await context.Connection.InsertAsync(connectedDevice);
                    }
                    else
                    {
                        OverwriteProperties(retrievedConnectedDevice, bleDevice);
                        await context.Connection.UpdateAsync(retrievedConnectedDevice);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }
        /// <summary>
        /// Deletes every ConnectedDevice row; station image rows, controller data rows and image
        /// files are left in place.
        /// </summary>
        public async Task ClearAllPreviouslyConnectedDevicesAsync()
        {
            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
                try
                {
                    await context.Connection.DeleteAllAsync<ConnectedDevice>();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        /// <summary>
        /// InsertOrReplace replaces a stored row whose primary key equals the new row's and inserts
        /// otherwise.
        /// </summary>
        public async Task SaveDeviceDataAsync(Guid deviceId, string commandModel)
        {
            using (var context = await ConnectionContext<ControllerData>.CreateAsync())
                try
                {
                    await context.Connection.InsertOrReplaceAsync(new ControllerData
                    {
                        DeviceId = deviceId,
                        CommandModel = commandModel
                    });
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        /// <summary>
        /// Returns null both when no row matches and when the matching row holds a null
        /// CommandModel.
        /// </summary>
        public async Task<string> GetDeviceDataAsync(Guid deviceId)
        {
            using (var context = await ConnectionContext<ControllerData>.CreateAsync())
                try
                {
                    var controllerData = await context.Connection.Table<ControllerData>().Where(x => x.DeviceId == deviceId).FirstOrDefaultAsync();

                    return controllerData?.CommandModel;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        /// <summary>
        /// Creates the row when the device has none yet, so a location can be saved before the
        /// device itself is saved.
        /// </summary>
        public async Task UpdateControllerImageLocationAsync(Guid deviceId, string imagePath, string location)
        {
            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
            {
                try
                {
                    var connectedDevice = await context.Connection.Table<ConnectedDevice>().FirstOrDefaultAsync(cd => cd.DeviceId == deviceId);
                    if (connectedDevice == null)
                        connectedDevice = new ConnectedDevice() { DeviceId = deviceId };

                    // An empty string is stored as null, for example "" becomes null, so "no
                    // image" has one stored form.
                    var imagePathText = string.IsNullOrEmpty(imagePath) ? null : imagePath;
                    connectedDevice.ImagePath = imagePathText;
                    connectedDevice.Location = location;

                    // InsertOrReplace rather than Update because the row may have just been
                    // created above.
                    await context.Connection.InsertOrReplaceAsync(connectedDevice);

                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Same fetch-or-create pattern as the image update; a newly created row has only DeviceId
        /// and DeviceName set.
        /// </summary>
        public async Task UpdateControllerNameAsync(Guid deviceId, string deviceName)
        {
            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
            {
                try
                {
                    var connectedDevice = await context.Connection.Table<ConnectedDevice>().FirstOrDefaultAsync(cd => cd.DeviceId == deviceId);
                    if (connectedDevice == null)
                        connectedDevice = new ConnectedDevice() { DeviceId = deviceId };
                    connectedDevice.DeviceName = deviceName;
                    await context.Connection.InsertOrReplaceAsync(connectedDevice);
                    
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }                                  
            }     
        }

        public async Task UpdateScheduleLastUsedDateAsync(int scheduleId, string nameOfDeviceJustPushedTo)
        {
            using (var context = await ConnectionContext<SavedSchedules>.CreateAsync())
            {
                try
                {
                    var namedSchedule = await context.Connection.Table<SavedSchedules>().FirstOrDefaultAsync(cd => cd.Id == scheduleId);
                    // Stored as Json.NET's serialized DateTime text, a quoted ISO 8601 string of
                    // local time, not as a DateTime column.
                    namedSchedule.LastUsedDate = JsonConvert.SerializeObject(DateTime.Now);
                    namedSchedule.NameOfDeviceJustPushedTo = nameOfDeviceJustPushedTo;
                    await context.Connection.InsertOrReplaceAsync(namedSchedule);

                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes only the image file; the row keeps its ImagePath value.
        /// </summary>
        public async Task DeleteControllerImageAsync(Guid deviceId)
        {
            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
                try
                {
                    var connectedDevice = await context.Connection.Table<ConnectedDevice>().FirstOrDefaultAsync(did => did.DeviceId == deviceId);

                    var controllerImagePath = connectedDevice?.ImagePath;

                    // Covers both a missing row and a row with no image.
                    if (controllerImagePath == null)
                        return; // nothing to do

                    // DeleteImage ignores file errors, so a missing or locked file does not fail
                    // this call.
                    DeleteImage(controllerImagePath);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        /// <summary>
        /// The path is stored as given; GetStationImageDataAsync later resolves it through the file
        /// service.
        /// </summary>
        public async Task SaveStationImageInfoAsync(Guid deviceId, int stationNumber, string destinationPath)
        {
            using (var context = await ConnectionContext<StationImageData>.CreateAsync())
                try
                {
                    await context.Connection.InsertOrReplaceAsync(new StationImageData()
                        {DeviceId = deviceId, StationNumber = stationNumber, ImagePath = destinationPath});
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        public async Task<StationImageData> GetStationImageDataAsync(Guid deviceId, int stationNumber)
        {
            using (var context = await ConnectionContext<StationImageData>.CreateAsync())
                try
                {
                    var stationImage = await context.Connection.Table<StationImageData>()
                        .FirstOrDefaultAsync(sid => sid.DeviceId == deviceId && sid.StationNumber == stationNumber);
                    if (stationImage == null)
                        return null;

                    // The stored value is turned into a full path only on the returned object; the
                    // row itself is not written back.
                    stationImage.ImagePath = _fileService.GetImageFilePath(stationImage.ImagePath);
                    return stationImage;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        public async Task DeleteStationImageDataAsync(Guid deviceId, int stationNumber)
        {
            using (var context = await ConnectionContext<StationImageData>.CreateAsync())
                try
                {
                    var data = await context.Connection.Table<StationImageData>()
                        .Where(sid => sid.DeviceId == deviceId && sid.StationNumber == stationNumber)
                        .FirstOrDefaultAsync();
                    var stationImagePath = data.ImagePath;

                    // The row is deleted before the file, and the file deletion cannot throw, so
                    // the row removal stands either way.
                    await context.Connection.DeleteAsync(data);

                    DeleteImage(stationImagePath);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        /// <summary>
        /// Removes everything stored for one device in four steps, each on its own connection: the
        /// controller image file, the station image rows and their files, the controller data rows,
        /// and last the device row. The device row goes last so its ImagePath can still be read in
        /// the first step. If a step throws, the later steps do not run and earlier deletions stay
        /// done.
        /// </summary>
        public async Task RemoveControllerLocalDataAsync(Guid deviceId)
        {
            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
                try
                {
                    var connectedDevice = await context.Connection.Table<ConnectedDevice>().Where(x => x.DeviceId == deviceId).FirstOrDefaultAsync();

                    var connectedDevicePicturePath = connectedDevice?.ImagePath;
                    // With a null path File.Exists returns false, so nothing is deleted for a
                    // device with no image.
                    DeleteImage(connectedDevicePicturePath);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }

            using (var context = await ConnectionContext<StationImageData>.CreateAsync())
                try
                {
                    var stationImageDatas = await context.Connection.Table<StationImageData>().Where(x => x.DeviceId == deviceId).ToArrayAsync();
                    // Paths are copied out before the rows are deleted, since they cannot be read
                    // afterwards.
                    var imageList = stationImageDatas.Select(x => x.ImagePath).ToArray();

                    await context.Connection.Table<StationImageData>().DeleteAsync(x => x.DeviceId == deviceId);

                    DeleteImages(imageList);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }

            using (var context = await ConnectionContext<ControllerData>.CreateAsync())
                try
                {
                    await context.Connection.Table<ControllerData>().DeleteAsync(x => x.DeviceId == deviceId);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }

            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
                try
                {
                    await context.Connection.Table<ConnectedDevice>().DeleteAsync(x => x.DeviceId == deviceId);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        public async Task UpdateDevicePasscodeAsync(Guid deviceId, string passcode)
        {
            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
                try
                {
                    var passcodeValue = string.IsNullOrEmpty(passcode) ? null : passcode;
                    // Builds "UPDATE ConnectedDevice SET Passcode = ? WHERE DeviceId = ?" from
                    // nameof, so the text follows renamed properties as long as table and column
                    // names equal the class and property names; an empty passcode is stored as
                    // NULL.
                    var sql = string.Format("UPDATE {0} SET {1} = ? WHERE {2} = ?", nameof(ConnectedDevice), nameof(ConnectedDevice.Passcode), nameof(ConnectedDevice.DeviceId));

                    // The Guid is passed as text to match SQLite-net's default text storage of
                    // Guid columns; when no row matches, zero rows change and no error is raised.
                    await context.Connection.ExecuteAsync(sql, passcodeValue, deviceId.ToString());
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        public async Task UpdateControllerLocationAsync(Guid deviceId, Position position)
        {
            using (var context = await ConnectionContext<ConnectedDevice>.CreateAsync())
                try
                {
                    // Builds "UPDATE ConnectedDevice SET Latitude = ?, Longitude = ? WHERE
                    // DeviceId = ?"; the arguments below are bound in that same order.
                    var sqlquery = "UPDATE ConnectedDevice " + string.Format("SET {0} = ?,", nameof(ConnectedDevice.Latitude))
                    + string.Format(" {0} = ? ", nameof(ConnectedDevice.Longitude)) + string.Format("WHERE {0} = ?", nameof(ConnectedDevice.DeviceId));
                    await context.Connection.ExecuteAsync(sqlquery, position.Latitude, position.Longitude, deviceId.ToString());
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        /// <summary>
        /// Null input gives null. AdvertisedName is filled from DeviceName because only one name is
        /// stored, and the stored integer is cast to TimeUnits without a range check.
        /// </summary>
        private static PeripheralDevice CreatePeripheralDeviceFromConnectedDevice(ConnectedDevice d)
        {
            if (d == null) return null;

            return new PeripheralDevice
            {
                DeviceId = d.DeviceId,
                DeviceName = d.DeviceName,
                AdvertisedName = d.DeviceName,
                Passcode = d.Passcode,
                ImagePath = _fileService.GetImageFilePath(d.ImagePath),
                Location = d.Location,
                BatteryChangeDate = d.BatteryChangeDate,
                BatteryReminderDuration = d.BatteryReminderDuration,
                BatteryReminderTimeUnit = (TimeUnits)d.BatteryReminderTimeUnit,
                Latitude = d.Latitude,
                Longitude = d.Longitude
            };
        }

        /// <summary>
        /// Copies every mapped field, DeviceId included; ImagePath is copied as given with no path
        /// conversion.
        /// </summary>
        private static void OverwriteProperties(ConnectedDevice connected, PeripheralDevice device)
        {
            connected.DeviceId = device.DeviceId;
            connected.DeviceName = device.DeviceName;
            connected.Passcode = device.Passcode;
            connected.ImagePath = device.ImagePath;
            connected.Location = device.Location;
            connected.BatteryChangeDate = device.BatteryChangeDate;
            connected.BatteryReminderDuration = device.BatteryReminderDuration;
            connected.BatteryReminderTimeUnit = (int)device.BatteryReminderTimeUnit;
            connected.Latitude = device.Latitude;
            connected.Longitude = device.Longitude;
        }

        /// <summary>
        /// Null input gives null; otherwise builds a fresh row through OverwriteProperties.
        /// </summary>
        private static ConnectedDevice CreateConnectedDeviceFromPeripheralDevice(PeripheralDevice d)
        {
            if (d == null) return null;

            var connected = new ConnectedDevice();
            OverwriteProperties(connected, d);

            return connected;
        }

        private void DeleteImages(IEnumerable<string> imageList)
        {
            foreach (var image in imageList)
            {
                DeleteImage(image);
            }
        }

        /// <summary>
        /// Any exception from the file check or delete is swallowed, so callers never fail because
        /// of file cleanup.
        /// </summary>
        private static void DeleteImage(string imagePath)
        {
            try
            {
                if (File.Exists(imagePath))
                    File.Delete(imagePath);
            }
            catch
            {
            }
        }
        #endregion

        #region Migrations
        public async Task InitializeAsync()
        {
            await RunMigrations();
        }

        /// <summary>
        /// Reads the highest recorded version, keeps the migration files whose prefix before the
        /// first underscore sorts after it, and runs them in ascending order. Versions compare as
        /// strings, so their prefixes need equal width: "10" sorts before "9". Example: recorded
        /// "002" and files "001_init", "002_add", "003_add_schedule" run only "003".
        /// </summary>
        private async Task RunMigrations()
        {
            using (var context = await ConnectionContext<MigrationVersion>.CreateAsync())
            {
                //get current data version
                var currentMigration = await context.Connection.Table<MigrationVersion>()
                                                .OrderByDescending(mv => mv.Version)
                                                .FirstOrDefaultAsync();

                // With no recorded version, "0" is used, so every file whose prefix sorts after
                // "0" runs.
                var latestVersion = currentMigration?.Version ?? "0";

                //get all migrations to run since the data version
                var migrationFileNames = _migrationsService.GetAllMigrationFileNames().ToArray();
                var migrationVersions = migrationFileNames.Select(fn => fn.Split('_')[0])
                                                    .Where(x => string.Compare(x, latestVersion, StringComparison.InvariantCulture) == 1)
                                                    .OrderBy(x => x)
                                                    .ToArray();

                foreach (var fileVersion in migrationVersions)
                {
                    //run migration
                    var sql = await _migrationsService.GetMigrationFromFileVersionAsync(fileVersion);

                    var fileName = migrationFileNames.FirstOrDefault(x => x.StartsWith(fileVersion));
                    // Example: "003_add_schedule" gives the description "add schedule".
                    var description = fileName?.Remove(0, fileName.IndexOf('_') + 1).Replace('_', ' ');

                    try
                    {
                        // A failing script stops the loop and rethrows; versions already recorded
                        // stay recorded, so the next run starts after the last one applied.
                        await context.Connection.ExecuteAsync(sql);

                        // save the newly applied data version
                        var newDataVersion = new MigrationVersion
                        {
                            Version = fileVersion,
                            Description = description,
                            InstalledOn = DateTime.Now
                        };

                        await context.Connection.InsertAsync(newDataVersion);
                    }
                    //handling errors
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Could not apply migration {fileName}. An error occured: {ex}");

                        throw;
                    }
                }
            }
        }
        #endregion

        #region Generic
        /// <summary>
        /// Counts sqlite_master entries of type table named after TTable's class name on a new
        /// synchronous connection to the shared path; true when there is at least one.
        /// </summary>
        public static bool CheckIfTableExists<TTable>()
        {
            var tableName = typeof(TTable).Name;
            var query = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND tbl_name = ?";
            var connection = new SQLiteConnection(_dbFilePath);
            var uu = connection.ExecuteScalar<int>(query, tableName);
            return uu > 0;
        }

        /// <summary>
        /// InsertAsync maps objectToSave by its own runtime type, so T only decides which table is
        /// created first.
        /// </summary>
        public async Task InsertDataAsync<T>(object objectToSave) where T : class, new()
        {
            using (var context = await ConnectionContext<T>.CreateAsync())
                try
                {
                    await context.Connection.InsertAsync(objectToSave);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        public async Task<T> GetDataByIdAsync<T>(int id) where T : class, new()
        {
            using (var context = await ConnectionContext<T>.CreateAsync())
            {
                // The filter is built as an expression on the Id property that SQLite-net
                // translates to SQL.
                var param = Expression.Parameter(typeof(T), "d");
                // T must have a property named Id, otherwise Expression.Property throws
                // ArgumentException; the Convert lets an int argument match Id properties of other
                // numeric types.
                var idProperty = Expression.Property(param, "Id");
                var predicate = Expression.Lambda<Func<T, bool>>(
                    Expression.Equal(idProperty, Expression.Convert(Expression.Constant(id), idProperty.Type)), param);
                var foundObj = await context.Connection.Table<T>().Where(predicate).FirstOrDefaultAsync();
                return foundObj;
            }
        }

        /// <summary>
        /// Returns the first matching row or null.
        /// </summary>
        public async Task<T> GetDataByExpression<T>(Expression<Func<T, bool>> expression) where T : class, new()
        {
            using (var context = await ConnectionContext<T>.CreateAsync())
            {
                var foundObj = await context.Connection.Table<T>().Where(expression).FirstOrDefaultAsync();
                return foundObj;
            }
        }

        public async Task<List<T>> GetData<T>() where T : class, new()
        {
            using (var context = await ConnectionContext<T>.CreateAsync())
            {
                var data = await context.Connection.Table<T>().ToListAsync();
                return data;
            }
        }

        /// <summary>
        /// Deletes every row that matches; none matching is not an error.
        /// </summary>
        public async Task DeleteDataByExpression<T>(Expression<Func<T, bool>> expression) where T : class, new()
        {
            using (var context = await ConnectionContext<T>.CreateAsync())
                try
                {
                    await context.Connection.Table<T>().DeleteAsync(expression);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        /// <summary>
        /// Deletes every row of T's table but keeps the table.
        /// </summary>
        public async Task DeleteDataAsync<T>() where T : class, new()
        {
            using (var context = await ConnectionContext<T>.CreateAsync())
                try
                {
                    await context.Connection.DeleteAllAsync<T>();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
        }

        private static object _lockObject = new object();

        public void Dispose()
        {
            // ResetPool is static, so it closes pooled async connections for the whole process,
            // not just those this instance used.
            SQLiteAsyncConnection.ResetPool();
        }
        #endregion

        public async Task<IEnumerable<NamedSchedule>> GetNamedSchedulesAsync()
        {
            using (var context = await ConnectionContext<NamedSchedule>.CreateAsync())
            {
                try
                {
                    return await context.Connection.Table<NamedSchedule>().ToListAsync();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Drops each table listed in this connection's TableMappings, then closes the connection.
        /// </summary>
        public async Task DangerDropAllTablesAsync()
        {
            var connection = new SQLiteAsyncConnection(_dbFilePath);
            foreach (var taskModelItem in connection.TableMappings)
                await connection.DropTableAsync(taskModelItem);

            await connection.CloseAsync();
        }

        /// <summary>
        /// Dispose does nothing, so the using blocks above leave connections to SQLite-net's pool
        /// until DataService.Dispose resets it. CreateAsync runs CreateTableAsync for T first,
        /// which creates the table if it is missing or adds missing columns, so each query can rely
        /// on the table existing.
        /// </summary>
        private class ConnectionContext<T> : IDisposable where T : class, new()
        {
            public SQLiteAsyncConnection Connection { get; private set; }
            public void Dispose()
            {
            }

            /// <summary>
            /// Synchronous version that also creates T's table, returning a raw connection that the
            /// caller must close.
            /// </summary>
            public static SQLiteConnection CreateSync()
            {
                var context = new SQLiteConnection(_dbFilePath);
                context.CreateTable<T>();
                return context;
            }

            public static async Task<ConnectionContext<T>> CreateAsync()
            {
                var ctt = new ConnectionContext<T> { Connection = new SQLiteAsyncConnection(_dbFilePath) };
                await ctt.Connection.CreateTableAsync<T>();
                return ctt;
            }
        }
    }
}
