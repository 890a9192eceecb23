/*
 * Holds the image names of the driving mode screen. In PopulateImages it resolves every name
 * through ThemeHelper.GetImageFromDisk, with the given reqName and themeName, into the matching
 * read-only Source property. The names are set first. The Source properties are null until
 * PopulateImages runs and are not refreshed when a name changes later.
 */
using PelreRa.Helpers;
using Xamarin.Forms;

namespace PelreRa.Classes.Themes
{
    /// <summary>
    /// Theme of the driving mode screen, read from MappingViewModel/MappingViewModel.json: one
    /// picture for each selected mode and the power buttons.
    /// </summary>
    public class MappingViewThemeConf
    {
        public string EcoIcon { get; set; } = "map_eco";
        public string SportIcon { get; set; } = "map_sport";
        public string RaceIcon { get; set; } = "map_race";
        public string RacePlusIcon { get; set; } = "map_raceplus";
        public string CustomIcon { get; set; } = "map_custom";
        /// <summary>
        /// These default names are the same as in ConfigCustomViewThemeConf and
        /// TemperatureViewThemeConf. Each class resolves its own copy in its own PopulateImages
        /// call.
        /// </summary>
        public string ButtonMinus { get; set; } = "button_minus";
        public string ButtonPlus { get; set; } = "button_plus";

        public ImageSource EcoIconSource { get; private set; }
        public ImageSource SportIconSource { get; private set; }
        public ImageSource RaceIconSource { get; private set; }
        public ImageSource RacePlusIconSource { get; private set; }
        public ImageSource CustomIconSource { get; private set; }
        public ImageSource ButtonMinusSource { get; private set; }
        public ImageSource ButtonPlusSource { get; private set; }

        /// <summary>
        /// Resolves all seven names, in the order they are declared.
        /// </summary>
        public void PopulateImages(string reqName, string themeName)
        {
            EcoIconSource = ThemeHelper.GetImageFromDisk(EcoIcon, reqName, themeName);
            SportIconSource = ThemeHelper.GetImageFromDisk(SportIcon, reqName, themeName);
            RaceIconSource = ThemeHelper.GetImageFromDisk(RaceIcon, reqName, themeName);
            RacePlusIconSource = ThemeHelper.GetImageFromDisk(RacePlusIcon, reqName, themeName);
            CustomIconSource = ThemeHelper.GetImageFromDisk(CustomIcon, reqName, themeName);
            ButtonMinusSource = ThemeHelper.GetImageFromDisk(ButtonMinus, reqName, themeName);
            ButtonPlusSource = ThemeHelper.GetImageFromDisk(ButtonPlus, reqName, themeName);
        }
    }
}
