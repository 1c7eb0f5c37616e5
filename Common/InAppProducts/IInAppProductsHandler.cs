/*
 * Declares the contract for a store handler: look up in-app products by id, start a purchase, and
 * return debug text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.InAppProducts
{
    public interface IInAppProductsHandler
    {
        Task<List<InAppProduct>> GetProductsAsync(List<string> productIds, bool loginIfNeeded);
        void BuyProduct(InAppProduct inAppProduct);
        string GetDebugInfo();
    }
}
