// Stand-in for the irrigation controller hardware. It serves the GATT services of BleGuids and does the
// controller's work from its own state: the JSON message protocol, the PIN handshakes, firmware uploads,
// its clock, manual watering, the log and factory reset. It knows no transport: a radio (or an HTTP host)
// hands it what was written and passes its notifications on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NodeV2.Services.BLE;

namespace ControllerStandIn
{
    [Flags]
    public enum CharacteristicUse
    {
        Write = 1,
        WriteWithoutResponse = 2,
        Notify = 4,
        Indicate = 8
    }

    public class ControllerDevice
    {
        /// <summary>
        /// The GATT table the controller serves: service, characteristic and how the characteristic is used.
        /// </summary>
        public static readonly Tuple<Guid, Guid, CharacteristicUse>[] Characteristics =
        {
            Tuple.Create(BleGuids.MessageService, BleGuids.MessageRequestCharacteristic, CharacteristicUse.Write),
            Tuple.Create(BleGuids.MessageService, BleGuids.MessageResponseCharacteristic, CharacteristicUse.Indicate),
            Tuple.Create(BleGuids.PinService, BleGuids.PinServiceCharacteristic, CharacteristicUse.WriteWithoutResponse | CharacteristicUse.Notify),
            Tuple.Create(BleGuids.ControllerFirmwareService, BleGuids.ControllerFirmwareRequestCharacteristic, CharacteristicUse.WriteWithoutResponse),
            Tuple.Create(BleGuids.ControllerFirmwareService, BleGuids.ControllerFirmwareResponseCharacteristic, CharacteristicUse.Notify),
            Tuple.Create(BleGuids.BootloaderFirmwareService, BleGuids.BootloaderFirmwareRequestCharacteristic, CharacteristicUse.WriteWithoutResponse),
            Tuple.Create(BleGuids.BootloaderFirmwareService, BleGuids.BootloaderFirmwareResponseCharacteristic, CharacteristicUse.Notify),
            Tuple.Create(BleGuids.BluetoothOtaFirmwareService, BleGuids.BluetoothOtaControlCharacteristic, CharacteristicUse.Write),
            Tuple.Create(BleGuids.BluetoothOtaFirmwareService, BleGuids.BluetoothOtaDataCharacteristic, CharacteristicUse.Write | CharacteristicUse.WriteWithoutResponse)
        };

        public static readonly Guid AdvertisedService = BleGuids.MessageService;

        private const int NotificationSize = 20;
        private static readonly string[] ReadOnlyFields = { "Version", "VersionLetter", "BLVersion", "BTVersion", "StationCount", "SerialNumber" };
        private static readonly string[] ManualLetters = { "A", "B", "C", "T" };

        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private readonly Stopwatch _clockWatch = Stopwatch.StartNew();
        private readonly string _defaultName;
        private readonly int _stationCount;
        private readonly int _serialNumber;
        private JObject _state;
        private JObject _lastRun;
        private readonly JArray _log = new JArray();
        private ushort _pin;
        private int _challenge = -1;
        private long _clockBase = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        private readonly List<int[]> _run = new List<int[]>();
        private long _runStart;
        private int _runState;
        private readonly List<byte> _request = new List<byte>();
        private int _depth;
        private bool _inString;
        private bool _escape;
        private MemoryStream _image;
        private int _imageBlocks;
        private int _imageNext;
        private MemoryStream _ota;
        private bool _connected;
        private bool _rebootPending;
        private DateTime _rebootUntil;

        public ControllerDevice(int number, string name, int stationCount, ushort pin)
        {
            Id = new Guid(string.Format("c0de0000-0000-4000-8000-{0:D12}", number));
            _serialNumber = 100000 + number;
            _defaultName = name;
            _stationCount = stationCount;
            _pin = pin;
            _state = Defaults();
            _lastRun = new JObject { ["StartTime"] = 0, ["Station"] = 0, ["RunTime"] = 0 };
        }

        /// <summary>
        /// (service, characteristic, bytes) the controller sends to the connected app.
        /// </summary>
        public event Action<Guid, Guid, byte[]> Notified;

        /// <summary>
        /// Raised when the link ends, whoever ended it.
        /// </summary>
        public event Action LinkClosed;

        public Guid Id { get; }

