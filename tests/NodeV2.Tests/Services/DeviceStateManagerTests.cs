/*
 * Tests DeviceStateManager against the mock controller. A full read fills Current and the cached
 * JSON, a partial read swaps only one section, and an update patches both Current and the cache. A
 * reply carrying only a status is rejected when it answers a read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Services.Data;
using NodeV2.Services.Files;
using Xunit;

namespace NodeV2.Tests.Services
{
    [Collection("Database")]
    public class DeviceStateManagerTests
    {
        private readonly DataService _data = new DataService(new TempFileService(), new MockMigrationsService());

        [Fact]
        public async Task ReadAll_FillsCurrentAndTheCache_ReadPart_ReplacesOneSection()
        {
            // The helper returns a manager that has already read everything, so the controller
            // name is present both in Current and in the stored JSON.
            var manager = await MockController.ConnectAsync(_data);
            Assert.Equal("NODE 0001", manager.Current.Controller.Name);
            Assert.Contains("NODE 0001", await _data.GetDeviceDataAsync(MockController.Id));

            var sensor = manager.Current.Sensor;
            // The rename goes straight over the link and bypasses the manager, so Current stays
            // stale until the partial read below.
            await manager.Connection.DeviceCommunication.SendStatusCommandAsync(Commands.ControllerName("Renamed"), CancellationToken.None);
            await manager.ReadPartAsync<ControllerWrapper>(Commands.ReadController);

            Assert.Equal("Renamed", manager.Current.Controller.Name);
            // The same Sensor instance survives, which shows that only the controller section was
            // replaced.
            Assert.Same(sensor, manager.Current.Sensor);
        }

        [Fact]
        public async Task Update_PatchesCurrentAndTheCache_WithoutAConnectionNothing()
        {
            var manager = await MockController.ConnectAsync(_data);
            await manager.UpdateAsync(Commands.ControllerName("Back yard"));

            Assert.Equal("Back yard", manager.Current.Controller.Name);
            // The version is unchanged, so the update changes only the fields the command carries.
            Assert.Equal("1.02", manager.Current.Controller.Version);
            Assert.Equal("Back yard", JsonConvert.DeserializeObject<CommandModel>(await _data.GetDeviceDataAsync(MockController.Id)).Controller.Name);

            // This manager has no Connection, so its update leaves the stored JSON as the previous
            // test step wrote it.
            var unconnected = new DeviceStateManager(_data, new TraceLog());
            await unconnected.UpdateAsync(Commands.ControllerName("Nobody"));
            Assert.Contains("Back yard", await _data.GetDeviceDataAsync(MockController.Id));
        }

        [Fact]
        public async Task AStatusReplyToARead_Throws()
        {
            // The fake answers every call with a status-only JSON. ReadAllAsync expects a result,
            // so it throws with this exact message.
            var link = Fake<IDeviceCommunication>.Of((method, args) => Task.FromResult("{ \"Status\":0 }"));
            var manager = new DeviceStateManager(_data, new TraceLog()) { Connection = new Connection { DeviceCommunication = link } };

            var error = await Assert.ThrowsAsync<Exception>(() => manager.ReadAllAsync());
            Assert.Equal("Read returned Status instead of result", error.Message);
        }
    }
}
