// Stand-in for the Bluetooth LE plugin's abstractions (Plugin.BluetoothLE): only the types and members
// the app's link code (001) and MainActivity use.
using System;
using System.Collections.Generic;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus
    {
        Unknown,
        Resetting,
        Unsupported,
        Unauthorized,
        PoweredOff,
        PoweredOn,
        TurningOn
    }

    public enum ConnectionStatus
    {
        Disconnected = 0,
        Connected = 2,
        Connecting = 3
    }

    public enum ConnectionPriority
    {
        Normal,
        High
    }

    public enum BleScanType
    {
        Balanced
    }

    public class ScanConfig
    {
        public List<Guid> ServiceUuids { get; set; } = new List<Guid>();
        public BleScanType ScanType { get; set; }
    }

    public class ConnectionConfig
    {
        public bool AutoConnect { get; set; }
        public ConnectionPriority AndroidConnectionPriority { get; set; }
    }

    public interface IAdvertisementData
    {
        string LocalName { get; }
    }

    public interface IScanResult
    {
        IDevice Device { get; }
        IAdvertisementData AdvertisementData { get; }
    }

    public class CharacteristicGattResult
    {
        public CharacteristicGattResult(IGattCharacteristic characteristic, byte[] data)
        {
            Characteristic = characteristic;
            Data = data;
        }

        public IGattCharacteristic Characteristic { get; }
        public byte[] Data { get; }
    }

    public interface IAdapter
    {
        /// <summary>
        /// Gives the current status on subscribe, then every change.
        /// </summary>
        IObservable<AdapterStatus> WhenStatusChanged();
        bool CanControlAdapterState();
        void SetAdapterState(bool enable);
        IObservable<IScanResult> Scan(ScanConfig config);
        void StopScan();
        IObservable<IDevice> ScanUntilDeviceFound(Guid deviceUuid);
    }

    public interface IDevice
    {
        Guid Uuid { get; }
        string Name { get; }
        ConnectionStatus Status { get; }
        void Connect(ConnectionConfig config);
        void CancelConnection();
        bool IsConnected();

        /// <summary>
        /// Gives the current status on subscribe, then every change.
        /// </summary>
        IObservable<ConnectionStatus> WhenStatusChanged();
        IObservable<IDevice> WhenDisconnected();
        IObservable<int> WhenMtuChanged();
        IObservable<int> ReadRssiContinuously(TimeSpan interval);
        IObservable<IGattCharacteristic> GetCharacteristicsForService(Guid serviceUuid);
        IObservable<IGattCharacteristic> GetKnownCharacteristics(Guid serviceUuid, params Guid[] characteristicIds);
    }

    public interface IGattCharacteristic
    {
        Guid Uuid { get; }
        bool IsNotifying { get; }
        bool CanWriteWithResponse();
        bool CanNotify();
        bool CanIndicate();

        /// <summary>
        /// IsNotifying is true by the time the result is given.
        /// </summary>
        IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationIfAvailable);
        IObservable<CharacteristicGattResult> DisableNotifications();
        IObservable<CharacteristicGattResult> WhenNotificationReceived();
        IObservable<CharacteristicGattResult> Write(byte[] value);
        IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value);
    }
}
