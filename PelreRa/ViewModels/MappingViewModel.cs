/*
 * Lets the user pick one of five drive maps and set a power level from 0 to 10 for the selected
 * map. Both values are kept in app settings and sent over BLE when a device is connected. The
 * selection itself lives in CurrentMap, which holds one of ThemeConf's icon instances, and
 * GetMapByCurrentSelected recovers the map id by comparing against those instances. The map
 * buttons call GetCurrentMap, which saves the choice, reloads that map's stored level and pushes
 * both values out, ending in WriteLevelPerc. Every icon comes from ThemeConf, so LoadTheme has to
 * run before any map is shown.
 */
using PelreRa.Classes;
using PelreRa.Classes.Themes;
using PelreRa.Helpers;
using PelreRa.Pages;
using Newtonsoft.Json;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using static PelreRa.Classes.AppGlobals;

namespace PelreRa.ViewModels
{
    public class MappingViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the icon instance of the selected map and doubles as the selection state, so it
        /// must always be assigned straight from ThemeConf for the reference comparisons in
        /// GetMapByCurrentSelected and CustomClicked to match.
        /// </summary>
        private Xamarin.Forms.ImageSource _currentMap;
        public Xamarin.Forms.ImageSource CurrentMap
        {
            get { return _currentMap; }
            set { SetProperty(ref _currentMap, value); }
        }
        private Xamarin.Forms.ImageSource buttonMinus;
        public Xamarin.Forms.ImageSource ButtonMinus
        {
            get { return buttonMinus; }
            set { SetProperty(ref buttonMinus, value); }
        }
        private Xamarin.Forms.ImageSource buttonPlus;
        public Xamarin.Forms.ImageSource ButtonPlus
        {
            get { return buttonPlus; }
            set { SetProperty(ref buttonPlus, value); }
        }
        private MappingViewThemeConf _themeConf;
        public MappingViewThemeConf ThemeConf
        {
            get { return _themeConf; }
            set { SetProperty(ref _themeConf, value); }
        }

        /// <summary>
        /// Power level of the selected map; the plus and minus buttons keep it within 0 to 10.
        /// </summary>
        private int powerIncrease;
        public int PowerIncrease { get => powerIncrease;
            set
            {
                if (value == powerIncrease) return;
                powerIncrease = value;
                
                OnPropertyChanged(); }
        }

