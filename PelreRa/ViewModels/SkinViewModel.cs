/*
 * View model for the skin list screen. LoadRemoteSkins gets a skin list file through the main page
 * and marks each skin as owned when its theme folder exists on disk. It then turns the list into
 * display rows whose button label (Select, Download, Unlock or Selected) encodes each skin's
 * state. When a row is tapped, ShowPopUpSkin acts on that label: it unlocks with a code checked by
 * the server, downloads the theme zip, or stores the choice in settings. After each of these it
 * reloads the list. Skins and SkinsToView are shared, cleared and rebuilt on every load, and
 * IsBusy stops loads from overlapping.
 */
using PelreRa.Classes;
using PelreRa.Classes.Themes;
using PelreRa.Helpers;
using PelreRa.Models;
using PelreRa.Pages;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelreRa.ViewModels
{
    public class SkinViewModel : BaseViewModel
    {
        /// <summary>
        /// Main page used for the skin-list version check, for going back to settings and for
        /// reloading the theme after a selection.
        /// </summary>
        MainPageApp _mainRef;
        private ObservableCollection<Skin> _skins = new ObservableCollection<Skin>();
        private ObservableCollection<SkinToView> skinsToViews = new ObservableCollection<SkinToView>();
        /// <summary>
        /// Loads this screen's theme before the commands are created. The skin list is not filled
        /// here and stays empty until RefreshSkinsAsync or LoadRemoteSkins runs.
        /// </summary>
        public SkinViewModel(MainPageApp mainRef)
        {
            _mainRef = mainRef;
            LoadTheme();

            // Replaces the collection made by the field initializer, so bindings must read Skins
            // after construction.
            this.Skins = new ObservableCollection<Skin>();

            RefreshCommand = new Command(async () => await RefreshSkinsAsync());
            UnlockSkinCommand = new Command<SkinToView>(ShowPopUpSkin);
            BackCommand = new Command(() => { this.Back(); });
        }

        private Skin selectedItem;
        private bool _isRefreshing;
        private SkinThemeConf _themeConf;

        public ICommand RefreshCommand { get; }
        public SkinThemeConf ThemeConf
        {
            get => _themeConf;
            set
            {
                SetProperty(ref _themeConf, value);
            }
        }

        public Command<Skin> SkinTapped { get; }

        public ObservableCollection<Skin> Skins
        {
            get => _skins;
            set => SetProperty(ref _skins, value);
        }

        /// <summary>
        /// Rows shown to the user, rebuilt from Skins on every load. A row's ButtonText alone
        /// decides what ShowPopUpSkin does when the row is tapped.
        /// </summary>
        public ObservableCollection<SkinToView> SkinsToView
        {
            get => skinsToViews;
            set => SetProperty(ref skinsToViews, value);
        }
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }
        private bool _isDownloading;

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set { SetProperty(ref _isDownloading, value); }
        }

        public Command UnlockSkinCommand { get; }
        public Command BackCommand { get; }


        public async Task LoadRemoteSkins()
        {
            // A call made while another load is running returns at once and leaves both lists
            // untouched.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Both lists are cleared before the connectivity check, so without internet access
                // the method ends with both lists empty.
                Skins.Clear();
                SkinsToView.Clear();

                string demoActive = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE);
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // A fixed version of 0.1 is passed as the current version. An empty Path in
                    // the result sends the code to the fallback list in HandleUriError.
                    var currVersion = new Version("0.1");
                    ResponseSkinVersion _result = await _mainRef.CheckListSkinVersion(currVersion);
                    if (_result.Path != "") {
                        string jsonList = System.IO.File.ReadAllText(_result.Path);
                        SkinJson fileSkin = JsonConvert.DeserializeObject<SkinJson>(jsonList);
                        foreach (Skin s in fileSkin.Skin)
                        {

                            string pathTheme = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                            // Outside demo mode a skin counts as owned when
                            // MyDocuments/themes/<code> exists. In demo mode the folder checked is
                            // themes/demo/<code>, and every skin is forced to free.
                            if (demoActive == "0")
                            {
                                pathTheme = System.IO.Path.Combine(pathTheme, "themes", s.Codice);
                            }
                            else
                            {
                                pathTheme = System.IO.Path.Combine(pathTheme, "themes", "demo", s.Codice);
                                s.Free = true;
                            }

                            if (System.IO.Directory.Exists(pathTheme))
                            {

                                s.Buyed = true;
                            }
                            else
                            {
                                s.Buyed = false;

                            }

                            Skins.Add(s);
                            List<Skin> skinsCopy = new List<Skin>(Skins);

                            for (int i = 0; i < skinsCopy.Count; i++)
                            {
                                this.Skins.Move(this.Skins.IndexOf(skinsCopy[i]), i);
                            }
                        }
                    }
                    else {
                        // Skins added by the fallback keep their deserialized Buyed and Free
                        // values, because the folder checks above are not applied to them.
                        HandleUriError();
                    }
                    // The row to mark as current comes from the normal theme setting, or from the
                    // demo theme setting when demo mode is "1".
                    string idCurrentTheme = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);
                    if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                    {
                        idCurrentTheme = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
                    }
                    if (demoActive == "1")
                    {
                        idCurrentTheme = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
                    }

                    foreach (Skin s in Skins)
                    {
                        // Every row starts transparent and bound to UnlockSkinCommand. The checks
                        // below choose only its label, except for the current theme.
                        SkinToView _skinToView = new SkinToView
                        {
                            Nome = s.Descrizione,
                            Codice = s.Codice,
                            ButtonBackgroundColor = Color.Transparent,
                            ButtonCommand = UnlockSkinCommand
                        };
                        // Labels are chosen in this order: owned gives Select; free gives Download
                        // or Select depending on the folder from ThemeHelper.GetThemePath;
                        // anything else gives Unlock. For example, a non-demo skin with no folder
                        // and Free false shows Unlock.
                        if (s.Buyed)
                        {
                            _skinToView.ButtonText = "Select";
                        }
                        else if (s.Free)
                        {
                            if (!System.IO.Directory.Exists(ThemeHelper.GetThemePath(s.Codice)))
                            {
                                _skinToView.ButtonText = "Download";
                            }
                            else
                            {
                                _skinToView.ButtonText = "Select";
                            }
                        }
                        else
                        {
                            _skinToView.ButtonText = "Unlock";
                        }

                        // Code 001 is always labelled Select, overriding Unlock or Download. If it
                        // is also the current theme, the next check still turns it into Selected.
                        if (s.Codice == "001")
                        {
                            _skinToView.ButtonText = "Select";
                        }

                        // The current theme's row gets the RedMainColor resource and a null
                        // command, so tapping it does nothing.
                        if (s.Codice == idCurrentTheme)
                        {
                            _skinToView.ButtonText = "Selected";
                            _skinToView.ButtonBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["RedMainColor"];
                            _skinToView.ButtonCommand = null;
                        }

                        SkinsToView.Add(_skinToView);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures such as a missing or malformed list file are sent to App Center
                // Crashes. The lists keep whatever was added before the failure.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// LoadRemoteSkins catches its own exceptions, so IsRefreshing is always reset. If a load
        /// is already running, the flag rises and falls at once.
        /// </summary>
        public async Task RefreshSkinsAsync()
        {
            IsRefreshing = true;
            await LoadRemoteSkins();
            IsRefreshing = false;
        }

        void Back()
        {
            this._mainRef.ShowSetting();
        }

        /// <summary>
        /// Acts on the tapped row's label, checked three times in turn on the same row object.
        /// Because Download rewrites the label to Downloading..., the Select check cannot also
        /// match on the same tap.
        /// </summary>
        private async void ShowPopUpSkin(SkinToView s)
        {
            string demoActive = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE);

            if (s.ButtonText == "Unlock")
            {
                // Unlocking needs BTDeviceBLEHelper.BTdeviceConnected to be non-null. Otherwise
                // only an error alert appears.
                if (BTDeviceBLEHelper.BTdeviceConnected != null)
                {
                    string code = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync("Codice sblocco Skin", "Inserisci il codice di sblocco delle skin, per acquistarlo scrivere a unlock@skins.example", accept: "Invia", cancel: "Annulla", maxLength: 6);
                    // Cancelling the prompt or leaving it empty sends nothing. Input is capped at
                    // 6 characters.
                    if (!String.IsNullOrEmpty(code))
                    {
                        await CheckSkinCode(code);
                    }
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore", "Collegati alla centralina prima di sbloccare nuove skin", "Ok");
                }
            }

            if (s.ButtonText == "Download")
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    s.ButtonText = "Downloading...";
                    // The demo themes folder is used unless the demo setting is exactly "0".
                    string pathTheme = ThemeHelper.GetFolderThemePathDemo();
                    if (demoActive == "0")
                    {
                        pathTheme = ThemeHelper.GetFolderThemePathReal();
                    }

                    if (!System.IO.Directory.Exists(pathTheme))
                    {
                        System.IO.Directory.CreateDirectory(pathTheme);
                    }
                    // The download is skipped when a subfolder matching the skin code already
                    // exists. In that case the row keeps its Downloading... label until the next
                    // refresh.
                    if (!System.IO.Directory.GetDirectories(pathTheme, s.Codice).Any())
                    {
                        await ThemeHelper.DownloadThemeHandler(s.Codice, AppGlobals.ServerUrl("https://www.skins.example/app/skins/zip/" + s.Codice + ".zip"));
                        // The refresh rebuilds the rows so that the downloaded skin shows Select.
                        await this.RefreshSkinsAsync();
                    }
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore", "Per scaricare una skin devi essere connsesso a internet.", "Ok");
                }
            }

            if (s.ButtonText == "Select")
            {
                if (demoActive == "1")
                {
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME, s.Codice);
                }
                else
                {
                    AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_THEME_NAME, s.Codice);
                }

                // Refreshing first relabels the chosen row Selected and disables its button.
                // ReloadTheme on the main page then applies the newly stored theme.
                await this.RefreshSkinsAsync();
            _mainRef.ReloadTheme();
            }
        }

        /// <summary>
        /// Checks an unlock code for the device id stored in settings, downloads every skin the
        /// server grants, then reloads the list. IsDownloading is true for the whole call.
        /// </summary>
        async Task CheckSkinCode(string codeSkin)
        {
            try
            {
                IsDownloading = true;
                // The code is upper-cased before sending, e.g. "ab12cd" becomes "AB12CD".
                string formattedCode = codeSkin.ToUpper();

                string idSwitchboard = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_IDENTIFY_SWITCHBOARD);
                HttpClient client = new HttpClient();
                var uri = new Uri(AppGlobals.ServerUrl("https://www.skins.example/app/skins/check_code.php?udid=" + idSwitchboard + "&code=" + formattedCode));
                var response = await client.GetAsync(uri);
                // A 404 from the primary host triggers one retry of the same query on the mirror
                // host. Any other failing status falls through and shows no message.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound) {
                    uri = new Uri(AppGlobals.ServerUrl("https://www.skins-mirror.example/app/skins/check_code.php?udid=" + idSwitchboard + "&code=" + formattedCode));
                    response = await client.GetAsync(uri);
                }
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    ResponseSkinCode _result = JsonConvert.DeserializeObject<ResponseSkinCode>(content);
                    // Error true in the server's JSON means the code was rejected, and only an
                    // alert is shown.
                    if (_result.Error)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore", "Codice inserito non valido.", "Ok");
                    }
                    else
                    {
                        string pathTheme = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                        pathTheme = System.IO.Path.Combine(pathTheme, "themes");
                        if (!System.IO.Directory.Exists(pathTheme))
                        {
                            System.IO.Directory.CreateDirectory(pathTheme);
                        }

                        // Skins is a pipe-separated list of codes. For example "002|007" downloads
                        // 002 and then 007, each only when MyDocuments/themes has no folder of
                        // that name. An empty string downloads nothing and skips the refresh.
                        if (_result.Skins != "")
                        {
                            string[] skins = _result.Skins.Split("|");

                            foreach (string skin in skins)
                            {
                                if (!System.IO.Directory.GetDirectories(pathTheme, skin).Any())
                                {
                                    await ThemeHelper.DownloadThemeHandler(skin, AppGlobals.ServerUrl("https://www.skins.example/app/skins/zip/" + skin.ToString() + ".zip"));
                                }
                            }

                            await this.RefreshSkinsAsync();
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Network, parsing and download failures all end here and are reported to App
                // Center Crashes without a message to the user.
                Crashes.TrackError(ex);
            }
            finally
            {
                // Reset in finally so that the downloading indicator clears even after a failure.
                IsDownloading = false;
            }

        }

        public ImageSource BackArrow
        {
            get => backArrow;
            set
            {
                SetProperty(ref backArrow, value);
            }
        }
        private ImageSource backArrow;


        /// <summary>
        /// With no name given, uses the theme setting, or the demo theme setting when demo mode is
        /// "1". Missing config on disk falls back to a default SkinThemeConf before images are
        /// filled in.
        /// </summary>
        public void LoadTheme(string themeName = null)
        {

            if (string.IsNullOrWhiteSpace(themeName))
            {
                themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_NAME);

                if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "1")
                {
                    themeName = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME);
                }
            }

            SkinThemeConf conf = ThemeHelper.GetThemeConfFromDisk<SkinThemeConf>(this.GetType().Name, themeName) ?? new SkinThemeConf();
            conf.PopulateImages(this.GetType().Name, themeName);

            ThemeConf = conf;
        }

        /// <summary>
        /// Fallback used when the version check returns no path. It adds the skins from the list
        /// file in the default theme folder, and adds nothing if that file does not exist.
        /// </summary>
        private void HandleUriError()
        {
            string pathTheme = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            pathTheme = System.IO.Path.Combine(pathTheme, ThemeHelper.THEME_SUBFOLDER, ThemeHelper.THEME_DEFAULT, AppGlobals.LIST_SKINS);
            if (System.IO.File.Exists(pathTheme))
            {

                string jsonList = System.IO.File.ReadAllText(pathTheme);

                SkinJson fileSkin = JsonConvert.DeserializeObject<SkinJson>(jsonList);

                foreach (Skin s in fileSkin.Skin)
                {
                    Skins.Add(s);
                }
            }


        }
    }
}
