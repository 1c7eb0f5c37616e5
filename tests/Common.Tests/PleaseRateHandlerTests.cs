/*
 * Drives the rating reminder from start to answered alerts: each test starts the handler, runs the
 * shared main loop until one alert is open and answers it, then checks preferences, shares and
 * store-page openings. Each test gets a new temp storage folder, a new Application and a fake
 * platform utility counting store-page openings. Tests in this assembly run one at a time, since
 * they share static state such as the main loop, the open alerts and the fake's counter.
 */
using System.IO;
using System.Linq;
using Common.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Tests
{
    public class PleaseRateHandlerTests
    {
        /// <summary>
        /// Only OpenRateAppStorePage does anything. Its count is static because DependencyService,
        /// not the test, creates the instance.
        /// </summary>
        class FakePlatformUtils : IPlatformSpecificUtils
        {
            public static int RatePagesOpened;
            public bool AddCalendarAppointment(string title, string description, System.DateTime startTime, System.DateTime stopTime) => false;
            public void OpenRateAppStorePage() => RatePagesOpened++;
            public Size MeasureTextSize(string text, double width, double fontSize, string fontName = null) => default;
        }

        public PleaseRateHandlerTests()
        {
            FileSystem.AppDataDirectory = Directory.CreateTempSubdirectory().FullName;
            new Application { MainPage = new ContentPage() };
            DependencyService.Register<IPlatformSpecificUtils, FakePlatformUtils>();
            // The counter is static, so it is reset for each test.
            FakePlatformUtils.RatePagesOpened = 0;
        }

        static AlertRequest RunUntilAlert()
        {
            MainLoop.Current.RunUntilIdle();
            // Single throws unless exactly one alert is open.
            return AlertRequest.Open.Single();
        }

        [Fact]
        public void CountsDownOverStarts()
        {
            // From no stored counter, two starts step it to 4, then 3, and open no alert.
            PleaseRateHandler.Start(false, "title", "text");
            Assert.Equal("4", Preferences.Get("PleaseRateHandlerCounter", string.Empty));
            PleaseRateHandler.Start(false, "title", "text");
            Assert.Equal("3", Preferences.Get("PleaseRateHandlerCounter", string.Empty));
            MainLoop.Current.RunUntilIdle();
            Assert.Empty(AlertRequest.Open);
        }

        [Fact]
        public void ShowsTheIosNoticeWithShareThenThePromptWhoseRateOpensTheStorePage()
        {
            // The rate counter is set to 2 and the iOS notice counter to 0; a start with true
            // steps the rate counter to 1.
            Preferences.Set("PleaseRateHandlerCounter", "2");
            Preferences.Set("iOSAppAvailableHandlerCounter", "0");
            PleaseRateHandler.Start(true, "Share title", "Share text", 0);
            Assert.Equal("1", Preferences.Get("PleaseRateHandlerCounter", string.Empty));

            AlertRequest notice = RunUntilAlert();
            Assert.Equal("Your version of TV Guide is available in the App Store!", notice.Message);
            // Accepting the notice hands the share text to the phone. The second alert is then
            // dismissed with null, and the notice counter ends at 99999.
            notice.Answer(notice.Accept);
            Assert.Equal("Share text", Share.Requests.Last().Text);
            RunUntilAlert().Answer(null);
            MainLoop.Current.RunUntilIdle();
            Assert.Empty(AlertRequest.Open);
            Assert.Equal("99999", Preferences.Get("iOSAppAvailableHandlerCounter", string.Empty));

            // A counter at 0 makes the start reset it to 4 and show the rate prompt. "Rate", then
            // "OK" on the thanks, opens the store page once and sets the counter to 99999.
            Preferences.Set("PleaseRateHandlerCounter", "0");
            PleaseRateHandler.Start(false, "Share title", "Share text", 0);
            Assert.Equal("4", Preferences.Get("PleaseRateHandlerCounter", string.Empty));
            AlertRequest prompt = RunUntilAlert();
            Assert.Equal("Please Rate TV Guide!", prompt.Title);
            prompt.Answer("Rate");
            AlertRequest thanks = RunUntilAlert();
            Assert.Equal("Thank you!", thanks.Title);
            thanks.Answer("OK");
            MainLoop.Current.RunUntilIdle();
            Assert.Equal(1, FakePlatformUtils.RatePagesOpened);
            Assert.Equal("99999", Preferences.Get("PleaseRateHandlerCounter", string.Empty));
        }

        [Fact]
        public void LaterLeadsToNothing()
        {
            // Answering "Later" completes the step with no store page and no further alert.
            var step = PleaseRateHandler.ShowPleaseRateStep();
            RunUntilAlert().Answer("Later");
            MainLoop.Current.RunUntilIdle();
            Assert.True(step.IsCompleted);
            Assert.Empty(AlertRequest.Open);
            Assert.Equal(0, FakePlatformUtils.RatePagesOpened);
        }
    }
}
