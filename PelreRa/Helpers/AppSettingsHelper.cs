/*
 * Gives the app's persisted string settings their starting values. SetDefaultSettings reads each
 * key through GetStringSetting and writes a default through AppSettings.AddOrUpdateValue only when
 * the stored string is null or empty, so values already saved survive every later call. Everything
 * is stored as text, and code such as the temperature view reads these keys back with int.Parse,
 * so these digit-only defaults need to be in place before such reads run.
 */
using PelreRa.Pages;
using PelreRa.Services;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PelreRa.Helpers
{
    public static partial class AppSettingsHelper
    {
        #region Key Names


        /// <summary>
        /// Key strings are the storage identifiers: renaming one leaves values saved under the old
        /// name unread, and a later SetDefaultSettings call then stores the default under the new
        /// name.
        /// </summary>
        public const string KEY_APP_VERSION = "APP_VERSION";
        public const string TEMPLATE_JSON_VERSION_KEY = "TEMPLATE_JSON_VERSION";

        public const string KEY_BLUETOOTH_LAST_SSID = "Bluetooth_last_ssid";
        public const string KEY_BLUETOOTH_LAST_GUID = "Bluetooth_last_guid";
        public const string KEY_TYRE_INFLATION = "Tyre_Inflation_value";
        public const string KEY_WEIGHT_DRIVER = "Weight_driver_value";
        public const string KEY_DEMO_MODE = "Demo_mode";
        #endregion

        #region Public methods

        #region App Settings

        /// <summary>
        /// Can run on every start because each block is a read, then a write only if the value is
        /// missing. An empty string counts as missing, so a key explicitly stored as "" is replaced
        /// by the default.
        /// </summary>
        public static void SetDefaultSettings()
        {
            string defaultvalue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_APP_VERSION);
            if ((string.IsNullOrEmpty(defaultvalue)))
            {
                defaultvalue = "1";
                AppSettings.AddOrUpdateValue(KEY_APP_VERSION, defaultvalue);
            }
            defaultvalue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.TEMPLATE_JSON_VERSION_KEY);
            if ((string.IsNullOrEmpty(defaultvalue)))
            {
                // Stored verbatim as an opaque string. The check looks only for null or empty and
                // never compares versions, so a template version that is already stored is never
                // updated here.
                defaultvalue = "2107291630";
                AppSettings.AddOrUpdateValue(TEMPLATE_JSON_VERSION_KEY, defaultvalue);
            }


            defaultvalue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HEATING);
            if ((string.IsNullOrEmpty(defaultvalue)))
            {
                defaultvalue = "1";
                AppSettings.AddOrUpdateValue(KEY_HEATING, defaultvalue);
            }
            defaultvalue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_HYGROMETRIC_RATE);
            if ((string.IsNullOrEmpty(defaultvalue)))
            {
                defaultvalue = "1";
                AppSettings.AddOrUpdateValue(KEY_HYGROMETRIC_RATE, defaultvalue);
            }
            defaultvalue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_AIR_TEMPERATURE);
            if ((string.IsNullOrEmpty(defaultvalue)))
            {
                defaultvalue = "1";
                AppSettings.AddOrUpdateValue(KEY_AIR_TEMPERATURE, defaultvalue);
            }
            defaultvalue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_FUEL_QUALITY);
            if ((string.IsNullOrEmpty(defaultvalue)))
            {
                defaultvalue = "1";
                AppSettings.AddOrUpdateValue(KEY_FUEL_QUALITY, defaultvalue);
            }

            defaultvalue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_TYRE_INFLATION);
            if ((string.IsNullOrEmpty(defaultvalue)))
            {
                defaultvalue = "1";
                AppSettings.AddOrUpdateValue(KEY_TYRE_INFLATION, defaultvalue);
            }
            defaultvalue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_WEIGHT_DRIVER);
            if ((string.IsNullOrEmpty(defaultvalue)))
            {
                defaultvalue = "1";
                AppSettings.AddOrUpdateValue(KEY_WEIGHT_DRIVER, defaultvalue);
            }

            // Demo mode starts as "0", while the other defaults in this method, apart from the
            // template version, start as "1".
            defaultvalue = AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_MODE);
            if ((string.IsNullOrEmpty(defaultvalue)))
            {
                defaultvalue = "0";
                AppSettings.AddOrUpdateValue(KEY_DEMO_MODE, defaultvalue);
            }
        }




        #endregion



        #endregion

    }
}
