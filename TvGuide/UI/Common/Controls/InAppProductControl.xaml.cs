/*
 * Shows one in-app product as the remove-ads offer, with a purchase button until it is bought and
 * a purchased label after that. Init stores the product so listeners can read it and fills in the
 * texts, and the button raises PurchaseRequested.
 */
using System;
using Common.InAppProducts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InAppProductControl : Grid
    {
        public event EventHandler PurchaseRequested = delegate { };

        public InAppProduct InAppProduct { get; private set; }

        public InAppProductControl()
        {
            InitializeComponent();
        }

        public void Init(InAppProduct product)
        {
            InAppProduct = product;

            // Only the Purchased state hides the button; every other state still offers the
            // purchase.
            bool purchased = product.State == InAppProduct.InAppProductState.Purchased;

            _titleLabel.Text = AppResources.InAppProductControl_RemoveAdsProduct;
            _descriptionLabel.Text = product.Description;
            // The product's price string is formatted into the localized purchase text.
            _purchaseButton.Text = string.Format(AppResources.InAppProductControl_RemoveAdsPurchase, product.Price);
            _purchaseButton.IsVisible = !purchased;
            _purchasedLabel.Text = AppResources.InAppProductControl_RemoveAdsPurchased;
            _purchasedLabel.IsVisible = purchased;
        }

        private void _purchaseButton_OnClicked(object sender, EventArgs e)
        {
            PurchaseRequested(this, EventArgs.Empty);
        }
    }
}
