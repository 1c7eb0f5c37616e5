// Stand-in for Xamarin.Essentials (not available here): Preferences kept in a JSON file in FileSystem.AppDataDirectory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string _appDataDirectory;

        public static string AppDataDirectory
        {
            get
            {
                // This defaults to a folder in the user profile and can be reassigned, unlike the
                // real read-only property, which gives the app's private data folder.
                string directory = _appDataDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tvguide-data");
                Directory.CreateDirectory(directory);
                return directory;
            }
            set { _appDataDirectory = value; }
        }
    }

    public static class Preferences
    {
        #region Public methods

        public static bool ContainsKey(string key) => Values.ContainsKey(key);
        public static void Remove(string key) { Values.Remove(key); Save(); }
        public static void Clear() { Values.Clear(); Save(); }

        public static string Get(string key, string defaultValue) => Values.TryGetValue(key, out string value) ? value : defaultValue;
        public static int Get(string key, int defaultValue) => int.Parse(Get(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        public static long Get(string key, long defaultValue) => long.Parse(Get(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        public static double Get(string key, double defaultValue) => double.Parse(Get(key, defaultValue.ToString("R", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        public static bool Get(string key, bool defaultValue) => bool.Parse(Get(key, defaultValue.ToString()));
        public static DateTime Get(string key, DateTime defaultValue) => DateTime.FromBinary(Get(key, defaultValue.ToBinary()));

        public static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void Set(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, long value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, double value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void Set(string key, bool value) => Set(key, value.ToString());
        public static void Set(string key, DateTime value) => Set(key, value.ToBinary());

        #endregion


        #region Private

        static string _loadedPath;
        static Dictionary<string, string> _values;

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        /// <summary>
        /// Values are cached per file path, so a new AppDataDirectory loads that folder's
        /// preferences.json on next use; the real Preferences on Android use SharedPreferences.
        /// </summary>
        static Dictionary<string, string> Values
        {
            get
            {
                if (_loadedPath != FilePath)
                {
                    _loadedPath = FilePath;
                    _values = File.Exists(_loadedPath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_loadedPath))
                        : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        #endregion
    }
}