        public string Name
        {
            get { lock (_lock) return (string)_state["Controller"]["Name"]; }
        }

        /// <summary>
        /// How long the controller is silent after a firmware flash or a factory reset, once the link ends.
        /// </summary>
        public TimeSpan RebootTime { get; set; } = TimeSpan.FromSeconds(5);

        public bool IsAdvertising
        {
            get { lock (_lock) return !_connected && DateTime.UtcNow >= _rebootUntil; }
        }

        /// <summary>
        /// The last complete image received, by firmware service.
        /// </summary>
        public Dictionary<Guid, byte[]> Firmware { get; } = new Dictionary<Guid, byte[]>();

        private long Now => _clockBase + (long)_clockWatch.Elapsed.TotalSeconds;

        /// <summary>
        /// Controllers from the settings: NODEV2_CONTROLLERS (count), NODEV2_CONTROLLER_NAMES, NODEV2_CONTROLLER_STATIONS,
        /// NODEV2_CONTROLLER_PINS (comma separated, one per controller) and NODEV2_CONTROLLER_REBOOT_SECONDS.
        /// </summary>
        public static List<ControllerDevice> FromSettings()
        {
            var names = Setting("NODEV2_CONTROLLER_NAMES", "Front Yard,Back Yard").Split(',');
            var stations = Setting("NODEV2_CONTROLLER_STATIONS", "4,2").Split(',');
            var pins = Setting("NODEV2_CONTROLLER_PINS", "1234,0").Split(',');
            var reboot = TimeSpan.FromSeconds(double.Parse(Setting("NODEV2_CONTROLLER_REBOOT_SECONDS", "5"), CultureInfo.InvariantCulture));
            return Enumerable.Range(0, int.Parse(Setting("NODEV2_CONTROLLERS", "2")))
                             .Select(i => new ControllerDevice(i + 1,
                                                               i < names.Length ? names[i].Trim() : "Controller " + (i + 1),
                                                               int.Parse(stations[Math.Min(i, stations.Length - 1)]),
                                                               ushort.Parse(i < pins.Length ? pins[i] : "0"))
                                          {
                                              RebootTime = reboot
                                          })
                             .ToList();
        }

        private static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public bool Connect()
        {
            lock (_lock)
            {
                if (_connected || DateTime.UtcNow < _rebootUntil)
                {
                    return false;
                }

                _connected = true;
                _request.Clear();
                _depth = 0;
                _inString = _escape = false;
                AddLog(Now, 120);
                return true;
            }
        }

        /// <summary>
        /// Ends the link, from either side. A pending reboot starts now.
        /// </summary>
        public void Disconnect()
        {
            lock (_lock)
            {
                if (!_connected)
                {
                    return;
                }

                _connected = false;
                AddLog(Now, 121);
                if (_rebootPending)
                {
                    _rebootPending = false;
                    _rebootUntil = DateTime.UtcNow + RebootTime;
                }
            }

            LinkClosed?.Invoke();
        }

