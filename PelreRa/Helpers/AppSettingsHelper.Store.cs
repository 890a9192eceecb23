/*
 * Wraps the cross-platform settings store behind string keys: the key constants name stored
 * entries, and typed getters and setters reach them through one AppSettings accessor. Every
 * accessor checks that the store exists first. On an unsupported platform, reads therefore fall
 * back to empty or default values, writes report false and clearing does nothing. Numbers are read
 * back from stored text, so a value saved with SetStringSetting as "42" is returned by
 * GetIntSetting as 42.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace PelreRa.Helpers
{

  /// <summary>
  /// Classe helper per i setting
  /// </summary>
    public static partial class AppSettingsHelper
    {
      // CHIAVI  ----------------------------------------------------------
        public static string KEY_LAST_SWITCHBOARD_VERSION_CONNECTED = "key_last_switchboard_version_connected";
        /// <summary>
        /// The string values are the stored entry names, and changing one makes any value already
        /// saved under the old name unreachable.
        /// </summary>
        public static string KEY_LAST_SWITCHBOARD_CONNECTED = "key_last_switchboard_connected";
        public static string KEY_IDENTIFY_SWITCHBOARD = "key_identify_switchboard";

        public static string KEY_SWITCHBOARD_BOUNDED = "key_switchboard_bounded";

        public static string KEY_CODE_MAP_PERSONALIZED = "key_code_map_personalized";
        public static string KEY_FILE_CODE_MAP_PERSONALIZED = "key_file_code_map_personalized";

        public static string KEY_CODE_UNLOCK_VOICE = "key_code_unlock_voice";
        public static string KEY_IS_AUDIO_ENABLED = "key_is_audio_enabled";

        public static string KEY_AUDIO_ADDED = "key_audio_added";       

        public static string KEY_DEMO_ACTIVE = "key_demo_active";

        // MAP
        public static string KEY_LAST_MAP_SELECTED = "key_last_map_selected";


        public static string KEY_LAST_SETTING_SELECTED = "key_last_setting_selected";
        public static string KEY_LAST_VERSION_APP_RUN = "key_last_version_app_run";

        public static string KEY_CHIP_ON_OFF = "key_chip_on_off";
        public static string KEY_LAST_LOCK_VALUE = "key_last_lock_value";
        public static string KEY_FUEL_QUALITY = "key_fuel_quality";
        public static string KEY_AIR_TEMPERATURE = "key_air_temperature";
        public static string KEY_HYGROMETRIC_RATE = "key_hygrometric_rate";

        public static string KEY_HEATING = "key_heating";
        public static string KEY_AIR_TEMPERATURE_SCALE = "key_air_temperature_scale";
        public static string KEY_LABEL_RAIL_VALUE = "key_label_rail_value";
        public static string KEY_LABEL_TURBO_VALUE = "key_label_turbo_value";

        /// <summary>
        /// Rail and turbo values each use eight keys that differ only by the trailing number 1 to
        /// 8.
        /// </summary>
        public static string KEY_POWER_RAIL_VALUE_1 = "key_power_rail_value_1";
        public static string KEY_POWER_RAIL_VALUE_2 = "key_power_rail_value_2";
        public static string KEY_POWER_RAIL_VALUE_3 = "key_power_rail_value_3";
        public static string KEY_POWER_RAIL_VALUE_4 = "key_power_rail_value_4";
        public static string KEY_POWER_RAIL_VALUE_5 = "key_power_rail_value_5";
        public static string KEY_POWER_RAIL_VALUE_6 = "key_power_rail_value_6";
        public static string KEY_POWER_RAIL_VALUE_7 = "key_power_rail_value_7";
        public static string KEY_POWER_RAIL_VALUE_8 = "key_power_rail_value_8";

        public static string KEY_POWER_TURBO_VALUE_1 = "key_power_turbo_value_1";
        public static string KEY_POWER_TURBO_VALUE_2 = "key_power_turbo_value_2";
        public static string KEY_POWER_TURBO_VALUE_3 = "key_power_turbo_value_3";
        public static string KEY_POWER_TURBO_VALUE_4 = "key_power_turbo_value_4";
        public static string KEY_POWER_TURBO_VALUE_5 = "key_power_turbo_value_5";
        public static string KEY_POWER_TURBO_VALUE_6 = "key_power_turbo_value_6";
        public static string KEY_POWER_TURBO_VALUE_7 = "key_power_turbo_value_7";
        public static string KEY_POWER_TURBO_VALUE_8 = "key_power_turbo_value_8";

        public static string KEY_POWER_VALUE_CUSTOM = "key_power_value_custom";
        public static string KEY_POWER_VALUE_RACE = "key_power_value_race";
        public static string KEY_POWER_VALUE_RACEPLUS = "key_power_value_raceplus";
        public static string KEY_POWER_VALUE_SPORT = "key_power_value_sport";
        public static string KEY_POWER_VALUE_ECO = "key_power_value_eco";

        public static string KEY_THEME_NAME = "key_theme_name";
        public static string KEY_THEME_DEMO_NAME = "key_theme_demo_name";
       
        public static string KEY_RESET_SETTING = "key_reset_setting";

        /// <summary>
        /// Metodo per ottenere settings
        /// </summary>
        static ISettings AppSettings
        {
            // Evaluated on each access, so every call re-checks CrossSettings.IsSupported; null
            // means no store is available.
            get
            {
                if (CrossSettings.IsSupported)
                    return CrossSettings.Current;

                return null;
            }
        }

        /// <summary>
        /// A missing key, or no store, yields an empty string rather than null.
        /// </summary>
        public static string GetStringSetting(string key)
        {
            string result = string.Empty;

            if (AppSettings != null)
            {
                result = AppSettings.GetValueOrDefault(key, string.Empty);
            }

            return result;
        }

        public static bool SetStringSetting(string key, string value)
        {
            bool result = false;

            // Any exception from the store is swallowed and reported as false, so callers only see
            // success or failure.
            try
            {
                if (AppSettings != null)
                {
                    result = AppSettings.AddOrUpdateValue(key, value);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        public static double GetDoubleSetting(string key, double defaultValue)
        {
            double result = defaultValue;

            if (AppSettings != null)
            {
                // The default is passed as text, so a missing key parses back to defaultValue. If
                // the stored text does not parse, TryParse sets result to 0 instead: "abc" returns
                // 0, not the default. Parsing uses the current culture.
                double.TryParse(AppSettings.GetValueOrDefault(key, defaultValue.ToString()), out result);
            }

            return result;
        }

        public static int GetIntSetting(string key, int defaultValue)
        {
            int result = defaultValue;

            if (AppSettings != null)
            {
                // Same pattern as GetDoubleSetting. A missing key returns defaultValue and "7"
                // returns 7, while unparseable or out-of-range text such as "3.5" returns 0.
                int.TryParse(AppSettings.GetValueOrDefault(key, defaultValue.ToString()), out result);
            }

            return result;
        }

        public static void ClearSetting()
        {
            if (AppSettings != null)
            {
                // Removes every stored entry, including those under all keys declared above.
                AppSettings.Clear();
            }
        }
    }
}
