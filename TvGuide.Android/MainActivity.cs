/*
 * Android entry activity, locked to portrait, that prepares platform services and then hands
 * control to the shared Forms App. OnCreate initializes the current-activity plugin and Forms,
 * registers the platform dependency-service implementations, and starts the in-app purchase
 * handler for Google before loading App. Activity results are forwarded to the purchase handler,
 * and the handler is closed when the activity is destroyed.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Common.Droid.InAppProducts;
using Common.Droid.Utils;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TvGuide.Droid
{
    /// <summary>
    /// Declaring screen size and orientation changes means Android does not recreate the activity
    /// for those changes.
    /// </summary>
    [Activity(Label = "TV Guide", Theme = "@style/MainTheme", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Forms.Init has to run before DependencyService and LoadApplication are used below.
            CrossCurrentActivity.Current.Init(this, bundle);
            Forms.Init(this, bundle);
            DependencyService.Register<PlatformSpecificUtils>();
            DependencyService.Register<InAppProductsHandler>();
            InAppProductsHandler.Init(this, InAppProductsHandler.IapType.Google);

            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            InAppProductsHandler.HandleActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            InAppProductsHandler.Close();
            base.OnDestroy();
        }
    }
}
