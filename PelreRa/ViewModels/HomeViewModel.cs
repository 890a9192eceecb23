/*
 * Holds the home screen's theme conf and four image sources for the rail and turbo indicators.
 * LoadTheme only reads the conf, and the four images stay unset until ChangeLevelChip picks the
 * one-level or two-level set. Each image is loaded through ThemeHelper.GetImageFromDisk by the
 * file name stored in ThemeConf. ChangeLevelChip reads ThemeConf, so LoadTheme, which the
 * constructor calls, must come first.
 */
namespace PelreRa.ViewModels
{
    using PelreRa.Classes.Themes;
    using PelreRa.Helpers;
    using Xamarin.Forms;

    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// This is a plain auto-property: unlike MainPageViewModel.CurrentViewName, setting it does
        /// not update CurrentViewHelper.
        /// </summary>
        public string CurrentViewName { get; set; }

        private HomeViewThemeConf _themeConf;
        public HomeViewThemeConf ThemeConf
        {
            get { return this._themeConf; }
            set { SetProperty(ref this._themeConf, value); }
        }

        // RailIconSource
        private ImageSource _railIconSource;
        public ImageSource RailIconSource
        {
            get { return this._railIconSource; }
            set { SetProperty(ref this._railIconSource, value); }
        }

        // RailPressureSource
        private ImageSource _railPressureSource;
        public ImageSource RailPressureSource
        {
            get { return this._railPressureSource; }
            set { SetProperty(ref this._railPressureSource, value); }
        }

        // RailTurboIconSource
        private ImageSource _railTurboIconSource;
        public ImageSource RailTurboIconSource
        {
            get { return this._railTurboIconSource; }
            set { SetProperty(ref this._railTurboIconSource, value); }
        }

        // RailTurboPressureIconSource
        private ImageSource _railTurboPressureIconSource;
        public ImageSource RailTurboPressureIconSource
        {
            get { return this._railTurboPressureIconSource; }
            set { SetProperty(ref this._railTurboPressureIconSource, value); }
        }

        public HomeViewModel()
        {
            LoadTheme();
        }

        /// <summary>
        /// A non-blank themeName wins; otherwise the stored name is used, or the demo name when
        /// KEY_DEMO_ACTIVE is exactly "1".
        /// </summary>
        public void LoadTheme(string themeName = null)
        {

            // carico temaSetting se non gia impostato
            if (string.IsNullOrWhiteSpace(themeName))
            {
                themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);

                // if demo switch to demo theme-----------
                if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                    themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
            }

            // carico conf tema
            var themeConf = ThemeHelper.GetThemeConfFromDisk<HomeViewThemeConf>(this.GetType().Name, themeName) ?? new HomeViewThemeConf();
            // PopulateImages gets the same type name and theme as the conf lookup above.
            themeConf.PopulateImages(this.GetType().Name, themeName);
            this.ThemeConf = themeConf;
        }

        /// <summary>
        /// The theme name is always resolved from settings here, not from any name last passed to
        /// LoadTheme. The class name "HomeViewModel" serves as reqName, the same key that LoadTheme
        /// uses.
        /// </summary>
        public void ChangeLevelChip(bool twolevel)
        {
            string themeName;

            // demo switch
            themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);

            if (twolevel)
                this.TwoLevelChip(this.GetType().Name, themeName);
            else
                this.OneLevelChip(this.GetType().Name, themeName);
        }

        // OneLevelChip
        public void OneLevelChip(string reqName, string themeName)
        {
            // In one-level mode both icon slots load the RailIcon file, and the second pressure
            // slot loads RailPressureIncrease. For example, RailTurboIconSource ends up the same
            // image as RailIconSource.
            this.RailIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.RailIcon, reqName, themeName);
            this.RailPressureSource = ThemeHelper.GetImageFromDisk(ThemeConf.RailPressure, reqName, themeName);
            this.RailTurboIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.RailIcon, reqName, themeName);
            this.RailTurboPressureIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.RailPressureIncrease, reqName, themeName);
        }

        // TwoLevelChip
        public void TwoLevelChip(string reqName, string themeName)
        {
            // In two-level mode the second icon slot switches to TurboIcon, and both pressure
            // slots load the combined "PressureAndIncrease" images.
            this.RailIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.RailIcon, reqName, themeName);
            this.RailPressureSource = ThemeHelper.GetImageFromDisk(ThemeConf.RailPressureAndIncrease, reqName, themeName);
            this.RailTurboIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.TurboIcon, reqName, themeName);
            this.RailTurboPressureIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.TurboPressureAndIncrease, reqName, themeName);
        }
    }
}
