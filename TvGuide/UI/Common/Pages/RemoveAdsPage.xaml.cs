/*
 * Loads the in-app products for removing ads each time the page appears, shows one purchase
 * control per product, and passes a chosen product to the platform handler to buy. Each load
 * clears the old controls and shows a loading status. It then either lists the products or shows a
 * not-available status. Login may be requested on the first load only. Ten taps on the first info
 * label show the handler's debug text, and a button opens an email to support with app and
 * installation details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace TvGuide.UI.Common.Pages
{
    public partial class RemoveAdsPage : ContentPage
    {
        /// <summary>
        /// Product IDs the handler is asked for on each load; the controls are built from whatever
        /// it returns for them.
        /// </summary>
        public static readonly List<string> RemoveAdsProductIds = new List<string>
        {
            "removeads01"
        };

        private int _infoLabelClickCount;

        /// <summary>
        /// Stays true until the first fetch completes, so only that request may prompt for login.
        /// </summary>
        private bool _requestLoginIfNeeded = true;

        public RemoveAdsPage()
        {
            InitializeComponent();

            Title = AppResources.RemoveAdsPage_Title;
            _infoLabel1.Text = AppResources.RemoveAdsPage_InfoText1;
            _infoLabel2.Text = AppResources.RemoveAdsPage_InfoText2;
            _sendMailButton.Text = AppResources.RemoveAdsPage_SendMailText;
        }

        private async void RemoveAdsPage_OnAppearing(object sender, EventArgs e)
        {
            // The appearing handler runs on every showing of the page, so old controls are cleared
            // to avoid duplicates.
            _productsStackLayout.Children.Clear();

            var inAppProductsHandler = DependencyService.Get<global::Common.InAppProducts.IInAppProductsHandler>();

            _statusLabel.Text = AppResources.RemoveAdsPage_StatusLoading;
            _statusLabel.IsVisible = true;

            var inAppProducts = await inAppProductsHandler.GetProductsAsync(RemoveAdsProductIds, _requestLoginIfNeeded);
            // Set only after the await returns, so if the fetch throws, the next appearance still
            // requests login.
            _requestLoginIfNeeded = false;

            if (inAppProducts.Any())
            {
                foreach (var inAppProduct in inAppProducts)
                {
                    var productControl = new Controls.InAppProductControl();
                    productControl.Init(inAppProduct);
                    productControl.PurchaseRequested += InAppProductControl_PurchaseRequested;
                    _productsStackLayout.Children.Add(productControl);
                }

                _statusLabel.IsVisible = false;
            }
            else
            {
                _statusLabel.IsVisible = true;
                _statusLabel.Text = AppResources.RemoveAdsPage_StatusNotAvailable;
            }
        }

        private void InAppProductControl_PurchaseRequested(object sender, EventArgs e)
        {
            // The sender is one of the controls built in the load loop, where Init gave it its
            // product.
            var productControl = (Controls.InAppProductControl) sender;
            BuyProduct(productControl.InAppProduct);
        }

        private void BuyProduct(global::Common.InAppProducts.InAppProduct inAppProduct)
        {
            DependencyService.Get<global::Common.InAppProducts.IInAppProductsHandler>().BuyProduct(inAppProduct);
        }

        private async void _infoLabel1_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            _infoLabelClickCount++;

            // The alert opens on the tenth tap, and the count is reset only once it is closed.
            if (_infoLabelClickCount >= 10)
            {
                await DisplayAlert("Donate Debug Info", DependencyService.Get<global::Common.InAppProducts.IInAppProductsHandler>().GetDebugInfo(), "Close");
                _infoLabelClickCount = 0;
            }
        }

        private void _sendMailButton_Clicked(object sender, EventArgs e)
        {
            var receiver = "support@example.com";
            var appName = Xamarin.Essentials.AppInfo.Name;
            var appVersion = Xamarin.Essentials.AppInfo.VersionString;
            // Formatted with the invariant culture, so the subject reads the same on every device
            // locale.
            var subject = string.Format(CultureInfo.InvariantCulture, "{0} ({1}, {2}, {3})", appName, appVersion, Device.RuntimePlatform, Device.Idiom);

            try
            {
                // The installation ID fills the placeholder in the body template from the
                // resources.
                Xamarin.Essentials.Email.ComposeAsync(new Xamarin.Essentials.EmailMessage
                {
                    Subject = subject,
                    To = new List<string> { receiver },
                    Body = string.Format(CultureInfo.InvariantCulture, AppResources.RemoveAdsPage_RequestRemoveAdsEmailBody, Settings.ApplicationSettings.Instance.InstallationId)
                }).Wait();
            }
            catch (Exception)
            {}
        }
    }
}
