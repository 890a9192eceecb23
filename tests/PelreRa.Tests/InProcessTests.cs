/*
 * Tests app classes directly rather than through the screen. Every touch of app state is posted to
 * one MainLoop running on a background thread, and OnPhone blocks the test until that work
 * finishes, handing back its result or exception. The loop starts once for the whole class and
 * connects the Bluetooth helper to Simulator.Board, and the main page is built once on first use.
 * Tests share both, which is why tests that disconnect the board or change the demo setting
 * restore them before finishing. Console output is collected in Printed so that tests can find
 * board writes in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Host;
using PelreRa.Classes;
using PelreRa.Helpers;
using PelreRa.Models;
using PelreRa.Pages;
using PelreRa.ViewModels;
using PelreRa.Views;
using Plugin.BLE;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace PelreRa.Tests
{
    /// <summary>
    /// Parts of the app that no screen reaches, run in this process on the phone's main thread
    /// and platform (the host's): the Bluetooth job queue and the reads built on it, against the
    /// board stand-in, and the app's pages built on a phone folder of their own.
    /// </summary>
    public class InProcessTests
    {
        /// <summary>
        /// Both Console.Out and Console.Error are redirected here through TextWriter.Synchronized,
        /// because the loop thread and test threads write at the same time.
        /// </summary>
        static readonly StringWriter Printed = new StringWriter();
        /// <summary>
        /// The static initializer runs Start once, before any test first touches Loop.
        /// </summary>
        static readonly MainLoop Loop = Start();

        static MainLoop Start()
        {
            Console.SetOut(TextWriter.Synchronized(Printed));
            Console.SetError(TextWriter.Synchronized(Printed));
            var loop = new MainLoop();
            // A background thread does not keep the test process alive after the tests end.
            new Thread(loop.Run) { IsBackground = true }.Start();
            loop.Post(async _ =>
            {
                Platform.Init(loop);
                // An empty job list has to exist before the queue is used, and
                // UseCharacteristicValue is started without being awaited. BTdeviceConnected is
                // set only after the connect completes, which is why each test first waits for it
                // to be non-null.
                BTDeviceBLEHelper.ListQueueCharac = new List<ParameterJobModel>();
                _ = BTDeviceBLEHelper.UseCharacteristicValue();
                await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(Simulator.Board);
                BTDeviceBLEHelper.BTdeviceConnected = Simulator.Board;
            }, null);
            return loop;
        }

        static void OnPhone(Action action) => OnPhone(() => { action(); return Task.FromResult(true); });

        /// <summary>
        /// The TaskCompletionSource carries the posted action's result or exception back to the
        /// test thread, which blocks on Result. A failure therefore surfaces wrapped in an
        /// AggregateException.
        /// </summary>
        static T OnPhone<T>(Func<Task<T>> action)
        {
            var result = new TaskCompletionSource<T>();
            Loop.Post(async () =>
            {
                try { result.SetResult(await action()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.Result;
        }

        /// <summary>
        /// Lazy builds the app on the first test that asks for it and then keeps the same folder
        /// and page for the others.
        /// </summary>
        static readonly Lazy<(PhoneFolder Folder, MainPageApp Page)> App = new Lazy<(PhoneFolder, MainPageApp)>(StartApp);
        static readonly List<string> Alerts = new List<string>();
        static string PromptAnswer;

        /// <summary>
        /// The app's main page on a phone that has used it before, built as the app builds it (no
        /// board connected meanwhile); alerts are recorded and prompts answered with PromptAnswer.
        /// </summary>
        static (PhoneFolder, MainPageApp) StartApp()
        {
            var folder = new PhoneFolder();
            // Settings for a returning user (version 3.6.3): chip on, map 2, theme 001, demo and
            // audio off.
            folder.WriteSettings(new Dictionary<string, string> { ["key_last_lock_value"] = "0", ["key_chip_on_off"] = "1",
                ["key_last_map_selected"] = "2", ["key_power_value_race"] = "5", ["key_fuel_quality"] = "50", ["key_air_temperature"] = "35",
                ["key_hygrometric_rate"] = "50", ["key_heating"] = "0", ["key_is_audio_enabled"] = "0", ["key_demo_active"] = "0",
                ["key_theme_name"] = "001", ["key_theme_demo_name"] = "001" }, "3.6.3");
            MainPageApp page = null;
            OnPhone(() =>
            {
                HeadServices.Register();
                // Every alert is recorded as "title: message" and answered false. Prompts are
                // answered with PromptAnswer as it stands at the moment they are shown.
                MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (sender, alert) =>
                {
                    Alerts.Add(alert.Title + ": " + alert.Message);
                    alert.SetResult(false);
                });
                MessagingCenter.Subscribe<Page, PromptArguments>(Alerts, Page.PromptSignalName, (sender, prompt) => prompt.SetResult(PromptAnswer));
                var board = BTDeviceBLEHelper.BTdeviceConnected;
                // The connected board is hidden while App and MainPageApp are built, so they start
                // as with no board connected, and then it is put back for the other tests.
                BTDeviceBLEHelper.BTdeviceConnected = null;
                var app = new PelreRa.App();
                app.MainPage = page = new MainPageApp { IsPlatformEnabled = true };
                BTDeviceBLEHelper.BTdeviceConnected = board;
            });
            return (folder, page);
        }

        /// <summary>
        /// The app's phone folder, made the home folder again, and its main page.
        /// </summary>
        static MainPageApp AppPage(string server)
        {
            // Settings are read from the HOME folder on each call, and other phone folders may
            // have become home since, so HOME is pointed back at this app's folder. PELRERA_SERVER
            // picks the server that the app's requests go to.
            Environment.SetEnvironmentVariable("HOME", App.Value.Folder.Path);
            Environment.SetEnvironmentVariable("PELRERA_SERVER", server);
            return App.Value.Page;
        }

        static string Output { get { lock (Printed) return Printed.ToString(); } }

        /// <summary>
        /// Polls every 20 ms for up to 5 s. A timeout fails with everything printed so far.
        /// </summary>
        static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "gave up waiting; printed:\n" + Output);
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void StartJobsGoFirstAndAFailingJobIsDropped()
        {
            WaitUntil(() => BTDeviceBLEHelper.BTdeviceConnected != null);
            // Only output printed after this point is examined.
            int from = Output.Length;
            OnPhone(() =>
            {
                // This job is queued directly with no value to write; the test expects it to be
                // reported with its fields and dropped without reaching the board.
                BTDeviceBLEHelper.ListQueueCharac.Add(new ParameterJobModel { ServiceUUID = "0x27836ab2", CharacteristicUUID = "0x76a63823" });
                ControlLogicHelper.WriteValueGeneric("0x27836ab2", "0x24cb188d", 1, 3);
                // The final true marks this write as a start job, so 07 must be written before the
                // 03 queued ahead of it.
                ControlLogicHelper.WriteValueGeneric("0x27836ab2", "0x5277d092", 1, 7, null, true);
            });
            WaitUntil(() => Output.Contains("board <- 0x24cb188d 03"));
            string printed = Output.Substring(from);
            Assert.True(printed.IndexOf("board <- 0x5277d092 07") < printed.IndexOf("board <- 0x24cb188d 03"), printed);
            Assert.Contains("CharacteristicUUID=0x76a63823", printed);
            Assert.DoesNotContain("board <- 0x76a63823", printed);
        }

        [Fact]
        public void JobsAreDroppedWhileNoBoardIsConnected()
        {
            WaitUntil(() => BTDeviceBLEHelper.BTdeviceConnected != null);
            OnPhone(() =>
            {
                // With no board connected, the write is dropped and the queue is left empty. The
                // test also checks that reconnecting does not send it later (77 would appear as
                // 4d000000).
                BTDeviceBLEHelper.BTdeviceConnected = null;
                ControlLogicHelper.WriteValueGeneric("0x27836ab2", "0xe21ee887", 4, 77);
            });
            Thread.Sleep(100);
            OnPhone(() =>
            {
                Assert.Empty(BTDeviceBLEHelper.ListQueueCharac);
                BTDeviceBLEHelper.BTdeviceConnected = Simulator.Board;
            });
            Thread.Sleep(100);
            Assert.DoesNotContain("board <- 0xe21ee887 4d000000", Output);
        }

        [Fact]
        public void FirmwareIsReadAgainWhileItReadsZeroOrLess()
        {
            WaitUntil(() => BTDeviceBLEHelper.BTdeviceConnected != null);
            var firmware = new List<int>();
            var mode = new List<int>();
            OnPhone(() =>
            {
                // Both reads arrive as four zero bytes. The firmware read is repeated and its
                // second value, 0x0203, comes from the board, while the mode read reports its zero
                // once and stops.
                ControlLogicHelper.CompleteRead(new ParameterJobModel { ServiceUUID = "0x27836ab2", CharacteristicUUID = "0xcd2f12b3",
                    LenghtPar = 4, NewValue = new byte[4], MethodObj = firmware.Add });
                ControlLogicHelper.CompleteRead(new ParameterJobModel { ServiceUUID = "0x27836ab2", CharacteristicUUID = "0x24cb188d",
                    LenghtPar = 4, NewValue = new byte[4], MethodObj = mode.Add });
            });
            WaitUntil(() => { lock (firmware) return firmware.Count == 2; });
            Assert.Equal(new[] { 0, 0x0203 }, firmware);
            Thread.Sleep(100);
            Assert.Equal(new[] { 0 }, mode);
        }

        [Fact]
        public void AGaugeShowsTheValueReadFromTheBoardAndWritesBackWhatIsPanned()
        {
            WaitUntil(() => BTDeviceBLEHelper.BTdeviceConnected != null);
            GaugeView gauge = null;
            bool written = false;
            OnPhone(() =>
            {
                // The gauge covers 0..100. Writing 60 and reading it back should turn the arrow to
                // 106.4.
                gauge = new GaugeView("Fuel quality", 0, 100, 0, 100, 10, true, false);
                ControlLogicHelper.WriteValueGeneric("0x27836ab2", "0xcd2f12b2", 4, 60);
                ControlLogicHelper.ReadValueGauge(gauge, "0x27836ab2", "0xcd2f12b2", 4);
            });
            WaitUntil(() => Math.Abs(gauge.ArrowRotation - 106.4) < 0.01);

            OnPhone(() =>
            {
                // A pan of 50 between Started and Completed moves the value to 84.39, which the
                // board receives as 84, 0x54.
                gauge.PanUpdatedWorker(new PanUpdatedEventArgs(GestureStatus.Started, 1));
                gauge.PanUpdatedWorker(new PanUpdatedEventArgs(GestureStatus.Running, 1, 50, 0));
                gauge.PanUpdatedWorker(new PanUpdatedEventArgs(GestureStatus.Completed, 1));
                ControlLogicHelper.WriteValueGauge(gauge, "0x27836ab2", "0xcd2f12b2", 4, () => written = true);
            });
            // The callback passed to WriteValueGauge has run by the time OnPhone returns.
            Assert.True(written);
            Assert.Equal(84.39, gauge.GetSliderValue(), 2);
            WaitUntil(() => Output.Contains("board <- 0xcd2f12b2 54000000"));
        }

        [Fact]
        public void GaugeAndSliderTakeARangeThatDoesNotStartAtZero()
        {
            AppPage(TestServer.Closed);
            OnPhone(() =>
            {
                var gauge = new GaugeView("Air temperature", -20, 50, -20, 50, 10, true, false);
                // On a -20..50 range the minimum gives a rotation of 8, and a pan with no movement
                // leaves 15 unchanged, so the offset from zero is kept both ways.
                gauge.SetSliderValue(-20);
                Assert.Equal(8, gauge.ArrowRotation, 2);
                gauge.SetSliderValue(15);
                gauge.PanUpdatedWorker(new PanUpdatedEventArgs(GestureStatus.Started, 1));
                gauge.PanUpdatedWorker(new PanUpdatedEventArgs(GestureStatus.Completed, 1));
                Assert.Equal(15, gauge.GetSliderValue(), 2);

                // A slider whose range starts at 10 reports 10 as its value.
                Assert.Equal(10, new SliderView(10, 40, 10, 40, 5, true, false).GetSliderValue());
            });
        }

        [Fact]
        public void VoiceUnlockCodeIsRefusedByTheServerAndAnEmptyAnswerTurnsVoiceOff()
        {
            var setting = (SettingView)AppPage(TestServer.Url).GetContentViewByName(nameof(SettingView));
            var voice = setting.FindByName<Switch>("SwtVoice");
            // The first answer goes to the server, which refuses it and raises an alert. An empty
            // answer just turns voice off without an alert. Both leave the switch off and the
            // setting at "0".
            foreach (var (answer, alert) in new[] { ("abc123", "Errore: Codice inserito non valido, riprova tra qualche secondo."), ("", null) })
            {
                OnPhone(() => { Alerts.Clear(); voice.IsToggled = true; });
                Assert.Equal("1", AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED));
                PromptAnswer = answer;
                OnPhone(async () => { await setting.HandleSwitchToggled(); return true; });
                Assert.False(voice.IsToggled);
                Assert.Equal("0", AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_IS_AUDIO_ENABLED));
                Assert.Equal(alert == null ? new string[0] : new[] { alert }, Alerts);
            }
            // The code is sent in upper case with an empty udid, and the server answers 200 even
            // when it refuses.
            Assert.Contains("/norrivan-app/check_code.php?udid=&code=ABC123 200", TestServer.Requests);
        }

        [Fact]
        public async Task FaqComesFromTheServerElseFromTheBundledList()
        {
            Environment.SetEnvironmentVariable("PELRERA_SERVER", TestServer.Url);
            // The FAQ from the test server begins with the map-code question.
            Assert.Equal("Where do I find the map code?", (await XmlHelper.LoadFaqsFromXML()).First().Question);
            using (var missing = new StatusServer(404))
                foreach (var server in new[] { TestServer.Closed, missing.Url })
                {
                    Environment.SetEnvironmentVariable("PELRERA_SERVER", server);
                    var faqs = await XmlHelper.LoadFaqsFromXML();
                    Assert.Equal(3, faqs.Count);
                    Assert.Equal("How do I connect the board?", faqs[0].Question);
                }
        }

        static string LocalSkinList()
        {
            // The local skin list lives in the folder's Documents under themes/list. Its folder is
            // created so that tests can write the file.
            string list = Path.Combine(App.Value.Folder.Documents, "themes", "list", "skins.json");
            Directory.CreateDirectory(Path.GetDirectoryName(list));
            return list;
        }

        [Fact]
        public void SkinListIsReplacedOnlyByANewerListWhenTheLocalOneIsAtTheMinimum()
        {
            var page = AppPage(TestServer.Url);
            string list = LocalSkinList();
            File.Delete(list);
            // With no local list there is nothing to compare, so the result is an empty path and
            // no update.
            var none = OnPhone(() => page.CheckListSkinVersion(new Version("1.0")));
            Assert.Equal(("", false), (none.Path, none.Updated));

            // Only a local list at version 1.0, the minimum passed in, is replaced by the server's
            // 1.1. Lists at 1.1 and 0.9 stay as they were.
            foreach (var (local, updated) in new[] { ("1.0", true), ("1.1", false), ("0.9", false) })
            {
                File.WriteAllText(list, "{ \"Version\": \"" + local + "\", \"Skin\": [] }");
                var result = OnPhone(() => page.CheckListSkinVersion(new Version("1.0")));
                Assert.Equal((list, updated), (result.Path, result.Updated));
                Assert.Equal(updated ? "1.1" : local, Newtonsoft.Json.JsonConvert.DeserializeObject<SkinJson>(File.ReadAllText(list)).Version);
            }
        }

        [Fact]
        public void SkinListTriesTheSecondAddressOnlyAfterA404AndKeepsTheLocalListWhenTheDownloadFails()
        {
            // A 404 on the first address leads to a second request, while a 500 does not. In every
            // case Updated is false and the local list still reads 1.0.
            foreach (var (status, requests, newer) in new[] { (404, 2, (string)null), (500, 1, null), (500, 2, "{ \"Version\": \"2.0\" }") })
                using (var server = new StatusServer(status, newer))
                {
                    var page = AppPage(server.Url);
                    File.WriteAllText(LocalSkinList(), "{ \"Version\": \"1.0\", \"Skin\": [] }");
                    Assert.False(OnPhone(() => page.CheckListSkinVersion(new Version("1.0"))).Updated);
                    Assert.Equal(requests, server.Requests("/app/skins/skins.json"));
                    Assert.Equal("1.0", Newtonsoft.Json.JsonConvert.DeserializeObject<SkinJson>(File.ReadAllText(LocalSkinList())).Version);
                }
        }

        [Fact]
        public void SkinButtonsSayWhatATapDoes()
        {
            var page = AppPage(TestServer.Url);
            string themes = Path.Combine(App.Value.Folder.Documents, "themes");
            // Skin 002 is free, 003 and 005 are present in the themes folder, 003 is the selected
            // theme, and 002 is the demo theme.
            File.WriteAllText(LocalSkinList(), "{ \"Version\": \"9.0\", \"Skin\": [ { \"Codice\": \"001\" }, { \"Codice\": \"002\", \"Free\": true }, "
                + "{ \"Codice\": \"003\" }, { \"Codice\": \"004\" }, { \"Codice\": \"005\" } ] }");
            Directory.CreateDirectory(Path.Combine(themes, "003"));
            Directory.CreateDirectory(Path.Combine(themes, "005"));
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_THEME_NAME, "003");
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_THEME_DEMO_NAME, "002");
            // Outside demo mode, present skins show Select or Selected, the free one shows
            // Download and the others show Unlock. In demo mode only 001 and the demo skin 002 are
            // selectable, and the rest show Download.
            foreach (var (demo, buttons) in new[] { ("0", "001 Select, 002 Download, 003 Selected, 004 Unlock, 005 Select"),
                ("1", "001 Select, 002 Selected, 003 Download, 004 Download, 005 Download") })
            {
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE, demo);
                Assert.Equal(buttons, OnPhone(async () =>
                {
                    var skins = new SkinViewModel(page);
                    await skins.LoadRemoteSkins();
                    return string.Join(", ", skins.SkinsToView.Select(v => v.Codice + " " + v.ButtonText));
                }));
            }
            // Demo mode is switched back off because the settings belong to the shared app.
            AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE, "0");
        }
    }
}
