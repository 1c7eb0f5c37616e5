/*
 * Static front for in-app product operations on Android: Init picks the concrete handler, and both
 * the static methods and the IInAppProductsHandler instance methods forward to that single shared
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Common.InAppProducts;

namespace Common.Droid.InAppProducts
{
    /// <summary>
    /// Instances hold no state of their own, so every instance routes to whichever handler the last
    /// Init call chose.
    /// </summary>
    public class InAppProductsHandler : IInAppProductsHandler
    {
        //---------------------------------------------------------------------
        public enum IapType
        {
            /// <summary>
            /// Google is the only value Init accepts; any other value makes Init throw.
            /// </summary>
            Google = 0,
        }

        //---------------------------------------------------------------------
        private static IAndroidInAppProductsHandler _androidInAppProductsHandler;

        //---------------------------------------------------------------------
        public static void Init(Activity activity, IapType iapType)
        {
             // Init must run before any other member is used, and a later call replaces the shared
             // handler.
             switch (iapType)
            {
                case IapType.Google:
                    _androidInAppProductsHandler = new GoogleInAppProductsHandler(activity);
                    break;
                default:
                    throw new Exception("Unknown IapType");
            }
        }

        //---------------------------------------------------------------------
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Activity results are forwarded unchanged so the platform handler can react to them.
            _androidInAppProductsHandler.HandleActivityResult(requestCode, resultCode, data);
        }

        //---------------------------------------------------------------------
        public static void Close()
        {
            _androidInAppProductsHandler.Close();
        }

        //---------------------------------------------------------------------
        public async Task<List<InAppProduct>> GetProductsAsync(List<string> productIds, bool loginIfNeeded)
        {
            return await _androidInAppProductsHandler.GetProductsAsync(productIds, loginIfNeeded);
        }

		//---------------------------------------------------------------------
        public void BuyProduct(InAppProduct inAppProduct)
        {
            _androidInAppProductsHandler.BuyProduct(inAppProduct);
        }
        
        //---------------------------------------------------------------------
        public string GetDebugInfo()
        {
            return _androidInAppProductsHandler.GetDebugInfo();
        }
    }
}
