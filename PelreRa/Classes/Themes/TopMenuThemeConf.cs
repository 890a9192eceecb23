using PelreRa.Helpers;
using Xamarin.Forms;

namespace PelreRa.Classes.Themes
{
    /// <summary>
    /// Theme of the header, read from HeaderViewModel/HeaderViewModel.json: the logo, the help icon
    /// and the background of the help popup.
    /// </summary>
    public class TopMenuThemeConf
    {
        public string LogoIcon { get; set; } = "logo";
        public string InfoIconOn { get; set; } = "info_on";
        public string InfoIconOff { get; set; } = "info_off";
        public string Sfondo { get; set; } = "sfondo_info";

        public ImageSource LogoIconSource { get; private set; }
        public ImageSource InfoIcounSourceOn { get; private set; }
        public ImageSource InfoIcounSourceOff { get; private set; }

        /// <summary>
        /// Background of the help popup, from the theme loaded last.
        /// </summary>
        public static ImageSource SfondoInfo { get; private set; }

        public void PopulateImages(string reqName, string themeName)
        {
            LogoIconSource = ThemeHelper.GetImageFromDisk(LogoIcon, reqName, themeName);
            InfoIcounSourceOn = ThemeHelper.GetImageFromDisk(InfoIconOn, reqName, themeName);
            InfoIcounSourceOff = ThemeHelper.GetImageFromDisk(InfoIconOff, reqName, themeName);
            SfondoInfo = ThemeHelper.GetImageFromDisk(Sfondo, reqName, themeName);
        }
    }
}
