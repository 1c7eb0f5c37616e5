/*
 * Extends the shared in-app products handler with Android-specific members for receiving activity
 * results and for Close.
 */
using Android.App;
using Android.Content;
using Common.InAppProducts;

namespace Common.Droid.InAppProducts
{
    internal interface IAndroidInAppProductsHandler : IInAppProductsHandler
    {
        void HandleActivityResult(int requestCode, Result resultCode, Intent data);

        void Close();
    }
}
