/*
 * Holds the program's shared state and fixed settings in one static class: map and setting
 * identifiers, a per-map table of level values, and constants for Bluetooth timing, characteristic
 * identifiers, defaults and web addresses. The MapsValues table starts with zeroed entries.
 * SetLevelsMaps fills it from a MapSettings object, and after that any code can read a map's
 * levels by its MapId. ServerUrl is the one method that reads outside state: it checks an
 * environment variable on each call to redirect server addresses. The other members are enums,
 * constants and a fixed property. Constants are inlined into the code that uses them, so a change
 * reaches callers only when they are recompiled.
 */
using System;
using System.Collections.Generic;

namespace PelreRa.Classes
{
    public static class AppGlobals
    {

        /// <summary>
        /// The explicit values fix each map's numeric code, from Eco 0 through Custom 4, so
        /// reordering or inserting members does not shift existing codes. Race, code 2, is the
        /// default through DEFAULT_MAP.
        /// </summary>
        public enum MapId
        {
            Eco = 0,
            Sport = 1,
            Race = 2,
            RacePlus = 3,
            /// <summary>
            /// Custom has no entry in MapsValues and no section in MapSettings, so
            /// MapsValues[MapId.Custom] throws KeyNotFoundException rather than returning zeros.
            /// </summary>
            Custom = 4
        }

        /// <summary>
        /// Rail is 0 and Turbo is 1, and DEFAULT_SETTING picks Rail.
        /// </summary>
        public enum SettingId
        {
            Rail = 0,
            Turbo = 1
        }

        #region Global Static Variables
        /// <summary>
        /// One shared, mutable table for the whole process. Each of its four entries starts as a
        /// new MapValues whose int levels are all 0 until SetLevelsMaps copies values in. The
        /// MapValues objects are never replaced, only their properties overwritten, so a reference
        /// taken from the table before loading sees the loaded levels afterwards.
        /// </summary>
        public static Dictionary<MapId, MapValues> MapsValues = new Dictionary<MapId, MapValues>()
        {
            { MapId.Eco, new MapValues() },
            { MapId.Sport, new MapValues() },
            { MapId.Race, new MapValues() },
            { MapId.RacePlus, new MapValues() }
        };

