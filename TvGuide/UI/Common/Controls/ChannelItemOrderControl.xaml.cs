/*
 * Row for reordering channels. It shows a channel's logo and name with up and down arrows, and
 * tapping an arrow raises MoveUpClicked or MoveDownClicked. The control only reports the request;
 * the listener performs the move and can read Channel to tell which row was tapped.
 */
using System;
using TvGuide.Data.TvData;
using TvGuide.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelItemOrderControl : ContentView
    {
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without subscribers or a
        /// null check.
        /// </summary>
        public event EventHandler MoveUpClicked = delegate { };
        public event EventHandler MoveDownClicked = delegate { };

        public Channel Channel { get; }

        public ChannelItemOrderControl(Channel channel)
        {
            InitializeComponent();

            Channel = channel;

            _logoImage.Source = ImageSourceCache.GetImageSource(channel.GetLogoImagePath());
            _channelNameLabel.Text = channel.Name;
            _moveUpImage.Source = ImageSourceCache.GetImageSource("TvGuide.Assets.Images.arrow_up.png");
            _moveDownImage.Source = ImageSourceCache.GetImageSource("TvGuide.Assets.Images.arrow_down.png");
        }

        private void _moveUpImage_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            MoveUpClicked(this, EventArgs.Empty);
        }

        private void _moveDownImage_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            MoveDownClicked(this, EventArgs.Empty);
        }
    }
}
