/*
 * Holds the skin list's one image name, the back arrow, which PopulateImages resolves through
 * ThemeHelper.GetImageFromDisk. BackArrowIconSource is null until then.
 */
using PelreRa.Helpers;
using Xamarin.Forms;

namespace PelreRa.Classes.Themes
{
    /// <summary>
    /// Theme of the skin list, read from SkinViewModel/SkinViewModel.json.
    /// </summary>
    public class SkinThemeConf
    {
        public string BackArrowIcon { get; set; } = "back_arrow";

        public ImageSource BackArrowIconSource { get; private set; }

        public void PopulateImages(string reqName, string themeName)
        {
            BackArrowIconSource = ThemeHelper.GetImageFromDisk(BackArrowIcon, reqName, themeName);
        }
    }
}
