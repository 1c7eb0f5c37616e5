/*
 * Runs a donation page: pressing the button asks the platform's in-app product handler for the
 * donation products, offers one unpurchased product per title in an action sheet, and starts a
 * purchase of the chosen one. If no such product remains, an alert says so instead. Ten taps on
 * the info label show the handler's debug text.
 */
using Common.InAppProducts;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DonatePage
    {
        /// <summary>
        /// All 27 ids go to the handler in one request. What is offered depends on what the handler
        /// returns for them.
        /// </summary>
        public static readonly List<string> DonateProductIds = new List<string>
          {
            "donate01_1",
            "donate01_2",
            "donate01_3",
            "donate01_4",
            "donate01_5",
            "donate01_6",
            "donate01_7",
            "donate01_8",
            "donate01_9",
            "donate02_1",
            "donate02_2",
            "donate02_3",
            "donate02_4",
            "donate02_5",
            "donate02_6",
            "donate02_7",
            "donate02_8",
            "donate02_9",
            "donate03_1",
            "donate03_2",
            "donate03_3",
            "donate03_4",
            "donate03_5",
            "donate03_6",
            "donate03_7",
            "donate03_8",
            "donate03_9"
          };

        /// <summary>
        /// Counts taps since the last debug alert.
        /// </summary>
        private int _infoLabelClickCount;

        public DonatePage()
        {
            InitializeComponent();

            Title = AppResources.DonatePage_Title;
            _infoLabel.Text = AppResources.DonatePage_InfoText;
            _donateButton.Text = AppResources.DonatePage_DonateButton;
        }

        private async void _donateButton_OnClicked(object sender, EventArgs e)
        {
            Dictionary<string, InAppProduct> availableDonationInAppProductsDictionary = new Dictionary<string, InAppProduct>();
            // Grouping by Title means products that share a title become a single offer.
            var inAppProducts =
                (await DependencyService.Get<IInAppProductsHandler>().GetProductsAsync(DonateProductIds, true))
                .GroupBy(x => x.Title);

            foreach (var donationInAppProduct in inAppProducts)
            {
                // Takes the first product in the group that is not Purchased. If every product in
                // the group is purchased, that title is left out.
                var availableDonationInAppProduct =
                    donationInAppProduct.FirstOrDefault(x => x.State != InAppProduct.InAppProductState.Purchased);
                if (availableDonationInAppProduct != null)
                {
                    var donationText = string.Format(AppResources.DonatePage_DonateProduct,
                        availableDonationInAppProduct.Price);
                    // The key is the text shown to the user, so the chosen answer maps straight
                    // back to its product. Add throws if two titles produce the same text.
                    availableDonationInAppProductsDictionary.Add(donationText, availableDonationInAppProduct);
                }
            }

            if (availableDonationInAppProductsDictionary.Any())
            {
                var answer = await Application.Current.MainPage.DisplayActionSheet(
                    AppResources.DonatePage_DonatePopupTitle,
                    null,
                    null,
                    availableDonationInAppProductsDictionary.Select(x => x.Key).ToArray());

                // A null answer means no option was picked, so nothing is bought.
                if (answer != null)
                {
                    var inAppProduct = availableDonationInAppProductsDictionary[answer];

                    BuyProduct(inAppProduct);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.DonatePage_DonatePopupTitle,
                    AppResources.DonatePage_DonatePopupNoDonationsText, AppResources.DonatePage_DonatePopupCloseText);
            }
        }

        private void BuyProduct(InAppProduct inAppProduct)
        {
            DependencyService.Get<IInAppProductsHandler>().BuyProduct(inAppProduct);
        }

        private async void _infoLabel_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            _infoLabelClickCount++;
            // The alert appears on the tenth tap. The count resets only after the alert is closed,
            // because the reset follows the await.
            if (_infoLabelClickCount >= 10)
            {
                await DisplayAlert("Donate Debug Info", DependencyService.Get<IInAppProductsHandler>().GetDebugInfo(),
                    "Close");

                _infoLabelClickCount = 0;
            }
        }
    }
}
