/*
 * Plays a controller in memory so the app can run without hardware. A single JObject built from an
 * embedded JSON resource holds the whole state: ReadCommandAsync serialises parts of it and
 * SendStatusCommandAsync merges changes into it, so a later read returns what an earlier write
 * set. Connection calls only change State and never raise UnintendedDisconnect. Firmware and log
 * transfers finish at once with one progress report, and the PIN check compares with a value held
 * in memory that starts as "0".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NodeV2.Service.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NodeV2.Services.Mock
{
    /// <summary>
    /// A link to a pretend controller whose state starts as the embedded ReadAll.json document: reads
    /// answer from that state and writes merge what is under their Set into it.
    /// </summary>
    public class MockDeviceCommunication : IDeviceCommunication
    {
        /// <summary>
        /// Per instance: each new mock starts again from the resource, and writes are kept nowhere
        /// else.
        /// </summary>
        private readonly JObject _state;
        private string _pin = "0";

        public MockDeviceCommunication()
        {
            // When the resource is not in the assembly the stream is null and the StreamReader
            // constructor throws ArgumentNullException.
            using (var stream = GetType().Assembly.GetManifestResourceStream("NodeV2.Services.Mock.ReadAll.json"))
            using (var reader = new StreamReader(stream))
            {
                _state = JObject.Parse(reader.ReadToEnd());
            }
        }

        public PeripheralDevice Peripheral { get; set; }

        public int Rssi => 0;

        public BleConnectionState State { get; private set; } = BleConnectionState.Connected;

        public event Action UnintendedDisconnect = delegate { };

        public event Action<TransferProgress> UploadFirmwareProgress = delegate { };

        public event Action<TransferProgress> DownloadLogProgress = delegate { };

        public void Initialize(CancellationToken cancelToken)
        {
            // Only sets State; Reconnect below likewise returns this same instance, so state and
            // PIN survive a reconnect.
            State = BleConnectionState.Connected;
        }

        public Task DisconnectAsync()
        {
            State = BleConnectionState.Disconnected;
            return Task.FromResult(0);
        }

        public Task<Connection> ReconnectAsync()
        {
            State = BleConnectionState.Connected;
            return Task.FromResult(new Connection { IsSuccessful = true, Device = Peripheral, DeviceCommunication = this });
        }

        /// <summary>
        /// "All" gives the whole document, "Section_X" gives { "X": ... }.
        /// </summary>
        public Task<string> ReadCommandAsync(object command, CancellationToken token)
        {
            // The command is read through its JSON form, so an anonymous object works: Read
            // "Section_Program_A" gives section "Program_A" and the reply {"Program_A": ...};
            // Replace removes every occurrence of the prefix, not only a leading one.
            var read = (string)JObject.FromObject(command)["Read"];
            var section = read.Replace("Section_", string.Empty);
            var reply = read == "All" ? _state : new JObject { [section] = _state[section] };
            // Formatting.None gives compact single-line JSON.
            return Task.FromResult(reply.ToString(Formatting.None));
        }

        public Task SendStatusCommandAsync(object command, CancellationToken token)
        {
            // Objects merge property by property, and arrays are replaced whole instead of
            // appended to. A stored [1,2] merged with [3] gives [3], not [1,2,3], so a
            // twelve-value SeasonAdjustByMonth sent under Controller overwrites the stored one.
            _state.Merge(JObject.FromObject(command)["Set"], new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return Task.FromResult(0);
        }

        public Task UpdateFirmwareAsync(Guid service, byte[] firmwareFile, CancellationToken token)
        {
            // A single report with transferred equal to total, i.e. the whole file at once.
            UploadFirmwareProgress(new TransferProgress { TransferredBytes = firmwareFile.Length, TotalBytes = firmwareFile.Length });
            return Task.FromResult(0);
        }

        public Task UpdateBluetoothFirmwareAsync(byte[] firmwareFile, CancellationToken token)
        {
            // The service guid is unused by the mock, so Bluetooth firmware takes the same path.
            return UpdateFirmwareAsync(Guid.Empty, firmwareFile, token);
        }

        /// <summary>
        /// The pretend controller keeps no log.
        /// </summary>
        public Task<Logs> DownloadLogsAsync(CancellationToken token)
        {
            // A single report with no values set.
            DownloadLogProgress(new TransferProgress());
            return Task.FromResult(new Logs { Count = 0, Log = new List<LogEntry>() });
        }

        public Task<bool> LoginUsingPinAsync(string pin, CancellationToken token)
        {
            // Ordinal comparison; ChangePinAsync replaces the value with no check of its own.
            return Task.FromResult(pin == _pin);
        }

        public Task ChangePinAsync(string pin, CancellationToken token)
        {
            _pin = pin;
            return Task.FromResult(0);
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// Nothing has run on the pretend controller.
        /// </summary>
        public Task<LastRun> ReadLastRunAsync(CancellationToken token)
        {
            return Task.FromResult(new LastRun());
        }
    }
}
