/*
 * Stands in for the Bluetooth adapter with a fixed list of twenty generated devices. Scanning
 * reports them one by one, and connecting always succeeds with a MockDeviceCommunication attached.
 * Enabling, disabling and initializing complete at once without doing anything.
 */
using NodeV2.Service.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NodeV2.Services.Mock
{
    public class MockCommunicationAdapter : ICommunicationAdapter
    {
        private readonly List<PeripheralDevice> _devices;

        public MockCommunicationAdapter()
        {
            CurrentState = EnabledDisabledState.Enabled;
            _devices = GetMockDevices(20);
        }
        public int ScanTimeInSeconds => 3;
        public EnabledDisabledState? CurrentState { get; set; }

        /// <summary>
        /// Builds devices numbered from 1 up to numberOfDevices, so number 7 gets an id ending in
        /// 000000000007 and the name "NODE 0007". The ids are unique, which the SingleOrDefault in
        /// ConnectToDeviceAsync relies on.
        /// </summary>
        internal static List<PeripheralDevice> GetMockDevices(int numberOfDevices = 4)
        {
            var deviceList = new List<PeripheralDevice>();
            for (int countDevices = 1; countDevices < numberOfDevices + 1; countDevices++)
            {
                string guid = string.Format("00000000-0000-0000-0000-000000000{0:D3}", countDevices);
                deviceList.Add(new()
                {
                    AdvertisedName = $"NODE 0{countDevices:D3}",
                    DeviceName = $"NODE 0{countDevices:D3}",
                    DeviceId = Guid.Parse(guid)
                });
            }
            return deviceList;
        }

        /// <summary>
        /// Reports each device and then waits 500 ms. A cancelled token is traced rather than
        /// thrown, so the loop still delivers the remaining devices, just without the pause.
        /// </summary>
        public async Task ScanForBroadcastsAsync(Action<PeripheralDevice> action, CancellationToken token)
        {
            foreach (var device in _devices)
            {
                action(device);
                try
                {
                    await Task.Delay(500, token);
                }
                catch (TaskCanceledException ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// The returned Device is the matching list entry, or null for an unknown id, while the
        /// communication keeps the caller's peripheral.
        /// </summary>
        public Task<Connection> ConnectToDeviceAsync(PeripheralDevice peripheral, TimeSpan fromSeconds)
        {
            var device = _devices.SingleOrDefault(x => x.DeviceId == peripheral.DeviceId);
            return Task.FromResult(new Connection
            {
                Device = device,
                IsSuccessful = true,
                DeviceCommunication = new MockDeviceCommunication { Peripheral = peripheral }
            });
        }

        /// <summary>
        /// Expects a MockDeviceCommunication; the new connection takes its peripheral as the device
        /// but gets a fresh communication object without one.
        /// </summary>
        public Task<Connection> FindAndConnectToDeviceAsync(IDeviceCommunication deviceCommunication, TimeSpan connectTimeout)
        {
            var mock = deviceCommunication as MockDeviceCommunication;
            return Task.FromResult(new Connection
            {
                Device = mock.Peripheral,
                IsSuccessful = true,
                DeviceCommunication = new MockDeviceCommunication()
            });
        }

        public Task EnableAdapterAsync() => Task.FromResult(0);
        public Task DisableAdapterAsync() => Task.FromResult(0);
        public Task InitializeAsync() => Task.FromResult(0);
    }
}
