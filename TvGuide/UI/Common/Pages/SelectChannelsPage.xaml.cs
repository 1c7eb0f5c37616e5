/*
 * Shows every channel as a selectable list the first time the page appears and hands the checked
 * ones to the ordering page. The already selected channels from the settings are added first, each
 * marked selected, followed by the remaining channels from the full channel list. The stack
 * layout's children are the only state: the Next handler reads the selection back from them in
 * display order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TvGuide.Data.TvData;
using TvGuide.Settings;
using TvGuide.UI.Common.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Pages
{
    /// <summary>
    /// Select Channels Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectChannelsPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the page.
        /// </summary>
        public SelectChannelsPage()
        {
            // Must run first, because it creates the named controls that the next lines set text
            // on.
            this.InitializeComponent();

            this.Title = AppResources.SelectChannelsPage_Title;
            this._nextButton.Text = AppResources.SelectChannelsPage_NextButton;
            this._loadingLabel.Text = AppResources.SelectChannelsPage_LoadingChannels;
        }

        private void SelectChannelsPage_OnAppearing(object sender, EventArgs e)
        {
            // The list is built only once, so coming back to this page keeps the user's current
            // checkmarks.
            if (!this._channelsStackLayout.Children.Any())
            {
                this._loadingGrid.IsVisible = true;
                // UI children must be changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this._channelsStackLayout.Children.Clear();
                    var selectedChannels = SelectedChannelsSettings.Instance.Channels;
                    foreach (var channel in selectedChannels)
                    {
                        this._channelsStackLayout.Children.Add(new ChannelItemSelectControl(channel, true));
                    }

                    foreach (var channel in Data.Channels.AllChannels)
                    {
                        // This skips channels that are already listed, so no channel appears
                        // twice.
                        if (!selectedChannels.Contains(channel))
                        {
                            this._channelsStackLayout.Children.Add(new ChannelItemSelectControl(channel, SelectedChannelsSettings.Instance.Channels.Contains(channel)));
                        }
                    }
                    this._loadingGrid.IsVisible = false;
                });
            }
        }

        private void _nextButton_OnClicked(object sender, EventArgs e)
        {
            var channels = new List<Channel>();
            foreach (View view in this._channelsStackLayout.Children)
            {
                // Children of any other type are ignored. The list keeps display order, so
                // previously selected channels come first.
                if (view is ChannelItemSelectControl channelItemSelectControl && channelItemSelectControl.Selected)
                {
                    channels.Add(channelItemSelectControl.Channel);
                }
            }
            // Pushes without animation, passing the checked channels in the order they were
            // displayed.
            this.Navigation.PushAsync(new OrderChannelsPage(channels), false);
        }
    }
}
