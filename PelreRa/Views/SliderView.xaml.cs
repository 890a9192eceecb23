using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelreRa.ViewModels;
using Microsoft.AppCenter.Crashes;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SliderView : ContentView
    {
        private double _minValue;
        private double _maxValue;
        private double _minValueLabel;
        private double _maxValueLabel;
        private double _stepValueLabel;
        private bool _showBorder;

        /// <summary>
        /// Setter only; also forwards the value to the inner slider.
        /// </summary>
        public new bool IsEnabled
        {
            set
            {
                base.IsEnabled = value;
                SldControl.IsEnabled = value;
            }
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event EventHandler DragCompleted;

        private TemperatureViewModel _temperatureViewModel;


        #region Methods
        public SliderView(double minValue, double maxValue, double minValueLabel, double maxValueLabel, double stepValueLabel, bool showLabels, bool showBorder)
        {
            // The view model is created and bound before InitializeComponent so bindings in the
            // XAML resolve against it; SetControls later reads its thumb source.
            BindingContext = _temperatureViewModel = new TemperatureViewModel();
            InitializeComponent();
            _minValue = minValue;
            _maxValue = maxValue;
            _minValueLabel = minValueLabel;
            _maxValueLabel = maxValueLabel;
            _stepValueLabel = stepValueLabel;
            _showBorder = showBorder;
            // Runs before SetControls sets Minimum and Maximum, so the value is applied against
            // the slider's default range rather than the requested one.
            SetSliderValue(0);
            SetControls();
        }

        #region SetControls
        /// <summary>
        /// Sets up all sub controls, incl. thumb image, track colours and range.
        /// </summary>
        private void SetControls()
        {
            SldControl.ThumbImageSource = _temperatureViewModel.SliderThumbSource;
            SldControl.MaximumTrackColor = Color.Transparent;
            SldControl.MinimumTrackColor = Color.Transparent;
            // The maximum goes first: a minimum is refused unless it is below the current maximum.
            SldControl.Maximum = _maxValue;
            SldControl.Minimum = _minValue;
        }
        #endregion

        #region SetScale
        /// <summary>
        /// Sets the scale of the labels under the slidervalue range
        /// </summary>
        public void SetScale(double minValue, double maxValue, double step)
        {
            GridScaleContainer.ColumnDefinitions.Clear();
            GridScaleContainer.Children.Clear();

            // One star column per step from minValue through maxValue inclusive; for example 10 to
            // 30 with step 5 gives five columns. A step of zero or less never ends the loop.
            for (double i = minValue; i <= maxValue; i += step)
            {
                GridScaleContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            }

            for (int i = 0; i < GridScaleContainer.ColumnDefinitions.Count; i++)
            {
                var label = new Label
                {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = ((i * step) + minValue).ToString(),
                    VerticalOptions = LayoutOptions.Start
                };
                // Labels go in row 1 of the scale grid; row 0 is left empty.
                GridScaleContainer.Children.Add(label, i, 1);
            }
        }
        #endregion

        #region SetSliderValue
        /// <summary>
        /// Sets the slidervalue on thumb
        /// </summary>
        public void SetSliderValue(double value)
        {
            SldControl.Value = value;
        }
        #endregion

        #region GetSliderValue
        /// <summary>
        /// Gets the value at the time of calling method.
        /// </summary>
        /// <returns>Returns the value at the time of calling method.</returns>
        public double GetSliderValue()
        {
            return SldControl.Value;
        }
        #endregion

        #region Events
        /// <summary>
        /// Handles any SliderValue changes made to the slider control.
        /// </summary>
        void SldControl_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                ValueChanged?.Invoke(this, e);
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        void SldControl_DragCompleted(object sender, EventArgs e)
        {
            DragCompleted?.Invoke(this, e);
        }
        #endregion Events
        #endregion Methods
    }
}
