/*
 * A gauge control that shows a number as the rotation of an arrow image over a swappable scale
 * image, mapping the range _minValue.._maxValue onto 8 to 172 degrees. Values come in either from
 * code through SetSliderValue or from a pan gesture whose events the owner forwards to
 * PanUpdatedWorker. Both paths store the result in _gaugeValue, which GetSliderValue returns, and
 * stamp _lastChange with the current time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GaugeView : ContentView
    {
        /// <summary>
        /// Rotation limits in degrees for the arrow; _totalRotationValue holds their span, 172 - 8
        /// = 164.
        /// </summary>
        private const int MIN_ROTATION_VALUE = 8;
        private const int MAX_ROTATION_VALUE = 172;
        private int _totalRotationValue = 164;

        double _minValue;
        double _maxValue;
        System.DateTime? _lastChange;
        double _gaugeValue;
        bool _lockWrite;
        double _startAngle;

        public GaugeView()
        {
            InitializeComponent();
        }

        public System.DateTime? LastChange
        {
            set
            {
                _lastChange = value;
            }
            get
            {
                return _lastChange;
            }
        }

        public bool LockWrite
        {
            set
            {
                _lockWrite = value;
            }
            get
            {
                return _lockWrite;
            }
        }

        /// <summary>
        /// Hides the base IsEnabled, so it applies only when called through a GaugeView reference;
        /// it also shows or hides the arrow with the enabled state.
        /// </summary>
        public new bool IsEnabled
        {
            set
            {
                base.IsEnabled = value;
                ImgArrow.IsVisible = value;
            }
        }

        public double ArrowRotation
        {
            get
            {
                return ImgArrow.Rotation;
            }
            set
            {
                ImgArrow.Rotation = value;
            }
        }

        public bool ArrowVisibility
        {
            get
            {
                return ImgArrow.IsVisible;
            }
            set
            {
                ImgArrow.IsVisible = value;
            }
        }

        public PanGestureRecognizer PanGestureRecognizerControl
        {
            get
            {
                return PanGestureRec;
            }
        }

        public void SetFahrenheitScale()
        {
            ImgScale.Source = "gauge_back_f";
        }

        public void SetCelsiusScale()
        {
            ImgScale.Source = "gauge_back_c";
        }

        /// <summary>
        /// An empty or null title hides the title label; the gauge starts at 0, which
        /// SetSliderValue turns into minValue when 0 lies outside the range.
        /// </summary>
        public GaugeView(string title, double minValue, double maxValue, double minValueLabel, double maxValueLabel, double stepValueLabel, bool showLabels, bool showBorder)
        {
            InitializeComponent();

            LblTitle.Text = title;

            if (string.IsNullOrEmpty(title))
            {
                LblTitle.IsVisible = false;
            }

            _gaugeValue = 0;

            _minValue = minValue;

            _maxValue = maxValue;

            SetSliderValue(_gaugeValue);
        }

        /// <summary>
        /// An in-range value always moves the arrow but is stored only when forceUpdate is true; an
        /// out-of-range value resets the gauge to _minValue and records the change, so with 0..100
        /// a call with 150 stores 0.
        /// </summary>
        public void SetSliderValue(double valuePar, bool forceUpdate = false)
        {
            if (valuePar >= _minValue && valuePar <= _maxValue)
            {
                ImgArrow.Rotation = CalculateRotateByValue(valuePar);
                if (forceUpdate)
                {
                    _gaugeValue = valuePar;
                    _lastChange = System.DateTime.Now;
                }
            }
            else
            {
                _gaugeValue = _minValue;
                _lastChange = System.DateTime.Now;
                ImgArrow.Rotation = CalculateRotateByValue(_gaugeValue);
            }
        }

        public double GetSliderValue()
        {
            return _gaugeValue;
        }

        /// <summary>
        /// Rotation is computed from the angle captured at Started plus the total drag, not from
        /// step-by-step deltas.
        /// </summary>
        public void PanUpdatedWorker(PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _startAngle = ImgArrow.Rotation;
                    break;
                case GestureStatus.Running:
                    // A 50-pixel drag right from 90 degrees gives 90 + 50 * 0.8 = 130.
                    const double degreesPerPixel = 0.8;
                    double tmpAngle = _startAngle + (e.TotalX * degreesPerPixel);
                    // Angles past either limit are ignored, so the arrow stays at its last valid
                    // angle rather than clamping to the limit.
                    if (tmpAngle >= MIN_ROTATION_VALUE && tmpAngle <= MAX_ROTATION_VALUE)
                    {
                        ImgArrow.Rotation = tmpAngle;
                    }
                    break;
                case GestureStatus.Completed:
                    // The stored value changes only when the gesture ends, converted from the
                    // arrow's final angle.
                    _gaugeValue = CalculateValueByRotate(ImgArrow.Rotation);
                    _lastChange = System.DateTime.Now;
                    break;
            }
        }

        private double CalculateRotateByValue(double tmpValue)
        {
            // Maps _minValue.._maxValue onto 8..172 degrees. With 0..100, a value of 50 gives 50 *
            // 164 / 100 + 8 = 90.
            return ((tmpValue - _minValue) * _totalRotationValue / (_maxValue - _minValue)) + MIN_ROTATION_VALUE;
        }

        private double CalculateValueByRotate(double rotation)
        {
            // Inverse of CalculateRotateByValue: 90 degrees with 0..100 gives (90 - 8) *
            // 100 / 164 = 50.
            return ((rotation - MIN_ROTATION_VALUE) * (_maxValue - _minValue) / _totalRotationValue) + _minValue;
        }
    }
}
