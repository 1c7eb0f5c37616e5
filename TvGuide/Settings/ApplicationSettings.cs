/*
 * Holds app-wide settings as a process-wide singleton with one change event per setting. Each
 * property passes its default value and its event to GetSettingValue and SetSettingValue. The
 * constructor migrates values from the older Plugin.Settings store when the new store has not been
 * set up yet, then fixes a per-installation GUID in Preferences.
 */
using System;
using System.Collections.Generic;
using Common.Utils;
using Xamarin.Essentials;

namespace TvGuide.Settings
{
    public partial class ApplicationSettings
    {
        public static ApplicationSettings Instance { get; } = new ApplicationSettings();

        Dictionary<string, object> _settingsValues = new Dictionary<string, object>();

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event EventHandler FirstAppLaunchTimeChanged = (e, x) => { };
        public event EventHandler AppLaunchedCountChanged = (e, x) => { };
        public event EventHandler RemoveAdsProductPurchasedChanged = (e, x) => { };
        public event EventHandler ShowTestAdsChanged = (e, x) => { };
        public event EventHandler ForceAdsChanged = (e, x) => { };
        public event EventHandler LargeFontsChanged = (e, x) => { };
        public event EventHandler RemoveOldProgramsFromScheduleChanged = (e, x) => { };
        public event EventHandler NotificationTimeChanged = (e, x) => { };

        public ApplicationSettings()
        {
            // The key is the class name joined to the property name; its absence marks a store not
            // yet migrated, so legacy conversion runs only then.
            string nameKey = nameof(ApplicationSettings) + nameof(InstallationId);
            if (!Preferences.ContainsKey(nameKey))
                ConvertLegacySettings();
            // Checked again after conversion so a GUID is created only if none exists; later
            // launches reuse the stored one.
            if (!Preferences.ContainsKey(nameKey))
                Preferences.Set(nameKey, Guid.NewGuid().ToString());

            string installationId = Preferences.Get(nameKey, string.Empty);
            InstallationId = Guid.Parse(installationId);
        }

        public Guid InstallationId { get; }

        public DateTime FirstAppLaunchTime
        {
            get { return GetSettingValue(DateTime.MinValue); }
            set { SetSettingValue(value, FirstAppLaunchTimeChanged); }
        }

        public int AppLaunchedCount
        {
            get { return GetSettingValue(0); }
            set { SetSettingValue(value, AppLaunchedCountChanged); }
        }

        public bool RemoveAdsProductPurchased
        {
            get { return GetSettingValue(false); }
            set { SetSettingValue(value, RemoveAdsProductPurchasedChanged); }
        }

        public bool ShowTestAds
        {
            get { return GetSettingValue(false); }
            set { SetSettingValue(value, ShowTestAdsChanged); }
        }

        public bool ForceAds
        {
            get { return GetSettingValue(false); }
            set { SetSettingValue(value, ForceAdsChanged); }
        }

        public bool LargeFonts
        {
            get { return GetSettingValue(false); }
            set { SetSettingValue(value, LargeFontsChanged); }
        }

        /// <summary>
        /// Minutes before a program's start at which its reminder fires; NotificationHandler
        /// subtracts it from the start time and reschedules everything when it changes.
        /// </summary>
        public int NotificationTime
        {
            get { return GetSettingValue(0); }
            set { SetSettingValue(value, NotificationTimeChanged); }
        }

        public bool RemoveOldProgramsFromSchedule
        {
            get { return GetSettingValue(false); }
            set { SetSettingValue(value, RemoveOldProgramsFromScheduleChanged); }
        }

        void ConvertLegacySettings()
        {
            const string separator = "<[0]>";

            // Any failure, such as an unreadable compressed string or an unparsable field, is
            // swallowed, keeping what was assigned so far and defaults for the rest.
            try
            {
                // The legacy value is a compressed string of fields joined by the separator, in
                // the order LargeFonts, RemoveOldProgramsFromSchedule, NotificationTime.
                string appSettingsString = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(nameof(ApplicationSettings), string.Empty);
                if (!string.IsNullOrWhiteSpace(appSettingsString))
                {
                    appSettingsString = appSettingsString.Decompress();
                    string[] datas = appSettingsString.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);

                    // Assigning through the setters stores the values and raises their change
                    // events during construction.
                    LargeFonts = bool.Parse(datas[0]);

                    // Older saves may hold fewer fields; the missing ones keep their defaults.
                    if (datas.Length > 1)
                        RemoveOldProgramsFromSchedule = bool.Parse(datas[1]);

                    if (datas.Length > 2)
                        NotificationTime = int.Parse(datas[2]);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
