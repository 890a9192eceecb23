// Stand-in for the tuning board, seen through Plugin.BLE: one GATT service with the board's
// characteristics. Each characteristic keeps the bytes last written and returns them on read;
// every write is printed. The pressure characteristic notifies rail and turbo pressure computed
// from the power level and chip switch the app wrote.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public sealed class Board : IDevice, IService
    {
        const string BaseUuid = "-3ffe-4037-ad2b-f16fbf4c7689";
        const string Pressure = "af8fbc5c", PowerLevel = "5277d092", ChipOnOff = "08070893",
            Firmware = "cd2f12b3", AppUuid = "7baaa53f";

        static readonly string[] Characteristics =
        {
            Pressure, "24cb188d", PowerLevel, "5277d093", ChipOnOff, "cd2f12b2", "d29b5427", "e53a9109", "b534eab9",
            AppUuid, "e21ee8c6", "e21ee8b5", "e21ee8a3", "e21ee892", "e21ee883", "e21ee8c5", "e21ee8c8", "e21ee8c7",
            "e21ee880", "e21ee881", "e21ee882", "e21ee888", "e21ee884", "e21ee885", "e21ee886", "e21ee887",
            "76a63823", "a45f12c7", Firmware
        };

        readonly Dictionary<Guid, BoardCharacteristic> _characteristics;

        internal Board(string name)
        {
            Name = name;
            Id = Uuid("b0a2d000");
            _characteristics = Characteristics.ToDictionary(Uuid, id => new BoardCharacteristic(this, id));
            // Firmware 2.3: minor version in the low byte, major in the next.
            _characteristics[Uuid(Firmware)].Stored = new byte[] { 0x03, 0x02, 0, 0 };
            _characteristics[Uuid(AppUuid)].Stored = new byte[] { 0x01, 0, 0, 0 };
        }

        static Guid Uuid(string shortId) => Guid.Parse(shortId + BaseUuid);

        public Guid Id { get; }
        public string Name { get; }
        public bool Powered { get; internal set; } = true;
        internal bool Connected { get; set; }

        /// <summary>
        /// The board has a turbo channel when it is a norrivan_app2.
        /// </summary>
        bool HasTurbo => Name == "norrivan_app2";

        public Task<IService> GetServiceAsync(Guid id)
        {
            Check();
            return Task.FromResult<IService>(id == Uuid("27836ab2") ? this : null);
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            Check();
            return Task.FromResult<ICharacteristic>(_characteristics.TryGetValue(id, out var c) ? c : null);
        }

        /// <summary>
        /// A disposed device object can be found and connected again, as the next scan finds it.
        /// </summary>
        public void Dispose()
        {
        }

        internal void Check()
        {
            if (!Connected)
                throw new DeviceConnectionException(Id, Name, "not connected");
        }

        int Stored(string shortId, int unset)
        {
            byte[] bytes = _characteristics[Uuid(shortId)].Stored;
            return bytes == null ? unset : bytes[0];
        }

        /// <summary>
        /// One pressure reading: the engine revs up and down over ten seconds; the chip adds
        /// power-level tenths of half the pressure. Int32 fields: rail at 0, rail increase at 4,
        /// turbo at 12, turbo increase at 16, all in percent of the gauge.
        /// </summary>
        internal byte[] PressurePayload()
        {
            double load = 0.5 - 0.5 * Math.Cos(2 * Math.PI * (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond % 10000) / 10000);
            double boost = Stored(ChipOnOff, 1) == 1 ? Stored(PowerLevel, 5) / 20.0 : 0;
            int rail = (int)Math.Round(20 + 50 * load);
            int turbo = HasTurbo ? (int)Math.Round(10 + 60 * load) : 0;
            var payload = new byte[20];
            BitConverter.GetBytes(rail).CopyTo(payload, 0);
            BitConverter.GetBytes((int)Math.Round(rail * boost)).CopyTo(payload, 4);
            BitConverter.GetBytes(turbo).CopyTo(payload, 12);
            BitConverter.GetBytes((int)Math.Round(turbo * boost)).CopyTo(payload, 16);
            return payload;
        }

        sealed class BoardCharacteristic : ICharacteristic
        {
            readonly Board _board;
            readonly string _shortId;
            Timer _notifications;

            public BoardCharacteristic(Board board, string shortId)
            {
                _board = board;
                _shortId = shortId;
            }

            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

            public bool CanWrite => _shortId != Pressure && _shortId != Firmware && _shortId != AppUuid;
            public byte[] Value { get; private set; }
            internal byte[] Stored { get; set; }

            public async Task<byte[]> ReadAsync()
            {
                await Task.Delay(10);
                _board.Check();
                Value = _shortId == Pressure ? _board.PressurePayload() : Stored ?? new byte[4];
                return Value;
            }

            public async Task<bool> WriteAsync(byte[] data)
            {
                if (data == null)
                    throw new ArgumentNullException(nameof(data));
                await Task.Delay(10);
                _board.Check();
                Stored = Value = data.ToArray();
                Console.WriteLine("board <- 0x" + _shortId + " " + BitConverter.ToString(data).Replace("-", "").ToLowerInvariant());
                return true;
            }

            public Task StartUpdatesAsync()
            {
                _board.Check();
                _notifications?.Dispose();
                _notifications = new Timer(_ =>
                {
                    if (!_board.Connected)
                    {
                        StopUpdatesAsync();
                        return;
                    }
                    Value = _board.PressurePayload();
                    ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                }, null, 250, 250);
                return Task.CompletedTask;
            }

            public Task StopUpdatesAsync()
            {
                _notifications?.Dispose();
                _notifications = null;
                return Task.CompletedTask;
            }
        }
    }
}
