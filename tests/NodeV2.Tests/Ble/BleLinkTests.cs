using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ControllerStandIn;
using Newtonsoft.Json;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Services.AcrReactiveBle;
using NodeV2.Services.BLE;
using Plugin.BluetoothLE;
using Xunit;

namespace NodeV2.Tests.Ble
{
    /// <summary>
    /// The app's link (adapter, gatt server, BleDeviceCommunication) against the stand-in radio and controllers.
    /// One class: BleDeviceCommunication keeps its command semaphore in a static field.
    /// </summary>
    public class BleLinkTests
    {
        /// <summary>
        /// One 30-second budget counted from construction of the test instance, shared by every
        /// command the test sends rather than given afresh to each call.
        /// </summary>
        private readonly CancellationToken _timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;
        /// <summary>
        /// The third argument is the station count (ReadAll expects 2 for Back Yard) and the fourth
        /// the PIN; Login_ChecksThePin logs in to the PIN-0 controller with the string "0".
        /// </summary>
        private readonly ControllerDevice _locked = new ControllerDevice(1, "Front Yard", 4, 1234);
        private readonly ControllerDevice _open = new ControllerDevice(2, "Back Yard", 2, 0);
        private readonly AcrReactiveBleCommunicationAdapter _adapter;

        public BleLinkTests()
        {
            _adapter = new AcrReactiveBleCommunicationAdapter(new BleAdapter(new[] { _locked, _open }), new TraceLog());
        }

        /// <summary>
        /// Returns the first broadcast whose DeviceId equals the controller's Id; the callback
        /// cancels the scan at once, otherwise the 5-second token ends it and the result stays
        /// null.
        /// </summary>
        private async Task<PeripheralDevice> FindAsync(ControllerDevice controller)
        {
            PeripheralDevice found = null;
            var scan = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            await _adapter.ScanForBroadcastsAsync(p =>
            {
                if (p.DeviceId == controller.Id)
                {
                    found = p;
                    scan.Cancel();
                }
            }, scan.Token);
            return found;
        }

        private async Task<BleDeviceCommunication> ConnectAsync(ControllerDevice controller)
        {
            // A failed connection fails the test here; the cast to the concrete type throws if the
            // adapter hands back another IDeviceCommunication.
            var connection = await _adapter.ConnectToDeviceAsync(await FindAsync(controller), TimeSpan.FromSeconds(15));
            Assert.True(connection.IsSuccessful);
            return (BleDeviceCommunication)connection.DeviceCommunication;
        }

        private async Task<T> ReadAsync<T>(IDeviceCommunication link, object command)
        {
            return JsonConvert.DeserializeObject<T>(await link.ReadCommandAsync(command, _timeout));
        }

        [Fact]
        public async Task Scan_FindsTheAdvertisedControllersByName()
        {
            Assert.Equal("Front Yard", (await FindAsync(_locked)).AdvertisedName);
            Assert.Equal("Back Yard", (await FindAsync(_open)).AdvertisedName);
        }

        [Theory]
        [InlineData(true, "1234", true)]
        [InlineData(true, "4321", false)]
        [InlineData(false, "0", true)]
        public async Task Login_ChecksThePin(bool locked, string pin, bool accepted)
        {
            var link = await ConnectAsync(locked ? _locked : _open);
            Assert.Equal(accepted, await link.LoginUsingPinAsync(pin, _timeout));
        }

        [Fact]
        public async Task ChangePin_ThenOnlyTheNewPinLogsIn()
        {
            var link = await ConnectAsync(_open);
            await link.ChangePinAsync("2468", _timeout);
            // After the change the old PIN "0" is refused on the same link and only "2468" is
            // accepted.
            Assert.False(await link.LoginUsingPinAsync("0", _timeout));
            Assert.True(await link.LoginUsingPinAsync("2468", _timeout));
        }

        [Fact]
        public async Task ReadAll_AndSection_ThenWritesAnsweredWithStatus()
        {
            var link = await ConnectAsync(_open);
            var all = await ReadAsync<CommandModel>(link, Commands.ReadAll);
            Assert.Equal("Back Yard", all.Controller.Name);
            Assert.Equal(2, all.Controller.StationCount);
            Assert.NotNull(all.Station_2);

            // The write is checked by reading the controller section back and finding StationDelay
            // 30.
            await link.SendStatusCommandAsync(Commands.DelayBetweenStations(30), _timeout);
            Assert.Equal(30, (await ReadAsync<ControllerWrapper>(link, Commands.ReadController)).Controller.StationDelay);

            // Back Yard has two stations, so a manual run of station 3 gets a non-zero status;
            // xUnit's ThrowsAsync needs the exact type Exception, not a subclass.
            var refused = await Assert.ThrowsAsync<Exception>(() => link.SendStatusCommandAsync(Commands.ManualStation(3, 60), _timeout));
            Assert.Equal("Non zero status result", refused.Message);
        }

        [Fact]
        public async Task FirmwareUpload_ReportsProgressAndGetsTheFlashAck()
        {
            var link = await ConnectAsync(_locked);
            // 1000 bytes, each i * 7 cut to a byte, e.g. i = 40 gives 280, stored as 24.
            var image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            var progress = new List<long>();
            link.UploadFirmwareProgress += p => progress.Add(p.TransferredBytes);

            await link.UpdateFirmwareAsync(BleGuids.ControllerFirmwareService, image, _timeout);

            // Seven progress reports, the last at the full 1000 bytes; the count depends on how
            // the upload splits the image.
            Assert.Equal(7, progress.Count);
            Assert.Equal(1000, progress.Last());
            Assert.Equal(image, _locked.Firmware[BleGuids.ControllerFirmwareService]);
        }

        [Fact]
        public async Task UnintendedDisconnect_OnlyWhenTheControllerDropsTheLink()
        {
            // TrySetResult lets the event fire more than once without throwing.
            var dropped = new TaskCompletionSource<bool>();
            var link = await ConnectAsync(_open);
            link.UnintendedDisconnect += () => dropped.TrySetResult(true);
            await link.DisconnectAsync();
            // A disconnect the app asks for must not raise UnintendedDisconnect.
            Assert.False(dropped.Task.IsCompleted);

            // A new link; the handler above stays on the old one.
            link = await ConnectAsync(_open);
            link.UnintendedDisconnect += () => dropped.TrySetResult(true);
            _open.Disconnect();
            // WhenAny returns the dropped task only if the event fires within the 5-second delay.
            Assert.Same(dropped.Task, await Task.WhenAny(dropped.Task, Task.Delay(5000)));
        }

        [Fact]
        public async Task Reconnect_ById_AfterRename()
        {
            var link = await ConnectAsync(_open);
            await link.SendStatusCommandAsync(Commands.ControllerName("Patio"), _timeout);
            await link.DisconnectAsync();
            // The name written over the link is what the controller advertises once the link is
            // down.
            Assert.Equal("Patio", (await FindAsync(_open)).AdvertisedName);

            // Reconnects on the disconnected link and yields a new connection whose
            // DeviceCommunication answers reads.
            var connection = await link.ReconnectAsync();

            Assert.True(connection.IsSuccessful);
            Assert.Equal(_open.Id, connection.Device.DeviceId);
            Assert.Equal("Patio", (await ReadAsync<ControllerWrapper>(connection.DeviceCommunication, Commands.ReadController)).Controller.Name);
        }
    }
}
