using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Advertising;
using Common.InAppProducts;
using Plugin.InAppBilling;
using TvGuide.Droid;
using TvGuide.Settings;
using TvGuide.Tests;
using TvGuide.UI.Common.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using Phone = Android.App.Application;

namespace TvGuide.Android.Tests
{
    // One process, one device: app storage in a temp folder, the listings server stand-in on a loopback port, the app started as Android's launcher does.
    public class AndroidFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the folder exists when storage is
        /// pointed at it.
        /// </summary>
        readonly string _root = Directory.CreateTempSubdirectory("tvguide-android-tests").FullName;
        readonly ListingsServer _server;

        public AndroidFixture()
        {
            // Storage is set before the server starts and the app launches, so the app uses this
            // folder from its start.
            FileSystem.AppDataDirectory = _root;
            _server = new ListingsServer(Listings);
            Launch();
        }

        public string Listings => ListingsServer.ShippedListings;
        public TimeSpan SplashTime { get; private set; }

        public void Launch()
        {
            var clock = Stopwatch.StartNew();
            Xamarin.Forms.Platform.Android.Platform.Launch(Assembly.Load("TvGuide.Android"));
            // SplashTime covers the launch up to the first MainActivity, so any activities before
            // it count as splash. Launch is public so a test can start the app again after Quit.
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
            // The app is closed before the server stops, and the folder is deleted recursively
            // last.
            Quit();
            _server.Dispose();
            Directory.Delete(_root, true);
        }
    }

    [CollectionDefinition("Android")]
    public class AndroidCollection : ICollectionFixture<AndroidFixture>
    {
    }

    [Collection("Android")]
    public abstract class AndroidTest : UiTest, IDisposable
    {
        protected readonly AndroidFixture Fixture;
        /// <summary>
        /// xUnit builds a new instance for each test, so this is the launch count before that test,
        /// restored in Dispose.
        /// </summary>
        readonly int _launchedCount = ApplicationSettings.Instance.AppLaunchedCount;

        protected AndroidTest(AndroidFixture fixture)
        {
            Fixture = fixture;
        }

        /// <summary>
        /// These casts throw unless the main page is a NavigationPage rooted at MainPage.
        /// </summary>
        protected static NavigationPage Nav => (NavigationPage)Xamarin.Forms.Application.Current.MainPage;
        protected static MainPage Main => (MainPage)Nav.RootPage;

        protected static void Tap(View view, int times = 1) => Do(() =>
        {
            for (int i = 0; i < times; i++)
                view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        });

        protected static bool Until(Func<bool> condition) => MainLoop.Current.RunUntil(condition, TimeSpan.FromSeconds(10));

        protected static AlertRequest Alert()
        {
            Until(() => AlertRequest.Open.Count > 0);
            // Waits up to ten seconds for an alert; Single throws unless exactly one is open.
            return AlertRequest.Open.Single();
        }

        protected static void Answer(string choice)
        {
            AlertRequest alert = Alert();
            Do(() => alert.Answer(choice));
        }

        // The store's debug info opens on the tenth tap on the page's info label, not before.
        protected static void AssertDebugInfoAfterTenTaps(Label info)
        {
            Tap(info, 9);
            Assert.Empty(AlertRequest.Open);
            Tap(info);
            Assert.Equal("Donate Debug Info", Alert().Title);
            Assert.Equal(DependencyService.Get<IInAppProductsHandler>().GetDebugInfo(), Alert().Message);
        }

        protected static Page Toolbar(string name)
        {
            // Activates the main page's toolbar item with that StyleId and returns whatever page
            // is on top afterwards.
            Do(() => Main.ToolbarItems.Single(x => x.StyleId == name).Activate());
            return Nav.CurrentPage;
        }

        /// <summary>
        /// Null when no banner is in the tree; throws when there are two.
        /// </summary>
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
            // The launch count is raised to at least 5 before the main page is shown again, and
            // the helper then waits for a banner.
            ApplicationSettings.Instance.AppLaunchedCount = Math.Max(5, ApplicationSettings.Instance.AppLaunchedCount);
            ReturnToMain();
            Until(() => Banner() != null);
            MainLoop.Current.RunUntilIdle();
            return Banner();
        }

        public void Dispose()
        {
            // Open alerts are answered with null first, so the next test starts with none.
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
