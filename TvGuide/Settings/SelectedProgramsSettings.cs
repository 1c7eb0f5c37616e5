/*
 * Keeps the user's selected programs as a singleton list sorted by start time and mirrors it into
 * Preferences. Add and Remove ignore entries already present or absent, then raise ProgramAdded or
 * ProgramRemoved and save, each step skippable through flags. Entries are equal when channel id
 * and start time match, which drives Contains and removal. ReloadPrograms re-reads storage and
 * applies only the differences through Add and Remove. Storage is a compressed string of
 * serialized entries joined by an outer separator, each entry's fields joined by an inner one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TvGuide.Controller;
using TvGuide.Data;
using Xamarin.Essentials;
using Common.Utils;

namespace TvGuide.Settings
{
    public class SelectedProgramsSettings
    {
        public static SelectedProgramsSettings Instance { get; } = new SelectedProgramsSettings();

        const string SelectedProgramsPreferenceKey = "SelectedProgramsSettingsChannels";
        /// <summary>
        /// Differs from the separator inside ProgramEntry, so splitting the stored string yields
        /// whole entries.
        /// </summary>
        const string SerializeSeparator = "<[1]>";

        List<ProgramEntry> _programEntries = new List<ProgramEntry>();

        public event EventHandler<ProgramEventArgs> ProgramAdded = (e, x) => { };
        public event EventHandler<ProgramEventArgs> ProgramRemoved = (e, x) => { };

        public SelectedProgramsSettings()
        {
            // Loaded entries are inserted without saving, as they came from storage, and without
            // raising events.
            var programEntries = LoadPrograms();
            foreach (var programEntry in programEntries)
                Add(programEntry, true, true);
        }

        public void Add(ProgramEntry programEntry, bool suppressSave = false, bool suppressEvent = false)
        {
            if (!Contains(programEntry))
            {
                int index = _programEntries.Count;
                // Finds the first entry starting later and inserts before it: with stored starts
                // 18:00 and 20:00, a 19:00 entry goes to index 1, and one tied in time with
                // existing entries goes after them.
                for (int i = 0; i < _programEntries.Count; i++)
                {
                    if (_programEntries[i].Program.Time > programEntry.Program.Time)
                    {
                        index = i;
                        break;
                    }
                }

                _programEntries.Insert(index, programEntry);

                if (!suppressEvent)
                    ProgramAdded(this, new ProgramEventArgs(programEntry));

                if (!suppressSave)
                    SavePrograms();
            }
        }

        public void Remove(ProgramEntry programEntry, bool suppressSave = false, bool suppressEvent = false)
        {
            if (Contains(programEntry))
            {
                // List.Remove matches by Equals, so another instance with the same channel and
                // start removes the stored one; the event carries the instance passed in.
                _programEntries.Remove(programEntry);

                if (!suppressEvent)
                    ProgramRemoved(this, new ProgramEventArgs(programEntry));

                if (!suppressSave)
                    SavePrograms();
            }
        }

        public bool Contains(ProgramEntry programEntry)
        {
            return _programEntries.Contains(programEntry);
        }

        public List<ProgramEntry> GetPrograms()
        {
            // Returns a copy, so callers may Add or Remove while iterating the result.
            List<ProgramEntry> programEntries = new List<ProgramEntry>();
            programEntries.AddRange(_programEntries);

            return programEntries;
        }

        public List<ProgramEntry> GetPrograms(RunDay runDay)
        {
            List<ProgramEntry> programEntries = new List<ProgramEntry>();
            foreach (var programEntry in _programEntries)
            {
                if (runDay.DayIndex == programEntry.Program.RunDay.DayIndex)
                    programEntries.Add(programEntry);
            }

            return programEntries;
        }

        public void ReloadPrograms()
        {
            var diskEntries = LoadPrograms();

            // Both differences are computed before any change, so _programEntries is not modified
            // while being scanned.
            List<ProgramEntry> entriesToDelete = new List<ProgramEntry>();
            List<ProgramEntry> entriesToAdd = new List<ProgramEntry>();

            foreach (var entry in _programEntries)
            {
                if (!diskEntries.Contains(entry))
                    entriesToDelete.Add(entry);
            }
            foreach (var entry in diskEntries)
            {
                if (!_programEntries.Contains(entry))
                    entriesToAdd.Add(entry);
            }

            // Saving is suppressed because storage already holds this state, but events fire so
            // listeners such as the notification scheduler follow the change.
            foreach (var entry in entriesToDelete)
                Remove(entry, true, false);

            foreach (var entry in entriesToAdd)
                Add(entry, true, false);
        }

        static List<ProgramEntry> LoadPrograms()
        {
            List<ProgramEntry> programEntries = new List<ProgramEntry>();

            try
            {
                string programsString = Preferences.Get(SelectedProgramsPreferenceKey, string.Empty);
                if (!string.IsNullOrWhiteSpace(programsString))
                {
                    string[] datas = programsString.Decompress().Split(new string[] { SerializeSeparator }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var data in datas)
                    {
                        // Each entry is parsed on its own, so one unreadable entry is skipped
                        // while the rest load; the outer catch turns a failed read or decompress
                        // into an empty list.
                        try
                        {
                            programEntries.Add(new ProgramEntry(data));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return programEntries;
        }

        void SavePrograms()
        {
            // Only entries whose run day index is at least that of AppController's first run day
            // are written; older entries stay in memory but leave storage at the next save.
            RunDay today = AppController.Instance.RunDays.First();

            string result = string.Empty;
            foreach (var entry in _programEntries)
            {
                if (entry.Program.RunDay.DayIndex >= today.DayIndex)
                    result += entry.Serialize() + SerializeSeparator;
            }

            Preferences.Set(SelectedProgramsPreferenceKey, result.Compress());
        }

        public class ProgramEntry
        {
            static string SerializeSeparator = "<[0]>";

            public TvData.Channel Channel { get; }
            public TvData.Program Program { get; }

            public ProgramEntry(TvData.Channel channel, TvData.Program program)
            {
                Channel = channel;
                Program = program;
            }

            public ProgramEntry(string serialized)
            {
                // Fields come in the order Serialize writes them: channel id, title, punchline,
                // start ticks read as UTC, duration ticks, run day.
                string[] s = serialized.Split(new string[] { SerializeSeparator }, StringSplitOptions.None);
                Channel = Channels.GetChannel(s[0]);

                Program = new TvData.Program();
                Program.ChannelId = Channel.Id;
                Program.Title = s[1];
                Program.Punchline = s[2];
                Program.Time = new DateTime(long.Parse(s[3]), DateTimeKind.Utc);
                Program.Duration = new TimeSpan(long.Parse(s[4]));
                Program.RunDay = new RunDay(s[5]);
            }

            public double GetProgress()
            {
                // Fraction of the running time elapsed, clamped to 0..1: a 60-minute program
                // started 15 minutes ago gives 0.25, one not yet started gives 0.
                var timeFromStart = DateTime.UtcNow - Program.Time;
                double progress = (double)timeFromStart.Ticks / Program.Duration.Ticks;

                progress = Math.Min(1, Math.Max(progress, 0));
                return progress;
            }

            public string Serialize()
            {
                return Channel.Id +
                       SerializeSeparator +
                       Program.Title +
                       SerializeSeparator +
                       Program.Punchline +
                       SerializeSeparator +
                       Program.Time.Ticks.ToString() +
                       SerializeSeparator +
                       Program.Duration.Ticks.ToString() +
                       SerializeSeparator +
                       Program.RunDay.Serialize();
            }

            /// <summary>
            /// Identity is channel id plus start time only; title, duration and run day are
            /// ignored.
            /// </summary>
            public override bool Equals(object obj)
            {
                ProgramEntry other = (ProgramEntry)obj;

                if (Channel.Id.Equals(other.Channel.Id))
                    if (Program.Time.Equals(other.Program.Time))
                        return true;

                return false;
            }

            /// <summary>
            /// Uses the same fields as Equals, so equal entries share a hash code.
            /// </summary>
            public override int GetHashCode()
            {
                return (Channel.Id + Program.Time.Ticks.ToString()).GetHashCode();
            }
        }

        public class ProgramEventArgs : EventArgs
        {
            public ProgramEntry ProgramEntry { get; private set; }

            public ProgramEventArgs(ProgramEntry programEntry)
            {
                ProgramEntry = programEntry;
            }
        }
    }
}
