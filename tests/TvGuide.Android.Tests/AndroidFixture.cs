using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Common.Advertising;
using Plugin.InAppBilling;
using TvGuide.Droid;
using TvGuide.Settings;
using TvGuide.UI.Common.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using Phone = Android.App.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TvGuide.Android.Tests
{
    // One process, one device: app storage in a temp folder, the listings server stand-in on a loopback port, the app started as Android's launcher does.
    public class AndroidFixture : IDisposable
    {
        readonly string _root = Directory.CreateTempSubdirectory("tvguide-android-tests").FullName;
        readonly Process _server;

        public AndroidFixture()
        {
            FileSystem.AppDataDirectory = _root;

            string repo = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "TvGuide.slnx")))
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            Listings = Path.Combine(repo, "stubs", "ListingsServer", "listings");
            string configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { Path.Combine(repo, "stubs", "ListingsServer", "bin", configuration, "net10.0", "ListingsServer.dll"), "--urls", url, "--listings", Listings })
                start.ArgumentList.Add(arg);
            _server = Process.Start(start);
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            using (var client = new HttpClient())
                for (var clock = Stopwatch.StartNew(); !Up(client, url + "/tv/schedule/tv1/20260101utc.txt"); Thread.Sleep(200))
                    if (clock.Elapsed > TimeSpan.FromSeconds(60))
                        throw new TimeoutException("listings server did not start");

            Environment.SetEnvironmentVariable("TVGUIDE_SCHEDULE_URL", url + "/tv/schedule/");
            Environment.SetEnvironmentVariable("TVGUIDE_SEARCH_URL", url + "/api/Search");
            Launch();
        }

        public string Listings { get; private set; }
        public TimeSpan SplashTime { get; private set; }

        static bool Up(HttpClient client, string url)
        {
            try
            {
                return client.GetAsync(url).Result.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Launch()
        {
            var clock = Stopwatch.StartNew();
            Xamarin.Forms.Platform.Android.Platform.Launch(Assembly.Load("TvGuide.Android"));
            MainLoop.Current.RunUntil(() => Phone.Activities.OfType<MainActivity>().Any(), TimeSpan.FromSeconds(10));
            SplashTime = clock.Elapsed;
            MainLoop.Current.RunUntilIdle();
        }

        public void Quit()
        {
            foreach (var activity in Phone.Activities.ToList())
                activity.Finish();
            MainLoop.Current.RunUntilIdle();
        }

        public void Dispose()
        {
            Quit();
            _server.Kill(true);
            _server.WaitForExit();
            Directory.Delete(_root, true);
        }
    }

    [CollectionDefinition("Android")]
    public class AndroidCollection : ICollectionFixture<AndroidFixture>
    {
    }

    [Collection("Android")]
    public abstract class AndroidTest : IDisposable
    {
        protected readonly AndroidFixture Fixture;
        readonly int _launchedCount = ApplicationSettings.Instance.AppLaunchedCount;

        protected AndroidTest(AndroidFixture fixture)
        {
            Fixture = fixture;
        }

        protected static NavigationPage Nav => (NavigationPage)Xamarin.Forms.Application.Current.MainPage;
        protected static MainPage Main => (MainPage)Nav.RootPage;

        protected static void Do(Action action)
        {
            MainLoop.Current.BeginInvokeOnMainThread(action);
            MainLoop.Current.RunUntilIdle();
        }

        protected static IEnumerable<Element> Tree(Element element) => ElementTree.GetChildren(element).SelectMany(x => Tree(x).Prepend(x));

        protected static T Named<T>(Element root, string name) where T : Element => Tree(root).OfType<T>().First(x => x.StyleId == name);

        protected static void Tap(View view) => Do(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        protected static void Click(Element root, string name) => Do(() => Named<Button>(root, name).SendClicked());

        protected static bool Until(Func<bool> condition) => MainLoop.Current.RunUntil(condition, TimeSpan.FromSeconds(10));

        protected static AlertRequest Alert()
        {
            Until(() => AlertRequest.Open.Count > 0);
            return AlertRequest.Open.Single();
        }

        protected static void Answer(string choice)
        {
            AlertRequest alert = Alert();
            Do(() => alert.Answer(choice));
        }

        protected static Page Toolbar(string name)
        {
            Do(() => Main.ToolbarItems.Single(x => x.StyleId == name).Activate());
            return Nav.CurrentPage;
        }

        protected static HorizontalBannerAdControl Banner() => Tree(Main).OfType<HorizontalBannerAdControl>().SingleOrDefault();

        // The main page is left and shown again (its ad comes and goes with it).
        protected static void ReturnToMain() => Do(() =>
        {
            Nav.PopToRootAsync(false);
            Nav.PushAsync(new ContentPage(), false);
            Nav.PopAsync(false);
        });

        protected static HorizontalBannerAdControl ShowBanner()
        {
            ApplicationSettings.Instance.AppLaunchedCount = Math.Max(5, ApplicationSettings.Instance.AppLaunchedCount);
            ReturnToMain();
            Until(() => Banner() != null);
            MainLoop.Current.RunUntilIdle();
            return Banner();
        }

        public void Dispose()
        {
            foreach (AlertRequest alert in AlertRequest.Open.ToList())
                Do(() => alert.Answer(null));
            ApplicationSettings.Instance.AppLaunchedCount = _launchedCount;
            ApplicationSettings.Instance.RemoveAdsProductPurchased = false;
            CrossInAppBilling.Current.Purchases.Clear();
            Phone.StartedIntents.Clear();
            ReturnToMain();
        }
    }
}
