/*
 * Persists which channels the user has chosen, as a singleton backed by Preferences. The selection
 * is stored as channel ids, each followed by a separator, compressed, and resolved against
 * Data.Channels.AllChannels on first read. An empty selection reads back as the default channel
 * list. When the new key is absent, the constructor copies the selection from the older
 * Plugin.Settings store into it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using Common.Utils;
using TvGuide.Data;
using Xamarin.Essentials;

namespace TvGuide.Settings
{
    public class SelectedChannelsSettings
    {
        public static SelectedChannelsSettings Instance { get; } = new SelectedChannelsSettings();

        const string SelectedChannelsPreferenceKey = "SelectedChannelsSettingsKey";
        const string SerializeSeparator = "<[0]>";
        ReadOnlyCollection<TvData.Channel> _channels;

        public SelectedChannelsSettings()
        {
            if (!Preferences.ContainsKey(SelectedChannelsPreferenceKey))
                ConvertLegacySettings();
        }

        public ReadOnlyCollection<TvData.Channel> Channels
        {
            get
            {
                // Loaded lazily once; later reads use the cached collection until the setter
                // replaces it.
                if (_channels == null)
                {
                    List<TvData.Channel> channels = new List<TvData.Channel>();
                    // A failure while reading or decompressing leaves the list empty.
                    try
                    {
                        string channelsString = Preferences.Get(SelectedChannelsPreferenceKey, string.Empty);
                        if (!string.IsNullOrWhiteSpace(channelsString))
                        {
                            string[] datas = channelsString.Decompress().Split(new string[] { SerializeSeparator }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < datas.Length; i++)
                            {
                                string singleChannelData = datas[i];
                                // Ids that match no known channel are dropped silently.
                                var channel = Data.Channels.AllChannels.FirstOrDefault(x => x.Id == singleChannelData);
                                if (channel != null)
                                {
                                    channels.Add(channel);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    _channels = new ReadOnlyCollection<TvData.Channel>(channels);
                }

                // Defaults are returned but neither cached nor saved, so _channels stays empty and
                // every read while nothing is selected yields DefaultChannels again.
                if (!_channels.Any())
                    return Data.Channels.DefaultChannels;

                return _channels;
            }
            set
            {
                _channels = value;

                // For ids a and b this builds a<[0]>b<[0]>; the trailing separator disappears on
                // load through RemoveEmptyEntries.
                string data = string.Empty;
                foreach (var channel in _channels)
                    data += channel.Id + SerializeSeparator;

                Preferences.Set(SelectedChannelsPreferenceKey, data.Compress());
            }
        }

        void ConvertLegacySettings()
        {
            List<TvData.Channel> channels = new List<TvData.Channel>();
            try
            {
                string channelsString = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(nameof(SelectedChannelsSettings), string.Empty);
                if (!string.IsNullOrWhiteSpace(channelsString))
                {
                    string[] datas = channelsString.Decompress().Split(new string[] { SerializeSeparator }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < datas.Length; i++)
                    {
                        string singleChannelData = datas[i];
                        var channel = Data.Channels.AllChannels.FirstOrDefault(x => x.Id == singleChannelData);
                        if (channel != null)
                        {
                            channels.Add(channel);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Assigning through the setter writes the new key even for an empty list, so the
            // constructor does not repeat this conversion.
            Channels = new ReadOnlyCollection<TvData.Channel>(channels);
        }
    }
}
