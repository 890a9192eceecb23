using PelreRa.Classes;

namespace PelreRa.Helpers
{
    /// <summary>
    /// Short ids of the board's service and characteristics, as ControlLogicHelper and
    /// BTDeviceBLEHelper take them.
    /// </summary>
    public static class UUIDHelper
    {
        public const string UUID_SERVICE_GENERIQUE = AppGlobals.UUID_SERVICE_BASE_32;
        public const string UUID_FUEL_QUALITY = AppGlobals.UUID_CHARACTERISTIC_FUEL_QUALITY_32;
        public const string UUID_TEMPERATURE = AppGlobals.UUID_CHARACTERISTIC_AIR_TEMPERATURE_32;
        public const string UUID_HYGROMETRIC_RATE = AppGlobals.UUID_CHARACTERISTIC_HUMIDITY_32;
        public const string UUID_HEATING = AppGlobals.UUID_CHARACTERISTIC_HEATING_32;
    }
}
