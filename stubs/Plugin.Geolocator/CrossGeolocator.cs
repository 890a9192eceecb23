// Stand-in for the Plugin.Geolocator package, which NuGet does not serve here: only the state of
// the phone's location service that the app asks about before a Bluetooth scan. The location
// service is on, as on a phone where the user allowed it.
namespace Plugin.Geolocator
{
    public class Geolocator
    {
        public bool IsGeolocationAvailable { get; set; } = true;
        public bool IsGeolocationEnabled { get; set; } = true;
    }

    public static class CrossGeolocator
    {
        public static bool IsSupported => true;

        public static Geolocator Current { get; } = new Geolocator();
    }
}
