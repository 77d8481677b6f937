/*
 * Exercises DataService against a temporary folder: connected devices with their passcodes,
 * controller and station images, and cached controller JSON. It also checks that removing a device
 * deletes its rows and its image files from disk.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using NodeV2.Services.Data;
using NodeV2.Services.Files;
using Xunit;

namespace NodeV2.Tests.Services
{
    /// <summary>
    /// DataService keeps its database path in a static field, so every class using it runs in this one collection.
    /// </summary>
    [Collection("Database")]
    public class DataServiceTests
    {
        private readonly TempFileService _files = new TempFileService();
        private readonly DataService _data;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own device id in the
        /// shared database.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();

        public DataServiceTests()
        {
            _data = new DataService(_files, new MockMigrationsService());
        }

        [Fact]
        public async Task ConnectedDevices_AreKeptOncePerIdWithTheirPasscode()
        {
            await _data.InitializeAsync();
            await _data.SaveConnectedDeviceAsync(new PeripheralDevice { DeviceId = _id, DeviceName = "Front" });
            // A second save with the same id replaces the first row instead of adding one, so a
            // single device named Back remains.
            await _data.SaveConnectedDeviceAsync(new PeripheralDevice { DeviceId = _id, DeviceName = "Back" });
            await _data.UpdateDevicePasscodeAsync(_id, "1234");

            Assert.Equal("Back", Assert.Single(await _data.GetPreviouslyConnectedDevicesAsync()).DeviceName);
            Assert.Equal("1234", (await _data.GetConnectedDeviceAsync(_id)).Passcode);

            // An empty passcode is stored as null rather than as an empty string.
            await _data.UpdateDevicePasscodeAsync(_id, "");
            Assert.Null((await _data.GetConnectedDeviceAsync(_id)).Passcode);

            await _data.ClearAllPreviouslyConnectedDevicesAsync();
            Assert.Empty(await _data.GetPreviouslyConnectedDevicesAsync());
        }

        [Fact]
        public async Task ImagesAndControllerData_AreKeptPerDeviceAndRemovedWithIt()
        {
            // Writes a real file under the temporary root, so the test can later check that a
            // removal deleted it from disk.
            string NewFile(string name)
            {
                var path = Path.Combine(_files.Root, name);
                File.WriteAllText(path, name);
                return path;
            }

            var photo = NewFile("controller.jpg");
            var image1 = NewFile("station1.jpg");
            var image2 = NewFile("station2.jpg");
            await _data.UpdateControllerImageLocationAsync(_id, photo, "Garden");
            await _data.SaveStationImageInfoAsync(_id, 1, image1);
            await _data.SaveStationImageInfoAsync(_id, 2, image2);
            await _data.SaveDeviceDataAsync(_id, "{}");
            // The second save overwrites the first, so only the JSON with a null Controller can be
            // read back.
            await _data.SaveDeviceDataAsync(_id, "{\"Controller\":null}");

            Assert.Equal(image1, (await _data.GetStationImageDataAsync(_id, 1)).ImagePath);
            Assert.Equal("{\"Controller\":null}", await _data.GetDeviceDataAsync(_id));

            // Deleting one station's image removes both its row and its file, and leaves station 1
            // untouched.
            await _data.DeleteStationImageDataAsync(_id, 2);
            Assert.Null(await _data.GetStationImageDataAsync(_id, 2));
            Assert.False(File.Exists(image2));

            // A single call clears the controller photo, every station image, the cached device
            // data and the connected-device row for this id.
            await _data.RemoveControllerLocalDataAsync(_id);
            Assert.False(File.Exists(photo) || File.Exists(image1));
            Assert.Null(await _data.GetStationImageDataAsync(_id, 1));
            Assert.Null(await _data.GetDeviceDataAsync(_id));
            Assert.Null(await _data.GetConnectedDeviceAsync(_id));
        }
    }
}
