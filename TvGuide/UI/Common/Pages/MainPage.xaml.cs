/*
 * Main TV guide page: it shows one header and one schedule column per selected channel in two
 * horizontally scrolled strips, with a selected-programs panel below. All rebuilding and updating
 * is queued as steps on the actions progress control, and most menu handlers do nothing while that
 * queue still has work, so a reload is never started over one in progress. On each appearance the
 * page compares the saved channels, day, interval and genre with the current selection and picks a
 * full reload, a lighter update or nothing. A five-second timer catches the broadcast day rolling
 * over and refreshes the shown programs about once a minute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common;
using Common.Utils;
using TvGuide.Controller;
using TvGuide.Data;
using TvGuide.Data.TvData;
using TvGuide.Settings;
using TvGuide.UI.Common.Controls;
using TvGuide.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Pages
{
	public partial class MainPage : ContentPage
	{
        /// <summary>
        /// Selection as of the last appearance, compared with AppController's selection in
        /// MainPage_OnAppearing to decide whether a reload or an update is needed.
        /// </summary>
        private RunDay _currentRunDay;
        private Interval _currentInterval;
        private Genre _currentGenre;

		/// <summary>
		/// Comma-joined ids of the selected channels as of the last appearance, for example "3,7";
		/// a change in membership or order makes the string differ.
		/// </summary>
		private string _currentChannels = string.Empty;

		private Timer _updateTimer;
        /// <summary>
        /// MinValue never equals a real minute, so the first timer tick always does the per-minute
        /// work.
        /// </summary>
        private DateTime _lastUpdateMinute = DateTime.MinValue;

        public MainPage()
		{
		    InitializeComponent();

		    Title = AppInfo.Name;
            
            // Toolbar labels come from the localized resources; only the performance test item
            // uses a fixed English label.
            _selectDayToolbarItem.Text = AppResources.MainPage_SelectDayToolbarItem;
            _channelsToolbarItem.Text = AppResources.MainPage_ChannelsToolbarItem;
            _settingsToolbarItem.Text = AppResources.MainPage_SettingsToolbarItem;
            _removeAdsToolbarItem.Text = AppResources.MainPage_RemoveAdsToolbarItem;
            _donateToolbarItem.Text = AppResources.MainPage_DonateToolbarItem;
            _rateToolbarItem.Text = AppResources.MainPage_RateToolbarItem;
            _refreshToolbarItem.Text = AppResources.MainPage_RefreshToolbarItem;
            _feedbackToolbarItem.Text = AppResources.MainPage_FeedbackToolbarItem;
            _shareToolbarItem.Text = AppResources.MainPage_ShareToolbarItem;
            _aboutToolbarItem.Text = AppResources.MainPage_AboutToolbarItem;
            _perfTestToolbarItem.Text = "Performance Test";

            PleaseRateHandler.Start(true, AppResources.MainPage_ShareTitle, AppResources.MainPage_ShareText, 30);

		    // Ticks every five seconds, but _updateTimer_TimerElapsed acts at most once per clock
		    // minute, so a rollover or progress change shows up within about five seconds.
		    _updateTimer = new Timer();
		    _updateTimer.TimerElapsed += _updateTimer_TimerElapsed;
		    _updateTimer.Start(TimeSpan.FromSeconds(5), null);

			// A layout change rebuilds every channel and clears the cached schedule controls,
			// since cached controls would still carry the old layout.
			LayoutValues.LayoutValuesChanged += LayoutValues_LayoutValuesChanged;
        }

		private async void MainPage_OnAppearing(object sender, EventArgs e)
		{
			// Channel ids are joined into one string so a single comparison detects added, removed
			// or reordered channels.
			string currentChannels = string.Join(",", SelectedChannelsSettings.Instance.Channels.Select(x => x.Id));
			// A change of channels or day needs new schedules and a full rebuild; a change of
			// interval or genre alone only re-filters the existing schedule controls through
			// UpdateChannels.
			if (_currentChannels != currentChannels || _currentRunDay != AppController.Instance.SelectedRunDay)
				LoadChannels(false);
			else if (_currentInterval != AppController.Instance.SelectedInterval || _currentGenre != AppController.Instance.SelectedGenre)
				UpdateChannels();

            // The snapshot is taken after the decision above, so the next appearance compares
            // against what is now on screen.
            _currentChannels = currentChannels;
            _currentRunDay = AppController.Instance.SelectedRunDay;
            _currentInterval = AppController.Instance.SelectedInterval;
            _currentGenre = AppController.Instance.SelectedGenre;
			
			// The ad control is told it is shown only after any reload has been queued;
			// MainPage_OnDisappearing makes the matching Hided call.
			await _adControl.ShownAsync();
		}

		private void MainPage_OnDisappearing(object sender, EventArgs e)
		{
			_adControl.Hided();
		}

		private void LayoutValues_LayoutValuesChanged(object sender, EventArgs e)
		{
			LoadChannels(true);
		}

        /// <summary>
        /// Returns true on every path. While queued actions are still running, the tick is skipped
        /// and _lastUpdateMinute is left alone, so the minute's work runs on a later tick.
        /// </summary>
        private bool _updateTimer_TimerElapsed(object sender, object tag)
        {
            if (_actionsProgressControl.HasRemainingActions())
                return true;

            DateTime now = DateTime.Now;
            // Truncates to the minute, for example 14:37:52 becomes 14:37:00, so of the roughly
            // twelve ticks in a minute only the first gets past the check below.
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);

            if (_lastUpdateMinute != now)
            {
                _lastUpdateMinute = now;

                DateTime currentDisplayedDayStartDay = AppController.Instance.TodayRunDay.ToDate();
                DateTime time = DateTime.Now;
                // Shifting back five hours makes the broadcast day end at 05:00. At 03:00 on the
                // 10th this gives 22:00 on the 9th, so the current day is still the 9th; at 05:00
                // it becomes the 10th.
                time = time.AddHours(-5);
                DateTime currentDay = time.Date;

                // When the day has rolled over, AppController moves its days forward first, then
                // the page reloads for the new selected day. _currentRunDay is updated so the next
                // appearance does not reload a second time.
                if (currentDisplayedDayStartDay != currentDay)
                {
                    AppController.Instance.CurrentDayHasChanged();
                    LoadChannels(false);
                    _currentRunDay = AppController.Instance.SelectedRunDay;
                }
                else if (AppController.Instance.TodayRunDay == AppController.Instance.SelectedRunDay)
                {
                    // Only the rest-of-day interval drops finished programs as time passes. The
                    // children also include separator BoxViews, hence the as-cast that skips them.
                    if (AppController.Instance.RestOfDayInterval == AppController.Instance.SelectedInterval)
                    {
                        foreach (View child in _channelScheduleStackLayout.Children)
                        {
                            (child as ChannelScheduleControl)?.UpdateShownPrograms();
                        }
                    }

                    // LoadChannels puts only one SelectedProgramsControl in this grid, so the
                    // first child is that control; the grid is empty between its clearing step and
                    // its final step.
                    if (_selectedProgramsControlGrid.Children.Any())
                        ((SelectedProgramsControl)_selectedProgramsControlGrid.Children[0]).UpdateProgress();
                }
            }

            return true;
        }

        private void AddMoreChannelsButton_Clicked(object sender, EventArgs e)
		{
			Navigation.PushAsync(new SelectChannelsPage(), false);
		}

		private void ChannelScheduleControl_Refresh(object sender, EventArgs e)
		{
			// Routed through the refresh menu handler so the same busy check applies.
			RefreshMenuItem_OnClicked(null, EventArgs.Empty);
        }

        /// <summary>
        /// Times the building of 100 header/schedule pairs: 10 runs of 10 copies of the first known
        /// channel, using test schedules. Clearing is queued outside the Start/Stop pair and so is
        /// not timed. Because Start resumes without resetting, the alert shows the total across all
        /// ten runs.
        /// </summary>
        private void RunPerformanceTest()
        {
            Stopwatch stopWatch = new Stopwatch();

            int runCount = 10;
            int channelCount = 10;

            // Drops any steps still queued, so the test replaces whatever was loading.
            _actionsProgressControl.ClearActions();

            for (int i = 0; i < runCount; i++)
            {
                _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
                {
                    Text = string.Empty,
                    Action = delegate
                    {
                        // Handlers are detached and schedule controls closed before the children
                        // are removed, so old controls no longer call back into the page.
                        foreach (View child in _channelHeaderStackLayout.Children)
                            if (child is ImageLabelButton)
                                ((ImageLabelButton)child).Clicked -= AddMoreChannelsButton_Clicked;

                        _channelHeaderStackLayout.Children.Clear();

                        foreach (View child in _channelScheduleStackLayout.Children)
                            if (child is ChannelScheduleControl)
                            {
                                ((ChannelScheduleControl)child).Refresh -= ChannelScheduleControl_Refresh;
                                ((ChannelScheduleControl)child).Close();
                            }

                        _channelScheduleStackLayout.Children.Clear();
                    }
                });

                _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
                {
                    Text = string.Empty,
                    Action = delegate
                    {
                        stopWatch.Start();
                    }
                });

                for (int j = 0; j < channelCount; j++)
                {
                    _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
                    {
                        Text = string.Empty,
                        Action = delegate
                        {
                            Schedule schedule = TvDataManager.Instance.GetTestSchedule(Data.Channels.AllChannels.First(), AppController.Instance.SelectedRunDay);

                            ChannelHeaderControl channelHeaderControl = new ChannelHeaderControl(Data.Channels.AllChannels.First(), schedule);
                            _channelHeaderStackLayout.Children.Add(channelHeaderControl);
                            _channelHeaderStackLayout.Children.Add(new BoxView
                            {
                                WidthRequest = 1,
                                BackgroundColor = Color.Black,
                                Margin = new Thickness(0, 0, 0, 5)
                            });

                            ChannelScheduleControl channelScheduleControl = new ChannelScheduleControl(Data.Channels.AllChannels.First(), schedule, AppController.Instance.SelectedRunDay, AppController.Instance.SelectedInterval, AppController.Instance.SelectedGenre);
                            channelScheduleControl.Refresh += ChannelScheduleControl_Refresh;
                            _channelScheduleStackLayout.Children.Add(channelScheduleControl);
                            _channelScheduleStackLayout.Children.Add(new BoxView
                            {
                                WidthRequest = 1,
                                BackgroundColor = Color.Black,
                                Margin = new Thickness(0, 5, 0, 0)
                            });
                        }
                    });
                }

                _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
                {
                    Text = string.Empty,
                    Action = delegate
                    {
                        stopWatch.Stop();
                    }
                });
            }

            _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
            {
                Text = string.Empty,
                Action = async delegate
                {
                    // Queued last, so the alert appears only after the final Stop step.
                    await DisplayAlert("Performance Test", "Time Elapsed: " + stopWatch.Elapsed.TotalSeconds.ToString("F3"), "Close");
                }
            });

            _actionsProgressControl.ProcessActions("Running performance test...");
        }

        /// <summary>
        /// Rebuilds the whole grid as queued steps: clear old controls, then one step per selected
        /// channel labelled with its name, then the add-more-channels button, then the
        /// selected-programs panel. Steps already queued are discarded first. Pass true to also
        /// empty the static cache of schedule controls.
        /// </summary>
        private void LoadChannels(bool clearCachedControls)
        {
            _actionsProgressControl.ClearActions();

	        _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
	        {
	            Text = string.Empty,
	            Action = delegate
	            {
	                // Unhooking before Clear leaves no handler tying removed controls to this
	                // page; Close is called on each schedule control it removes.
	                foreach (View child in _channelHeaderStackLayout.Children)
	                    if (child is ImageLabelButton)
	                        ((ImageLabelButton)child).Clicked -= AddMoreChannelsButton_Clicked;

	                _channelHeaderStackLayout.Children.Clear();

	                foreach (View child in _channelScheduleStackLayout.Children)
	                    if (child is ChannelScheduleControl)
	                    {
	                        ((ChannelScheduleControl) child).Refresh -= ChannelScheduleControl_Refresh;
                            ((ChannelScheduleControl) child).Close();
	                    }

	                _channelScheduleStackLayout.Children.Clear();

	                if (clearCachedControls)
	                    ChannelScheduleControl.ClearCachedControls();
	            }
	        });

	        _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
	        {
	            Text = string.Empty,
	            Action = delegate
	            {
	                // Kept as a separate step from the column clearing; the selected-programs
	                // control is built again in the last step.
	                _selectedProgramsControlGrid.Children.Clear();
	            }
	        });
	        
            // Each channel is its own step, so the progress text can name the channel being loaded
            // and the queue can move on one channel at a time.
            foreach (Channel channel in SelectedChannelsSettings.Instance.Channels)
		    {
                _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
                {
                    Text = channel.Name,
                    Action = delegate
                    {
                        Schedule schedule = TvDataManager.Instance.GetSchedule(channel, AppController.Instance.SelectedRunDay);

                        ChannelHeaderControl channelHeaderControl = new ChannelHeaderControl(channel, schedule);
                        _channelHeaderStackLayout.Children.Add(channelHeaderControl);
                        // Each header and each schedule column is followed by a one-pixel black
                        // divider, so both strips get the same number of children at matching
                        // widths.
                        _channelHeaderStackLayout.Children.Add(new BoxView
                        {
                            WidthRequest = 1,
                            BackgroundColor = Color.Black,
                            Margin = new Thickness(0, 0, 0, 5)
                        });

                        ChannelScheduleControl channelScheduleControl = new ChannelScheduleControl(channel, schedule, AppController.Instance.SelectedRunDay, AppController.Instance.SelectedInterval, AppController.Instance.SelectedGenre);
                        channelScheduleControl.Refresh += ChannelScheduleControl_Refresh;
                        _channelScheduleStackLayout.Children.Add(channelScheduleControl);
                        _channelScheduleStackLayout.Children.Add(new BoxView
                        {
                            WidthRequest = 1,
                            BackgroundColor = Color.Black,
                            Margin = new Thickness(0, 5, 0, 0)
                        });
                    }
                });
            }

		    _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
		    {
		        Text = string.Empty,
		        Action = delegate
		        {
		            // The button sits at the end of the header strip. The empty BoxView added to
		            // the schedule strip copies its width and margin, so the two strips stay the
		            // same total width and scroll in step.
		            ImageLabelButton addMoreChannelsButton = new ImageLabelButton(ImageSourceCache.GetImageSource("TvGuide.Assets.Images.add.png"), AppResources.MainPage_AddMoreChannelsButtonLabel);
		            addMoreChannelsButton.Clicked += AddMoreChannelsButton_Clicked;
		            addMoreChannelsButton.WidthRequest = 140;
		            addMoreChannelsButton.Margin = new Thickness(10, 0, 10, 0);
		            _channelHeaderStackLayout.Children.Add(addMoreChannelsButton);
		            _channelScheduleStackLayout.Children.Add(new BoxView
		            {
		                WidthRequest = addMoreChannelsButton.WidthRequest,
		                Margin = addMoreChannelsButton.Margin
		            });
                }
            });

		    _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
		    {
		        Text = string.Empty,
		        Action = delegate
		        {
		            // Built for the day selected at the time this step runs, not when it was
		            // queued.
		            SelectedProgramsControl selectedProgramsControl = new SelectedProgramsControl(AppController.Instance.SelectedRunDay);
		            _selectedProgramsControlGrid.Children.Add(selectedProgramsControl);
                }
            });

            _actionsProgressControl.ProcessActions(AppResources.MainPage_LoadingChannelsInfoText);
		}

        /// <summary>
        /// Re-filters each existing schedule column to the current interval and genre without
        /// fetching schedules again. Unlike LoadChannels, it does not clear the queue first, so
        /// these steps are added after any already pending. Dividers and the spacer are skipped by
        /// the type check.
        /// </summary>
        private void UpdateChannels()
        {
            foreach (View child in _channelScheduleStackLayout.Children)
            {
                if (child is ChannelScheduleControl)
                {
                    // Interval and genre are read when the step runs, so a later change before it
                    // runs is still picked up.
                    _actionsProgressControl.AddAction(new ActionsProcessControl.ActionEntry
                    {
                        Text = ((ChannelScheduleControl) child).Channel.Name,
                        Action = delegate
                        {
                            ((ChannelScheduleControl) child).Update(AppController.Instance.SelectedInterval,
                                AppController.Instance.SelectedGenre);
                        }
                    });
                }
            }

            _actionsProgressControl.ProcessActions(AppResources.MainPage_LoadingChannelsInfoText);
        }
        
        private void SearchMenuItem_OnClicked(object sender, EventArgs e)
        {
            // Navigation and actions from the menu are ignored while queued steps are still
            // running.
            if (!_actionsProgressControl.HasRemainingActions())
                Navigation.PushAsync(new SearchPage(), false);
        }

        private void FiltersMenuItem_OnClicked(object sender, EventArgs e)
        {
            if (!_actionsProgressControl.HasRemainingActions())
                Navigation.PushAsync(new SelectFilterPage(), false);
        }

		private void ChannelsMenuItem_OnClicked(object sender, EventArgs e)
		{
		    if (!_actionsProgressControl.HasRemainingActions())
		        Navigation.PushAsync(new SelectChannelsPage(), false);
		}

        private void SelectDayMenuItem_OnClicked(object sender, EventArgs e)
        {
            if (!_actionsProgressControl.HasRemainingActions())
                Navigation.PushAsync(new SelectFilterPage(), false);
        }

        private void SettingsMenuItem_OnClicked(object sender, EventArgs e)
        {
            if (!_actionsProgressControl.HasRemainingActions())
                Navigation.PushAsync(new SettingsPage(), false);
        }

        private void RefreshMenuItem_OnClicked(object sender, EventArgs e)
		{
		    if (!_actionsProgressControl.HasRemainingActions())
		        LoadChannels(false);
		}

		private async void RateMenuItem_OnClicked(object sender, EventArgs e)
		{
		    if (!_actionsProgressControl.HasRemainingActions())
		        await PleaseRateHandler.ShowPleaseRateStep();
		}

		private async void FeedbackMenuItem_OnClicked(object sender, EventArgs e)
		{
		    // The subject carries the app name, version, platform and device idiom. Any exception
		    // from composing the email, for example when no mail client is available, is caught
		    // and ignored, so the tap then does nothing.
		    if (_actionsProgressControl.HasRemainingActions()) return;

		    string toAddress = "feedback@tvguide-dev.example";
		    string subject = AppInfo.Name;
		    string versionString = AppInfo.VersionString;
		    string body = $"{subject} ({versionString}, {Device.RuntimePlatform}, {Device.Idiom})";

		    try
		    {
		        await Email.ComposeAsync(new EmailMessage
		        {
                    Subject = body,
		            To = new List<string> { toAddress }
		        });
		    }
		    catch (Exception)
		    {
		    }
		}
        
        private async void ShareMenuItem_OnClicked(object sender, EventArgs e)
        {
            if (!_actionsProgressControl.HasRemainingActions())
                await Share.RequestAsync(AppResources.MainPage_ShareText, AppResources.MainPage_ShareTitle);
        }

        private void AboutMenuItem_OnClicked(object sender, EventArgs e)
        {
            if (_actionsProgressControl.HasRemainingActions())
                return;

            string versionString = AppInfo.VersionString;
            
            // The message is made of the localized version line, the developer credit, the
            // feedback address and the installation id, with blank lines between groups.
            string messageBoxString = string.Format(AppResources.MainPage_AboutVersionText, versionString) + Environment.NewLine + Environment.NewLine;
            messageBoxString += string.Format(AppResources.MainPage_AboutDevelopedByText, "Sam Example") + Environment.NewLine;
            messageBoxString += "feedback@tvguide-dev.example" + Environment.NewLine + Environment.NewLine;
            messageBoxString += string.Format(AppResources.MainPage_AboutInstallationIdText, ApplicationSettings.Instance.InstallationId);

            DisplayAlert(AppInfo.Name, messageBoxString, "OK");
        }

	    private void RemoveAdsMenuItem_OnClicked(object sender, EventArgs e)
	    {
	        if (!_actionsProgressControl.HasRemainingActions())
	            Navigation.PushAsync(new RemoveAdsPage(), false);
        }

	    private void DonateMenuItem_OnClicked(object sender, EventArgs e)
	    {
	        if (!_actionsProgressControl.HasRemainingActions())
	            Navigation.PushAsync(new DonatePage(), false);
	    }

	    private void PerfTestMenuItem_OnClicked(object sender, EventArgs e)
        {
            if (!_actionsProgressControl.HasRemainingActions())
                RunPerformanceTest();
        }

		/// <summary>
		/// The header strip and the schedule strip mirror each other's horizontal offset. The
		/// inequality check stops an offset that is already matched from being scrolled again, so
		/// the two handlers do not keep calling each other. The vertical offset is kept as it is.
		/// </summary>
		private async void _channelHeaderScrollView_Scrolled(object sender, ScrolledEventArgs e)
		{
			if (_channelScheduleScrollView.ScrollX != e.ScrollX)
				await _channelScheduleScrollView.ScrollToAsync(e.ScrollX, _channelScheduleScrollView.ScrollY, false);
		}

		private async void _channelScheduleScrollView_Scrolled(object sender, ScrolledEventArgs e)
		{
			if (_channelHeaderScrollView.ScrollX != e.ScrollX)
				await _channelHeaderScrollView.ScrollToAsync(e.ScrollX, _channelHeaderScrollView.ScrollY, false);
		}

		/// <summary>
		/// The ad control's request to remove ads opens the same page as the Remove Ads menu item,
		/// with the same busy check.
		/// </summary>
		private void _adControl_RemoveAdsRequestedEvent(object sender, EventArgs e)
		{
		    if (!_actionsProgressControl.HasRemainingActions())
		        Navigation.PushAsync(new RemoveAdsPage(), false);
        }
    }
}
