/*
 * Backs the custom-configuration screen: it loads a theme configuration, exposes the images the
 * view binds to, and keeps a two-way choice between Rail and Turbo. The selected one of the two is
 * shown with its "selected" image. The constructor calls LoadTheme first, which resolves a theme
 * name, reads the conf and fills every image property. RailClickCommand and TurboClickCommand then
 * only swap the two icon images. Both click handlers read ThemeConf, so LoadTheme must run before
 * any click, which the constructor ensures.
 */
namespace PelreRa.ViewModels
{
    using PelreRa.Classes.Themes;
    using PelreRa.Helpers;
    using System.Windows.Input;
    using Xamarin.Forms;
    using PelreRa.Classes;

    public class ConfigCustomViewModel : BaseViewModel
    {
        /// <summary>
        /// Rail starts selected: field initializers run before the constructor body, so the first
        /// LoadTheme already sees true here and shows RailIconSelectedSource. The click handlers
        /// keep this flag and _turboClicked opposite.
        /// </summary>
        private bool _railClicked = true;
        private bool _turboClicked;
        private ImageSource railImage;
        private ConfigCustomViewThemeConf _themeConf;
        private ImageSource turboImage;
        private ImageSource imageGraphic;
        private ImageSource backArrowImage;
        private ImageSource buttonMinus;
        private ImageSource buttonPlus;

        // RailImage
        public ImageSource RailImage
        {
            get { return this.railImage; }
            set { SetProperty(ref this.railImage, value); }
        }

        // ThemeConf
        public ConfigCustomViewThemeConf ThemeConf
        {
            get { return this._themeConf; }
            set { SetProperty(ref this._themeConf, value); }
        }

        // TurboImage
        public ImageSource TurboImage
        {
            get { return this.turboImage; }
            set { SetProperty(ref this.turboImage, value); }
        }

        // ImageGraphic
        public ImageSource ImageGraphic
        {
            get { return this.imageGraphic; }
            set { SetProperty(ref this.imageGraphic, value); }
        }

        // BackArrowImage 
        public ImageSource BackArrowImage
        {
            get { return this.backArrowImage; }
            set { SetProperty(ref this.backArrowImage, value); }
        }

        // ButtonMinus 
        public ImageSource ButtonMinus
        {
            get { return this.buttonMinus; }
            set { SetProperty(ref this.buttonMinus, value); }
        }

        // ButtonPlus 
        public ImageSource ButtonPlus
        {
            get { return this.buttonPlus; }
            set { SetProperty(ref this.buttonPlus, value); }
        }

        // RailClick
        public ICommand RailClickCommand { get; }

        // TurboClick
        public ICommand TurboClickCommand { get; }


        public ConfigCustomViewModel()
        {
            LoadTheme();

            // RailClick
            this.RailClickCommand = new Command(() => this.RailClicked());

            // TurboClick
            this.TurboClickCommand = new Command(() => this.TurboClicked());
        }

        /// <summary>
        /// A non-blank themeName is used as given; otherwise the stored theme name is read, and it
        /// is replaced by the demo theme name only when KEY_DEMO_ACTIVE is exactly "1". Calling
        /// this again keeps the current Rail/Turbo choice, because the icons are picked from the
        /// two flags rather than reset.
        /// </summary>
        public void LoadTheme(string themeName = null)
        {
            if (string.IsNullOrWhiteSpace(themeName))
            {
                themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);

                // if demo switch to demo theme-----------
                if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                    themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
            }

            // A null result from disk falls back to a default ConfigCustomViewThemeConf. The type
            // name "ConfigCustomViewModel" is the key for both the conf lookup and PopulateImages.
            var themeConf = ThemeHelper.GetThemeConfFromDisk<ConfigCustomViewThemeConf>(this.GetType().Name, themeName) ?? new ConfigCustomViewThemeConf();
            themeConf.PopulateImages(this.GetType().Name, themeName);
            this.ThemeConf = themeConf;

            this.RailImage = this._railClicked ? this.ThemeConf.RailIconSelectedSource : this.ThemeConf.RailIconSource;
            this.TurboImage = this._turboClicked ? this.ThemeConf.TurboIconSelectedSource : this.ThemeConf.TurboIconSource;
            this.BackArrowImage = this.ThemeConf.BackArrowSource;
            this.ButtonMinus = this.ThemeConf.ButtonMinusSource;
            this.ButtonPlus = this.ThemeConf.ButtonPlusSource;

            // Only the exact value "norrivan_app2" gets the second graphic. Any other value, including
            // an unset one, gets the first.
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED) == AppGlobals.DEVICE_NORRIVAN_APP2)
                this.ImageGraphic = this.ThemeConf.GraphNorrivan2Source;
            else this.ImageGraphic = this.ThemeConf.GraphNorrivan1Source;
        }


        /// <summary>
        /// Selecting Rail clears Turbo, so exactly one icon shows its selected image; TurboClicked
        /// mirrors this the other way round.
        /// </summary>
        private void RailClicked()
        {
            this._railClicked = true;
            this._turboClicked = false;
            this.RailImage = this.ThemeConf.RailIconSelectedSource;
            this.TurboImage = this.ThemeConf.TurboIconSource;
        }

        private void TurboClicked()
        {
            this._railClicked = false;
            this._turboClicked = true;
            this.RailImage = this.ThemeConf.RailIconSource;
            this.TurboImage = this.ThemeConf.TurboIconSelectedSource;
        }
    }
}
