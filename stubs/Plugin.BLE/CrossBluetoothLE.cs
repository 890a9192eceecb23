// Stand-in for the Plugin.BLE package, which NuGet does not serve here: the phone's Bluetooth LE
// stack. Bluetooth is on; a scan runs for ScanTimeout and finds the devices in range.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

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

        public static void SetBluetooth(bool on)
        {
            if (on == Bluetooth.IsOn)
                return;
            Bluetooth.ChangeState(on ? BluetoothState.TurningOn : BluetoothState.TurningOff);
            Bluetooth.ChangeState(on ? BluetoothState.On : BluetoothState.Off);
            Console.WriteLine("phone: bluetooth " + (on ? "on" : "off"));
        }

        public static void SetBoardPower(bool on)
        {
            Console.WriteLine("phone: no board in range");
        }
    }

    class BluetoothLE : IBluetoothLE
    {
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public BluetoothState State { get; private set; } = BluetoothState.On;
        public bool IsAvailable => true;
        public bool IsOn => State == BluetoothState.On;
        public IAdapter Adapter { get; } = new Adapter();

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

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning { get; private set; }
        public int ScanTimeout { get; set; } = 10000;
        public IReadOnlyList<IDevice> ConnectedDevices => _connected.ToArray();

        public async Task StartScanningForDevicesAsync()
        {
            IsScanning = true;
            await Task.Delay(ScanTimeout);
            if (!IsScanning)
                return;
            IsScanning = false;
            ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
        }

        public Task StopScanningForDevicesAsync()
        {
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default)
        {
            _connected.Add(device);
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            _connected.Remove(device);
            return Task.CompletedTask;
        }
    }
}
