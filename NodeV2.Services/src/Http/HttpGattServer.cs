/*
 * Plays the part of a Bluetooth GATT connection to one controller over HTTP: writes go out as
 * POSTs, and a background loop started by InitializeCharacteristics long-polls for notifications
 * and hands each one to the handler registered for its characteristic. State is shared between
 * DisconnectAsync and that loop. A deliberate disconnect sets it to Disconnected first, so the
 * loop ends quietly. If the loop stops on a 410 or a failed request while the state is still
 * Connected, it raises UnintendedDisconnect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NodeV2.Service.Interface;

namespace NodeV2.Services.Http
{
    /// <summary>
    /// One controller link over HTTP, carrying what a GATT link carries: a characteristic write is
    /// POST controllers/{id}/{service}/{characteristic} with the bytes as body; notifications are long-polled
    /// with GET controllers/{id}/notifications ([{Key: characteristic, Value: bytes}], 410 once the link is closed).
    /// </summary>
    public class HttpGattServer : IGattServer
    {
        private readonly HttpClient _client;
        private readonly string _path;
        /// <summary>
        /// Keyed by characteristic alone, so a second registration for the same characteristic
        /// replaces the first, and notifications for characteristics with no handler are dropped.
        /// The dictionary is concurrent because registrations and the polling loop's lookups run on
        /// different threads.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Action<Guid, byte[]>> _handlers = new ConcurrentDictionary<Guid, Action<Guid, byte[]>>();

        public HttpGattServer(HttpClient client, Guid deviceId)
        {
            _client = client;
            // Ends in a slash so later paths append directly, e.g. controllers/{id}/notifications.
            _path = $"controllers/{deviceId}/";
            // Starts Connected because the adapter creates a server only after its connect request
            // has succeeded.
            State = BleConnectionState.Connected;
        }

        public BleConnectionState State { get; set; }

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action UnintendedDisconnect = () => { };

        /// <summary>
        /// No radio between the two ends.
        /// </summary>
        public int Rssi => 0;

        public void InitializeCharacteristics(CancellationToken cancellationToken)
        {
            // The token is not passed on; the loop runs until State is Disconnected, the server
            // answers 410 or a request fails, and each call starts a loop of its own.
            Task.Run(PollNotificationsAsync);
        }

        public void InitializeAdditionalService(Guid serviceGuid)
        {
        }

        public void NotifyCharacteristicValue(Guid serviceGuid, Guid characteristicGuid, CancellationToken cancelToken, Action<Guid, byte[]> onNotify)
        {
            _handlers[characteristicGuid] = onNotify;
        }

        /// <summary>
        /// The service guid becomes part of the path; a reply that is not 2xx throws
        /// HttpRequestException.
        /// </summary>
        public async Task WriteCharacteristicValueAsync(Guid serviceGuid, Guid characteristicGuid, byte[] data)
        {
            (await _client.PostAsync($"{_path}{serviceGuid}/{characteristicGuid}", new ByteArrayContent(data))).EnsureSuccessStatusCode();
        }

        public async Task DisconnectAsync()
        {
            // Only the first call sends the disconnect request; later calls, or calls after the
            // polling loop has marked the link closed, send nothing. State changes before the
            // request so the loop does not report this close as unintended.
            var wasOpen = State != BleConnectionState.Disconnected;
            State = BleConnectionState.Disconnected;
            if (wasOpen)
            {
                (await _client.PostAsync(_path + "disconnect", null)).EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Hands the notifications on in order until the link closes; a close nobody asked for here is unintended.
        /// </summary>
        private async Task PollNotificationsAsync()
        {
            try
            {
                while (State != BleConnectionState.Disconnected)
                {
                    var response = await _client.GetAsync(_path + "notifications");
                    // A 410 ends the loop normally; the check after the loop then decides whether
                    // the close was unintended.
                    if (response.StatusCode == HttpStatusCode.Gone)
                    {
                        break;
                    }

                    response.EnsureSuccessStatusCode();
                    foreach (var notification in JsonConvert.DeserializeObject<List<KeyValuePair<Guid, byte[]>>>(await response.Content.ReadAsStringAsync()))
                    {
                        // Caught per notification, so one throwing handler neither skips the rest
                        // of the batch nor stops polling.
                        try
                        {
                            if (_handlers.TryGetValue(notification.Key, out var onNotify))
                            {
                                onNotify(notification.Key, notification.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine($"HttpGattServer notification {notification.Key}: {ex}");
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // Reached for a failed request, including the exception EnsureSuccessStatusCode
                // throws for any failing status other than 410.
                Trace.WriteLine($"HttpGattServer link lost: {ex.Message}");
            }

            // Still Connected only when DisconnectAsync was not called, so e.g. a 410 from the
            // emulator after it drops the controller marks the link Disconnected and raises
            // UnintendedDisconnect once.
            if (State == BleConnectionState.Connected)
            {
                State = BleConnectionState.Disconnected;
                UnintendedDisconnect();
            }
        }
    }
}
