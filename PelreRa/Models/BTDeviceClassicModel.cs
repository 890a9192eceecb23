/*
 * Holds plain properties describing one Bluetooth device, such as name, bonding state, signal
 * strength and address.
 */
namespace PelreRa.Models
{
    public class BTDeviceClassicModel
    {
        /// <summary>
        /// Only IsBonded is set; the others keep type defaults of null strings, zero numbers and an
        /// empty Guid.
        /// </summary>
        public BTDeviceClassicModel()
        {
            IsBonded = false;
        }

        public string Name { get; set; }
        public bool IsBonded { get; set; }
        public bool IsConnected { get; set; }
        public System.Guid Uuid { get; set; }
        public int Rssi { get; set; }
        public bool IsConnectable { get; set; }
        public int ServiceCount { get; set; }
        public string ManufacturerData { get; set; }
        public string Address { get; set; }
        public int TxPower { get; set; }
    }
}
