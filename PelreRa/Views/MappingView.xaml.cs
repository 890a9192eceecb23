/*
 * Lets the user pick a power map for the connected device and sends that choice to it. A map id,
 * from a voice keyword or a direct call, is saved in app settings as the last selected map, marks
 * the matching button in the bound MappingViewModel, is written to the device's map-id
 * characteristic when a device is connected, and brings back that map's stored level percentage
 * for the view model to write. The last-selected setting is the shared state: SetDisplayLevelPerc
 * reads it through GetLastMapSelected to choose which per-map key receives a level read from the
 * device.
 */
using PelreRa.Classes;
using PelreRa.Classes.CustomControls;
using PelreRa.Helpers;
using PelreRa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MappingView : ContentView
    {
        /// <summary>
        /// Arrow angles in degrees, one per map, running from Custom at 44.5 down through RacePlus,
        /// Race and Sport to Eco at -45, about 22 degrees apart.
        /// </summary>
        private const double degreeArrowCustom = 44.5;

        private const double degreeArrowRacePlus = 22;

        private const double degreeArrowRace = 0;

        private const double degreeArrowSport = -22.5;

        private const double degreeArrowEco = -45;

        //Variabile di collegamento con la pagina principale
        private Pages.MainPageApp _mainRef;
        

        //Variabili utilizzate per salvare l'attuale altezza e larghezza della schermata, quando questi cambiano viene chiamato OnSizeAllocated
        private double _width;
        private double _height;
        private double _startY;

        //Viewmodel di riferimento
        private MappingViewModel _viewModel;


        /// <summary>
        /// The same view model instance is kept in _viewModel and set as BindingContext, so calls
        /// such as CustomClicked made from code act on the object the XAML bindings read.
        /// </summary>
        public MappingView(Pages.MainPageApp mainRef)
        {
            // Must run before anything touches named elements such as LblLevelPerc, which
            // GetLevelPerc reads.
            InitializeComponent();
            _mainRef = mainRef;
            BindingContext = _viewModel = new MappingViewModel(_mainRef);
        }

        public void ReloadValues()
        {
        }

        /// <summary>
        /// Matching is exact and case-sensitive; an unknown keyword matches no case and nothing
        /// happens. Note that "plus" selects RacePlus, while "race" selects plain Race.
        /// </summary>
        public void FromVocal(string keyword)
        {
            switch(keyword)
            {
                case "custom":
                    ChooseMapById(AppGlobals.MapId.Custom);
                    break;
                case "race":
                    ChooseMapById(AppGlobals.MapId.Race);
                    break;
                case "plus":
                    ChooseMapById(AppGlobals.MapId.RacePlus);
                    break;
                case "sport":
                    ChooseMapById(AppGlobals.MapId.Sport);
                    break;
                case "eco":
                    ChooseMapById(AppGlobals.MapId.Eco);
                    break;
            }
        }

        /// <summary>
        /// Metodo utilizzato per settare il valore sul percentage
        /// </summary>
        private void SetValueLevelPerc()
        {
            // The callback hands the value read to SetDisplayLevelPerc. That method stores it under
            // the last saved mode.
            ControlLogicHelper.ReadValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                AppGlobals.UUID_CHARACTERISTIC_LEVEL_PERC_32,
                4, (x) => SetDisplayLevelPerc(x), null);
        }

        /// <summary>
        /// The main page's indicator is shown with ShowHideAI(true) before the write and hidden
        /// again as soon as WriteMapId and ShowMapping return, since these calls run one after
        /// another on the same thread.
        /// </summary>
        private void ChooseMapById(AppGlobals.MapId mapId)
        {
            _mainRef.ShowHideAI(true);
            WriteMapId(mapId);
            _mainRef.ShowMapping();
            _mainRef.ShowHideAI(false);
        }

        /// <summary>
        /// Richiede al device di scrivere i valori di una mappa
        /// </summary>
        /// <param name="valuePar"></param>
        public void WriteMapId(AppGlobals.MapId valuePar)
        {
            // The selection is saved first, as the map's integer value in text, so any level later
            // stored by SetDisplayLevelPerc is filed under this map through GetLastMapSelected.
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_MAP_SELECTED, ((int)valuePar).ToString());

            // Fallback level of 5, kept when the map has no saved power value or the id matches no
            // case below; GetLevelPerc falls back to the same 5.
            double levelPerc = 5;

            //Clicco il pulsante corrispondente all'icona visualizzata
            switch (valuePar)
            {
                // Each case reads that map's saved power percentage, defaulting to the 5 above,
                // and tells the view model which map button to mark as chosen.
                case AppGlobals.MapId.Custom:
                    levelPerc = AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_CUSTOM, levelPerc);
                    _viewModel.CustomClicked();
                    break;
                case AppGlobals.MapId.RacePlus:
                    levelPerc = AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_RACEPLUS, levelPerc);
                    _viewModel.RacePlusClicked();
                    break;
                case AppGlobals.MapId.Race:
                    levelPerc = AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE, levelPerc);
                    _viewModel.RaceClicked();
                    break;
                case AppGlobals.MapId.Sport:
                    levelPerc = AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_SPORT, levelPerc);
                    _viewModel.SportClicked();
                    break;
                case AppGlobals.MapId.Eco:
                    levelPerc = AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_ECO, levelPerc);
                    _viewModel.EcoClicked();
                    break;
            }

            // The map id is written only while a device is connected; without one the view model
            // is still updated and WriteLevelPerc still runs below. The size argument here is 1,
            // while the level values use 4.
            if (BTDeviceBLEHelper.BTdeviceConnected != null)
            {
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                AppGlobals.UUID_CHARACTERISTIC_MAP_ID_32, 1, (int)valuePar, null, false);
            }

            // The level percentage goes out last, after the map id, through the view model rather
            // than directly from this view.
            _viewModel.WriteLevelPerc(levelPerc);
        }

        /// <summary>
        /// Each level passes through RefactorVariableValues with the main page, is rounded to a
        /// whole number by Math.Round, whose default rounds halves to the even neighbour, and is
        /// cast to int before writing; for example a result of 12.5 is written as 12 and 13.5 as
        /// 14. No callback is passed, so the writes go out one after another without waiting on a
        /// reply.
        /// </summary>
        public void WriteCustomValues(MapValues selectedMapValues)
        {
            // With a turbo, the eight rail levels go to the channel 1 characteristics and the
            // eight turbo levels to the channel 2 ones, sixteen writes in all.
            if(_mainRef.IsTurboPresente)
            {
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_1_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRail1, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_2_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRail2, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_3_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRail3, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_4_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRail4, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_5_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRail5, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_6_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRail6, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_7_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRail7, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_8_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRail8, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_1_CH_2_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelTurbo1, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_2_CH_2_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelTurbo2, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_3_CH_2_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelTurbo3, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_4_CH_2_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelTurbo4, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_5_CH_2_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelTurbo5, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_6_CH_2_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelTurbo6, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_7_CH_2_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelTurbo7, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_8_CH_2_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelTurbo8, _mainRef), 0), null, false);
            }
            else
            {
                // Without a turbo only the five LevelRailOld values are sent, to the first five
                // channel 1 characteristics; levels 6 to 8 and every channel 2 characteristic are
                // left unwritten.
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_1_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRailOld1, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_2_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRailOld2, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_3_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRailOld3, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_4_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRailOld4, _mainRef), 0), null, false);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32,
                    AppGlobals.UUID_CHARACTERISTIC_LEVEL_5_CH_1_32, 4,
                    (int)System.Math.Round(ControlLogicHelper.RefactorVariableValues(selectedMapValues.LevelRailOld5, _mainRef), 0), null, false);
            }
        }

        /// <summary>
        /// Called whenever the layout gives the view a new size, which can happen many times, so
        /// the fields always hold the latest width and height.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // The base call must stay so Xamarin.Forms finishes its own layout handling for this
            // view.
            base.OnSizeAllocated(width, height);

            _width = width;
            _height = height;
        }

        /// <summary>
        /// Changes no display element here: it stores the value under the power key of the last
        /// saved map, falling back to Race when no map has been saved, so the next WriteMapId for
        /// that map restores this value.
        /// </summary>
        public void SetDisplayLevelPerc(int value)
        {
            var currentMap = GetLastMapSelected(AppGlobals.MapId.Race);
            switch (currentMap)
            {
                case AppGlobals.MapId.Custom:
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_CUSTOM, value.ToString());
                    break;
                case AppGlobals.MapId.RacePlus:
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACEPLUS, value.ToString());
                    break;
                case AppGlobals.MapId.Race:
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE, value.ToString());
                    break;
                case AppGlobals.MapId.Sport:
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_SPORT, value.ToString());
                    break;
                case AppGlobals.MapId.Eco:
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_ECO, value.ToString());
                    break;
            }
        }


        /// <summary>
        /// The argument is only a fallback, returned unchanged when the setting is empty or
        /// missing. A stored value is read with int.Parse, so non-numeric text throws
        /// FormatException, and a number with no matching MapId member is still cast and then
        /// matches no switch case in its callers.
        /// </summary>
        public static AppGlobals.MapId GetLastMapSelected(AppGlobals.MapId currentMap)
        {
            string valueLastMapSelected = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_MAP_SELECTED);
            if (!string.IsNullOrEmpty(valueLastMapSelected))
            {
                currentMap = (AppGlobals.MapId)int.Parse(valueLastMapSelected);
            }
            return currentMap;
        }

        /// <summary>
        /// Only Custom is built from settings, reading each missing key as 0; every other map is
        /// taken from the AppGlobals.MapsValues table by its id.
        /// </summary>
        public MapValues GetMapValues(AppGlobals.MapId valuePar)
        {
            MapValues returnValue;
            if (valuePar == AppGlobals.MapId.Custom)
            {
                // The turbo flag decides which fields are filled: with a turbo, rails 1 to 8 and
                // turbo 1 to 8; without, the first five rail keys go into LevelRailOld1 to
                // LevelRailOld5. These are the same fields WriteCustomValues sends in each case,
                // so a value built here can be passed straight to it.
                if (_mainRef.IsTurboPresente)
                {
                    returnValue = new MapValues { LevelRail1 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_1, 0),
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
                        LevelTurbo8 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_8, 0) };
                }
                else
                {
                    returnValue = new MapValues { LevelRailOld1 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_1, 0),
                        LevelRailOld2 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_2, 0),
                        LevelRailOld3 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_3, 0),
                        LevelRailOld4 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_4, 0),
                        LevelRailOld5 = AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_5, 0) };
                }                    
            }
            else
            {
                returnValue = AppGlobals.MapsValues[valuePar];
            }
            return returnValue;
        }

        /// <summary>
        /// Reads the level back from the label text rather than from settings; empty or whitespace
        /// text gives 5, the same default WriteMapId uses. Text that is not a number throws
        /// FormatException, and double.Parse follows the current culture, so "12,5" reads as 12.5
        /// only where a comma is the decimal separator.
        /// </summary>
        public double GetLevelPerc()
        {
            if (!string.IsNullOrWhiteSpace(LblLevelPerc.Text))
            {
                return double.Parse(LblLevelPerc.Text);
            }
            else
            {
                return 5;
            }
        }
    }
}
