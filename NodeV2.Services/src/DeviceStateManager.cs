/*
 * Holds the connected device's link and its cached command model, reads that model from the device
 * and writes changes back to it. Reads and updates share one Polly policy that retries HTTP
 * request failures after 50, 250 and 750 ms. Each operation gets its own timeout source, stored in
 * a shared field so that DeviceDisconnected can cancel the latest one. After a full read or an
 * update, the model is saved through the data service against the device id. Connection must be
 * set before reads, login or PIN changes.
 */
using NodeV2.Service.Interface;
using Polly;
using Polly.Retry;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NodeV2.Services
{
    public class DeviceStateManager : IDeviceStateManager
    {
        private const string StatePrefix = "{ \"State\": ";
        private const string FullStatusResult = "{ \"Status\":0 }";
        internal static TimeSpan LoginTimeout = TimeSpan.FromSeconds(10);
        internal static TimeSpan ReadInternalTimeout = TimeSpan.FromSeconds(15);
        internal static TimeSpan ReadAllTimeout = TimeSpan.FromSeconds(75);
        internal static TimeSpan UpdateTimeout = TimeSpan.FromSeconds(9);
        private readonly IDataService _dataService;
        private readonly AsyncRetryPolicy _retryPolicy;
        private CancellationTokenSource _cancelSource;

        public Connection Connection { get; set; }

        public CommandModel Current { get; set; }

        public ITraceLog TraceLog {  get; }

        public DeviceStateManager(IDataService dataService, ITraceLog traceLog)
        {
            _dataService = dataService;
            TraceLog = traceLog;
            _retryPolicy =
                Policy.Handle<HttpRequestException>().WaitAndRetryAsync(
                                new[]
                                { 
                                    TimeSpan.FromMilliseconds(50),
                                    TimeSpan.FromMilliseconds(250),
                                    TimeSpan.FromMilliseconds(750)
                                });
        }

        /// <summary>
        /// Replaces Current wholesale with the deserialized full read. The raw JSON is then saved
        /// only when a device is attached and its link reports Connected.
        /// </summary>
        public async Task ReadAllAsync(TimeSpan? timeout = default)
        {
            timeout ??= ReadAllTimeout;
            var json = await ReadInternalAsync((object)Commands.ReadAll, timeout);
            Current = Newtonsoft.Json.JsonConvert.DeserializeObject<CommandModel>(json);


            if (Connection?.Device != null && Connection.DeviceCommunication.State == BleConnectionState.Connected)
            {
                await _dataService.SaveDeviceDataAsync(Connection.Device.DeviceId, json);
            }
        }

        /// <summary>
        /// Copies just the first public property that reflection lists on the deserialized T into
        /// Current's property of the same name, so T is expected to wrap one section. Nothing is
        /// merged when Current is null.
        /// </summary>
        public async Task ReadPartAsync<T>(object command, TimeSpan? timeout = default)
        {
            var w = await ReadInternalAsync(command, timeout);
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(w);

            if (Current != null)
            {
                var propertyInfo = result.GetType().GetProperties().First();
                var pi = Current.GetType().GetProperty(propertyInfo.Name);
                pi.SetValue(Current, propertyInfo.GetValue(result));
            }
        }

        internal async Task<T> ReadAsync<T>(object command, TimeSpan? timeout = default)
        {
            var w = await ReadInternalAsync(command, timeout);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(w);
        }

        internal async Task<string> ReadInternalAsync(object command, TimeSpan? timeout)
        {
            timeout ??= ReadInternalTimeout;
            // Overwrites the shared source, so a disconnect cancels this read and not an earlier
            // one still in flight.
            _cancelSource = new CancellationTokenSource(timeout.Value);
            var token = _cancelSource.Token;

            var stopwatch = Stopwatch.StartNew();
            int countTries = 0;
            string result = null;
            // Allows up to four attempts in total. Only HttpRequestException triggers another try;
            // other failures and cancellation surface at once after being logged.
            string w = await _retryPolicy.ExecuteAsync(async () =>
            {
                if (countTries > 0)
                {
                    Trace.WriteLine($"DeviceStateManager ReadInternalAsync _retryPolicy.ExecuteAsync try {countTries} after {stopwatch.Elapsed}");
                }

                try
                {
                    countTries++;
                    result = await Connection.DeviceCommunication.ReadCommandAsync(command, token);
                    return result;
                }
                catch (System.Exception ex)
                {
                    // Each failed attempt is logged with the serialized command and the last
                    // response seen, then rethrown so the policy can decide whether to retry.
                    TraceLog.LogWarning(ex, "DeviceStateManager ReadInternalAsync " + ex.Message, new()
                        {
                            { "Command", Newtonsoft.Json.JsonConvert.SerializeObject(command)},
                            { "Response", result }
                        });

                    throw;
                }
            });
            stopwatch.Stop();
            Trace.WriteLine($"DeviceStateManager ReadInternalAsync Read {stopwatch.Elapsed}={w}");

            // A null reply and a bare status reply both count as failed reads, so callers never
            // deserialize them.
            if (w == null)
            {
                throw new Exception("Read result came back null");
            }
            else if (w.Contains(FullStatusResult))
            {
                // This is a full Status: {0} command and does not represent a valid Read command result.
                throw new Exception("Read returned Status instead of result");
            }

            return w;
        }

        public async Task UpdateAsync(object command, TimeSpan? timeout = default)
        {
            if (Connection == null)
                return;

            timeout ??= UpdateTimeout;
            _cancelSource = new CancellationTokenSource(timeout.Value);

            // If the send throws, the patch and save below are skipped and Current keeps its old
            // values; the command must expose a public Set property for the patch step.
            await _retryPolicy.ExecuteAsync(async () =>
            {
                await Connection.DeviceCommunication.SendStatusCommandAsync(command, _cancelSource.Token);
            });

            Trace.WriteLine("DeviceStateManager UpdateAsync " + Newtonsoft.Json.JsonConvert.SerializeObject(command));
            // The sections under the sent command's Set are merged into the local copy so the
            // cache matches the device without another read.
            ApplyJsonPatch(Current, command.GetType().GetProperty("Set").GetValue(command));
            
            // The saved JSON comes from the patched model; unlike ReadAllAsync, the save needs
            // only an attached device, not a Connected link state.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Current);

            if (Connection?.Device != null)
            {
                await _dataService.SaveDeviceDataAsync(Connection.Device.DeviceId, json);
            }
        }

        /// <summary>
        /// Recursive merge by property name, where every property on the patch must exist on the
        /// model or an exception is thrown. Value types, strings and int arrays are assigned whole,
        /// so an array replaces the old one rather than merging. Any other type is merged into the
        /// model's existing object. Example: a patch Controller type declaring only SeasonAdjust =
        /// 80 changes just Controller.SeasonAdjust. A null model ends the recursion without
        /// changes.
        /// </summary>
        internal static void ApplyJsonPatch(object model, object command)
        {
            if (model == null)
                return;

            var modelType = model.GetType();
            foreach (var propertyInfo in command.GetType().GetProperties())
            {
                var pi = modelType.GetProperty(propertyInfo.Name);

                if (pi is null)
                    throw new Exception($"Property {propertyInfo.Name} not found in CommandModel");

                var piPropertyType = propertyInfo.PropertyType;

                if (piPropertyType.IsValueType || piPropertyType == typeof(string) || piPropertyType == typeof(int[]))
                {
                    var value = propertyInfo.GetValue(command);
                    pi.SetValue(model, value);
                }
                else // Nested object.
                {
                    var nestedModel = pi.GetValue(model);
                    var nestedCommand = propertyInfo.GetValue(command);

                    ApplyJsonPatch(nestedModel, nestedCommand);
                }
            }
        }

        /// <summary>
        /// Cancels only the most recent operation's source, then drops the cached model and the
        /// connection, so later calls need a new Connection.
        /// </summary>
        public void DeviceDisconnected()
        {
            if (_cancelSource?.IsCancellationRequested == false)
            {
                _cancelSource.Cancel();
            }
            Current = null;
            Connection = null;
        }

        public async Task<bool?> LoginUsingPinAsync(string passcode = "0", TimeSpan? timeout = default)
        {
            timeout ??= LoginTimeout;
            var cancel = new CancellationTokenSource(timeout.Value);
            var login = await Connection.DeviceCommunication.LoginUsingPinAsync(passcode, cancel.Token);
            return login;
        }
        /// <summary>
        /// Uses the fixed update timeout. A null passcode sends "0" to the device, while the null
        /// itself is stored on the device record and through the data service.
        /// </summary>
        public async Task SetPinAsync(string passcode, TimeSpan? timeout = default)
        {
            var cancelSource = new CancellationTokenSource(UpdateTimeout);
            var pinPasscode = passcode ?? 0.ToString();
            await Connection.DeviceCommunication.ChangePinAsync(pinPasscode, cancelSource.Token);
            Connection.Device.Passcode = passcode;

            await _dataService.UpdateDevicePasscodeAsync(Connection.Device.DeviceId, passcode);
        }
    }
}
