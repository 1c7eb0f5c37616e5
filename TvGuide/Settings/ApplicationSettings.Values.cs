/*
 * Generic backing store for the ApplicationSettings properties. It reads and writes
 * Xamarin.Essentials Preferences under a key made from the class name and the calling property's
 * name, and caches values in _settingsValues. GetSettingValue loads each key from Preferences once
 * and serves it from the cache afterwards. SetSettingValue writes through only when the value has
 * changed and then raises the change event it is given.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace TvGuide.Settings
{
    public partial class ApplicationSettings
    {
        T GetSettingValue<T>(T defaultValue, [CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the property name, so a LargeFonts property uses the key
            // ApplicationSettingsLargeFonts.
            string key = nameof(ApplicationSettings) + propertyName;
            if (!_settingsValues.TryGetValue(key, out object value))
            {
                // Only DateTime, int and bool defaults are looked up in Preferences.
                switch (defaultValue)
                {
                    case DateTime dateTime:
                        value = Preferences.Get(key, dateTime);
                        break;
                    case int number:
                        value = Preferences.Get(key, number);
                        break;
                    case bool flag:
                        value = Preferences.Get(key, flag);
                        break;
                }
                _settingsValues[key] = value;
            }

            return (T)value;
        }

        void SetSettingValue<T>(T value, EventHandler changedEvent, [CallerMemberName] string propertyName = null)
        {
            // The comparison falls back to default(T) when nothing is stored yet. On an unset int,
            // for example, setting 0 neither writes nor raises the event.
            if (Equals(GetSettingValue(default(T), propertyName), value))
                return;

            string key = nameof(ApplicationSettings) + propertyName;
            switch (value)
            {
                case DateTime dateTime:
                    Preferences.Set(key, dateTime);
                    break;
                case int number:
                    Preferences.Set(key, number);
                    break;
                case bool flag:
                    Preferences.Set(key, flag);
                    break;
            }
            _settingsValues[key] = value;

            // changedEvent must not be null. It fires after the cache is updated, so handlers read
            // the new value.
            changedEvent(this, EventArgs.Empty);
        }
    }
}
