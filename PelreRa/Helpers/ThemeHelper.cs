/*
 * Finds, loads and installs downloadable UI themes kept under the user's documents folder. A theme
 * lives in themes/<name>, or in themes/demo/<name> when the demo setting is anything other than
 * "0". Inside it, each request name has its own subfolder holding images and a JSON file of the
 * same name. GetImageFromDisk and GetThemeConfFromDisk read from that layout and fall back to
 * bundled images or to null. DownloadThemeHandler rebuilds a theme folder by downloading a zip
 * through one shared HttpClient and extracting it in place.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using PelreRa.Classes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;


namespace PelreRa.Helpers
{
    public static class ThemeHelper
    {
        //folder theme
        public const string THEME_SUBFOLDER = "themes";
        public const string DEMO_SUBFOLDER = "demo";
        public const string THEME_DEFAULT = "list";

        #region THEME
        /// <summary>
        /// Chooses the image source. For the default theme, and whenever the themed file is
        /// missing, imageFileName is used as a bundled file name. Example: theme "blue", reqName
        /// "home" and image "logo" look for themes/blue/home/logo with the configured extension.
        /// </summary>
        public static ImageSource GetImageFromDisk(string imageFileName, string reqName, string themeName)
        {
            ImageSource source;
            if (themeName == AppGlobals.DEFAULT_THEME)
            {
                source = ImageSource.FromFile(imageFileName ?? "");
            }
            else
            {
                string themePath = GetThemePath(themeName);
                //build the image path
                string imgPath = Path.Combine(themePath, reqName, imageFileName + "." + AppGlobals.FileExtension);

                if (System.IO.File.Exists(imgPath))
                {
                    source = ImageSource.FromFile(imgPath ?? "");
                }
                else
                {
                    source = ImageSource.FromFile(imageFileName ?? "");
                }
            }
            return source;
        }

        /// <summary>
        /// Deserializes themes/&lt;theme&gt;/&lt;reqName&gt;/&lt;reqName&gt;.json into T. A missing
        /// file, or any read or parse error, returns null, and such errors are not reported.
        /// </summary>
        public static T GetThemeConfFromDisk<T>(string reqName, string themeName) where T : class
        {
            T response = null;
            try
            {
                string themePath = GetThemePath(themeName);
                //build the json path
                string jsonPath = Path.Combine(themePath, reqName, reqName + ".json");

                if (File.Exists(jsonPath))
                {
                    using (StreamReader sr = File.OpenText(jsonPath))
                    {
                        var serializer = new JsonSerializer();
                        response = (T)serializer.Deserialize(sr, typeof(T));
                    }
                }
            }
            catch (Exception ex)
            {
                response = null;
            }
            return response;
        }

        /// <summary>
        /// Streams the URL into the destination file, creating or overwriting it. A non-success
        /// status makes EnsureSuccessStatusCode throw, so that case, like network or file errors,
        /// is tracked and returns false.
        /// </summary>
        public static async Task<bool> CreateDownloadTask(string urlToDownload, string sDestinationPath)
        {
            try
            {
                // Get the HttpClient to access the data and open the stream
                using (Stream stream = await (await _client.GetAsync(urlToDownload)).EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                {
                    FileInfo destfileinfo = new FileInfo(sDestinationPath);
                    using (var fileStream = destfileinfo.Create())
                    {
                        await stream.CopyToAsync(fileStream);

                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
            return true;
        }

        public static string GetThemePath(string themeName)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // Any value other than exactly "0", including a setting that was never stored, selects
            // the demo subfolder.
            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "0")
            {
                root = Path.Combine(root, THEME_SUBFOLDER, themeName);
            }
            else
            {
                root = Path.Combine(root, THEME_SUBFOLDER, DEMO_SUBFOLDER, themeName);
            }
            return root;

        }
        #endregion

        /// <summary>
        /// A single static client is reused for every download instead of being created for each
        /// request.
        /// </summary>
        static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Returns themes/demo under the documents folder whatever the demo setting holds.
        /// </summary>
        public static string GetFolderThemePathDemo()
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            if (AppSettingsHelper.GetStringSetting(AppSettingsHelper.KEY_DEMO_ACTIVE) == "0")
            {
            }
            return Path.Combine(root, THEME_SUBFOLDER, DEMO_SUBFOLDER);
        }

        public static string GetFolderThemePathReal()
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Path.Combine(root, THEME_SUBFOLDER);
        }

        // CHIAMATA PER DOWNLOAD E CREAZIONE FILE ZIP SCARICATO CHE CONTIENE TUTTI I FILE DEL TEMA
        public static async Task<bool> DownloadThemeHandler(string themeName, string downloadUrl, string pathTheme = null)
        {
            // An explicit pathTheme overrides the folder derived from the theme name. Whatever
            // already sits at that path, folder or file, is removed first so no files from an
            // older theme remain. Failures here and during extraction are not caught and reach the
            // caller.
            var themeFolder = pathTheme == null ? GetThemePath(themeName) : pathTheme;

            if (Directory.Exists(themeFolder))
            {
                //delete directory
                Directory.Delete(themeFolder, true);
            }

            if (File.Exists(themeFolder))
            {
                //delete file
                File.Delete(themeFolder);
            }

            //create new folder
            Directory.CreateDirectory(themeFolder);

            //get blob file name
            string blobFileName = Path.GetFileName(downloadUrl);
            // The zip is saved inside the theme folder under the last segment of the URL, and it
            // stays there after extraction.
            string fileZip = System.IO.Path.Combine(themeFolder, blobFileName);

            if (!await CreateDownloadTask(downloadUrl, fileZip))
                return false;

            // The true argument lets extracted entries overwrite existing files, including a file
            // with the zip's own name.
            System.IO.Compression.ZipFile.ExtractToDirectory(fileZip, themeFolder, true);

            return true;
        }
    }
}
