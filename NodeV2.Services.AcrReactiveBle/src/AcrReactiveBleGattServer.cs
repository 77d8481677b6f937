/*
 * Wraps one Bluetooth LE device from Plugin.BluetoothLE as an IGattServer that discovers
 * characteristics, subscribes to their notifications and writes to them. InitializeCharacteristics
 * starts the MTU, RSSI and connection-status subscriptions and begins discovering the pin and
 * message request characteristics; InitializeAdditionalService does the same for the firmware
 * services. Found characteristics go into _characteristics, and a per-service ManualResetEventSlim
 * in _canWrite is set when one arrives or when the discovery token is cancelled.
 * NotifyCharacteristicValue sets a per-characteristic event once its notification subscription is
 * stored. WriteCharacteristicValueAsync waits on both kinds of event, so discovery and
 * notification setup must be started before writing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using NodeV2.Services.BLE;
using Plugin.BluetoothLE;

namespace NodeV2.Services.AcrReactiveBle
{
    public class AcrReactiveBleGattServer : IGattServer
    {
        /// <summary>
        /// The wrapped peripheral; every member dereferences it, and CheckDevice only traces when
        /// it is null without stopping the caller.
        /// </summary>
        private readonly IDevice _device;
        private IDisposable _rssiSubscription;
        private IDisposable _connectionStatusSubscription;
        private IDisposable _mtuSubscription;
        /// <summary>
        /// Static, so it is shared by all instances; it is read once when InitializeCharacteristics
        /// starts the RSSI poll, so a later change does not affect a poll already running.
        /// </summary>
        internal static TimeSpan RssiPollInterval = TimeSpan.FromSeconds(10);
        
        /// <summary>
        /// Keyed by service guid in GetKnownCharacteristic; WriteCharacteristicValueAsync blocks on
        /// the entry for the service it writes to until discovery finishes or is cancelled.
        /// </summary>
        private ConcurrentDictionary<Guid, ManualResetEventSlim> _canWrite;
        /// <summary>
        /// Set when EnableNotifications reports IsNotifying; NotifyCharacteristicValue waits on it
        /// before it subscribes to received values.
        /// </summary>
        private ConcurrentDictionary<Guid, ManualResetEventSlim> _enabledForNotifications;
        /// <summary>
        /// Set when a notification subscription has been stored, or when the setup token is
        /// cancelled; writers await the entry for their paired response characteristic.
        /// </summary>
        private ConcurrentDictionary<Guid, ManualResetEventSlim> _subscribedForNotifications;
        /// <summary>
        /// Keyed by characteristic guid; TryAdd keeps the first object seen for a guid and ignores
        /// later ones.
        /// </summary>
        private ConcurrentDictionary<Guid, IGattCharacteristic> _characteristics;
        
        // these are supposed to be keyed by characteristic guid
        private ConcurrentDictionary<Guid, IDisposable> _subscriptions;
        /// <summary>
        /// The presence of an entry here is what WriteCharacteristicValueAsync checks to confirm
        /// that the response channel is live.
        /// </summary>
        private ConcurrentDictionary<Guid, IDisposable> _notificationSubscriptions;

        /// <summary>
        /// Maps a characteristic to the one whose notifications carry its reply; request and
        /// response are paired in both directions.
        /// </summary>
        private ConcurrentDictionary<Guid, Guid> _sendReceiveChannels;

        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw a
        /// NullReferenceException.
        /// </summary>
        public event Action UnintendedDisconnect = () => { };
        private bool _isDisconnecting;
        /// <summary>
        /// Last status seen by the status handler; it starts at the enum's default value, so a
        /// first notification equal to that default is treated as no change.
        /// </summary>
        private ConnectionStatus _connectionStatus;

        public AcrReactiveBleGattServer(IDevice device, ITraceLog traceLog)
        {
            _device = device;
            TraceLog = traceLog;
            // CheckDevice runs both here and at the end of the constructor; each call only writes
            // a trace error when the device is null.
            CheckDevice();
            Trace.WriteLine($"AcrReactiveBleGattServer ({GetHashCode()})");
            _canWrite = new ConcurrentDictionary<Guid, ManualResetEventSlim>();
            _enabledForNotifications = new ConcurrentDictionary<Guid, ManualResetEventSlim>();
            _subscribedForNotifications = new ConcurrentDictionary<Guid, ManualResetEventSlim>();
            _characteristics = new ConcurrentDictionary<Guid, IGattCharacteristic>();
            _subscriptions = new ConcurrentDictionary<Guid, IDisposable>();
            _notificationSubscriptions = new ConcurrentDictionary<Guid, IDisposable>();
            // Example: a write to MessageRequestCharacteristic looks up
            // MessageResponseCharacteristic, so it waits until notifications on the response are
            // subscribed; the pin characteristic maps to itself and waits on its own subscription.
            _sendReceiveChannels = new ConcurrentDictionary<Guid, Guid>
            {
                [BleGuids.MessageRequestCharacteristic] = BleGuids.MessageResponseCharacteristic,
                [BleGuids.MessageResponseCharacteristic] = BleGuids.MessageRequestCharacteristic,
                [BleGuids.ControllerFirmwareRequestCharacteristic] = BleGuids.ControllerFirmwareResponseCharacteristic,
                [BleGuids.ControllerFirmwareResponseCharacteristic] = BleGuids.ControllerFirmwareRequestCharacteristic,
                [BleGuids.BootloaderFirmwareRequestCharacteristic] = BleGuids.BootloaderFirmwareResponseCharacteristic,
                [BleGuids.BootloaderFirmwareResponseCharacteristic] = BleGuids.BootloaderFirmwareRequestCharacteristic,
                [BleGuids.PinServiceCharacteristic] = BleGuids.PinServiceCharacteristic
            };
            CheckDevice();
        }

        private void CheckDevice()
        {
            if (_device == null)
            {
                Trace.TraceError("AcrReactiveBleGattServer _device is NULL");
            }
        }

        /// <summary>
        /// Returns without waiting for discovery; the discovery results arrive later through the
        /// subscriptions that are started here.
        /// </summary>
        public void InitializeCharacteristics(CancellationToken cancellationToken)
        {
            CheckDevice();
            // The MTU value is only traced; the subscription is kept so that DisconnectAsync can
            // dispose it.
            _mtuSubscription = _device.WhenMtuChanged().Subscribe(x => { Trace.WriteLine($"MTU {x}"); });

            // Rssi is overwritten on each poll until DisconnectAsync disposes this subscription.
            _rssiSubscription = _device.ReadRssiContinuously(RssiPollInterval)
                                       .Subscribe(rssi =>
                                       {
                                           Rssi = rssi;
                                       });

            // Rx sees this async lambda as an async void handler, so the try/catch around
            // DisconnectAsync below is what keeps a failed cleanup from escaping as an unobserved
            // exception.
            _connectionStatusSubscription = _device.WhenStatusChanged()
                                                     .Subscribe(async connectionStatus =>
                                                     {
                                                         Trace.WriteLine(
                                                             $"AcrReactiveBleGattServer WhenStatusChanged new status = {connectionStatus}");
                                                         // Only real transitions are acted on; a repeated
                                                         // status is traced and then ignored.
                                                         if (connectionStatus != _connectionStatus)
                                                         {
                                                             Trace.WriteLine(
                                                                 $"AcrReactiveBleGattServer WhenStatusChanged changed from {_connectionStatus} to {connectionStatus}");
                                                             _connectionStatus = connectionStatus;
                                                             if (connectionStatus == ConnectionStatus.Disconnected)
                                                             {
                                                                 Trace.WriteLine(
                                                                     $"AcrReactiveBleGattServer Disconnected {IsDisconnecting}");
                                                                 // IsDisconnecting is true while DisconnectAsync runs
                                                                 // or after the State setter is given Disconnecting,
                                                                 // so a requested disconnect raises no event.
                                                                 // DisconnectAsync also disposes this subscription
                                                                 // first.
                                                                 if (!IsDisconnecting)
                                                                 {
                                                                     UnintendedDisconnect();
                                                                     try
                                                                     {
                                                                         await DisconnectAsync();
                                                                     }
                                                                     catch (Exception ex)
                                                                     {
                                                                         Trace.WriteLine(
                                                                             $"AcrReactiveBleGattServer WhenStatusChanged cleanup failed {ex}");
                                                                     }
                                                                 }
                                                             }
                                                         }
                                                     });

            // Both characteristics use the caller's token; cancelling it releases the waiting
            // writers even if a characteristic was never found.
            GetKnownCharacteristic(BleGuids.PinService, "PinServiceCharacteristic",
                                   BleGuids.PinServiceCharacteristic, cancellationToken);

            GetKnownCharacteristic(BleGuids.MessageService, "MessageRequestCharacteristic",
                                   BleGuids.MessageRequestCharacteristic, cancellationToken);
        }
        
        public void InitializeAdditionalService(Guid serviceGuid)
        {
            // Each call gets its own 15-second timeout; if no characteristic is found within that
            // time, the service's _canWrite event is still set when the timeout fires.
            var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));

            // A guid that matches none of these branches registers nothing, and later writes to
            // that service find no _canWrite entry.
            if (serviceGuid == BleGuids.ControllerFirmwareService)
            {
                GetKnownCharacteristic(BleGuids.ControllerFirmwareService, "ControllerFirmwareRequestCharacteristic",
                                       BleGuids.ControllerFirmwareRequestCharacteristic, timeout.Token);
            }

            if (serviceGuid == BleGuids.BootloaderFirmwareService)
            {
                GetKnownCharacteristic(BleGuids.BootloaderFirmwareService, "BootloaderFirmwareRequestCharacteristic",
                                       BleGuids.BootloaderFirmwareRequestCharacteristic, timeout.Token);
            }
            
            if (serviceGuid == BleGuids.BluetoothOtaFirmwareService)
            {
                // Both OTA characteristics share the service's single _canWrite event, which is
                // set by whichever of the two is found first.
                GetKnownCharacteristic(BleGuids.BluetoothOtaFirmwareService, "BluetoothOtaControlCharacteristic",
                    BleGuids.BluetoothOtaControlCharacteristic, timeout.Token);
                GetKnownCharacteristic(BleGuids.BluetoothOtaFirmwareService, "BluetoothOtaDataCharacteristic",
                    BleGuids.BluetoothOtaDataCharacteristic, timeout.Token);
            }
        }
        
        /// <summary>
        /// Item2 is used both as the _canWrite key and as the service passed to
        /// GetCharacteristicsForService; each characteristic returned is stored under its own Uuid,
        /// and every arrival sets the same event.
        /// </summary>
        private void GetKnownCharacteristics(Tuple<string, Guid>[] serviceGuids)
        {
            foreach (var serviceGuid in serviceGuids)
            {
                _canWrite.TryAdd(serviceGuid.Item2, new ManualResetEventSlim());
                Trace.WriteLine($"AcrReactiveBleGattServer GetKnownCharacteristic {serviceGuid.Item1}");
                CheckDevice();
                _device.GetCharacteristicsForService(serviceGuid.Item2)
                         .Subscribe(characteristic =>
                         {
                             Trace.WriteLine(
                                 $"AcrReactiveBleGattServer {serviceGuid.Item1} GOT KnownCharacteristic {characteristic.Uuid}");
                             _characteristics.TryAdd(characteristic.Uuid, characteristic);
                             _canWrite[serviceGuid.Item2].Set();
                         });
            }
        }

        /// <summary>
        /// GetOrAdd keys the event by service, so repeated calls for the same service share one
        /// event, and once set it stays set. The characteristic is stored under
        /// requestCharacteristic rather than its reported Uuid.
        /// </summary>
        private void GetKnownCharacteristic(Guid service, string name, Guid requestCharacteristic,
                                            CancellationToken cancellationToken)
        {
            var sendReceiveMre = _canWrite.GetOrAdd(service, new ManualResetEventSlim());
            // Cancellation sets the event even when nothing was found, so a waiting writer wakes
            // up and WriteCharacteristicValueAsync then throws its TimeoutException.
            cancellationToken.Register(() => { sendReceiveMre.Set(); });

            Trace.WriteLine($"AcrReactiveBleGattServer GetKnownCharacteristic {name} {requestCharacteristic}");
            var subscription = _device.GetKnownCharacteristics(service, requestCharacteristic).Subscribe(
                                                  characteristic =>
                                                  {
                                                      Trace.WriteLine(
                                                          $"AcrReactiveBleGattServer GOT KnownCharacteristic {name} {requestCharacteristic}");

                                                      _characteristics.TryAdd(requestCharacteristic, characteristic);
                                                      _canWrite[service].Set();
                                                  });
            // TryAdd keeps the first subscription stored for a guid; a second call for the same
            // characteristic does not replace it.
            _subscriptions.TryAdd(requestCharacteristic, subscription);
        }

        public async Task DisconnectAsync()
        {
            // The flag is set first so that the Disconnected status caused by this call is not
            // reported as unintended. The finally block resets it whether teardown succeeds or
            // fails.
            IsDisconnecting = true;
            try
            {
                // The status subscription is disposed before the connection is cancelled, so the
                // status handler cannot start a second DisconnectAsync.
                _connectionStatusSubscription?.Dispose();
                foreach (KeyValuePair<Guid,IDisposable> disposable in _subscriptions)
                {
                    disposable.Value.Dispose();
                }
                _subscriptions.Clear();

                foreach (var characteristic in _characteristics)
                {
                    // Each DisableNotifications call is awaited in turn; a failure skips the rest
                    // of the teardown, is logged and is rethrown by the catch below.
                    // _characteristics is not cleared.
                    if (characteristic.Value.IsNotifying)
                    {
                        var disabled = await characteristic.Value.DisableNotifications();
                        Trace.WriteLine($"{disabled.Characteristic} {disabled.Data}");
                    }
                }
                Trace.WriteLine("Notifications disabled on characteristics ");

                foreach (KeyValuePair<Guid,IDisposable> notificationSubscription in _notificationSubscriptions)
                {
                    notificationSubscription.Value.Dispose();
                }
                Trace.WriteLine("Characteristics disposed");
                _notificationSubscriptions.Clear();
                _rssiSubscription?.Dispose();
                _mtuSubscription?.Dispose();
                Trace.WriteLine("RSSI and MTU subscription disposed");
                CheckDevice();
                // CancelConnection asks the platform to drop the link; TryToDisconnect then waits
                // for the device to confirm it, for up to two 5-second attempts.
                _device.CancelConnection();
                await TryToDisconnect(2);
                Trace.WriteLine($"Is Connected: {_device.IsConnected()}");
            }
            catch (Exception ex)
            {
                TraceLog.LogError(ex, $"AcrReactiveBleGattServer Disconnect {ex}");
                throw;
            }
            finally
            {
                IsDisconnecting = false;
            }
        }

        /// <summary>
        /// Returns immediately when numberOfTimes is zero; otherwise a timeout retries with one
        /// fewer attempt. With 2, at most two 5-second waits happen, about 10 seconds in total.
        /// </summary>
        private async Task<bool> TryToDisconnect(int numberOfTimes)
        {
            if (numberOfTimes == 0) return false;
            try
            {
                // Take(1) completes on the first disconnect signal, and Timeout raises
                // TimeoutException if none arrives within 5 seconds. Awaiting ToTask normally
                // surfaces that exception unwrapped, so the second catch is the usual path.
                await _device.WhenDisconnected().Timeout(TimeSpan.FromSeconds(5)).Take(1).ToTask();
                return true;
            }
            catch (AggregateException age)
            {
                // Only timeouts inside an aggregate cause a retry; other inner exceptions are
                // swallowed and the method falls through to return false.
                foreach (var ex in age.Flatten().InnerExceptions)
                {
                    if (ex is TimeoutException)
                    {
                        TraceLog.LogError(ex, "First attempt to disconnect failed, attempting again");
                        await TryToDisconnect(numberOfTimes - 1);
                    }
                }
            }
            catch (TimeoutException toe)
            {
                TraceLog.LogError(toe, "First attempt to disconnect failed, attempting again");
                await TryToDisconnect(numberOfTimes - 1);
            }
            
            return false;
        }

        /// <summary>
        /// Holds the latest polled value; it stays 0 until the first reading arrives.
        /// </summary>
        public int Rssi { get; private set; }

        public BleConnectionState State
        {
            get
            {
                CheckDevice();
                // The getter reads the device's live status each time instead of the cached
                // _connectionStatus.
                return MapConnectionStatusToBleConnectionState(_device.Status);
            }
            set
            {
                // Every other value is ignored. The flag set here is cleared only in the finally
                // block of DisconnectAsync.
                if (value == BleConnectionState.Disconnecting)
                {
                    IsDisconnecting = true;
                }
            }
        }

        public ITraceLog TraceLog { get; }

        public bool IsDisconnecting
        {
            get => _isDisconnecting;
            set => _isDisconnecting = value;
        }

        private static BleConnectionState MapConnectionStatusToBleConnectionState(ConnectionStatus status)
        {
            if (status == ConnectionStatus.Connected)
            {
                return BleConnectionState.Connected;
            }

            if (status == ConnectionStatus.Connecting)
            {
                return BleConnectionState.Connecting;
            }
            else
            {
                // Every status other than Connected and Connecting is cast by its numeric value,
                // so the two enums must use the same numbers for the remaining states.
                return (BleConnectionState)status;
            }
        }
        
        /// <summary>
        /// Returns at once; the enable-and-subscribe work runs when GetKnownCharacteristics emits
        /// the characteristic. The caller's onNotify then receives the characteristic's Uuid and
        /// the raw bytes of each notification.
        /// </summary>
        public void NotifyCharacteristicValue(Guid serviceGuid, Guid characteristicGuid, CancellationToken cancellationToken,
                                              Action<Guid, byte[]> onNotify)
        {
            // GetOrAdd by characteristic guid lets WriteCharacteristicValueAsync create or await
            // the same event either before or after this call.
            var mreEnabled = _enabledForNotifications.GetOrAdd(characteristicGuid, new ManualResetEventSlim());
            var mreSubscribed = _subscribedForNotifications.GetOrAdd(characteristicGuid, new ManualResetEventSlim());
            // Cancellation releases only the subscribed event; writers then find no entry in
            // _notificationSubscriptions and throw TimeoutException.
            cancellationToken.Register(() => { mreSubscribed.Set(); });

            Trace.WriteLine($"AcrReactiveBleGattServer NotifyCharacteristicValue {serviceGuid}");
            IDisposable disposable = null;
            CheckDevice();
            disposable = _device.GetKnownCharacteristics(serviceGuid, characteristicGuid)
                                  .Subscribe(async characteristic =>
                                  {
                                      Trace.WriteLine(
                                          $"AcrReactiveBleGattServer NotifyCharacteristicValue GetKnownCharacteristics {serviceGuid} {characteristicGuid}");

                                      try
                                      {
                                          // MessageResponseCharacteristic is enabled with
                                          // indications; all other characteristics use
                                          // notifications.
                                          var indicate = characteristicGuid == BleGuids.MessageResponseCharacteristic;

                                          var enableSubscriptions = characteristic.EnableNotifications(indicate)
                                                                                  .Subscribe(result =>
                                                                                  {
                                                                                      Trace.WriteLine(
                                                                                          $"AcrReactiveBleGattServer NotifyCharacteristicValue GotKnownCharacteristic {serviceGuid} {characteristicGuid} CanIndicate={characteristic?.CanIndicate()} CanNotify={characteristic.CanNotify()} {characteristic.IsNotifying}");
                                                                                      // The event is set only when a result leaves the
                                                                                      // characteristic notifying; otherwise the wait below
                                                                                      // continues until a later result does.
                                                                                      if (characteristic.IsNotifying)
                                                                                      {
                                                                                          mreEnabled.Set();
                                                                                      }
                                                                                  }, exception =>
                                                                                  {
                                                                                      TraceLog.LogError(
                                                                                          exception,
                                                                                          "AcrReactiveBleGattServer EXCEPTION " +
                                                                                          exception.Message);
                                                                                  });

                                          // This await has no timeout or token of its own, so the
                                          // enable subscription stays active until notifications
                                          // are confirmed.
                                          await mreEnabled.WaitHandle.AsTask();
                                          enableSubscriptions.Dispose();

                                          Trace.WriteLine(
                                              $"AcrReactiveBleGattServer NotifyCharacteristicValue GotKnownCharacteristic Enabled {serviceGuid} {characteristicGuid} {characteristic.IsNotifying}");

                                          var subscription = characteristic.WhenNotificationReceived()
                                                                            .Subscribe(result =>
                                                                            {
                                                                                // A throwing onNotify is logged here, so one bad
                                                                                // callback does not end the Rx subscription and stop
                                                                                // further notifications.
                                                                                try
                                                                                {
                                                                                    onNotify(characteristic.Uuid,
                                                                                             result.Data);
                                                                                }
                                                                                catch (Exception ex)
                                                                                {
                                                                                    TraceLog.LogError(ex,
                                                                                        $"\nAcrReactiveBleGattServer WhenNotificationReceived something bad happened  {ex}\n");
                                                                                }
                                                                            },
                                                                                           ex => { 
                                                                                               TraceLog.LogError(ex, $"AcrReactiveBleGattServer: {ex}"); 
                                                                                           });
                                          // The indexer replaces any subscription already stored
                                          // for this guid.
                                          _notificationSubscriptions[characteristicGuid] = subscription;
                                          // The subscription is stored before the event is set, so
                                          // a writer woken by this event finds the entry it checks
                                          // for.
                                          mreSubscribed.Set();
                                      }
                                      catch (Exception ex)
                                      {
                                          Trace.WriteLine(
                                              $"\nAcrReactiveBleGattServer WhenConnectedGetKnownService something bad happened  {ex}\n");
                                      }
                                  });
            // Stores the discovery subscription so DisconnectAsync can dispose it, replacing any
            // earlier entry for this characteristic.
            _subscriptions[characteristicGuid] = disposable;
        }

        public async Task WriteCharacteristicValueAsync(Guid serviceGuid, Guid characteristicGuid, byte[] data)
        {
            // Characteristics without a pairing, such as the OTA ones, skip the wait for the
            // response subscription.
            bool expectResponse = _sendReceiveChannels.TryGetValue(characteristicGuid, out Guid notificationGuid);
            ManualResetEventSlim notificationMre = null;
            if (expectResponse)
            {
                notificationMre = _subscribedForNotifications.GetOrAdd(notificationGuid, new ManualResetEventSlim());
            }
            
            // The service must first be set up through InitializeCharacteristics or
            // InitializeAdditionalService so that an event exists for it.
            _canWrite.TryGetValue(serviceGuid, out ManualResetEventSlim mre);
            // This wait has no timeout; it ends only when discovery finds a characteristic or the
            // discovery token fires.
            await mre.WaitHandle.AsTask();
            if (!_characteristics.TryGetValue(characteristicGuid, out IGattCharacteristic characteristic))
            {
                // Reached when the event was released by cancellation or timeout before this
                // characteristic arrived.
                throw new TimeoutException($"Never got write characteristic: {characteristicGuid}");
            }

            if (expectResponse)
            {
                // Waits until NotifyCharacteristicValue has stored the response subscription, or
                // until its token is cancelled.
                await notificationMre?.WaitHandle.AsTask();

                if (!_notificationSubscriptions.TryGetValue(notificationGuid, out IDisposable subscription))
                {
                    throw new TimeoutException($"Never got notification characteristic: {notificationGuid}");
                }
            }

            // The write mode comes from the characteristic's own properties, not from the caller.
            var withResponse = characteristic.CanWriteWithResponse();
            var indication = withResponse ? "WriteWithResponse" : "WriteWithoutResponse";
            Trace.WriteLine(
                $"AcrReactiveBleGattServer {indication} {characteristicGuid} {data.Length}");
            if (withResponse)
            {
                var result = await characteristic.Write(data);

                // A response is traced only when it carries data whose length differs from the
                // payload; for example, a 20-byte write answered with 4 bytes traces those 4 bytes
                // in hex.
                if (result?.Data != null && result.Data.Length != data.Length)
                {
                    Trace.WriteLine(
                        $"AcrReactiveBleGattServer Write Response {characteristicGuid} {BitConverter.ToString(result.Data)}");
                }
            }
            else
            {
                await characteristic.WriteWithoutResponse(data);
            }
        }
    }
}
