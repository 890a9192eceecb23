// Stand-in for the Xamarin.Essentials package: the one NuGet serves throws on this platform for
// VersionTracking and Connectivity, the only parts the app uses. The installed version is the
// version of the program that hosts the app (the phone's app package); the versions launched so
// far are kept in a file in the home folder, as the phone keeps them with the app's data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet while a network interface other than loopback is up, else None.
        /// </summary>
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkAccess.Internet
                : NetworkAccess.None;
    }

    public static class VersionTracking
    {
        static List<string> history = new List<string>();

        static string CurrentVersion =>
            (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0)).ToString(3);

        public static bool IsFirstLaunchForCurrentVersion { get; private set; }

        /// <summary>
        /// The version launched before the current one, or null when there is none.
        /// </summary>
        public static string PreviousVersion =>
            history.Where(v => v != CurrentVersion).LastOrDefault();

        static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "versions.json");

        public static void Track()
        {
            history = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(FilePath))
                : new List<string>();
            IsFirstLaunchForCurrentVersion = !history.Contains(CurrentVersion);
            if (IsFirstLaunchForCurrentVersion)
            {
                history.Add(CurrentVersion);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(history));
            }
        }
    }
}
