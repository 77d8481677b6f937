/*
 * Connects the app's device layer to controllers served over HTTP. Scanning polls one endpoint and
 * reports each listed controller through a callback until the token is cancelled. Connecting posts
 * a connect request, then wraps the same HttpClient in an HttpGattServer for the new link.
 * FindAndConnectToDeviceAsync chains the two: it scans under a timeout-bound token for one id and
 * connects only if that id turns up. Initialize, enable and disable do nothing, and the adapter
 * always reports itself enabled.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NodeV2.Service.Interface;
using NodeV2.Services.BLE;

namespace NodeV2.Services.Http
{
    /// <summary>
    /// The link an emulator uses, having no Bluetooth: the controllers are reached over HTTP on the port set by
    /// NODEV2_EMULATOR_PORT (5080). GET controllers lists the advertising ones (id: name); the device link is a
    /// BleDeviceCommunication over an <see cref="HttpGattServer" />. A missing other end throws HttpRequestException.
    /// </summary>
    public class HttpCommunicationAdapter : ICommunicationAdapter
    {
        /// <summary>
        /// The pause between two polls of the controller list; every poll reports all listed
        /// controllers again, so a callback sees the same device once per round.
        /// </summary>
        private static readonly TimeSpan ScanInterval = TimeSpan.FromMilliseconds(500);
        private readonly HttpClient _client;

        public HttpCommunicationAdapter(IHttpClientFactory httpClientFactory)
        {
            // int.Parse throws FormatException when the variable is set to anything but a number;
            // this one client is also handed to every HttpGattServer the adapter creates.
            _client = httpClientFactory.CreateClient(int.Parse(Environment.GetEnvironmentVariable("NODEV2_EMULATOR_PORT") ?? "5080"));
        }

        public int ScanTimeInSeconds => 3;

        public EnabledDisabledState? CurrentState => EnabledDisabledState.Enabled;

        public Task InitializeAsync() => Task.FromResult(0);

        public Task EnableAdapterAsync() => Task.FromResult(0);

        public Task DisableAdapterAsync() => Task.FromResult(0);

        public async Task ScanForBroadcastsAsync(Action<PeripheralDevice> action, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // The reply is a JSON object keyed by controller id; the request does not take the
                // token, so a cancellation takes effect only after it returns.
                var controllers = JsonConvert.DeserializeObject<Dictionary<Guid, string>>(await _client.GetStringAsync("controllers"));
                foreach (var controller in controllers)
                {
                    action(new PeripheralDevice { DeviceId = controller.Key, DeviceName = controller.Value, AdvertisedName = controller.Value });
                }

                // WhenAny over the single delay turns a cancelled delay into a normal completion,
                // so cancelling ends the loop at the while check instead of throwing
                // TaskCanceledException.
                await Task.WhenAny(Task.Delay(ScanInterval, token));
            }
        }

        public async Task<Connection> ConnectToDeviceAsync(PeripheralDevice peripheral, TimeSpan fromSeconds)
        {
            // fromSeconds bounds only this request; when it runs out, PostAsync throws an
            // OperationCanceledException rather than returning an unsuccessful Connection.
            var response = await _client.PostAsync($"controllers/{peripheral.DeviceId}/connect", null, new CancellationTokenSource(fromSeconds).Token);
            if (!response.IsSuccessStatusCode)
            {
                return new Connection { IsSuccessful = false };
            }

            var deviceCommunication = new BleDeviceCommunication(this, peripheral, new HttpGattServer(_client, peripheral.DeviceId), new TraceLog());
            deviceCommunication.Initialize(CancellationToken.None);
            return new Connection { Device = peripheral, DeviceCommunication = deviceCommunication, IsSuccessful = true };
        }

        /// <summary>
        /// Looks for the link's controller by id until it advertises again or the timeout ends, then connects.
        /// </summary>
        public async Task<Connection> FindAndConnectToDeviceAsync(IDeviceCommunication deviceCommunication, TimeSpan connectTimeout)
        {
            // Throws InvalidCastException for any link that is not a BleDeviceCommunication, such
            // as MockDeviceCommunication.
            var id = ((BleDeviceCommunication)deviceCommunication).Peripheral.DeviceId;
            var scan = new CancellationTokenSource(connectTimeout);
            PeripheralDevice found = null;
            await ScanForBroadcastsAsync(p =>
            {
                if (p.DeviceId == id)
                {
                    found = p;
                    // Ends the scan at its next loop check; when the timeout cancels the same
                    // source first, found stays null and the call fails without a connect request.
                    scan.Cancel();
                }
            }, scan.Token);
            // The same timeout is given again to the connect, so the whole call can take about
            // twice as long: with 10 s, up to about 10 s of scanning plus 10 s for the connect
            // request.
            return found == null ? new Connection { IsSuccessful = false } : await ConnectToDeviceAsync(found, connectTimeout);
        }
    }
}
