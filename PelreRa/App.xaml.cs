/*
 * Runs the app's lifecycle: on start it registers App Center crash and analytics reporting, seeds
 * and migrates stored settings, builds the main page, refreshes downloaded skins, asks for the
 * connection mode on first run and loads theme colors into the application resources. _mainPage is
 * the shared state: SetMainPage assigns it before its first await, and the later startup steps and
 * the sleep and resume handlers all use it. Settings are kept as strings through
 * AppSettingsHelper. Map data comes from a bundled JSON resource, from JSON cached in settings, or
 * from a download keyed by the user's map code, and each path ends in AppGlobals.SetLevelsMaps.
 * The startup helpers are async void, so OnStart runs each one only up to its first pending await
 * and then moves on.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;

using Xamarin.Forms;
using PelreRa.Models;
using PelreRa.Pages;
using PelreRa.Helpers;
using PelreRa.Classes;
using PelreRa.Classes.Themes;
using PelreRa.Views;
using Xamarin.Essentials;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace PelreRa
{
    public partial class App : Application
    {
        /// <summary>
        /// Null until SetMainPage runs in OnStart; AskFirstChoice, UpdateTheme, OnSleep and
        /// OnResume dereference it without a null check.
        /// </summary>
        MainPageApp _mainPage = null;

        public App()
        {
            InitializeComponent();

            // Track must run before SetDefault reads IsFirstLaunchForCurrentVersion and
            // PreviousVersion, because those values come from the history recorded here.
            VersionTracking.Track();
        }

        /// <summary>
        /// Only this class can read the handler; other code can only register one. A null handler
        /// means there is no override.
        /// </summary>
        public static Func<Task<bool?>> HardwareBackPressed { private get; set; }

        /// <summary>
        /// Returns the registered handler's result. With no handler it returns true, so callers get
        /// the same answer as when a handler approves the back press.
        /// </summary>
        public static async Task<bool?> CallHardwareBackPressed()
        {
            if (HardwareBackPressed != null)
                return await HardwareBackPressed.Invoke();

            return true;
        }

        /// <summary>
        /// Order matters: SetEnv resets the Bluetooth job queue, SetDefault writes the settings
        /// that later steps read, and SetMainPage creates _mainPage before UpdateTheme and
        /// AskFirstChoice use it. Because the helpers are async void, their awaited parts
        /// (downloads, dialogs) finish after OnStart has returned.
        /// </summary>
        protected override void OnStart()
        {

            // Initialize the app center
            AppCenter.Start("android=<ANDROID_APP_SECRET>;" +
                  "ios=<IOS_APP_SECRET>;",
                  typeof(Analytics), typeof(Crashes));

            // Starts the Bluetooth characteristic setup and returns at its first pending await.
            SetEnv();
            SetDefault();
            // Must come before UpdateTheme and AskFirstChoice, since both dereference _mainPage.
            SetMainPage();
            UpdateTheme();

            AskFirstChoice();

            // caricamento risorse dalla costante settata in precedenza
            LoadThemeResources();

        }

        /// <summary>
        /// An empty KEY_SWITCHBOARD_BOUNDED marks a first run. On a first run it asks for Bluetooth
        /// or demo and stores the choice in KEY_DEMO_ACTIVE ("0" or "1"). On every later start it
        /// goes straight to the main page's timer cycle.
        /// </summary>
        async void AskFirstChoice()
        {
            // prima installazione
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_SWITCHBOARD_BOUNDED) == "")
            {
                // DisplayAlert returns true for the accept button ("Bluetooth") and false for the
                // cancel button ("Demo").
                bool answer = await Application.Current.MainPage.DisplayAlert("Attenzione", "Come vuoi collegarti?", "Bluetooth", "Demo");
                if (answer)
                {
                    _mainPage.demoMode = false;
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE, "0");
                    // Real mode starts the page's timer cycle; the demo branch below shows the
                    // home view instead.
                    _mainPage.CycleTimer();
                }
                else
                {
                    _mainPage.demoMode = true;
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE, "1");
                    _mainPage.ShowHome();
                }
                // The choice is made; no board is bound yet, so later starts scan for one.
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_SWITCHBOARD_BOUNDED, "0");
            }
            else
            {
                // Runs when a choice was made on an earlier start; here the demo flag is not read
                // again.
                _mainPage.CycleTimer();
            }

        }

        /// <summary>
        /// Picks the theme in this order: an explicit non-blank themeName; otherwise
        /// KEY_THEME_NAME, replaced by KEY_THEME_DEMO_NAME when KEY_DEMO_ACTIVE is "1". For
        /// example, with demo active and a null argument, the demo theme is loaded even if
        /// KEY_THEME_NAME is set.
        /// </summary>
        public void LoadThemeResources(string themeName = null)
        {
            if (string.IsNullOrWhiteSpace(themeName))
            {
                themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);

                // sceglie il tema demo o reale a seconda della demo mode in uso
                if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                {
                    themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
                }
            }

            // If no configuration is found for the "MainPageViewModel" section of the chosen
            // theme, a default-constructed MainPageThemeConf is used, so the resource keys below
            // are always written.
            MainPageThemeConf themeConf = ThemeHelper.GetThemeConfFromDisk<MainPageThemeConf>("MainPageViewModel", themeName);
            if (themeConf == null)
                themeConf = new MainPageThemeConf();

            // Each indexer assignment adds or replaces the entry under that key in the
            // application's resource dictionary. All nine keys are written on every call.
            Current.Resources["RedMainColor"] = themeConf.RedMainColorObj;
            Current.Resources["DarkMainColor"] = themeConf.DarkMainColorObj;
            Current.Resources["LightMainColor"] = themeConf.LightMainColorObj;
            Current.Resources["TurboColor"] = themeConf.TurboColorObj;
            Current.Resources["ButtonRadius"] = themeConf.ButtonRadius;
            Current.Resources["ButtonTextColor"] = themeConf.ButtonTextColorObj;
            Current.Resources["ButtonBorderColor"] = themeConf.ButtonBorderColorObj;
            Current.Resources["LabelTextColor"] = themeConf.LabelTextColorObj;
            Current.Resources["SwitchThumbColor"] = themeConf.SwitchThumbColorObj;
        }

        /// <summary>
        /// Redownloads every installed skin after CheckListSkinVersion reports Updated, and then
        /// reloads the main page theme. It only tries when there is Internet access. Any exception,
        /// whether from the network, the file system or a download, is reported to App Center and
        /// ends the whole refresh.
        /// </summary>
        async void UpdateTheme()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The fixed base version passed to CheckListSkinVersion, which decides whether
                    // Updated is true.
                    Version skinversion = new Version("1.0");

                    if ((await _mainPage.CheckListSkinVersion(skinversion)).Updated)
                    {
                        // verifico se ho la cartella delle skin da aggiornare 
                        string pathDemo = ThemeHelper.GetFolderThemePathDemo();
                        string pathReal = ThemeHelper.GetFolderThemePathReal();

                        // Each root folder is checked on its own. A missing demo folder does not
                        // stop the real skins from refreshing.
                        if (Directory.Exists(pathDemo))
                        {
                            // Only subfolders whose names start with "00" count as installed
                            // skins. Any other folder in the theme root is left alone.
                            string[] dirsDemo = Directory.GetDirectories(pathDemo, "00*");
                            if (dirsDemo.Any())
                            {
                                foreach (string dir in dirsDemo)
                                {
                                    // Takes the last '/'-separated segment as the skin name. For
                                    // example, ".../demo/00abc" gives "00abc", which names both
                                    // the zip to fetch and the folder it is saved into.
                                    string[] tokens = dir.Split(new[] { '/' });
                                    var folderDestDemo = tokens.Last();
                                    string pathSaveDemo = pathDemo + "/" + folderDestDemo;
                                    // Awaited one at a time, so skins download in order, and a
                                    // failure stops the later downloads through the outer catch.
                                    await ThemeHelper.DownloadThemeHandler(folderDestDemo, AppGlobals.ServerUrl("https://downloads.example/norrivan-app/skins/zip/" + folderDestDemo + ".zip"), pathSaveDemo);
                                }
                            }
                        }

                        if (Directory.Exists(pathReal))
                        {
                            string[] dirsReal = Directory.GetDirectories(pathReal, "00*");
                            if (dirsReal.Any())
                            {
                                foreach (string dir in dirsReal)
                                {
                                    string[] tokens = dir.Split(new[] { '/' });
                                    var folderDestReal = tokens.Last();
                                    string pathSaveReal = pathReal + "/" + folderDestReal;
                                    await ThemeHelper.DownloadThemeHandler(folderDestReal, AppGlobals.ServerUrl("https://downloads.example/norrivan-app/skins/zip/" + folderDestReal + ".zip"), pathSaveReal);
                                }
                            }
                        }

                        // Passes the page's runtime type name, so the reload applies the theme
                        // section for MainPageApp.
                        _mainPage.ReloadTheme(_mainPage.GetType().Name);
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }


        /// <summary>
        /// Stops the settings view's Bluetooth status polling while the app is in the background.
        /// Nothing happens if the page does not currently hold a SettingView.
        /// </summary>
        protected override void OnSleep()
        {
            SettingView settingView = (SettingView)_mainPage.GetContentViewByName(typeof(SettingView).Name);
            if (settingView != null)
            {
                settingView.SetReadSystemBluetoothStatusLoop(false);
            }
        }

        /// <summary>
        /// Mirrors OnSleep. It forces one immediate status read, restarts the polling loop and,
        /// when no device is connected, waits for a new scan job.
        /// </summary>
        protected override async void OnResume()
        {

            SettingView settingView = (SettingView)_mainPage.GetContentViewByName(typeof(SettingView).Name);

            if (settingView != null)
            {
                settingView.ForceReadSystemBluetoothStatus(true);
                settingView.SetReadSystemBluetoothStatusLoop(true);

                if (BTDeviceBLEHelper.BTdeviceConnected == null)
                {
                    await settingView.StartScanJob();
                }
            }
        }


        // setup delle variabili d'ambiente
        private async void SetEnv()
        {
            // Gives the queue a fresh empty list before the characteristic values are used, so
            // jobs from a previous session are not carried over.
            BTDeviceBLEHelper.ListQueueCharac = new List<ParameterJobModel>();
            await BTDeviceBLEHelper.UseCharacteristicValue();
        }

        #region METODI SETTING

        /// <summary>
        /// The seed and migration block runs once per installed version, or whenever
        /// KEY_RESET_SETTING reads as 1. SetAppSettingDefault and the theme-name fallbacks run on
        /// every start, so blank values are always filled.
        /// </summary>
        private async void SetDefault()
        {
            if (VersionTracking.IsFirstLaunchForCurrentVersion ||
                AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_RESET_SETTING, defaultValue: 0) == 1)
            {
                // PreviousVersion is null or empty only when no earlier version was tracked, which
                // separates a fresh install from an upgrade.
                bool firstInstall = string.IsNullOrEmpty(VersionTracking.PreviousVersion);

                SetFirstStartValues(firstInstall);
                SetDefaultValuesScheda(firstInstall);
                WriteLocalDefaultSkin(firstInstall); // inizializzo il file delle skin
                CreateDirectoryDemo(); // creo la directory dei file demo
                WriteLocalDefaultMapsValues();
            }

            SetAppSettingDefault();

            if (string.IsNullOrWhiteSpace(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME)))
            {
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_THEME_NAME, AppGlobals.DEFAULT_THEME);
            }

            if (string.IsNullOrWhiteSpace(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME)))
            {
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME, AppGlobals.DEFAULT_THEME);
            }

        }

        /// <summary>
        /// The last switchboard and reset flag are rewritten on every version's first launch. A
        /// fresh install also gets map 2, power 5 on all five maps, and 0 for all eight rail and
        /// eight turbo slots. An upgrade only rezeroes rail and turbo. Both label flags are always
        /// set to "1".
        /// </summary>
        private void SetFirstStartValues(bool firstInstall)
        {
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED, AppGlobals.DEVICE_NORRIVAN_APP2);
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_RESET_SETTING, AppGlobals.DEFAULT_RESET_SETTING);

            if (firstInstall)
            {
                // Map 2 and power 5 match the map id and level that SetDefaultValuesScheda writes
                // to the board on a fresh install.
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_MAP_SELECTED, 2.ToString());

                // A double 5.0 formats as "5".
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_CUSTOM, 5.0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE, 5.0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACEPLUS, 5.0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_SPORT, 5.0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_ECO, 5.0.ToString());

                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_1, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_2, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_3, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_4, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_5, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_6, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_7, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_8, 0.ToString());

                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_1, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_2, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_3, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_4, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_5, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_6, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_7, 0.ToString());
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_8, 0.ToString());
            }
            else
            {
                // PreviousVersion must parse as major.minor with optional build and revision,
                // otherwise the Version constructor throws.
                Version prevVersion = new Version(VersionTracking.PreviousVersion);
                // Any previous version below 3.6.2 satisfies the condition. For example, 3.5.0
                // resets rail and turbo to 0, while 3.6.2 or later keeps them.
                if (prevVersion.CompareTo(new Version("1.1.1")) < 0 || // nuovi valori dal 1.1.1 (le versioni precedenti avranno valori 0)
                    prevVersion.CompareTo(new Version("3.6.2")) < 0)
                {
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_1, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_2, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_3, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_4, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_5, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_6, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_7, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_8, 0.ToString());

                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_1, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_2, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_3, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_4, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_5, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_6, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_7, 0.ToString());
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_8, 0.ToString());
                }
            }

            //vecchie label sui valori interni
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LABEL_RAIL_VALUE, "1");
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LABEL_TURBO_VALUE, "1");
        }

        /// <summary>
        /// Only a fresh install queues these writes to the board characteristics. Level 5 and map
        /// id 2 use 1 as the third argument; fuel quality 50, air temperature 35 and humidity 50
        /// use 4.
        /// </summary>
        private void SetDefaultValuesScheda(bool firstInstall)
        {
            if (firstInstall)
            {
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_PERC_32, 1, 5, null, true);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_MAP_ID_32, 1, 2, null, true);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_FUEL_QUALITY_32, 4, 50, null, true);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_AIR_TEMPERATURE_32, 4, 35, null, true);

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_HUMIDITY_32, 4, 50, null, true);
            }
        }

        /// <summary>
        /// Creates and shows the main page first, so dialogs have a page to appear on. With no
        /// stored map code it blocks on dialogs until a code's map is downloaded. With a stored
        /// code it applies the map JSON cached in settings. Exceptions, including those from the
        /// download, are reported to App Center, and the prompt loop ends.
        /// </summary>
        private async void SetMainPage()
        {
            _mainPage = new MainPageApp();
            // This runs before the first await, so _mainPage is already set when OnStart goes on
            // to UpdateTheme and AskFirstChoice.
            MainPage = _mainPage;

            try
            {
                string keyMap = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_CODE_MAP_PERSONALIZED);
                if (String.IsNullOrEmpty(keyMap))
                {
                    // Shows the alert again each time until the device reports Internet access.
                    // Nothing else stops this loop.
                    while (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await Application.Current.MainPage.DisplayAlert("Errore", "Connettersi a internet per scaricare i dati aggiornati.", "Riprova");
                    }

                    while (string.IsNullOrEmpty(keyMap))
                    {
                        // Accepts up to 6 characters on a numeric keyboard. An empty or cancelled
                        // entry shows the prompt again.
                        keyMap = await Application.Current.MainPage.DisplayPromptAsync("Codice mappa", "Inserisci il codice della mappa indicato al momento dell' acquisto. In caso non disponi del codice inserisci 000000", "Invia", "", "", 6, Keyboard.Numeric);
                        if (!string.IsNullOrEmpty(keyMap))
                        {
                            await CheckMapCodeAsync(keyMap);
                            // Only a code whose map was downloaded is stored; otherwise ask again.
                            keyMap = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_CODE_MAP_PERSONALIZED);
                        }
                    }

                    // On success CheckMapCodeAsync has already applied the downloaded map, so the
                    // cached-JSON branch is skipped.
                    return;
                }
                else
                {
                    // Uses the JSON stored by CheckMapCodeAsync on the start when the code was
                    // entered.
                    MapSettings personalizedMapInfos = JsonConvert.DeserializeObject<MapSettings>(
                        AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_FILE_CODE_MAP_PERSONALIZED));

                    AppGlobals.SetLevelsMaps(personalizedMapInfos);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

        }

        /// <summary>
        /// Fills in any blank setting with its default and writes every value back. If an exception
        /// is thrown, for example when GetLastMapSelected finds a stored map that is not a number,
        /// it is only printed, and the defaults after that point are not applied on this start.
        /// </summary>
        private void SetAppSettingDefault()
        {
            try
            {
                // The stored map is written back as an integer string. With nothing stored, map 2
                // is both used and saved.
                int currentMap = GetLastMapSelected(2);
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_MAP_SELECTED, currentMap.ToString());

                string mapValue;
                // Only the current map's power value gets the "5" fallback; the others keep what
                // they have. An id that matches no case leaves all power values as they are.
                switch ((AppGlobals.MapId)currentMap)
                {
                    case AppGlobals.MapId.Custom:
                        mapValue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_CUSTOM);
                        if (mapValue == string.Empty)//vecchio parametro
                            mapValue = 5.0.ToString();

                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_CUSTOM, mapValue);
                        break;
                    case AppGlobals.MapId.RacePlus:
                        mapValue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACEPLUS);
                        if (mapValue == string.Empty)//vecchio parametro
                            mapValue = 5.0.ToString();

                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACEPLUS, mapValue);
                        break;
                    case AppGlobals.MapId.Race:
                        mapValue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE);
                        if (mapValue == string.Empty)//vecchio parametro
                            mapValue = 5.0.ToString();

                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE, mapValue);
                        break;
                    case AppGlobals.MapId.Sport:
                        mapValue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_SPORT);
                        if (mapValue == string.Empty)
                            mapValue = 5.0.ToString();

                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_SPORT, mapValue);
                        break;
                    case AppGlobals.MapId.Eco:
                        mapValue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_ECO);
                        if (mapValue == string.Empty)
                            mapValue = 5.0.ToString();

                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_ECO, mapValue);
                        break;
                }

                // The same pattern repeats for all eight rail slots and all eight turbo slots: a
                // blank value becomes "0" and existing values are kept.
                string value;
                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_1);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_1, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_2);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_2, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_3);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_3, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_4);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_4, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_5);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_5, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_6);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_6, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_7);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_7, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_8);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_RAIL_VALUE_8, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_1);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_1, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_2);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_2, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_3);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_3, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_4);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_4, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_5);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_5, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_6);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_6, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_7);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_7, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_8);
                value = (value == string.Empty) ? 0.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_POWER_TURBO_VALUE_8, value);

                // The remaining settings take their fallbacks from AppGlobals constants and are
                // likewise written only when blank.
                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_FUEL_QUALITY);
                value = (value == string.Empty) ? AppGlobals.DEFAULT_FUEL_QUALITY.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_FUEL_QUALITY, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_AIR_TEMPERATURE);
                value = (value == string.Empty) ? AppGlobals.DEFAULT_AIR_TEMP.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_AIR_TEMPERATURE, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HYGROMETRIC_RATE);
                value = (value == string.Empty) ? AppGlobals.DEFAULT_HYG_RATE.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_HYGROMETRIC_RATE, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HEATING);
                value = (value == string.Empty) ? AppGlobals.DEFAULT_HEATING.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_HEATING, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_CHIP_ON_OFF);
                value = (value == string.Empty) ? AppGlobals.DEFAULT_CHIP.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_CHIP_ON_OFF, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_LOCK_VALUE);
                value = (value == string.Empty) ? AppGlobals.DEFAULT_LOCK.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_LOCK_VALUE, value);

                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED);
                value = (value == string.Empty) ? AppGlobals.DEFAULT_AUDIO.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED, value);

                //di transizione
                value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE);
                // A blank value gets the default, so LoadThemeResources and AskFirstChoice never
                // find KEY_DEMO_ACTIVE empty after this point.
                value = (value == string.Empty) ? AppGlobals.DEFAULT_DEMO.ToString() : value;
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE, value);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Returns the stored map id, or the argument when nothing is stored. For example, "3"
        /// gives 3 and "" gives 2. A non-numeric value makes int.Parse throw, and the caller
        /// catches it.
        /// </summary>
        private int GetLastMapSelected(int currentMap)
        {
            string value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_MAP_SELECTED);
            if (!String.IsNullOrEmpty(value))
                currentMap = int.Parse(value);

            return currentMap;
        }

        /// <summary>
        /// Always makes sure the default skin folder exists under Documents. Only on a fresh
        /// install does it copy the bundled skins list into it, replacing any file already there.
        /// No await is reached, so it finishes before SetDefault goes on.
        /// </summary>
        public async void WriteLocalDefaultSkin(bool firstInstall)
        {
            var mydocs = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); //Documents folder
            mydocs = Path.Combine(mydocs, ThemeHelper.THEME_SUBFOLDER, ThemeHelper.THEME_DEFAULT);

            if (!Directory.Exists(mydocs))
            {
                Directory.CreateDirectory(mydocs);
            }


            // caricamento json di default nel caso di prima installazione
            if (firstInstall)
            {
                var jsonName = "Json.skins.json";

                var assembly = (typeof(App)).GetTypeInfo().Assembly;
                // The resource ID is the assembly name plus ".Json.skins.json", for example
                // "PelreRa.Json.skins.json". It matches the manifest name only while the root
                // namespace equals the assembly name.
                string resourceID = assembly.GetName().Name + "." + jsonName;

                using Stream stream = assembly.GetManifestResourceStream(resourceID);
                // FileInfo.Create creates the file or truncates an existing one, so the bundled
                // content replaces the old list.
                FileInfo destFile = new FileInfo(System.IO.Path.Combine(mydocs, AppGlobals.LIST_SKINS)); // destinazione

                using (FileStream jsonFile = destFile.Create())
                {
                    // Rewinds the resource stream so the whole resource is copied.
                    stream.Position = 0;
                    stream.CopyTo(jsonFile);
                }
            }
        }

        /// <summary>
        /// Rewrites the bundled map list on every run of the seed block, even on upgrades, and then
        /// applies map levels. JSON cached from a downloaded map code takes precedence over the
        /// bundled file.
        /// </summary>
        public void WriteLocalDefaultMapsValues()
        {
            var mydocs = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); //Documents folder
            mydocs = Path.Combine(mydocs, AppGlobals.PATH_DEFAULT_MAP_JSON);

            if (!Directory.Exists(mydocs))
            {
                Directory.CreateDirectory(mydocs);
            }

            // The bundled resource has the same name as the "000000" code the map prompt offers
            // when the user has no code of their own.
            var jsonName = "Json.000000.json";

            var assembly = (typeof(App)).GetTypeInfo().Assembly;
            string resourceID = assembly.GetName().Name + "." + jsonName;

            using Stream stream = assembly.GetManifestResourceStream(resourceID);
            // The bundled list is written here and then read back from this path when no
            // personalized JSON is stored.
            string dest = System.IO.Path.Combine(mydocs, AppGlobals.LIST_MAPS);
            FileInfo destFile = new FileInfo(dest); // destinazione

            using (FileStream jsonFile = destFile.Create())
            {
                stream.Position = 0;
                stream.CopyTo(jsonFile);
            }

            MapSettings personalizedMapInfos;
            string value = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_FILE_CODE_MAP_PERSONALIZED);

            if (!string.IsNullOrEmpty(value))
            {
                personalizedMapInfos = JsonConvert.DeserializeObject<MapSettings>(value);
            }
            else
            {
                // Reads the file written just above, so a fresh install always gets map levels
                // even before any code has been entered.
                personalizedMapInfos = JsonConvert.DeserializeObject<MapSettings>(File.ReadAllText(dest));
            }

            AppGlobals.SetLevelsMaps(personalizedMapInfos);
        }

        /// <summary>
        /// Ensures the demo skin root exists, so later skin downloads for demo themes have a folder
        /// to scan.
        /// </summary>
        private void CreateDirectoryDemo()
        {
            var mydocs = ThemeHelper.GetFolderThemePathDemo();

            if (!Directory.Exists(mydocs))
            {
                Directory.CreateDirectory(mydocs);
            }
        }

        #endregion

        /// <summary>
        /// Downloads the map JSON for the entered code. On success it applies the map and stores
        /// both the JSON and the code. On an unsuccessful status it only shows an alert, so
        /// SetMainPage's loop asks again. Network and parse exceptions go up to SetMainPage's
        /// catch.
        /// </summary>
        private async Task CheckMapCodeAsync(string key)
        {
            using HttpClient client = new HttpClient();
            // The code is inserted into the file name as entered, so it must be the plain digits
            // from the prompt.
            Uri uri = new Uri(AppGlobals.ServerUrl("https://downloads.example/norrivan-app/mappe/v3/" + key + ".json"));

            using HttpResponseMessage response = await client.GetAsync(uri);

            if (response.IsSuccessStatusCode)
            {
                string contentResponse = await response.Content.ReadAsStringAsync();

                // Deserializing before anything is stored means a response that fails to parse
                // throws without saving a code.
                MapSettings personalizedMapInfos = JsonConvert.DeserializeObject<MapSettings>(contentResponse);
                // The raw response is cached, and SetMainPage deserializes it again on later
                // starts.
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_FILE_CODE_MAP_PERSONALIZED, contentResponse);

                AppGlobals.SetLevelsMaps(personalizedMapInfos);
                // The code is stored last: a saved code always has its JSON saved alongside, and
                // its presence is what ends SetMainPage's prompt loop.
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_CODE_MAP_PERSONALIZED, key);
            }
            else
            {
                // Nothing is stored here, so the prompt loop in SetMainPage asks for a code again
                // after this alert is closed.
                await Application.Current.MainPage.DisplayAlert("Errore", "Connettersi a internet per scaricare i dati aggiornati. Chiudi l' app e riapri.", "Riprova");
            }
        }
    }
}