        /// <summary>
        /// Copies the first element of each level list in the four map sections of ms into the
        /// matching MapsValues entry: Rail5[0] into LevelRailOld1-5, Rail8[0] into LevelRail1-8 and
        /// Turbo[0] into LevelTurbo1-8. Name, Version, Data and the two turbo factors are not
        /// copied. ms, each section and each list must be non-null with at least one element;
        /// otherwise the indexing throws, and any map already copied keeps its new values, leaving
        /// the table partly updated.
        /// </summary>
        public static void SetLevelsMaps(MapSettings ms)
        {
            // The Rail5 lists are copied for all four maps first, and the Rail8 and Turbo copies
            // below then follow map by map. Elements after [0] in any list are ignored.
            MapsValues[MapId.Eco].LevelRailOld1 = ms.Eco.Rail5[0].Level1;
            MapsValues[MapId.Eco].LevelRailOld2 = ms.Eco.Rail5[0].Level2;
            MapsValues[MapId.Eco].LevelRailOld3 = ms.Eco.Rail5[0].Level3;
            MapsValues[MapId.Eco].LevelRailOld4 = ms.Eco.Rail5[0].Level4;
            MapsValues[MapId.Eco].LevelRailOld5 = ms.Eco.Rail5[0].Level5;

            MapsValues[MapId.Sport].LevelRailOld1 = ms.Sport.Rail5[0].Level1;
            MapsValues[MapId.Sport].LevelRailOld2 = ms.Sport.Rail5[0].Level2;
            MapsValues[MapId.Sport].LevelRailOld3 = ms.Sport.Rail5[0].Level3;
            MapsValues[MapId.Sport].LevelRailOld4 = ms.Sport.Rail5[0].Level4;
            MapsValues[MapId.Sport].LevelRailOld5 = ms.Sport.Rail5[0].Level5;

            MapsValues[MapId.Race].LevelRailOld1 = ms.Race.Rail5[0].Level1;
            MapsValues[MapId.Race].LevelRailOld2 = ms.Race.Rail5[0].Level2;
            MapsValues[MapId.Race].LevelRailOld3 = ms.Race.Rail5[0].Level3;
            MapsValues[MapId.Race].LevelRailOld4 = ms.Race.Rail5[0].Level4;
            MapsValues[MapId.Race].LevelRailOld5 = ms.Race.Rail5[0].Level5;

            MapsValues[MapId.RacePlus].LevelRailOld1 = ms.RacePlus.Rail5[0].Level1;
            MapsValues[MapId.RacePlus].LevelRailOld2 = ms.RacePlus.Rail5[0].Level2;
            MapsValues[MapId.RacePlus].LevelRailOld3 = ms.RacePlus.Rail5[0].Level3;
            MapsValues[MapId.RacePlus].LevelRailOld4 = ms.RacePlus.Rail5[0].Level4;
            MapsValues[MapId.RacePlus].LevelRailOld5 = ms.RacePlus.Rail5[0].Level5;

            // Level numbers carry over one to one. For example, ms.Eco.Rail8[0].Level3 = 40 makes
            // MapsValues[MapId.Eco].LevelRail3 equal 40, and the Turbo levels go to the LevelTurbo
            // fields the same way.
            MapsValues[MapId.Eco].LevelRail1 = ms.Eco.Rail8[0].Level1;
            MapsValues[MapId.Eco].LevelRail2 = ms.Eco.Rail8[0].Level2;
            MapsValues[MapId.Eco].LevelRail3 = ms.Eco.Rail8[0].Level3;
            MapsValues[MapId.Eco].LevelRail4 = ms.Eco.Rail8[0].Level4;
            MapsValues[MapId.Eco].LevelRail5 = ms.Eco.Rail8[0].Level5;
            MapsValues[MapId.Eco].LevelRail6 = ms.Eco.Rail8[0].Level6;
            MapsValues[MapId.Eco].LevelRail7 = ms.Eco.Rail8[0].Level7;
            MapsValues[MapId.Eco].LevelRail8 = ms.Eco.Rail8[0].Level8;

            MapsValues[MapId.Eco].LevelTurbo1 = ms.Eco.Turbo[0].Level1;
            MapsValues[MapId.Eco].LevelTurbo2 = ms.Eco.Turbo[0].Level2;
            MapsValues[MapId.Eco].LevelTurbo3 = ms.Eco.Turbo[0].Level3;
            MapsValues[MapId.Eco].LevelTurbo4 = ms.Eco.Turbo[0].Level4;
            MapsValues[MapId.Eco].LevelTurbo5 = ms.Eco.Turbo[0].Level5;
            MapsValues[MapId.Eco].LevelTurbo6 = ms.Eco.Turbo[0].Level6;
            MapsValues[MapId.Eco].LevelTurbo7 = ms.Eco.Turbo[0].Level7;
            MapsValues[MapId.Eco].LevelTurbo8 = ms.Eco.Turbo[0].Level8;

            MapsValues[MapId.Sport].LevelRail1 = ms.Sport.Rail8[0].Level1;
            MapsValues[MapId.Sport].LevelRail2 = ms.Sport.Rail8[0].Level2;
            MapsValues[MapId.Sport].LevelRail3 = ms.Sport.Rail8[0].Level3;
            MapsValues[MapId.Sport].LevelRail4 = ms.Sport.Rail8[0].Level4;
            MapsValues[MapId.Sport].LevelRail5 = ms.Sport.Rail8[0].Level5;
            MapsValues[MapId.Sport].LevelRail6 = ms.Sport.Rail8[0].Level6;
            MapsValues[MapId.Sport].LevelRail7 = ms.Sport.Rail8[0].Level7;
            MapsValues[MapId.Sport].LevelRail8 = ms.Sport.Rail8[0].Level8;

            MapsValues[MapId.Sport].LevelTurbo1 = ms.Sport.Turbo[0].Level1;
            MapsValues[MapId.Sport].LevelTurbo2 = ms.Sport.Turbo[0].Level2;
            MapsValues[MapId.Sport].LevelTurbo3 = ms.Sport.Turbo[0].Level3;
            MapsValues[MapId.Sport].LevelTurbo4 = ms.Sport.Turbo[0].Level4;
            MapsValues[MapId.Sport].LevelTurbo5 = ms.Sport.Turbo[0].Level5;
            MapsValues[MapId.Sport].LevelTurbo6 = ms.Sport.Turbo[0].Level6;
            MapsValues[MapId.Sport].LevelTurbo7 = ms.Sport.Turbo[0].Level7;
            MapsValues[MapId.Sport].LevelTurbo8 = ms.Sport.Turbo[0].Level8;

            MapsValues[MapId.Race].LevelRail1 = ms.Race.Rail8[0].Level1;
            MapsValues[MapId.Race].LevelRail2 = ms.Race.Rail8[0].Level2;
            MapsValues[MapId.Race].LevelRail3 = ms.Race.Rail8[0].Level3;
            MapsValues[MapId.Race].LevelRail4 = ms.Race.Rail8[0].Level4;
            MapsValues[MapId.Race].LevelRail5 = ms.Race.Rail8[0].Level5;
            MapsValues[MapId.Race].LevelRail6 = ms.Race.Rail8[0].Level6;
            MapsValues[MapId.Race].LevelRail7 = ms.Race.Rail8[0].Level7;
            MapsValues[MapId.Race].LevelRail8 = ms.Race.Rail8[0].Level8;

            MapsValues[MapId.Race].LevelTurbo1 = ms.Race.Turbo[0].Level1;
            MapsValues[MapId.Race].LevelTurbo2 = ms.Race.Turbo[0].Level2;
            MapsValues[MapId.Race].LevelTurbo3 = ms.Race.Turbo[0].Level3;
            MapsValues[MapId.Race].LevelTurbo4 = ms.Race.Turbo[0].Level4;
            MapsValues[MapId.Race].LevelTurbo5 = ms.Race.Turbo[0].Level5;
            MapsValues[MapId.Race].LevelTurbo6 = ms.Race.Turbo[0].Level6;
            MapsValues[MapId.Race].LevelTurbo7 = ms.Race.Turbo[0].Level7;
            MapsValues[MapId.Race].LevelTurbo8 = ms.Race.Turbo[0].Level8;

            MapsValues[MapId.RacePlus].LevelRail1 = ms.RacePlus.Rail8[0].Level1;
            MapsValues[MapId.RacePlus].LevelRail2 = ms.RacePlus.Rail8[0].Level2;
            MapsValues[MapId.RacePlus].LevelRail3 = ms.RacePlus.Rail8[0].Level3;
            MapsValues[MapId.RacePlus].LevelRail4 = ms.RacePlus.Rail8[0].Level4;
            MapsValues[MapId.RacePlus].LevelRail5 = ms.RacePlus.Rail8[0].Level5;
            MapsValues[MapId.RacePlus].LevelRail6 = ms.RacePlus.Rail8[0].Level6;
            MapsValues[MapId.RacePlus].LevelRail7 = ms.RacePlus.Rail8[0].Level7;
            MapsValues[MapId.RacePlus].LevelRail8 = ms.RacePlus.Rail8[0].Level8;

            MapsValues[MapId.RacePlus].LevelTurbo1 = ms.RacePlus.Turbo[0].Level1;
            MapsValues[MapId.RacePlus].LevelTurbo2 = ms.RacePlus.Turbo[0].Level2;
            MapsValues[MapId.RacePlus].LevelTurbo3 = ms.RacePlus.Turbo[0].Level3;
            MapsValues[MapId.RacePlus].LevelTurbo4 = ms.RacePlus.Turbo[0].Level4;
            MapsValues[MapId.RacePlus].LevelTurbo5 = ms.RacePlus.Turbo[0].Level5;
            MapsValues[MapId.RacePlus].LevelTurbo6 = ms.RacePlus.Turbo[0].Level6;
            MapsValues[MapId.RacePlus].LevelTurbo7 = ms.RacePlus.Turbo[0].Level7;
            MapsValues[MapId.RacePlus].LevelTurbo8 = ms.RacePlus.Turbo[0].Level8;
        }

