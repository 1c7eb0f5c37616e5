/*
 * Header cell for one channel column, showing the channel logo, name and a separator line. All
 * sizes, margins and font sizes come from LayoutValues, and the logo is taken from
 * ImageSourceCache using the channel's logo path.
 */
using TvGuide.Data;
using TvGuide.Data.TvData;
using TvGuide.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelHeaderControl : AbsoluteLayout
    {
        public ChannelHeaderControl(Channel channel, Schedule schedule)
        {
            InitializeComponent();

            // The width comes from the ChannelScheduleControl value rather than a header-specific
            // one, so the header matches the schedule column's width.
            WidthRequest = LayoutValues.ChannelScheduleControl_This_WidthRequest;

            _logoImage.WidthRequest = LayoutValues.ChannelHeaderControl_LogoImage_WidthRequest;
            _logoImage.HeightRequest = LayoutValues.ChannelHeaderControl_LogoImage_HeightRequest;
            _logoImage.Margin = LayoutValues.ChannelHeaderControl_LogoImage_Margin;
            _logoImage.Source = ImageSourceCache.GetImageSource(channel.GetLogoImagePath());

            _channelNameLabel.Margin = LayoutValues.ChannelHeaderControl_ChannelNameLabel_Margin;
            _channelNameLabel.WidthRequest = LayoutValues.ChannelHeaderControl_ChannelNameLabel_WidthRequest;
            _channelNameLabel.FontSize = LayoutValues.ChannelHeaderControl_ChannelNameLabel_FontSize;
            _channelNameLabel.Text = channel.Name;

            _seperatorLine.Margin = LayoutValues.ChannelHeaderControl_SeperatorLine_Margin;
            _seperatorLine.WidthRequest = LayoutValues.ChannelHeaderControl_SeperatorLine_WidthRequest;
        }
    }
}
