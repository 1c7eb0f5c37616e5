/*
 * Shows an info message, optionally followed by a refresh button whose clicks are re-raised as
 * this control's RefreshClicked event.
 */
using System;
using TvGuide.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelScheduleInfoControl : StackLayout
    {
        /// <summary>
        /// The empty default delegate lets the event be raised without a null check when nobody
        /// subscribes.
        /// </summary>
        public event EventHandler RefreshClicked = delegate { };

        public ChannelScheduleInfoControl(string infoText, bool showRefreshButton)
        {
            // Must run first, because it creates _infoLabel from the XAML before the label is
            // styled below.
            InitializeComponent();

            WidthRequest = LayoutValues.ChannelScheduleInfoControl_This_WidthRequest;
            Margin = LayoutValues.ChannelScheduleInfoControl_This_Margin;

            _infoLabel.FontSize = LayoutValues.ChannelScheduleInfoControl_InfoLabel_FontSize;
            _infoLabel.Text = infoText;

            if (showRefreshButton)
            {
                var refreshButton = new ImageLabelButton(
                    ImageSourceCache.GetImageSource("TvGuide.Assets.Images.add.png"),
                    AppResources.ChannelScheduleControl_RefreshButtonLabel);

                refreshButton.Clicked += _refreshButton_Clicked;
                // Added after the children defined in XAML.
                Children.Add(refreshButton);
            }
        }

        private void _refreshButton_Clicked(object sender, EventArgs e)
        {
            // The sender is this control, not the inner button.
            RefreshClicked(this, EventArgs.Empty);
        }
    }
}
