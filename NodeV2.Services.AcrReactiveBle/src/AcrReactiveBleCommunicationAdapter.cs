/*
 * Adapts a Plugin.BluetoothLE IAdapter to ICommunicationAdapter. A constructor subscription keeps
 * CurrentState in step with the adapter's power status, and InitializeAsync finishes once the
 * adapter first reports a status. Connecting waits for the device's status or a timeout, then
 * builds a GATT server and a BleDeviceCommunication, which is either new or reused.
 * FindAndConnectToDeviceAsync scans for a known device id and hands the match to that same connect
 * path. ScanForBroadcastsAsync streams message-service advertisers with tidied names until its
 * token is cancelled, and Dispose releases the adapter subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using NodeV2.Services.BLE;
using Plugin.BluetoothLE;

namespace NodeV2.Services.AcrReactiveBle
{
    /// <summary>
    ///     The ACR implementation of <see cref="ICommunicationAdapter" />
    /// </summary>
    public class AcrReactiveBleCommunicationAdapter : ICommunicationAdapter, IDisposable
    {
        private readonly IAdapter _adapter;
        /// <summary>
        /// Created in the constructor and released in Dispose; it is the only thing that writes
        /// CurrentState.
        /// </summary>
        private IDisposable       _adapterStatusSubscription;
        /// <summary>
        /// Stays null until InitializeAsync runs, which is why Dispose uses a null-conditional
        /// call.
        /// </summary>
        private IDisposable       _adapterWhenReadySubscription;

        public int ScanTimeInSeconds => 10;

        public AcrReactiveBleCommunicationAdapter(
            IAdapter adapter,
            ITraceLog traceLog)
        {
            _adapter = adapter;
            TraceLog = traceLog;

            // CurrentState stays null until the adapter emits its first status, and every later
            // emission overwrites it through the mapping below.
            _adapterStatusSubscription = _adapter.WhenStatusChanged().Subscribe(status => { CurrentState = MapAdapterStatusToEnabledDisabledState(status); });
        }

        public Task InitializeAsync()
        {
            // Completes on the first emission of any status, whatever its value; the flag and
            // TrySetResult keep later emissions from doing anything more, though the subscription
            // lives on until Dispose.
            var tcs         = new TaskCompletionSource<int>();
            var initialized = false;

            _adapterWhenReadySubscription = _adapter.WhenStatusChanged().Subscribe(status =>
                                                                                   {
                                                                                       if (!initialized)
                                                                                       {
                                                                                           initialized = true;
                                                                                           tcs.TrySetResult(0);
                                                                                       }
                                                                                   }
            );

            return tcs.Task;
        }

        public void Dispose()
        {
            _adapterStatusSubscription.Dispose();
            _adapterWhenReadySubscription?.Dispose();
        }

        /// <summary>
        /// Folds the adapter statuses into four states; for example TurningOn counts as Disabled
        /// and only PoweredOn counts as Enabled.
        /// </summary>
        private EnabledDisabledState MapAdapterStatusToEnabledDisabledState(AdapterStatus status)
        {
            if (status == AdapterStatus.PoweredOn)
            {
                return EnabledDisabledState.Enabled;
            }

            if (status == AdapterStatus.PoweredOff       ||
                status == AdapterStatus.Resetting        ||
                status == AdapterStatus.TurningOn)
            {
                return EnabledDisabledState.Disabled;
            }

            if (status == AdapterStatus.Unsupported)
            {
                return EnabledDisabledState.NotPresent;
            }

            return EnabledDisabledState.Unknown; // AdapterStatus.Unauthorized, AdapterStatus.Unknown 
        }

        #region ICommunicationAdapter

        /// <summary>
        /// Null means the adapter has not reported a status yet.
        /// </summary>
        public EnabledDisabledState? CurrentState { get; private set; }

        public ITraceLog TraceLog { get; }

        /// <summary>
        ///     Connects this instance.
        /// </summary>
        /// <param name="peripheral"></param>
        public async Task<Connection> ConnectToDeviceAsync(PeripheralDevice peripheral, TimeSpan connectTimeout)
        {
            // No BleDeviceCommunication is passed, so the internal method always builds a fresh
            // one.
            return await ConnectToDeviceInternalAsync(peripheral, connectTimeout);
        }

        /// <summary>
        /// When bleDeviceCommunication is supplied, the same object is kept and only its GattServer
        /// is swapped, so callers holding it keep a valid reference after reconnecting.
        /// </summary>
        private async Task<Connection> ConnectToDeviceInternalAsync(PeripheralDevice peripheral, TimeSpan connectTimeout, BleDeviceCommunication bleDeviceCommunication = null)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            var isConnectionSuccessful = false;
            // Set by whichever comes first: a Connected status, a Disconnected status, or the
            // timeout.
            var connectedOrFailed      = new ManualResetEventSlim();
            // The timeout starts counting here and also bounds the later Initialize call, since
            // the same token is passed there.
            var cancelSource           = new CancellationTokenSource(connectTimeout);
            System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter ConnectToDeviceAsync {Thread.CurrentThread.ManagedThreadId} {sw.Elapsed} < {connectTimeout}");

            // Cancellation sets the event without setting isConnectionSuccessful, so a timeout
            // always takes the failure branch.
            cancelSource.Token.Register(() =>
            {
                connectedOrFailed.Set();
                System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter ConnectToDeviceAsync Register called, cancelled {sw.Elapsed} > {connectTimeout}");
            });

            // Throws InvalidCastException if the peripheral comes from another adapter
            // implementation.
            var acrPeripheral = (AcrReactiveBlePeripheralDevice)peripheral;
            System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter ConnectToDeviceAsync {Thread.CurrentThread.ManagedThreadId} {sw.Elapsed}");
            acrPeripheral.Device.Connect(new ConnectionConfig
                                         {
                                             AndroidConnectionPriority = ConnectionPriority.High,
                                             AutoConnect = false
                                         }
                                        ); // AutoConnect.True indicates that any device within range is immediately connected to

            // Only Connected marks success; Disconnected ends the wait as a failure, and any other
            // status is ignored.
            var deviceStatusSubscription = acrPeripheral.Device.WhenStatusChanged().Subscribe(
                connectionState =>
                {
                    System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter ConnectToDeviceAsync WhenStatusChanged {Thread.CurrentThread.ManagedThreadId} {sw.Elapsed} {connectionState}");
                    if (connectionState == ConnectionStatus.Connected)
                    {
                        isConnectionSuccessful = true;
                        connectedOrFailed.Set();
                    }
                    else if (connectionState == ConnectionStatus.Disconnected)
                    {
                        connectedOrFailed.Set();
                    }
                });

            // Nasty but required since WhenStatusChanged does not actually return a promise.
            await connectedOrFailed.WaitHandle.AsTask();
            System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter ConnectToDeviceAsync waited for {sw.Elapsed}");

            // Disposed right after the wait so later status changes cannot touch the flag.
            deviceStatusSubscription.Dispose();
            if (!isConnectionSuccessful)
            {
                // A disconnect and a timeout both end here, cancelling the pending connection and
                // throwing the same message.
                acrPeripheral.Device.CancelConnection();
                throw new Exception("Connection Timed Out");
            }

            // A new GATT server is created for every successful connection.
            var gattServer = new AcrReactiveBleGattServer(acrPeripheral.Device, TraceLog);
            if (bleDeviceCommunication == null)
            {
                bleDeviceCommunication = new BleDeviceCommunication(this, acrPeripheral, gattServer, TraceLog);
            }
            else
            {
                bleDeviceCommunication.GattServer = gattServer;
            }

            System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter ConnectToDeviceAsync Initializing {sw.Elapsed}");
            // Initialize gets only the time left from connectTimeout, not a fresh timeout.
            bleDeviceCommunication.Initialize(cancelSource.Token);

            // Checked again after Initialize because the link can drop during it, so IsSuccessful
            // may be false even though the wait succeeded.
            var successful = acrPeripheral.Device.Status == ConnectionStatus.Connected;
            System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter ConnectToDeviceAsync successful={successful} {sw.Elapsed}");
            return new Connection
                   {
                       Device              = acrPeripheral,
                       DeviceCommunication = bleDeviceCommunication,
                       IsSuccessful        = successful
                   };
        }

        /// <summary>
        /// Does nothing when the platform does not allow control; either way the task is already
        /// complete and does not wait for the new state.
        /// </summary>
        public Task DisableAdapterAsync()
        {
            if (_adapter.CanControlAdapterState())
            {
                _adapter.SetAdapterState(enable: false);
            }

            return Task.FromResult(0);
        }

        public Task EnableAdapterAsync()
        {
            if (_adapter.CanControlAdapterState())
            {
                _adapter.SetAdapterState(enable: true);
            }

            return Task.FromResult(0);
        }

        /// <summary>
        ///     Connects the specified peripheral device.
        /// </summary>
        /// <param name="deviceCommunication">The device communication.</param>
        public async Task<Connection> FindAndConnectToDeviceAsync(IDeviceCommunication deviceCommunication, TimeSpan connectTimeout)
        {
            // connectTimeout is applied twice: once to the scan, and again in full to the connect.
            // For example, with a 10 s timeout and a match at 8 s, the call can last up to about
            // 18 s.
            var sw = System.Diagnostics.Stopwatch.StartNew();

            var tcsScan = new TaskCompletionSource<bool>();
            Task<Connection> tcsConnection = null;
            System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter FindAndConnectToDeviceAsync {sw.Elapsed} < {connectTimeout}");
            var       cancelSource = new CancellationTokenSource(connectTimeout);
            // deviceCommunication must be a BleDeviceCommunication whose Peripheral is an
            // AcrReactiveBlePeripheralDevice; otherwise the device.DeviceId access below
            // dereferences null.
            var       ble          = deviceCommunication as BleDeviceCommunication;
            var       device       = ble.Peripheral as AcrReactiveBlePeripheralDevice;
            // Only the scan task is cancelled; TrySetCanceled returns false if a match already
            // completed it, and a connect that has started is then bound by its own timeout.
            cancelSource.Token.Register(() =>
                                        {
                                            var wasCancelled = tcsScan.TrySetCanceled();
                                            System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter FindAndConnectToDeviceAsync Register called, cancelled {sw.Elapsed} > {connectTimeout}? {wasCancelled}");
                                        });

            System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter FindAndConnectToDeviceAsync calling ScanUntilDeviceFound {sw.Elapsed}");
            // The token is passed to Subscribe, so the scan subscription also ends on timeout.
            _adapter.ScanUntilDeviceFound(device.DeviceId).Subscribe(pd =>
                                                                     {
                                                                         System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter FindAndConnectToDeviceAsync ScanUntilDeviceFound returned {pd} {sw.Elapsed}");
                                                                         if (pd.Uuid == device.DeviceId)
                                                                         {
                                                                             // Wraps the freshly scanned device but keeps the
                                                                             // name from the caller's peripheral.
                                                                             var acrPd = new AcrReactiveBlePeripheralDevice
                                                                                         {
                                                                                             Device = pd, 
                                                                                             DeviceId   = pd.Uuid, 
                                                                                             DeviceName = device.DeviceName
                                                                                         };
                                                                             System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter FindAndConnectToDeviceAsync scanned device matched {sw.Elapsed}");
                                                                             // Started but not awaited here; its exceptions, such
                                                                             // as "Connection Timed Out", surface at the await
                                                                             // below and reach the caller instead of turning into
                                                                             // an unsuccessful Connection.
                                                                             tcsConnection = ConnectToDeviceInternalAsync(acrPd, connectTimeout, ble);
                                                                             tcsScan.TrySetResult(true);
                                                                         }
                                                                     },
                                                                     cancelSource.Token);

            var scanSucceeded = false;
            try
            {
                // A scan timeout ends as TaskCanceledException, which is swallowed, leaving
                // scanSucceeded false.
                scanSucceeded = await tcsScan.Task;
            }
            catch (TaskCanceledException)
            {
            }

            if (scanSucceeded)
            {
                var connection = await tcsConnection;
                System.Diagnostics.Trace.WriteLine($"AcrReactiveBleCommunicationAdapter FindAndConnectToDeviceAsync ConnectToDeviceInternalAsync returned {connection} {sw.Elapsed}");
                return connection;
            }

            // Only IsSuccessful is set; Device and DeviceCommunication stay unset when the scan
            // times out.
            return new Connection
                   {
                       IsSuccessful = false
                   };
        }

        /// <summary>
        /// Reports only devices advertising BleGuids.MessageService, calling action once per scan
        /// result; the returned task completes only when the token is cancelled.
        /// </summary>
        public Task ScanForBroadcastsAsync(Action<PeripheralDevice> action, CancellationToken token)
        {
            // Stops the platform scan on cancellation, alongside the token passed to Subscribe.
            token.Register(() => { _adapter.StopScan(); });

            var obs = _adapter.Scan(new ScanConfig
                                    {
                                        ServiceUuids = new List<Guid> { BleGuids.MessageService },
                                        ScanType = BleScanType.Balanced
                                    }
            );
            obs.Subscribe(
                scanResult =>
                {
                    // Results without a device are logged and skipped, so action never gets a null
                    // device.
                    if (scanResult?.Device == null)
                    {
                        System.Diagnostics.Trace.WriteLine("AcrReactiveBleCommunicationAdapter ScanForBroadcastsAsync picked up a NULL device");
                        return;
                    }

                    // The tidied advertised local name is preferred, and the device name is used
                    // only when the local name is null. For example, device "Node" with no local
                    // name gives "Node", while device "Node" with local name "Node-2" gives
                    // "Node-2".
                    var deviceName = CleanUpEmbeddedNullCharacters(scanResult.Device.Name);
                    var cleanedRecordName = CleanUpEmbeddedNullCharacters(scanResult.AdvertisementData?.LocalName);

                    var properAdvertisedName = cleanedRecordName;
                    if (deviceName != cleanedRecordName)
                    {
                        string bDeviceName = null;
                        if (deviceName != null)
                        {
                            // The hyphenated hex bytes (for example "4E-6F" for "No") are only
                            // written to the trace so hidden character differences can be seen.
                            bDeviceName = BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(deviceName));
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine($"NULL != {cleanedRecordName} DeviceName is NULL");
                        }
                        string bCleanedRecordName = null;
                        if (cleanedRecordName != null)
                        {
                            bCleanedRecordName = BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(cleanedRecordName));
                        }
                        else
                        {
                            properAdvertisedName = deviceName;
                            System.Diagnostics.Trace.WriteLine($"{deviceName} != NULL AdvertisedName is NULL");
                        }

                        System.Diagnostics.Trace.WriteLine($"{deviceName} != {cleanedRecordName} {bDeviceName} != {bCleanedRecordName}");
                    }

                    // DeviceName and AdvertisedName get the same chosen value.
                    action(new AcrReactiveBlePeripheralDevice
                           {
                               Device         = scanResult.Device, 
                               DeviceId       = scanResult.Device.Uuid, 
                               DeviceName     = properAdvertisedName,
                               AdvertisedName = properAdvertisedName
                           });
                },
                ex => { System.Diagnostics.Trace.TraceError($"SCAN FAILED with {ex}"); },
                token);

            return token.WaitHandle.AsTask();
        }

        /// <summary>
        /// Null or empty input comes back unchanged. Otherwise the text before the first '\0' is
        /// kept and trimmed of spaces and tabs: " Node \0xx" becomes "Node", and a name starting
        /// with '\0' becomes "".
        /// </summary>
        private string CleanUpEmbeddedNullCharacters(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            // Some devices can pickup characters beyond the end of the string, just split at this point.
            var split = name.Split(new[] {'\0'});
            var clean = split[0].Trim(new[] {' ', '\t'});

            return clean;
        }

        #endregion
    }
}
