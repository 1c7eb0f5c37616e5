/*
 * Builds one running app for the whole test collection and gives tests the helpers that drive it.
 * AppFixture copies the shipped listings into a temp folder and serves them through
 * ListingsServer. It points app storage at the same temp root, then starts App and keeps its
 * NavigationPage and MainPage. Every AppTest subclass shares that fixture through the App
 * collection, finds controls by walking the element tree and acts through Do. Its Dispose answers
 * leftover alerts and pops back to Main, so each test begins on the main page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TvGuide.Controller;
using TvGuide.Data;
using TvGuide.Data.TvData;
using TvGuide.UI.Common.Controls;
using TvGuide.UI.Common.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TvGuide.Tests
{
    // One app for all tests: storage in a temp folder, the listings server stand-in (without music.txt) on a free port.
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// Every file the tests create lives under this fresh temp folder, which Dispose deletes
        /// recursively.
        /// </summary>
        readonly string _root = Directory.CreateTempSubdirectory("tvguide-tests").FullName;
        readonly ListingsServer _server;

        public AppFixture()
        {
            // App data goes under the temp root, so settings written by tests disappear when the
            // fixture is disposed.
            FileSystem.AppDataDirectory = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
            Listings = Directory.CreateDirectory(Path.Combine(_root, "listings")).FullName;
            // music.txt is left out, so the music channel starts without a listing; a test copies
            // it in to exercise the error and reload path.
            foreach (string file in Directory.GetFiles(ShippedListings).Where(x => !x.EndsWith("music.txt")))
                File.Copy(file, Path.Combine(Listings, Path.GetFileName(file)));
            // The server reads this copied folder, so files added to or deleted from it change
            // what the app can load.
            _server = new ListingsServer(Listings);

            // The app is created, started and shown as appearing, in that order, inside Do, before
            // any test reads Nav or Main.
            AppTest.Do(() =>
            {
                App = new App();
                App.SendStart();
                App.MainPage.SendAppearing();
            });
            // These casts throw unless MainPage is a NavigationPage whose root page is a MainPage.
            Nav = (NavigationPage)App.MainPage;
            Main = (MainPage)Nav.RootPage;
        }

        public App App { get; private set; }
        public NavigationPage Nav { get; }
        public MainPage Main { get; }
        public string Listings { get; }
        public string ShippedListings => ListingsServer.ShippedListings;

        public void Dispose()
        {
            // The server is stopped before its folder is deleted.
            _server.Dispose();
            Directory.Delete(_root, true);
        }
    }

    /// <summary>
    /// The collection makes xUnit create one AppFixture for every class marked App and run those
    /// classes one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    [Collection("App")]
    public abstract class AppTest : UiTest, IDisposable
    {
        protected readonly AppFixture Fixture;

        protected AppTest(AppFixture fixture)
        {
            Fixture = fixture;
        }

        protected NavigationPage Nav => Fixture.Nav;
        protected MainPage Main => Fixture.Main;

        /// <summary>
        /// When Text is null, the spans' texts are joined instead; spans ab and cd give abcd.
        /// </summary>
        protected static string Text(Label label) => label.Text ?? string.Concat(label.FormattedText.Spans.Select(x => x.Text));

        protected static void Tap(Element root)
        {
            // The root is checked first, then its descendants in Tree order. The first view that
            // has a tap recognizer gets the tap, and First throws if none is found.
            View view = Tree(root).Prepend(root).OfType<View>().First(x => x.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            Do(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        /// <summary>
        /// Fails unless exactly one alert is open.
        /// </summary>
        protected static AlertRequest Alert() => AlertRequest.Open.Single();

        protected static void Answer(string choice)
        {
            // The alert is fetched before Do, so the one open at this moment is the one answered.
            AlertRequest alert = Alert();
            Do(() => alert.Answer(choice));
        }

        protected Page Toolbar(string name)
        {
            // Toolbar items are found by StyleId. The returned page is whatever is on top after
            // activation, which is Main itself for items that push nothing.
            Do(() => Main.ToolbarItems.Single(x => x.StyleId == name).Activate());
            return Nav.CurrentPage;
        }

        protected void Pick(params (string Picker, int Index)[] picks)
        {
            Page page = Nav.CurrentPage;
            // All picker indices are set in one Do, and then the page's apply button commits them.
            Do(() =>
            {
                foreach (var pick in picks)
                    Named<Picker>(page, pick.Picker).SelectedIndex = pick.Index;
            });
            Click(page, "_applyButton");
        }

        protected void Filter(int interval, int genre = 0)
        {
            Toolbar("_filtersToolbarItem");
            Pick(("_intervalPicker", interval), ("_genrePicker", genre));
        }

        protected void ClearFilter() => Click(Toolbar("_filtersToolbarItem"), "_clearButton");

        protected List<ChannelScheduleControl> Schedules() => Tree(Main).OfType<ChannelScheduleControl>().ToList();

        protected ChannelScheduleControl Schedule(string channelId) => Schedules().Single(x => x.Channel.Id == channelId);

        protected static List<string> Titles(Element schedule) => Tree(schedule).OfType<ChannelScheduleProgramControl>().Select(x => Named<Label>(x, "_titleLabel").Text).ToList();

        protected ChannelScheduleProgramControl ProgramControl(string channelId, string title) =>
            Tree(Schedule(channelId)).OfType<ChannelScheduleProgramControl>().First(x => Named<Label>(x, "_titleLabel").Text == title);

        /// <summary>
        /// Reads the unchanged shipped file and skips blank lines. The fields used elsewhere are 0
        /// start time, 1 length in minutes, 2 genre and 4 title.
        /// </summary>
        protected List<string[]> Listing(string channelId) =>
            File.ReadAllLines(Path.Combine(Fixture.ShippedListings, channelId + ".txt")).Where(x => x.Trim().Length > 0).Select(x => x.Split('\t')).ToList();

        // Setting TZ moves the app's local time: the minute timer sees it at its next tick. A zone whose TV day is (or is not) today's.
        protected static void SetZone(string zone)
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }

        /// <summary>
        /// Returns the first zone whose offset now differs from the local one and whose TV day
        /// matches today's (or not, as sameTvDay asks). A TV day is the date five hours earlier, so
        /// 03:00 on a date still counts as the day before. First throws if no zone fits.
        /// </summary>
        protected static string OtherZone(bool sameTvDay, params string[] zones)
        {
            DateTime now = DateTime.UtcNow;
            return zones.First(x => TimeZoneInfo.FindSystemTimeZoneById(x).GetUtcOffset(now) != TimeZoneInfo.Local.GetUtcOffset(now)
                && (new RunDay(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, x).AddHours(-5)).DayIndex == AppController.Instance.TodayRunDay.DayIndex) == sameTvDay);
        }

        protected List<SelectedProgramEntryControl> Strip() => Tree(Main).OfType<SelectedProgramEntryControl>().ToList();

        public void Dispose()
        {
            // Open is copied before the loop because answering alerts changes it. Popping to the
            // root leaves the next test on Main.
            foreach (AlertRequest alert in AlertRequest.Open.ToList())
                Do(() => alert.Answer(null));
            Do(() => Nav.PopToRootAsync(false));
        }
    }
}
