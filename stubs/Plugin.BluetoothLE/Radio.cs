// Stand-in for the Bluetooth LE plugin's radio (Plugin.BluetoothLE): CrossBleAdapter.Current is this machine's
// radio. It advertises the stand-in controllers (ControllerStandIn), connects to them, carries writes to them
// and brings their notifications back, in order, on one queue per device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ControllerStandIn;

namespace Plugin.BluetoothLE
{
    public static class CrossBleAdapter
    {
        private static IAdapter _current;

        /// <summary>
        /// The radio with the controllers from the settings; NODEV2_BLE_ADAPTER is its status at start (PoweredOn).
        /// </summary>
        public static IAdapter Current
        {
            get
            {
                if (_current == null)
                {
                    var status = Environment.GetEnvironmentVariable("NODEV2_BLE_ADAPTER");
                    _current = new BleAdapter(ControllerDevice.FromSettings(),
                                              string.IsNullOrEmpty(status) ? AdapterStatus.PoweredOn : (AdapterStatus)Enum.Parse(typeof(AdapterStatus), status));
                }

                return _current;
            }
            set => _current = value;
        }
    }

    public class BleAdapter : IAdapter
    {
        private static readonly TimeSpan AdvertisingInterval = TimeSpan.FromMilliseconds(500);
        private readonly BehaviorSubject<AdapterStatus> _status;
        private readonly Subject<Unit> _stopScan = new Subject<Unit>();
        private readonly List<BleDevice> _devices;

        public BleAdapter(IEnumerable<ControllerDevice> controllers, AdapterStatus status = AdapterStatus.PoweredOn)
        {
            _status = new BehaviorSubject<AdapterStatus>(status);
            _devices = controllers.Select(c => new BleDevice(this, c)).ToList();
        }

        internal bool IsOn => _status.Value == AdapterStatus.PoweredOn;

        public IObservable<AdapterStatus> WhenStatusChanged() => _status.AsObservable();

        public bool CanControlAdapterState() => _status.Value == AdapterStatus.PoweredOn || _status.Value == AdapterStatus.PoweredOff;

        /// <summary>
        /// Takes effect at once: turning off cuts every link first, and turning on passes through
        /// TurningOn; a real radio switches over time.
        /// </summary>
        public void SetAdapterState(bool enable)
        {
            if (!enable)
            {
                _devices.ForEach(d => d.CancelConnection());
            }
            else
            {
                _status.OnNext(AdapterStatus.TurningOn);
            }

            _status.OnNext(enable ? AdapterStatus.PoweredOn : AdapterStatus.PoweredOff);
        }

        public IObservable<IScanResult> Scan(ScanConfig config)
        {
            // ScanType is ignored and a controller advertises only
            // ControllerDevice.AdvertisedService, so a filter without it finds nothing; each
            // advertising controller is reported again every 500 ms until StopScan, which ends
            // every running scan.
            return Observable.Interval(AdvertisingInterval)
                             .StartWith(0)
                             .TakeUntil(_stopScan)
                             .SelectMany(_ => _devices.Where(d => IsOn && d.Controller.IsAdvertising &&
                                                                  (config.ServiceUuids == null || config.ServiceUuids.Count == 0 || config.ServiceUuids.Contains(ControllerDevice.AdvertisedService)))
                                                      .Select(d => new ScanResult(d))
                                                      .ToList());
        }

        public void StopScan() => _stopScan.OnNext(Unit.Default);

        public IObservable<IDevice> ScanUntilDeviceFound(Guid deviceUuid)
        {
            return Scan(new ScanConfig()).Where(r => r.Device.Uuid == deviceUuid).Take(1).Select(r => r.Device);
        }
    }

    public class BleDevice : IDevice
    {
        // The stand-in controllers sit a few metres from the radio.
        private const int Rssi = -60;
        private readonly BleAdapter _adapter;
        private readonly BehaviorSubject<ConnectionStatus> _status = new BehaviorSubject<ConnectionStatus>(ConnectionStatus.Disconnected);
        private readonly EventLoopScheduler _queue = new EventLoopScheduler();
        private Dictionary<Guid, BleCharacteristic> _characteristics = new Dictionary<Guid, BleCharacteristic>();

        internal BleDevice(BleAdapter adapter, ControllerDevice controller)
        {
            _adapter = adapter;
            Controller = controller;
            controller.LinkClosed += Closed;
            controller.Notified += (service, characteristic, data) =>
            {
                if (_characteristics.TryGetValue(characteristic, out var target))
                {
                    _queue.Schedule(() => target.Receive(data));
                }
            };
        }

        public ControllerDevice Controller { get; }

        public Guid Uuid => Controller.Id;

        public string Name => Controller.Name;

        public ConnectionStatus Status => _status.Value;

