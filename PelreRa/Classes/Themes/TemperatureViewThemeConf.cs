/*
 * Carries the image names of the conditions screen. In PopulateImages it resolves all eight
 * through ThemeHelper.GetImageFromDisk, with the given reqName and themeName, into read-only
 * ImageSource properties. The names are set first and PopulateImages is called after them. Before
 * that every Source property is null, and a name changed afterwards is not picked up until
 * PopulateImages runs again.
 */
using PelreRa.Helpers;
using Xamarin.Forms;

namespace PelreRa.Classes.Themes
{
    /// <summary>
    /// Theme of the conditions screen, read from TemperatureViewModel/TemperatureViewModel.json:
    /// the slider scales, the slider images and the heating buttons.
    /// </summary>
    public class TemperatureViewThemeConf
    {
        public string FuelScale { get; set; } = "fuel_scale";
        /// <summary>
        /// PopulateImages resolves both air scales, Celsius and Fahrenheit. This class holds no
        /// unit setting to choose between them.
        /// </summary>
        public string AirCelsiusScale { get; set; } = "air_celsius_scale";
        public string AirFahrenheitScale { get; set; } = "air_fahrenheit_scale";
        public string HygScale { get; set; } = "hyg_scale";
        /// <summary>
        /// The slider's thumb and background are theme images like the scales and go through the
        /// same PopulateImages call.
        /// </summary>
        public string SliderThumb { get; set; } = "slider_thumb";
        public string SliderBackgroundImage { get; set; } = "slider_background";
        public string ButtonMinus { get; set; } = "button_minus";
        public string ButtonPlus { get; set; } = "button_plus";

        public ImageSource FuelScaleSource { get; private set; }
        public ImageSource AirCelsiusScaleSource { get; private set; }
        public ImageSource AirFahrenheitScaleSource { get; private set; }
        public ImageSource HygScaleSource { get; private set; }
        public ImageSource SliderThumbSource { get; private set; }
        /// <summary>
        /// The image named by SliderBackgroundImage lands here in SliderBackground, which lacks the
        /// Source suffix the other image properties carry.
        /// </summary>
        public ImageSource SliderBackground { get; private set; }
        public ImageSource ButtonMinusSource { get; private set; }
        public ImageSource ButtonPlusSource { get; private set; }

        public void PopulateImages(string reqName, string themeName)
        {
            FuelScaleSource = ThemeHelper.GetImageFromDisk(FuelScale, reqName, themeName);
            AirCelsiusScaleSource = ThemeHelper.GetImageFromDisk(AirCelsiusScale, reqName, themeName);
            AirFahrenheitScaleSource = ThemeHelper.GetImageFromDisk(AirFahrenheitScale, reqName, themeName);
            HygScaleSource = ThemeHelper.GetImageFromDisk(HygScale, reqName, themeName);
            SliderThumbSource = ThemeHelper.GetImageFromDisk(SliderThumb, reqName, themeName);
            SliderBackground = ThemeHelper.GetImageFromDisk(SliderBackgroundImage, reqName, themeName);
            ButtonMinusSource = ThemeHelper.GetImageFromDisk(ButtonMinus, reqName, themeName);
            ButtonPlusSource = ThemeHelper.GetImageFromDisk(ButtonPlus, reqName, themeName);
        }
    }
}
