/*
 * Runs the app on Android and checks what the platform layer does: start-up after the splash,
 * calendar and store intents, purchases that the test store refuses, banner ads and their
 * renderer, and text measuring. Each test drives the UI through the base class helpers (Toolbar,
 * Tap, Click, Answer, Do). It then inspects Android-side results such as Phone.StartedIntents,
 * renderer controls and the billing debug log. Tests that change selected programs, preferences,
 * store products or ad flags put them back in a finally block, so the change does not carry into
 * later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Gms.Ads;
using Android.Widget;
using Common.Advertising;
using Common.Droid.Advertising;
using Common.Droid.InAppProducts;
using Common.Droid.UI.CustomRenderer;
using Common.Droid.Utils;
using Common.InAppProducts;
using Common.UI.CustomRenderer;
using Common.Utils;
using Plugin.InAppBilling;
using TvGuide.Controller;
using TvGuide.Data;
using TvGuide.Data.TvData;
using TvGuide.Droid;
using TvGuide.Settings;
using TvGuide.UI.Common.Controls;
using TvGuide.UI.Common.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Common.Advertising.HorizontalBannerAdControl;
using static TvGuide.Settings.SelectedProgramsSettings;
using Phone = Android.App.Application;

namespace TvGuide.Android.Tests
{
    public class AndroidTests : AndroidTest
    {
        /// <summary>
        /// Expected strings for intent descriptions, ad status and debug info are built with NL, so
        /// they match the line breaks the app writes.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        public AndroidTests(AndroidFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void SplashWaitsASecondThenMainActivityRegistersItsServicesAndShowsTheListings()
        {
            // The splash must last at least one second and at most ten; after it, exactly one
            // activity is running and it is MainActivity.
            Assert.InRange(Fixture.SplashTime, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(10));
            Assert.IsType<MainActivity>(Phone.Activities.Single());
            Assert.Equal(Device.Android, Device.RuntimePlatform);
            // The main activity has registered the Android implementations behind both interfaces
            // in DependencyService.
            Assert.IsType<PlatformSpecificUtils>(DependencyService.Get<IPlatformSpecificUtils>());
            Assert.IsType<InAppProductsHandler>(DependencyService.Get<IInAppProductsHandler>());
            Assert.Same(Main, Nav.CurrentPage);

            // Schedules must appear in the default channel order, one per default channel.
            var schedules = Tree(Main).OfType<ChannelScheduleControl>().ToList();
            Assert.Equal(Channels.DefaultChannels.Select(x => x.Id), schedules.Select(x => x.Channel.Id));
            foreach (ChannelScheduleControl schedule in schedules)
            {
                var titles = Tree(schedule).OfType<ChannelScheduleProgramControl>().Select(x => Named<Label>(x, "_titleLabel").Text).ToHashSet();
                Assert.NotEmpty(titles);
                // Each listing line is tab-separated with the title in field 4. Assert.Subset
                // passes when every shown title is one of the file's titles, so a schedule may
                // show only part of the file but never a title absent from it.
                Assert.Subset(File.ReadLines(Path.Combine(Fixture.Listings, schedule.Channel.Id + ".txt")).Select(x => x.Split('\t')[4]).ToHashSet(), titles);
            }
        }

        [Fact]
        public void CalendarIconOfTheStripAddsTheProgramToTheCalendar()
        {
            AddToCalendar(entry => Tap(Named<BoxView>(entry, "_calendarClickBoxView")));
        }

        [Fact]
        public void ContextMenuAddsTheProgramToTheCalendar()
        {
            AddToCalendar(entry =>
            {
                // A long press opens the context menu, and the add-to-calendar action is picked
                // from it by its resource text.
                Do(() => entry.RaiseLongPressing());
                Answer(AppResources.ChannelScheduleProgramControl_ActionAddToCalendar);
            });
        }

        /// <summary>
        /// Shared body of both calendar tests. It puts a program into the selected list so the
        /// strip shows it, lets act trigger the calendar action on that strip entry, and checks the
        /// single started intent. The program is removed again in finally even when an assertion
        /// fails.
        /// </summary>
        void AddToCalendar(Action<SelectedProgramEntryControl> act)
        {
            // The start is an hour ahead with seconds dropped: 14:37:52 UTC becomes 15:37:00 UTC,
            // and the 90-minute length then ends at 17:07:00.
            DateTime time = DateTime.UtcNow.AddHours(1);
            var program = new Program { ChannelId = "tv1", Title = "Calendar test", Punchline = "Set a reminder", Time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, DateTimeKind.Utc), Duration = TimeSpan.FromMinutes(90), RunDay = AppController.Instance.SelectedRunDay };
            var selected = new ProgramEntry(Channels.GetChannel("tv1"), program);
            try
            {
                Do(() => SelectedProgramsSettings.Instance.Add(selected));
                // Single picks the strip control whose ProgramEntry equals the one just added; a
                // missing or duplicated entry fails here.
                act(Tree(Main).OfType<SelectedProgramEntryControl>().Single(x => x.ProgramEntry.Equals(selected)));

                // The action must have started exactly one intent.
                Intent intent = Phone.StartedIntents.Single();
                // The intent carries local times, so the UTC start is converted before the
                // expected values are built.
                DateTime start = program.Time.ToLocalTime(), end = start + program.Duration;
                Assert.Equal(Intent.ActionEdit, intent.Action);
                Assert.Equal("vnd.android.cursor.item/event", intent.Type);
                Assert.Equal("TV: Calendar test - TV One", intent.Extras["title"]);
                // A local start of 20:15 gives a first line of 20:15-21:45 - TV One, followed by
                // the title, the punchline, a blank line and the app name.
                Assert.Equal($"{start:HH:mm}-{end:HH:mm} - TV One{NL}Calendar test{NL}Set a reminder{NL}{NL}{AppInfo.Name}", intent.Extras["description"]);
                // Both sides are divided by 60000, so only whole minutes count: 120,030 ms and
                // 120,000 ms both give 2.
                Assert.Equal(new DateTimeOffset(start).ToUnixTimeMilliseconds() / 60000, (long)intent.Extras["beginTime"] / 60000);
                Assert.Equal(new DateTimeOffset(end).ToUnixTimeMilliseconds() / 60000, (long)intent.Extras["endTime"] / 60000);
            }
            finally
            {
                Do(() => SelectedProgramsSettings.Instance.Remove(selected));
            }
        }

        [Fact]
        public void RateAppOpensTheStorePage()
        {
            // The rate handler's counter preference is read first and written back in finally; a
            // missing key reads as the empty string.
            string counter = Preferences.Get("PleaseRateHandlerCounter", string.Empty);
            try
            {
                // The rate item opens an alert that is accepted. The second alert that follows is
                // cancelled, and only then is the store intent checked.
                Toolbar("_rateToolbarItem");
                Answer(Alert().Accept);
                Answer(Alert().Cancel);

                Intent intent = Phone.StartedIntents.Single();
                Assert.Equal(Intent.ActionView, intent.Action);
                // The store link is built from the app's own package name, and NewTask must be
                // among the intent's flags.
                Assert.Equal("market://details?id=" + Phone.Package, intent.Data.ToString());
                Assert.True(intent.Flags.HasFlag(ActivityFlags.NewTask));
            }
            finally
            {
                Preferences.Set("PleaseRateHandlerCounter", counter);
            }
        }

        // The store answers on another thread: waits until the last purchase of productId was refused.
        static void AssertUnpaid(string productId) => Assert.True(Until(() =>
        {
            string info = DependencyService.Get<IInAppProductsHandler>().GetDebugInfo();
            // Only the text after the last BuyProduct call is inspected, so an earlier refused
            // purchase can't satisfy the check. LastIndexOf gives -1 while no call is logged, and
            // Math.Max turns that into 0 so the whole log is searched.
            string purchase = info.Substring(Math.Max(0, info.LastIndexOf("Call: BuyProduct()")));
            // The id is matched together with the line break after it, so checking donate02_1
            // won't accept a log line for an id such as donate02_10.
            return purchase.Contains("ProductId: " + productId + NL) && purchase.Contains(nameof(PurchaseError.PaymentNotAllowed));
        }));

        [Fact]
        public void RemoveAdsPageOffersTheStoreProductWhosePurchaseStaysUnpaidAndShowsDebugInfoAfterTenTaps()
        {
            Page page = Toolbar("_removeAdsToolbarItem");
            // The product control appears only after the store's product list loads, so Until
            // waits for it before Single reads it.
            Assert.True(Until(() => Tree(page).OfType<InAppProductControl>().Any()));
            InAppProductControl product = Tree(page).OfType<InAppProductControl>().Single();
            Assert.Equal("removeads01", product.InAppProduct.Id);
            // While nothing is bought, the button shows the store price and the purchased label
            // stays hidden.
            Assert.Contains("€2.29", Named<Button>(product, "_purchaseButton").Text);
            Assert.False(Named<Label>(product, "_purchasedLabel").IsVisible);

            Click(product, "_purchaseButton");
            AssertUnpaid("removeads01");
            // The refused purchase must leave the remove-ads flag unset.
            Assert.False(ApplicationSettings.Instance.RemoveAdsProductPurchased);

            AssertDebugInfoAfterTenTaps(Named<Label>(page, "_infoLabel1"));
        }

        [Fact]
        public void RemoveAdsPageSaysNotAvailableWithoutTheStoreProductAndMailsTheInstallationId()
        {
            // The product is taken out of the test store's list so the page finds nothing to
            // offer; finally inserts it back at the front of the list.
            InAppBillingProduct removeAds = InAppBillingImplementation.Products.Single(x => x.ProductId == "removeads01");
            InAppBillingImplementation.Products.Remove(removeAds);
            try
            {
                Page page = Toolbar("_removeAdsToolbarItem");
                Label status = Named<Label>(page, "_statusLabel");
                // The status text is set only after the store lookup finishes, so it is polled
                // instead of read at once.
                Assert.True(Until(() => status.Text == AppResources.RemoveAdsPage_StatusNotAvailable));
                Assert.True(status.IsVisible);
                Assert.Empty(Tree(page).OfType<InAppProductControl>());

                // Counting messages before and after the click shows that the button composed
                // exactly one mail.
                int count = Email.Messages.Count;
                Click(page, "_sendMailButton");
                Assert.Equal(count + 1, Email.Messages.Count);
                Assert.Contains(ApplicationSettings.Instance.InstallationId.ToString(), Email.Messages.Last().Body);
                Assert.StartsWith(AppInfo.Name + " (", Email.Messages.Last().Subject);
            }
            finally
            {
                InAppBillingImplementation.Products.Insert(0, removeAds);
            }
        }

        [Fact]
        public void DonateOffersThePricesAndThePurchaseStaysUnpaid()
        {
            Click(Toolbar("_donateToolbarItem"), "_donateButton");
            // The action sheet must list one button per donate product, in price order. Each
            // button text is the DonatePage_DonateProduct format filled with one price.
            Assert.Equal(new[] { "€1.09", "€2.29", "€5.49" }.Select(x => string.Format(AppResources.DonatePage_DonateProduct, x)), Alert().Buttons);
            // Index 1 is the middle price, €2.29, and its refused purchase must be logged under
            // donate02_1.
            Answer(Alert().Buttons[1]);
            AssertUnpaid("donate02_1");
        }

        [Fact]
        public void DonateSaysNoneFoundWhenAllArePurchasedAndShowsDebugInfoAfterTenTaps()
        {
            // Every donate product is marked as already purchased, which leaves nothing to offer.
            // The button therefore shows a plain alert with the no-donations text instead of an
            // action sheet.
            DonatePage.DonateProductIds.ForEach(x => CrossInAppBilling.Current.AddTestPurchase(x));
            Page page = Toolbar("_donateToolbarItem");
            Click(page, "_donateButton");
            Assert.False(Alert().IsActionSheet);
            Assert.Equal(AppResources.DonatePage_DonatePopupNoDonationsText, Alert().Message);
            Answer(null);

            AssertDebugInfoAfterTenTaps(Named<Label>(page, "_infoLabel"));
        }

        [Fact]
        public void BannerLoadsThroughItsRendererAndTheAdInfoCodeShowsItsStatus()
        {
            // The renderer's native control must be an AdView loaded with the banner's only ad
            // unit, and the last ad status must record that success.
            HorizontalBannerAdControl banner = ShowBanner();
            var renderer = Assert.IsType<HorizontalBannerAdControlRenderer>(Platform.GetRenderer(banner));
            var ad = Assert.IsType<AdView>(renderer.Control);
            Assert.Equal(banner.AdUnitIds.Single().Id, ad.AdUnitId);
            Assert.Equal($"Success: Provider: AdMob, Id: {ad.AdUnitId}{NL}", AdControl.LastAdStatus);

            Page search = Toolbar("_searchToolbarItem");
            // The hidden code is typed into the search entry, and the search button answers it
            // with the Ads Info alert.
            Do(() => Named<Entry>(search, "_searchEntry").Text = "adinfoad");
            Click(search, "_searchButton");
            Assert.Equal("Ads Info", Alert().Title);
            // The alert message ends with the text Ad status, a line break, and the same status
            // that AdControl.LastAdStatus holds.
            Assert.EndsWith("Ad status: " + NL + AdControl.LastAdStatus, Alert().Message);
        }

        [Fact]
        public void HiddenForceAndTestAdCodesShowABannerBeforeTheFifthStartThenWithTheTestUnit()
        {
            (bool force, bool test) = (ApplicationSettings.Instance.ForceAds, ApplicationSettings.Instance.ShowTestAds);
            // Enters a code in search, dismisses the alert and returns its message, then goes back
            // to Main so the next code starts from there.
            string Code(string code)
            {
                Page search = Toolbar("_searchToolbarItem");
                Do(() => Named<Entry>(search, "_searchEntry").Text = code);
                Click(search, "_searchButton");
                string message = Alert().Message;
                Answer(null);
                ReturnToMain();
                return message;
            }
            try
            {
                // A launch count of 1 is below the fifth start at which banners otherwise appear,
                // and both flags start off, so a banner can only come from the code just entered.
                ApplicationSettings.Instance.AppLaunchedCount = 1;
                ApplicationSettings.Instance.ForceAds = ApplicationSettings.Instance.ShowTestAds = false;
                Assert.Equal("Force ads enabled", Code("adforcead"));
                // The banner is added after the code is entered, so Until waits for it.
                Assert.True(Until(() => Banner() != null));
                Assert.Equal("ca-app-pub-0000000000000000/0000000000", Banner().AdUnitIds.Single().Id);

                // The test-ads code must switch the banner to a different ad unit id.
                Assert.Equal("Test ads enabled", Code("adtestad"));
                Assert.True(Until(() => Banner() != null));
                Assert.Equal("ca-app-pub-3940256099942544/6300978111", Banner().AdUnitIds.Single().Id);
            }
            finally
            {
                (ApplicationSettings.Instance.ForceAds, ApplicationSettings.Instance.ShowTestAds) = (force, test);
            }
        }

        [Fact]
        public void RemoveAdsLabelUnderTheBannerOpensTheRemoveAdsPage()
        {
            ShowBanner();
            Label removeAds = Named<Label>(Main, "_removeAdsLabel");
            Assert.True(removeAds.IsVisible);
            Tap(removeAds);
            Assert.IsType<RemoveAdsPage>(Nav.CurrentPage);
        }

        [Fact]
        public void FailingAdUnitFallsThroughToTheNext()
        {
            // The first unit has an empty id and fails to load, so the control must move on to the
            // second unit.
            var banner = new HorizontalBannerAdControl { AdUnitIds = new List<AdUnitId> { new AdUnitId { Id = "" }, new AdUnitId { Id = "good-unit" } } };
            string status = null;
            // Only the last string raised is kept, and it must list both attempts, each ending in
            // a line break.
            banner.AdLoadedEvent += (sender, e) => status = e;
            Do(() => Nav.PushAsync(new ContentPage { Content = banner }, false));

            // The failure line comes first and the success for good-unit second, and the AdView
            // keeps the unit that loaded.
            Assert.Equal($"Failed: Provider: AdMob, Id: , Error: ErrorCodeInvalidRequest{NL}Success: Provider: AdMob, Id: good-unit{NL}", status);
            Assert.Equal("good-unit", ((AdView)((HorizontalBannerAdControlRenderer)Platform.GetRenderer(banner)).Control).AdUnitId);
        }

        [Fact]
        public void LeavingTheMainPageDetachesTheBannerAndDestroysItsAd()
        {
            HorizontalBannerAdControl banner = ShowBanner();
            var ad = (AdView)((HorizontalBannerAdControlRenderer)Platform.GetRenderer(banner)).Control;
            Assert.False(ad.IsDestroyed);

            // Opening settings covers Main; after that, the banner has no renderer and its AdView
            // reports IsDestroyed.
            Toolbar("_settingsToolbarItem");
            Assert.Null(Platform.GetRenderer(banner));
            Assert.True(ad.IsDestroyed);
        }

        [Fact]
        public void NoBannerBeforeTheFifthStart()
        {
            // Each Quit and Launch counts one more start. The loop stops once the count reaches 4,
            // and at that point no banner exists.
            while (ApplicationSettings.Instance.AppLaunchedCount < 4)
            {
                Fixture.Quit();
                Fixture.Launch();
            }
            Assert.Null(Banner());

            // One more launch is the fifth start, at which the banner appears; Until waits because
            // the banner is added after launch.
            Fixture.Quit();
            Fixture.Launch();
            Assert.Equal(5, ApplicationSettings.Instance.AppLaunchedCount);
            Assert.True(Until(() => Banner() != null));
        }

        [Fact]
        public void RemoveAdsPurchaseFoundInTheStoreRemovesTheBanner()
        {
            Assert.NotNull(ShowBanner());
            // A purchase is added to the test store and Main is shown again. The app must then
            // find it, set RemoveAdsProductPurchased and drop the banner, which Until polls for.
            CrossInAppBilling.Current.AddTestPurchase("removeads01");
            ReturnToMain();

            Assert.True(Until(() => ApplicationSettings.Instance.RemoveAdsProductPurchased));
            Assert.Null(Banner());
        }

        [Fact]
        public void SearchEntrySelectsItsTextOnFocus()
        {
            Page search = Toolbar("_searchToolbarItem");
            var entry = Named<AutoSelectTextEntry>(search, "_searchEntry");
            // The native EditText behind the entry is read so the selection can be checked at the
            // platform level.
            EditText text = ((AutoSelectTextEntryRenderer)Platform.GetRenderer(entry)).Control;
            Do(() =>
            {
                entry.Unfocus();
                // With the entry unfocused, setting news leaves the caret after its 4th character:
                // (4, 4).
                entry.Text = "news";
            });
            Assert.Equal((4, 4), (text.SelectionStart, text.SelectionEnd));

            // Focusing must select the whole text, from 0 to 4.
            Do(() => entry.Focus());
            Assert.Equal((0, 4), (text.SelectionStart, text.SelectionEnd));
        }

        [Fact]
        public void MeasureTextSizeWidensWithTheTextAndWrapsInANarrowWidth()
        {
            var utils = DependencyService.Get<IPlatformSpecificUtils>();
            // The same 14-point text is measured at width 1000 and at width 60, where it has to
            // wrap.
            Size word = utils.MeasureTextSize("News", 1000, 14);
            Size line = utils.MeasureTextSize("News at ten, live from the studio", 1000, 14);
            Size wrapped = utils.MeasureTextSize("News at ten, live from the studio", 60, 14);

            Assert.True(line.Width > word.Width);
            // Equal heights for the word and the sentence show that both stay on one line at width
            // 1000.
            Assert.Equal(word.Height, line.Height);
            Assert.True(wrapped.Height > line.Height);
            // The wrapped text must stay within the 60 limit and be at least 1 wide.
            Assert.InRange(wrapped.Width, 1, 60);
        }
    }
}
