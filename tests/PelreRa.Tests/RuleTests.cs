/*
 * Unit tests that pin the helper rules the app leans on: settings fallbacks, byte array resizing,
 * sensor value mapping, the bundled mode map, short id expansion and theme file lookup. Several
 * tests write to shared static state, the settings store and AppGlobals.MapsValues, which is why
 * the assembly turns off parallel test runs. Tests that touch settings or disk run inside a
 * PhoneFolder scope that is disposed when the test ends.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using PelreRa.Classes;
using PelreRa.Classes.Themes;
using PelreRa.Helpers;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelreRa.Tests
{
    public class RuleTests
    {
        [Fact]
        public void SettingsMissingKeyGivesTheDefaultAndUnparsableNumberGivesZero()
        {
            using (new PhoneFolder())
            {
                // A key never written reads back as the empty string, and the numeric getters
                // return the caller's default, here 7 and 2.5.
                Assert.Equal("", AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HEATING));
                Assert.Equal(7, AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_HEATING, 7));
                Assert.Equal(2.5, AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_HEATING, 2.5));

                Assert.True(AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_HEATING, "abc"));
                // Once the key holds text that is not a number, the default is no longer used:
                // "abc" reads as 0 for both the int and the double getter.
                Assert.Equal(0, AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_HEATING, 7));
                Assert.Equal(0, AppSettingsHelper.GetDoubleSetting(AppSettingsHelper.KEY_HEATING, 2.5));

                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_HEATING, "4");
                Assert.Equal(4, AppSettingsHelper.GetIntSetting(AppSettingsHelper.KEY_HEATING, 7));
                // After ClearSetting the key reads as missing again, so the string getter is back
                // to "".
                AppSettingsHelper.ClearSetting();
                Assert.Equal("", AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HEATING));
            }
        }

        [Fact]
        public void RefactorBytePadsCutsOrKeepsTheArray()
        {
            byte[] four = { 1, 2, 3, 4 };
            // Asking for more bytes than the array has pads with zeros at the end, and asking for
            // fewer keeps only the leading bytes.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0 }, AppCommonHelper.RefactorByte(four, 6));
            Assert.Equal(new byte[] { 1 }, AppCommonHelper.RefactorByte(four, 1));
            // When the length already matches, the same array instance comes back rather than a
            // copy, so writes to the result also change the input.
            Assert.Same(four, AppCommonHelper.RefactorByte(four, 4));
            // The int is laid out low byte first: 5 in four bytes is 5,0,0,0.
            Assert.Equal(new byte[] { 5, 0, 0, 0 }, AppCommonHelper.IntToByte(5, 4));
        }

        [Fact]
        public void AirTemperatureIsReadMirroredAroundFifty()
        {
            // Temperature readings come back as 50 minus the raw value, so 35 gives 15, and 60
            // gives -10 for the literal id below; fuel quality passes through unchanged.
            Assert.Equal(15, ControlLogicHelper.RefactorValueRead(UUIDHelper.UUID_TEMPERATURE, 35));
            Assert.Equal(-10, ControlLogicHelper.RefactorValueRead("0xd29b5427", 60));
            Assert.Equal(35, ControlLogicHelper.RefactorValueRead(UUIDHelper.UUID_FUEL_QUALITY, 35));
        }

        [Fact]
        public void BundledDefaultMapFillsEveryModeTable()
        {
            // The default map is read from the embedded resource and pushed into
            // AppGlobals.MapsValues, where each mode's levels are then looked up by MapId.
            using (var stream = typeof(App).Assembly.GetManifestResourceStream("PelreRa.Json.000000.json"))
            using (var reader = new StreamReader(stream))
                AppGlobals.SetLevelsMaps(JsonConvert.DeserializeObject<MapSettings>(reader.ReadToEnd()));

            Assert.Equal(1, AppGlobals.MapsValues[AppGlobals.MapId.Eco].LevelRail1);
            Assert.Equal(4, AppGlobals.MapsValues[AppGlobals.MapId.Sport].LevelRail4);
            Assert.Equal(6, AppGlobals.MapsValues[AppGlobals.MapId.Race].LevelRailOld3);
            Assert.Equal(7, AppGlobals.MapsValues[AppGlobals.MapId.RacePlus].LevelTurbo4);
            // A MapSettings created without deserialized data makes SetLevelsMaps throw
            // NullReferenceException, so it needs a fully loaded map.
            Assert.Throws<NullReferenceException>(() => AppGlobals.SetLevelsMaps(new MapSettings()));
        }

        [Fact]
        public void ShortIdsAreExpandedOnTheBoardsBaseUuid()
        {
            // The short service id is written into the base service UUID, giving the full GUID
            // expected here.
            Assert.Equal(Guid.Parse("27836ab2-3ffe-4037-ad2b-f16fbf4c7689"),
                BTDeviceBLEHelper.CreatedUUID(AppGlobals.UUID_BASE_SERVICE, AppGlobals.UUID_SERVICE_BASE_32));
            // A short id of only two hex digits is rejected with ArgumentOutOfRangeException
            // instead of being padded.
            Assert.Throws<ArgumentOutOfRangeException>(() => BTDeviceBLEHelper.CreatedUUID(AppGlobals.UUID_BASE_SERVICE, "0x12"));
        }

        [Fact]
        public void ThemeFilesComeFromTheDemoOrRealFolderAndFallBackToTheBundledNames()
        {
            using (var phone = new PhoneFolder())
            {
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE, "1");
                // With the demo flag set to "1" theme folders live under Documents/themes/demo;
                // with "0" they sit directly under Documents/themes.
                Assert.Equal(Path.Combine(phone.Documents, "themes", "demo", "003"), ThemeHelper.GetThemePath("003"));
                AppSettingsHelper.SetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE, "0");
                string theme = ThemeHelper.GetThemePath("003");
                Assert.Equal(Path.Combine(phone.Documents, "themes", "003"), theme);

                // No config file exists on disk yet, so the loader returns null rather than an
                // empty config.
                Assert.Null(ThemeHelper.GetThemeConfFromDisk<MappingViewThemeConf>("MappingViewModel", "003"));

                string folder = Path.Combine(theme, "MappingViewModel");
                Directory.CreateDirectory(folder);
                // The config names two icons but only the eco image file is created, so the found,
                // missing and unnamed cases below each get checked.
                File.WriteAllText(Path.Combine(folder, "MappingViewModel.json"), "{ \"EcoIcon\": \"eco_green\", \"SportIcon\": \"sport_green\" }");
                File.WriteAllText(Path.Combine(folder, "eco_green.png"), "");

                var conf = ThemeHelper.GetThemeConfFromDisk<MappingViewThemeConf>("MappingViewModel", "003");
                conf.PopulateImages("MappingViewModel", "003");
                // An image found in the theme folder resolves to its full file path.
                Assert.Equal(Path.Combine(folder, "eco_green.png"), ((FileImageSource)conf.EcoIconSource).File);
                // A named image missing from disk falls back to its bare name, and an icon the
                // config leaves out takes the built-in name map_race.
                Assert.Equal("sport_green", ((FileImageSource)conf.SportIconSource).File);
                Assert.Equal("map_race", ((FileImageSource)conf.RaceIconSource).File);
                // The same bare-name fallback applies when asking theme "001", which has no such
                // file.
                Assert.Equal("eco_green", ((FileImageSource)ThemeHelper.GetImageFromDisk("eco_green", "MappingViewModel", "001")).File);
            }
        }
    }
}
