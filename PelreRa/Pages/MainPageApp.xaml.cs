/*
 * Hosts the app's main page, which swaps one content area between child views (home, mapping,
 * temperature, settings, custom configuration, skins) and records the type name of the shown view
 * in the view model so the navigation images follow. The constructor reads stored settings to
 * choose the turbo flag and level limit, builds every child view, shows home, and routes the
 * hardware back button through a fixed fallback order between views. Other views and helpers call
 * back into the page to forward pressure readings to the home view, to reload values after a
 * Bluetooth connection, to reapply a theme, and to read values from the temperature and mapping
 * views. Two timers run off the UI path: one animates the home gauges with random values while
 * demo mode is on, and one repeats a device scan every seven seconds until a device connects. It
 * also compares a stored skin list version with a remote one and downloads the newer list when the
 * local version allows it.
 */
using System;
using Xamarin.Forms;

using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using PelreRa.Classes;
using Xamarin.Forms.Xaml;
using PelreRa.Helpers;
using PelreRa.Views;
using PelreRa.ViewModels;
using Xamarin.Forms.Internals;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;
using System.Net.Http;
using System.IO;
using PelreRa.Interfaces;
using Newtonsoft.Json.Linq;
using System.Net;
using Microsoft.AppCenter.Crashes;
using Plugin.BLE.Abstractions;

namespace PelreRa.Pages
{
    public partial class MainPageApp : ContentPage
    {
        private ScrollView _devicesView;
        /// <summary>
        /// Each child view is built once and reused, so its state survives switching between
        /// sections.
        /// </summary>
        private ContentView _configCustomView, _headerView, _homeView, _temperatureView,
          _settingView, _skinView;
        /// <summary>
        /// Static so that the static keyword setter can reach it; every new page instance replaces
        /// the shared view.
        /// </summary>
        private static ContentView _mappingView;

        /// <summary>
        /// Connection state is read from the helper's connected device each time, so there is no
        /// separate flag to keep in step.
        /// </summary>
        public static bool IsConnected { get { return BTDeviceBLEHelper.BTdeviceConnected != null; } }
        public bool IsTurboPresente { get; set; }
        /// <summary>
        /// Read by SetVoiceRecStatus to decide whether recognition is started or stopped.
        /// </summary>
        public static bool IsVoiceEnable { get; set; }

        /// <summary>
        /// Write-only: assigning a recognized word shows the mapping view and hands the word to it.
        /// Both statics it uses are set in the constructor, so it needs a page to have been built
        /// first. Unlike ShowMapping, it does not update the view model's current view name.
        /// </summary>
        public static string keyword
        {
            set
            {
                supportVoiceView.Content = _mappingView;
                (_mappingView as MappingView).FromVocal(value);
            }
        }

        /// <summary>
        /// Set in the constructor to 8 for the device that has a turbo and 5 for any other.
        /// </summary>
        public int MaxNumeroLivelli { get; set; }
        public int FirmwarVersion { get; set; }
        public bool chipOnOff { get; set; }

        MainPageViewModel _viewModel;

        private static ContentView _topMenuView;
        /// <summary>
        /// Static alias of MainContentView, assigned near the end of the constructor, so the static
        /// keyword setter can change the page content.
        /// </summary>
        private static ContentView supportVoiceView;
        public static ProgressModel progressModel;

        // JOB PER RICERCA DEL LOCALIZZATORE
        public System.Timers.Timer timerScan;

        public MainPageApp()
        {

            InitializeComponent();


            // The last connected switchboard setting picks the layout: only an exact match with
            // the turbo device constant enables turbo and 8 levels.
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED) == AppGlobals.DEVICE_NORRIVAN_APP2)
            {
                IsTurboPresente = true;
                MaxNumeroLivelli = 8;
            }
            else
            {
                IsTurboPresente = false;
                MaxNumeroLivelli = 5;
            }

            // The same instance is kept in the field because the Show methods update it directly.
            BindingContext = _viewModel = new MainPageViewModel();

            // With demo mode off, a running demo timer stops itself on its next tick.
            demoMode = false;
            progressModel = new ProgressModel();

