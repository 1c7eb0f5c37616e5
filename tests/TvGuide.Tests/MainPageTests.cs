/*
 * Checks the main page on the shared app. It covers loading each selected channel's schedule, the
 * error and reload path, program details, the context menu, the selected-programs strip,
 * reminders, filters, channel selection, settings, toolbar actions and the minute timer. Tests
 * compare the UI against the shipped listing files read through Listing. Whatever a test changes
 * (filter, selected programs, channel list, settings pickers, time zone, program lengths) is set
 * back in finally. Tests that wait on the minute timer poll MainLoop for up to 20 seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Plugin.LocalNotification;
using TvGuide.Controller;
using TvGuide.Data;
using TvGuide.Data.TvData;
using TvGuide.Settings;
using TvGuide.UI;
using TvGuide.UI.Common.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static TvGuide.Settings.SelectedProgramsSettings;

namespace TvGuide.Tests
{
    public class MainPageTests : AppTest
    {
        public MainPageTests(AppFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Builds a tv1 entry on the selected run day with an empty punchline; callers pass UTC
        /// times relative to now.
        /// </summary>
        static ProgramEntry Entry(string title, DateTime time, int minutes) => new ProgramEntry(Channels.GetChannel("tv1"),
            new Program { ChannelId = "tv1", Title = title, Punchline = string.Empty, Time = time, Duration = TimeSpan.FromMinutes(minutes), RunDay = AppController.Instance.SelectedRunDay });

        [Fact]
        public void LoadsTheSelectedChannelsSchedules()
        {
            // Interval index 0 with genre 0 lets every listed program through, so each schedule
            // must equal its whole file, in order.
            Filter(0);
            try
            {
                // Headers must show the selected channels' names, and schedules their ids, both in
                // settings order.
                Assert.Equal(SelectedChannelsSettings.Instance.Channels.Select(x => x.Name), Tree(Main).OfType<ChannelHeaderControl>().Select(x => Named<Label>(x, "_channelNameLabel").Text));
                Assert.Equal(SelectedChannelsSettings.Instance.Channels.Select(x => x.Id), Schedules().Select(x => x.Channel.Id));
                foreach (ChannelScheduleControl schedule in Schedules())
                    Assert.Equal(Listing(schedule.Channel.Id).Select(x => x[4]), Titles(schedule));
            }
            finally
            {
                ClearFilter();
            }
        }

        [Fact]
        public void MissingListingShowsTheErrorAndItsRefreshReloads()
        {
            // The channel list is saved so finally can restore it, delete music.txt again and
            // refresh.
            ReadOnlyCollection<Channel> saved = SelectedChannelsSettings.Instance.Channels;
            string music = Path.Combine(Fixture.Listings, "music.txt");
            Filter(0);
            try
            {
                // music has no file in the served folder, so its schedule shows the error info
                // while tv1 still loads.
                SelectedChannelsSettings.Instance.Channels = new ReadOnlyCollection<Channel>(new[] { Channels.GetChannel("tv1"), Channels.GetChannel("music") });
                Toolbar("_refreshToolbarItem");
                ChannelScheduleInfoControl info = Tree(Schedule("music")).OfType<ChannelScheduleInfoControl>().Single();
                Assert.Equal(AppResources.ChannelScheduleControl_ScheduleErrorInfoText, Named<Label>(info, "_infoLabel").Text);
                Assert.Empty(Titles(Schedule("music")));
                Assert.NotEmpty(Titles(Schedule("tv1")));

                // With the file now present, the info control's button must reload the schedule:
                // the error disappears and the titles match the file.
                File.Copy(Path.Combine(Fixture.ShippedListings, "music.txt"), music);
                Tap(Tree(info).OfType<ImageLabelButton>().Single());
                Assert.Empty(Tree(Schedule("music")).OfType<ChannelScheduleInfoControl>());
                Assert.Equal(Listing("music").Select(x => x[4]), Titles(Schedule("music")));
            }
            finally
            {
                File.Delete(music);
                SelectedChannelsSettings.Instance.Channels = saved;
                Toolbar("_refreshToolbarItem");
                ClearFilter();
            }
        }

        [Fact]
        public void TappingAProgramShowsAndHidesItsDetails()
        {
            Filter(0);
            try
            {
                ChannelScheduleProgramControl program = ProgramControl("tv1", "Good Morning");
                Label details = Named<Label>(program, "_detailsLabel");
                Tap(program);
                Assert.True(details.IsVisible);
                // Details join the punchline, the description and the genre name with line breaks.
                Assert.Equal(string.Join(Environment.NewLine, "Coffee, news and guests", "Breakfast show live from the studio.", AppResources.Genre_Shows), details.Text);
                Tap(program);
                Assert.False(details.IsVisible);
            }
            finally
            {
                ClearFilter();
            }
        }

        [Fact]
        public void ContextMenuSelectsCopiesSharesAndDeselects()
        {
            Filter(0);
            try
            {
                ChannelScheduleProgramControl program = ProgramControl("tv1", "Kitchen Heroes");
                Image star = Named<Image>(program, "_starImage");
                // Long-presses the program, checks the sheet title and answers with choice, or
                // with the first button when choice is null. The first button's label is returned
                // because it names the toggle: Select before selection, Deselect after.
                string Menu(string choice)
                {
                    Do(() => program.RaiseLongPressing());
                    AlertRequest sheet = Alert();
                    Assert.Equal("Kitchen Heroes", sheet.Title);
                    string first = sheet.Buttons[0];
                    Answer(choice ?? first);
                    return first;
                }

                Assert.Equal(AppResources.ChannelScheduleProgramControl_ActionSelect, Menu(null));
                Assert.True(star.IsVisible);
                // The selection is checked through a newly constructed settings object rather than
                // Instance.
                Assert.Contains(new SelectedProgramsSettings().GetPrograms(), x => x.Program.Title == "Kitchen Heroes");

                Menu(AppResources.ChannelScheduleProgramControl_ActionCopyTitle);
                Assert.Equal("Kitchen Heroes", Clipboard.GetTextAsync().Result);

                Menu(AppResources.ChannelScheduleProgramControl_ActionCopyAll);
                // Copy all gives four lines: title, a time line ending in - TV One, punchline and
                // description. Index 1 is left out of the exact comparison because it holds the
                // time.
                string[] all = Clipboard.GetTextAsync().Result.Split(Environment.NewLine);
                Assert.Equal(new[] { "Kitchen Heroes", "Cook like a pro", "Three chefs, one pan." }, all.Where((x, i) => i != 1));
                Assert.EndsWith(" - TV One", all[1]);

                Menu(AppResources.ChannelScheduleProgramControl_ActionShare);
                Assert.Equal("Kitchen Heroes", Share.Requests.Last().Title);
                // Share must send the same text that copy all put on the clipboard, titled with
                // the program name.
                Assert.Equal(string.Join(Environment.NewLine, all), Share.Requests.Last().Text);

                // The first button now reads Deselect; choosing it hides the star and removes the
                // program.
                Assert.Equal(AppResources.ChannelScheduleProgramControl_ActionDeselect, Menu(null));
                Assert.False(star.IsVisible);
                Assert.DoesNotContain(SelectedProgramsSettings.Instance.GetPrograms(), x => x.Program.Title == "Kitchen Heroes");
            }
            finally
            {
                ClearFilter();
            }
        }

        [Fact]
        public void StripShowsProgressAndItsStarRemoves()
        {
            // Started 30 minutes ago with a 60-minute length, the program is half over, so the
            // progress box is about half the background width.
            ProgramEntry running = Entry("Strip test", DateTime.UtcNow.AddMinutes(-30), 60);
            try
            {
                Do(() => SelectedProgramsSettings.Instance.Add(running));
                SelectedProgramEntryControl entry = Strip().Single();
                Assert.Equal(Environment.NewLine + "Strip test", Named<Label>(entry, "_label").FormattedText.Spans[1].Text);
                // The progress box is the only BoxView in the entry without a StyleId.
                BoxView progress = Tree(entry).OfType<BoxView>().Single(x => x.StyleId == null);
                Assert.InRange(progress.WidthRequest / LayoutValues.SelectedProgramEntryControl_BackgroundBoxView_WidthRequest, 0.45, 0.55);

                Tap(Named<BoxView>(entry, "_starClickBoxView"));
                Assert.Empty(Strip());
                Assert.False(SelectedProgramsSettings.Instance.Contains(running));
            }
            finally
            {
                Do(() => SelectedProgramsSettings.Instance.Remove(running));
            }
        }

        [Fact]
        public void RemindersAreScheduledMovedWithTheNotificationTimeAndCancelled()
        {
            ProgramEntry later = Entry("Reminder test", DateTime.UtcNow.AddHours(3), 30);
            // The reminder is found by the ending of its description. SingleOrDefault gives null
            // when none is scheduled and throws if there are two.
            NotificationRequest Reminder() => LocalNotificationCenter.Current.Scheduled.Values.SingleOrDefault(x => x.Description.EndsWith(" - TV One - Reminder test"));
            try
            {
                Do(() => SelectedProgramsSettings.Instance.Add(later));
                // With the notification time at its default (picker index 0, restored in finally),
                // the reminder fires at the program start.
                Assert.Equal(later.Program.Time.ToLocalTime(), Reminder().Schedule.NotifyTime);

                Toolbar("_settingsToolbarItem");
                // Picker index 3 sets 15 minutes, so the reminder must move 15 minutes earlier: a
                // 21:00 start now notifies at 20:45.
                Pick(("_notificationTimePicker", 3));
                Assert.Equal(15, ApplicationSettings.Instance.NotificationTime);
                Assert.Equal(later.Program.Time.AddMinutes(-15).ToLocalTime(), Reminder().Schedule.NotifyTime);

                // Removing the program must drop the scheduled reminder and record its id as the
                // last cancelled one.
                int id = Reminder().NotificationId;
                Do(() => SelectedProgramsSettings.Instance.Remove(later));
                Assert.Null(Reminder());
                Assert.Equal(id, LocalNotificationCenter.Current.Cancelled.Last());
            }
            finally
            {
                Do(() => SelectedProgramsSettings.Instance.Remove(later));
                Toolbar("_settingsToolbarItem");
                Pick(("_notificationTimePicker", 0));
            }
        }

        [Fact]
        public void FilterAppliesIntervalAndGenreAndClearRestoresTheDefaults()
        {
            // Genre picker index 4 must keep exactly the rows whose genre field is 3, in file
            // order.
            Filter(0, 4);
            try
            {
                foreach (ChannelScheduleControl schedule in Schedules())
                    Assert.Equal(Listing(schedule.Channel.Id).Where(x => x[2] == "3").Select(x => x[4]), Titles(schedule));
            }
            finally
            {
                ClearFilter();
            }

            // After clearing, the selected interval and genre must be the same objects as the
            // defaults.
            Assert.Same(AppController.Instance.DefaultInterval, AppController.Instance.SelectedInterval);
            Assert.Same(AppController.Instance.DefaultGenre, AppController.Instance.SelectedGenre);
            // This is midnight of the run day, marked UTC so the sums below compare with
            // DateTime.UtcNow.
            DateTime day = DateTime.SpecifyKind(AppController.Instance.SelectedRunDay.ToDate(), DateTimeKind.Utc);
            string RestOfDay(string channelId, DateTime now) => string.Join("|", Listing(channelId).Where(x =>
            {
                TimeSpan start = TimeSpan.Parse(x[0]);
                // A start before 05:00 belongs to the next calendar date, so a 60-minute row at
                // 01:30 on run day D ends at 02:30 on D plus one. Rows whose end is after now are
                // kept.
                return day + start + TimeSpan.FromDays(start.Hours < 5 ? 1 : 0) + TimeSpan.FromMinutes(int.Parse(x[1])) > now;
            }).Select(x => x[4]));
            foreach (ChannelScheduleControl schedule in Schedules())
                Assert.Contains(string.Join("|", Titles(schedule)), new[] { RestOfDay(schedule.Channel.Id, DateTime.UtcNow.AddSeconds(-10)), RestOfDay(schedule.Channel.Id, DateTime.UtcNow) });
        }

        [Fact]
        public void SelectedAndOrderedChannelsAreSavedAndKeptForTheNextStart()
        {
            ReadOnlyCollection<Channel> saved = SelectedChannelsSettings.Instance.Channels;
            try
            {
                Page select = Toolbar("_channelsToolbarItem");
                var items = Tree(select).OfType<ChannelItemSelectControl>().ToList();
                // Tapping toggles each channel: sport is dropped and kids is added at the end.
                Tap(items.Single(x => x.Channel.Id == "sport"));
                Tap(items.Single(x => x.Channel.Id == "kids"));
                Click(select, "_nextButton");

                Page order = Nav.CurrentPage;
                // kids is moved up by one place.
                Tap(Named<Image>(Tree(order).OfType<ChannelItemOrderControl>().Single(x => x.Channel.Id == "kids"), "_moveUpImage"));
                // The order page goes through disappearing and appearing before saving, and the
                // new order must survive that.
                Do(() => { order.SendDisappearing(); order.SendAppearing(); });
                Click(order, "_saveButton");

                // Expected order: the saved ids without sport, kids appended, then the last two
                // swapped. tv1, sport, news becomes tv1, news, kids and then tv1, kids, news.
                string[] expected = saved.Select(x => x.Id).Where(x => x != "sport").Append("kids").ToArray();
                (expected[^1], expected[^2]) = (expected[^2], expected[^1]);
                Assert.Same(Main, Nav.CurrentPage);
                Assert.Equal(expected, Schedules().Select(x => x.Channel.Id));
                // A newly constructed settings object must hold the same order.
                Assert.Equal(expected, new SelectedChannelsSettings().Channels.Select(x => x.Id));
            }
            finally
            {
                SelectedChannelsSettings.Instance.Channels = saved;
                Toolbar("_refreshToolbarItem");
            }
        }

        [Fact]
        public void LargeFontsResizeAndReloadTheSchedule()
        {
            var before = Schedules();
            try
            {
                Toolbar("_settingsToolbarItem");
                Pick(("_textSizePicker", 1));
                // Picker index 1 must give 280-wide schedules and 18-point channel names. None of
                // the earlier schedule controls may remain, which shows the schedule was rebuilt.
                Assert.All(Schedules(), x => Assert.Equal(280, x.WidthRequest));
                Assert.All(Tree(Main).OfType<ChannelHeaderControl>(), x => Assert.Equal(18, Named<Label>(x, "_channelNameLabel").FontSize));
                Assert.Empty(Schedules().Intersect(before));
            }
            finally
            {
                Toolbar("_settingsToolbarItem");
                Pick(("_textSizePicker", 0));
            }
            // Back at index 0, the width returns to 210.
            Assert.All(Schedules(), x => Assert.Equal(210, x.WidthRequest));
        }

        [Fact]
        public void OldProgramsSettingHidesEndedSelectedPrograms()
        {
            // The program ended an hour ago: with the old-programs picker at 1 it still shows on
            // the strip, and at 0 it is hidden.
            ProgramEntry ended = Entry("Ended test", DateTime.UtcNow.AddHours(-2), 60);
            try
            {
                Do(() => SelectedProgramsSettings.Instance.Add(ended));
                Assert.Single(Strip());
                Toolbar("_settingsToolbarItem");
                Pick(("_removeOldProgramsPicker", 0));
                Assert.Empty(Strip());
            }
            finally
            {
                Toolbar("_settingsToolbarItem");
                Pick(("_removeOldProgramsPicker", 1));
                Do(() => SelectedProgramsSettings.Instance.Remove(ended));
            }
        }

        [Fact]
        public void AboutShowsVersionAndInstallationId()
        {
            Toolbar("_aboutToolbarItem");
            Assert.Equal(AppInfo.Name, Alert().Title);
            Assert.Contains(AppInfo.VersionString, Alert().Message);
            Assert.Contains(ApplicationSettings.Instance.InstallationId.ToString(), Alert().Message);
            Answer("OK");
        }

        [Fact]
        public void FeedbackComposesAMail()
        {
            int count = Email.Messages.Count;
            Toolbar("_feedbackToolbarItem");
            Assert.Equal(count + 1, Email.Messages.Count);
            Assert.Equal(new[] { "feedback@tvguide-dev.example" }, Email.Messages.Last().To);
            Assert.StartsWith(AppInfo.Name + " (" + AppInfo.VersionString, Email.Messages.Last().Subject);
        }

        [Fact]
        public void ShareAppHandsOverTheShareText()
        {
            Toolbar("_shareToolbarItem");
            Assert.Equal(AppResources.MainPage_ShareText, Share.Requests.Last().Text);
            Assert.Equal(AppResources.MainPage_ShareTitle, Share.Requests.Last().Title);
        }

        [Fact]
        public void MinuteTimerReloadsTheScheduleWhenTheDayChanges()
        {
            int today = AppController.Instance.TodayRunDay.DayIndex;
            // A zone with a different TV day is chosen, so the minute timer's next tick must
            // switch today's run day; RunUntil waits up to 20 seconds for it.
            string zone = OtherZone(false, "Etc/GMT-14", "Etc/GMT+12");
            string saved = Environment.GetEnvironmentVariable("TZ");
            try
            {
                SetZone(zone);
                Assert.True(MainLoop.Current.RunUntil(() => AppController.Instance.TodayRunDay.DayIndex != today, TimeSpan.FromSeconds(20)));
                // Once idle, today's run day is the local date five hours back, and every schedule
                // shows it.
                Idle();
                Assert.Equal(DateTime.Now.AddHours(-5).Date, AppController.Instance.TodayRunDay.ToDate());
                Assert.All(Schedules(), x => Assert.Same(AppController.Instance.TodayRunDay, x.RunDay));
            }
            finally
            {
                // The original TZ is restored and the timer given up to 20 seconds to switch back,
                // so that the last assertion sees today's schedules.
                SetZone(saved);
                MainLoop.Current.RunUntil(() => AppController.Instance.TodayRunDay.DayIndex == today, TimeSpan.FromSeconds(20));
                Idle();
            }
            Assert.All(Schedules(), x => Assert.Equal(today, x.RunDay.DayIndex));
        }

        [Fact]
        public void MinuteTimerDropsEndedProgramsAndMovesTheStripProgress()
        {
            // This is the first tv1 program not yet ended, and it must be the first title shown.
            Program first = TvDataManager.Instance.GetSchedule(Channels.GetChannel("tv1"), AppController.Instance.SelectedRunDay).Programs.First(x => x.Time + x.Duration > DateTime.UtcNow);
            TimeSpan duration = first.Duration;
            ProgramEntry running = Entry("Progress test", DateTime.UtcNow.AddMinutes(-30), 60);
            List<string> shown = Titles(Schedule("tv1"));
            string saved = Environment.GetEnvironmentVariable("TZ");
            try
            {
                Do(() => SelectedProgramsSettings.Instance.Add(running));
                BoxView progress = Tree(Strip().Single()).OfType<BoxView>().Single(x => x.StyleId == null);
                Assert.Equal(first.Title, shown[0]);

                // Its length is cut so it ended a minute ago, and the strip program is lengthened
                // to 120 minutes: 30 of 120 minutes gives a progress near 0.25.
                first.Duration = DateTime.UtcNow - first.Time - TimeSpan.FromMinutes(1);
                running.Program.Duration = TimeSpan.FromMinutes(120);
                // The zone changes but the TV day stays, so the next tick drops the ended program
                // without switching the day.
                SetZone(OtherZone(true, "Etc/GMT-1", "Etc/GMT+1", "Etc/GMT-2"));
                Assert.True(MainLoop.Current.RunUntil(() => Titles(Schedule("tv1")).Count < shown.Count, TimeSpan.FromSeconds(20)));
                Assert.Equal(shown.Skip(1), Titles(Schedule("tv1")));
                Assert.InRange(progress.WidthRequest / LayoutValues.SelectedProgramEntryControl_BackgroundBoxView_WidthRequest, 0.2, 0.3);
            }
            finally
            {
                // The program from GetSchedule was changed in place, so its length is put back and
                // the timer is given time to show the full list again.
                first.Duration = duration;
                Do(() => SelectedProgramsSettings.Instance.Remove(running));
                SetZone(saved);
                MainLoop.Current.RunUntil(() => Titles(Schedule("tv1")).Count == shown.Count, TimeSpan.FromSeconds(20));
            }
            Assert.Equal(shown, Titles(Schedule("tv1")));
        }

        [Fact]
        public void HeaderAndScheduleScrollSidewaysTogether()
        {
            ScrollView header = Named<ScrollView>(Main, "_channelHeaderScrollView"), schedule = Named<ScrollView>(Main, "_channelScheduleScrollView");
            try
            {
                // Scrolling the schedule to (120, 40) moves the header only sideways, to (120, 0).
                // Scrolling the header to 30 moves the schedule sideways while it keeps its
                // vertical 40.
                Do(() => schedule.SetScrolledPosition(120, 40));
                Assert.Equal((120d, 0d), (header.ScrollX, header.ScrollY));
                Do(() => header.SetScrolledPosition(30, 0));
                Assert.Equal((30d, 40d), (schedule.ScrollX, schedule.ScrollY));
            }
            finally
            {
                Do(() => schedule.SetScrolledPosition(0, 0));
            }
        }

        [Fact]
        public void PerformanceTestFillsTenTestSchedulesAndReportsItsTime()
        {
            try
            {
                Toolbar("_perfTestToolbarItem");
                Assert.Equal("Performance Test", Alert().Title);
                // The message is Time Elapsed: followed by a number. That number is parsed with
                // the current culture and must lie between 0.001 and 30.
                Assert.InRange(double.Parse(Alert().Message.Substring("Time Elapsed: ".Length)), 0.001, 30);
                // Ten headers and ten schedules of programs named Test program are shown; the
                // refresh in finally reloads the selected channels.
                Assert.Equal(10, Tree(Main).OfType<ChannelHeaderControl>().Count());
                Assert.Equal(10, Schedules().Count);
                Assert.All(Schedules().SelectMany(Titles), x => Assert.StartsWith("Test program ", x));
            }
            finally
            {
                Toolbar("_refreshToolbarItem");
            }
        }
    }
}
