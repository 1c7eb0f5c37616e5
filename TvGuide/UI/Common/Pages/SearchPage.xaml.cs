/*
 * Searches TV program listings from a text entry and shows the matches grouped by broadcast day. A
 * button press first checks the trimmed text against a few special command strings that show or
 * toggle ad settings in a dialog; any other text starts a search. The search runs on a background
 * task that POSTs a JSON request to a search service and keeps only programs whose broadcast date
 * matches a known run day, sorted by time and then by selected-channel order. A continuation on
 * the UI context clears the in-progress flag, then UpdateUI and UpdateSearchResults rebuild the
 * page. LastSearchText is static and survives new page instances; LastSearchResults is null before
 * any search, which UpdateUI treats differently from an empty list.
 */
using Common.UI.CustomRenderer;
using Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TvGuide.Controller;
using TvGuide.Data;
using TvGuide.Data.TvData;
using TvGuide.Settings;
using TvGuide.UI.Common.Controls;
using TvGuide.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TvGuide.UI.Common.Pages
{
    public partial class SearchPage : ContentPage
    {
        #region Private fields and constructor

        /// <summary>
        /// Static, so a new SearchPage refills the entry with the previous search text in the
        /// constructor.
        /// </summary>
        private static string LastSearchText = string.Empty;
        /// <summary>
        /// Display limit. The request asks for one more than this, so an extra result signals that
        /// more exist: 51 returned means 50 shown plus the "more results" label.
        /// </summary>
        private static int MaxResults = 50;
        /// <summary>
        /// Null means no search yet (prompt text), empty means no matches, and non-empty shows the
        /// result list.
        /// </summary>
        private List<Program> LastSearchResults;
        /// <summary>
        /// True from StartSearch until its continuation runs; while set, the entry and button are
        /// disabled.
        /// </summary>
        private bool _searchInProgress;

        public SearchPage()
        {
            InitializeComponent();

            Title = AppResources.SearchPage_Title;
            _searchButton.Text = AppResources.SearchPage_SearchButton_Text;
            _searchEntry.Text = LastSearchText;
            _infoLabel.FontSize = LayoutValues.SearchPage_InfoLabel_FontSize;

            // Sets the initial state, including a disabled button if the restored text is blank.
            UpdateUI();
        }
        #endregion

        #region Events

        private void SearchPage_OnAppearing(object sender, EventArgs e)
        {
            _searchEntry.Focus();
        }

        private void _searchEntry_OnCompleted(object sender, EventArgs e)
        {
            // Keyboard completion uses the button's enabled state as its gate, so blank text or a
            // running search is ignored. This path calls StartSearch directly, so the special
            // command strings only act through the button.
            if (_searchButton.IsEnabled)
            {
                StartSearch(_searchEntry.Text.Trim());
            }
        }

        private async void _searchButton_OnClicked(object sender, EventArgs e)
        {
            string searchText = _searchEntry.Text.Trim();

            // The exact command strings are checked first; each shows a dialog and returns without
            // searching.
            if(searchText == "adinfoad")
            {
                await DisplayAlert("Ads Info", "RemoveAdsProductPurchased: " + ApplicationSettings.Instance.RemoveAdsProductPurchased + Environment.NewLine + "AppLaunchedCount: " + ApplicationSettings.Instance.AppLaunchedCount + Environment.NewLine + "ShowTestAds: " + ApplicationSettings.Instance.ShowTestAds + Environment.NewLine + "ForceAds: " + ApplicationSettings.Instance.ForceAds + Environment.NewLine + "Ad status: " + Environment.NewLine + AdControl.LastAdStatus, "Close");
                return;
            }

            if(searchText == "adtestad")
            {
                ApplicationSettings.Instance.ShowTestAds = !ApplicationSettings.Instance.ShowTestAds;
                await DisplayAlert("Show Test Ads", ApplicationSettings.Instance.ShowTestAds ? "Test ads enabled" : "Real ads enabled", "Close");
                return;
            }

            if (searchText == "adforcead")
            {
                ApplicationSettings.Instance.ForceAds = !ApplicationSettings.Instance.ForceAds;
                await DisplayAlert("Force Ads", ApplicationSettings.Instance.ForceAds ? "Force ads enabled" : "Force ads disabled", "Close");
                return;
            }

            if (searchText == "adidad")
            {
                string installationId = ApplicationSettings.Instance.InstallationId.ToString();

                // The two-button DisplayAlert returns true for the accept button, "Copy and
                // close".
                if(await DisplayAlert("Installation ID", installationId, "Copy and close", "Close"))
                {
                    await Clipboard.SetTextAsync(installationId);
                }

                return;
            }

            // Removes the leading and trailing "ad" (Length - 4) and tries to parse the middle as
            // a Guid. The Length check keeps Substring in range; "adad" leaves an empty middle
            // that fails to parse.
            if (searchText.Length >= 4 && searchText.StartsWith("ad") && searchText.EndsWith("ad") && Guid.TryParse(searchText.Substring(2, searchText.Length - 4), out Guid installationId2)) // input = ad1111-2222-3333-4444-555566667777ad
            {
                string code = AdHelper.CreateRemoveAdsCode(installationId2).ToString();
                if (await DisplayAlert("Remove Ads Code", code, "Copy and close", "Close"))
                {
                    await Clipboard.SetTextAsync(code);
                }

                return;
            }

            // The same wrapper around an integer, for example "ad123ad" gives 123. A valid code
            // toggles the flag rather than setting it, so entering it twice restores ads.
            if (searchText.Length >= 4 && searchText.StartsWith("ad") && searchText.EndsWith("ad") && int.TryParse(searchText.Substring(2, searchText.Length - 4), out int code2)) // input = ad123456789ad
            {
                if (AdHelper.VerifyRemoveAdsCode(code2))
                {
                    ApplicationSettings.Instance.RemoveAdsProductPurchased = !ApplicationSettings.Instance.RemoveAdsProductPurchased;
                    await DisplayAlert(AppResources.SearchPage_RemoveAdsMessageBoxTitle, ApplicationSettings.Instance.RemoveAdsProductPurchased ? AppResources.SearchPage_RemoveAdsMessageBoxMessageAdsRemoved : AppResources.SearchPage_RemoveAdsMessageBoxMessageAdsAdded, "Close");
                }
                else
                {
                    await DisplayAlert(AppResources.SearchPage_RemoveAdsMessageBoxTitle, AppResources.SearchPage_RemoveAdsMessageBoxMessageInvalidCode, "Close");
                }

                return;
            }

            // Any text that matches no command is a normal search.
            StartSearch(searchText);
        }

        private void _searchEntry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Re-evaluates the button on every keystroke, so it tracks whether the text is blank.
            UpdateUI();
        }
        #endregion

        #region Search

        private void StartSearch(string searchText)
        {
            // Stored before the task starts because the task reads it, and it also refills the
            // entry on the next page instance.
            LastSearchText = searchText;
            _searchInProgress = true;

            // A fresh empty list, so if the request fails or returns nothing, UpdateUI shows the
            // no-matches text.
            LastSearchResults = new List<Program>();

            Task.Run(async () =>
            {
                // Any network, HTTP or parse exception is swallowed; the page keeps whatever was
                // added to LastSearchResults before it.
                try
                {
                    // Requests MaxResults + 1 programs, restricted to run days from today onward
                    // and to the selected channels.
                    SearchRequestData searchRequestData = new SearchRequestData
                    {
                        SearchText = LastSearchText,
                        MaxResults = MaxResults + 1,
                        BroadcastDates = AppController.Instance.RunDays.Where(x => x.DayIndex >= AppController.Instance.TodayRunDay.DayIndex).Select(x => x.Serialize()).ToList(),
                        ChannelIds = SelectedChannelsSettings.Instance.Channels.Select(x => x.Id).ToList()
                    };

                    string data = JsonUtil.Serialize(searchRequestData);

                    using HttpClient httpClient = new HttpClient();
                    StringContent stringContent = new StringContent(data, Encoding.UTF8, "application/json");

                    using HttpResponseMessage response = await httpClient.PostAsync(Environment.GetEnvironmentVariable("TVGUIDE_SEARCH_URL") ?? "https://listings-search.example/api/Search", stringContent);

                    if (response.IsSuccessStatusCode)
                    {
                        string jsonString = await response.Content.ReadAsStringAsync();
                        List<Program> programs = JsonUtil.Deserialize<List<Program>>(jsonString);

                        // A program is kept only if its BroadcastDate equals a run day's
                        // serialized form; that RunDay object is attached for grouping the results
                        // by day.
                        foreach (Program program in programs)
                        {
                            RunDay runDay = AppController.Instance.RunDays.SingleOrDefault(x => x.Serialize() == program.BroadcastDate);

                            if (runDay != null)
                            {
                                program.RunDay = runDay;
                                LastSearchResults.Add(program);
                            }
                        }

                        // Programs at the same time follow the user's selected channel order.
                        LastSearchResults = LastSearchResults.OrderBy(x => x.Time).ThenBy(x => x.ChannelId, new ChannelIdComparer()).ToList();
                    }
                }
                catch (Exception)
                {
                    // Ignored
                }
            }).ContinueWith(task =>
            {
                // Runs on the synchronization context captured when StartSearch was called, so the
                // controls are touched on the UI thread. It runs whether the task succeeded or
                // not.
                _searchInProgress = false;
                UpdateUI();
                UpdateSearchResults();
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // Runs immediately after scheduling, showing the searching text and disabled controls
            // while the task runs.
            UpdateUI();
        }

        /// <summary>
        /// Orders channel ids by their position in the selected channels. An id that
        /// Channels.GetChannel cannot resolve keeps int.MaxValue and sorts after resolved ones.
        /// </summary>
        private class ChannelIdComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // Equal ids compare as 0 without any lookup.
                if (x == y)
                {
                    return 0;
                }

                int x_index = int.MaxValue;
                Channel x_channel = Channels.GetChannel(x);

                if (x_channel != null)
                {
                    x_index = SelectedChannelsSettings.Instance.Channels.IndexOf(x_channel);
                }

                int y_index = int.MaxValue;
                Channel y_channel = Channels.GetChannel(y);

                if (y_channel != null)
                {
                    y_index = SelectedChannelsSettings.Instance.Channels.IndexOf(y_channel);
                }

                // Negative when x comes earlier: indices 2 and 5 give -3, so x sorts first.
                return x_index - y_index;
            }
        }
        #endregion

        #region Update UI

        /// <summary>
        /// Derives every control state from _searchInProgress and LastSearchResults. It is called
        /// from the constructor, on text change, at search start and at search end.
        /// </summary>
        private void UpdateUI()
        {
            if (_searchInProgress)
            {
                _searchEntry.IsEnabled = false;
                _searchButton.IsEnabled = false;

                _infoLabel.Text = AppResources.SearchPage_InfoText_SearchingText;
                _resultStackLayout.IsVisible = false;
            }
            else
            {
                _searchEntry.IsEnabled = true;
                // A blank entry disables the button, which also blocks the Completed handler.
                _searchButton.IsEnabled = !string.IsNullOrWhiteSpace(_searchEntry.Text);

                if (LastSearchResults == null)
                {
                    _infoLabel.Text = AppResources.SearchPage_InfoText_EnterText;
                    _resultStackLayout.IsVisible = false;
                }
                else if (!LastSearchResults.Any())
                {
                    _infoLabel.Text = AppResources.SearchPage_InfoText_NoMatchesText;
                    _resultStackLayout.IsVisible = false;
                }
                else
                {
                    _infoLabel.Text = string.Empty;
                    // Returns to the top for a new result set; the scroll is not awaited.
                    _resultsScrollView.ScrollToAsync(0, 0, false);
                    _resultStackLayout.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the result list. A bold day header is inserted whenever a program's RunDay
        /// differs from the previous one, so each consecutive run of same-day programs gets a
        /// single header.
        /// </summary>
        private void UpdateSearchResults()
        {
            RunDay lastRunDay = null;

            _resultStackLayout.Children.Clear();

            // Shows at most MaxResults of the up to MaxResults + 1 results kept.
            foreach (Program program in LastSearchResults.Take(MaxResults))
            {
                if (lastRunDay != program.RunDay)
                {
                    lastRunDay = program.RunDay;

                    _resultStackLayout.Children.Add(new Label { Text = lastRunDay.ToDisplayText(), FontSize = LayoutValues.SearchPage_DayLabel_FontSize, FontAttributes = FontAttributes.Bold });
                }

                // Each control is sized from the layout's current width.
                SearchResultProgramControl searchResultProgramControl = new SearchResultProgramControl(_resultStackLayout.Width);
                searchResultProgramControl.Init(Channels.GetChannel(program.ChannelId), program);
                _resultStackLayout.Children.Add(searchResultProgramControl);
		    }

            // True only when the extra requested result arrived and was kept, so more matches
            // exist than are shown.
            if (LastSearchResults.Count > MaxResults)
            {
                _resultStackLayout.Children.Add(new Label { Text = AppResources.SearchPage_InfoText_MoreResults, FontSize = LayoutValues.SearchPage_InfoLabel_FontSize, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.None });
            }
        }
        #endregion
    }

    /// <summary>
    /// Serialized to JSON as the body of the search POST.
    /// </summary>
    public class SearchRequestData
    {
        public string SearchText { get; set; } = string.Empty;
        /// <summary>
        /// Set by StartSearch to one above the display limit.
        /// </summary>
        public int MaxResults { get; set; }
        public List<string> ChannelIds { get; set; } = new List<string>();
        public List<string> BroadcastDates { get; set; } = new List<string>();
    }
}
