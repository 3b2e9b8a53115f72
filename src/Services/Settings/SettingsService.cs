/*
 * Keeps app settings as a flat string-to-string JSON file in a NordaVio folder under local
 * application data. Every typed property reads and writes through Get and Set, which use the
 * property's own name as the key. Get and Set share a static dictionary loaded from the file, and
 * each Set rewrites the whole file. All instances share that dictionary under one lock, so a new
 * SettingsService sees values that another instance wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace NordaVio.Mobile.Services.Settings
{
    public class SettingsService
    {
        private static readonly object Sync = new object();
        private static Dictionary<string, string> values;
        private static string loadedPath;

        public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NordaVio");

        // Endpoints: the start points them at other servers.
        public string BackendEndpoint { get => Get("https://backend.example/"); set => Set(value); }
        public string GeocoderEndpoint { get => Get("https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/"); set => Set(value); }
        public string AuthorityEndpoint { get => Get("https://backend.example/"); set => Set(value); }

        public string AuthAccessToken { get => Get(string.Empty); set => Set(value); }
        public string AuthIdentityToken { get => Get(string.Empty); set => Set(value); }
        public string AuthRefreshToken { get => Get(string.Empty); set => Set(value); }
        public string AuthRefreshTokenDate { get => Get(string.Empty); set => Set(value); }
        public string AuthUserID { get => Get(string.Empty); set => Set(value); }
        public string AuthUserName { get => Get(string.Empty); set => Set(value); }
        public string DefaultBasemapLayer { get => Get("Open Street Map"); set => Set(value); }
        /// <summary>
        /// Values are stored as text: Set writes "True" or "False" and bool.Parse reads them back,
        /// and the int property works the same way with int.Parse.
        /// </summary>
        public bool UseMetricDistance { get => bool.Parse(Get("False")); set => Set(value.ToString()); }
        public int AppReviewDetailPageCount { get => int.Parse(Get("0")); set => Set(value.ToString()); }
        public bool ShowAppReview { get => bool.Parse(Get("True")); set => Set(value.ToString()); }
        public string LastSavedTrackID { get => Get(string.Empty); set => Set(value); }

        private static string FilePath => Path.Combine(DataFolder, "settings.json");

        private static Dictionary<string, string> Values()
        {
            // Loads on first use, or again if the computed path ever differs from the one loaded.
            // A missing file gives an empty dictionary, so every getter returns its default.
            if (values == null || loadedPath != FilePath)
            {
                loadedPath = FilePath;
                values = File.Exists(loadedPath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(loadedPath))
                    : new Dictionary<string, string>();
            }
            return values;
        }

        /// <summary>
        /// CallerMemberName makes the key the calling property's name, for example BackendEndpoint,
        /// so a property's getter and setter share one entry. A stored null also falls back to the
        /// default.
        /// </summary>
        private static string Get(string defaultValue, [System.Runtime.CompilerServices.CallerMemberName] string key = null)
        {
            lock (Sync)
            {
                return Values().TryGetValue(key, out var value) && value != null ? value : defaultValue;
            }
        }

        private static void Set(string value, [System.Runtime.CompilerServices.CallerMemberName] string key = null)
        {
            lock (Sync)
            {
                Values()[key] = value;
                Directory.CreateDirectory(DataFolder);
                // loadedPath was just set by Values(). The directory is created first because the
                // first save may come before the folder exists.
                File.WriteAllText(loadedPath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }
}
