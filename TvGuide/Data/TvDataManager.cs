/*
 * Fetches and parses each channel's daily schedule over HTTP and keeps successful results in
 * memory for the life of the shared instance. GetSchedule builds a channel/day key and returns the
 * cached Schedule if one exists. Otherwise it downloads the text, splits it into lines and turns
 * each non-blank line into a Program through ParseProgram. Any failure, whether network or
 * parsing, yields an empty schedule with ErrorMessage set, and that result is not cached, so a
 * later call tries again. GetTestSchedule builds synthetic data without using the network.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using TvGuide.Data.TvData;

namespace TvGuide.Data
{
    public class TvDataManager
    {
        public static TvDataManager Instance { get; } = new TvDataManager();

        /// <summary>
        /// One client serves every request. A request lasting more than 20 seconds throws, and
        /// GetSchedule reports it through ErrorMessage.
        /// </summary>
        HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        /// <summary>
        /// The key is the channel id, a slash and the yyyy-MM-dd day. Entries are never removed.
        /// </summary>
        Dictionary<string, Schedule> _schedules = new Dictionary<string, Schedule>();

        public Schedule GetSchedule(Channel channel, RunDay runDay)
        {
            string key = channel.Id + "/" + runDay.Serialize();
            if (_schedules.TryGetValue(key, out Schedule cached))
                return cached;

            Schedule schedule = new Schedule();
            try
            {
                // Send is the synchronous HttpClient call, so this method blocks its caller until
                // a response arrives or the timeout expires.
                using (HttpResponseMessage response = _httpClient.Send(new HttpRequestMessage(HttpMethod.Get, channel.GetScheduleUri(runDay))))
                {
                    response.EnsureSuccessStatusCode();
                    using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
                        schedule.RawData = reader.ReadToEnd();
                }

                // Splitting on \n and trimming \r from each line handles both LF and CRLF endings.
                // Blank lines are skipped.
                foreach (string line in schedule.RawData.Split('\n'))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        schedule.Programs.Add(ParseProgram(line.TrimEnd('\r'), channel, runDay));
                }

                // A schedule is stored only after every line has parsed, so a failed download or
                // parse is never cached.
                _schedules[key] = schedule;
            }
            catch (Exception ex)
            {
                // Clearing drops any programs parsed before the failing line, so callers get
                // either all programs or none.
                schedule.Programs.Clear();
                schedule.ErrorMessage = ex.Message;
            }

            return schedule;
        }

        public Schedule GetTestSchedule(Channel channel, RunDay runDay)
        {
            Schedule schedule = new Schedule();
            // The synthetic day has 48 half-hour slots starting at 05:00 UTC, so the last slot
            // starts at 04:30 the next day.
            DateTime start = DateTime.SpecifyKind(runDay.ToDate(), DateTimeKind.Utc).AddHours(5);

            for (int i = 0; i < 48; i++)
            {
                // Genre cycles through 0 to 7 by slot index.
                schedule.Programs.Add(new Program
                {
                    ChannelId = channel.Id,
                    Time = start.AddMinutes(30 * i),
                    Duration = TimeSpan.FromMinutes(30),
                    Genre = i % 8,
                    Title = "Test program " + (i + 1),
                    TitleOrig = string.Empty,
                    Punchline = "Punchline " + (i + 1),
                    Episode = string.Empty,
                    Description = "Description of test program " + (i + 1),
                    RunDay = runDay,
                    BroadcastDate = runDay.Serialize()
                });
            }

            return schedule;
        }

        // start \t minutes \t genre \t flags \t title \t original title \t punchline \t episode \t description
        static Program ParseProgram(string line, Channel channel, RunDay runDay)
        {
            // Five to nine tab-separated fields are accepted. Any other count throws
            // FormatException, which GetSchedule turns into its error message.
            string[] fields = line.Split('\t');
            if (fields.Length < 5 || fields.Length > 9)
                throw new FormatException("Bad schedule line: " + line);

            // Padding to nine fields leaves the missing optional fields null, and the ?? checks
            // below turn them into empty strings; a five-field line ends at the title.
            Array.Resize(ref fields, 9);

            // The start is parsed as a UTC timestamp to the minute and kept in UTC. A malformed
            // time or number makes parsing throw.
            return new Program
            {
                ChannelId = channel.Id,
                Time = DateTime.ParseExact(fields[0], "yyyy-MM-dd'T'HH:mm'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
                Duration = TimeSpan.FromMinutes(int.Parse(fields[1], CultureInfo.InvariantCulture)),
                Genre = int.Parse(fields[2], CultureInfo.InvariantCulture),
                IsLive = fields[3].Contains("L"),
                IsRerun = fields[3].Contains("R"),
                Title = fields[4],
                TitleOrig = fields[5] ?? string.Empty,
                Punchline = fields[6] ?? string.Empty,
                Episode = fields[7] ?? string.Empty,
                Description = fields[8] ?? string.Empty,
                RunDay = runDay,
                BroadcastDate = runDay.Serialize()
            };
        }
    }
}
