/*
 * Shows pressure gauges whose needles are image rotations. SetMainControls picks which gauge and
 * needles are visible from the last connected switchboard setting. The Set*Pressure methods then
 * turn percentage values into needle angles through CalculateRotate, using the view model's theme
 * configuration. The setters read the turbo and chip flags from the MainPageApp passed to the
 * constructor.
 */
using PelreRa.Pages;
using PelreRa.ViewModels;
using PelreRa.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelreRa.Classes;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentView
    {

		HomeViewModel _viewModel;
		MainPageApp _mainRef;

		/// <summary>
		/// Creates the view without a view model or main page reference, yet SetMainControls and
		/// the pressure setters read both.
		/// </summary>
		public HomeView()
        {
            InitializeComponent();
        }

		public HomeView(MainPageApp mainRef)
		{
			InitializeComponent();
			// The view model is both the binding source and the holder of ThemeConf, which
			// CalculateRotate reads.
			BindingContext = _viewModel = new HomeViewModel();
			_mainRef = mainRef;
		}

		public void ReloadValues() {
            
        }

        public void SetMainControls()
        {
            // A matching device shows the turbo gauge and three needles; any other stored value,
            // including an unset one, shows the rail-increase gauge with its single needle.
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED) == AppGlobals.DEVICE_NORRIVAN_APP2)
            {
                _viewModel.CurrentViewName = this.GetType().Name;
                _viewModel.ChangeLevelChip(true);

                GaugeRailIncrease.IsVisible = false;
                GaugeTurbo.IsVisible = true;

                ArrowPressureIncRailOnly.IsVisible = false;
                ArrowPressureIncRail.IsVisible = true;
                ArrowPressureTurbo.IsVisible = true;
                ArrowPressureIncTurbo.IsVisible = true;

            }
            else
            {
                _viewModel.CurrentViewName = this.GetType().Name;
                _viewModel.ChangeLevelChip(false);

                GaugeTurbo.IsVisible = false;
                GaugeRailIncrease.IsVisible = true;

                ArrowPressureIncRailOnly.IsVisible = true;
                ArrowPressureIncRail.IsVisible = false;
                ArrowPressureTurbo.IsVisible = false;
                ArrowPressureIncTurbo.IsVisible = false;

            }

            // In demo mode the main page drives the needles with random values rather than live
            // readings.
            if (_mainRef.demoMode)
			{
                _mainRef.MoveArrowWithRandomValues();
			}

		}


		public void SetRailPressure(double value) {
			try
			{
                // Exceptions are swallowed, so a failed update leaves the needle at its previous
                // angle.
                this.ArrowPressureRail.Rotation= CalculateRotate(value);

            }
            catch (Exception)
			{
			}
		}

        public void SetTurboPressure(double value)
        {
            try
            {

				// Without a turbo the value is ignored and the needle keeps its angle.
				if (_mainRef.IsTurboPresente)
				{
                    this.ArrowPressureTurbo.Rotation = CalculateRotate(value);
				}
			}
			catch (Exception)
            {
            }
        }

		public void SetRailPressureInc(double value)
		{
			try
			{
				// With the chip off, the increase needle goes to CalculateRotate(0), which is
				// ArrowPressureMin. IsTurboPresente chooses which needle moves.
				if (_mainRef.chipOnOff)
				{
                    if (_mainRef.IsTurboPresente)
                    {
                        this.ArrowPressureIncRail.Rotation = CalculateRotate(value);
                    }
                    else
                    {
                        this.ArrowPressureIncRailOnly.Rotation = CalculateRotate(value);
                    }
					

				}
				else
				{
                    if (_mainRef.IsTurboPresente)
                    {
                        this.ArrowPressureIncRail.Rotation = CalculateRotate(0);
                    }
                    else
                    {
                        this.ArrowPressureIncRailOnly.Rotation = CalculateRotate(0);
                    }
                }
			}
			catch (Exception)
			{
			}
		}

        public void SetTurboPressureInc(double value)
        {
            try
            {
                if (_mainRef.chipOnOff)
                {
                    if (_mainRef.IsTurboPresente)
                    {
                        this.ArrowPressureIncTurbo.Rotation = CalculateRotate(value);
                    }
                }
                else
                {
                    if (_mainRef.IsTurboPresente)
                    {
                        this.ArrowPressureIncTurbo.Rotation = CalculateRotate(0);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the upper bound is clamped, so a negative percent gives an angle below
        /// ArrowPressureMin. For example, with TotalRotation 270 and ArrowPressureMin -135, 50
        /// gives 0 and 150 is capped to 135.
        /// </summary>
        private double CalculateRotate(double percent)
        {
            if(percent > 100)
			{
                percent = 100;
			}
            return (percent * _viewModel.ThemeConf.TotalRotation / 100) + _viewModel.ThemeConf.ArrowPressureMin;
        }

    }
}