        /// <summary>
        /// Two-digit display text of PowerIncrease, e.g. 7 becomes "07" and 10 stays "10"; the
        /// PowerIncrease setter does not touch it, so every caller sets it after changing the
        /// level.
        /// </summary>
        private string powerIncreaseToView = "00";
        public string PowerIncreaseToView { get => powerIncreaseToView;
            set
            {
                if (value == powerIncreaseToView) return;
                powerIncreaseToView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Main page, used to open the custom-map configuration and to refresh its shown values
        /// after each level write.
        /// </summary>
        private MainPageApp _mainref;
        
        public ICommand MinusClickedCommand { get; }
        public ICommand PlusClickedCommand { get; }
        public ICommand CustomClickedCommand { get; }
        public ICommand RacePlusClickedCommand { get; }
        public ICommand RaceClikcedCommand { get; }
        public ICommand SportClickedCommand { get; }
        public ICommand EcoClickedCommand { get; }

        public MappingViewModel(MainPageApp mainRef)
        {
            // Assigned before LoadTheme because LoadTheme ends in GetCurrentMap, which reaches
            // WriteLevelPerc and calls back into the main page.
            _mainref = mainRef;
            LoadTheme();

            MinusClickedCommand = new Command(() =>
            {
                MinusClicked();
            });
            PlusClickedCommand = new Command(() =>
            {
                PlusClicked();
            });
            CustomClickedCommand = new Command(() =>
            {
                CustomClicked();
            });
            RacePlusClickedCommand = new Command(() =>
            {
                RacePlusClicked();
            });
            RaceClikcedCommand = new Command(() =>
            {
                RaceClicked();
            });
            SportClickedCommand = new Command(() =>
            {
                SportClicked();
            });
            EcoClickedCommand = new Command(() =>
            {
                EcoClicked();
            });

            

            // Re-applies the last saved map without saving it again or writing to the device; any
            // failure here, such as a non-numeric saved map id, is only logged to the console.
            try
            {
                StartingMap();
                   
                PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
            }
            catch (Exception e)
            { Console.WriteLine(e.ToString()); }
        }
         /// <summary>
         /// Lowers the level by one, ignoring presses at 0, then saves it under the selected map's
         /// key and sends it.
         /// </summary>
         private void MinusClicked()
        {
            if (PowerIncrease == 0) return;
            PowerIncrease--;
            PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                WriteValuesByMapId(GetMapByCurrentSelected());
        }
        
        /// <summary>
        /// Raises the level by one up to 10; e.g. 9 becomes 10 and shows "10", and a further press
        /// is ignored.
        /// </summary>
        private  void PlusClicked()
        {
            if (PowerIncrease >= 10) return;
            PowerIncrease++;
            PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                WriteValuesByMapId(GetMapByCurrentSelected());
        }
        /// <summary>
        /// A press while Custom is already shown opens its configuration page; in both cases Custom
        /// is then selected, which re-sends its map id and level.
        /// </summary>
        public  void CustomClicked()
        {
            if(CurrentMap== ThemeConf.CustomIconSource)
                _mainref.ShowConfigCustom();
            GetCurrentMap(MapId.Custom);
        }
        public  void RacePlusClicked()
        {
            GetCurrentMap(MapId.RacePlus);
        }
        public  void RaceClicked()
        {
            GetCurrentMap(MapId.Race);
        }
        public void SportClicked()
        {
            GetCurrentMap(MapId.Sport);
        }
        public void EcoClicked()
        {
            GetCurrentMap(MapId.Eco);
        }
        /// <summary>
        /// Maps the shown icon back to a map id by reference comparison with the theme's icons; the
        /// Race icon and any unmatched image both give Race.
        /// </summary>
        private MapId GetMapByCurrentSelected()
        {
            MapId selectedMap = MapId.Race;

            if (CurrentMap == ThemeConf.EcoIconSource)
                selectedMap = MapId.Eco;
             else if (CurrentMap == ThemeConf.SportIconSource)
                selectedMap = MapId.Sport;
             else if (CurrentMap == ThemeConf.RacePlusIconSource)
                selectedMap = MapId.RacePlus;
             else if (CurrentMap == ThemeConf.CustomIconSource)
                selectedMap = MapId.Custom;

            return selectedMap;
        }
        /// <summary>
        /// Saves the current level as text under the given map's key, with Race as the fallback,
        /// then sends it; e.g. level 4 on Sport stores "4" under the Sport key.
        /// </summary>
        private  void WriteValuesByMapId(MapId currentMap)
        {
            //salvo valori precedenti
            var powerLastRace = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE);
            switch (currentMap)
            {
                case MapId.Eco: AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_ECO, PowerIncrease.ToString());
                    break;
                case MapId.Sport: AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_SPORT, PowerIncrease.ToString());
                    break;
                case MapId.RacePlus: AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACEPLUS, PowerIncrease.ToString());
                    break;
                case MapId.Custom: AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_CUSTOM, PowerIncrease.ToString()); 
                    break;
                default: AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE, PowerIncrease.ToString());
                    break;
            }
            WriteLevelPerc(PowerIncrease);
        }

        /// <summary>
        /// Restores the last selected map and its stored level from settings without saving the
        /// selection or writing to the device; int.Parse throws if the stored id is not a number.
        /// </summary>
        private  void StartingMap()
        {
           
            MapId lastMap = (MapId)int.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_MAP_SELECTED));
            
            switch (lastMap)
            {
                case MapId.Eco:
                    CurrentMap = ThemeConf.EcoIconSource;
                    // The level is stored as text but read back as a double with default 0, then
                    // converted to int.
                    this.PowerIncrease = Convert.ToInt32(AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_ECO, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
                case MapId.Sport:
                    CurrentMap = ThemeConf.SportIconSource;
                    this.PowerIncrease = Convert.ToInt32(AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_SPORT, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
                case MapId.RacePlus:
                    CurrentMap = ThemeConf.RacePlusIconSource;
                    this.PowerIncrease = Convert.ToInt32( AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_RACEPLUS, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
                case MapId.Custom:
                    CurrentMap = ThemeConf.CustomIconSource;
                    this.PowerIncrease = Convert.ToInt32(AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_CUSTOM, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
                default: CurrentMap = ThemeConf.RaceIconSource;
                    this.PowerIncrease = Convert.ToInt32( AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
            }
           

        }
        /// <summary>
        /// Selects a map: saves its numeric id as the last selection, shows its icon, loads its
        /// stored level, then sends map id and level to the device.
        /// </summary>
        private  void GetCurrentMap(MapId mapId)
        {
            //salvo la posizione
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_MAP_SELECTED, ((int)mapId).ToString());

            // Race and any id without its own case fall to the default branch.
            switch (mapId)
            {

                case MapId.Eco:
                    CurrentMap = ThemeConf.EcoIconSource;
                    this.PowerIncrease = Convert.ToInt32(AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_ECO, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
                case MapId.Sport:
                    CurrentMap = ThemeConf.SportIconSource;
                    this.PowerIncrease = Convert.ToInt32(AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_SPORT, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
                case MapId.RacePlus:
                    CurrentMap = ThemeConf.RacePlusIconSource;
                    this.PowerIncrease = Convert.ToInt32(AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_RACEPLUS, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
                case MapId.Custom:
                    CurrentMap = ThemeConf.CustomIconSource;
                    this.PowerIncrease = Convert.ToInt32(AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_CUSTOM, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
                default: CurrentMap = ThemeConf.RaceIconSource;
                    
                    this.PowerIncrease = Convert.ToInt32(AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE, 0));
                    PowerIncreaseToView = PowerIncrease.ToString().PadLeft(2, '0');
                    break;
            }

            // The map id is written only when a device is connected, and before the level write
            // below.
            if (BTDeviceBLEHelper.BTdeviceConnected != null)
            {

                ControlLogicHelper.WriteValueGeneric(UUID_SERVICE_BASE_32, UUID_CHARACTERISTIC_MAP_ID_32, 1, (int)mapId, null, false);

            }

            WriteLevelPerc(PowerIncrease);

        }

        /// <summary>
        /// Rounds the value to a whole number (midpoint to even, as Math.Round does by default),
        /// writes it to the level characteristic when a device is connected, and always asks the
        /// main page to refresh its values.
        /// </summary>
        public async void WriteLevelPerc(double valuePar)

        {
            int value = (int)Math.Round(valuePar, 0);
            if (BTDeviceBLEHelper.BTdeviceConnected != null)
            {
                ControlLogicHelper.WriteValueGeneric(UUID_SERVICE_BASE_32, UUID_CHARACTERISTIC_LEVEL_PERC_32, 1, value, null, false);
            }
            _mainref.WriteVariableValues();
        }

        /// <summary>
        /// Takes the theme name from the argument, else from settings, where a demo flag of exactly
        /// "1" swaps in the demo theme name.
        /// </summary>
        public void LoadTheme(string themeName = null)
        {
            //leggo settaggi dal boh
            if (string.IsNullOrWhiteSpace(themeName))
            {
                themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);
                if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                    themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
            }
            // Configuration is looked up by this class's type name, with defaults when none is
            // found on disk.
            var themeConf = ThemeHelper.GetThemeConfFromDisk<MappingViewThemeConf>(this.GetType().Name, themeName) ?? new MappingViewThemeConf();
            themeConf.PopulateImages(this.GetType().Name, themeName);
            ThemeConf = themeConf;

            ButtonMinus = ThemeConf.ButtonMinusSource;
            ButtonPlus = ThemeConf.ButtonPlusSource;

            // Re-selects the saved map so CurrentMap points at the new theme's icon instances,
            // keeping the reference comparisons valid after a theme change; this also saves the
            // selection and writes map and level to the device.
            MapId lastMap = (MapId)int.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_MAP_SELECTED));
            GetCurrentMap(lastMap);
        }
    }
}
