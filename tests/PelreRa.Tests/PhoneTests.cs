using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PelreRa.Tests
{
    /// <summary>
    /// The app's jobs, run in the phone stand-in as a user runs them. Each test has its own phone.
    /// </summary>
    public class PhoneTests
    {
        /// <summary>
        /// A fresh install answered Demo, with the standard map code.
        /// </summary>
        static Phone StartInDemo(PhoneFolder folder)
        {
            // The constructor returns only after the first answer, so Screen already holds the
            // first-launch question here.
            var phone = new Phone(folder);
            Assert.Contains("ALERT Attenzione: Come vuoi collegarti?", phone.Screen);
            phone.Do("Demo");
            Assert.Contains("PROMPT Codice mappa", phone.Screen);
            // The map code 000000 is the one whose map file the first test later expects under
            // Documents/map.
            phone.Do("000000");
            return phone;
        }

        [Fact]
        public void FreshStartAsksHowToConnectThenRemembersTheAnswer()
        {
            using (var folder = new PhoneFolder())
            {
                using (var phone = StartInDemo(folder))
                    Assert.Contains("-- HomeView", phone.Screen);
                // These files are checked after the first phone is disposed (killed if still
                // running), so they must already exist once the map code was answered.
                Assert.True(File.Exists(Path.Combine(folder.Documents, "themes", "list", "skins.json")));
                Assert.True(File.Exists(Path.Combine(folder.Documents, "map", "000000.json")));
                Assert.Equal("1", folder.Settings["key_demo_active"]);

                // A second phone on the same folder must find the stored answer and skip the
                // question.
                using (var phone = new Phone(folder))
                    Assert.DoesNotContain("Come vuoi collegarti?", phone.Screen);
            }
        }

        [Fact]
        public void AnsweringBluetoothStartsTheScanEverySevenSeconds()
        {
            using (var folder = new PhoneFolder())
            using (var phone = new Phone(folder))
            {
                phone.Do("Bluetooth");
                phone.Do("000000");
                // Answering Bluetooth stores demo mode as off, the opposite of StartInDemo.
                Assert.Equal("0", folder.Settings["key_demo_active"]);
                phone.Tap("#BtnSetting");
                Assert.Contains("#BtnBluetooth \"CONNECT\"", phone.Screen);
                // 7.5 seconds is past the seven-second period, so the screen shown by the empty
                // line that follows should have the button in its searching state.
                System.Threading.Thread.Sleep(7500);
                Assert.Contains("#BtnBluetooth \"SEARCHING...\"", phone.Do(""));
            }
        }

        [Fact]
        public void BottomButtonsShowEachScreenAndBackGoesHomeThenAsksToLeave()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartInDemo(folder))
            {
                // Each entry gives a bottom button, the view header it must show and the icon that
                // turns on; back must return to HomeView with the home icon on again.
                foreach (var (button, view, icon) in new[] { ("#BtnMapping", "MappingView", "mapping_on"),
                    ("#BtnTemperature", "TemperatureView", "temperature_on"), ("#BtnSetting", "SettingView", "setting_on") })
                {
                    phone.Tap(button);
                    Assert.Contains("-- " + view, phone.Screen);
                    Assert.Contains(icon, phone.Screen);
                    Assert.Contains("home_off", phone.Screen);
                    Assert.Contains("-- HomeView", phone.Do("back"));
                    Assert.Contains("home_on", phone.Screen);
                }

                phone.Tap("#BtnMapping");
                phone.Tap("CustomClickedCommand");
                // The second tap takes its control number from the screen shown after the first
                // tap; ConfigCustomView is expected only after both.
                phone.Tap("CustomClickedCommand");
                Assert.Contains("-- ConfigCustomView", phone.Screen);
                Assert.Contains("-- MappingView", phone.Do("back"));

                phone.Tap("#BtnSetting");
                phone.Tap("#BtnAspect");
                Assert.Contains("-- SkinView", phone.Screen);
                // From SkinView, back brings up the exit alert instead of the settings screen; No
                // dismisses it so the same alert can be checked again from Home.
                Assert.Contains("ALERT Exit: Close the app?", phone.Do("back"));
                phone.Do("No");
                phone.Tap("#BtnHome");
                Assert.Contains("ALERT Exit: Close the app?", phone.Do("back"));
                phone.Do("Yes");
                // WaitForExit is true only if the process ended within the 10 seconds after Yes.
                Assert.True(phone.WaitForExit(10));
            }
        }

        /// <summary>
        /// Samples the rail needle until it has risen and come back down to its minimum.
        /// </summary>
        static void AssertRailNeedleRisesAndFalls(Phone phone)
        {
            var rail = new List<double>();
            // Sampling goes on while there are no samples, the needle has not yet risen above
            // -135, or the latest sample is still the top. For example -135, -120, -100, -110
            // stops after four samples: the max is -100 and the last is below it.
            for (int i = 0; i < 60 && (rail.Count == 0 || rail.Max() <= -135 || rail[rail.Count - 1] >= rail.Max()); i++)
            {
                // Sampled until the needle has fallen from a top; 60 samples span more than a whole
                // cycle (up to 50 ticks of 100 ms up and as many down), even a slow start.
                System.Threading.Thread.Sleep(250);
                phone.Do("");
                // Value throws if no #ArrowPressureRail line is shown, and gives 0 if the line
                // shows no rotation.
                rail.Add(phone.Value("#ArrowPressureRail", "rotation"));
            }
            // IndexOf finds the first sample equal to the max. If 60 samples pass without a fall,
            // these assertions fail with the whole series as the message.
            int top = rail.IndexOf(rail.Max());
            Assert.True(rail[top] > -135, string.Join(" ", rail));
            Assert.True(top < rail.Count - 1 && rail[rail.Count - 1] < rail[top], string.Join(" ", rail));
        }

        [Fact]
        public void DemoNeedlesRiseAndFallBack()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartInDemo(folder))
            {
                AssertRailNeedleRisesAndFalls(phone);
                // On the default board the turbo needle is shown next to the rail needle.
                Assert.Contains("#ArrowPressureTurbo", phone.Screen);
            }
        }

        [Fact]
        public void DemoOnAFiveLevelBoardMovesOnlyTheRailNeedles()
        {
            using (var folder = new PhoneFolder())
            {
                // The settings seeded before the start make the phone believe this board was
                // already connected, with 3.6.3 recorded as the last version launched.
                folder.WriteSettings(new Dictionary<string, string> { ["key_last_switchboard_connected"] = "norrivan_app", ["key_switchboard_bounded"] = "1" }, "3.6.3");
                using (var phone = new Phone(folder))
                {
                    // This answers the map-code prompt; the screen is not checked here.
                    phone.Do("000000");
                    phone.Do("board off");
                    phone.Tap("#BtnSetting");
                    phone.Toggle("#SwtDemo");
                    phone.Tap("#BtnHome");
                    AssertRailNeedleRisesAndFalls(phone);
                    Assert.Contains("#ArrowPressureIncRailOnly", phone.Screen);
                    Assert.DoesNotContain("#ArrowPressureTurbo", phone.Screen);
                }
            }
        }

        [Fact]
        public void StartFillsDefaultsOnAFreshInstallAndResetsRailAndTurboOnlyOnUpdatesFromBelow362()
        {
            using (var folder = new PhoneFolder())
            {
                // Starting and at once disposing is enough: the constructor has already waited for
                // the first screen, and the defaults are read only after that.
                using (new Phone(folder)) { }
                var fresh = folder.Settings;
                Assert.Equal("2", fresh["key_last_map_selected"]);
                Assert.Equal("5", fresh["key_power_value_eco"]);
                Assert.Equal("0", fresh["key_power_turbo_value_8"]);
                Assert.Equal(("50", "35", "50", "0", "1"), (fresh["key_fuel_quality"], fresh["key_air_temperature"],
                    fresh["key_hygrometric_rate"], fresh["key_heating"], fresh["key_chip_on_off"]));
                Assert.Equal(("001", "001", "norrivan_app2"), (fresh["key_theme_name"], fresh["key_theme_demo_name"], fresh["key_last_switchboard_connected"]));
            }

            // Each pair is the previous version and the rail and turbo value expected afterwards:
            // from 3.6.1 both are reset to 0, from 3.6.2 they keep 7.
            foreach (var (previous, rail) in new[] { ("3.6.1", "0"), ("3.6.2", "7") })
                using (var folder = new PhoneFolder())
                {
                    folder.WriteSettings(new Dictionary<string, string> { ["key_power_rail_value_3"] = "7", ["key_power_turbo_value_8"] = "7",
                        ["key_power_value_race"] = "8", ["key_last_map_selected"] = "3" }, previous);
                    using (new Phone(folder)) { }
                    var updated = folder.Settings;
                    Assert.Equal((rail, rail), (updated["key_power_rail_value_3"], updated["key_power_turbo_value_8"]));
                    // Values other than rail and turbo survive the update, and the rail label
                    // setting becomes 1 in both cases.
                    Assert.Equal(("8", "3", "1"), (updated["key_power_value_race"], updated["key_last_map_selected"], updated["key_label_rail_value"]));
                    Assert.True(File.Exists(Path.Combine(folder.Documents, "map", "000000.json")));
                }
        }

        [Fact]
        public void DemoSwitchStoresTheChoiceReloadsTheThemeAndZeroesTheNeedles()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartInDemo(folder))
            {
                // A theme 002 is placed on disk with its own background name, so a reload can be
                // told apart from the bundled theme by the #ImgSfondo line.
                string theme = Path.Combine(folder.Documents, "themes", "002", "MainPageViewModel");
                Directory.CreateDirectory(theme);
                File.WriteAllText(Path.Combine(theme, "MainPageViewModel.json"), "{ \"Sfondo\": \"sfondo_002\" }");
                phone.Tap("#BtnSetting");
                Assert.Contains("#SwtDemo on", phone.Screen);

                // The theme name is changed in settings.json behind the running app, so only a
                // reload triggered by the demo switch can pick it up.
                var settings = folder.Settings;
                settings["key_theme_name"] = "002";
                folder.WriteSettings(settings, "3.6.3");
                phone.Toggle("#SwtDemo");
                Assert.Equal("0", folder.Settings["key_demo_active"]);
                Assert.Contains("#ImgSfondo sfondo_002", phone.Screen);
                phone.Tap("#BtnHome");
                Assert.Equal(-135, phone.Value("#ArrowPressureRail", "rotation"));
                Assert.Equal(-135, phone.Value("#ArrowPressureRail", "rotation"));
                // After half a second and a fresh screen the turbo needle must still be at -135,
                // so the needles stay zeroed once demo mode is off.
                System.Threading.Thread.Sleep(500);
                phone.Do("");
                Assert.Equal(-135, phone.Value("#ArrowPressureTurbo", "rotation"));
            }
        }

        [Fact]
        public void ChipSwitchIsStoredAndAntiTheftSaysItIsDisabled()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartInDemo(folder))
            {
                phone.Tap("#BtnSetting");
                phone.Toggle("#SwtOnOff");
                // Turning the chip switch off is written to settings at once, before any other
                // step.
                Assert.Equal("0", folder.Settings["key_chip_on_off"]);
                Assert.Contains("#SwtOnOff off", phone.Screen);

                // The anti-theft switch answers with a toast and stays off.
                phone.Toggle("#SwtLock");
                Assert.Contains("toast: Questa funzione è momentaneamente disabilitata.", phone.Screen);
                Assert.Contains("#SwtLock off", phone.Screen);
            }
        }

        [Fact]
        public void FactoryResetClearsTheAppAndTheNextStartIsAFreshInstall()
        {
            using (var folder = new PhoneFolder())
            {
                using (var phone = StartInDemo(folder))
                {
                    // An extra theme folder is made before the reset, so its removal shows the
                    // reset cleared the themes.
                    Directory.CreateDirectory(Path.Combine(folder.Documents, "themes", "003"));
                    phone.Tap("#BtnSetting");
                    phone.Tap("#BtnResetSetting");
                    Assert.Contains("ALERT Attenzione: Sei sicuro di voler resettare", phone.Screen);
                    phone.Do("Sì");
                    Assert.Contains("toast: L' app si chiuderà automaticamente tra 3 secondi", phone.Screen);
                    // The toast announces three seconds; ten seconds leaves room for the delay and
                    // the exit.
                    Assert.True(phone.WaitForExit(10));
                    Assert.Contains("app closed", phone.Output);
                }
                // After the reset, settings.json must hold only the reset flag.
                Assert.Equal(new Dictionary<string, string> { ["key_reset_setting"] = "1" }, folder.Settings);
                Assert.False(Directory.Exists(Path.Combine(folder.Documents, "themes", "003")));
                string list = Path.Combine(folder.Documents, "themes", "list", "skins.json");
                // A longer list than the bundled one is on the phone when the reset start rewrites it.
                File.WriteAllText(list, File.ReadAllText(list).Replace(" ", "  "));

                // With that flag the next start asks how to connect, as a fresh install does.
                using (var phone = new Phone(folder))
                    Assert.Contains("ALERT Attenzione: Come vuoi collegarti?", phone.Screen);
                // The Version parsed from the list after that start must read 1.0.
                Assert.Equal("1.0", Newtonsoft.Json.JsonConvert.DeserializeObject<PelreRa.Classes.SkinJson>(File.ReadAllText(list)).Version);
            }
        }

        [Fact]
        public void HelpIconOpensTheGuideOfTheShownScreenInTheUsersLanguage()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartInDemo(folder))
            {
                phone.Tap("InfoIconTapped");
                Assert.Contains("== popup PopupInfo", phone.Screen);
                // The guide address carries the shown page and the language; the phone runs with
                // LANG en_US unless a test overrides it.
                Assert.Contains("#webInfo https://www.tuning-guide.example/norrivan-app/guide/home2/en/", phone.Screen);
                Assert.Contains("info_on", phone.Screen);
                phone.Do("close");
                Assert.DoesNotContain("PopupInfo", phone.Screen);
                Assert.Contains("info_off", phone.Screen);

                phone.Tap("InfoIconTapped");
                // Back while the popup is open closes it and stays on HomeView.
                phone.Do("back");
                Assert.DoesNotContain("PopupInfo", phone.Screen);
                Assert.Contains("-- HomeView", phone.Screen);
            }
            using (var folder = new PhoneFolder())
            {
                // The first phone only answers the first-launch questions, so the Italian start
                // skips them and asks only for the map code.
                using (var phone = StartInDemo(folder)) { }
                using (var phone = new Phone(folder, ("LANG", "it_IT.UTF-8")))
                {
                    phone.Do("000000");
                    phone.Tap("#BtnSetting");
                    phone.Tap("InfoIconTapped");
                    // The guide address now names the settings page and the Italian language.
                    Assert.Contains("guide/settings/it/", phone.Screen);
                }
            }
        }

        [Fact]
        public void VoiceSwitchStartsTheRecognizerAndAKeywordSelectsTheMode()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartInDemo(folder))
            {
                phone.Tap("#BtnSetting");
                phone.Toggle("#SwtVoice");
                Assert.Contains("voice: listening", phone.Screen);
                // Turning voice on is stored before any keyword is said.
                Assert.Equal("1", folder.Settings["key_is_audio_enabled"]);

                // The spoken keyword sport opens MappingView with the sport map at level 05 and
                // stores map 1, where a fresh install stores 2.
                phone.Do("say sport");
                Assert.Contains("-- MappingView", phone.Screen);
                Assert.Contains("map_sport", phone.Screen);
                Assert.Contains("#LblLevelPerc \"05\"", phone.Screen);
                Assert.Equal("1", folder.Settings["key_last_map_selected"]);

                phone.Tap("#BtnSetting");
                phone.Toggle("#SwtVoice");
                Assert.Contains("voice: stopped", phone.Screen);
                // Once the recognizer is stopped, a keyword gets the not-listening message instead
                // of changing the mode.
                Assert.Contains("voice: the recognizer is not listening", phone.Do("say eco"));
            }
        }
    }
}
