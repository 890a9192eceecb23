using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace PelreRa.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters.
    /// </summary>
    public static class Settings
    {
        private static readonly string SettingsDefault = string.Empty;

        /// <summary>
        /// Changing this key makes values saved under the old key unreachable.
        /// </summary>
        private const string SettingsKey = "settings_key";

        private static Plugin.Settings.Abstractions.ISettings AppSettings
        {
            get
            {
                return Plugin.Settings.CrossSettings.Current;
            }
        }

        public static string GeneralSettings
        {
            get
            {
                // Returns the empty default until a value has been saved under the key.
                return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault, null);
            }

            set
            {
                // Overwrites any earlier value stored under the same key.
                AppSettings.AddOrUpdateValue(SettingsKey, value, null);
            }
        }

    }
}
