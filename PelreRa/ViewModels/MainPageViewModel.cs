/*
 * Backs the main page and its navigation icons. Setting CurrentViewName also writes the static
 * CurrentViewHelper.CurrentView, which HeaderViewModel.ShowInfo reads to choose a help page.
 * ChangeNavImageSelected resolves the theme from settings and calls NavigationIcon, which loads
 * all four icons in their off state and then the on image for the icon matching the current view.
 * LoadTheme must run first, as the constructor does, since NavigationIcon reads ThemeConf.
 */
namespace PelreRa.ViewModels
{
    using PelreRa.Classes.Themes;
    using PelreRa.Helpers;
    using Xamarin.Forms;

    public class MainPageViewModel : BaseViewModel
    {
        private string currentViewName;

        public string CurrentViewName
        {
            get
            {
                return this.currentViewName;
            }

            // The setter writes the backing field and the static directly, without SetProperty, so
            // every assignment, even of the same value, updates CurrentViewHelper.
            set
            {
                this.currentViewName = value;
                CurrentViewHelper.CurrentView = this.currentViewName; // set static on change
            }
        }

        private MainPageThemeConf _themeConf;
        public MainPageThemeConf ThemeConf
        {
            get { return this._themeConf; }
            set { SetProperty(ref this._themeConf, value); }
        }

        // HomeIconSource
        private ImageSource _homeIconSource;
        public ImageSource HomeIconSource
        {
            get { return this._homeIconSource; }
            set { SetProperty(ref this._homeIconSource, value); }
        }

        // MappingIconSource
        private ImageSource _mappingIconSource;
        public ImageSource MappingIconSource
        {
            get { return this._mappingIconSource; }
            set { SetProperty(ref this._mappingIconSource, value); }
        }

        // TemperatureIconSource
        private ImageSource _temperatureIconSource;
        public ImageSource TemperatureIconSource
        {
            get { return this._temperatureIconSource; }
            set { SetProperty(ref this._temperatureIconSource, value); }
        }

        // SettingIconSource
        private ImageSource _settingIconSource;
        public ImageSource SettingIconSource
        {
            get { return this._settingIconSource; }
            set { SetProperty(ref this._settingIconSource, value); }
        }

        public MainPageViewModel()
        {
            LoadTheme();
        }

        /// <summary>
        /// A non-blank themeName is used as given; otherwise the stored name is used, or the demo
        /// name when KEY_DEMO_ACTIVE is exactly "1".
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
            var themeConf = ThemeHelper.GetThemeConfFromDisk<MainPageThemeConf>(this.GetType().Name, themeName) ?? new MainPageThemeConf();
            themeConf.PopulateImages(this.GetType().Name, themeName);
            this.ThemeConf = themeConf;
        }

        /// <summary>
        /// Call this after CurrentViewName is set; a null or unknown view name leaves all four
        /// icons off.
        /// </summary>
        public void ChangeNavImageSelected()
        {
            string themeName;

            // demo switch
            themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);
            // Only KEY_DEMO_ACTIVE equal to "1" swaps in the demo theme. The icons are loaded with
            // the class name "MainPageViewModel" as reqName.
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);

            this.NavigationIcon(this.GetType().Name, themeName, this.CurrentViewName);
        }

        /// <summary>
        /// Several views share one icon: HomeView and MainPageApp light Home, MappingView and
        /// ConfigCustomView light Mapping, SettingView and SkinView light Setting, and
        /// TemperatureView lights Temperature. For example, "SkinView" leaves Home, Mapping and
        /// Temperature off and turns Setting on. The selected icon is loaded twice, first off and
        /// then on, so the off pass must stay before the checks.
        /// </summary>
        private void NavigationIcon(string reqName, string themeName, string currentView)
        {
            // unselect all icon
            this.HomeIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.HomeIconOff, reqName, themeName);
            // Every icon is reset first, so an icon lit for the previous view goes dark when the
            // view changes.
            this.MappingIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.MappingIconOff, reqName, themeName);
            this.TemperatureIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.TemperatureIconOff, reqName, themeName);
            this.SettingIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.SettingIconOff, reqName, themeName);

            // set Home icon
            if (currentView == "HomeView" || currentView == "MainPageApp")
                this.HomeIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.HomeIconOn, reqName, themeName);

            // set Mappig icon
            if (currentView == "MappingView")
                this.MappingIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.MappingIconOn, reqName, themeName);

            // set Temperature icon
            if (currentView == "TemperatureView")
                this.TemperatureIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.TemperatureIconOn, reqName, themeName);

            //set Setting icon
            if (currentView == "SettingView")
                this.SettingIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.SettingIconOn, reqName, themeName);

            // set Skin icon
            if (currentView == "SkinView")
                this.SettingIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.SettingIconOn, reqName, themeName);

            // set Config icon
            if (currentView == "ConfigCustomView")
                this.MappingIconSource = ThemeHelper.GetImageFromDisk(ThemeConf.MappingIconOn, reqName, themeName);
        }
    }
}