        /// <summary>
        /// The config is ignored here, so AutoConnect and the priority change nothing.
        /// </summary>
        public void Connect(ConnectionConfig config)
        {
            if (Status != ConnectionStatus.Disconnected)
            {
                return;
            }

            // One characteristic instance per UUID for the whole connection.
            _characteristics = ControllerDevice.Characteristics.ToDictionary(c => c.Item2, c => new BleCharacteristic(this, c.Item1, c.Item2, c.Item3));
            _status.OnNext(ConnectionStatus.Connecting);
            _queue.Schedule(() => _status.OnNext(_adapter.IsOn && Controller.Connect() ? ConnectionStatus.Connected : ConnectionStatus.Disconnected));
        }

        public void CancelConnection()
        {
            Controller.Disconnect();
            Closed();
        }

        private void Closed()
        {
            lock (_status)
            {
                if (Status == ConnectionStatus.Disconnected)
                {
                    return;
                }

                foreach (var characteristic in _characteristics.Values)
                {
                    characteristic.IsNotifying = false;
                }

                _status.OnNext(ConnectionStatus.Disconnected);
            }
        }

        public bool IsConnected() => Status == ConnectionStatus.Connected;

        public IObservable<ConnectionStatus> WhenStatusChanged() => _status.AsObservable();

        public IObservable<IDevice> WhenDisconnected() => _status.Where(s => s == ConnectionStatus.Disconnected).Select(_ => (IDevice)this);

        /// <summary>
        /// Never emits here, where a real link reports each MTU the two sides agree on.
        /// </summary>
        public IObservable<int> WhenMtuChanged() => Observable.Never<int>();

        /// <summary>
        /// The fixed -60 at each tick while connected, in place of a measured signal strength.
        /// </summary>
        public IObservable<int> ReadRssiContinuously(TimeSpan interval) => Observable.Interval(interval).Where(_ => IsConnected()).Select(_ => Rssi);

        public IObservable<IGattCharacteristic> GetCharacteristicsForService(Guid serviceUuid)
        {
            return Observable.Defer(() => _characteristics.Values.Where(c => c.Service == serviceUuid && IsConnected()).ToObservable());
        }

        public IObservable<IGattCharacteristic> GetKnownCharacteristics(Guid serviceUuid, params Guid[] characteristicIds)
        {
            return GetCharacteristicsForService(serviceUuid).Where(c => characteristicIds.Contains(c.Uuid));
        }

        internal IObservable<CharacteristicGattResult> Write(BleCharacteristic characteristic, byte[] value)
        {
            return Observable.Defer(() =>
            {
                if (!IsConnected())
                {
                    return Observable.Throw<CharacteristicGattResult>(new InvalidOperationException("Not connected"));
                }

                Controller.Write(characteristic.Service, characteristic.Uuid, value);
                return Observable.Return(new CharacteristicGattResult(characteristic, value));
            });
        }
    }

    public class BleCharacteristic : IGattCharacteristic
    {
        private readonly BleDevice _device;
        private readonly CharacteristicUse _use;
        private readonly Subject<CharacteristicGattResult> _notifications = new Subject<CharacteristicGattResult>();

        internal BleCharacteristic(BleDevice device, Guid service, Guid uuid, CharacteristicUse use)
        {
            _device = device;
            Service = service;
            Uuid = uuid;
            _use = use;
        }

        public Guid Service { get; }

        public Guid Uuid { get; }

        public bool IsNotifying { get; internal set; }

        public bool CanWriteWithResponse() => (_use & CharacteristicUse.Write) != 0;

        public bool CanNotify() => (_use & CharacteristicUse.Notify) != 0;

        public bool CanIndicate() => (_use & CharacteristicUse.Indicate) != 0;

        /// <summary>
        /// The argument is ignored and only the flag is set, on subscribe, where a real stack
        /// writes the characteristic's descriptor to the controller first.
        /// </summary>
        public IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationIfAvailable) => SetNotifying(true);

        public IObservable<CharacteristicGattResult> DisableNotifications() => SetNotifying(false);

        public IObservable<CharacteristicGattResult> WhenNotificationReceived() => _notifications.AsObservable();

        public IObservable<CharacteristicGattResult> Write(byte[] value) => _device.Write(this, value);

        /// <summary>
        /// The same path as Write; no unacknowledged write is made.
        /// </summary>
        public IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value) => _device.Write(this, value);

        internal void Receive(byte[] data)
        {
            if (IsNotifying)
            {
                _notifications.OnNext(new CharacteristicGattResult(this, data));
            }
        }

        private IObservable<CharacteristicGattResult> SetNotifying(bool notifying)
        {
            return Observable.Defer(() =>
            {
                IsNotifying = notifying;
                return Observable.Return(new CharacteristicGattResult(this, null));
            });
        }
    }

    internal class ScanResult : IScanResult, IAdvertisementData
    {
        public ScanResult(IDevice device)
        {
            Device = device;
            LocalName = device.Name;
        }

        public IDevice Device { get; }

        public IAdvertisementData AdvertisementData => this;

        public string LocalName { get; }
    }
}
