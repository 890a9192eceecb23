/*
 * Drives the app end to end through Phone and PhoneFolder with a Bluetooth board in range. Each
 * test seeds a phone folder or leaves it empty, starts the app on it, then taps controls and types
 * commands while reading the rendered screen, the printed output and the stored settings. Every
 * value the app sends to the board shows in the output as "board <- " followed by the
 * characteristic and its bytes in hex, and LastWrite picks the latest of these. StartConnected
 * walks a fresh install to a connection by hand, while StartKnownPhone seeds settings so that the
 * app scans and connects on its own at start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PelreRa.Tests
{
    /// <summary>
    /// The jobs that talk to the board, run in the phone stand-in with the board stand-in in range.
    /// </summary>
    public class BoardTests
    {
        /// <summary>
        /// A fresh install answered Bluetooth, connected from Settings and back on Home.
        /// </summary>
        static Phone StartConnected(PhoneFolder folder, params (string, string)[] environment)
        {
            var phone = new Phone(folder, environment);
            phone.Do("Bluetooth");
            phone.Do("000000");
            phone.Tap("#BtnSetting");
            phone.Tap("#BtnBluetooth");
            // The first write on 0x76a63823 is what these tests take as the sign that a connection
            // has been made.
            phone.WaitFor("board <- 0x76a63823");
            // Waits for the home view that the app shows again once the connection is done, so
            // callers start from Home.
            phone.ShowUntil("-- HomeView");
            return phone;
        }

        /// <summary>
        /// A phone that has used the app before, with the standard map stored (its turbo factors
        /// given) and no board bound yet: it scans at start and connects to the board in range.
        /// </summary>
        static Phone StartKnownPhone(PhoneFolder folder, double turboFactor = 0, params (string, string)[] environment)
        {
            // The bundled map is patched as text. With the default factor of 0 the replacement
            // leaves it unchanged, and InvariantCulture keeps 1.5 as "1.5" and not "1,5" under a
            // comma-decimal culture, so the JSON stays valid.
            string map;
            using (var stream = typeof(App).Assembly.GetManifestResourceStream("PelreRa.Json.000000.json"))
            using (var reader = new System.IO.StreamReader(stream))
                map = reader.ReadToEnd().Replace("\"FattoreValoreTurbo\": 0", "\"FattoreValoreTurbo\": " + turboFactor.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Stores the power value 5 for each of the five modes, which
            // MappingWritesTheModeThePowerLevelAndTheMapLevels later expects to find.
            var settings = new[] { "eco", "sport", "race", "raceplus", "custom" }.ToDictionary(mode => "key_power_value_" + mode, mode => "5");
            settings["key_code_map_personalized"] = "000000";
            settings["key_file_code_map_personalized"] = map;
            settings["key_switchboard_bounded"] = "0";
            // The settings are written before the Phone starts, so the app reads them at launch as
            // a returning user's data.
            folder.WriteSettings(settings, "3.6.3");
            var phone = new Phone(folder, environment);
            phone.WaitFor("board <- 0x76a63823");
            // The home view is only accepted once it contains the turbo needle, so tests can read
            // turbo rotations right away.
            phone.ShowUntil("-- HomeView[^>]*#ArrowPressureTurbo");
            return phone;
        }

        /// <summary>
        /// The last value the board was sent on a characteristic, as hex bytes.
        /// </summary>
        static string LastWrite(Phone phone, string characteristic) =>
            Regex.Matches(phone.Output, "board <- " + characteristic + " ([0-9a-f]+)").Cast<Match>().Last().Groups[1].Value;

        [Fact]
        public void ConnectSendsEverySettingStoresTheFirmwareAndDisconnects()
        {
            using (var folder = new PhoneFolder())
            using (var phone = new Phone(folder))
            {
                phone.Do("Bluetooth");
                phone.Do("000000");
                phone.Tap("#BtnSetting");
                Assert.Contains("#SwtVoice off", phone.Screen);
                // Audio enabled meanwhile: the firmware's version text, once read, refreshes the switch.
                var stored = folder.Settings;
                stored["key_is_audio_enabled"] = "1";
                folder.WriteSettings(stored, "3.6.3");
                // The button text reads "SEARCHING..." straight after the tap, before any device
                // is found.
                Assert.Contains("#BtnBluetooth \"SEARCHING...\"", phone.Tap("#BtnBluetooth"));
                phone.WaitFor("bt device: norrivan_app2");
                phone.WaitFor("board <- 0x76a63823 00");
                // A full connect writes each of these settings once. Values are little-endian hex,
                // so "32000000" is 50 and "0f000000" is 15.
                foreach (var write in new[] { "0x24cb188d 02", "0x5277d092 05", "0xe21ee8c6 01000000", "0xe21ee887 01000000",
                    "0xcd2f12b2 32000000", "0xd29b5427 0f000000", "0xe53a9109 32000000", "0xb534eab9 00000000", "0x08070893 01" })
                    Assert.Contains("board <- " + write, phone.Output);
                // The firmware value and the board's identifier are stored asynchronously, so the
                // test polls for them rather than reading once.
                folder.WaitForSetting("key_last_switchboard_version_connected", "515");
                folder.WaitForSetting("key_identify_switchboard", "b0a2d000-3ffe-4037-ad2b-f16fbf4c7689");
                Assert.Equal("1", folder.Settings["key_switchboard_bounded"]);
                phone.WaitFor("voice: listening");

                Assert.Contains("-- HomeView", phone.Do(""));
                phone.Tap("#BtnSetting");
                // The switch now reads on because key_is_audio_enabled was set to "1" while the
                // settings view was already open.
                Assert.Contains("#SwtVoice on", phone.Screen);
                phone.ShowUntil("#BtnBluetooth \"DISCONNECT\"");
                phone.Tap("#BtnBluetooth");
                Assert.Contains("#BtnBluetooth \"CONNECT\"", phone.Screen);
                phone.Tap("#BtnHome");
                // After the disconnect, both needles sit at -135, the bottom of their sweep.
                Assert.Equal(-135, phone.Value("#ArrowPressureRail", "rotation"));
                Assert.Equal(-135, phone.Value("#ArrowPressureIncTurbo", "rotation"));
            }
        }
    

        [Fact]
        public void ALostConnectionRestartsTheScanCycleWhichReconnects()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartKnownPhone(folder))
            {
                // Switching the board off drops the link. The rail needle falls to -135 and
                // Settings offers CONNECT again.
                phone.Do("board off");
                Assert.Equal(-135, phone.Value("#ArrowPressureRail", "rotation"));
                Assert.Contains("#BtnBluetooth \"CONNECT\"", phone.Tap("#BtnSetting"));
                phone.Do("board on");
                // The {2} quantifier requires a second connect write after the first one made at
                // start, which proves that the scan cycle reconnected; the wait is given a longer
                // limit of 25.
                phone.WaitFor("(board <- 0x76a63823[\\s\\S]*){2}", 25);
            }
        }

        [Fact]
        public void BluetoothOffStopsEverythingAndResumeScansAgain()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartKnownPhone(folder))
            {
                phone.Do("bluetooth off");
                Assert.Equal(-135, phone.Value("#ArrowPressureTurbo", "rotation"));
                phone.Tap("#BtnSetting");
                // With Bluetooth off, the settings button is both relabelled and disabled.
                Assert.Matches("#BtnBluetooth \"BLUETOOTH OFF\".*\\(disabled\\)", phone.Screen);
                phone.Do("bluetooth on");
                phone.Do("sleep");
                // Resume after sleep starts a new scan, shown at once as SEARCHING...
                Assert.Contains("#BtnBluetooth \"SEARCHING...\"", phone.Do("resume"));
                phone.WaitFor("(board <- 0x76a63823[\\s\\S]*){2}", 15);
            }
        }

        [Fact]
        public void AFiveLevelBoardSwitchesTheAppToFiveLevelsWithoutTurbo()
        {
            using (var folder = new PhoneFolder())
            using (var phone = new Phone(folder, ("PELRERA_BOARD", "norrivan_app")))
            {
                phone.Do("Bluetooth");
                phone.Do("000000");
                phone.WaitFor("board <- 0x76a63823", 25);
                Assert.Equal("norrivan_app", folder.Settings["key_last_switchboard_connected"]);
                // The 0xe21ee883 characteristic is written but the turbo one, 0xe21ee880, is never
                // written, and Home later shows the rail-only needle with no turbo needle.
                Assert.Contains("board <- 0xe21ee883", phone.Output);
                Assert.DoesNotContain("board <- 0xe21ee880", phone.Output);
                phone.ShowUntil("#ArrowPressureIncRailOnly");
                Assert.DoesNotContain("#ArrowPressureTurbo", phone.Screen);
            }
        }

        [Fact]
        public void ADeviceNamedWithOnlyAPartOfTheBoardsNameIsLeftAlone()
        {
            using (var folder = new PhoneFolder())
            using (var phone = new Phone(folder, ("PELRERA_BOARD", "norrivan")))
            {
                phone.Do("Bluetooth");
                phone.Do("000000");
                phone.Tap("#BtnSetting");
                phone.Tap("#BtnBluetooth");
                // Proving that nothing happened needs a fixed wait. After 8 s there must be
                // neither a found device nor any write to the board.
                System.Threading.Thread.Sleep(8000);
                Assert.DoesNotContain("bt device", phone.Output);
                Assert.DoesNotContain("board <-", phone.Output);
            }
        }

        [Fact]
        public void HomeNeedlesFollowTheBoardAndTheIncreaseStaysDownWithTheChipOff()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartKnownPhone(folder))
            {
                var needles = new[] { "#ArrowPressureRail", "#ArrowPressureIncRail", "#ArrowPressureTurbo", "#ArrowPressureIncTurbo" };
                var seen = needles.ToDictionary(n => n, n => new HashSet<double>());
                // Samples all four needles six times. Each round waits 300 ms and sends an empty
                // command before the next reading.
                for (int i = 0; i < 6; i++, System.Threading.Thread.Sleep(300), phone.Do(""))
                    foreach (var needle in needles)
                        seen[needle].Add(phone.Value(needle, "rotation"));
                // Every needle must have moved (more than one distinct rotation) and never rested
                // at -135 while the board was feeding it.
                Assert.All(needles, n => Assert.True(seen[n].Count > 1 && seen[n].All(r => r > -135), n + ": " + string.Join(" ", seen[n])));

                phone.Tap("#BtnSetting");
                phone.Toggle("#SwtOnOff");
                // Toggling the chip switch sends 00 on 0x08070893, where a full connect had sent
                // 01.
                Assert.Equal("00", LastWrite(phone, "0x08070893"));
                phone.Tap("#BtnHome");
                System.Threading.Thread.Sleep(500);
                phone.Do("");
                // With the chip off the rail needle still follows the board, but both increase
                // needles stay at -135.
                Assert.True(phone.Value("#ArrowPressureRail", "rotation") > -135);
                Assert.Equal(-135, phone.Value("#ArrowPressureIncRail", "rotation"));
                Assert.Equal(-135, phone.Value("#ArrowPressureIncTurbo", "rotation"));
            }
        }

        [Fact]
        public void ATurboFactorInTheMapDerivesTurboFromRail()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartKnownPhone(folder, 1.5))
            {
                // Rotation maps 0..100 onto -135..135, so percent = (rotation + 135) / 2.7. For
                // example, a rail needle at -27 gives 40, a factor of 1.5 makes 60, and the turbo
                // needle should then sit at 60 × 2.7 - 135 = 27. Math.Min caps turbo at 100.
                double rail = (phone.Value("#ArrowPressureRail", "rotation") + 135) / 2.7;
                // The precision of 0 allows for rounding in the needle's rotation.
                Assert.Equal(Math.Min(100, rail * 1.5) * 2.7 - 135, phone.Value("#ArrowPressureTurbo", "rotation"), 0);
                Assert.Equal(-135, phone.Value("#ArrowPressureIncTurbo", "rotation"));
            }
        }

        [Fact]
        public void MappingWritesTheModeThePowerLevelAndTheMapLevels()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartKnownPhone(folder))
            {
                phone.Tap("#BtnMapping");
                // Choosing Sport writes 01 on 0x24cb188d along with the stored power 5 on
                // 0x5277d092.
                phone.Tap("SportClickedCommand");
                Assert.Equal(("01", "05"), (LastWrite(phone, "0x24cb188d"), LastWrite(phone, "0x5277d092")));
                // Six taps from the stored 5 still end at 10 on the label and in the write (0x0a),
                // so the test expects the level to stop at 10; the new value is also stored per
                // mode.
                for (int i = 0; i < 6; i++)
                    phone.Tap("\\[PlusClickedCommand");
                Assert.Contains("#LblLevelPerc \"10\"", phone.Screen);
                Assert.Equal("0a", LastWrite(phone, "0x5277d092"));
                Assert.Equal("10", folder.Settings["key_power_value_sport"]);
                // Reads the last value written to each of eight map characteristics, in this
                // order, and expects levels 1, 2, 2, 3, 3, 2, 2, 1 as four little-endian bytes, so
                // 3 becomes "03000000".
                var rail = new[] { "c6", "b5", "a3", "92", "83", "c5", "c8", "c7" }.Select(id => LastWrite(phone, "0xe21ee8" + id));
                Assert.Equal(new[] { 1, 2, 2, 3, 3, 2, 2, 1 }.Select(v => v.ToString("x2") + "000000"), rail);

                phone.Tap("\\[MinusClickedCommand");
                Assert.Equal("09", LastWrite(phone, "0x5277d092"));
            }
        }

        [Fact]
        public void CustomMapEditorStoresLevelsDrawsTheChartsAndWritesTheCustomLevels()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartKnownPhone(folder))
            {
                phone.Tap("#BtnMapping");
                phone.Tap("CustomClickedCommand");
                // Custom is tapped twice: the test expects the chart canvas to appear after the
                // second tap.
                phone.Tap("CustomClickedCommand");
                // The chart must have been painted at a real size with at least one painted pixel.
                // Its line is kept to show later that editing redraws it.
                Assert.Matches("SKCanvasView drawn \\d+x\\d+, [1-9]\\d* pixels painted", phone.Screen);
                string chart = Regex.Match(phone.Screen, "SKCanvasView drawn [^\\n]*").Value;

                // Raising the selected rail level to 2 and then its power nine times stores 9 for
                // level 2 and writes 03 on that level's characteristic.
                phone.Tap("BtnPlusLevelRail");
                Assert.Equal("2", folder.Settings["key_label_rail_value"]);
                for (int i = 0; i < 9; i++)
                    phone.Tap("BtnPlusPowerRail");
                Assert.Equal("9", folder.Settings["key_power_rail_value_2"]);
                Assert.Equal("03000000", LastWrite(phone, "0xe21ee8b5"));
                Assert.NotEqual(chart, Regex.Match(phone.Screen, "SKCanvasView drawn [^\\n]*").Value);

                // The turbo tab edits turbo level 1, whose value goes to 0xe21ee880.
                phone.Tap("TurboClickCommand");
                for (int i = 0; i < 9; i++)
                    phone.Tap("BtnPlusPowerTurbo");
                Assert.Equal("9", folder.Settings["key_power_turbo_value_1"]);
                Assert.Equal("03000000", LastWrite(phone, "0xe21ee880"));
            }
        }

        [Fact]
        public void ConditionsSlidersAndHeatingReachTheBoard()
        {
            using (var folder = new PhoneFolder())
            using (var phone = StartKnownPhone(folder))
            {
                phone.Tap("#BtnTemperature");
                // The number that begins each CustomSlider line of the screen dump identifies that
                // slider to the slide command; the first three, in screen order, are fuel quality,
                // air temperature and humidity.
                var sliders = Regex.Matches(phone.Screen, @"^ *(\d+) CustomSlider", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                phone.Do($"slide {sliders[0]} 80");
                phone.Do($"slide {sliders[1]} 20");
                phone.Do($"slide {sliders[2]} 60");
                Assert.Equal(("80", "30", "60"), (folder.Settings["key_fuel_quality"], folder.Settings["key_air_temperature"], folder.Settings["key_hygrometric_rate"]));
                // Written values are little-endian: 80 is 0x50, 30 is 0x1e and 60 is 0x3c.
                Assert.Equal(("50000000", "1e000000", "3c000000"), (LastWrite(phone, "0xcd2f12b2"), LastWrite(phone, "0xd29b5427"), LastWrite(phone, "0xe53a9109")));

                phone.Tap("FahrenheitClickedCommand");
                Assert.Contains("air_fahrenheit_scale", phone.Screen);
                Assert.Equal("fahrenheit", folder.Settings["key_air_temperature_scale"]);

                // Plus, plus, minus leaves heating at 1, shown as "01" and written as 01000000.
                phone.Tap("#BtnPlus");
                phone.Tap("#BtnPlus");
                phone.Tap("#BtnMinus");
                Assert.Contains("#LblHeating \"01\"", phone.Screen);
                Assert.Equal("01000000", LastWrite(phone, "0xb534eab9"));
                // The heating value keeps being sent, so the test counts the sends so far and
                // waits up to 7 for one more.
                int sent = Regex.Matches(phone.Output, "board <- 0xb534eab9 01000000").Count;
                phone.WaitFor("(board <- 0xb534eab9 01000000[\\s\\S]*){" + (sent + 1) + "}", 7);
            }
        }
    }
}
