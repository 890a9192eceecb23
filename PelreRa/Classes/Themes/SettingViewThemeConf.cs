/*
 * Keeps the seven icon names of the settings screen. In PopulateImages it turns each one into an
 * ImageSource through ThemeHelper.GetImageFromDisk, using the reqName and themeName passed in, and
 * stores it in the matching read-only Source property. The names must be set before PopulateImages
 * runs. The Source properties are null until then and do not follow later changes to the names.
 */
using PelreRa.Helpers;
using Xamarin.Forms;

namespace PelreRa.Classes.Themes
{
    /// <summary>
    /// Theme of the settings screen, read from SettingViewModel/SettingViewModel.json: one icon a
    /// row.
    /// </summary>
    public class SettingViewThemeConf
    {
        /// <summary>
        /// These are the initial icon names, kept unless something sets the property.
        /// </summary>
        public string ChipIcon { get; set; } = "chip_icon";
        public string LockIcon { get; set; } = "lock_icon";
        public string VoiceIcon { get; set; } = "voice_icon";
        public string DemoIcon { get; set; } = "demo_icon";
        public string AspectIcon { get; set; } = "aspect_icon";
        public string BluetoothIcon { get; set; } = "bluetooth_icon";
        public string ResetIcon { get; set; } = "reset_icon";

        public ImageSource ChipIconSource { get; private set; }
        public ImageSource LockIconSource { get; private set; }
        public ImageSource VoiceIconSource { get; private set; }
        public ImageSource DemoIconSource { get; private set; }
        public ImageSource AspectIconSource { get; private set; }
        public ImageSource BluetoothIconSource { get; private set; }
        public ImageSource ResetIconSource { get; private set; }

        /// <summary>
        /// Each of the seven names is resolved with the same reqName and themeName, and the result
        /// is stored as it comes back.
        /// </summary>
        public void PopulateImages(string reqName, string themeName)
        {
            ChipIconSource = ThemeHelper.GetImageFromDisk(ChipIcon, reqName, themeName);
            LockIconSource = ThemeHelper.GetImageFromDisk(LockIcon, reqName, themeName);
            VoiceIconSource = ThemeHelper.GetImageFromDisk(VoiceIcon, reqName, themeName);
            DemoIconSource = ThemeHelper.GetImageFromDisk(DemoIcon, reqName, themeName);
            AspectIconSource = ThemeHelper.GetImageFromDisk(AspectIcon, reqName, themeName);
            BluetoothIconSource = ThemeHelper.GetImageFromDisk(BluetoothIcon, reqName, themeName);
            ResetIconSource = ThemeHelper.GetImageFromDisk(ResetIcon, reqName, themeName);
        }
    }
}
