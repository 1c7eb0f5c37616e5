/*
 * Hosts a banner ad and a remove-ads link, with a lifetime that follows the owning page.
 * ShownAsync creates and attaches the banner, and Hided detaches it and drops it. Ad load results
 * are recorded in the static LastAdStatus, and tapping the link raises RemoveAdsRequestedEvent for
 * the page to handle.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Advertising;
using TvGuide.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdControl : StackLayout
    {
        /// <summary>
        /// Shared by all instances. It holds the status string from the most recent load or failure
        /// of any banner.
        /// </summary>
        public static string LastAdStatus { get; private set; } = string.Empty;

        public event EventHandler RemoveAdsRequestedEvent = delegate { };

        private HorizontalBannerAdControl _bannerAdControl;
        private bool _shown;

        public AdControl()
        {
            InitializeComponent();

            _removeAdsLabel.Text = AppResources.MainPage_RemoveAdsToolbarItem;
        }

        public async Task ShownAsync()
        {
            _shown = true;
            List<HorizontalBannerAdControl.AdUnitId> adUnitIds = await AdHelper.GetAdUnitIds();

            // The await can outlast the page's visibility. Nothing is added if Hided ran in the
            // meantime, if a banner already exists, or if no ad unit ids came back.
            if (!_shown || _bannerAdControl != null || adUnitIds.Count == 0)
                return;

            _bannerAdControl = new HorizontalBannerAdControl { AdUnitIds = adUnitIds, HeightRequest = 50 };
            _bannerAdControl.AdLoadedEvent += _bannerAdControl_AdStatusEvent;
            _bannerAdControl.AdFailedToLoadEvent += _bannerAdControl_AdStatusEvent;
            _adGrid.Children.Add(_bannerAdControl);
            _removeAdsLabel.IsVisible = true;
        }

        public void Hided()
        {
            _shown = false;
            _removeAdsLabel.IsVisible = false;

            if (_bannerAdControl != null)
            {
                _bannerAdControl.AdLoadedEvent -= _bannerAdControl_AdStatusEvent;
                _bannerAdControl.AdFailedToLoadEvent -= _bannerAdControl_AdStatusEvent;
                _adGrid.Children.Remove(_bannerAdControl);
                _bannerAdControl = null;
            }
        }

        private void _bannerAdControl_AdStatusEvent(object sender, string status)
        {
            LastAdStatus = status;
        }

        private void _removeAdsLabel_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            RemoveAdsRequestedEvent(this, EventArgs.Empty);
        }
    }
}
