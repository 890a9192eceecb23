/*
 * Lets the user set a power value for each level of a rail curve and a turbo curve, saves each
 * change to app settings, and draws the curves as SkiaSharp line charts. The constructor loads
 * every stored power value into one MapValues object. The paint handlers read that object, and
 * WriteRailValues and WriteTurboValues change it. The level and power labels also hold the working
 * state: every button handler parses the label text back to an int, changes it within bounds,
 * saves the setting, rewrites the label and then refreshes the dependent display. Rail values come
 * in two sets, five points for the rail-only chart and eight for the chart shown with turbo, and
 * _mainRef.IsTurboPresente picks which set an edit changes.
 */
using PelreRa.Classes;
using PelreRa.Helpers;
using PelreRa.Pages;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigCustomView : ContentView
    {

        /// <summary>
        /// In-memory copy of the stored power values that the three charts draw from. It stays null
        /// until ValuesFromAppSettings runs, and the paint handlers draw nothing while it is null.
        /// </summary>
        MapValues _mapValuesSelected;
        /// <summary>
        /// Owning page. It supplies the upper level bound (MaxNumeroLivelli) and the
        /// IsTurboPresente flag, which decides which rail fields and which rail chart an edit
        /// affects.
        /// </summary>
        MainPageApp _mainRef;

        public ConfigCustomView(MainPageApp mainRef)
        {
            InitializeComponent();
            _mainRef = mainRef;

            // Levels are read as doubles with a default of 1 and shown through ToString. The
            // button handlers later read them back with int.Parse from the label text, so a stored
            // 1 is shown as "01" and parsed back as 1.
            var rpmRail = AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_LABEL_RAIL_VALUE, 1d);
            var rpmTurbo = AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_LABEL_TURBO_VALUE, 1d);

            // Runs before the level labels are set, so the map is already populated when the power
            // display and the charts are first refreshed.
            ValuesFromAppSettings();

            SetDisplayValue(LabelRPMRail, rpmRail.ToString());
            SetDisplayValue(LabelRPMTurbo, rpmTurbo.ToString());

            setDisplayPowerByLevel(rpmRail, true);
            setDisplayPowerByLevel(rpmTurbo, false);


            WriteValuesCustom();
        }

        /// <summary>
        /// Reads every power setting with a default of 0 for any key that has no stored value.
        /// LevelRailOld1..5 and LevelRail1..5 are read from the same five keys, so both rail sets
        /// start out equal. They can differ only after WriteRailValues edits one set during this
        /// view's lifetime.
        /// </summary>
        private void ValuesFromAppSettings() 
        {
            _mapValuesSelected = new MapValues()
            {
                LevelRailOld1 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_1, 0),
                LevelRailOld2 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_2, 0),
                LevelRailOld3 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_3, 0),
                LevelRailOld4 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_4, 0),
                LevelRailOld5 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_5, 0),
                LevelRail1 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_1, 0),
                LevelRail2 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_2, 0),
                LevelRail3 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_3, 0),
                LevelRail4 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_4, 0),
                LevelRail5 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_5, 0),
                LevelRail6 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_6, 0),
                LevelRail7 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_7, 0),
                LevelRail8 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_8, 0),
                LevelTurbo1 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_1, 0),
                LevelTurbo2 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_2, 0),
                LevelTurbo3 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_3, 0),
                LevelTurbo4 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_4, 0),
                LevelTurbo5 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_5, 0),
                LevelTurbo6 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_6, 0),
                LevelTurbo7 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_7, 0),
                LevelTurbo8 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_8, 0),
            };
        }

        /// <summary>
        /// When the last connected switchboard matches the DEVICE_NORRIVAN_APP2 constant, only the
        /// turbo button is made visible and both chart grids keep their current visibility. Any
        /// other value hides the turbo controls and the combined rail/turbo grid and shows the
        /// rail-only grid instead.
        /// </summary>
        public void SetMainControls()
        {
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED) == AppGlobals.DEVICE_NORRIVAN_APP2)
            {
                gridButtonTurbo.IsVisible = true;
            }
            else

            {
                gridButtonTurbo.IsVisible = false;
                gridCanvasRailTurbo.IsVisible = false;
                gridCanvasRailOnly.IsVisible = true;
            }
        }


        /// <summary>
        /// Lowers the rail level by one, stopping at AppGlobals.MIN_LEVEL. The new level is saved
        /// first, then shown, then passed on so the power label for that level can be refreshed. A
        /// press at the minimum changes nothing.
        /// </summary>
        public void BtnMinusLevelRail(object sender, EventArgs e)
        {
            int rpm = int.Parse(LabelRPMRail.Text);
            if (rpm > AppGlobals.MIN_LEVEL)
            {
                rpm--;
                WriteAppSettingValue(AppSettingsHelper.KEY_LABEL_RAIL_VALUE, rpm.ToString());
                SetDisplayValue(LabelRPMRail, rpm.ToString());
                setDisplayPowerByLevel(rpm, true);
            }
        }

        /// <summary>
        /// Raises the rail level by one up to _mainRef.MaxNumeroLivelli. For example, with a
        /// maximum of 8, a label reading "08" makes the press do nothing.
        /// </summary>
        public void BtnPlusLevelRail(object sender, EventArgs e)
        {
            int rpm = int.Parse(LabelRPMRail.Text);
            if (rpm < _mainRef.MaxNumeroLivelli)
            {
                rpm++;
                WriteAppSettingValue(AppSettingsHelper.KEY_LABEL_RAIL_VALUE, rpm.ToString());
                SetDisplayValue(LabelRPMRail, rpm.ToString());
                setDisplayPowerByLevel(rpm, true);
            }
        }

        /// <summary>
        /// The same as BtnMinusLevelRail but for the turbo level label and setting. The false flag
        /// routes the power refresh to the turbo side.
        /// </summary>
        public void BtnMinusLevelTurbo(object sender, EventArgs e)
        {
            int rpm = int.Parse(LabelRPMTurbo.Text);
            if (rpm > AppGlobals.MIN_LEVEL)
            {
                rpm--;
                WriteAppSettingValue(AppSettingsHelper.KEY_LABEL_TURBO_VALUE, rpm.ToString());
                SetDisplayValue(LabelRPMTurbo, rpm.ToString());
                setDisplayPowerByLevel(rpm, false);
            }
        }

        /// <summary>
        /// Raises the turbo level up to the same MaxNumeroLivelli bound that the rail side uses.
        /// </summary>
        public void BtnPlusLevelTurbo(object sender, EventArgs e)
        {
            int rpm = int.Parse(LabelRPMTurbo.Text);
            if (rpm < _mainRef.MaxNumeroLivelli)
            {
                rpm++;
                WriteAppSettingValue(AppSettingsHelper.KEY_LABEL_TURBO_VALUE, rpm.ToString());
                SetDisplayValue(LabelRPMTurbo, rpm.ToString());
                setDisplayPowerByLevel(rpm, false);
            }
        }

        /// <summary>
        /// Works on the power for the currently shown rail level. The level label is parsed only to
        /// pick which per-level setting and map field to change.
        /// </summary>
        public void BtnMinusPowerRail(object sender, EventArgs e)
        {
            int rpm = int.Parse(LabelRPMRail.Text);
            int power = int.Parse(LabelPowerRail.Text);
            // Power is kept in 0..9, the same range as maxPower used by the charts. A press at
            // either end does nothing.
            if (power > AppGlobals.MIN_POWER)
            {
                power--;
                SetDisplayValue(LabelPowerRail, power.ToString());
                // The key is built from the level number, so level 3 saves under
                // "key_power_rail_value_3". WriteRailValues then updates the matching map field
                // and invalidates the chart, which redraws it with the new point.
                WriteAppSettingValue("key_power_rail_value_" + rpm, power.ToString());
                WriteRailValues(rpm, power);
                WriteValuesCustom();
            }

        }

        /// <summary>
        /// Mirror of BtnMinusPowerRail. It raises the power by one up to AppGlobals.MAX_POWER, then
        /// saves it, updates the map and redraws.
        /// </summary>
        public void BtnPlusPowerRail(object sender, EventArgs e)
        {
            int rpm = int.Parse(LabelRPMRail.Text);
            int power = int.Parse(LabelPowerRail.Text);
            if (power < AppGlobals.MAX_POWER)
            {
                power++;
                SetDisplayValue(LabelPowerRail, power.ToString());
                WriteAppSettingValue("key_power_rail_value_" + rpm, power.ToString());
                WriteRailValues(rpm, power);
                WriteValuesCustom();
            }
        }

        /// <summary>
        /// Lowers the turbo power for the shown turbo level. It saves under
        /// "key_power_turbo_value_" plus the level and updates only the LevelTurbo field for that
        /// level.
        /// </summary>
        public void BtnMinusPowerTurbo(object sender, EventArgs e)
        {
            int rpm = int.Parse(LabelRPMTurbo.Text);
            int power = int.Parse(LabelPowerTurbo.Text);
            if (power > AppGlobals.MIN_POWER)
            {
                power--;
                SetDisplayValue(LabelPowerTurbo, power.ToString());
                WriteAppSettingValue("key_power_turbo_value_" + rpm, power.ToString());
                WriteTurboValues(rpm, power);
                WriteValuesCustom();
            }
        }

        /// <summary>
        /// Raises the turbo power up to AppGlobals.MAX_POWER. The order of display, save, map
        /// update and redraw is the same as on the rail side.
        /// </summary>
        public void BtnPlusPowerTurbo(object sender, EventArgs e)
        {
            int rpm = int.Parse(LabelRPMTurbo.Text);
            int power = int.Parse(LabelPowerTurbo.Text);
            if (power < AppGlobals.MAX_POWER)
            {
                power++;
                SetDisplayValue(LabelPowerTurbo, power.ToString());
                WriteAppSettingValue("key_power_turbo_value_" + rpm, power.ToString());
                WriteTurboValues(rpm, power);
                WriteValuesCustom();
            }
        }




        /// <summary>
        /// Pads to at least two digits with leading zeros, so "7" becomes "07" and "10" stays as it
        /// is. The parsing in the button handlers reads the padded text correctly.
        /// </summary>
        private async void SetDisplayValue(Xamarin.Forms.Label label, string value)
        {
            label.Text = value.PadLeft(2, '0');
        }

        /// <summary>
        /// Every value is saved as a string, including the power values that ValuesFromAppSettings
        /// later reads back through GetIntSetting.
        /// </summary>
        private async void WriteAppSettingValue(string key, string value)
        {
            AppSettingsHelper.SetStringSetting(key, value);
        }







        /// <summary>
        /// Draws the five-point rail curve from the LevelRailOld fields. The points sit at the left
        /// edge (x = 17) and at a quarter, half, three quarters and all of the width.
        /// </summary>
        private void CanvasViewRailOnly_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (_mapValuesSelected != null)
            {
                var info = e.Info;
                var canvas = e.Surface.Canvas;
                int maxPower = AppGlobals.MAX_POWER;
                canvas.Clear();
                var path = new SKPath();
                // The y value is inverted so that higher power draws higher: power 0 gives y =
                // info.Height (the bottom), and power equal to maxPower gives y = 0 (the top).
                path.MoveTo(7+10, (maxPower - (float)_mapValuesSelected.LevelRailOld1) / maxPower * info.Height);                
                path.LineTo(0.25f * info.Width, (maxPower - (float)_mapValuesSelected.LevelRailOld2) / maxPower * info.Height);                
                path.LineTo(0.50f * info.Width, (maxPower - (float)_mapValuesSelected.LevelRailOld3) / maxPower * info.Height);                
                path.LineTo(0.75f * info.Width, (maxPower - (float)_mapValuesSelected.LevelRailOld4) / maxPower * info.Height);                
                path.LineTo(1f * info.Width, (maxPower - (float)_mapValuesSelected.LevelRailOld5) / maxPower * info.Height);                
                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = new SKColor(186, 3, 0, 255),
                    StrokeWidth = 6,
                };
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Draws the eight-point rail curve from LevelRail1..8. The points are spaced at k/7 of the
        /// width, for k from 0 to 7, and every point is shifted 8 pixels right.
        /// </summary>
        private void CanvasViewRail_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (_mapValuesSelected != null)
            {
                var info = e.Info;
                var canvas = e.Surface.Canvas;
                int maxPower = AppGlobals.MAX_POWER;
                canvas.Clear();
                var path = new SKPath();

                int offsetX = 8;
                int offsetY = 2;
                // The vertical range is the canvas height minus 46, starting 2 pixels down. With a
                // 346-pixel canvas, power 0 lands at y = 302 and maxPower lands at y = 2.
                int height = info.Height - 46;

                path.MoveTo(offsetX, (maxPower - (float)_mapValuesSelected.LevelRail1) / maxPower * height + offsetY);
                path.LineTo(0.14285715f * info.Width + offsetX, (maxPower - (float)_mapValuesSelected.LevelRail2) / maxPower * height + offsetY);
                path.LineTo(0.2857143f * info.Width + offsetX, (maxPower - (float)_mapValuesSelected.LevelRail3) / maxPower * height + offsetY);
                path.LineTo(0.42857146f * info.Width + offsetX, (maxPower - (float)_mapValuesSelected.LevelRail4) / maxPower * height + offsetY);
                path.LineTo(0.5714286f * info.Width + offsetX, (maxPower - (float)_mapValuesSelected.LevelRail5) / maxPower * height + offsetY);
                path.LineTo(0.71428573f * info.Width + offsetX, (maxPower - (float)_mapValuesSelected.LevelRail6) / maxPower * height + offsetY);
                path.LineTo(0.8571429f * info.Width + offsetX, (maxPower - (float)_mapValuesSelected.LevelRail7) / maxPower * height + offsetY);
                path.LineTo(1f * info.Width + offsetX, (maxPower - (float)_mapValuesSelected.LevelRail8) / maxPower * height + offsetY);

                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = new SKColor(186, 3, 0, 255),
                    StrokeWidth = 6,
                };
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Draws the eight-point turbo curve from LevelTurbo1..8 with the same k/7 spacing as the
        /// rail chart. The first point is fixed at x = 30 and no horizontal offset is added.
        /// </summary>
        private void CanvasViewTurbo_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (_mapValuesSelected != null)
            {
                var info = e.Info;
                var canvas = e.Surface.Canvas;
                int maxPower = AppGlobals.MAX_POWER;
                canvas.Clear();
                var path = new SKPath();

                float offsetY = 20;
                // The vertical range is the height minus 55, starting 20 pixels down. With a
                // 255-pixel canvas, power 0 lands at y = 220 and maxPower lands at y = 20.
                float height = info.Height - 55;

                path.MoveTo(30, (maxPower - (float)_mapValuesSelected.LevelTurbo1) / maxPower * height + offsetY);
                path.LineTo(0.14285715f * info.Width, (maxPower - (float)_mapValuesSelected.LevelTurbo2) / maxPower * height + offsetY);
                path.LineTo(0.2857143f * info.Width, (maxPower - (float)_mapValuesSelected.LevelTurbo3) / maxPower * height + offsetY);
                path.LineTo(0.42857146f * info.Width, (maxPower - (float)_mapValuesSelected.LevelTurbo4) / maxPower * height + offsetY);
                path.LineTo(0.5714286f * info.Width, (maxPower - (float)_mapValuesSelected.LevelTurbo5) / maxPower * height + offsetY);
                path.LineTo(0.71428573f * info.Width, (maxPower - (float)_mapValuesSelected.LevelTurbo6) / maxPower * height + offsetY);
                path.LineTo(0.8571429f * info.Width, (maxPower - (float)_mapValuesSelected.LevelTurbo7) / maxPower * height + offsetY);
                path.LineTo(1f * info.Width, (maxPower - (float)_mapValuesSelected.LevelTurbo8) / maxPower * height + offsetY);

                // SKColor.Empty serves as the "no match yet" marker. If the active theme name
                // appears among the '|'-separated LIGHT_SKINS codes, the line becomes green;
                // otherwise it falls back to yellow.
                var colorUsed = SKColor.Empty;
                var lightSkinCodes = AppGlobals.LIGHT_SKINS.Split('|');
                foreach (var skinCode in lightSkinCodes)
                {
                    // The demo flag is read again for every skin code. When it is "1", the demo
                    // theme name is compared instead of the regular theme name.
                    if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                    {
                        if (skinCode == AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME))
                        {
                            colorUsed = new SKColor(0, 130, 55);
                        }
                    }
                    else
                    {
                        if (skinCode == AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME))
                        {
                            colorUsed = new SKColor(0, 130, 55);
                        }
                    }
                }
                if (colorUsed == SKColor.Empty)
                    colorUsed = new SKColor(255, 237, 0);


                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = colorUsed,
                    StrokeWidth = 6,
                };

                canvas.DrawPath(path, paint);
            }
        }


        /// <summary>
        /// Stores one rail power value in the map and repaints the chart that shows it. With turbo
        /// present, levels 1–5 go to LevelRail1..5. Without it, they go to LevelRailOld1..5, the
        /// fields used by the rail-only chart.
        /// </summary>
        public void WriteRailValues(int charateristicLevel, int valuePower)
        {
            switch (charateristicLevel)
            {
                case 1:
                    if (_mainRef.IsTurboPresente)
                        _mapValuesSelected.LevelRail1 = valuePower;
                    else
                        _mapValuesSelected.LevelRailOld1 = valuePower;
                    break;
                case 2:
                    if (_mainRef.IsTurboPresente)
                        _mapValuesSelected.LevelRail2 = valuePower;
                    else
                        _mapValuesSelected.LevelRailOld2 = valuePower;
                    break;
                case 3:
                    if (_mainRef.IsTurboPresente)
                        _mapValuesSelected.LevelRail3 = valuePower;
                    else
                        _mapValuesSelected.LevelRailOld3 = valuePower;
                    break;
                case 4:
                    if (_mainRef.IsTurboPresente)
                        _mapValuesSelected.LevelRail4 = valuePower;
                    else
                        _mapValuesSelected.LevelRailOld4 = valuePower;
                    break;
                case 5:
                    if (_mainRef.IsTurboPresente)
                        _mapValuesSelected.LevelRail5 = valuePower;
                    else
                        _mapValuesSelected.LevelRailOld5 = valuePower;
                    break;
                // Levels 6–8 exist only in the eight-point set, so they always write
                // LevelRail6..8, whatever IsTurboPresente says.
                case 6:
                    _mapValuesSelected.LevelRail6 = valuePower;
                    break;
                case 7:
                    _mapValuesSelected.LevelRail7 = valuePower;
                    break;
                case 8:
                    _mapValuesSelected.LevelRail8 = valuePower;
                    break;
            }

            // The chart is chosen with the same flag as the field set, so the chart that redraws
            // is the one whose fields just changed. A level outside 1–8 changes no field but still
            // causes a repaint.
            if (_mainRef.IsTurboPresente)
                CanvasChartViewRail.InvalidateSurface();
            else
                CanvasChartViewRailOnly.InvalidateSurface();
        }

        /// <summary>
        /// Stores one turbo power value for levels 1–8 and ignores any other level. In both cases
        /// it invalidates the turbo chart, which redraws it from the map.
        /// </summary>
        public void WriteTurboValues(int charateristicLevel, int valuePower)
        {
            switch (charateristicLevel)
            {
                case 1:
                    _mapValuesSelected.LevelTurbo1 = valuePower;
                    break;
                case 2:
                    _mapValuesSelected.LevelTurbo2 = valuePower;
                    break;
                case 3:
                    _mapValuesSelected.LevelTurbo3 = valuePower;
                    break;
                case 4:
                    _mapValuesSelected.LevelTurbo4 = valuePower;
                    break;
                case 5:
                    _mapValuesSelected.LevelTurbo5 = valuePower;
                    break;
                case 6:
                    _mapValuesSelected.LevelTurbo6 = valuePower;
                    break;
                case 7:
                    _mapValuesSelected.LevelTurbo7 = valuePower;
                    break;
                case 8:
                    _mapValuesSelected.LevelTurbo8 = valuePower;
                    break;
            }
            CanvasChartViewTurbo.InvalidateSurface();
        }
    }
}
