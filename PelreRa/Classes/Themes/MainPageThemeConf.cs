/*
 * Carries the main page's image names, colour strings and button radius. Colours stay as hex
 * strings, and the *Obj properties parse them with Color.FromHex each time one is read. The two
 * background images are resolved only when PopulateImages calls ThemeHelper.GetImageFromDisk with
 * the given reqName and themeName. They are kept in their Source properties from then on.
 */
using PelreRa.Helpers;
using Xamarin.Forms;

namespace PelreRa.Classes.Themes
{
    /// <summary>
    /// Theme of the main page, read from MainPageViewModel/MainPageViewModel.json in the theme's
    /// folder: the background, the navigation icons and the application colours.
    /// </summary>
    public class MainPageThemeConf
    {
        public string Sfondo { get; set; } = "sfondo";
        public string SfondoIconeIcon { get; set; } = "sfondo_icone";
        /// <summary>
        /// The on and off icon names get no ImageSource in this class. PopulateImages resolves only
        /// the two backgrounds.
        /// </summary>
        public string HomeIconOn { get; set; } = "home_on";
        public string HomeIconOff { get; set; } = "home_off";
        public string MappingIconOn { get; set; } = "mapping_on";
        public string MappingIconOff { get; set; } = "mapping_off";
        public string TemperatureIconOn { get; set; } = "temperature_on";
        public string TemperatureIconOff { get; set; } = "temperature_off";
        public string SettingIconOn { get; set; } = "setting_on";
        public string SettingIconOff { get; set; } = "setting_off";

        /// <summary>
        /// Colours are hex text such as "#D20A10", the form Color.FromHex reads. A change to one
        /// takes effect at the next read of its *Obj property, with no PopulateImages call needed.
        /// </summary>
        public string RedMainColor { get; set; } = "#D20A10";
        public string TurboColor { get; set; } = "#FFED00";
        public string LightMainColor { get; set; } = "#FFFFFF";
        public string DarkMainColor { get; set; } = "#000000";
        public string ButtonTextColor { get; set; } = "#FFFFFF";
        public string ButtonBorderColor { get; set; } = "#FFFFFF";
        public string LabelTextColor { get; set; } = "#FFFFFF";
        public string SwitchThumbColor { get; set; } = "#FFFFFF";
        public int ButtonRadius { get; set; } = 100;

        public Color RedMainColorObj => Color.FromHex(RedMainColor);
        public Color TurboColorObj => Color.FromHex(TurboColor);
        public Color LightMainColorObj => Color.FromHex(LightMainColor);
        public Color DarkMainColorObj => Color.FromHex(DarkMainColor);
        public Color ButtonTextColorObj => Color.FromHex(ButtonTextColor);
        public Color ButtonBorderColorObj => Color.FromHex(ButtonBorderColor);
        public Color LabelTextColorObj => Color.FromHex(LabelTextColor);
        public Color SwitchThumbColorObj => Color.FromHex(SwitchThumbColor);

        public ImageSource SfondoSource { get; private set; }
        public ImageSource SfondoIconeIconSource { get; private set; }

        /// <summary>
        /// Until this runs, SfondoSource and SfondoIconeIconSource are null. A later change to
        /// Sfondo or SfondoIconeIcon is not seen until it runs again.
        /// </summary>
        public void PopulateImages(string reqName, string themeName)
        {
            SfondoSource = ThemeHelper.GetImageFromDisk(Sfondo, reqName, themeName);
            SfondoIconeIconSource = ThemeHelper.GetImageFromDisk(SfondoIconeIcon, reqName, themeName);
        }
    }
}
