/*
 * These tests check five things against the shared app set up by AppTest. They cover converting
 * compressed legacy settings, the tv-day boundaries of RunDay and its string forms, interval and
 * time filtering in ChannelScheduleControl, parsing schedule lines fetched from a local
 * HttpListener, and the ProgramEntry round trip. Tests that change process-wide state put it back
 * in a finally block: the app data directory, the schedule URL environment variable and the
 * listener.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Common.Utils;
using Plugin.Settings;
using TvGuide.Controller;
using TvGuide.Data;
using TvGuide.Data.TvData;
using TvGuide.Settings;
using TvGuide.UI.Common.Controls;
using Xamarin.Essentials;
using Xunit;
using static TvGuide.Settings.SelectedProgramsSettings;

namespace TvGuide.Tests
{
    public class RuleTests : AppTest
    {
        public RuleTests(AppFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void LegacySettingsAreConvertedOnTheFirstStartAndKept()
        {
            // Conversion writes into the app data directory, so the test points it at a fresh temp
            // directory and restores the real one afterwards.
            string saved = FileSystem.AppDataDirectory;
            FileSystem.AppDataDirectory = Directory.CreateTempSubdirectory("tvguide-legacy").FullName;
            try
            {
                // Legacy values are compressed strings with fields split by "<[0]>". The
                // assertions map the fields in order to LargeFonts, RemoveOldProgramsFromSchedule
                // and NotificationTime (15).
                CrossSettings.Current.AddOrUpdateValue(nameof(ApplicationSettings), "True<[0]>True<[0]>15".Compress());
                // The trailing separator leaves an empty last field, yet only "kids" and "tv1" are
                // expected back, so empty entries must not become channels.
                CrossSettings.Current.AddOrUpdateValue(nameof(SelectedChannelsSettings), "kids<[0]>tv1<[0]>".Compress());

                var converted = new ApplicationSettings();
                Assert.True(converted.LargeFonts);
                Assert.True(converted.RemoveOldProgramsFromSchedule);
                Assert.Equal(15, converted.NotificationTime);
                Assert.Equal(new[] { "kids", "tv1" }, new SelectedChannelsSettings().Channels.Select(x => x.Id));

                // A second load must read the converted values rather than convert again; the
                // matching InstallationId shows the first result was stored.
                var next = new ApplicationSettings();
                Assert.Equal(converted.InstallationId, next.InstallationId);
                Assert.True(next.LargeFonts);
                Assert.Equal(15, next.NotificationTime);
            }
            finally
            {
                // Delete the temp tree recursively before restoring the path, because the path is
                // read from FileSystem.AppDataDirectory.
                Directory.Delete(FileSystem.AppDataDirectory, true);
                FileSystem.AppDataDirectory = saved;
            }
        }

        [Fact]
        public void RunDayKeepsTheTvDayAcrossFiveOClockAndRoundTrips()
        {
            // At 23:00 it is still the tv day of Feb 28. That schedule must run from 05:00 that
            // day to 02:00 the next, which is Feb 29 because 2024 is a leap year.
            RunDay day = new RunDay(new DateTime(2024, 2, 28, 23, 0, 0));
            Schedule schedule = TvDataManager.Instance.GetSchedule(Channels.GetChannel("tv1"), day);
            Assert.Equal(new DateTime(2024, 2, 28, 5, 0, 0, DateTimeKind.Utc), schedule.Programs.First().Time);
            Assert.Equal(new DateTime(2024, 2, 29, 2, 0, 0, DateTimeKind.Utc), schedule.Programs.Last().Time);
            // Programs after midnight keep the DayIndex of the day they were requested for.
            Assert.All(schedule.Programs, x => Assert.Equal(day.DayIndex, x.RunDay.DayIndex));

            // Serialize gives "yyyy-MM-dd" and ToScheduleUrlString gives "yyyyMMdd". Parsing the
            // serialized form must give back the same DayIndex.
            RunDay back = new RunDay(day.Serialize());
            Assert.Equal("2024-02-28", back.Serialize());
            Assert.Equal("20240228", back.ToScheduleUrlString());
            Assert.Equal(day.DayIndex, back.DayIndex);
            // 04:59 on Mar 1 falls before the 05:00 cut, so it belongs to Feb 29. That is two days
            // after Feb 28 only because of the leap day.
            Assert.Equal(day.DayIndex + 2, new RunDay(new DateTime(2024, 3, 1, 4, 59, 0)).DayIndex);
        }

        [Fact]
        public void IntervalsCutTheDayAtNoonSixAndNow()
        {
            RunDay day = new RunDay(new DateTime(2030, 1, 10));
            // Programs are built from local clock times converted to UTC, so the interval cuts are
            // checked against local time.
            Program At(RunDay runDay, DateTime time, int minutes, string title) =>
                new Program { ChannelId = "tv1", Title = title, Time = time.ToUniversalTime(), Duration = TimeSpan.FromMinutes(minutes), RunDay = runDay, Genre = 1 };
            Program Local(int hour, int minute, int minutes, string title) => At(day, new DateTime(2030, 1, 10, hour, minute, 0, DateTimeKind.Local), minutes, title);
            // "noon" (11:30–12:30) straddles noon and must show in Morning and Afternoon.
            // "morning" ends exactly at 12:00 and "tea" ends exactly at 18:00, so neither may
            // spill into the next interval.
            var schedule = new Schedule { Programs = { Local(10, 0, 120, "morning"), Local(11, 30, 60, "noon"), Local(12, 0, 60, "lunch"), Local(17, 0, 60, "tea"), Local(18, 0, 60, "evening") } };
            var control = new ChannelScheduleControl(Channels.GetChannel("tv1"), schedule, day, new Interval(Interval.IntervalType.Morning), new Genre(0));
            // Refilters the same control through Update and joins the visible titles in order.
            string Shown(Interval.IntervalType type)
            {
                control.Update(new Interval(type), new Genre(0));
                return string.Join(",", Titles(control));
            }

            Assert.Equal("morning,noon", Shown(Interval.IntervalType.Morning));
            Assert.Equal("noon,lunch,tea", Shown(Interval.IntervalType.Afternoon));
            Assert.Equal("evening", Shown(Interval.IntervalType.Evening));
            // On a day other than today, RestOfDay applies no time cut and shows all five
            // programs.
            Assert.Equal("morning,noon,lunch,tea,evening", Shown(Interval.IntervalType.RestOfDay));
            control.Close();

            // For today, RestOfDay drops what has already ended. "ended" ran from −2h to −1h and
            // goes; "running" started 30 minutes ago with 60 minutes length and stays.
            RunDay today = AppController.Instance.TodayRunDay;
            DateTime now = DateTime.UtcNow;
            var todays = new Schedule { Programs = { At(today, now.AddHours(-2), 60, "ended"), At(today, now.AddMinutes(-30), 60, "running"), At(today, now.AddHours(1), 60, "next") } };
            control = new ChannelScheduleControl(Channels.GetChannel("tv1"), todays, today, new Interval(Interval.IntervalType.RestOfDay), new Genre(0));
            Assert.Equal(new[] { "running", "next" }, Titles(control));
            control.Close();
        }

        [Fact]
        public void ScheduleLinesThatDoNotParseGiveAnErrorMessage()
        {
            // Tab-separated fields are UTC time, duration in minutes, a number, flags and title.
            // The flags "LR" are expected to give IsLive and IsRerun, and the missing description
            // field must come back as an empty string.
            string good = "2030-01-10T23:30Z\t90\t4\tLR\tShort";
            // Each bad body starts with the valid line. The whole schedule must still come back
            // empty with an error, not a partial list.
            var bodies = new System.Collections.Generic.Dictionary<string, string>
            {
                ["good"] = good,
                ["fields"] = good + "\n2030-01-10T23:30Z\t90\t4",
                ["time"] = good + "\n23:30\t90\t4\t\tTitle",
                ["number"] = good + "\n2030-01-10T23:30Z\tninety\t4\t\tTitle",
            };
            string url = $"http://127.0.0.1:{ListingsServer.FreePort()}/";
            string saved = Environment.GetEnvironmentVariable("TVGUIDE_SCHEDULE_URL");
            using var listener = new HttpListener { Prefixes = { url } };
            listener.Start();
            // Background loop that serves the body chosen by the first path segment. For
            // ".../good/", Segments[1] is "good/", and TrimEnd makes it "good", matching the
            // channel Id.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    byte[] body = Encoding.UTF8.GetBytes(bodies[context.Request.Url.Segments[1].TrimEnd('/')]);
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            });
            // Points schedule downloads at the local listener; the previous value is restored in
            // finally.
            Environment.SetEnvironmentVariable("TVGUIDE_SCHEDULE_URL", url);
            try
            {
                RunDay day = new RunDay(new DateTime(2030, 1, 10));
                Program program = TvDataManager.Instance.GetSchedule(new Channel { Id = "good" }, day).Programs.Single();
                Assert.Equal(new DateTime(2030, 1, 10, 23, 30, 0, DateTimeKind.Utc), program.Time);
                Assert.Equal(DateTimeKind.Utc, program.Time.Kind);
                Assert.True(program.IsLive && program.IsRerun);
                Assert.Equal((90, "Short", string.Empty), ((int)program.Duration.TotalMinutes, program.Title, program.Description));

                foreach (string bad in new[] { "fields", "time", "number" })
                {
                    Schedule schedule = TvDataManager.Instance.GetSchedule(new Channel { Id = bad }, day);
                    Assert.NotEmpty(schedule.ErrorMessage);
                    Assert.Empty(schedule.Programs);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TVGUIDE_SCHEDULE_URL", saved);
                // Stopping the listener clears IsListening so the serving loop can end.
                listener.Stop();
            }
        }

        [Fact]
        public void ProgramEntrySerializesAndParsesBack()
        {
            // A 23:30 UTC start on the Jan 10 run day, with a punchline and a 95-minute duration,
            // so each field has a value to compare.
            var program = new Program { ChannelId = "tv2", Title = "Round trip", Punchline = "There and back", Time = new DateTime(2030, 1, 10, 23, 30, 0, DateTimeKind.Utc), Duration = TimeSpan.FromMinutes(95), RunDay = new RunDay(new DateTime(2030, 1, 10)) };
            var entry = new ProgramEntry(Channels.GetChannel("tv2"), program);
            var back = new ProgramEntry(entry.Serialize());

            // The parsed entry must equal the original and carry the channel's display name. Kind
            // must stay Utc, and re-serializing must give the identical string.
            Assert.Equal(entry, back);
            Assert.Equal("TV Two", back.Channel.Name);
            Assert.Equal((program.Title, program.Punchline, program.Time, DateTimeKind.Utc, program.Duration), (back.Program.Title, back.Program.Punchline, back.Program.Time, back.Program.Time.Kind, back.Program.Duration));
            Assert.Equal(program.RunDay.DayIndex, back.Program.RunDay.DayIndex);
            Assert.Equal(entry.Serialize(), back.Serialize());
        }
    }
}
