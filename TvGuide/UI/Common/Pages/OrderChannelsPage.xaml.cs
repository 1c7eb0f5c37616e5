/*
 * Lets the user put a list of TV channels in order and saves that order. When the page appears,
 * one row control per channel is built on the main thread and hooked to the move handlers. The
 * move handlers reorder rows directly in the stack layout, so the layout holds the only copy of
 * the new order. Saving reads that order back into the selected-channels setting and returns to
 * the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TvGuide.UI.Common.Controls;
using Xamarin.Forms;

namespace TvGuide.UI.Common.Pages
{
    public partial class OrderChannelsPage : ContentPage
    {
        private List<Data.TvData.Channel> _channels;

        public OrderChannelsPage(List<Data.TvData.Channel> channels)
        {
            InitializeComponent();

            _channels = channels;

            Title = AppResources.OrderChannelsPage_Title;
            _saveButton.Text = AppResources.OrderChannelsPage_ApplyButton;
            _loadingLabel.Text = AppResources.OrderChannelsPage_LoadingChannels;
        }

        private void OrderChannelsPage_OnAppearing(object sender, EventArgs e)
        {
            // OnAppearing runs each time the page is shown, so this check keeps rows from being
            // added twice.
            if (_channelsStackLayout.Children.Any())
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var channelData in _channels)
                {
                    var control = new ChannelItemOrderControl(channelData);
                    control.MoveUpClicked += ChannelItemOrderControl_MoveUpClicked;
                    control.MoveDownClicked += ChannelItemOrderControl_MoveDownClicked;

                    _channelsStackLayout.Children.Add(control);
                }

                _loadingLabel.IsVisible = false;
            });
        }

        private void ChannelItemOrderControl_MoveUpClicked(object sender, EventArgs e)
        {
            var control = (ChannelItemOrderControl)sender;

            var index = _channelsStackLayout.Children.IndexOf(control);
            // The top row stays where it is; a row at index 3 is removed and put back at index 2.
            if (index > 0)
            {
                _channelsStackLayout.Children.Remove(control);
                _channelsStackLayout.Children.Insert(index - 1, control);
            }
        }

        private void ChannelItemOrderControl_MoveDownClicked(object sender, EventArgs e)
        {
            var control = (ChannelItemOrderControl)sender;

            var index = _channelsStackLayout.Children.IndexOf(control);
            // The last row stays put; in [A,B,C], moving A removes it to give [B,C], then
            // inserting at 1 gives [B,A,C].
            if (index < _channelsStackLayout.Children.Count - 1)
            {
                _channelsStackLayout.Children.Remove(control);
                _channelsStackLayout.Children.Insert(index + 1, control);
            }
        }

        private async void _saveButton_OnClicked(object sender, EventArgs e)
        {
            // The order comes from the row controls, not from _channels, which is never reordered.
            var channelsList = new System.Collections.ObjectModel.ReadOnlyCollection<Data.TvData.Channel>(_channelsStackLayout.Children.Select(x => ((ChannelItemOrderControl)x).Channel).ToList());
            Settings.SelectedChannelsSettings.Instance.Channels = channelsList;

            await Navigation.PopToRootAsync(false);
        }
    }
}
