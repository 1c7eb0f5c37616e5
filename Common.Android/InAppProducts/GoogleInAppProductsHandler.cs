/*
 * Reads in-app product details and purchase states from Google Play billing through
 * Plugin.InAppBilling, and starts the purchase of a single product. Each public operation opens
 * its own billing connection inside Task.Run and disconnects in a finally block, so calls share no
 * connection. Product ids are queried in groups of three. Each product is then paired with any
 * existing purchase to set its state and wrapped in a GoogleInAppProduct that keeps the plugin
 * object. Every call appends lines to a text log that GetDebugInfo returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Common.InAppProducts;
using Java.Lang;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Exception = System.Exception;

namespace Common.Droid.InAppProducts
{
    //-----------------------------------------------------------------------------
    internal class GoogleInAppProductsHandler : IAndroidInAppProductsHandler
    {
        //-------------------------------------------------------------------------
        private class GoogleInAppProduct : InAppProduct
        {
            //-------------------------------------------------------------------------
            public GoogleInAppProduct(InAppBillingProduct inAppBillingProduct, InAppProductState state) : base(inAppBillingProduct.ProductId, inAppBillingProduct.Name, inAppBillingProduct.Description, inAppBillingProduct.LocalizedPrice, state)
            {
                // Keeps the plugin's product object next to the shared base fields taken from its
                // id, name, description and localized price.
                this.InAppBillingProduct = inAppBillingProduct;
            }

            //-------------------------------------------------------------------------
            public InAppBillingProduct InAppBillingProduct
            {
                get;
            }
        }

        //---------------------------------------------------------------------
		private string _debugInfo = string.Empty;

        //---------------------------------------------------------------------
        public GoogleInAppProductsHandler(Activity activity)
        {
            // Log entries begin with the local time formatted as hh:mm:ss, which is a 12-hour
            // clock without an AM/PM marker.
            this._debugInfo += DateTime.Now.ToString("hh:mm:ss") + " - Call: Google.Constructor()" + Environment.NewLine;
        }

        //---------------------------------------------------------------------
        public Task<List<InAppProduct>> GetProductsAsync(List<string> productIds, bool loginIfNeeded)
        {
            // Inputs are logged before any work starts; productIds must not be null, since both
            // string.Join and Split enumerate it.
            this._debugInfo += DateTime.Now.ToString("hh:mm:ss") + " - Call: GetProductsAsync()" + Environment.NewLine;
            this._debugInfo += "   productIds: " + string.Join(",", productIds) + Environment.NewLine;
            this._debugInfo += "   loginIfNeeded: " + loginIfNeeded.ToString() + Environment.NewLine;

            // The whole query runs on the thread pool; the returned task completes with the
            // product list, which is empty when the connection fails.
            return Task.Run(async () =>
            {
                // fetch the available products for this app
                List<InAppProduct> inAppProducts = new List<InAppProduct>();

                // CrossInAppBilling.Current is the plugin's shared billing instance, used by both
                // the query and the purchase paths.
                var inAppBilling = CrossInAppBilling.Current;
                try
                {
                    // Connecting inside try means the finally block disconnects even on the early
                    // return below.
                    var connected = await inAppBilling.ConnectAsync();
                    if (!connected)
                    {
                        this._debugInfo += "   Not connected! Returning." + Environment.NewLine;
                        return inAppProducts;
                    }

                    // in-app products
                    // Plugin.InAppBilling is sensitive to be queried too often.
                    // prevent a System.ArgumentOutOfRangeException {"CapacityL was less than the current size."}
                    // prevent a System.ArgumentOutOfRangeException {Collection was modified; enumeration operation may not execute."}
                    List<InAppBillingProduct> inAppBillingProducts = new List<InAppBillingProduct>();
                    
                    // Groups are queried one after another, each awaited before the next, e.g.
                    // seven ids give three calls with 3, 3 and 1 ids.
                    var ProductIdsSplit = Split(productIds);
                    foreach (var childIds in ProductIdsSplit)
                    {
                        var items = await inAppBilling.GetProductInfoAsync(ItemType.InAppPurchase, childIds.ToArray());
                        // Results are appended in group order, so the final list follows the order
                        // of the groups.
                        inAppBillingProducts.AddRange(items);
                    }
                    
                    // check if we already bought the product
                    var purchases = await inAppBilling.GetPurchasesAsync(ItemType.InAppPurchase);
                    foreach (var inAppBillingProduct in inAppBillingProducts)
                    {
                        // Purchases are matched by product id; if several purchases share an id,
                        // the first one found decides the state.
                        var purchase = purchases.FirstOrDefault(x => x.ProductId == inAppBillingProduct.ProductId);

                        // A product with no matching purchase stays Available; each plugin
                        // PurchaseState maps to the InAppProductState of the same name, and any
                        // other value also leaves Available.
                        InAppProduct.InAppProductState state =  InAppProduct.InAppProductState.Available;
                        if (purchase != null)
                        {
                            switch(purchase.State)
                            {
                                case Plugin.InAppBilling.PurchaseState.Purchasing:
                                state = InAppProduct.InAppProductState.Purchasing;
                                break;
                                case Plugin.InAppBilling.PurchaseState.Purchased:
                                state = InAppProduct.InAppProductState.Purchased;
                                break;
                                case Plugin.InAppBilling.PurchaseState.PaymentPending:
                                state = InAppProduct.InAppProductState.PaymentPending;
                                break;
                                case Plugin.InAppBilling.PurchaseState.Failed:
                                state = InAppProduct.InAppProductState.Failed;
                                break;
                                case Plugin.InAppBilling.PurchaseState.Restored:
                                state = InAppProduct.InAppProductState.Restored;
                                break;
                                case Plugin.InAppBilling.PurchaseState.Deferred:
                                state = InAppProduct.InAppProductState.Deferred;
                                break;
                                case Plugin.InAppBilling.PurchaseState.Canceled:
                                state = InAppProduct.InAppProductState.Canceled;
                                break;
                                case Plugin.InAppBilling.PurchaseState.Unknown:
                                state = InAppProduct.InAppProductState.Unknown;
                                break;
                            }
                        }

                        inAppProducts.Add(new GoogleInAppProduct(inAppBillingProduct, state));
                    }

                    // The count and one block per product are logged after the whole list is
                    // built.
                    this._debugInfo += "   Product Count: " + inAppProducts.Count.ToString();
                    foreach(var p in inAppProducts)
                    {
                        this._debugInfo += "   Product: " + Environment.NewLine;
                        this._debugInfo += "      Id: " + p.Id + Environment.NewLine;
                        this._debugInfo += "      State: " + p.State.ToString() + Environment.NewLine;
                        this._debugInfo += "      Price: " + p.Price + Environment.NewLine;
                    }
                }
                finally
                {
                    // Disconnect runs on success, on the early return and on an exception; there
                    // is no catch here, so an exception from the query faults the returned task.
                    await inAppBilling.DisconnectAsync();
                }

                return inAppProducts;
            });
        }

		//---------------------------------------------------------------------
		public void BuyProduct(InAppProduct inAppProduct)
		{
            // BuyProduct returns at once; its task is neither returned nor awaited, so the caller
            // sees the outcome only through the debug log.
            this._debugInfo += DateTime.Now.ToString("hh:mm:ss") + " - Call: BuyProduct()" + Environment.NewLine;
            this._debugInfo += "   ProductId: " + inAppProduct.Id + Environment.NewLine;
            
            Task.Run(async () =>
			{
                var inAppBilling = CrossInAppBilling.Current;
                try
                {
                    // connect
                    var connected = await inAppBilling.ConnectAsync();
                    if (!connected)
                    {
                        this._debugInfo += "   Not connected! Returning." + Environment.NewLine;
                    }

                    // purchase
                    // https://developer.android.com/google/play/billing/billing_reference#getBuyIntent
                    var purchase = await inAppBilling.PurchaseAsync(inAppProduct.Id, ItemType.InAppPurchase, null);

                    // https://developer.android.com/reference/com/android/billing/v3/InAppPurchase.PurchaseState
                    this._debugInfo += "   Purchase response: " + purchase?.State + Environment.NewLine;
                    if (purchase == null)
                    {
                        this._debugInfo += "   Not connected! Returning." + Environment.NewLine;
                    }
                    else
                    {
                        // https://developer.xamarin.com/guides/xamarin-forms/advanced/in-app-purchases/?tabs=windows#Validation”
                     
                        // https://developer.android.com/google/play/billing/billing_subscriptions.html#auto-renewing-subscriptions
                        // Auto-renewing subscriptions are automatically acknowledged on purchase. This means that you don’t need to take 
                        // any explicit action to make sure that an auto-renewing subscription is acknowledged.
                        if (purchase.State == Plugin.InAppBilling.PurchaseState.Purchased && Device.RuntimePlatform == Device.Android)
                        {
                            // https://developer.android.com/google/play/billing/billing_library_releases_notes#2_0_acknowledge
                            // Call either acknowledge() (for non-consumable in-app products and subscriptions) 
                            // or consume() (for consumable in-app products) within three days. If you don’t acknowledge a purchase withing time period, 
                            // Google Play will automatically refund the user and revoke the purchase.
                            var acknowledged = await inAppBilling.FinalizePurchaseAsync(new string[] { purchase.PurchaseToken });
                            // FinalizePurchaseAsync is given a single token; each pair it returns
                            // is logged as its two items joined by "=".
                            foreach (var purchaseAcknowledged in acknowledged)
                            {
                                this._debugInfo += "   Acknowledge purchase response: " + purchaseAcknowledged.Item1 + "=" + purchaseAcknowledged.Item2.ToString() + Environment.NewLine;
                            }
                        }
                    }
                }
                catch (InAppBillingPurchaseException ibEx)
                {
                    // Purchase errors raised by the plugin are logged in full, and the next catch
                    // logs any other exception, so no exception from the purchase steps leaves the
                    // task.
                    this._debugInfo += "   InAppBillingPurchaseException: " + ibEx?.ToString();
                }
                catch (Exception ex)
                {
                    this._debugInfo += "   Exception: " + ex?.ToString();
                }
                finally
                {
                    // Disconnecting in finally closes the connection whichever path the purchase
                    // took.
                    await inAppBilling.DisconnectAsync();
                }
            });
        }

        //---------------------------------------------------------------------
        public string GetDebugInfo()
		{
			// Returns everything appended since construction; this class only ever adds to the
			// log.
			return this._debugInfo;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        //---------------------------------------------------------------------
        public void Close()
        {
            // Close only writes a log line; each operation has already disconnected by the time it
            // finishes.
            this._debugInfo += DateTime.Now.ToString("hh:mm:ss") + " - Call: Google.Close()" + Environment.NewLine;
        }

        //-------------------------------------------------------------------------
        private static List<List<string>> Split(List<string> source)
        {
            // Pairs each id with its index and groups by index / 3 with integer division, so
            // indexes 0-2 form group 0 and 3-5 group 1. Groups come out in first-appearance order,
            // which keeps the ids in their original order, and an empty list yields no groups, so
            // nothing is queried.
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / 3)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}
