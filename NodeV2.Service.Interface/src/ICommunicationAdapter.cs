/*
 * Contract for the platform Bluetooth adapter, which can be initialized, report and switch its
 * enabled state, scan for advertising peripherals and open connections. Found peripherals are
 * handed to a callback, and a token stops the scan.
 */
namespace NodeV2.Service.Interface
{
    using System;
    using System.Threading.Tasks;

    public interface ICommunicationAdapter
    {
        Task InitializeAsync();

        int ScanTimeInSeconds { get; }

        Task ScanForBroadcastsAsync(Action<PeripheralDevice> action, System.Threading.CancellationToken token);

        Task<Connection> ConnectToDeviceAsync(PeripheralDevice peripheral, TimeSpan fromSeconds);

        Task<Connection> FindAndConnectToDeviceAsync(IDeviceCommunication deviceCommunication, TimeSpan connectTimeout);

        EnabledDisabledState? CurrentState { get; }

        Task EnableAdapterAsync();
        
        Task DisableAdapterAsync();
    }
}