        #endregion

        #region Global Constants

        /// <summary>
        /// Skin codes are kept as pipe-separated strings of three-digit codes. The light and dark
        /// lists together cover 001 to 008 with no overlap, and DEFAULT_THEME 001 falls in the dark
        /// list.
        /// </summary>
        public const string LIGHT_SKINS = "002|004|006|008";
        public const string DARK_SKINS = "001|003|005|007";

        /// <summary>
        /// These timing values for the Bluetooth scan, PIN entry, and read and write pacing are
        /// plain ints, and the type carries no unit.
        /// </summary>
        public const int BLUETOOTH_DEFAULT_TIMEOUT_SCAN = 20000;
        public const int TIME_TO_INSERT_PIN_TIMEOUT = 30000;
        public const int APP_READ_FROM_BT_TIMEOUT = 100;
        public const int APP_WRITE_TO_BT_IDLE_TIME = 100;

        public const string DEVICE_NORRIVAN_APP2 = "norrivan_app2";
        public const string DEVICE_NORRIVAN_APP = "norrivan_app";

        public const string DEFAULT_RESET_SETTING = "0";

        /// <summary>
        /// Levels start at MIN_LEVEL 1, while power runs from MIN_POWER 0 to MAX_POWER 9. These
        /// limits are ints, unlike the double defaults below.
        /// </summary>
        public const int MIN_LEVEL = 1;
        public const int MIN_POWER = 0;
        public const int MAX_POWER = 9;

