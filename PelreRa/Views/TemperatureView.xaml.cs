/*
 * Shows three sliders for fuel quality, air temperature and hygrometric rate, plus a heating
 * counter changed by minus and plus buttons. The constructor builds the sliders in SetControls,
 * then ReloadValues loads each stored setting into its slider or label. When a drag ends or the
 * heating value changes, the new value is saved to settings first. It is then written to the
 * device under the generic service only when BTDeviceBLEHelper.BTdeviceConnected is non-null.
 * While MainPageApp.IsConnected holds, a loop resends the heating value every five seconds.
 */
using PelreRa.Helpers;
using PelreRa.Pages;
using PelreRa.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemperatureView : ContentView
    {

        private const int MIN_CELSIUS = -20;
        private const int MAX_CELSIUS = 50;
        /// <summary>
        /// Also the heating counter's upper bound in BtnPlus_Clicked. Changing it alters both the
        /// air slider's step argument and the highest heating value, currently 10.
        /// </summary>
        private const int STEPS_CELSIUS = 10;



        /// <summary>
        /// Serves as the binding context and supplies the background image source that all three
        /// slider backgrounds share.
        /// </summary>
        private TemperatureViewModel _viewModel;
        MainPageApp _mainRef;

        /// <summary>
        /// Copied from the XAML-named buttons after InitializeComponent, which must run first for
        /// those elements to exist.
        /// </summary>
        private Button _btnFahrenheit;
        private Button _btnCelsius;
        private SliderView _svAirTemperature;
        private SliderView _svFuelQuality;
        private SliderView _svHygRate;

        private Label _labelFuel;
        private Image _scaleFuel;

        private Label _labelAir;
        private Image _scaleAir;

        private Label _labelHyg;
        private Image _scaleHyg;

        private Image _backgroundSliderFuel;
        private Image _backgroundSliderAir;
        private Image _backgroundSliderHyg;


        #region Constructor
        /// <summary>
        /// The order matters. SetControls must create the slider fields before ReloadValues,
        /// because the Read methods call SetSliderValue on them.
        /// </summary>
        public TemperatureView(MainPageApp mainRef)
        {
            InitializeComponent();
            _btnFahrenheit = BtnFahrenheit;
            _btnCelsius = BtnCelsius;
            BindingContext = _viewModel = new TemperatureViewModel();
            _mainRef = mainRef;
            SetControls();
            ReloadValues();
        }

        public void ReloadValues()
        {
            ReadValueHeating();
            ReadValueSliderFuelQuality();
            ReadValueSliderAirTemperature();
            ReadValueSliderHygRate();
            // JobKeepConnected is async void and returns at its first await, so ReloadValues does
            // not wait for it. If MainPageApp.IsConnected is false at the time of the call, no
            // loop runs.
            JobKeepConnected();
        }


        public void ReadValueSliderFuelQuality()
        {
            // int.Parse throws FormatException if the stored text is not an integer. The parsed
            // value and the characteristic UUID go through ControlLogicHelper.RefactorValueRead,
            // whose result becomes the slider position.
            int iDisplayFuelQuality = int.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_FUEL_QUALITY));
            var resultatRead = ControlLogicHelper.RefactorValueRead(UUIDHelper.UUID_FUEL_QUALITY, iDisplayFuelQuality);
            _svFuelQuality.SetSliderValue(resultatRead);
        }

        public void ReadValueSliderAirTemperature()
        {
            int iDisplayTemperature = int.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_AIR_TEMPERATURE));
            var resultatRead = ControlLogicHelper.RefactorValueRead(UUIDHelper.UUID_TEMPERATURE, iDisplayTemperature);
            _svAirTemperature.SetSliderValue(resultatRead);
        }

        public void ReadValueSliderHygRate()
        {
            int iDispalyHygRate = int.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HYGROMETRIC_RATE));
            var resultatRead = ControlLogicHelper.RefactorValueRead(UUIDHelper.UUID_HYGROMETRIC_RATE, iDispalyHygRate);
            _svHygRate.SetSliderValue(resultatRead);
        }

        private void ReadValueHeating()
        {
            int iDispalyHeatingMin = int.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HEATING));
            SetDisplayHeatingValue(iDispalyHeatingMin);
        }

        //write from sliders to global setting variables 
        private void WriteValueFuelQuality()
        {
            // The setting is saved whether or not a device is connected, so a change made offline
            // is still restored by the next ReloadValues.
            ControlLogicHelper.WriteSliderValueOnSetting(_svFuelQuality, UUIDHelper.UUID_FUEL_QUALITY, AppSettingsHelper.KEY_FUEL_QUALITY);
            if (!(BTDeviceBLEHelper.BTdeviceConnected == null))
            {
                ControlLogicHelper.WriteValueSlider(_svFuelQuality, UUIDHelper.UUID_SERVICE_GENERIQUE, UUIDHelper.UUID_FUEL_QUALITY, 4);
            }            
        }

        //write from sliders to global setting variables
        private void WriteValueAirTemperature()
        {
            ControlLogicHelper.WriteSliderValueOnSetting(_svAirTemperature, UUIDHelper.UUID_TEMPERATURE, AppSettingsHelper.KEY_AIR_TEMPERATURE);
            if (!(BTDeviceBLEHelper.BTdeviceConnected == null))
            {
                ControlLogicHelper.WriteValueSlider(_svAirTemperature, UUIDHelper.UUID_SERVICE_GENERIQUE, UUIDHelper.UUID_TEMPERATURE, 4);
            }
        }

        //write from sliders to global setting variables
        private void WriteValueAirHygRate()
        {
            ControlLogicHelper.WriteSliderValueOnSetting(_svHygRate, UUIDHelper.UUID_HYGROMETRIC_RATE, AppSettingsHelper.KEY_HYGROMETRIC_RATE);
            if (!(BTDeviceBLEHelper.BTdeviceConnected== null))
            {
                ControlLogicHelper.WriteValueSlider(_svHygRate, UUIDHelper.UUID_SERVICE_GENERIQUE, UUIDHelper.UUID_HYGROMETRIC_RATE, 4);
            }
        }

        private void SetControls()
        {
            _backgroundSliderFuel = new Image()
            {
                Aspect = Aspect.AspectFit,
                Source = _viewModel.SliderBackgroundSource
            };

            // The fuel and hygrometric sliders take identical numeric arguments and differ only in
            // the sixth flag. The air slider uses the Celsius constants instead.
            _svFuelQuality = new SliderView(0, 100, 0, 9, 1, false, false);
            _svFuelQuality.Margin = new Thickness(-20, 2, -30, 0);
            // Writes are hooked to DragCompleted, so settings and the device see only the final
            // position of a drag, not each intermediate value.
            _svFuelQuality.DragCompleted += SliderViewFuelQuality_DragCompleted;

            SliderFuelBackground.Children.Add(_backgroundSliderFuel);
            SliderFuelScale.Children.Add(_svFuelQuality);

            _backgroundSliderAir = new Image()
            {
                Aspect = Aspect.AspectFit,
                Source = _viewModel.SliderBackgroundSource
            };

            _svAirTemperature = new SliderView(MIN_CELSIUS, MAX_CELSIUS, MIN_CELSIUS, MAX_CELSIUS, STEPS_CELSIUS, true, false);
            _svAirTemperature.Margin = new Thickness(-20, 2, -30, 0);
            _svAirTemperature.DragCompleted += SliderViewAirTemperature_DragCompleted;

            SliderAirBackground.Children.Add(_backgroundSliderAir);
            SliderAirScale.Children.Add(_svAirTemperature);

            _backgroundSliderHyg = new Image()
            {
                Aspect = Aspect.AspectFit,
                Source = _viewModel.SliderBackgroundSource
            };

            _svHygRate = new SliderView(0, 100, 0, 9, 1, true, false);
            _svHygRate.Margin = new Thickness(-20, 2, -30, 0);
            _svHygRate.DragCompleted += SliderViewHygRate_DragCompleted;

            SliderHygBackground.Children.Add(_backgroundSliderHyg);
            SliderHygScale.Children.Add(_svHygRate);
        }

        private void SliderViewFuelQuality_DragCompleted(object sender, EventArgs e)
        {
            WriteValueFuelQuality();
        }

        private void SliderViewAirTemperature_DragCompleted(object sender, EventArgs e)
        {
            WriteValueAirTemperature();
        }

        private void SliderViewHygRate_DragCompleted(object sender, EventArgs e)
        {
            WriteValueAirHygRate();
        }

       

        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            // The label is the source of the current heating value: its zero-padded text, such as
            // "05", parses back to 5.
            int value = int.Parse(LblHeating.Text);

            if (value > 0)
            {
                value -= 1;
                WriteHeating(value);
                SetDisplayHeatingValue(value);
            }
        }

        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            int value = int.Parse(LblHeating.Text);

            // At 9, a press gives 10, which is saved, sent and shown as "10". At 10 the press does
            // nothing and nothing is written; BtnMinus_Clicked does the same at 0.
            if (value  < STEPS_CELSIUS)
            {
                value += 1;
                WriteHeating(value);
                SetDisplayHeatingValue(value);
            }
        }
        private void WriteHeating(float valuePar)
        {
            // Math.Round uses banker's rounding, so 2.5 would become 2. The callers pass whole
            // numbers, so the rounding never changes a value here.
            int value = (int)Math.Round(valuePar, 0);
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_HEATING, value.ToString());
            if (!(BTDeviceBLEHelper.BTdeviceConnected == null))
            {
                ControlLogicHelper.WriteValueGeneric(UUIDHelper.UUID_SERVICE_GENERIQUE, UUIDHelper.UUID_HEATING, 4, value);
            }
        }
        private async void JobKeepConnected()
        {
            // The condition is checked only before each delay. If the connection drops mid-delay,
            // one more WriteHeating still runs: it saves the setting and skips the device write
            // once BTdeviceConnected is null.
            while (MainPageApp.IsConnected)
            {
                await Task.Delay(5000);
                int value = int.Parse(LblHeating.Text);
                WriteHeating(value);
            }
        }

        private void BtnFahrenheit_Clicked(object sender, EventArgs e)
        {
            // These handlers change only the two buttons' colours; the air slider keeps its
            // Celsius range and stored values stay as they are.
            _btnFahrenheit.BackgroundColor = (Color)Application.Current.Resources["RedMainColor"];
            _btnCelsius.BackgroundColor = Color.Transparent;
        }

        private void BtnCelsius_Clicked(object sender, EventArgs e)
        {
            _btnCelsius.BackgroundColor = (Color)Application.Current.Resources["RedMainColor"];
            _btnFahrenheit.BackgroundColor = Color.Transparent;
        }

        private void SetDisplayHeatingValue(int value)
        {
            // Pads to two digits: 5 becomes "05" and 10 stays "10". The button handlers parse this
            // text back.
            LblHeating.Text = value.ToString().PadLeft(2, '0');
        }

        public double GetValueAirTemperature()
        {
            // Returns 0 before SetControls has built the slider, which cannot be told apart from a
            // real slider value of 0.
            if (_svAirTemperature == null)
            {
                return 0;
            }
            return _svAirTemperature.GetSliderValue();
        }

        public double GetValueFuelQuality()
        {
            if (_svFuelQuality == null)
            {
                return 0;
            }
            return _svFuelQuality.GetSliderValue();
        }

        public double GetValueHygRate()
        {
            if (_svHygRate == null)
            {
                return 0;
            }
            return _svHygRate.GetSliderValue();
        }

        #endregion





    }
}
