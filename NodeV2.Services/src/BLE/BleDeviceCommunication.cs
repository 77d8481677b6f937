/*
 * Talks to a peripheral over BLE through an IGattServer. JSON commands are serialized, cut into
 * 20-byte chunks and written to the message request characteristic. Replies arrive as
 * notifications that are gathered until a '\0' appears, then handed to a pending read or status
 * completion source. A static semaphore lets one command, log download, last-run read or PIN
 * exchange run at a time, and Initialize must run first because it creates that semaphore and
 * subscribes the message and PIN handlers. Firmware updates send framed blocks and wait for each
 * echoed three-byte signature, while the Bluetooth OTA path streams raw chunks between start and
 * end control writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using NodeV2.Service.Interface;

namespace NodeV2.Services.BLE
{
    /// <summary>
    /// Methods that await the shared semaphore need Initialize to have run on some instance first,
    /// since the static field starts null and WaitAsync on it would throw NullReferenceException.
    /// </summary>
    public class BleDeviceCommunication : IDeviceCommunication
    {
        /// <summary>
        /// Within this class it appears only in ReconnectAsync's trace text; the timeout actually
        /// given to each attempt there is ReconnectInnerTimeout.
        /// </summary>
        internal static TimeSpan ConnectTimeout = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Per-attempt timeout passed to the adapter in ReconnectAsync; the overall loop budget is
        /// three of these plus 10%, so 20 s gives 66 s.
        /// </summary>
        internal static TimeSpan ReconnectInnerTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Chunk size for Bluetooth OTA data writes; a 10,000-byte image becomes 40 chunks of 244
        /// bytes followed by one of 240.
        /// </summary>
        private const int ChunkSize = 244;

        /// <summary>
        /// Used only by ReconnectAsync, which hands this instance back to the adapter so the
        /// adapter can find and connect the device again.
        /// </summary>
        private readonly ICommunicationAdapter _adapter;

        /// <summary>
        /// Holds one pending reset event per expected firmware acknowledgment, keyed by
        /// BitConverter text of three bytes, e.g. "02-05-00" for data block 5; UpdateFirmwareAsync
        /// creates a fresh dictionary for each update.
        /// </summary>
        private Dictionary<string, ManualResetEventSlim> _firmwarePacketAcks;

        /// <summary>
        /// Static, so one semaphore is shared by every instance; Initialize replaces it and Cleanup
        /// can set it to null, which is why the finally blocks release it with ?.
        /// </summary>
        private static SemaphoreSlim _singleCommandSemaphore;

        /// <summary>
        /// Chunk size for JSON command writes to the message request characteristic; a 45-byte
        /// command goes out as 20, 20 and 5 bytes.
        /// </summary>
        internal const int MaxChunkSize = 20;

        /// <summary>
        /// Controller and bootloader firmware framing: every write is a 4-byte header plus up to
        /// 151 data bytes, and TOTAL_BLOCK_SIZE is their sum, so each write is 155 bytes long with
        /// zero padding after a short last block.
        /// </summary>
        private static int DATA_BLOCK_SIZE = 151;
        private static int HEADER_BLOCK_SIZE = 4;
        private static int TOTAL_BLOCK_SIZE = 155;
        
        /// <summary>
        /// The signal we are waiting for when we are not using notification. We will get a result later.
        /// </summary>
        private TaskCompletionSource<string> _tcsRead;
        /// <summary>
        /// The result we get from the device with the last message we received. 0=success any other value failure.
        /// </summary>
        private TaskCompletionSource<int> _tcsStatus;
        private const string malformedCycleSoak = "\"Cycl\"Soak\":0";
        private const string malformedSeasonAdjustByMonth = "\"SeasonAdjustByMonthEnable\"";
        private const string malformedSeasonAdjustByMonth1 = "\"SeasonAdjustByMonthEnabl\"";
        private const string malformedStationState = "\"St\"Remaining\":0";
        /// <summary>
        /// One reset event per PIN reply type the code is waiting for; created lazily by
        /// CreatePinPacketAckEvent and set by PinServiceOnNotify when a packet of that type
        /// arrives.
        /// </summary>
        private Dictionary<PinMessageType, ManualResetEventSlim> _pinPacketAcks;
        private ushort _actualPin;
        /// <summary>
        /// The most recently decoded PIN packet; cleared before each PIN write and filled by the
        /// notify handler, then returned by WaitForPinEventAsync.
        /// </summary>
        private DevicePinInfo _incomingPinInfo;

        /// <summary>
        /// The OTA service is not set up by Initialize, so it is added here before any chunk is
        /// written to it.
        /// </summary>
        public async Task UpdateBluetoothFirmwareAsync(byte[] firmwareFile, CancellationToken token)
        {
            GattServer.InitializeAdditionalService(BleGuids.BluetoothOtaFirmwareService);
            await SendBluetoothFirmwarePacketsAsync(firmwareFile, token);
        }

        /// <summary>
        /// Writes the start control byte 0x00, then every data chunk, then the end byte 0x03;
        /// unlike the controller update, no per-chunk acknowledgment is awaited, only the
        /// completion of each write.
        /// </summary>
        internal async Task SendBluetoothFirmwarePacketsAsync(byte[] firmwareFile, CancellationToken token)
        {
            //  Send START  1 0x00
            await WriteOtaControl(0x00);

            var chunks = ChunkBytesIntoPackets(firmwareFile, ChunkSize);
            var sw = Stopwatch.StartNew();
            int dataBytesSent = 0;
            foreach (var chunk in chunks)
            {
                // Cancellation is checked before each chunk; cancelling midway throws
                // OperationCanceledException and the end control byte is not written.
                token.ThrowIfCancellationRequested();
                await GattServer.WriteCharacteristicValueAsync(BleGuids.BluetoothOtaFirmwareService,
                    BleGuids.BluetoothOtaDataCharacteristic, chunk);
                dataBytesSent += chunk.Length;
                // Progress counts actual bytes, so for a 10,000-byte image the reports go 244,
                // 488, … up to 10,000 after the last 240-byte chunk.
                UploadFirmwareProgress?.Invoke(
                    new TransferProgress { TransferredBytes = dataBytesSent, TotalBytes = firmwareFile.Length });
            }

            sw.Stop();
            Trace.WriteLine($"BleDeviceCommunications UpdateFirmwareAsync Sending all packets took {sw.Elapsed}");

            //  Send END  3 0x00
            await WriteOtaControl(0x03);
        }

        /// <summary>
        /// Writes a single-byte control value to the OTA control characteristic; the data
        /// characteristic is only used for image bytes.
        /// </summary>
        private async Task WriteOtaControl(byte ctrl)
        {
            Trace.WriteLine($"writeOtaControl", "Called");

            var buffer = new byte[] {ctrl};
            await GattServer.WriteCharacteristicValueAsync(BleGuids.BluetoothOtaFirmwareService,
                BleGuids.BluetoothOtaControlCharacteristic, buffer);
        }

        /// <summary>
        /// Both events start with an empty delegate, so they hold at least one handler unless every
        /// handler, including that empty one, is later removed.
        /// </summary>
        public event Action<TransferProgress> DownloadLogProgress = delegate { };

        public event Action<TransferProgress> UploadFirmwareProgress = delegate { };

        /// <summary>
        /// Gathers decoded notification text until a '\0' marks the end of a reply; also serves as
        /// the lock object for MessageServiceOnNotify and is cleared by the result handlers.
        /// </summary>
        private readonly StringBuilder _messageNotificationStream = new StringBuilder();

        /// <summary>
        /// Forwards subscriptions straight to the GATT server; add dereferences GattServer without
        /// a check, while remove tolerates null because DisconnectAsync clears the property.
        /// </summary>
        public event Action UnintendedDisconnect
        {
            add => GattServer.UnintendedDisconnect += value;
            remove
            {
                if (GattServer != null)
                    GattServer.UnintendedDisconnect -= value;
            }
        }

        /// <summary>
        /// Only stores dependencies; no connection, semaphore or notification subscription exists
        /// until Initialize is called.
        /// </summary>
        public BleDeviceCommunication(ICommunicationAdapter adapter,
            PeripheralDevice peripheral,
            IGattServer gattServer,
            ITraceLog traceLog)
        {
            Trace.WriteLine($"BleDeviceCommunication ctor {GetHashCode()}");
            _adapter = adapter;
            Peripheral = peripheral;
            GattServer = gattServer;
            TraceLog = traceLog;
        }
        
        public PeripheralDevice Peripheral { get; set; }

        /// <summary>
        /// Set to null by DisconnectAsync; after that State reads Disconnected, Rssi reads
        /// int.MinValue, and SendCommandAsync refuses to send.
        /// </summary>
        public IGattServer GattServer { get; set; }
        public ITraceLog TraceLog { get; }
        public BleConnectionState State => GattServer?.State ?? BleConnectionState.Disconnected;

        /// <summary>
        /// int.MinValue stands in for "no signal reading" when there is no GATT server.
        /// </summary>
        public int Rssi => GattServer?.Rssi ?? int.MinValue;
        
        /// <summary>
        /// Called when a communication object is created; allows the object to set up
        /// any needed memory or feature flags.
        /// Not the same as Connect; this will be called before we try to connect.
        /// </summary>
        public void Initialize(CancellationToken cancelToken)
        {
            // Because the field is static, this replaces the semaphore for every instance; callers
            // already waiting on the previous semaphore keep waiting on that one.
            _singleCommandSemaphore = new SemaphoreSlim(1, 1);

            Trace.WriteLine(
                $"BleDeviceCommunication Initialize {Thread.CurrentThread.ManagedThreadId}");
            // Characteristics are set up before the PIN and message notifications are subscribed,
            // so the notify calls have characteristics to attach to.
            GattServer.InitializeCharacteristics(cancelToken);
            GattServer.NotifyCharacteristicValue(BleGuids.PinService, BleGuids.PinServiceCharacteristic, cancelToken,
                PinServiceOnNotify);
            GattServer.NotifyCharacteristicValue(BleGuids.MessageService, BleGuids.MessageResponseCharacteristic, cancelToken,
                MessageServiceOnNotify);
        }

        /// <summary>
        /// Maps a service to the characteristic that requests are written to; the PIN service uses
        /// one characteristic for both writes and notifications, and any other service, such as the
        /// Bluetooth OTA service, throws.
        /// </summary>
        private Guid GetRequestCharacteristicFromService(Guid service)
        {
            if(service == BleGuids.MessageService)
                return BleGuids.MessageRequestCharacteristic;
            else if(service == BleGuids.ControllerFirmwareService)
                return BleGuids.ControllerFirmwareRequestCharacteristic;
            else if (service == BleGuids.BootloaderFirmwareService)
                return BleGuids.BootloaderFirmwareRequestCharacteristic;
            else if (service == BleGuids.PinService)
                return BleGuids.PinServiceCharacteristic;
            else
                throw new Exception("Unknown service characteristic");
        }
        
        /// <summary>
        /// Retries the adapter's find-and-connect until an attempt returns without throwing or the
        /// 66 s budget runs out; a returned result is passed back even when IsSuccessful is false,
        /// and null means every attempt threw.
        /// </summary>
        public async Task<Connection> ReconnectAsync()
        {
            var sw = Stopwatch.StartNew();
            Trace.WriteLine($"BleDeviceCommunication ReconnectAsync Starting {sw.Elapsed}");

            var connectTimeout = ReconnectInnerTimeout;

            // Three inner timeouts plus a 10% buffer: 20 s gives 60 s, plus 6 s, for 66 s in all.
            var totalTimeout = connectTimeout + connectTimeout + connectTimeout;
            // Buffer the timeout
            totalTimeout = totalTimeout.Add(TimeSpan.FromSeconds(totalTimeout.TotalSeconds * .10));
            while (sw.Elapsed < totalTimeout)
            {
                Trace.WriteLine(
                    $"BleDeviceCommunication ReconnectAsync Attempting to connect {sw.Elapsed} < {ConnectTimeout}");
                try
                {
                    // Each attempt is bounded by connectTimeout inside the adapter; the loop
                    // condition is only checked between attempts, so the last attempt can run past
                    // the total budget.
                    var connectResult = await _adapter.FindAndConnectToDeviceAsync(this, connectTimeout);

                    Trace.WriteLine(
                        $"BleDeviceCommunication ReconnectAsync Attempted to reconnect; state is {connectResult.IsSuccessful} | {sw.Elapsed}");
                    Trace.WriteLine(
                        $"BleDeviceCommunication ReconnectAsync IsConnected={connectResult.IsSuccessful}");
                    return connectResult;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(
                        $"BleDeviceCommunication ReconnectAsync Attempted to connect but threw an error: {e.Message} {sw.Elapsed}");
                    // A failed attempt is retried at once with no delay between attempts.
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Repeated calls are harmless: once GattServer is null, later calls only write a trace
        /// line.
        /// </summary>
        public async Task DisconnectAsync()
        {
            Trace.WriteLine("Attempting to disconnect");
            if (GattServer != null)
            {
                await GattServer.DisconnectAsync();
                Trace.WriteLine("GattServer disconnected");
                // Clearing the property makes State report Disconnected and stops the
                // UnintendedDisconnect remover from dereferencing a disposed server.
                GattServer = null;
            }
            else
            {
                Trace.WriteLine("GattServer is null");
            }
        }

        /// <summary>
        /// Releases the shared semaphore only when it is currently held (count 0) and then drops
        /// it; a free semaphore is left in place, and commands still running finish through their
        /// null-safe Release calls.
        /// </summary>
        public void Cleanup()
        {
            if (_singleCommandSemaphore?.CurrentCount == 0)
            {
                Trace.WriteLine("### singleCommandSemaphore.Release");
                _singleCommandSemaphore.Release();
                _singleCommandSemaphore = null;
            }
        }

        /// <summary>
        /// Runs the controller or bootloader update: subscribe to the response characteristic, send
        /// a first packet with the block count, send each data block and wait for its
        /// acknowledgment, send the last packet, then send the flash command.
        /// </summary>
        public async Task UpdateFirmwareAsync(Guid firmwareService, byte[] fileData, CancellationToken token)
        {
            if (firmwareService == BleGuids.ControllerFirmwareService)
            {
                GattServer.InitializeAdditionalService(BleGuids.ControllerFirmwareService);
                GattServer.NotifyCharacteristicValue(BleGuids.ControllerFirmwareService,
                    BleGuids.ControllerFirmwareResponseCharacteristic, token, FirmwareServiceOnNotify);
            }

            if (firmwareService == BleGuids.BootloaderFirmwareService)
            {
                GattServer.InitializeAdditionalService(BleGuids.BootloaderFirmwareService);
                GattServer.NotifyCharacteristicValue(BleGuids.BootloaderFirmwareService,
                    BleGuids.BootloaderFirmwareResponseCharacteristic, token, FirmwareServiceOnNotify);
            }
            
            // The three buffers are reused for every packet; each send method clears what it needs
            // before filling them.
            byte[] header = new byte[HEADER_BLOCK_SIZE];
            byte[] buffer = new byte[DATA_BLOCK_SIZE];
            byte[] finalbuffer = new byte[TOTAL_BLOCK_SIZE];

            long fileSize = fileData.Length;

            // Block count rounds up, so a 1,000-byte file gives ceil(1000 / 151) = 7 blocks: six
            // of 151 bytes and one of 94.
            int blockCount = (int)Math.Ceiling((double)fileSize / DATA_BLOCK_SIZE);

            _firmwarePacketAcks = new Dictionary<string, ManualResetEventSlim>();

            // The first packet must be acknowledged before any data block is sent, since it
            // carries the block count.
            await SendFirstFirmwarePacket(firmwareService,header,buffer,finalbuffer,blockCount,token);

            var firmwarePackets = ChunkBytesIntoPackets(fileData, DATA_BLOCK_SIZE);
            var sw = Stopwatch.StartNew();
            int dataBytesSent = 0;
            int blockID = 0;
            foreach (var packet in firmwarePackets)
            {
                token.ThrowIfCancellationRequested();
                // Each block waits for its own acknowledgment before the next is written, so only
                // one data block is outstanding at a time.
                await SendFirmwareDataPacket(firmwareService, header, finalbuffer, blockID, packet);
                dataBytesSent += packet.Length;
                blockID++;
                UploadFirmwareProgress?.Invoke(new TransferProgress{TransferredBytes= dataBytesSent, TotalBytes = fileSize});
            }
            sw.Stop();
            Trace.WriteLine($"BleDeviceCommunications UpdateFirmwareAsync Sending all packets took {sw.Elapsed}");

            // Block IDs run 0 to blockCount − 1, and the last packet follows the final block.
            await SendLastFirmwarePacket(firmwareService, header, finalbuffer, token);
            
            // Marking the connection as disconnecting before the flash command makes
            // SendCommandAsync refuse any new command from then on.
            GattServer.State = BleConnectionState.Disconnecting;

            // The flash acknowledgment is given up to one minute instead of the usual 15 seconds.
            await SendFlashCommandAsync(firmwareService, header, finalbuffer, token);
        }

        /// <summary>
        /// Frames the first packet as four fixed header bytes, the fourth being the data block size
        /// 151, followed by the block count in little-endian order; 700 blocks gives data bytes
        /// 0xBC, 0x02.
        /// </summary>
        private async Task SendFirstFirmwarePacket(Guid firmwareService,byte[] header, byte[] buffer, byte[] finalbuffer, int blockCount, CancellationToken token)
        {
            // Clearing keeps the rest of the 155-byte frame and data area at zero, so only the
            // header and the two count bytes are non-zero.
            Array.Clear(finalbuffer, 0, TOTAL_BLOCK_SIZE);
            Array.Clear(buffer, 0, DATA_BLOCK_SIZE);

            header[0] = 0x01;
            header[1] = 0x01;
            header[2] = 0x03;
            header[3] = (byte) DATA_BLOCK_SIZE;
            buffer[0] = (byte) (blockCount & 0xFF);
            buffer[1] = (byte) ((blockCount >> 8) & 0xFF);

            Array.Copy(header, 0, finalbuffer, 0, header.Length);
            Array.Copy(buffer, 0, finalbuffer, header.Length, buffer.Length);

            token.ThrowIfCancellationRequested();
            // The expected acknowledgment is the first header byte followed by two zeros,
            // "01-00-00", not the header's own second and third bytes.
            var packetSignature = new byte[]{header[0],0,0};
            var signature = CreateFirmwarePacketAckEvent(packetSignature, 0, 3);
            var sw = Stopwatch.StartNew();
            await GattServer.WriteCharacteristicValueAsync(firmwareService,
                GetRequestCharacteristicFromService(firmwareService), finalbuffer);
            // Uses the default 15 s wait; the trace line counts this wait as the device's flash
            // erase time.
            await WaitForFirmwarePacketAckEventAsync(signature);
            sw.Stop();
            Trace.WriteLine($"BleDeviceCommunications SendFirstFirmwarePacket and waiting for SPI flash full ERASE took {sw.Elapsed}");

        }

        /// <summary>
        /// BitConverter.ToString yields upper-case hex pairs joined by hyphens, e.g. {2, 5, 0}
        /// gives "02-05-00"; an existing event with the same key is replaced.
        /// </summary>
        private string CreateFirmwarePacketAckEvent(byte[] packetSignature, int startIndex, int length)
        {
            var signature = BitConverter.ToString(packetSignature, startIndex, length);
            _firmwarePacketAcks[signature] = new ManualResetEventSlim();
            return signature;
        }

        /// <summary>
        /// Waits on the event's wait handle through the AsTask extension with a 15 s default; the
        /// entry is removed in finally whether or not the wait completes, and an unregistered
        /// signature throws KeyNotFoundException.
        /// </summary>
        private async Task WaitForFirmwarePacketAckEventAsync(string packetSignature, TimeSpan? timeout = null)
        {
            timeout = timeout ?? TimeSpan.FromSeconds(15);
            var manualResetEvent = _firmwarePacketAcks[packetSignature];
            try
            {
                await manualResetEvent.WaitHandle.AsTask(timeout.Value);
            }
            finally
            {
                _firmwarePacketAcks.Remove(packetSignature);
            }
        }

        /// <summary>
        /// Frames a data block as 0x02, the low and high bytes of blockID, and the data length,
        /// then the data; block 300 with 151 bytes gives header 02-2C-01-97 and the acknowledgment
        /// key "02-2C-01".
        /// </summary>
        private async Task SendFirmwareDataPacket(Guid firmwareService,byte[] header, byte[] finalbuffer, int blockID, byte[] packet)
        {
            Array.Clear(finalbuffer, 0, TOTAL_BLOCK_SIZE);

            header[0] = 0x02;
            header[1] = (byte) (blockID & 0xFF);
            header[2] = (byte) ((blockID >> 8) & 0xFF);
            // The data length fits a byte because every chunk is at most 151 bytes.
            header[3] = (byte) packet.Length;

            Array.Copy(header, 0, finalbuffer, 0, header.Length);
            Array.Copy(packet, 0, finalbuffer, header.Length, packet.Length);

            var signature = CreateFirmwarePacketAckEvent(header, 0, 3);
            await GattServer.WriteCharacteristicValueAsync(firmwareService,
                GetRequestCharacteristicFromService(firmwareService), finalbuffer);
            await WaitForFirmwarePacketAckEventAsync(signature);
        }

        /// <summary>
        /// The last packet is an all-zero frame except for 0x03 in the first byte, acknowledged as
        /// "03-00-00".
        /// </summary>
        private async Task SendLastFirmwarePacket(Guid firmwareService, byte[] header, byte[] finalbuffer, CancellationToken token)
        {
            Array.Clear(header, 0, HEADER_BLOCK_SIZE);
            Array.Clear(finalbuffer, 0, TOTAL_BLOCK_SIZE);
            header[0] = 0x03;
            Array.Copy(header, 0, finalbuffer, 0, header.Length);

            var packetSignature = new byte[]{header[0],0,0};
            var signature = CreateFirmwarePacketAckEvent(packetSignature, 0, 3);
            var sw = Stopwatch.StartNew();
            await GattServer.WriteCharacteristicValueAsync(firmwareService,
                GetRequestCharacteristicFromService(firmwareService), finalbuffer);
            await WaitForFirmwarePacketAckEventAsync(signature);
            sw.Stop();
            
        }
        
        /// <summary>
        /// The flash command is an all-zero frame except for 0x04 in the first byte, acknowledged
        /// as "04-00-00" with a one-minute wait.
        /// </summary>
        private async Task SendFlashCommandAsync(Guid firmwareService, byte[] header, byte[] finalbuffer,
            CancellationToken token)
        {
            Array.Clear(header, 0, HEADER_BLOCK_SIZE);
            Array.Clear(finalbuffer, 0, TOTAL_BLOCK_SIZE);
            header[0] = 0x04;

            Array.Copy(header, 0, finalbuffer, 0, header.Length);
            
            var sw = Stopwatch.StartNew();
            var signature = CreateFirmwarePacketAckEvent(header, 0, 3);
            await GattServer.WriteCharacteristicValueAsync(firmwareService,
                GetRequestCharacteristicFromService(firmwareService), finalbuffer);
            await WaitForFirmwarePacketAckEventAsync(signature, TimeSpan.FromMinutes(1));
            sw.Stop();
            
            Trace.WriteLine($"BleDeviceCommunications Send FlashCommand Packet took {sw.Elapsed}");
        }

        /// <summary>
        /// Converts the whole notification to text, so it only matches a notification of exactly
        /// three bytes equal to a pending signature; a four-byte reply such as "02-05-00-00"
        /// matches nothing and is only traced.
        /// </summary>
        private void FirmwareServiceOnNotify(Guid guid, byte[] bytes)
        {
            var signature = BitConverter.ToString(bytes);
            if (_firmwarePacketAcks.TryGetValue(signature, out var manualResetEvent))
            {
                manualResetEvent.Set();
            }
            Trace.WriteLine($"BleDeviceCommunications FirmwareServiceOnNotify {bytes.Length} {signature}");
        }

        /// <summary>
        /// Sends a command and returns the next reply that is not classed as a status, raw; the
        /// wait ends only on a reply or on the token, and cancellation throws
        /// TaskCanceledException.
        /// </summary>
        public async Task<string> ReadCommandAsync(object readCommand, CancellationToken token)
        {
            Trace.WriteLine("### singleCommandSemaphore.WaitAsync");
            // Acquired outside the try, so a cancellation during the wait throws without reaching
            // the finally and does not release a semaphore it never held.
            await _singleCommandSemaphore.WaitAsync(token);

            try
            {
                // The completion source is created before sending so that a reply arriving while
                // chunks are still being written has something to complete.
                _tcsRead = new TaskCompletionSource<string>();

                Trace.WriteLine($"### BleDeviceCommunication ReadCommandAsync thread={Thread.CurrentThread.ManagedThreadId} tcs={_tcsRead.GetHashCode()}");

                await SendCommandAsync(readCommand);

              
                // token.WaitHandle.AsTask() only finishes on cancellation, so this comparison
                // tells a real reply apart from a cancel.
                if (await Task.WhenAny(_tcsRead.Task, token.WaitHandle.AsTask()) == _tcsRead.Task)
                {
                    var result = _tcsRead.Task.Result;
                    _tcsRead = null;
                    return result;
                }

                throw new TaskCanceledException();
            }
            finally
            {
                Trace.WriteLine("### singleCommandSemaphore.Release");
                _singleCommandSemaphore?.Release();
            }
        }

        /// <summary>
        /// Like ReadCommandAsync, but waits for a status reply; status 0 returns, any other value
        /// throws, and a reply that HandleStatusResult could not parse makes .Result throw
        /// AggregateException.
        /// </summary>
        public async Task SendStatusCommandAsync(object command, CancellationToken token)
        {
            Trace.WriteLine("### singleCommandSemaphore.WaitAsync");
            await _singleCommandSemaphore.WaitAsync(token);

            try
            {
                _tcsStatus = new TaskCompletionSource<int>();
                
                await SendCommandAsync(command);

                if (await Task.WhenAny(_tcsStatus.Task, token.WaitHandle.AsTask()) == _tcsStatus.Task)
                {
                    if (_tcsStatus.Task.Result != 0)
                    {
                        throw new Exception("Non zero status result");
                    }
                    
                    _tcsStatus = null;
                    return;
                }

                throw new TaskCanceledException();
            }
            finally
            {
                Trace.WriteLine("### singleCommandSemaphore.Release");
                _singleCommandSemaphore?.Release();
            }
        }

        /// <summary>
        /// Not guarded by the semaphore; callers serialize access. It refuses to write when there
        /// is no server or it is disconnected or disconnecting, then writes the UTF-8 JSON in
        /// 20-byte chunks one after another.
        /// </summary>
        internal async Task SendCommandAsync(object command)
        {
            // Throw here rather than allowing the BLE package to crash. 
            if (GattServer == null || GattServer.State == BleConnectionState.Disconnected || GattServer.State == BleConnectionState.Disconnecting)
            {

                throw new Exception("GattServer State: " + (GattServer?.State.ToString() ?? "NULL"));
            }

            var text = JsonConvert.SerializeObject(command);
            Trace.WriteLine($"BleDeviceCommunication SendCommandAsync thread={Thread.CurrentThread.ManagedThreadId} {text}");
            var bytes = ChunkBytesIntoPackets(Encoding.UTF8.GetBytes(text), MaxChunkSize);

            foreach (var chunk in bytes)
            {
                await SendChunkAsync(chunk);
            }
        }

        /// <summary>
        /// Lazy iterator: it yields full chunks while more than chunkSize bytes remain, then the
        /// rest; 40 bytes in 20-byte chunks gives one chunk from the loop and the second from the
        /// remainder branch, and an empty array yields nothing.
        /// </summary>
        internal static IEnumerable<byte[]> ChunkBytesIntoPackets(byte[] bytes, int chunkSize = 20)
        {
            int index = 0;
            while (bytes.Length - index > chunkSize)
            {
                var chunk = new byte[chunkSize];
                Buffer.BlockCopy(bytes, index, chunk, 0, chunkSize);
                index += chunkSize;
                yield return chunk;
            }

            if (bytes.Length - index > 0)
            {
                var length = bytes.Length - index;
                var chunk = new byte[length];
                Buffer.BlockCopy(bytes, index, chunk, 0, length);
                yield return chunk;
            }
        }

        internal async Task SendChunkAsync(byte[] chunk)
        {
            await GattServer.WriteCharacteristicValueAsync(BleGuids.MessageService, BleGuids.MessageRequestCharacteristic,
                chunk);
        }

        /// <summary>
        /// Called for each message notification; the lock keeps overlapping callbacks from
        /// interleaving their appends and the clears done by the handlers.
        /// </summary>
        internal void MessageServiceOnNotify(Guid guid, byte[] bytes)
        {
            lock (_messageNotificationStream)
            {
                var notificationString = Encoding.UTF8.GetString(bytes);
                Trace.WriteLine($"BleDeviceCommunication MessageServiceOnNotify {Thread.CurrentThread.ManagedThreadId} {bytes.Length} {notificationString}");
                // The byte and character counts differ when the chunk holds characters that UTF-8
                // encodes in more than one byte.
                if (bytes.Length != notificationString.Length)
                {
                    Trace.WriteLine($"BleDeviceCommunication MessageServiceOnNotify bytes.Length({bytes.Length}) != notificationString.Length({notificationString.Length})");
                }

                // A notification could contain multiple \0; 
                var indexOfEnd = notificationString.IndexOf('\0');
                // Logs when the terminator is not the last character; the text after it is still
                // appended and ends up in the same reply.
                if (indexOfEnd >= 0 && indexOfEnd < notificationString.Length - 1)
                {
                    Trace.WriteLine($"BleDeviceCommunication MessageServiceOnNotify indexOfEnd({indexOfEnd}) > 0 && < {notificationString.Length-1}");
                }
                _messageNotificationStream.Append(notificationString);
                // Only a notification holding '\0' completes a reply; until then text keeps piling
                // up in the buffer.
                if (indexOfEnd >= 0) // We receive a \0 with this character
                {
                    var stringResult = _messageNotificationStream.ToString();
                    
                    // The pattern is not anchored, so any '{' followed by optional whitespace and
                    // "Status" anywhere in the reply, e.g. {"Status":0}, sends it to the status
                    // handler; everything else is treated as read data.
                    var match = Regex.IsMatch(stringResult, @"{\s*""Status""", RegexOptions.None);
                    if (match)
                        HandleStatusResult(stringResult);
                    else
                        HandleReadResult(stringResult);
                }
            }
        }


        /// <summary>
        /// TrySetResult does nothing when no read is pending or the source has already completed;
        /// the buffer is cleared either way so the next reply starts empty.
        /// </summary>
        private void HandleReadResult(string result)
        {
            Trace.WriteLine($"### BleDeviceCommunication HandleReadResult thread={Thread.CurrentThread.ManagedThreadId} tcs={_tcsRead?.GetHashCode()}");

            _tcsRead?.TrySetResult(result);
            _messageNotificationStream.Clear();

        }

        /// <summary>
        /// Runs inside the notification lock; the reply is parsed as StatusResponse and its Status
        /// goes to a pending status wait, while a parse failure is reported to App Center Analytics
        /// and faults that wait.
        /// </summary>
        private void HandleStatusResult(string result)
        {
            try
            {
                Trace.WriteLine("BleDeviceCommunication HandleStatusResult: " + result);

                StatusResponse statusResponse = JsonConvert.DeserializeObject<StatusResponse>(result);
                
                // Traces a status that arrived while only a read was pending; ReadLastRunAsync
                // sets both sources, so it never triggers this trace.
                if (_tcsStatus == null && _tcsRead != null)
                {
                    Trace.WriteLine($"### BleDeviceCommunication Received a Status from Read!!! thread={Thread.CurrentThread.ManagedThreadId}");
                }

                _tcsStatus?.TrySetResult(statusResponse.Status);
            }
            catch (Exception e)
            {
                var properties = new Dictionary<string,string> {{"Exception", e.Message}};
                Analytics.TrackEvent("HandleStatusResult",properties);

                _tcsStatus?.TrySetException(e);
            }
            finally
            {
                // Cleared in finally so a bad reply cannot leak into the next one.
                _messageNotificationStream.Clear();
            }
        }

        /// <summary>
        /// Same pattern as ReadCommandAsync using the ReadLog command, with the raw reply parsed as
        /// Logs; _tcsRead is also cleared in finally, so a cancelled download leaves no pending
        /// read behind.
        /// </summary>
        public async Task<Logs> DownloadLogsAsync(CancellationToken token)
        {
            await _singleCommandSemaphore.WaitAsync(token);
            try
            {
                _tcsRead = new TaskCompletionSource<string>();

                await SendCommandAsync(Commands.ReadLog);

              
                if (await Task.WhenAny(_tcsRead.Task, token.WaitHandle.AsTask()) == _tcsRead.Task)
                {
                    var result = _tcsRead.Task.Result;
                    Trace.WriteLine($"### BleDeviceCommunication DownloadLogsAsync TCS nulled thread={Thread.CurrentThread.ManagedThreadId}");
                    _tcsRead = null;
                    return JsonConvert.DeserializeObject<Logs>(result);
                }

                throw new TaskCanceledException();
            }
            finally
            {
                _tcsRead = null;

                _singleCommandSemaphore?.Release();
            }
        }

        /// <summary>
        /// Waits for either a data reply or a status reply; only a data reply is parsed as LastRun,
        /// while a status reply, whatever its value, ends in TaskCanceledException just as
        /// cancellation does.
        /// </summary>
        public async Task<LastRun> ReadLastRunAsync(CancellationToken token)
        {
            Trace.WriteLine("### singleCommandSemaphore.WaitAsync");
            await _singleCommandSemaphore.WaitAsync(token);

            try
            {
                _tcsRead = new TaskCompletionSource<string>();
                _tcsStatus = new TaskCompletionSource<int>();

                Trace.WriteLine($"### BleDeviceCommunication ReadCommandAsync thread={Thread.CurrentThread.ManagedThreadId} tcs={_tcsRead.GetHashCode()}");

                await SendCommandAsync(Commands.ReadLastRun);

              
                if (await Task.WhenAny(_tcsRead.Task, _tcsStatus.Task, token.WaitHandle.AsTask()) == _tcsRead.Task)
                {
                    var result = _tcsRead.Task.Result;
                    var lastrun = JsonConvert.DeserializeObject<LastRun>(result);
                    return lastrun;
                }

                throw new TaskCanceledException();
            }
            finally
            {
                // Both sources are cleared on every exit so later replies find nothing pending.
                _tcsRead = null;
                _tcsStatus = null;
                Trace.WriteLine("### singleCommandSemaphore.Release");
                _singleCommandSemaphore?.Release();
            }
        }

        #region Pin

        /// <summary>
        /// The setter logs that a PIN was set but not its value.
        /// </summary>
        public ushort ActualPin { get => _actualPin; 
            set
            {
                _actualPin = value;
                Trace.WriteLine("BleDeviceCommunication Actual PIN set");
            } }

        /// <summary>
        /// A null PIN returns false without touching the device; otherwise a failed challenge
        /// request throws, and the final challenge result decides between true and false.
        /// </summary>
        public async Task<bool> LoginUsingPinAsync(string pin, CancellationToken token)
        {
            if (pin == null)
            {
                return false;
            }
            
            await _singleCommandSemaphore.WaitAsync(token);

            try
            {
                // ushort.Parse throws FormatException or OverflowException for text like "abc" or
                // "70000", after the semaphore is held; the finally releases it.
                ActualPin = ushort.Parse(pin);
                await SendLoginRequestAsync();

                // The event for this reply was registered inside SendLoginRequestAsync before the
                // write, so a fast reply is not missed.
                var dp = await WaitForPinEventAsync(PinMessageType.LoginChallengeRequest);
                if (dp.result != 0) 
                {
                    throw new Exception("Login ChallengeRequest failed");
                }

                await SendLoginChallengeResponseAsync(dp);
                dp = await WaitForPinEventAsync(PinMessageType.LoginChallengeResult);
                Trace.WriteLine($"LoginUsingPinAsync LoginChallengeResult success={dp.result == 0}");
                
                if (dp.result != 0) 
                {
                    return false;
                }

                return true;
            }
            finally
            {
                _singleCommandSemaphore?.Release();
            }
        }

        /// <summary>
        /// A null PIN returns silently; otherwise both the challenge request and the challenge
        /// result must report 0, or an exception is thrown.
        /// </summary>
        public async Task ChangePinAsync(string newPin, CancellationToken token)
        {
            if (newPin == null)
            {
                return;
            }

            await _singleCommandSemaphore.WaitAsync(token);

            try
            {
                // The new PIN becomes ActualPin before the exchange and is the value encoded into
                // the challenge response; it stays set even if the exchange fails.
                ActualPin = ushort.Parse(newPin);

                await SendChangePinRequestAsync();

                var dp = await WaitForPinEventAsync(PinMessageType.ChangePinChallengeRequest);
                if (dp.result != 0) 
                {
                    throw new Exception("Change PIN ChallengeRequest failed");
                }

                await SendChangePinChallengeResponseAsync(dp);
                dp = await WaitForPinEventAsync(PinMessageType.ChangePinChallengeResult);
                if (dp.result != 0) 
                {
                    throw new Exception("Change PIN ChallengeResult failed");
                }
            }
            finally
            {
                _singleCommandSemaphore?.Release();
            }
        }

        /// <summary>
        /// Unmasks and parses a PIN packet, then signals the waiter for its packet type; any
        /// exception, including a type with no registered event, is logged rather than thrown, so
        /// the waiter runs into its 15 s wait instead.
        /// </summary>
        internal void PinServiceOnNotify(Guid guid, byte[] bytes)
        {
            try
            {
                Trace.WriteLine($"BleDeviceCommunication PinServiceOnNotify Pin acks {BitConverter.ToString(bytes)}");
                // Exactly Marshal.SizeOf(DevicePinInfo) bytes are unmasked; a shorter notification
                // makes MessageEncryptDecrypt throw IndexOutOfRangeException, which the catch
                // logs.
                byte[] decryptBuffer = MessageEncryptDecrypt(bytes, (byte)Marshal.SizeOf(typeof(DevicePinInfo)));
                _incomingPinInfo = DevicePinInfo.FromBytes(decryptBuffer);

                PinMessageType messageType = (PinMessageType)_incomingPinInfo.packetType;
                Trace.WriteLine($"BleDeviceCommunication PinServiceOnNotify Received {messageType}");

                _pinPacketAcks[messageType].Set();
            }
            catch (Exception ex)
            {
                TraceLog.LogError(ex,$"BleDeviceCommunication PinServiceOnNotify {ex}");
            }
        }

        /// <summary>
        /// The login request carries only its packet type; the reply event is registered before the
        /// write so the notification always finds a dictionary entry.
        /// </summary>
        private async Task SendLoginRequestAsync()
        {
            DevicePinInfo dp = new DevicePinInfo {packetType = (byte)PinMessageType.LoginRequest};

            byte[] buf = dp.ToBytes();
            byte[] encryptedData = MessageEncryptDecrypt(buf, (byte)buf.Length); 
            Trace.WriteLine($"{PinMessageType.LoginRequest}: {BitConverter.ToString(encryptedData)}");

            CreatePinPacketAckEvent(PinMessageType.LoginChallengeRequest);
            await GattServer.WriteCharacteristicValueAsync(BleGuids.PinService, BleGuids.PinServiceCharacteristic, encryptedData);
        }

        /// <summary>
        /// Echoes the device's random number and sends the PIN XORed with it; PIN 1234 (0x04D2)
        /// with random 0x00FF goes out as 0x042D.
        /// </summary>
        private async Task SendLoginChallengeResponseAsync(DevicePinInfo dp)
        {
            DevicePinInfo newDp = new DevicePinInfo();
            newDp.packetType = (byte)PinMessageType.LoginChallengeResponse;
            newDp.randomNumber = dp.randomNumber;
            newDp.pin = PinEncryptDecrypt(ActualPin, dp.randomNumber);
            byte[] DpBytes = newDp.ToBytes();
            byte[] encryptedData = MessageEncryptDecrypt(DpBytes, (byte)Marshal.SizeOf(newDp));
            Trace.WriteLine($"{PinMessageType.LoginChallengeResponse}");

            CreatePinPacketAckEvent(PinMessageType.LoginChallengeResult);
            await GattServer.WriteCharacteristicValueAsync(BleGuids.PinService, BleGuids.PinServiceCharacteristic, encryptedData);
        }

        /// <summary>
        /// Replaces any earlier event for the same type and resets the incoming packet, so
        /// WaitForPinEventAsync returns data from a reply to this request.
        /// </summary>
        internal void CreatePinPacketAckEvent(PinMessageType pinMessageType)
        {
            if (_pinPacketAcks == null)
            {
                _pinPacketAcks = new Dictionary<PinMessageType, ManualResetEventSlim>();
            }

            _pinPacketAcks[pinMessageType] = new ManualResetEventSlim();
            _incomingPinInfo = new DevicePinInfo();
        }

        /// <summary>
        /// Waits up to 15 s for the event of the given type and returns the packet stored by
        /// PinServiceOnNotify; on failure the error is logged and rethrown, and the dictionary
        /// entry is left in place.
        /// </summary>
        internal async Task<DevicePinInfo> WaitForPinEventAsync(PinMessageType messageType)
        {
            try
            {
                // ConfigureAwait(false) lets the rest of the method run on any thread.
                await _pinPacketAcks[messageType].WaitHandle.AsTask(TimeSpan.FromSeconds(15)).ConfigureAwait(false);
                    
                _pinPacketAcks.Remove(messageType);
                return _incomingPinInfo;
            }
            catch (Exception ex)
            {
                
                TraceLog.LogError(ex,$"BleDeviceCommunication WaitForPinEventAsync {ex}");
                throw;
            }
        }

        /// <summary>
        /// Same shape as the login request, with the change-PIN request type and the change-PIN
        /// challenge reply expected.
        /// </summary>
        private async Task SendChangePinRequestAsync()
        {
            DevicePinInfo dp = new DevicePinInfo {packetType = (byte)PinMessageType.ChangePinRequest};

            byte[] buf = dp.ToBytes();
            byte[] encryptedData = MessageEncryptDecrypt(buf, (byte)buf.Length); 
            Trace.WriteLine($"BleDeviceCommunication SendChangePinRequestAsync: {GetHashCode()} {BitConverter.ToString(encryptedData)}");

            CreatePinPacketAckEvent(PinMessageType.ChangePinChallengeRequest);
            await GattServer.WriteCharacteristicValueAsync(BleGuids.PinService, BleGuids.PinServiceCharacteristic, encryptedData);
        }

        /// <summary>
        /// Same shape as the login challenge response; ActualPin already holds the new PIN, so that
        /// value is XORed with the device's random number.
        /// </summary>
        private async Task SendChangePinChallengeResponseAsync(DevicePinInfo incomingPinInfo)
        {
            Trace.WriteLine($"BleDeviceCommunication SendChangePinChallengeResponseAsync: {GetHashCode()}");
            DevicePinInfo outgoingPinInfo = new DevicePinInfo();

            outgoingPinInfo.packetType = (byte) PinMessageType.ChangePinChallengeResponse;
            outgoingPinInfo.randomNumber = incomingPinInfo.randomNumber;
            outgoingPinInfo.pin = PinEncryptDecrypt(ActualPin, incomingPinInfo.randomNumber);
            byte[] DpBytes = outgoingPinInfo.ToBytes();
            byte[] encryptedData = MessageEncryptDecrypt(DpBytes, (byte) Marshal.SizeOf(outgoingPinInfo));
            Trace.WriteLine(
                $"{PinMessageType.ChangePinChallengeResponse}");

            CreatePinPacketAckEvent(PinMessageType.ChangePinChallengeResult);
            await GattServer.WriteCharacteristicValueAsync(BleGuids.PinService, BleGuids.PinServiceCharacteristic,
                encryptedData);
        }

        /// <summary>
        /// Plain XOR, so applying the same key twice gives back the input: 1234 ^ k ^ k = 1234.
        /// </summary>
        private ushort PinEncryptDecrypt(ushort data, ushort key)
        {
            data = (ushort) (data ^ key);
            return data;
        }

        /// <summary>
        /// Output is exactly len bytes; each non-zero input byte is XORed with 0xAC and zero bytes
        /// stay zero, e.g. 0x01 becomes 0xAD; input bytes past len are ignored, and the same
        /// routine is used for both outgoing and incoming PIN packets.
        /// </summary>
        private byte[] MessageEncryptDecrypt(byte[] recbytes, byte len)
        {
            byte[] decode = new byte[len];
            for (int i = 0; i < len; i++)
            {
                if (recbytes[i] > 0)
                {
                    decode[i] = (byte) (recbytes[i] ^ 0xAC);
                }
            }

            return decode;
        }

        #endregion
    }
}
