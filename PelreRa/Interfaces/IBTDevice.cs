using Plugin.BLE.Abstractions.Contracts;

namespace PelreRa.Interfaces
{
    /// <summary>
    /// Hands a board found by the scan over to the phone's own Bluetooth code.
    /// </summary>
    public interface IBTDevice
    {
        void GetDeviceByPlugin(IDevice device);
    }
}
