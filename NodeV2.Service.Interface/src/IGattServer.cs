using System;
using System.Threading.Tasks;

namespace NodeV2.Service.Interface
{
    /// <summary>
    /// This sets the common interface for the fringe bluetooth service that deals with Gatt server side operations
    /// </summary>
    public interface IGattServer
    {
        /// <summary>
        /// Connection state is settable, so callers as well as the implementation can change it.
        /// </summary>
        BleConnectionState State { get; set; }
        /// <summary>
        /// Raised only for disconnects the app did not request through DisconnectAsync.
        /// </summary>
        event Action UnintendedDisconnect;
        Task DisconnectAsync();
        int Rssi { get; }

        void InitializeCharacteristics(System.Threading.CancellationToken cancellationToken);
        void InitializeAdditionalService(Guid serviceGuid);
        Task WriteCharacteristicValueAsync(Guid serviceGuid, Guid characteristicGuid, byte[] data);
        void NotifyCharacteristicValue(Guid serviceGuid, Guid characteristicGuid,
            System.Threading.CancellationToken cancelToken, Action<Guid, byte[]> onNotify);
    }
}
