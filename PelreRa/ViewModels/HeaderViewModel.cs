/*
 * Drives the header bar: it shows a themed logo and a help icon, and opens a help popup for
 * whichever screen is current. ShowInfo reads the static CurrentViewHelper.CurrentView, which the
 * CurrentViewName setter in MainPageViewModel writes. From that view name it builds a page
 * address, switches the help icon to its on image and pushes a PopupInfo. A "closed" message from
 * PopupInfo, subscribed to in the constructor, turns the icon back off.
 */
namespace PelreRa.ViewModels
{
    using PelreRa.Classes.Themes;
    using PelreRa.Helpers;
    using Rg.Plugins.Popup.Services;
    using System.Globalization;
    using Xamarin.Forms;
    using PelreRa.Views;
    using PelreRa.Classes;

    public class HeaderViewModel : BaseViewModel
    {
        private ImageSource iconHelp;
        private ImageSource imageLogo;
        private TopMenuThemeConf _themeConf;

        // IconHelp
        public ImageSource IconHelp
        {
            get { return this.iconHelp; }
            set { SetProperty(ref this.iconHelp, value); }
        }

        // ImageLogo
        public ImageSource ImageLogo
        {
            get { return this.imageLogo; }
            set { SetProperty(ref this.imageLogo, value); }
        }

        public Command InfoIconTapped { get; }

        public TopMenuThemeConf ThemeConf
        {
            get { return this._themeConf; }
            set { SetProperty(ref this._themeConf, value); }
        }

        public HeaderViewModel()
        {
            LoadTheme();

            // Click
            this.InfoIconTapped = new Command(this.ShowInfo);

            // Message
            MessagingCenter.Subscribe<PopupInfo>(this, "closed", (sender) =>
            {
                // ThemeConf is read when the message arrives, so after a LoadTheme with another
                // theme the off image of the new theme is used.
                this.IconHelp = ThemeConf.InfoIcounSourceOff;
            });
        }

        // ShowInfo()
        private void ShowInfo()
        {
            string currentView = CurrentViewHelper.CurrentView;
            // A view name not listed in the switch leaves url empty, so only the language suffix
            // reaches the popup. The suffix is "/it/" only when the two-letter culture code is
            // "it". For example, a fr-FR culture on SettingView gives the settings page followed
            // by "/en/".
            string url = "";
            switch (currentView)
            {
                case "HomeView":
                    // Home and temperature pick a guide page by board: exactly "norrivan_app2" gets the
                    // second page, and any other value gets the first.
                    if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED) == AppGlobals.DEVICE_NORRIVAN_APP2)
                        url = "https://www.tuning-guide.example/norrivan-app/guide/home2";
                    else 
                        url = "https://www.tuning-guide.example/norrivan-app/guide/home1";
                    break;
                // This uses the same board test as HomeView: only a last-connected value equal to
                // DEVICE_NORRIVAN_APP2 selects the second gauge page.
                case "TemperatureView":
                    if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED) == AppGlobals.DEVICE_NORRIVAN_APP2)
                        url = "https://www.tuning-guide.example/norrivan-app/guide/gauge2";
                    else 
                        url = "https://www.tuning-guide.example/norrivan-app/guide/gauge1";
                    break;
                case "MappingView":
                    url = "https://www.tuning-guide.example/norrivan-app/guide/mapping";
                    break;
                case "SettingView":
                    url = "https://www.tuning-guide.example/norrivan-app/guide/settings";
                    break;
                case "ConfigCustomView":
                    url = "https://www.tuning-guide.example/norrivan-app/guide/config";
                    break;
                case "SkinView":
                    url = "https://www.tuning-guide.example/norrivan-app/guide/skin";
                    break;
            }

            // add localization
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName != "it")
                url += "/en/";
            else
                url += "/it/";

            this.IconHelp = this.ThemeConf.InfoIcounSourceOn;
            // PushAsync is not awaited, so ShowInfo returns before the popup appears; the icon was
            // already set to on just above.
            PopupNavigation.Instance.PushAsync(new PopupInfo(url));
        }

        /// <summary>
        /// Resolves the theme name the same way as the other view models, then resets IconHelp to
        /// its off image along with the logo.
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

            var themeConf = ThemeHelper.GetThemeConfFromDisk<TopMenuThemeConf>(this.GetType().Name, themeName) ?? new TopMenuThemeConf();
            themeConf.PopulateImages(this.GetType().Name, themeName);
            this.ThemeConf = themeConf;

            this.ImageLogo = ThemeConf.LogoIconSource;
            this.IconHelp = ThemeConf.InfoIcounSourceOff;
        }
    }
}
