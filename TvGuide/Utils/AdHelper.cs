/*
 * Picks the ad unit ids a banner should load: an empty list means no ads, otherwise one AdMob id
 * chosen by the test-ads setting. Unless ForceAds is set, ads are skipped after a recorded or
 * store-reported remove-ads purchase, or during early launches. A remove-ads code is also derived
 * from the installation id and checked against entered codes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Common.Advertising.HorizontalBannerAdControl;
using Common.InAppProducts;
using TvGuide.Settings;
using TvGuide.UI.Common.Pages;
using Xamarin.Forms;

namespace TvGuide.Utils
{
    public static class AdHelper
    {
        public enum AdProvider { AdMob }

        public static AdProvider PreferredAdProvider = AdProvider.AdMob;

        public static async Task<List<AdUnitId>> GetAdUnitIds()
        {
            // ForceAds skips every suppression check, so even a buyer or a new install gets ads.
            if (!ApplicationSettings.Instance.ForceAds)
            {
                if (ApplicationSettings.Instance.RemoveAdsProductPurchased)
                    return new List<AdUnitId>();
                // Counts 0 through 4 return no ads; ads start once the count reaches 5.
                if (ApplicationSettings.Instance.AppLaunchedCount < 5)
                    return new List<AdUnitId>();
               
                // If fetching or reading products throws, the exception is discarded and an ad
                // unit is returned.
                try
                {
                    IInAppProductsHandler inAppProductsHandler = DependencyService.Get<IInAppProductsHandler>(DependencyFetchTarget.GlobalInstance);
                    List<InAppProduct> productsForSale = await inAppProductsHandler.GetProductsAsync(RemoveAdsPage.RemoveAdsProductIds, false);
                    foreach (InAppProduct product in productsForSale)
                    {
                        if (product.State == InAppProduct.InAppProductState.Purchased)
                        {
                            // Saving the purchase lets later calls return at the earlier check
                            // without querying the store.
                            ApplicationSettings.Instance.RemoveAdsProductPurchased = true;
                            return new List<AdUnitId>();
                        }
                    }
                }
                catch (Exception) { }
            }

            List <AdUnitId> adUnitIds = new List<AdUnitId>();

            if (ApplicationSettings.Instance.ShowTestAds)
            {
                //test
                adUnitIds.Add(new AdUnitId() { Provider = AdUnitId.ProviderType.AdMob, Id = "ca-app-pub-3940256099942544/6300978111" });
            }
            else
            {
                adUnitIds.Add(new AdUnitId() { Provider = AdUnitId.ProviderType.AdMob, Id = "ca-app-pub-0000000000000000/0000000000" });
            }

            return adUnitIds;
        }

        public static bool VerifyRemoveAdsCode(int code)
        {
            return code == CreateRemoveAdsCode(ApplicationSettings.Instance.InstallationId);
        }

        /// <summary>
        /// Sums each Guid byte times its index; with byte 1 = 4, byte 3 = 5 and the rest 0, the
        /// code is 4*1 + 5*3 = 19. Byte 0 never counts, and the maximum 255*120 = 30600 fits an
        /// int.
        /// </summary>
        public static int CreateRemoveAdsCode(Guid id)
        {
            int check = 0;
            byte[] array = id.ToByteArray();
            for (int i = 0; i < array.Length; i++)
            {
                check += array[i]*i;
            }

            return check;
        }
    }
}