        /// <summary>
        /// The air temperature range runs from -20 to 50, and DEFAULT_AIR_TEMP 35 lies inside it.
        /// </summary>
        public const double MIN_VALUE_AIR_TEMPERATURE = -20;
        public const double MAX_VALUE_AIR_TEMPERATURE = 50;
        /// <summary>
        /// These defaults are double even where they hold whole numbers, so using one where an int
        /// is required needs an explicit cast.
        /// </summary>
        public const double DEFAULT_LEVEL = 5;
        public const double DEFAULT_FUEL_QUALITY = 50;
        public const double DEFAULT_AIR_TEMP = 35;
        public const double DEFAULT_HYG_RATE = 50;
        public const MapId DEFAULT_MAP = MapId.Race;
        public const SettingId DEFAULT_SETTING = SettingId.Rail;
        public const double DEFAULT_LABEL_VALUE = 5;
        public const double CODE_MAP_PERSONALIZED = 0;
        /// <summary>
        /// Rail and turbo demo arrows use the same pair of values: 2 for the step and 1.5 for the
        /// increment.
        /// </summary>
        public const double ARROW_STEP_RAIL_DEMO = 2;
        public const double ARROW_STEP_RAIL_INC_DEMO = 1.5;
        public const double ARROW_STEP_TURBO_DEMO = 2;
        public const double ARROW_STEP_TURBO_INC_DEMO = 1.5;
        /// <summary>
        /// These defaults are ints set to 0 or 1, with only chip and demo at 1.
        /// </summary>
        public const int DEFAULT_CHIP = 1;
        public const int DEFAULT_LOCK = 0;
        public const int DEFAULT_AUDIO = 0;
        public const int DEFAULT_DEMO = 1;
        public const int DEFAULT_HEATING = 0;

        #region Characteristics 32 Bit
        /// <summary>
        /// The base service identifier is the only full 128-bit UUID here. Every identifier below
        /// is a short form written as 0x plus eight hex digits, joined into one string at compile
        /// time.
        /// </summary>
        public const string UUID_BASE_SERVICE = "00000000-3ffe-4037-ad2b-f16fbf4c7689";

        public const string UUID_SERVICE_BASE_32 = "0x" + "27836ab2";

        public const string UUID_CHARACTERISTIC_PRESSURE_32 = "0x" + "af8fbc5c";

        public const string UUID_CHARACTERISTIC_MAP_ID_32 = "0x" + "24cb188d";
        public const string UUID_CHARACTERISTIC_LEVEL_PERC_32 = "0x" + "5277d092";
        public const string UUID_CHARACTERISTIC_LEVEL_PERC_CH_2_32 = "0x" + "5277d093";
        public const string UUID_CHARACTERISTIC_ON_OFF_32 = "0x" + "08070893";
        public const string UUID_CHARACTERISTIC_FUEL_QUALITY_32 = "0x" + "cd2f12b2";
        public const string UUID_CHARACTERISTIC_AIR_TEMPERATURE_32 = "0x" + "d29b5427";
        public const string UUID_CHARACTERISTIC_HUMIDITY_32 = "0x" + "e53a9109";
        public const string UUID_CHARACTERISTIC_HEATING_32 = "0x" + "b534eab9";

        public const string UUID_CHARACTERISTIC_APP_UUID_32 = "0x" + "7baaa53f";

        /// <summary>
        /// The per-level identifiers for both channels are listed one by one and do not rise with
        /// the level number, so they cannot be computed from a level index. Each one has to be
        /// picked by name.
        /// </summary>
        public const string UUID_CHARACTERISTIC_LEVEL_1_CH_1_32 = "0x" + "e21ee8c6";
        public const string UUID_CHARACTERISTIC_LEVEL_2_CH_1_32 = "0x" + "e21ee8b5";
        public const string UUID_CHARACTERISTIC_LEVEL_3_CH_1_32 = "0x" + "e21ee8a3";
        public const string UUID_CHARACTERISTIC_LEVEL_4_CH_1_32 = "0x" + "e21ee892";
        public const string UUID_CHARACTERISTIC_LEVEL_5_CH_1_32 = "0x" + "e21ee883";
        public const string UUID_CHARACTERISTIC_LEVEL_6_CH_1_32 = "0x" + "e21ee8c5"; 
        public const string UUID_CHARACTERISTIC_LEVEL_7_CH_1_32 = "0x" + "e21ee8c8";
        public const string UUID_CHARACTERISTIC_LEVEL_8_CH_1_32 = "0x" + "e21ee8c7";
        public const string UUID_CHARACTERISTIC_LEVEL_1_CH_2_32 = "0x" + "e21ee880";
        public const string UUID_CHARACTERISTIC_LEVEL_2_CH_2_32 = "0x" + "e21ee881";
        public const string UUID_CHARACTERISTIC_LEVEL_3_CH_2_32 = "0x" + "e21ee882";
        public const string UUID_CHARACTERISTIC_LEVEL_4_CH_2_32 = "0x" + "e21ee888";
        public const string UUID_CHARACTERISTIC_LEVEL_5_CH_2_32 = "0x" + "e21ee884";
        public const string UUID_CHARACTERISTIC_LEVEL_6_CH_2_32 = "0x" + "e21ee885";
        public const string UUID_CHARACTERISTIC_LEVEL_7_CH_2_32 = "0x" + "e21ee886";
        public const string UUID_CHARACTERISTIC_LEVEL_8_CH_2_32 = "0x" + "e21ee887";
        public const string UUID_CHARACTERISTIC_LOCK_32 = "0x" + "76a63823";
        public const string UUID_CHARACTERISTIC_RESET_32 = "0x" + "a45f12c7";
        public const string UUID_CHARACTERISTIC_RELEASE_32 = "0x" + "cd2f12b3";

