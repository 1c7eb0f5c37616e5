using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using TvGuide.Data.TvData;
using TvGuide.UI.Common.Controls;
using TvGuide.UI.Common.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TvGuide.Tests
{
    // One app for all tests: storage in a temp folder, the listings server stand-in (without music.txt) on a free port.
    public class AppFixture : IDisposable
    {
        readonly string _root = Directory.CreateTempSubdirectory("tvguide-tests").FullName;
        readonly Process _server;

        public AppFixture()
        {
            FileSystem.AppDataDirectory = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
            Listings = Directory.CreateDirectory(Path.Combine(_root, "listings")).FullName;

            string repo = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "TvGuide.slnx")))
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            ShippedListings = Path.Combine(repo, "stubs", "ListingsServer", "listings");
            foreach (string file in Directory.GetFiles(ShippedListings).Where(x => !x.EndsWith("music.txt")))
                File.Copy(file, Path.Combine(Listings, Path.GetFileName(file)));

            string configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
            string url = "http://127.0.0.1:" + FreePort();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { Path.Combine(repo, "stubs", "ListingsServer", "bin", configuration, "net10.0", "ListingsServer.dll"), "--urls", url, "--listings", Listings })
                start.ArgumentList.Add(arg);
            _server = Process.Start(start);
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            WaitForServer(url + "/tv/schedule/tv1/20260101utc.txt");

            Environment.SetEnvironmentVariable("TVGUIDE_SCHEDULE_URL", url + "/tv/schedule/");
            Environment.SetEnvironmentVariable("TVGUIDE_SEARCH_URL", url + "/api/Search");

            AppTest.Do(() =>
            {
                App = new App();
                App.SendStart();
                App.MainPage.SendAppearing();
            });
            Nav = (NavigationPage)App.MainPage;
            Main = (MainPage)Nav.RootPage;
        }

        public App App { get; private set; }
        public NavigationPage Nav { get; }
        public MainPage Main { get; }
        public string Listings { get; }
        public string ShippedListings { get; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void WaitForServer(string url)
        {
            using var client = new HttpClient();
            for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(60); System.Threading.Thread.Sleep(200))
            {
                try
                {
                    if (client.GetAsync(url).Result.IsSuccessStatusCode)
                        return;
                }
                catch (Exception)
                {
                }
            }
            throw new TimeoutException("listings server did not start");
        }

        public void Dispose()
        {
            _server.Kill(true);
            _server.WaitForExit();
            Directory.Delete(_root, true);
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    [Collection("App")]
    public abstract class AppTest : IDisposable
    {
        protected readonly AppFixture Fixture;

        protected AppTest(AppFixture fixture)
        {
            Fixture = fixture;
        }

        protected NavigationPage Nav => Fixture.Nav;
        protected MainPage Main => Fixture.Main;

        public static void Idle() => MainLoop.Current.RunUntilIdle();

        public static void Do(Action action)
        {
            MainLoop.Current.BeginInvokeOnMainThread(action);
            Idle();
        }

        protected static IEnumerable<Element> Tree(Element element) => ElementTree.GetChildren(element).SelectMany(x => Tree(x).Prepend(x));

        protected static T Named<T>(Element root, string name) where T : Element => Tree(root).OfType<T>().First(x => x.StyleId == name);

        protected static string Text(Label label) => label.Text ?? string.Concat(label.FormattedText.Spans.Select(x => x.Text));

        protected static void Tap(Element root)
        {
            View view = Tree(root).Prepend(root).OfType<View>().First(x => x.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            Do(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        protected static void Click(Element root, string name) => Do(() => Named<Button>(root, name).SendClicked());

        protected static AlertRequest Alert() => AlertRequest.Open.Single();

        protected static void Answer(string choice)
        {
            AlertRequest alert = Alert();
            Do(() => alert.Answer(choice));
        }

        protected Page Toolbar(string name)
        {
            Do(() => Main.ToolbarItems.Single(x => x.StyleId == name).Activate());
            return Nav.CurrentPage;
        }

        protected void Pick(params (string Picker, int Index)[] picks)
        {
            Page page = Nav.CurrentPage;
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

        protected List<string[]> Listing(string channelId) =>
            File.ReadAllLines(Path.Combine(Fixture.ShippedListings, channelId + ".txt")).Where(x => x.Trim().Length > 0).Select(x => x.Split('\t')).ToList();

        protected List<SelectedProgramEntryControl> Strip() => Tree(Main).OfType<SelectedProgramEntryControl>().ToList();

        public void Dispose()
        {
            foreach (AlertRequest alert in AlertRequest.Open.ToList())
                Do(() => alert.Answer(null));
            Do(() => Nav.PopToRootAsync(false));
        }
    }
}
