// Stand-in for Plugin.InAppBilling (not available here): a store with a fixed product list that takes no payments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchasing, Purchased, PaymentPending, Failed, Restored, Deferred, Canceled, Unknown }

    public enum PurchaseError { ItemUnavailable, PaymentNotAllowed }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
        public string PurchaseToken { get; set; }
    }

    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        #region Store data

        private static readonly string[][] Groups =
        {
            new[] { "donate01", "Small donation", "A small donation to the developer", "€1.09" },
            new[] { "donate02", "Medium donation", "A medium donation to the developer", "€2.29" },
            new[] { "donate03", "Large donation", "A large donation to the developer", "€5.49" },
        };

        public static readonly List<InAppBillingProduct> Products = Groups
            .SelectMany(g => Enumerable.Range(1, 9).Select(i => new InAppBillingProduct { ProductId = g[0] + "_" + i, Name = g[1], Description = g[2], LocalizedPrice = g[3] }))
            .Prepend(new InAppBillingProduct { ProductId = "removeads01", Name = "Remove ads", Description = "Removes the ads from the app", LocalizedPrice = "€2.29" })
            .ToList();

        public List<InAppBillingPurchase> Purchases { get; } = new List<InAppBillingPurchase>();

        public void AddTestPurchase(string productId, PurchaseState state = PurchaseState.Purchased)
        {
            lock (Purchases)
            {
                Purchases.Add(new InAppBillingPurchase { ProductId = productId, State = state, PurchaseToken = Guid.NewGuid().ToString() });
            }
        }

        #endregion

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// The item type is ignored, and only the fixed product list is searched.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
            Task.FromResult<IEnumerable<InAppBillingProduct>>(Products.Where(p => productIds.Contains(p.ProductId)).ToList());

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (Purchases)
            {
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Purchases.ToList());
            }
        }

        /// <summary>
        /// No purchase flow opens. A known id fails with PaymentNotAllowed and an unknown one with
        /// ItemUnavailable, thrown at the call itself rather than through the returned task.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId) =>
            throw new InAppBillingPurchaseException(Products.Any(p => p.ProductId == productId) ? PurchaseError.PaymentNotAllowed : PurchaseError.ItemUnavailable);

        /// <summary>
        /// This reports success for every id without checking it against Purchases.
        /// </summary>
        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIds) =>
            Task.FromResult(transactionIds.Select(id => (id, true)));
    }
}
