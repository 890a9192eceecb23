/*
 * Sends the level values of the last selected map to the connected Bluetooth device, and keeps the
 * rail and turbo charts and power labels of this view in step with a chosen map. WriteValuesCustom
 * gets its MapValues from _mainRef and writes each level to its own characteristic under
 * UUID_SERVICE_BASE_32. RefreshGraphAndDisplay stores the map in _mapValuesSelected, redraws the
 * canvases and then calls setDisplayPowerByLevel, which reads that field, so the store has to come
 * first. The rail and turbo buttons move the red border highlight and show only the range and
 * power elements of the chosen side.
 */
using System;
using PelreRa.Classes;
using PelreRa.Helpers;
using PelreRa.Pages;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelreRa.Views
{
    public partial class ConfigCustomView : ContentView
    {
        private void WriteValuesCustom()
        {
            // MappingView is asked for the last selected map, with MapId.Race passed as the
            // argument, and its values come from _mainRef.
            AppGlobals.MapId mapId = MappingView.GetLastMapSelected(AppGlobals.MapId.Race);
            MapValues mapValues = _mainRef.GetMapValues(mapId);

            // The map lookup above runs even when no device is connected, but nothing is written
            // in that case.
            if (PelreRa.Helpers.BTDeviceBLEHelper.BTdeviceConnected != null)
            {
                // Which block runs depends only on IsTurboPresente: with turbo, sixteen values are
                // written, and without it only five.
                if (_mainRef.IsTurboPresente == true)
                {
                    // Each value goes through RefactorVariableValues and is then rounded to whole
                    // units by Math.Round(x, 0), which rounds midpoints to even. For example 37.5
                    // becomes 38 and 36.5 becomes 36, before the cast to int.
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_1_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail1, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_2_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail2, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_3_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail3, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_4_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail4, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_5_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail5, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_6_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail6, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_7_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail7, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_8_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail8, _mainRef), 0));

                    // Turbo levels 1 to 8 go to the CH_2 characteristics, while rail levels 1 to 8
                    // above go to CH_1.
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_1_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo1, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_2_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo2, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_3_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo3, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_4_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo4, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_5_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo5, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_6_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo6, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_7_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo7, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_8_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo8, _mainRef), 0));
                }
                else
                {
                    // Without turbo, the five LevelRailOld values go to CH_1 levels 1 to 5, and
                    // levels 6 to 8 and all CH_2 characteristics are not written.
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_1_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld1, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_2_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld2, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_3_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld3, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_4_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld4, _mainRef), 0));
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_5_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld5, _mainRef), 0));
                }
            }
        }

        /// <summary>
        /// Must be called with the map to show, because setDisplayPowerByLevel reads only
        /// _mapValuesSelected and not its own argument.
        /// </summary>
        public void RefreshGraphAndDisplay(MapValues values)
        {
            _mapValuesSelected = values;
            // Only one of the two rail canvases is invalidated, picked by turbo presence, while
            // the turbo canvas is always invalidated. Their paint handlers then redraw from the
            // stored map.
            SKCanvasView canvasToRefresh = _mainRef.IsTurboPresente ? CanvasChartViewRail : CanvasChartViewRailOnly;
            canvasToRefresh.InvalidateSurface();
            CanvasChartViewTurbo.InvalidateSurface();

            // Both levels fall back to 0 when the setting is missing. Level 0 matches no case in
            // setDisplayPowerByLevel, so the label then shows "0".
            double valLevelRail = AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_LABEL_RAIL_VALUE, 0);
            double valLevelTurbo = AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_LABEL_TURBO_VALUE, 0);

            // The same stored level index is used for both labels, one call for the rail side and
            // one for the turbo side.
            setDisplayPowerByLevel(valLevelRail, true);
            setDisplayPowerByLevel(valLevelTurbo, false);
        }

        /// <summary>
        /// When no map has been stored yet, nothing happens and the power label keeps whatever text
        /// it had before.
        /// </summary>
        private void setDisplayPowerByLevel(double valLevel, bool isRail)
        {
            if (_mapValuesSelected != null)
            {
                double powerLevel = 0;
                // The double is compared to integer constants, so only whole values from 1 to 8
                // pick a field. A value such as 2.5 or 9 leaves powerLevel at 0.
                switch (valLevel)
                {
                    case 1:
                        // For levels 1 to 5 without turbo, the LevelRailOld value is used whether
                        // isRail is true or false, so the turbo label shows the same number as the
                        // rail label.
                        if (_mainRef.IsTurboPresente == true)
                            powerLevel = isRail ? _mapValuesSelected.LevelRail1 : _mapValuesSelected.LevelTurbo1;
                        else
                            powerLevel = _mapValuesSelected.LevelRailOld1;
                        break;
                    case 2:
                        if (_mainRef.IsTurboPresente == true)
                            powerLevel = isRail ? _mapValuesSelected.LevelRail2 : _mapValuesSelected.LevelTurbo2;
                        else
                            powerLevel = _mapValuesSelected.LevelRailOld2;
                        break;
                    case 3:
                        if (_mainRef.IsTurboPresente == true)
                            powerLevel = isRail ? _mapValuesSelected.LevelRail3 : _mapValuesSelected.LevelTurbo3;
                        else
                            powerLevel = _mapValuesSelected.LevelRailOld3;
                        break;
                    case 4:
                        if (_mainRef.IsTurboPresente == true)
                            powerLevel = isRail ? _mapValuesSelected.LevelRail4 : _mapValuesSelected.LevelTurbo4;
                        else
                            powerLevel = _mapValuesSelected.LevelRailOld4;
                        break;
                    case 5:
                        if (_mainRef.IsTurboPresente == true)
                            powerLevel = isRail ? _mapValuesSelected.LevelRail5 : _mapValuesSelected.LevelTurbo5;
                        else
                            powerLevel = _mapValuesSelected.LevelRailOld5;
                        break;
                    // Levels 6 to 8 do not check IsTurboPresente and always read the LevelRail or
                    // LevelTurbo fields.
                    case 6:
                        powerLevel = isRail ? _mapValuesSelected.LevelRail6 : _mapValuesSelected.LevelTurbo6;
                        break;
                    case 7:
                        powerLevel = isRail ? _mapValuesSelected.LevelRail7 : _mapValuesSelected.LevelTurbo7;
                        break;
                    case 8:
                        powerLevel = isRail ? _mapValuesSelected.LevelRail8 : _mapValuesSelected.LevelTurbo8;
                        break;
                }

                // powerLevel is shown as ToString() of the double, so 40 shows as "40" and 40.5 as
                // "40.5", using the current culture's decimal separator.
                if (isRail)
                    SetDisplayValue(LabelPowerRail, powerLevel.ToString());
                else
                    SetDisplayValue(LabelPowerTurbo, powerLevel.ToString());
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Tapping hands control to the main reference to show the mapping view.
            _mainRef.ShowMapping();
        }

        /// <summary>
        /// Selects the rail side: its button gets the RedMainColor border, the turbo button's
        /// border is cleared, and rail elements are shown while turbo elements are hidden.
        /// </summary>
        public void RailBtn_Clicked(object sender, EventArgs e)
        {
            // norrivan2Config is false only when the last connected switchboard was stored as
            // "norrivan_app". In every other case, including when nothing is stored, it stays true.
            bool norrivan2Config = true;
            ButtonRailImage.BorderColor = (Color)Application.Current.Resources["RedMainColor"];
            ButtonTurboImage.BorderColor = Color.Transparent;

            // The stored name of the last connected switchboard is compared exactly with
            // DEVICE_NORRIVAN_APP.
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED) == AppGlobals.DEVICE_NORRIVAN_APP)
                norrivan2Config = false;

            // Rail is made visible before turbo is hidden, so both groups are never left hidden
            // after the click.
            SetVisibilityRailOnClick(true, norrivan2Config);
            SetVisibilityTurboOnClick(false);
        }

        /// <summary>
        /// Selects the turbo side. It does the same steps as RailBtn_Clicked with the highlight and
        /// visibility reversed.
        /// </summary>
        public void TurboBtn_Clicked(object sender, EventArgs e)
        {
            bool norrivan2Config = true;
            ButtonRailImage.BorderColor = Color.Transparent;
            ButtonTurboImage.BorderColor = (Color)Application.Current.Resources["RedMainColor"];

            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED) == AppGlobals.DEVICE_NORRIVAN_APP)
                norrivan2Config = false;

            // The rail group is hidden here, and the norrivan flag is still passed in.
            SetVisibilityRailOnClick(false, norrivan2Config);
            SetVisibilityTurboOnClick(true);
        }

        /// <summary>
        /// Shows or hides the rail range label and grid and the rail power label and grid together,
        /// so the four always share one visibility.
        /// </summary>
        private void SetVisibilityRailOnClick(bool enable, bool norrivan2)
        {
            labelRangeRail.IsVisible = enable;
            gridRangeRail.IsVisible = enable;
            labelPowerRail.IsVisible = enable;
            gridPowerRail.IsVisible = enable;
        }

        /// <summary>
        /// Shows or hides the turbo range and power labels and grids as one group, matching the
        /// rail method.
        /// </summary>
        private void SetVisibilityTurboOnClick(bool enable)
        {
            labelRangeTurbo.IsVisible = enable;
            gridRangeTurbo.IsVisible = enable;
            labelPowerTurbo.IsVisible = enable;
            gridPowerTurbo.IsVisible = enable;
        }
    }
}
