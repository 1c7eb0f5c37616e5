/*
 * Shows one channel as a row with its logo, its name and a tappable checkbox, and tracks whether
 * the channel is selected. The constructor fills in the row and then calls UpdateSelectedState, so
 * the starting state is drawn. Each tap flips Selected and redraws the checkbox.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TvGuide.Data;
using TvGuide.Data.TvData;
using TvGuide.Utils;

namespace TvGuide.UI.Common.Controls
{
	[XamlCompilationAttribute (XamlCompilationOptions.Compile)]
	public partial class ChannelItemSelectControl : ContentView
	{
        public Channel Channel { get; }
        public bool Selected { get; private set; }

        public ChannelItemSelectControl (Channel channel, bool selected)
		{
			InitializeComponent ();

            Channel = channel;
            Selected = selected;

            _logoImage.WidthRequest = 144;
            _logoImage.Source = ImageSourceCache.GetImageSource(channel.GetLogoImagePath());

            _channelNameLabel.Text = channel.Name;

            _checkBoxGrid.WidthRequest = 40;
            _checkBoxGrid.HeightRequest = 40;
            _selectChekBoxImage.Source = ImageSourceCache.GetImageSource("TvGuide.Assets.Images.unchecked_checkbox.png");

            UpdateSelectedState();
        }

        private void _checkBoxGrid_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Selected has a private setter, so after construction a tap is the only way it
            // changes.
            Selected = !Selected;

            UpdateSelectedState();
        }

        public void UpdateSelectedState()
        {
            // When not selected, the checked image source is cleared to null, which leaves only
            // the unchecked image set in the constructor.
            _selectChekBoxCheckedImage.Source = Selected ? ImageSourceCache.GetImageSource("TvGuide.Assets.Images.checked_checkbox.png") : null;
        }
    }
}
