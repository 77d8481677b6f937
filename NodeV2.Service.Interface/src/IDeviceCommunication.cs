/*
 * Contract for talking to one connected controller. It sends read and status commands, logs in and
 * changes the PIN, uploads firmware, downloads logs and the last run, and reconnects or
 * disconnects. Upload and log-download progress arrive through TransferProgress events, and
 * UnintendedDisconnect reports a link loss that was not requested.
 */
namespace NodeV2.Service.Interface
{
    using System.Threading.Tasks;
    using System;

    public interface IDeviceCommunication
    {
        void Initialize(System.Threading.CancellationToken cancelToken);

        Task DisconnectAsync();

        Task<Connection> ReconnectAsync();

        int Rssi { get; }

        BleConnectionState State { get; }

        event Action UnintendedDisconnect;

        /// <summary>
        /// Returns the reply as a raw string, leaving parsing to the caller.
        /// </summary>
        Task<string> ReadCommandAsync(object command, System.Threading.CancellationToken token);

        Task SendStatusCommandAsync(object command, System.Threading.CancellationToken token);

        Task UpdateFirmwareAsync(Guid service, byte[] firmwareFile, System.Threading.CancellationToken token);

        Task UpdateBluetoothFirmwareAsync(byte[] firmwareFile, System.Threading.CancellationToken token);

        event Action<TransferProgress> UploadFirmwareProgress;

        Task<Logs> DownloadLogsAsync(System.Threading.CancellationToken token);

        event Action<TransferProgress> DownloadLogProgress;
        
        Task<bool> LoginUsingPinAsync(string pin, System.Threading.CancellationToken token);

        Task ChangePinAsync(string pin, System.Threading.CancellationToken token);

        void Cleanup();

        Task<LastRun> ReadLastRunAsync(System.Threading.CancellationToken token);
    }
}
