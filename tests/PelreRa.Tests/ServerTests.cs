/*
 * End-to-end tests that run the app through a scripted Phone pointed at a local test server and
 * check what reaches the server, the board and the disk. A Phone is driven with Do for typed
 * answers and Tap or Toggle for controls, and waits on its screen text with ShowUntil and WaitFor;
 * the printed lines, such as ALERT, PROMPT and board writes marked "board <-", are what the
 * asserts match. Several tests open two Phones in turn over one PhoneFolder, so the settings and
 * files left by the first run are what the second run starts from.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using PelreRa.Classes;
using Xunit;

namespace PelreRa.Tests
{
    /// <summary>
    /// The jobs that reach the servers, run in the phone stand-in pointed at the server stand-in.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// Each run gets the test server's address under PELRERA_SERVER; other tests pass their own
        /// pairs, as the 404 case does with PELRERA_BOARD.
        /// </summary>
        static Phone StartWithServer(PhoneFolder folder) => new Phone(folder, ("PELRERA_SERVER", TestServer.Url));

        [Fact]
        public void PersonalMapIsDownloadedByCodeStoredAndUsedAndAnUnknownCodeIsAskedAgain()
        {
            using (var folder = new PhoneFolder())
            {
                using (var phone = StartWithServer(folder))
                {
                    // Choosing Bluetooth and entering code 999999, which the server does not know,
                    // ends in the connect-to-internet alert rather than a map.
                    phone.Do("Bluetooth");
                    Assert.Contains("ALERT Errore: Connettersi a internet", phone.Do("999999"));
                    // Dismissing the alert with an empty answer brings the map code prompt back so
                    // the user can try again.
                    Assert.Contains("PROMPT Codice mappa", phone.Do(""));
                    phone.Do("123456");
                    // A known code is kept twice: the code itself, and the downloaded map JSON
                    // whose Name equals the code.
                    Assert.Equal("123456", folder.Settings["key_code_map_personalized"]);
                    Assert.Equal("123456", JsonConvert.DeserializeObject<MapSettings>(folder.Settings["key_file_code_map_personalized"]).Name);
                    // The stored map must reach the board, so the run waits, with 25 as its limit,
                    // for this write.
                    phone.WaitFor("board <- 0xe21ee8b5 02000000", 25);
                }
                using (var phone = StartWithServer(folder))
                {
                    // Restarting on the same folder reuses the stored map: no alert or code prompt
                    // appears and the board still gets the same write.
                    Assert.DoesNotContain("ALERT", phone.Screen);
                    Assert.DoesNotContain("PROMPT", phone.Screen);
                    phone.WaitFor("board <- 0xe21ee8b5 02000000", 25);
                }
            }
        }

        [Fact]
        public void SkinsAreListedDownloadedAndSelectedAndAFailedDownloadSavesNothing()
        {
            using (var folder = new PhoneFolder())
            {
                using (var phone = StartWithServer(folder))
                {
                    // Demo mode with the bundled code starts without a board, and the aspect
                    // button shows its default color before any skin is chosen.
                    phone.Do("Demo");
                    phone.Do("000000");
                    phone.Tap("#BtnSetting");
                    Assert.Contains("#BtnAspect \"CHANGE\" color=#D20A10", phone.Screen);
                    phone.Tap("#BtnAspect");
                    phone.ShowUntil("-- SkinView");
                    // Eight skins are listed, each with a Selected or Download button.
                    Assert.Equal(8, Regex.Matches(phone.Screen, "Button \"(Selected|Download)\"").Count);

                    // Number gives the screen index of a skin's label, and the button one index
                    // higher is that skin's action; this first tap downloads into the demo theme
                    // folder and the button turns to Select.
                    phone.Do("tap " + (phone.Number("\"Light 1\"") + 1));
                    phone.ShowUntil("\"Light 1\"\n *\\d+ Button \"Select\"");
                    Assert.True(File.Exists(Path.Combine(folder.Documents, "themes", "demo", "002", "MainPageViewModel", "MainPageViewModel.json")));
                    // The second tap selects the skin, saved under key_theme_demo_name, after
                    // which the settings screen shows the skin's color and its 002 images.
                    phone.Do("tap " + (phone.Number("\"Light 1\"") + 1));
                    phone.ShowUntil("\"Light 1\"\n *\\d+ Button \"Selected\"");
                    Assert.Equal("002", folder.Settings["key_theme_demo_name"]);

                    phone.Tap("#BtnSetting");
                    Assert.Contains("#BtnAspect \"CHANGE\" color=#0A64D2", phone.Screen);
                    Assert.Contains("#ImgBtnSetting setting_on_002", phone.Screen);
                    Assert.Contains("chip_icon_002", phone.Screen);
                }
                // The second run uses a server built with status 404 and no board; the download of
                // "Dark 2" is requested once, leaves its folder with no files, and puts the button
                // back to Select or Download with the skin view still open.
                using (var missing = new StatusServer(404))
                using (var phone = new Phone(folder, ("PELRERA_SERVER", missing.Url), ("PELRERA_BOARD", "none")))
                {
                    phone.Tap("#BtnSetting");
                    phone.Tap("#BtnAspect");
                    phone.ShowUntil("-- SkinView");
                    phone.Do("tap " + (phone.Number("\"Dark 2\"") + 1));
                    phone.ShowUntil("\"Dark 2\"\n *\\d+ Button \"(Select|Download)\"");
                    Assert.Equal(1, missing.Requests("/app/skins/zip/003.zip"));
                    Assert.Empty(Directory.GetFiles(Path.Combine(folder.Documents, "themes", "demo", "003")));
                    Assert.Contains("-- SkinView", phone.Do(""));
                }
            }
        }

        [Fact]
        public void UnlockingASkinNeedsTheBoardAndTheServerRefusesTheCode()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartWithServer(folder))
            {
                // With the demo switch turned off, tapping the "Dark 2" skin before any board is
                // connected only raises the connect-first alert.
                phone.Do("Demo");
                phone.Do("000000");
                phone.Tap("#BtnSetting");
                phone.Toggle("#SwtDemo");
                phone.Tap("#BtnAspect");
                phone.ShowUntil("-- SkinView");
                phone.Do("tap " + (phone.Number("\"Dark 2\"") + 1));
                Assert.Contains("ALERT Errore: Collegati alla centralina prima di sbloccare nuove skin", phone.Screen);
                phone.Do("");

                phone.Tap("#BtnSetting");
                phone.Tap("#BtnBluetooth");
                // Once the write to 0x76a63823 appears the board counts as connected, and the same
                // tap now asks for an unlock code.
                phone.WaitFor("board <- 0x76a63823");
                phone.Tap("#BtnSetting");
                phone.Tap("#BtnAspect");
                phone.ShowUntil("-- SkinView");
                phone.Do("tap " + (phone.Number("\"Dark 2\"") + 1));
                Assert.Contains("PROMPT Codice sblocco Skin", phone.Screen);
                // The code is sent upper-cased, abc123 becoming ABC123, together with a udid; the
                // server replies 200, yet the app reports the code invalid and creates no
                // themes/003 folder.
                phone.Do("abc123");
                phone.WaitFor("ALERT Errore: Codice inserito non valido.");
                Assert.Contains("GET /app/skins/check_code.php?udid=b0a2d000-3ffe-4037-ad2b-f16fbf4c7689&code=ABC123 200", TestServer.Requests);
                Assert.False(Directory.Exists(Path.Combine(folder.Documents, "themes", "003")));
            }
        }

        [Fact]
        public void ANewerSkinListAtStartDownloadsTheLocalSkinsAgain()
        {
            using (var folder = new PhoneFolder())
            {
                using (var phone = StartWithServer(folder))
                {
                    phone.Do("Demo");
                    phone.Do("000000");
                }
                // The first run leaves the skin list at version 1.1, and rewriting it to 1.0 makes
                // the local list older than the one served.
                string list = Path.Combine(folder.Documents, "themes", "list", "skins.json");
                File.WriteAllText(list, File.ReadAllText(list).Replace("\"1.1\"", "\"1.0\""));
                string demo001 = Path.Combine(folder.Documents, "themes", "demo", "001");
                string real005 = Path.Combine(folder.Documents, "themes", "005");
                // An old file is planted in one demo skin and one real skin so that a fresh
                // download can be told apart from the old contents.
                foreach (var skin in new[] { demo001, real005 })
                {
                    Directory.CreateDirectory(skin);
                    File.WriteAllText(Path.Combine(skin, "old.txt"), "");
                }

                using (var phone = StartWithServer(folder))
                {
                    // At start-up the list must be replaced with version 1.1 and both skins
                    // downloaded again, which removes the planted files and writes a new
                    // HomeViewModel config.
                    phone.ShowUntil("#ImgSfondo sfondo_001");
                    Assert.Equal("1.1", JsonConvert.DeserializeObject<SkinJson>(File.ReadAllText(list)).Version);
                    foreach (var skin in new[] { demo001, real005 })
                    {
                        Assert.False(File.Exists(Path.Combine(skin, "old.txt")));
                        Assert.True(File.Exists(Path.Combine(skin, "HomeViewModel", "HomeViewModel.json")));
                    }
                }
            }
        }
    }
}
