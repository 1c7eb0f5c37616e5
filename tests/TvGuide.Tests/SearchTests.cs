/*
 * UI tests that drive the search page end to end. Search opens the page from the toolbar unless it
 * is already current, types the text and clicks search. It then pumps the main loop until the
 * entry is enabled again, which marks a finished search, and returns the page. Results flattens
 * the result list into strings so day headers, matches and notes can be compared in order.
 */
using System;
using System.Linq;
using TvGuide.Controller;
using TvGuide.Settings;
using TvGuide.UI.Common.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TvGuide.Tests
{
    public class SearchTests : AppTest
    {
        public SearchTests(AppFixture fixture) : base(fixture)
        {
        }

        Page Search(string text)
        {
            // Reuses an open search page so several searches in one test run on the same page.
            Page page = Nav.CurrentPage is UI.Common.Pages.SearchPage ? Nav.CurrentPage : Toolbar("_searchToolbarItem");
            Entry entry = Named<Entry>(page, "_searchEntry");
            Do(() => entry.Text = text);
            Click(page, "_searchButton");
            // The entry stays disabled while a search runs; the test fails if it has not
            // re-enabled within 20 seconds.
            Assert.True(MainLoop.Current.RunUntil(() => entry.IsEnabled, TimeSpan.FromSeconds(20)));
            Idle();
            return page;
        }

        /// <summary>
        /// Children are either plain Labels (day headers and notes) or result controls, which are
        /// read through their "_titleLabel".
        /// </summary>
        static string[] Results(Page page) => ElementTree.GetChildren(Named<StackLayout>(page, "_resultStackLayout"))
            .Select(x => x is Label label ? Text(label) : Text(Named<Label>(x, "_titleLabel"))).ToArray();

        [Fact]
        public void ResultsAreGroupedByDay()
        {
            string[] results = Results(Search("frontline report"));
            // The test data has one "Frontline Report" per day from today on, so results alternate
            // between the day header and that match.
            var days = AppController.Instance.RunDays.Where(x => x.DayIndex >= AppController.Instance.TodayRunDay.DayIndex);
            string found = $"News 24 (60 {AppResources.SearchResultProgramControl_Minutes}){Environment.NewLine}Frontline Report";
            Assert.Equal(days.SelectMany(x => new[] { x.ToDisplayText(), found }), results);
            Assert.Equal(AppResources.RundayTodayDisplayText, results[0]);
            // Index 1 is today's match, so index 2 is tomorrow's header.
            Assert.Equal(AppResources.RundayTomorrowDisplayText, results[2]);
        }

        [Fact]
        public void ManyMatchesShowFiftyAndTheMoreResultsNote()
        {
            Page page = Search("World News");
            // Many matches stop at 50 result controls, and the note about more results comes last.
            Assert.Equal(50, Tree(page).OfType<SearchResultProgramControl>().Count());
            Assert.Equal(AppResources.SearchPage_InfoText_MoreResults, Results(page).Last());
        }

        [Fact]
        public void EmptyTextDisablesSearchAndNoMatchesSaySo()
        {
            Page page = Search("no such program");
            Assert.Equal(AppResources.SearchPage_InfoText_NoMatchesText, Named<Label>(page, "_infoLabel").Text);
            Assert.False(Named<StackLayout>(page, "_resultStackLayout").IsVisible);

            // Whitespace-only text counts as empty and disables the search button.
            Do(() => Named<Entry>(page, "_searchEntry").Text = "  ");
            Assert.False(Named<Button>(page, "_searchButton").IsEnabled);
        }

        [Fact]
        public void HiddenAdCodesShowTheIdAndACodeAndAnInvalidCodeIsRefused()
        {
            string id = ApplicationSettings.Instance.InstallationId.ToString();
            bool purchased = ApplicationSettings.Instance.RemoveAdsProductPurchased;
            try
            {
                // "adidad" shows the installation id, and accepting the alert copies it to the
                // clipboard.
                Search("adidad");
                Assert.Equal(id, Alert().Message);
                Answer(Alert().Accept);
                Assert.Equal(id, Clipboard.GetTextAsync().Result);

                // The installation id wrapped in "ad" shows a numeric code.
                Search("ad" + id + "ad");
                Assert.True(int.TryParse(Alert().Message, out _));
                Answer(null);

                // A wrong code is refused and must leave the purchase flag unchanged; finally
                // restores the flag whatever happens.
                Search("ad99999ad");
                Assert.Equal(AppResources.SearchPage_RemoveAdsMessageBoxMessageInvalidCode, Alert().Message);
                Answer(null);
                Assert.Equal(purchased, ApplicationSettings.Instance.RemoveAdsProductPurchased);
            }
            finally
            {
                ApplicationSettings.Instance.RemoveAdsProductPurchased = purchased;
            }
        }
    }
}