            // Handling Back Button
            App.HardwareBackPressed = () => Task.FromResult<bool?>(ShowPreviousView());

            // The settings view is built first because the scan job lives there; a scan starts at
            // once only when the stored bounded setting is "0".
            _settingView = new SettingView(this);
            if(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_SWITCHBOARD_BOUNDED) == "0") {
                (_settingView as SettingView).StartScanJob();
            }

            _headerView = new Header();
            gridHeader.Children.Add(_headerView);

            _temperatureView = new TemperatureView(this);
            _mappingView = new MappingView(this);
            _configCustomView = new ConfigCustomView(this);
            _skinView = new SkinView(this);


            // On iOS the navigation buttons are drawn at 0.02 opacity and the page is pushed down
            // by 30 units at the top.
            if (Device.RuntimePlatform == Device.iOS)
            {
                BtnHome.Opacity = .02;
                BtnMapping.Opacity = .02;
                BtnTemperature.Opacity = .02;
                BtnSetting.Opacity = .02;
                Padding = new Thickness(0.0, 30.0, 0.0, 0.0);
            }
            
            // Must be set before the keyword setter is used, or the setter has no content area to
            // fill.
            supportVoiceView = MainContentView;
            // The home view is not built above, so this first ShowHome creates it.
            EventShowHome(null, null);



        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Only Android starts or stops recognition; on other platforms the call does nothing.
        /// </summary>
        public void SetVoiceRecStatus()
        {
            if (IsVoiceEnable)
            {
                if (Device.RuntimePlatform == Device.Android)
                    DependencyService.Get<IAudioRecognizer>().StartAudioRecognizer();
            }
            else
            {
                if (Device.RuntimePlatform == Device.Android)
                    DependencyService.Get<IAudioRecognizer>().StopAudioRecognizer();
            }
        }

        /// <summary>
        /// Each Show method follows the same steps: build the view if missing, place it in the
        /// content area, record its type name, then refresh the navigation images.
        /// </summary>
        public void ShowTemperature()
        {
            if (_temperatureView == null)
                _temperatureView = new TemperatureView(this);
            MainContentView.Content = _temperatureView;
            // ChangeNavImageSelected reads CurrentViewName, so the name has to be set before the
            // refresh.
            _viewModel.CurrentViewName = _temperatureView.GetType().Name;
            _viewModel.ChangeNavImageSelected();
        }

        public void ShowMapping()
        {
            if (_mappingView == null)
                _mappingView = new MappingView(this);
            MainContentView.Content = _mappingView;
            _viewModel.CurrentViewName = _mappingView.GetType().Name;
            _viewModel.ChangeNavImageSelected();
        }

        /// <summary>
        /// SetMainControls runs on each visit, before the view is shown, so its controls are
        /// refreshed every time.
        /// </summary>
        public void ShowSetting()
        {
            if (_settingView == null)
                _settingView = new SettingView(this);

            (_settingView as SettingView).SetMainControls();

            MainContentView.Content = _settingView;
            _viewModel.CurrentViewName = _settingView.GetType().Name;
            _viewModel.ChangeNavImageSelected();
        }

        public void ShowHome()
        {
            if (_homeView == null)
                _homeView = new HomeView(this);

            (_homeView as HomeView).SetMainControls();

            MainContentView.Content = _homeView;
            _viewModel.CurrentViewName = _homeView.GetType().Name;
            _viewModel.ChangeNavImageSelected();
        }
        /// <summary>
        /// Called after a connection: only views that already exist reload their values, and the
        /// voice recognition state is then reapplied.
        /// </summary>
        public void ConnectionProcedures()
        {
            if (_settingView != null)
                (_settingView as SettingView).ReloadValues();
            if (_temperatureView != null)
                (_temperatureView as TemperatureView).ReloadValues();
            if (_homeView != null)
                (_homeView as HomeView).ReloadValues();

            SetVoiceRecStatus();
        }

        public async void ShowConfigCustom()
        {
            if (_configCustomView == null)
                _configCustomView = new ConfigCustomView(this);
            (_configCustomView as ConfigCustomView).SetMainControls();

            MainContentView.Content = _configCustomView;
            _viewModel.CurrentViewName = _configCustomView.GetType().Name;
            _viewModel.ChangeNavImageSelected();
        }

        /// <summary>
        /// Remote skins are loaded before the content is switched, so the previous view stays
        /// visible until loading finishes.
        /// </summary>
        public async void ShowSkin()
        {
            if (_skinView == null)
                _skinView = new SkinView(this);

            await ((_skinView as SkinView).BindingContext as SkinViewModel).LoadRemoteSkins();

            MainContentView.Content = _skinView;
            _viewModel.CurrentViewName = _skinView.GetType().Name;
            _viewModel.ChangeNavImageSelected();
        }

        public void EventShowMapping(object sender, EventArgs e)
        {
            ShowMapping();
        }

        public void EventShowTemperature(object sender, EventArgs e)
        {
            ShowTemperature();
        }

        public void EventShowSetting(object sender, EventArgs e)
        {
            ShowSetting();
        }

        public void EventShowHome(object sender, EventArgs e)
        {
            ShowHome();
        }

        public void EventShowConfigCustom(object sender, EventArgs e)
        {
            ShowConfigCustom();
        }

        public void EventShowSkin(object sender, EventArgs e)
        {
            ShowSkin();
        }

        /// <summary>
        ///  GESTIONE SEZIONI RAIL E TURBO NELLE PAGINE
        /// </summary>
        public void SetRailTurboSection(ContentView view, string value)
        {
            // The given view must contain a Label named LblTitleSection; FindByName returns null
            // otherwise and setting Text would throw.
            Label lbl = view.FindByName<Label>("LblTitleSection");
            lbl.Text = value;
        }

        /// <summary>
        ///  GESTIONE FRECCIA RAIL, TURBO E LORO INCREMENTO IN AVOLGIMENTO
        /// </summary>
        public void SetHomeRailPressure(double value)
        {
            // These forwarders pass readings to the home view only once it exists; a reading sent
            // before that is dropped.
            if (_homeView != null)
                (_homeView as HomeView).SetRailPressure(value);
        }
        public void SetHomeTurboPressure(double value)
        {
            if (_homeView != null)
                (_homeView as HomeView).SetTurboPressure(value);
        }
        public void SetHomeRailPressureInc(double value)
        {
            if (_homeView != null)
                (_homeView as HomeView).SetRailPressureInc(value);
        }
        public void SetHomeTurboPressureInc(double value)
        {
            if (_homeView != null)
                (_homeView as HomeView).SetTurboPressureInc(value);
        }

        /// <summary>
        /// Returns true to ask the caller for an exit confirmation. Settings, mapping and
        /// temperature go back to home, custom configuration goes back to mapping, and home or any
        /// other view, such as SkinView, asks for confirmation.
        /// </summary>
        private bool ShowPreviousView()
        {
            bool showExitAppConfirm = false;
            switch (MainContentView.Content.GetType().Name)
            {
                case "SettingView":
                case "MappingView":
                case "TemperatureView":
                    ShowHome();
                    break;
                case "ConfigCustomView":
                    ShowMapping();
                    break;
                case "HomeView":
                default:
                    showExitAppConfirm = true;
                    break;
            }

            return showExitAppConfirm;
        }

        /// <summary>
        /// Disconnects through the settings view, which owns the device connection; nothing happens
        /// if it was never built.
        /// </summary>
        public async void CloseConnectionBT()
        {
            if (_settingView != null)
            {
                await (_settingView as SettingView).DisconnectConnectedDevices();
            }
        }

        /// <summary>
        /// Only the settings view can be returned; any other name gives null.
        /// </summary>
        public ContentView GetContentViewByName(string nameClass)
        {
            if (nameClass == _settingView.GetType().Name)
                return _settingView;
            else
                return null;
        }

        /// <summary>
        /// The alert is not awaited, so this returns before the user closes it.
        /// </summary>
        public void ShowMessage(string title, string message)
        {
            DisplayAlert(title, message, "Close");
        }

        /// <summary>
        /// Waits one second, refreshes the custom configuration graph when that view exists, and
        /// always resolves to true.
        /// </summary>
        public async Task<bool> SetGraphCustomValue(MapValues values, AppGlobals.MapId valuePar)
        {
            await Task.Delay(1000);
            if (_configCustomView != null)
                (_configCustomView as ConfigCustomView).RefreshGraphAndDisplay(values);

            return true;
        }

        public void ShowHideAI(bool visiblePar)
        {
            AICont.IsVisible = visiblePar;
        }

        /// <summary>
        /// These readers return 0.0 until the view they read from has been built.
        /// </summary>
        public double GetValueAirTemperature()
        {
            if (_temperatureView == null)
                return 0.0;

            return (_temperatureView as TemperatureView).GetValueAirTemperature();
        }
        public double GetValueFuelQuality()
        {
            if (_temperatureView == null)
                return 0.0;

            return (_temperatureView as TemperatureView).GetValueFuelQuality();
        }
        public double GetValueHygRate()
        {
            if (_temperatureView == null)
                return 0.0;

            return (_temperatureView as TemperatureView).GetValueHygRate();
        }
        public double GetLevelPerc()
        {
            if (_mappingView == null)
                return 0.0;

            return (_mappingView as MappingView).GetLevelPerc();
        }

        /// <summary>
        /// Takes the last selected map (Race when none was stored), reads its values, and writes
        /// them only while a device is connected.
        /// </summary>
        public void WriteVariableValues()
        {
            if (_mappingView != null)
            {
                AppGlobals.MapId _mapId = MappingView.GetLastMapSelected(AppGlobals.MapId.Race);

                MapValues _mapValues = GetMapValues(_mapId);
                if (BTDeviceBLEHelper.BTdeviceConnected != null)
                    (_mappingView as MappingView).WriteCustomValues(_mapValues);
            }
        }
        /// <summary>
        /// Requires the mapping view to exist; it is not null-checked here.
        /// </summary>
        public MapValues GetMapValues(AppGlobals.MapId valuePar)
        {
            return (_mappingView as MappingView).GetMapValues(valuePar);
        }

        /// <summary>
        /// Chooses the theme name from settings, switching to the demo theme name when the demo
        /// setting is "1". The current view name defaults to the settings view. App resources are
        /// loaded first, then each view model reloads its theme, so every child view must already
        /// be built.
        /// </summary>
        public void ReloadTheme(string currentViewName = null)
        {
            string nameTheme = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                nameTheme = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);

            _viewModel.CurrentViewName = currentViewName == null ? _settingView.GetType().Name : currentViewName;
            _viewModel.ChangeNavImageSelected();

            (App.Current as App).LoadThemeResources(nameTheme);

            (BindingContext as MainPageViewModel).LoadTheme(nameTheme);

            ((_homeView as HomeView).BindingContext as HomeViewModel).LoadTheme(nameTheme);

            ((_settingView as SettingView).BindingContext as SettingViewModel).LoadTheme(nameTheme);

            ((_mappingView as MappingView).BindingContext as MappingViewModel).LoadTheme(nameTheme);

            ((_temperatureView as TemperatureView).BindingContext as TemperatureViewModel).LoadTheme(nameTheme);

            ((_skinView as SkinView).BindingContext as SkinViewModel).LoadTheme(nameTheme);

            ((_configCustomView as ConfigCustomView).BindingContext as ConfigCustomViewModel).LoadTheme(nameTheme);

            ((_headerView as Header).BindingContext as HeaderViewModel).LoadTheme(nameTheme);
        }

        #region DEMO

        /// <summary>
        /// Demo gauge state: each pair holds a random target and the current value that steps
        /// toward it.
        /// </summary>
        double railMaxValue, railCurrentValue, railIncMaxValue, railIncCurrentValue, turboMaxValue, turboCurrentValue, turboIncMaxValue, turboIncCurrentValue;
        System.Timers.Timer _demoTimer;
        public bool demoMode { get; set; }
        /// <summary>
        /// Resets all demo values to zero, disposes any earlier timer and starts a new 100 ms
        /// repeating timer. The first step runs at once, and later steps run from Elapsed, which
        /// fires on a thread-pool thread.
        /// </summary>
        public void MoveArrowWithRandomValues()
        {
            railMaxValue = 0;
            railCurrentValue = 0;
            railIncMaxValue = 0;
            railIncCurrentValue = 0;
            turboMaxValue = 0;
            turboCurrentValue = 0;
            turboIncMaxValue = 0;
            turboIncCurrentValue = 0;
            if (_demoTimer != null)
                _demoTimer.Dispose();
            _demoTimer = new System.Timers.Timer();
            _demoTimer.AutoReset = true;
            _demoTimer.Interval = 100;
            _demoTimer.Elapsed += DemoTimer_Elapsed;
            _demoTimer.Start();

            this.MoveArrows();
        }

        /// <summary>
        /// Next(0, 100) yields 0 to 99; each increment target is drawn below its main target, for
        /// example a rail target of 60 gives an increment target from 0 to 59, and a target of 0
        /// gives 0.
        /// </summary>
        private void GenerateRandomValues()
        {
            Random r = new Random();
            railMaxValue = r.Next(0, 100);
            railIncMaxValue = r.Next(0, (int)railMaxValue);
            turboMaxValue = r.Next(0, 100);
            turboIncMaxValue = r.Next(0, (int)turboMaxValue);
        }

        /// <summary>
        /// New targets are drawn only when both rail and turbo current values are exactly zero,
        /// which is the state after MoveArrowWithRandomValues.
        /// </summary>
        private void MoveArrows()
        {
            if (railCurrentValue == 0 && turboCurrentValue == 0)
                GenerateRandomValues();
            // The turbo device moves rail and turbo together; other devices move only rail.
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED) == AppGlobals.DEVICE_NORRIVAN_APP2)
            {
                // Rising continues only while both values are below their targets, so the first
                // value to reach its target ends the climb for both.
                if (railCurrentValue < railMaxValue && turboCurrentValue < turboMaxValue) // SALITA
                {
                    SetHomeRailPressure(railCurrentValue += AppGlobals.ARROW_STEP_RAIL_DEMO);
                    if (railIncCurrentValue < railIncMaxValue)
                        SetHomeRailPressureInc(railIncCurrentValue += AppGlobals.ARROW_STEP_RAIL_INC_DEMO);

                    SetHomeTurboPressure(turboCurrentValue += AppGlobals.ARROW_STEP_TURBO_DEMO);
                    if (turboIncCurrentValue < turboIncMaxValue)
                        SetHomeTurboPressureInc(turboIncCurrentValue += AppGlobals.ARROW_STEP_TURBO_INC_DEMO);
                }
                else // DISCESA
                {
                    // Zeroing the targets keeps later ticks in this descending branch, because the
                    // current values stay above zero while they step down.
                    railMaxValue = 0;
                    railIncMaxValue = 0;
                    turboMaxValue = 0;
                    turboIncMaxValue = 0;
                    SetHomeRailPressure(railCurrentValue -= AppGlobals.ARROW_STEP_RAIL_DEMO);
                    if (railIncCurrentValue > railIncMaxValue)
                        SetHomeRailPressureInc(railIncCurrentValue -= AppGlobals.ARROW_STEP_RAIL_INC_DEMO);

                    SetHomeTurboPressure(turboCurrentValue -= AppGlobals.ARROW_STEP_TURBO_DEMO);
                    if (turboIncCurrentValue > turboIncMaxValue)
                        SetHomeTurboPressureInc(turboIncCurrentValue -= AppGlobals.ARROW_STEP_TURBO_INC_DEMO);
                }
            }
            else
            {
                if (railCurrentValue < railMaxValue)
                {
                    SetHomeRailPressure(railCurrentValue += AppGlobals.ARROW_STEP_RAIL_DEMO);
                    if (railIncCurrentValue < railIncMaxValue)
                        SetHomeRailPressureInc(railIncCurrentValue += AppGlobals.ARROW_STEP_RAIL_INC_DEMO);
                }
                else
                {
                    // Same descent for rail alone: the target is zeroed, so each tick lowers the
                    // value by one rail step.
                    railMaxValue = 0;
                    railIncMaxValue = 0;
                    SetHomeRailPressure(railCurrentValue -= AppGlobals.ARROW_STEP_RAIL_DEMO);
                    if (railIncCurrentValue > railIncMaxValue)
                        SetHomeRailPressureInc(railIncCurrentValue -= AppGlobals.ARROW_STEP_RAIL_INC_DEMO);
                }
            }
        }

        /// <summary>
        /// Demo mode is checked on every tick, so clearing it stops the timer at the next tick.
        /// </summary>
        private void DemoTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (demoMode)
                MoveArrows();
            else
                _demoTimer.Stop();
        }

        #endregion

        /// <summary>
        /// PROCEDURE PER LA RICERCA DEL LOCALIZZATORE
        /// </summary>

        public void StartScan()
        {
            (_settingView as SettingView).StartScanJob();
        }

        /// <summary>
        /// Creates a repeating 7-second timer and stores it in timerScan; each call makes a new
        /// timer.
        /// </summary>
        public async void CycleTimer()
        {
            timerScan = new System.Timers.Timer();
            timerScan.Elapsed += new System.Timers.ElapsedEventHandler(StartScanCycle);
            timerScan.Interval = 7000;
            timerScan.Start();
        }
        /// <summary>
        /// Repeats the scan job while no device is connected and stops the timer once one is.
        /// </summary>
        public void StartScanCycle(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!IsConnected)
                (_settingView as SettingView).StartScanJob();
            else
                timerScan.Stop();
        }

        public async Task<ResponseSkinVersion> CheckListSkinVersion(Version minVersionToUpdate)
        {
            // Returned unchanged (empty path, not updated) when the local list file does not
            // exist.
            ResponseSkinVersion responseSkin = new ResponseSkinVersion();
            responseSkin.Path = "";
            responseSkin.Updated = false;
            try
            {
                // The local list is read from the documents folder, inside the default theme
                // folder under the theme subfolder.
                string pathLocalListTheme = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                pathLocalListTheme = Path.Combine(pathLocalListTheme, ThemeHelper.THEME_SUBFOLDER, ThemeHelper.THEME_DEFAULT, AppGlobals.LIST_SKINS);
                
                if (File.Exists(pathLocalListTheme))
                {
                    responseSkin.Path = pathLocalListTheme;
                    string localSkinListContent = File.ReadAllText(pathLocalListTheme);
                    SkinJson localSkin = JsonConvert.DeserializeObject<SkinJson>(localSkinListContent);

                    using HttpClient client = new HttpClient();
                    Uri pathOnlineListSkin = new Uri(AppGlobals.ServerUrl("https://www.skins-primary.example/app/skins/skins.json"));
                    var response = await client.GetAsync(pathOnlineListSkin);
                    // Only a 404 from the first address leads to the second one; any other failure
                    // status is handled by the success check below.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        pathOnlineListSkin = new Uri(AppGlobals.ServerUrl("https://www.skins-fallback.example/app/skins/skins.json"));
                        response = await client.GetAsync(pathOnlineListSkin);
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        SkinJson remoteSkin = JsonConvert.DeserializeObject<SkinJson>(await response.Content.ReadAsStringAsync());
                        // Version.Parse throws on a badly formed version; the catch below reports
                        // it and rethrows.
                        var remoteVersion = Version.Parse(remoteSkin.Version);
                        var localVersion = Version.Parse(localSkin.Version);
                        // An update needs a strictly newer remote version and a local version at
                        // least minVersionToUpdate; for example local 1.2, remote 1.3 and minimum
                        // 1.0 downloads, while local 0.9 with minimum 1.0 does not.
                        if (remoteVersion.CompareTo(localVersion) > 0)
                        {
                            if(localVersion >= minVersionToUpdate)
                            {
                                // The local list is replaced only by a complete download; if the
                                // download fails it stays as it was and Updated stays false.
                                responseSkin.Updated = await ThemeHelper.CreateDownloadTask(pathOnlineListSkin.ToString(), pathLocalListTheme);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is reported, then rethrown as a new exception that keeps only the
                // message.
                Crashes.TrackError(ex);
                throw new Exception(ex.Message);
            }
            return responseSkin;
        }
    }


}
