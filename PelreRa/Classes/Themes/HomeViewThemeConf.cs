/*
 * Keeps the home gauges' image names and needle angles. PopulateImages resolves five of those
 * names into ImageSource properties through ThemeHelper.GetImageFromDisk, using the reqName and
 * themeName it is given: the two gauge faces, the two needles and the cover. The names are set
 * first and PopulateImages is called after them. Until then the Source properties are null.
 */
using PelreRa.Helpers;
using Xamarin.Forms;

namespace PelreRa.Classes.Themes
{
    /// <summary>
    /// Theme of the home gauges, read from HomeViewModel/HomeViewModel.json. The rail and turbo
    /// labels are image names that HomeViewModel loads itself; the needles sweep TotalRotation
    /// degrees from ArrowPressureMin.
    /// </summary>
    public class HomeViewThemeConf
    {
        public string RailIcon { get; set; } = "rail_icon";
        public string RailPressure { get; set; } = "rail_pressure";
        public string RailPressureIncrease { get; set; } = "rail_pressure_increase";
        public string RailPressureAndIncrease { get; set; } = "rail_pressure_and_increase";
        public string TurboIcon { get; set; } = "turbo_icon";
        public string TurboPressureAndIncrease { get; set; } = "turbo_pressure_and_increase";
        public string GaugeRailImage { get; set; } = "gauge_rail";
        public string GaugeTurboImage { get; set; } = "gauge_turbo";
        public string ArrowPressure { get; set; } = "arrow_pressure";
        public string ArrowPressureIncrease { get; set; } = "arrow_pressure_increase";
        public string ArrowCover { get; set; } = "arrow_cover";

        /// <summary>
        /// With the defaults a needle starts at -135 degrees, and a full sweep of 270 ends it at
        /// -135 + 270 = 135, an arc symmetric about 0.
        /// </summary>
        public double TotalRotation { get; set; } = 270;
        public double ArrowPressureMin { get; set; } = -135;

        public ImageSource GaugeRailImageSource { get; private set; }
        public ImageSource GaugeTurboImageSource { get; private set; }
        public ImageSource ArrowPressureSource { get; private set; }
        public ImageSource ArrowPressureIncreaseSource { get; private set; }
        public ImageSource ArrowCoverSource { get; private set; }

        /// <summary>
        /// Only five of the eleven names are resolved here. The other six get no ImageSource from
        /// this class.
        /// </summary>
        public void PopulateImages(string reqName, string themeName)
        {
            GaugeRailImageSource = ThemeHelper.GetImageFromDisk(GaugeRailImage, reqName, themeName);
            GaugeTurboImageSource = ThemeHelper.GetImageFromDisk(GaugeTurboImage, reqName, themeName);
            ArrowPressureSource = ThemeHelper.GetImageFromDisk(ArrowPressure, reqName, themeName);
            ArrowPressureIncreaseSource = ThemeHelper.GetImageFromDisk(ArrowPressureIncrease, reqName, themeName);
            ArrowCoverSource = ThemeHelper.GetImageFromDisk(ArrowCover, reqName, themeName);
        }
    }
}
