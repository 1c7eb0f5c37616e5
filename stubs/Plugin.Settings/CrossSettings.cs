// Stand-in for Xam.Plugins.Settings (not available here): what an older app version stored, kept in <AppDataDirectory>/legacy-settings.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Xamarin.Essentials;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static SettingsImplementation Current { get; } = new SettingsImplementation();
    }

    public class SettingsImplementation
    {
        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "legacy-settings.json");

        static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Load().TryGetValue(key, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// This rewrites the whole JSON file, whereas the real plugin on Android keeps values in
        /// SharedPreferences.
        /// </summary>
        public bool AddOrUpdateValue(string key, string value)
        {
            var values = Load();
            values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            return true;
        }
    }
}
