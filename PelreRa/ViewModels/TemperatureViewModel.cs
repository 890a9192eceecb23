/*
 * View model for the temperature screen. It exposes themed scale, slider and button images and
 * keeps a Celsius/Fahrenheit toggle. The constructor loads the theme first, because both click
 * handlers read ThemeConf. It then applies the stored scale through one of the handlers. Each
 * handler highlights its button with the RedMainColor resource, swaps the air scale image and
 * saves its choice to settings.
 */
using PelreRa.Classes.Themes;
using PelreRa.Helpers;
using Xamarin.Forms;

namespace PelreRa.ViewModels
{
    public class TemperatureViewModel: BaseViewModel
    {

        Button _btnFahrenheit = new Button();
        Button _btnCelsius = new Button();
        private TemperatureViewThemeConf _themeConf;
        private Color _celsiusBackgroundColor ;
        private Color _fahrenheitBackgroundColor;
        private ImageSource _fuelScaleSource;
        private ImageSource _airScaleSource;
        private ImageSource _hygScaleSource;
        private ImageSource _sliderThumbSource;
        private ImageSource _sliderBackgroundSource;
        private ImageSource buttonMinus;
        private ImageSource buttonPlus;

        public TemperatureViewThemeConf ThemeConf
        {
            get => _themeConf;
            set
            {
                SetProperty(ref _themeConf, value);
            }
        }
        public Command CelsiusClickedCommand { get; }
        public Command FahrenheitClickedCommand { get; }
        public Xamarin.Forms.Button BtnFahrenheit { get => _btnFahrenheit;
            set
            {
                SetProperty(ref _btnFahrenheit, value);
            }
        }
        public Xamarin.Forms.Button BtnCelsius { get => _btnCelsius; set {
                SetProperty(ref _btnCelsius, value);
            }
        }
        public Color CelsiusBackgroundColor { get => _celsiusBackgroundColor; set {
                SetProperty(ref _celsiusBackgroundColor, value);
            } }

        public Color FahrenheitBackgroundColor { get => _fahrenheitBackgroundColor; set {
                SetProperty(ref _fahrenheitBackgroundColor, value);
            }
        }

        public ImageSource FuelScaleSource
        {
            get => _fuelScaleSource;
            set
            {
                SetProperty(ref _fuelScaleSource, value);
            }
        }        
        public ImageSource AirScaleSource
        {
            get => _airScaleSource;
            set
            {
                SetProperty(ref _airScaleSource, value);
            }
        }
        public ImageSource HygScaleSource
        {
            get => _hygScaleSource;
            set
            {
                SetProperty(ref _hygScaleSource, value);
            }
        }

        public ImageSource SliderThumbSource
        {
            get => _sliderThumbSource;
            set
            {
                SetProperty(ref _sliderThumbSource, value);
            }
        }
        public ImageSource SliderBackgroundSource
        {
            get => _sliderBackgroundSource;
            set
            {
                SetProperty(ref _sliderBackgroundSource, value);
            }
        }
        public ImageSource ButtonMinus
        {
            get => buttonMinus;
            set
            {
                SetProperty(ref buttonMinus, value);
            }
        }

        public ImageSource ButtonPlus
        {
            get => buttonPlus;
            set
            {
                SetProperty(ref buttonPlus, value);
            }
        }

        /// <summary>
        /// LoadTheme must run before the click handlers below, which read
        /// ThemeConf.AirCelsiusScaleSource or AirFahrenheitScaleSource.
        /// </summary>
        public TemperatureViewModel()
        {
            this.LoadTheme();
            

            // These starting colors are overwritten at once by whichever click handler runs below.
            this.FahrenheitBackgroundColor = Color.Transparent;
            this.CelsiusBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["RedMainColor"]; ;

            this.CelsiusClickedCommand = new Command(() => { this.CelsiusClicked(); });
            this.FahrenheitClickedCommand = new Command(() => { this.FahrenheitClicked(); });
            // Any stored value other than fahrenheit, including an unset one, selects Celsius.
            // Both branches write the setting back, so after construction it always holds celsius
            // or fahrenheit.
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_AIR_TEMPERATURE_SCALE) != "fahrenheit")
            {
                this.CelsiusClicked();
            }
            else
            {
                this.FahrenheitClicked();
            }
        }

        /// <summary>
        /// The handlers keep the two buttons mutually exclusive: the chosen one gets RedMainColor
        /// and the other becomes transparent.
        /// </summary>
        void CelsiusClicked()
        {
            this.FahrenheitBackgroundColor = Color.Transparent;
            this.CelsiusBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["RedMainColor"];
            // Only the air scale image depends on the unit. The fuel and hygrometer scales are
            // left as they are.
            AirScaleSource = ThemeConf.AirCelsiusScaleSource;
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_AIR_TEMPERATURE_SCALE, "celsius");
        }
        void FahrenheitClicked()
        {
            this.FahrenheitBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["RedMainColor"];
            this.CelsiusBackgroundColor = Color.Transparent;
            AirScaleSource = ThemeConf.AirFahrenheitScaleSource;
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_AIR_TEMPERATURE_SCALE, "fahrenheit");
        }


        
        /// <summary>
        /// With no name given, uses the theme setting, or the demo theme setting when demo mode is
        /// "1". If no config is found on disk, a default TemperatureViewThemeConf is used before
        /// PopulateImages fills in the images for this type's name.
        /// </summary>
        public void LoadTheme(string themeName = null)
        {

            if (string.IsNullOrWhiteSpace(themeName))
            {
                themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);

                if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                {
                    themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
                }
            }

            TemperatureViewThemeConf conf = ThemeHelper.GetThemeConfFromDisk<TemperatureViewThemeConf>(this.GetType().Name, themeName) ?? new TemperatureViewThemeConf();
            conf.PopulateImages(this.GetType().Name, themeName);

            ThemeConf = conf;

            FuelScaleSource = ThemeConf.FuelScaleSource;
            // AirScaleSource is always reset to the Celsius image here, whatever scale is stored.
            // Calling LoadTheme later while Fahrenheit is chosen shows the Celsius scale until a
            // button is clicked.
            AirScaleSource = ThemeConf.AirCelsiusScaleSource;
            HygScaleSource = ThemeConf.HygScaleSource;
            SliderThumbSource = ThemeConf.SliderThumbSource;
            SliderBackgroundSource = ThemeConf.SliderBackground; ;
            ButtonMinus = ThemeConf.ButtonMinusSource;
            ButtonPlus = ThemeConf.ButtonPlusSource;
        }
        

    }
}
