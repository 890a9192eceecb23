// Stand-in for the Plugin.BLE package, which NuGet does not serve here: the phone's Bluetooth LE
// stack. Bluetooth is on; a scan runs for ScanTimeout and finds the board in range (Board.cs).
// Discoveries, the scan's end and connections are reported on the caller's thread, lost
// connections from another thread, as on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current => Simulator.Bluetooth;
    }

    /// <summary>
    /// The phone's controls of this stand-in: its Bluetooth switch and the board's power.
    /// </summary>
    public static class Simulator
    {
        internal static readonly BluetoothLE Bluetooth = new BluetoothLE();

        /// <summary>
        /// The one board in range, named by PELRERA_BOARD (norrivan_app2 unless set).
        /// </summary>
        public static Board Board { get; } = new Board(Environment.GetEnvironmentVariable("PELRERA_BOARD") ?? "norrivan_app2");

        public static void SetBluetooth(bool on)
        {
            if (on == Bluetooth.IsOn)
                return;
            Console.WriteLine("phone: bluetooth " + (on ? "on" : "off"));
            // Both states are reported back to back, with none of the delay a real radio takes to
            // switch.
            Bluetooth.ChangeState(on ? BluetoothState.TurningOn : BluetoothState.TurningOff);
            Bluetooth.ChangeState(on ? BluetoothState.On : BluetoothState.Off);
            if (!on)
                Bluetooth.Radio.DropAll();
        }

        public static void SetBoardPower(bool on)
        {
            if (on == Board.Powered)
                return;
            Board.Powered = on;
            Console.WriteLine("board: power " + (on ? "on" : "off"));
            if (!on)
                Bluetooth.Radio.DropAll();
        }
    }

    class BluetoothLE : IBluetoothLE
    {
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public BluetoothState State { get; private set; } = BluetoothState.On;
        public bool IsAvailable => true;
        public bool IsOn => State == BluetoothState.On;
        public IAdapter Adapter => Radio;
        internal Adapter Radio { get; } = new Adapter();

        internal void ChangeState(BluetoothState state)
        {
            var old = State;
            State = state;
            StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, state));
        }
    }

    class Adapter : IAdapter
    {
        readonly List<IDevice> _connected = new List<IDevice>();
        CancellationTokenSource _scan;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning => _scan != null;
        public int ScanTimeout { get; set; } = 10000;
        public IReadOnlyList<IDevice> ConnectedDevices { get { lock (_connected) return _connected.ToArray(); } }

        static bool InRange => Simulator.Bluetooth.IsOn && Simulator.Board.Powered;

        public async Task StartScanningForDevicesAsync()
        {
            var scan = _scan = new CancellationTokenSource();
            try
            {
                // The board is found after a fixed 300 ms and the rest waits out ScanTimeout: at
                // the default 10000 ms, another 9700 ms.
                await Task.Delay(300, scan.Token);
                if (InRange)
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = Simulator.Board });
                await Task.Delay(Math.Max(0, ScanTimeout - 300), scan.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            finally
            {
                if (_scan == scan)
                    _scan = null;
            }
            ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
        }

        public Task StopScanningForDevicesAsync()
        {
            _scan?.Cancel();
            _scan = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// connectParameters is ignored here, while Plugin.BLE uses AutoConnect on Android.
        /// </summary>
        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default)
        {
            await Task.Delay(100);
            // Any device but the simulated board, or the board while Bluetooth is off or it is
            // unpowered, fails after the 100 ms delay.
            if (device != Simulator.Board || !InRange)
                throw new DeviceConnectionException(device.Id, device.Name, "the device does not answer");
            lock (_connected)
                if (!_connected.Contains(device))
                    _connected.Add(device);
            Simulator.Board.Connected = true;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            Forget(device);
            return Task.CompletedTask;
        }

        bool Forget(IDevice device)
        {
            bool was;
            lock (_connected)
                was = _connected.Remove(device);
            if (device == Simulator.Board)
                Simulator.Board.Connected = false;
            return was;
        }

        /// <summary>
        /// The radio link is gone: every connection still open is reported lost.
        /// </summary>
        internal void DropAll()
        {
            StopScanningForDevicesAsync();
            foreach (var device in ConnectedDevices.Where(Forget))
                Task.Run(() => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = "connection lost" }));
        }
    }
}
