/*
 * Holds the image names of the custom map editor and turns them into images through
 * ThemeHelper.GetImageFromDisk. The string properties are set first, and their initial values
 * stand unless something overwrites them. PopulateImages then resolves each name with the reqName
 * and themeName it is given and stores the result in the matching read-only Source property, which
 * views then read.
 */
using PelreRa.Helpers;
using Xamarin.Forms;

namespace PelreRa.Classes.Themes
{
    /// <summary>
    /// Theme of the custom map editor, read from ConfigCustomViewModel/ConfigCustomViewModel.json.
    /// </summary>
    public class ConfigCustomViewThemeConf
    {
        /// <summary>
        /// This is the initial image name, kept unless something sets the property. It is only a
        /// name until PopulateImages resolves it.
        /// </summary>
        public string RailIcon { get; set; } = "rail_button";
        public string RailIconSelected { get; set; } = "rail_button_selected";
        public string TurboIcon { get; set; } = "turbo_button";
        public string TurboIconSelected { get; set; } = "turbo_button_selected";
        public string BackArrow { get; set; } = "back_arrow";
        public string ButtonMinus { get; set; } = "button_minus";
        public string ButtonPlus { get; set; } = "button_plus";
        public string GraphNorrivan1 { get; set; } = "graph_norrivan1";
        public string GraphNorrivan2 { get; set; } = "graph_norrivan2";

        /// <summary>
        /// The Source properties stay null until PopulateImages runs. A name changed afterwards has
        /// no effect here until PopulateImages runs again.
        /// </summary>
        public ImageSource RailIconSource { get; private set; }
        public ImageSource RailIconSelectedSource { get; private set; }
        public ImageSource TurboIconSource { get; private set; }
        public ImageSource TurboIconSelectedSource { get; private set; }
        public ImageSource BackArrowSource { get; private set; }
        public ImageSource ButtonMinusSource { get; private set; }
        public ImageSource ButtonPlusSource { get; private set; }
        public ImageSource GraphNorrivan1Source { get; private set; }
        public ImageSource GraphNorrivan2Source { get; private set; }

        /// <summary>
        /// Call this once the names are final. Each of the nine names is resolved with the same
        /// reqName and themeName, and the result is stored as it comes back.
        /// </summary>
        public void PopulateImages(string reqName, string themeName)
        {
            RailIconSource = ThemeHelper.GetImageFromDisk(RailIcon, reqName, themeName);
            RailIconSelectedSource = ThemeHelper.GetImageFromDisk(RailIconSelected, reqName, themeName);
            TurboIconSource = ThemeHelper.GetImageFromDisk(TurboIcon, reqName, themeName);
            TurboIconSelectedSource = ThemeHelper.GetImageFromDisk(TurboIconSelected, reqName, themeName);
            BackArrowSource = ThemeHelper.GetImageFromDisk(BackArrow, reqName, themeName);
            ButtonMinusSource = ThemeHelper.GetImageFromDisk(ButtonMinus, reqName, themeName);
            ButtonPlusSource = ThemeHelper.GetImageFromDisk(ButtonPlus, reqName, themeName);
            GraphNorrivan1Source = ThemeHelper.GetImageFromDisk(GraphNorrivan1, reqName, themeName);
            GraphNorrivan2Source = ThemeHelper.GetImageFromDisk(GraphNorrivan2, reqName, themeName);
        }
    }
}
