/*
 * Supplies the icons for the settings page from the active theme. LoadTheme picks the theme name,
 * loads and fills its configuration, then copies each icon into its own bindable property. It runs
 * on construction and can be called again with a theme name to switch themes.
 */
using PelreRa.Classes.Themes;
using PelreRa.Helpers;

namespace PelreRa.ViewModels
{
    public class SettingViewModel: BaseViewModel
    {
        /// <summary>
        /// Each icon property is a copy taken from ThemeConf by LoadTheme, so changes made to
        /// ThemeConf alone do not reach these properties.
        /// </summary>
        private Xamarin.Forms.ImageSource _chipIconSource;
        public Xamarin.Forms.ImageSource ChipIconSource
        {
            get { return _chipIconSource; }
            set { SetProperty(ref _chipIconSource, value); }
        }
        private Xamarin.Forms.ImageSource _lockIconSource;
        public Xamarin.Forms.ImageSource LockIconSource
        {
            get { return _lockIconSource; }
            set { SetProperty(ref _lockIconSource, value); }
        }
        private Xamarin.Forms.ImageSource _voiceIconSource;
        public Xamarin.Forms.ImageSource VoiceIconSource
        {
            get { return _voiceIconSource; }
            set { SetProperty(ref _voiceIconSource, value); }
        }
        private Xamarin.Forms.ImageSource _demoIconSource;
        public Xamarin.Forms.ImageSource DemoIconSource
        {
            get { return _demoIconSource; }
            set { SetProperty(ref _demoIconSource, value); }
        }
        private Xamarin.Forms.ImageSource _aspectIconSource;
        public Xamarin.Forms.ImageSource AspectIconSource
        {
            get { return _aspectIconSource; }
            set { SetProperty(ref _aspectIconSource, value); }
        }
        private Xamarin.Forms.ImageSource _bluetoothIconSource;
        public Xamarin.Forms.ImageSource BluetoothIconSource
        {
            get { return _bluetoothIconSource; }
            set { SetProperty(ref _bluetoothIconSource, value); }
        }
        private Xamarin.Forms.ImageSource _resetIconSource;
        public Xamarin.Forms.ImageSource ResetIconSource
        {
            get { return _resetIconSource; }
            set { SetProperty(ref _resetIconSource, value); }
        }
        /// <summary>
        /// Configuration of the current theme, replaced as a whole on each LoadTheme call.
        /// </summary>
        private SettingViewThemeConf _themeConf;

        public SettingViewThemeConf ThemeConf
        {
            get { return _themeConf; }
            set { SetProperty(ref _themeConf, value); }
        }

        public SettingViewModel()
        {
            LoadTheme();
        }

        /// <summary>
        /// With no name given, uses the stored theme name, or the stored demo theme name when the
        /// demo flag is exactly "1"; a whitespace-only name counts as none.
        /// </summary>
        public void LoadTheme(string themeName = null)
        {
            //leggo settaggi dal boh
            if (string.IsNullOrWhiteSpace(themeName))
            {
                themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);
                if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                    themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
            }
            // Settings are looked up by this class's type name, so renaming the class changes
            // which theme files are read.
                        // Falls back to defaults when no stored configuration exists for this view and theme.
            var themeConf = ThemeHelper.GetThemeConfFromDisk<SettingViewThemeConf>(this.GetType().Name, themeName) ?? new SettingViewThemeConf();
            // Fills the configuration's images for this view and theme, including on a default
            // configuration created above.
            themeConf.PopulateImages(this.GetType().Name, themeName);
            // Assigned before the icons are copied below because they are read back from
            // ThemeConf.
            ThemeConf = themeConf;

            // Copied one by one so each bound icon property is updated from the newly loaded
            // theme.
            ChipIconSource = ThemeConf.ChipIconSource;
            LockIconSource = ThemeConf.LockIconSource;
            VoiceIconSource = ThemeConf.VoiceIconSource;
            DemoIconSource = ThemeConf.DemoIconSource;
            AspectIconSource = ThemeConf.AspectIconSource;
            BluetoothIconSource = ThemeConf.BluetoothIconSource;
            ResetIconSource = ThemeConf.ResetIconSource;
        }
        

    }
}