        public void Write(Guid service, Guid characteristic, byte[] data)
        {
            lock (_lock)
            {
                if (characteristic == BleGuids.MessageRequestCharacteristic)
                {
                    ReceiveMessageBytes(data);
                }
                else if (characteristic == BleGuids.PinServiceCharacteristic)
                {
                    ReceivePin(data);
                }
                else if (characteristic == BleGuids.ControllerFirmwareRequestCharacteristic)
                {
                    ReceiveFirmware(service, BleGuids.ControllerFirmwareResponseCharacteristic, data);
                }
                else if (characteristic == BleGuids.BootloaderFirmwareRequestCharacteristic)
                {
                    ReceiveFirmware(service, BleGuids.BootloaderFirmwareResponseCharacteristic, data);
                }
                else if (characteristic == BleGuids.BluetoothOtaControlCharacteristic)
                {
                    ReceiveOtaControl(data[0]);
                }
                else if (characteristic == BleGuids.BluetoothOtaDataCharacteristic)
                {
                    _ota?.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Answers one JSON command ({"Read":…} or {"Set":{…}}) with the reply JSON.
        /// </summary>
        public string Handle(string command)
        {
            lock (_lock)
            {
                JObject json;
                try
                {
                    json = JObject.Parse(command);
                }
                catch (JsonReaderException)
                {
                    return Status(1);
                }

                Advance();
                return json["Read"] != null ? Read(json["Read"].ToString()) : Set(json["Set"] as JObject ?? json);
            }
        }

        #region Messages

        // A request arrives in chunks with no terminator: it is complete when its outermost braces close.
        private void ReceiveMessageBytes(byte[] data)
        {
            foreach (var b in data)
            {
                _request.Add(b);
                if (_inString)
                {
                    var escaped = _escape;
                    _escape = !escaped && b == '\\';
                    _inString = escaped || b != '"';
                }
                else if (b == '"')
                {
                    _inString = true;
                }
                else if (b == '{')
                {
                    _depth++;
                }
                else if (b == '}' && --_depth == 0)
                {
                    var reply = Encoding.UTF8.GetBytes(Handle(Encoding.UTF8.GetString(_request.ToArray())) + "\0");
                    _request.Clear();
                    for (var offset = 0; offset < reply.Length;)
                    {
                        var count = Math.Min(NotificationSize, reply.Length - offset);
                        while (offset + count < reply.Length && (reply[offset + count] & 0xC0) == 0x80)
                        {
                            count--;
                        }

                        Notify(BleGuids.MessageService, BleGuids.MessageResponseCharacteristic, reply.Skip(offset).Take(count).ToArray());
                        offset += count;
                    }
                }
            }
        }

        private string Read(string what)
        {
            _state["Controller"]["CurrentTime"] = Now;
            _state["Controller"]["LogCount"] = _log.Count;
            var section = what.StartsWith("Section_") ? what.Substring("Section_".Length) : null;
            JObject reply;
            if (what == "All")
            {
                reply = (JObject)_state.DeepClone();
                reply["State"] = State();
            }
            else if (what == "Log")
            {
                reply = new JObject { ["Count"] = _log.Count, ["Log"] = _log.DeepClone() };
            }
            else if (what == "LastRun")
            {
                reply = _lastRun;
            }
            else if (section == "State")
            {
                reply = new JObject { ["State"] = State() };
            }
            else if (section != null && _state[section] != null)
            {
                reply = new JObject { [section] = _state[section].DeepClone() };
            }
            else
            {
                return Status(1);
            }

            return reply.ToString(Formatting.None);
        }

        private JObject State()
        {
            var controller = _state["Controller"];
            var state = new JObject
            {
                ["ControllerState"] = (bool)controller["ControllerOff"] ? 2 : (long)controller["ProgrammableDaysOff"] > Now ? 3 : _run.Count > 0 ? _runState : 0
            };
            for (var station = 1; station <= _stationCount; station++)
            {
                var index = _run.FindIndex(r => r[0] == station);
                state["Station_" + station] = new JObject
                {
                    ["State"] = index < 0 ? 0 : index == 0 ? 3 : 1,
                    ["Remaining"] = index < 0 ? 0 : index == 0 ? _runStart + _run[0][1] - Now : _run[index][1]
                };
            }

            return state;
        }

        // Merges the sections into the state, or takes nothing and answers a non-zero status.
        private string Set(JObject sections)
        {
            var given = sections.Properties().Where(p => p.Value.Type != JTokenType.Null).ToList();
            foreach (var section in given)
            {
                var target = _state[section.Name] as JObject;
                if (target == null || !(section.Value is JObject fields))
                {
                    return Status(2);
                }

                if (fields.Properties().Any(f => target[f.Name] == null || target[f.Name].Type != f.Value.Type || ReadOnlyFields.Contains(f.Name)))
                {
                    return Status(3);
                }
            }

            var controller = sections["Controller"] as JObject;
            var manual = sections["Manual"] as JObject;
            var months = controller?["SeasonAdjustByMonth"] as JArray;
            var station = (int?)manual?["StationNumber"];
            var letter = manual?["ProgramLetter"];
            if (months != null && months.Count != 12 || station < 1 || station > _stationCount ||
                letter != null && !ManualLetters.Contains((string)letter) || manual != null && station == null && letter == null && manual["StopAll"] == null)
            {
                return Status(4);
            }

            var before = Now;
            foreach (var section in given)
            {
                foreach (var field in ((JObject)section.Value).Properties())
                {
                    _state[section.Name][field.Name] = field.Value.DeepClone();
                }
            }

            if (given.Any(s => s.Name.StartsWith("Program_") || s.Name.StartsWith("Station_")))
            {
                _state["Controller"]["SettingsChangeDate"] = Now;
            }

            if (controller?["CurrentTime"] != null)
            {
                _clockBase = (long)controller["CurrentTime"];
                _clockWatch.Restart();
                _runStart += Now - before;
            }

            if ((int?)controller?["LogCount"] == 0)
            {
                _log.Clear();
                AddLog(Now, 252);
            }

            if ((bool?)(sections["HunterCustom"] as JObject)?["FactoryReset"] == true)
            {
                FactoryReset();
            }

            if (manual != null)
            {
                RunManual(manual);
            }

            return Status(0);
        }

        private static string Status(int status)
        {
            return "{\"Status\":" + status + "}";
        }

        private JObject Defaults()
        {
            var state = JObject.FromObject(new
            {
                Controller = new
                {
                    Name = _defaultName, Version = "2.2", VersionLetter = "A", BLVersion = "1.00", BTVersion = "1.02",
                    StationCount = _stationCount, SerialNumber = _serialNumber, CurrentTime = 0L, LogCount = 0,
                    SeasonAdjust = 100, SeasonAdjustByMonthEnable = false, SeasonAdjustByMonth = Enumerable.Repeat(100, 12),
                    StationDelay = 0, PmvEnabled = false, ProgrammableDaysOff = 0L, ControllerOff = false,
                    ClickSensorEnabled = false, ClickDelaySeconds = 0, SoilSensorEnabled = false, SoilTriggerLevel = 0,
                    SensorBypassEnabled = false, BatteryChangeDate = 0L, SettingsChangeDate = 0L, ManualRunTime = 1800
                },
                Sensor = new { Battery = 100, MoistureSensor = 0, ClickSensorActive = false, ClickSensorRestore = 0L, ProgrammableOffRestore = 0L },
                HunterCustom = new { DebugBits = 0, FastClock = false, FactoryReset = false },
                Manual = new { ProgramLetter = "A", StationNumber = 1, RunTime = 0, StopAll = false }
            });
            foreach (var letter in "ABCT")
            {
                state["Program_" + letter] = JObject.FromObject(new
                {
                    Name = "Program " + letter, ScheduleType = 0, ScheduleDays = 0, IntervalDayCount = 0, IntervalDayNext = 0L,
                    StartTimes = Enumerable.Repeat(65535, 8), RunTime = new int[4]
                });
            }

            for (var station = 1; station <= _stationCount; station++)
            {
                state["Station_" + station] = JObject.FromObject(new { Name = "Station " + station, Cycle = 0, Soak = 0 });
            }

            return state;
        }

        private void FactoryReset()
        {
            _run.Clear();
            _state = Defaults();
            _pin = 0;
            _log.Clear();
            AddLog(Now, 253);
            _lastRun = new JObject { ["StartTime"] = 0, ["Station"] = 0, ["RunTime"] = 0 };
            _rebootPending = true;
        }

        private void AddLog(long time, params int[] entry)
        {
            _log.Add(new JObject { ["Time"] = time, ["Event"] = new JArray(entry) });
        }

        #endregion

        #region Watering

        // A manual command replaces what runs: one station, all stations ("T") or a program's run times.
        private void RunManual(JObject manual)
        {
            StopRun();
            if ((bool?)manual["StopAll"] == true)
            {
                return;
            }

            var letter = (string)manual["ProgramLetter"];
            var seconds = (int?)manual["RunTime"] ?? (int)_state["Controller"]["ManualRunTime"];
            var runTimes = letter == null ? null : letter == "T" ? Enumerable.Repeat(seconds, _stationCount).ToArray()
                                                                 : _state["Program_" + letter]["RunTime"].ToObject<int[]>();
            _runState = letter == null ? 1 : letter == "T" ? 10 : 11 + letter[0] - 'A';
            _runStart = Now;
            if (letter == null)
            {
                _run.Add(new[] { (int)manual["StationNumber"], seconds });
            }

            for (var station = 1; runTimes != null && station <= Math.Min(_stationCount, runTimes.Length); station++)
            {
                _run.Add(new[] { station, runTimes[station - 1] });
            }

            _run.RemoveAll(r => r[1] <= 0);
        }

        // Stations whose time is up finish, in order, as the clock passes.
        private void Advance()
        {
            while (_run.Count > 0 && Now >= _runStart + _run[0][1])
            {
                Finish(_run[0][1], 1);
            }
        }

        private void StopRun()
        {
            if (_run.Count > 0)
            {
                Finish((int)(Now - _runStart), 2);
            }

            _run.Clear();
        }

        private void Finish(int seconds, int detail)
        {
            var station = _run[0][0];
            _lastRun = new JObject { ["StartTime"] = _runStart, ["Station"] = station, ["RunTime"] = seconds };
            // A program's stations log as that program's start (1 to 3), other runs as a manual start.
            AddLog(_runStart, _runState > 10 ? _runState - 10 : 11, station, seconds, detail);
            _runStart += seconds;
            _run.RemoveAt(0);
        }

        #endregion

        #region PIN and firmware

        private void ReceivePin(byte[] data)
        {
            var packet = Crypt(data);
            var random = packet[2] | packet[3] << 8;
            var pin = packet[4] | packet[5] << 8;
            switch (packet[0])
            {
                case 1:
                case 5:
                    _challenge = NewChallenge();
                    SendPin((byte)(packet[0] + 1), 0, _challenge);
                    break;
                case 3:
                    SendPin(4, (byte)(random == _challenge && (pin ^ random) == _pin ? 0 : 1), 0);
                    _challenge = -1;
                    break;
                case 7:
                    var accepted = random == _challenge;
                    if (accepted)
                    {
                        _pin = (ushort)(pin ^ random);
                    }

                    SendPin(8, (byte)(accepted ? 0 : 1), 0);
                    _challenge = -1;
                    break;
            }
        }

        // A byte 0xAC would travel as 0, so neither the challenge nor the answer to it may hold one.
        private int NewChallenge()
        {
            int challenge;
            do
            {
                challenge = _random.Next(1, 0x10000);
            }
            while (HasByteAC(challenge) || HasByteAC(challenge ^ _pin));

            return challenge;
        }

        private static bool HasByteAC(int value)
        {
            return (value & 0xFF) == 0xAC || value >> 8 == 0xAC;
        }

        private void SendPin(byte type, byte result, int random)
        {
            Notify(BleGuids.PinService, BleGuids.PinServiceCharacteristic, Crypt(new byte[] { type, result, (byte)random, (byte)(random >> 8), 0, 0 }));
        }

        private static byte[] Crypt(byte[] bytes)
        {
            return bytes.Select(b => b == 0 ? b : (byte)(b ^ 0xAC)).ToArray();
        }

        // 155-byte packets [type, b1, b2, len, data…]: start (block count), blocks in order, last, flash; each acked with 3 bytes.
        private void ReceiveFirmware(Guid service, Guid response, byte[] packet)
        {
            var ack = new byte[] { packet[0], 0, 0 };
            switch (packet[0])
            {
                case 1:
                    _imageBlocks = packet[4] | packet[5] << 8;
                    _imageNext = 0;
                    _image = new MemoryStream();
                    break;
                case 2:
                    if (_image == null || (packet[1] | packet[2] << 8) != _imageNext)
                    {
                        return;
                    }

                    _image.Write(packet, 4, packet[3]);
                    _imageNext++;
                    ack = new[] { packet[0], packet[1], packet[2] };
                    break;
                case 3:
                case 4:
                    if (_image == null || _imageNext != _imageBlocks)
                    {
                        return;
                    }

                    if (packet[0] == 4)
                    {
                        Firmware[service] = _image.ToArray();
                        _image = null;
                        _rebootPending = true;
                    }

                    break;
                default:
                    return;
            }

            Notify(service, response, ack);
        }

        private void ReceiveOtaControl(byte control)
        {
            if (control == 0x00)
            {
                _ota = new MemoryStream();
            }
            else if (control == 0x03 && _ota != null)
            {
                Firmware[BleGuids.BluetoothOtaFirmwareService] = _ota.ToArray();
                _ota = null;
                _rebootPending = true;
            }
        }

        #endregion

        private void Notify(Guid service, Guid characteristic, byte[] data)
        {
            Notified?.Invoke(service, characteristic, data);
        }
    }
}