        #endregion

        #region Url Site
        /// <summary>
        /// The one setting for the servers: PELRERA_SERVER, such as "http://127.0.0.1:5080", sends
        /// every server request there with its path and query kept. Unset, URLs are used as given.
        /// </summary>
        public static string ServerUrl(string url)
        {
            // The variable is read on every call, so setting or clearing it while the program runs
            // takes effect on the next request.
            string server = Environment.GetEnvironmentVariable("PELRERA_SERVER");
            if (string.IsNullOrEmpty(server))
                return url;
            // TrimEnd strips trailing slashes because PathAndQuery always begins with one. For
            // example, a server value ending in / and a url with path /a/b and query ?x=1 give the
            // server without that slash followed by /a/b?x=1. Once the variable is set, url must
            // be absolute, because new Uri throws UriFormatException on a relative string. Any
            // #fragment is dropped.
            return server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        public const string URL_SITE_FAQ = "http://www.vendor-product.example/faq/";
        public const string URL_SITE_FAQ_XML = "http://www.vendor-product.example/faq_maps.xml";
        public const string PRODUCT_NAME = "VendorProduct";
        #endregion

        #region Other Constants
        public const string VERSION_TO_FORCE_RESET = "3.5";
        public const string VERSION_SKIN_FREE = "3.3";
        /// <summary>
        /// The map base address ends in a slash, so a file name such as LIST_MAPS can be appended
        /// directly. KEY_DEFAULT_MAP and LIST_MAPS use the same six-digit key.
        /// </summary>
        public const string URL_JSON_MAP = "https://www.maps-vendor.example/norrivan-app/mappe/v3/";
        public const string KEY_DEFAULT_MAP = "000000";
        public const string PATH_DEFAULT_MAP_JSON = "map";
        public const string LIST_MAPS = "000000.json";
        /// <summary>
        /// Both code base addresses end in a slash, so the guide paths below join them without
        /// adding one.
        /// </summary>
        public const string URL_CODE_VELDELOR = "https://www.maps-vendor.example/norrivan-app/";
        public const string URL_CODE_DALNONIX = "https://www.vendor-product.example/norrivan-app/";
        public const string DEFAULT_THEME = "001";
        public const string LIST_SKINS = "skins.json";
        /// <summary>
        /// The guide URLs are concatenated at compile time from URL_CODE_VELDELOR, so changing the
        /// base moves every guide page together.
        /// </summary>
        public const string URL_HOME_1 = URL_CODE_VELDELOR + "guide/home1";
        public const string URL_HOME_2 = URL_CODE_VELDELOR + "guide/home2";
        public const string URL_GUAGE_1 = URL_CODE_VELDELOR + "guide/gauge1";
        public const string URL_GUAGE_2 = URL_CODE_VELDELOR + "guide/gauge2";
        public const string URL_CONFIG = URL_CODE_VELDELOR + "guide/config";
        public const string URL_SKINS = URL_CODE_VELDELOR + "guide/skin";
        public const string URL_SETTINGS = URL_CODE_VELDELOR + "guide/settings";
        public const string URL_MAPPING = URL_CODE_VELDELOR + "guide/mapping";
        
        /// <summary>
        /// Returns the bare extension png with no leading dot, so building a file name means adding
        /// the dot.
        /// </summary>
        public static string FileExtension
        {
            get 
            {
                return "png";
            }
        }

        #endregion

        #endregion
    }
}
