/*
 * Drives the settings panel that connects the app to its Bluetooth LE module and pushes stored
 * settings to it. The constructor hooks adapter events and starts a 500 ms polling loop. A scan
 * from the Bluetooth button leads to BleDeviceDiscovered, which calls ConnectDeviceComplete.
 * BleDeviceConnected then probes the module, records its type and parks the device in
 * _newDeviceConnection. The loop adopts that device as BTDeviceBLEHelper.BTdeviceConnected, writes
 * every stored setting with SetValueChipFromSetting and subscribes to pressure notifications,
 * which CharacteristicValueUpdated forwards to the home gauges. The switches for lock, chip
 * on/off, demo and audio mirror string settings stored through AppSettingsHelper.
 */
using PelreRa.Classes;
using PelreRa.Helpers;
using PelreRa.Interfaces;
using PelreRa.Models;
using PelreRa.ViewModels;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingView : ContentView
    {
        SettingViewModel _viewModel;
        /// <summary>
        /// Page that owns this view; it holds demo, turbo, level-count and firmware state and the
        /// home gauges that this class updates.
        /// </summary>
        private Pages.MainPageApp _mainRef;
        private SkinView _skinView;
        private static ContentView _topMenuView;
        /// <summary>
        /// Limits the "feature disabled" toast to one showing until SetMainControls clears the flag
        /// again.
        /// </summary>
        private bool _alertClicked = false;
        private IDevice _btdevice;
        /// <summary>
        /// Device that passed CheckAppUUID and is waiting for the DeviceToConnect loop to adopt it;
        /// null means nothing is pending.
        /// </summary>
        IDevice _newDeviceConnection;
        /// <summary>
        /// Pressure characteristic whose notifications feed CharacteristicValueUpdated; kept so the
        /// disconnect path can stop updates and detach the handler.
        /// </summary>
        ICharacteristic _characteristicPressure = null;
        /// <summary>
        /// Allows one connection attempt per scan: StartScanJob clears it and BleDeviceDiscovered
        /// sets it before connecting.
        /// </summary>
        bool _connectionAttempted = false;
        bool _isNew = false;
        bool _forceReadSystemBluetoothStatus = false;
        bool _readSystemBluetoothStatusLoop = false;

        /// <summary>
        /// Last module seen by BleDeviceDiscovered; the setter replaces it without touching any
        /// connection.
        /// </summary>
        public IDevice DeviceItem
        {
            get { return _btdevice; }
            set { _btdevice = value; }
        }

        /// <summary>
        /// Builds the view, hooks Bluetooth events and loads the switch states from the stored
        /// settings.
        /// </summary>
        public SettingView(Pages.MainPageApp mainRef)
        {
            InitializeComponent();
            this.BindingContext = _viewModel = new SettingViewModel();
            _mainRef = mainRef;

            _forceReadSystemBluetoothStatus = true;
            _readSystemBluetoothStatusLoop = true;


            // Must run first: DeviceToConnect and every later Bluetooth call read
            // BTDeviceBLEHelper.BluetoothLe and BleAdapter, which this step assigns.
            SetBLEEnv();
            // Not awaited, so the constructor goes on while this loop keeps polling for as long as
            // the process lives.
            DeviceToConnect();
            // SetLock and SetChip parse their stored values with Int32.Parse, so an empty or
            // non-numeric setting throws out of the constructor.
            SetLock();
            SetChip();
            SetAudio();
            ReloadValues();
        }

        /// <summary>
        /// Points the shared helper at the plugin's Bluetooth singleton and adapter, sets the scan
        /// timeout and subscribes this view to discovery, scan end, connection, state-change and
        /// connection-loss events.
        /// </summary>
        private void SetBLEEnv()
        {
            //Imposto il puntatore sulla variabile Helper
            BTDeviceBLEHelper.BluetoothLe = CrossBluetoothLE.Current;
            BTDeviceBLEHelper.BleAdapter = CrossBluetoothLE.Current.Adapter;

            //Setto i valori dei settings
            BTDeviceBLEHelper.BleAdapter.ScanTimeout = AppGlobals.BLUETOOTH_DEFAULT_TIMEOUT_SCAN;

            //Registro gli eventi
            BTDeviceBLEHelper.BleAdapter.DeviceDiscovered += BleDeviceDiscovered;
            BTDeviceBLEHelper.BleAdapter.ScanTimeoutElapsed += BleAdapterDiscoveredEnd;
            BTDeviceBLEHelper.BleAdapter.DeviceConnected += BleDeviceConnected;
            BTDeviceBLEHelper.BluetoothLe.StateChanged += BleStatusChanged;
            BTDeviceBLEHelper.BleAdapter.DeviceConnectionLost += BleDeviceConnectionLost;

        }

        /// <summary>
        /// Refreshes the lock switch from storage and asks the module for its 4-byte release value,
        /// which arrives later in SetLabelFirmwareVersion.
        /// </summary>
        public void ReloadValues()
        {
            SetLock();
            ControlLogicHelper.ReadValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_RELEASE_32, 4, SetLabelFirmwareVersion, null);
        }


        /// <summary>
        /// Matches the demo switch to the page's demoMode. If this changes the switch,
        /// SwtDemo_Toggled runs too, with its disconnect and theme logic.
        /// </summary>
        public void SetMainControls()
        {
            if (_mainRef.demoMode)
            {
                SwtDemo.IsToggled = true;
            }
            else
            {
                SwtDemo.IsToggled = false;
            }
            // Re-arms the one-time toast in SwtLock_Toggled.
            _alertClicked = false;
        }

        #region LOCK
        /// <summary>
        /// Shows the stored lock value on the switch; SetSwitchLock turns it on only for 1.
        /// </summary>
        private void SetLock()
        {
            SetSwitchLock(Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_LOCK_VALUE)));
        }
        #endregion

        #region CHIP
        /// <summary>
        /// Shows the stored chip state; if this flips SwtOnOff, SwtOnOff_Toggled saves the same
        /// value back and writes it to a connected module.
        /// </summary>
        private void SetChip()
        {
            SetSwitchOnOff(Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_CHIP_ON_OFF)));
        }

        #endregion

        #region AUDIO
        /// <summary>
        /// Sets the voice switch from KEY_IS_AUDIO_ENABLED, where only "0" turns it off; an empty
        /// or missing value turns it on. The demo flag is read but leads to the same result on both
        /// paths.
        /// </summary>
        private void SetAudio()
        {
            var demoActive = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE);
            var isAudioEnabled = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED);

            if (demoActive == "1")
            {
                if (isAudioEnabled == "0")
                {
                    SwtVoice.IsToggled = false;
                }
                else
                {
                    SwtVoice.IsToggled = true;
                }
            }
            else
            {
                if (isAudioEnabled == "0")
                {
                    SwtVoice.IsToggled = false;
                }
                else
                {
                    SwtVoice.IsToggled = true;
                }
            }
            // Lets the main page update its voice recognition state to match the switch just set.
            _mainRef.SetVoiceRecStatus();
        }

        /// <summary>
        /// Called with the firmware version text. It records the connected module's id as the
        /// switchboard identity the first time, then refreshes the audio switch.
        /// </summary>
        private async void CheckAudioActivation(string version)
        {
            try
            {
                var idSwitchboard = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_IDENTIFY_SWITCHBOARD);
                // Only the first connected module is saved; later modules keep the stored id,
                // which CallCheckCode sends as udid.
                if (string.IsNullOrEmpty(idSwitchboard))
                {
                    var deviceBt = BTDeviceBLEHelper.BTdeviceConnected.Id.ToString();
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_IDENTIFY_SWITCHBOARD, deviceBt);
                }

                // A string that Version cannot parse throws here, so SetAudio is skipped and the
                // error goes to crash reporting.
                var versionDevice = new Version(version);

                SetAudio();

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion

        /**** LOCK *************************************/
        private void SetSwitchLock(int value)
        {
            // Only the value 1 turns the switch on; 0 or any other number turns it off.
            SwtLock.IsToggled = (value == 1);
        }

        /// <summary>
        /// Always stores the lock value as "1" or "0"; the 1-byte write to the module happens only
        /// while one is connected.
        /// </summary>
        private void WriteLock(bool valuePar)
        {
            var value = valuePar == true ? 1 : 0;
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_LOCK_VALUE, value.ToString());
            if (BTDeviceBLEHelper.BTdeviceConnected != null)
            {
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LOCK_32, 1, value, null, false);
            }
        }

        /// <summary>
        /// Any toggle is reverted to off. Setting IsToggled to false raises Toggled again; the flag
        /// set on the first pass keeps that second pass from showing the toast twice.
        /// </summary>
        private async void SwtLock_Toggled(System.Object sender, ToggledEventArgs e)
        {
            //ANTI-FURTO NON GESTITO
            if (!_alertClicked)
            {
                var message = DependencyService.Get<IMessage>();
                message.ShortAlert("Questa funzione è momentaneamente disabilitata.");
                _alertClicked = true;
            }
            SwtLock.IsToggled = false;
        }
        /***************************************************/


        /**** CHIP *************************************/
        private void SetSwitchOnOff(int value)
        {
            // Same rule as the lock switch: only 1 means on.
            SwtOnOff.IsToggled = (value == 1);

        }

        /// <summary>
        /// Saves and sends the new chip state, then mirrors it in the page's chipOnOff field.
        /// </summary>
        private void SwtOnOff_Toggled(System.Object sender, ToggledEventArgs e)
        {
            WriteOnOff(SwtOnOff.IsToggled);
            _mainRef.chipOnOff = SwtOnOff.IsToggled;
        }

        /// <summary>
        /// Stores the voice switch state in both the page's static flag and the setting, then
        /// refreshes voice recognition. It does not ask for the unlock code; HandleSwitchToggled
        /// does that.
        /// </summary>
        private async void SwtAudio_Toggled(System.Object sender, ToggledEventArgs e)
        {
            Pages.MainPageApp.IsVoiceEnable = SwtVoice.IsToggled;

            if (SwtVoice.IsToggled)
            {
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED, "1");
            }
            else
            {
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED, "0");
            }
            _mainRef.SetVoiceRecStatus();
        }

        /// <summary>
        /// Asks for an audio unlock code of up to 6 characters, prefilled as a placeholder with the
        /// saved code. An empty answer or a cancel, which gives null, turns audio off; any other
        /// text is sent to CallCheckCode for validation.
        /// </summary>
        public async Task HandleSwitchToggled()
        {
            var codeUnlock = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_CODE_UNLOCK_VOICE);

            codeUnlock = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync("Codice sblocco Audio", "Inserisci il codice di sblocco della funzionalità Audio, per acquistarlo scrivere a info@tuneunit.example", placeholder: codeUnlock, maxLength: 6, keyboard: Keyboard.Default, accept: "Invia", cancel: "Annulla");

            if (string.IsNullOrEmpty(codeUnlock))
            {
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED, "0");
                SwtVoice.IsToggled = false;
            }
            else
            {
                // Richiamo il check del codice
                await this.CallCheckCode(codeUnlock);
            }
        }

        /// <summary>
        /// Same pattern as WriteLock, on the chip on/off setting and characteristic.
        /// </summary>
        private void WriteOnOff(bool valuePar)
        {
            var value = valuePar == true ? 1 : 0;
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_CHIP_ON_OFF, value.ToString());
            if (BTDeviceBLEHelper.BTdeviceConnected != null)
            {
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_ON_OFF_32, 1, value, null, false);
            }
        }
        /***************************************************/

        /****LABEL FIRMWARE*************************************/
        public void SetLabelFirmwareVersion(int valuePar)
        {
            // Parses the module's release value into a "major.minor" string, saves the raw number,
            // and hands the string on. Any exception here is dropped without reporting.
            try
            {
                // Zero or a negative value counts as "no version" and changes nothing.
                if (valuePar > 0)
                {
                    string[] splitHex;
                    // Uses the machine's byte order; on a little-endian device 0x0203 gives
                    // "03-02-00-00", so p is "3" and m is "2", and the result is "2.3".
                    splitHex = ((BitConverter.ToString(BitConverter.GetBytes(valuePar)).Split('-')));
                    var m = splitHex[1].Trim('0');
                    var p = splitHex[0].Trim('0');
                    // When the second byte is zero, as for 0x0005 ("05-00-00-00"), m trims to
                    // empty and becomes "1", which gives "1.5".
                    if (string.IsNullOrEmpty(m) || m == "0")
                    {
                        m = "1";
                    }
                    if (string.IsNullOrEmpty(p))
                    {
                        p = "0";
                    }
                    var version = $"{m}.{p}";

                    var versionActually = _mainRef.FirmwarVersion;

                    // The raw integer, not the dotted string, is what the page and the stored
                    // setting keep.
                    _mainRef.FirmwarVersion = valuePar;
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_VERSION_CONNECTED, _mainRef.FirmwarVersion.ToString());
                    // Not awaited, so the audio check runs after this method has already returned.
                    this.CheckAudioActivation(version);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /***************************************************/

        private void BtnReset_Clicked(object sender, EventArgs e)
        {
            // The reset goes to the module only after the Yes/No confirmation in
            // OnAlertYesNoClicked.
            OnAlertYesNoClicked(sender, e);
        }

        private void WriteReset()
        {
            // Writes a single byte 0 to the reset characteristic; the stored app settings are not
            // touched.
            ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_RESET_32, 1, 0, null, false);
        }

        async void OnAlertYesNoClicked(object sender, EventArgs e)
        {
            // Only an explicit "Yes" sends the reset; "No" or closing the alert does nothing.
            bool answer = await _mainRef.DisplayAlert("Reset TuneUnit", "Would you like to reset to factory settings?", "Yes", "No");
            if (answer == true)
            {
                WriteReset();
            }
        }

        /// <summary>
        /// Checks an audio unlock code against a remote service, keyed by the stored switchboard
        /// id. The code is uppercased first, so "ab12" and "AB12" are the same code. The result
        /// updates the audio settings.
        /// </summary>
        private async Task CallCheckCode(string codeUnlock)
        {
            try
            {
                string formattedCode = codeUnlock.ToUpper();
                var idSwitchboard = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_IDENTIFY_SWITCHBOARD);

                var client = new HttpClient();
                Uri uri = new Uri(AppGlobals.ServerUrl("https://www.mapservice.example/norrivan-app/check_code.php?udid=" + idSwitchboard + "&code=" + formattedCode));
                var response = await client.GetAsync(uri);

                // A 404 from the first host triggers a single retry against a second host with the
                // same query; other error codes are not retried.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    uri = new Uri(AppGlobals.ServerUrl("https://www.tuneunit.example/norrivan-app/check_code.php?udid=" + idSwitchboard + "&code=" + formattedCode));
                    response = await client.GetAsync(uri);
                }

                // Any non-success status after the retry leaves the settings and the switch as
                // they were, without telling the user.
                if (response.IsSuccessStatusCode == true)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<ResponseCheckCode>(content);

                    // The response is read as JSON into ResponseCheckCode; its Error flag decides
                    // the outcome.
                    if (result.Error == true)
                    {
                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED, "0");
                        SwtVoice.IsToggled = false;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore", "Codice inserito non valido, riprova tra qualche secondo.", "Ok");
                    }
                    else
                    {
                        // A valid code enables audio, marks audio as added and saves the
                        // uppercased code, which HandleSwitchToggled later shows as its
                        // placeholder.
                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED, "1");
                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_AUDIO_ADDED, "1");
                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_CODE_UNLOCK_VOICE, formattedCode);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Switching demo mode while a module is connected drops every connection and does not
        /// store the demo flag. With no connection, it stores the flag and makes sure the matching
        /// theme setting has a name. In both cases the theme is reloaded and the home gauges are
        /// reset to 0.
        /// </summary>
        private async void SwtDemo_Toggled(object sender, ToggledEventArgs e)
        {
            _mainRef.demoMode = e.Value;
            if (BTDeviceBLEHelper.BTdeviceConnected != null)
            {
                await DisconnectConnectedDevices();
                BtnBluetooth.Text = "CONNECT";
            }
            else
            {
                // The flag is stored as "1" or "0", the same format SetAudio compares against.
                var demoActive = e.Value == true ? "1" : "0";
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE, demoActive);
                if (demoActive == "0")
                {
                    var themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);
                    // An empty stored name becomes AppGlobals.DEFAULT_THEME, so ReloadTheme always
                    // finds a theme name for normal mode.
                    var themeNameValue = (themeName == String.Empty) ? AppGlobals.DEFAULT_THEME : themeName;
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_THEME_NAME, themeNameValue);
                }
                else
                {
                    var themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
                    var themeNameValue = (themeName == String.Empty) ? AppGlobals.DEFAULT_THEME : themeName;

                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME, themeNameValue);
                }
            }

            // Runs on both paths so the look follows the new demo state.
            _mainRef.ReloadTheme(null);

            _mainRef.SetHomeRailPressure(0);
            _mainRef.SetHomeRailPressureInc(0);
            _mainRef.SetHomeTurboPressure(0);
            _mainRef.SetHomeTurboPressureInc(0);
        }

        private void BtnAspect_Clicked(object sender, EventArgs e)
        {
            _mainRef.ShowSkin();
        }

        /// <summary>
        /// Works as a toggle. With no module connected it starts a scan; otherwise it disconnects
        /// the current module and resets the gauges.
        /// </summary>
        private async void BtnBluetooth_Clicked(object sender, EventArgs e)
        {
            if (BTDeviceBLEHelper.BTdeviceConnected == null)
            {
                await StartScanJob();
            }
            else
            {
                // The gauges are reset even if disconnecting fails, but the button text changes
                // only when DisconnectDevice reports success.
                var resultDisconnect = await BTDeviceBLEHelper.DisconnectDevice(BTDeviceBLEHelper.BTdeviceConnected);
                
                _mainRef.SetHomeRailPressure(0);
                _mainRef.SetHomeRailPressureInc(0);
                _mainRef.SetHomeTurboPressure(0);
                _mainRef.SetHomeTurboPressureInc(0);
                if (resultDisconnect)
                {
                    BtnBluetooth.Text = "CONNECT";
                    BtnBluetooth.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// After confirmation, wipes all app settings and the downloaded themes, writes the default
        /// skin again as on first install, then closes the app. The module itself is not reset.
        /// </summary>
        async void BtnResetSetting_Clicked(System.Object sender, System.EventArgs e)
        {
            if (await Application.Current.MainPage.DisplayAlert("Attenzione", "Sei sicuro di voler resettare l' applicazione?\nLa centralina non verrà resettata.", "Sì", "No") == true)
            {
                var messageObj = DependencyService.Get<IMessage>();
                messageObj.ShortAlert("L' app si chiuderà automaticamente tra 3 secondi");
                // The 3-second wait matches the promise in the toast, so the user sees it before
                // the app closes.
                await Task.Delay(3000);

                AppSettingsHelper.ClearSetting();
                // Written after ClearSetting so this flag is the only value that survives the
                // wipe.
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_RESET_SETTING, "1");

                var directoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                directoryPath = Path.Combine(directoryPath, "themes");

                // The themes path is removed whether it is a folder, deleted with its contents, or
                // a plain file.
                if (Directory.Exists(directoryPath))
                {
                    Directory.Delete(directoryPath, true);
                }

                if (File.Exists(directoryPath))
                {
                    File.Delete(directoryPath);
                }

                ((App)Xamarin.Forms.Application.Current).WriteLocalDefaultSkin(firstInstall: true);

                // Closing goes through a platform service, so the next launch starts from the
                // cleared state.
                var closeAppObj = DependencyService.Get<ICloseApplication>();
                closeAppObj.closeApplication();
            }
        }

        /// <summary>
        /// Starts a BLE scan when the adapter is ready and not already scanning; otherwise it
        /// restores the CONNECT button. The result is always true. BleAdapterDiscoveredEnd
        /// re-enables the button when the scan times out.
        /// </summary>
        public async Task<bool> StartScanJob()
        {
            //Controllo lo stato dell'adapter
            string errorMessage = string.Empty;

			if (BTDeviceBLEHelper.IsReadyToScanState(ref errorMessage) && !BTDeviceBLEHelper.BleAdapter.IsScanning)
			{
                // Clearing this lets BleDeviceDiscovered try one connection during this scan.
                _connectionAttempted = false;

				BtnBluetooth.IsEnabled = false;
				BtnBluetooth.Text = "SEARCHING...";
                // On Android, BLE scans may need location services, so the user is warned when the
                // service exists but is turned off; the scan starts anyway.
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (CrossGeolocator.IsSupported && CrossGeolocator.Current.IsGeolocationAvailable && !CrossGeolocator.Current.IsGeolocationEnabled)
                    {
                        await _mainRef.DisplayAlert("Location service", "Your phone may require the location service in order to scan for bluetooth LE devices.", "OK");
                    }
                }
                
				await BTDeviceBLEHelper.StartScanBLE();
			}
			else
			{
                BtnBluetooth.IsEnabled = true;
				BtnBluetooth.Text = "CONNECT";
			}

            return true;
            
        }

        /// <summary>
        /// For each discovered device whose lowercase name contains DEVICE_NORRIVAN_APP, it records
        /// the device and passes it to the platform IBTDevice service. It connects only when no
        /// attempt was made in this scan, nothing is adopted yet, and the adapter does not already
        /// list this device.
        /// </summary>
        async void BleDeviceDiscovered(object sender, DeviceEventArgs e)
        {
                //Controllo il risultato dello scan
                if (e.Device.Name != null)
                {
                    // The device name must contain the module name (norrivan_app2 contains it too);
                    // a fragment of it is not enough.
                    if (e.Device.Name.ToLower().Contains(AppGlobals.DEVICE_NORRIVAN_APP))
                    {
                        // Saved even when no connection follows, so DeviceItem always shows the
                        // most recent match.
                        _btdevice = e.Device;
                        _isNew = true;

                        DependencyService.Get<IBTDevice>().GetDeviceByPlugin(e.Device);

                        // Set before the await, so further discoveries during the connect cannot
                        // start a second attempt.
                        if (!_connectionAttempted)
                        {
                            if(BTDeviceBLEHelper.BTdeviceConnected == null)
                            {
                                // Compares by Id, because the discovered object and the adapter's
                                // connected list can hold different instances of the same device.
                                if (!BTDeviceBLEHelper.BleAdapter.ConnectedDevices.Select(d => d.Id).ToList().Contains(e.Device.Id))
                                {
                                    //tentiamo la connessione al device
                                    _connectionAttempted = true;
                                    // This only starts the link; the device is adopted later,
                                    // after BleDeviceConnected passes CheckAppUUID and the
                                    // DeviceToConnect loop picks it up.
                                    await ConnectDeviceComplete(e.Device);
                                    //Disattivo la modalità demo
                                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE, "0");
                                    // Connecting a real module forces demo mode off in storage, on
                                    // the page and on the switch. Flipping the switch also runs
                                    // SwtDemo_Toggled.
                                    _mainRef.demoMode = false;
                                    SwtDemo.IsToggled = false;
                                }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Called when the scan timeout expires; it re-enables the button and labels it for the
        /// next action, depending on whether a module was adopted.
        /// </summary>
        void BleAdapterDiscoveredEnd(object sender, EventArgs e)
        {
                if (BTDeviceBLEHelper.BTdeviceConnected == null)
                {
                    BtnBluetooth.IsEnabled = true;
                    BtnBluetooth.Text = "CONNECT";
                }
                else
                {
                    BtnBluetooth.IsEnabled = true;
                    BtnBluetooth.Text = "DISCONNECT";
                }
        }

        /// <summary>
        /// Handles the adapter's connected event for matching names. It waits, checks that the
        /// expected service answers, and if nothing is adopted yet, records the module type and
        /// queues the device in _newDeviceConnection. Errors go to crash reporting.
        /// </summary>
        private async void BleDeviceConnected(object sender, DeviceEventArgs e)
        {
            try
            {
                if (e.Device.Name != null)
                {
                    if (e.Device.Name.ToLower().Contains(AppGlobals.DEVICE_NORRIVAN_APP))
                    {
                        // Fixed 3-second pause before probing the services of the newly connected
                        // device.
                        await Task.Delay(3000);
                        var checkService = await CheckAppUUID(e.Device);

                        if (checkService == true)
                        {
                            // Only the first connection is adopted. The module type decides
                            // whether turbo values exist and how many levels there are: 8 for
                            // norrivan_app2, 5 for norrivan_app.
                            if(BTDeviceBLEHelper.BTdeviceConnected == null)
                            {
                                // A matching name that equals neither constant skips both cases,
                                // so the turbo flag and level count keep their earlier values, but
                                // the device is still queued.
                                switch (e.Device.Name.ToLower())
                                {
                                    case AppGlobals.DEVICE_NORRIVAN_APP2:
                                        _mainRef.IsTurboPresente = true;
                                        _mainRef.MaxNumeroLivelli = 8;
                                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED, AppGlobals.DEVICE_NORRIVAN_APP2);
                                        break;

                                    case AppGlobals.DEVICE_NORRIVAN_APP:
                                        _mainRef.IsTurboPresente = false;
                                        _mainRef.MaxNumeroLivelli = 5;
                                        AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_SWITCHBOARD_CONNECTED, AppGlobals.DEVICE_NORRIVAN_APP);
                                        break;
                                }
                                // Hands the device to DeviceToConnect, which finishes the adoption
                                // on its next 500 ms pass.
                                _newDeviceConnection = e.Device;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Confirms the device exposes the app's base service by reading its 4-byte app-UUID
        /// characteristic. It retries every 500 ms for up to 30 seconds, which is at most about 60
        /// attempts, and returns true on the first read that yields a value.
        /// </summary>
        private async Task<bool> CheckAppUUID(IDevice deviceBT)
        {
            ParameterJobModel paramJob = new ParameterJobModel
            {
                ServiceUUID = AppGlobals.UUID_SERVICE_BASE_32,
                CharacteristicUUID = AppGlobals.UUID_CHARACTERISTIC_APP_UUID_32,
                LenghtPar = 4
            };

            var retunValue = false;
            DateTime timerConnect = System.DateTime.Now;

            // The 30 s window is measured from the first attempt, so slow GATT calls reduce the
            // number of retries left.
            while ((System.DateTime.Now - timerConnect).TotalMilliseconds < 30000)
            {
                try
                {
                    var serviceUUID = BTDeviceBLEHelper.CreatedUUID(AppGlobals.UUID_BASE_SERVICE, paramJob.ServiceUUID);
                    var service = await deviceBT.GetServiceAsync(serviceUUID);

                    ICharacteristic characteristic = null;
                    if (service != null)
                    {
                        var characteristicId = BTDeviceBLEHelper.CreatedUUID(AppGlobals.UUID_BASE_SERVICE, paramJob.CharacteristicUUID);
                        characteristic = await service.GetCharacteristicAsync(characteristicId);
                    }

                    if (characteristic != null)
                    {
                        var readValue = await characteristic.ReadAsync();

                        if (readValue != null)
                        {
                            retunValue = true;
                            // A non-null read is enough; the bytes themselves are not checked.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The method name is attached to the crash report so failures in this loop can
                    // be told apart; the loop then carries on.
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("MethodName", "CheckAppUUID");

                    Crashes.TrackError(ex, dict);
                }
                // Runs after failures as well, so a throwing device is not polled in a tight loop.
                await Task.Delay(500);
            }
            return retunValue;
        }

        /// <summary>
        /// Only TurningOff is handled. It stops any scan, locks the button as "BLUETOOTH OFF",
        /// drops any pending adoption, detaches pressure updates, resets the gauges and disconnects
        /// every connected device.
        /// </summary>
        private async void BleStatusChanged(object sender, BluetoothStateChangedArgs e)
        {
            if (e.NewState == Plugin.BLE.Abstractions.Contracts.BluetoothState.TurningOff)
            {
                if (BTDeviceBLEHelper.BleAdapter.IsScanning)
                {
                    await BTDeviceBLEHelper.BleAdapter.StopScanningForDevicesAsync();
                }
                BtnBluetooth.IsEnabled = false;
                BtnBluetooth.Text = "BLUETOOTH OFF";
                // Cleared before the disconnect so DeviceToConnect cannot adopt a device while the
                // radio is going down.
                _newDeviceConnection = null;
                DeviceDisconnectCommonProcedures();
                await DisconnectConnectedDevices();
            }
        }
        /// <summary>
        /// Shared cleanup after a lost or dropped link: it stops pressure notifications, removes
        /// the handler and resets all four home gauges to 0.
        /// </summary>
        void DeviceDisconnectCommonProcedures()
        {
            try
            {
                // Null until SetServicesBluetooth has run once, so the unsubscribe is skipped
                // before any connection was made.
                if(_characteristicPressure != null)
                {
                    _characteristicPressure.StopUpdatesAsync();
                    _characteristicPressure.ValueUpdated -= CharacteristicValueUpdated;
                }

                _mainRef.SetHomeRailPressure(0);
                _mainRef.SetHomeRailPressureInc(0);
                _mainRef.SetHomeTurboPressure(0);
                _mainRef.SetHomeTurboPressureInc(0);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Disconnects each device the adapter reports as connected, one after another; the result
        /// is always true.
        /// </summary>
        public async Task<bool> DisconnectConnectedDevices()
        {
            foreach (IDevice device in BTDeviceBLEHelper.BleAdapter.ConnectedDevices)
            {
                await BTDeviceBLEHelper.DisconnectDevice(device);
            }
            return true;
        }

        /// <summary>
        /// Unlike discovery, this test asks whether one of the two module-name constants contains
        /// the lost device's lowercase name, so a shorter name that forms part of a constant also
        /// matches.
        /// </summary>
        private void BleDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            if (e.Device.Name != null)
            {
                if (AppGlobals.DEVICE_NORRIVAN_APP2.Contains(e.Device.Name.ToLower())  ||  AppGlobals.DEVICE_NORRIVAN_APP.Contains(e.Device.Name.ToLower()))
                {
                    // Marshalled to the UI thread because it changes the button and the page's
                    // gauges.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        BtnBluetooth.Text = "CONNECT";

                        await BTDeviceBLEHelper.DisconnectDevice(e.Device);
                        DeviceDisconnectCommonProcedures();
                        // Lets the page restart its timer cycle after the link is lost.
                        _mainRef.CycleTimer();

                    });
                }
            }
        }

        /// <summary>
        /// Only stores the flag.
        /// </summary>
        public void ForceReadSystemBluetoothStatus(bool value)
        {
            _forceReadSystemBluetoothStatus = value;
        }

        /// <summary>
        /// Only stores the flag.
        /// </summary>
        public void SetReadSystemBluetoothStatusLoop(bool value)
        {
            _readSystemBluetoothStatusLoop = value;
        }

        /// <summary>
        /// Endless loop started by the constructor. Every 500 ms, while Bluetooth is on, it checks
        /// whether the queued device now appears among the adapter's connected devices. If so, it
        /// adopts the device, marks the switchboard as bound, pushes the stored settings, enables
        /// pressure updates and shows the home page.
        /// </summary>
        private async void DeviceToConnect()
        {
            while (true)
            {
                if (BTDeviceBLEHelper.BluetoothLe.IsOn)
                {
                    if (_newDeviceConnection != null)
                    {
                        // Matching by Id waits until the adapter itself lists the link, not just
                        // until the connected event has fired.
                        if (BTDeviceBLEHelper.BleAdapter.ConnectedDevices.Select(d => d.Id).ToList().Contains(_newDeviceConnection.Id))
                        {
                            // Must be set before SetValueChipFromSetting and SetServicesBluetooth,
                            // because the write helpers and the characteristic lookup work on the
                            // adopted device.
                            BTDeviceBLEHelper.BTdeviceConnected = _newDeviceConnection;
                            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_SWITCHBOARD_BOUNDED, "1");
                            //Setto i valori della scheda sula Tuning chip view
                            this.SetValueChipFromSetting(_newDeviceConnection);
                            // Cleared before the remaining calls so the next pass does not adopt
                            // the same device again.
                            _newDeviceConnection = null;
                            this.SetServicesBluetooth();
                            _mainRef.ConnectionProcedures();
                            _mainRef.ShowHome();
                        }
                    }
                }
                // The loop has no exit condition; the delay keeps it from blocking the UI thread.
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Drops every existing connection before connecting, so at most one module is linked at a
        /// time.
        /// </summary>
        public async Task <bool> ConnectDeviceComplete(IDevice dev)
        {
            await DisconnectConnectedDevices();

            await BTDeviceBLEHelper.ConnectDevice(dev);

            return true;
        }

        /// <summary>
        /// Looks up the pressure characteristic on the adopted module, attaches
        /// CharacteristicValueUpdated and starts notifications. It does nothing when no module is
        /// adopted.
        /// </summary>
        public async void SetServicesBluetooth()
        {
            try
            {
				if (BTDeviceBLEHelper.BTdeviceConnected != null)
				{
					_characteristicPressure = await BTDeviceBLEHelper.GetCharacteristic(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_PRESSURE_32);

					// A retry after a failed start must not attach the handler a second time.
					_characteristicPressure.ValueUpdated -= CharacteristicValueUpdated;
					_characteristicPressure.ValueUpdated += CharacteristicValueUpdated;

					await _characteristicPressure.StartUpdatesAsync();
				}
			}
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // On any failure it waits 100 ms and calls itself again without awaiting, so the
                // retries continue for as long as the calls keep throwing.
                await Task.Delay(100);
                SetServicesBluetooth();
            }
        }

        /// <summary>
        /// Decodes a pressure notification into rail pressure and increment, plus turbo values when
        /// the page reports a turbo module, then updates the home gauges on the UI thread.
        /// </summary>
        private void CharacteristicValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            byte[] value = e.Characteristic.Value;

            // Bytes 0-3 and 4-7 are read as Int32 values, so the payload needs at least 8 bytes.
            double value_press = BitConverter.ToInt32(value, 0);
            double value_press_inc = BitConverter.ToInt32(value, 4);
            double value_turbo_press = 0;
            double value_turbo_press_inc = 0;

            // Turbo values are filled only for the norrivan_app2 type; otherwise they stay 0.
            if(_mainRef.IsTurboPresente)
            {
                try
                {
                    var mapSettings = JsonConvert.DeserializeObject<MapSettings>(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_FILE_CODE_MAP_PERSONALIZED));
                    // A non-zero turbo factor in the stored custom map derives turbo from rail
                    // values: with factor 1.2 and rail pressure 100, turbo is 120. The increment
                    // uses FattoreIncrementoTurbo in the same way.
                    if(mapSettings.FattoreValoreTurbo != 0)
                    {
                        value_turbo_press = value_press * mapSettings.FattoreValoreTurbo;
                        value_turbo_press_inc = value_press_inc * mapSettings.FattoreIncrementoTurbo;
                    }
                    else
                    {
                        // Without a factor, turbo values come from bytes 12-15 and 16-19; bytes
                        // 8-11 are skipped.
                        value_turbo_press = BitConverter.ToInt32(value, 12);
                        value_turbo_press_inc = BitConverter.ToInt32(value, 16);
                    }
                }
                catch
                {
                    // A missing or unreadable map setting, or a payload too short for the turbo
                    // bytes, ends here and shows turbo as 0.
                    value_turbo_press = 0;
                    value_turbo_press_inc = 0;
                }
            }

            // Notifications arrive off the UI thread, so the gauge updates are posted to it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                _mainRef.SetHomeRailPressure(value_press);
                _mainRef.SetHomeRailPressureInc(value_press_inc);
                _mainRef.SetHomeTurboPressure(value_turbo_press);
                _mainRef.SetHomeTurboPressureInc(value_turbo_press_inc);
            });
        }

        /// <summary>
        /// Pushes the stored tuning to the module in a fixed order: map id, power percentage for
        /// that map, level values, then fuel quality, air temperature, humidity, heating, chip
        /// on/off and lock. The first parse or write error stops the rest and is only printed to
        /// the console.
        /// </summary>
        public void SetValueChipFromSetting(IDevice boardConnected)
        {
            try
            {
                //Set Chip id map
                Int32 mapSelected = Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_MAP_SELECTED));

                //Write power map selected
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_MAP_ID_32, 1, mapSelected, null, true);

                // The stored number is cast straight to the MapId enum; a number matching none of
                // the five cases below writes no power value.
                AppGlobals.MapId mapTypeId = (AppGlobals.MapId)mapSelected;

                //Set power value
                switch (mapTypeId)
                {
                    // Each map reads its own power setting and writes it as a single byte to the
                    // level-percentage characteristic.
                    case AppGlobals.MapId.Custom:
                        ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_PERC_32, 1, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_CUSTOM)), null, true);
                        break;
                    case AppGlobals.MapId.RacePlus:
                        ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_PERC_32, 1, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACEPLUS)), null, true);
                        break;
                    case AppGlobals.MapId.Race:
                        ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_PERC_32, 1, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_RACE)), null, true);
                        break;
                    case AppGlobals.MapId.Sport:
                        ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_PERC_32, 1, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_SPORT)), null, true);
                        break;
                    case AppGlobals.MapId.Eco:
                        ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_PERC_32, 1, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_POWER_VALUE_ECO)), null, true);
                        break;
                }

                // The page supplies the level values for the selected map; each one passes through
                // RefactorVariableValues and is rounded to a whole number before a 4-byte write.
                var mapValues = _mainRef.GetMapValues(mapTypeId);
                // Only a device named exactly "norrivan_app2" gets all 8 rail and 8 turbo levels. Every
                // other name gets the 5 older rail levels, on the same characteristics as the
                // first five.
                if(boardConnected.Name.ToLower() == AppGlobals.DEVICE_NORRIVAN_APP2)
                {
                    //Write Levels
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_1_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail1, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_2_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail2, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_3_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail3, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_4_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail4, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_5_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail5, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_6_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail6, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_7_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail7, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_8_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRail8, _mainRef), 0), null, true);

                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_1_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo1, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_2_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo2, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_3_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo3, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_4_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo4, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_5_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo5, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_6_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo6, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_7_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo7, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_8_CH_2_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelTurbo8, _mainRef), 0), null, true);
                }
                else
                {
                    // Older modules use the separate LevelRailOld1-5 values, not LevelRail1-5.
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_1_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld1, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_2_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld2, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_3_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld3, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_4_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld4, _mainRef), 0), null, true);
                    ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LEVEL_5_CH_1_32, 4, (int)Math.Round(ControlLogicHelper.RefactorVariableValues(mapValues.LevelRailOld5, _mainRef), 0), null, true);
                }

                // These four environment values are written as 4-byte integers; chip on/off and
                // lock go as single bytes.
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_FUEL_QUALITY_32, 4, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_FUEL_QUALITY)), null, true);
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_AIR_TEMPERATURE_32, 4, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_AIR_TEMPERATURE)), null, true);
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_HUMIDITY_32, 4, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HYGROMETRIC_RATE)), null, true);
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_HEATING_32, 4, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HEATING)), null, true);
                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_ON_OFF_32, 1, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_CHIP_ON_OFF)), null, true);
                // The stored lock is reset to 0 on every adoption, so the value written next is
                // always 0, whatever the lock switch showed.
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_LAST_LOCK_VALUE, 0.ToString());

                ControlLogicHelper.WriteValueGeneric(AppGlobals.UUID_SERVICE_BASE_32, AppGlobals.UUID_CHARACTERISTIC_LOCK_32, 1, Int32.Parse(AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_LAST_LOCK_VALUE)), null, true);

            }
            catch (Exception ex)
            {
                // Errors are only printed, not sent to crash reporting as elsewhere in this class,
                // and the adoption in DeviceToConnect goes on regardless.
                Console.WriteLine(ex);
            }
        }
    }
}
