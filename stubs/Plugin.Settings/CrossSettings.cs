// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings), which NuGet does not serve here.
// The phone's key/value store: every value is a string, kept in one JSON file in the home folder,
// read again on each call so that a new HOME is a new phone.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        void Clear(string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static bool IsSupported => true;

        public static ISettings Current { get; } = new FileSettings();

        class FileSettings : ISettings
        {
            static readonly object Gate = new object();

            static string FilePath(string fileName) =>
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), (fileName ?? "settings") + ".json");

            static Dictionary<string, string> Load(string fileName)
            {
                string path = FilePath(fileName);
                return File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }

            public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
            {
                lock (Gate)
                    return Load(fileName).TryGetValue(key, out string value) ? value : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value, string fileName = null)
            {
                lock (Gate)
                {
                    var values = Load(fileName);
                    values[key] = value;
                    File.WriteAllText(FilePath(fileName), JsonConvert.SerializeObject(values, Formatting.Indented));
                    return true;
                }
            }

            public void Clear(string fileName = null)
            {
                lock (Gate)
                    File.Delete(FilePath(fileName));
            }
        }
    }
}
