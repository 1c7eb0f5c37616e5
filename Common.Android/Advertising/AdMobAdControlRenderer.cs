/*
 * Shows a banner ad inside a Xamarin.Forms HorizontalBannerAdControl on Android, working down the
 * control's list of ad unit ids until one loads. When the renderer first gets an element, it
 * copies that element's ad unit ids into a queue. It then creates a provider for the head entry
 * and hands the provider's native view to SetNativeControl. The provider reports success or
 * failure through two events; on failure the renderer destroys that provider, drops the head id
 * and tries the next one. When the queue runs dry it reports failure to the element with an
 * accumulated status log, and detaching the view from its window destroys whichever provider is
 * current.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using Common.Advertising;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using System.Collections.Generic;
using Android.Gms.Ads;
using Android.Runtime;
using Android.Content;
using System.Linq;
using Xamarin.Forms.Internals;

[assembly: ExportRenderer(typeof(HorizontalBannerAdControl), typeof(Common.Droid.Advertising.HorizontalBannerAdControlRenderer))]

namespace Common.Droid.Advertising
{
    //-------------------------------------------------------------------------
    internal class AdMobAdProvider : IAdProvider
    {
        //---------------------------------------------------------------------
        private AdView _adView;

        //---------------------------------------------------------------------
        public event EventHandler AdLoadSuccess;
        /// <summary>
        /// Carries a short readable error name built by MyAdListener from the load error code, not
        /// the raw code itself.
        /// </summary>
        public event EventHandler<string> AdLoadError;

        //---------------------------------------------------------------------
        public Android.Views.View Create(Context context, string adUnitId)
        {
            // The view uses the standard Banner size and fills its parent layout; the listener and
            // unit id are set before LoadAd so the request targets the right unit and its
            // callbacks have somewhere to go.
            this._adView = new AdView(context)
            {
                AdSize = AdSize.Banner,
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent)
            };

            // The lambdas capture this provider, so both events are raised with the provider as
            // sender, possibly long after Create has returned.
            this._adView.AdListener = new MyAdListener()
            {
                AdLoadedAction = () =>
                {
                    this.AdLoadSuccess?.Invoke(this, EventArgs.Empty);
                },
                AdFailedToLoadAction = (error) =>
                {
                    this.AdLoadError?.Invoke(this, error);
                }
            };
            this._adView.AdUnitId = adUnitId;
            // Loading only starts here; Create returns the view at once and the outcome arrives
            // later through the listener callbacks.
            this._adView.LoadAd(new AdRequest.Builder().Build());

            return this._adView;
        }
        
        //---------------------------------------------------------------------
        public void Destroy()
        {
            // Destroy must follow Create, since it uses _adView directly; clearing the listener
            // first stops a late callback from reaching the renderer through this provider's
            // events.
            this._adView.AdListener = null;
            this._adView.Destroy();
            this._adView = null;
        }

        //-------------------------------------------------------------------------
        private class MyAdListener : AdListener
        {
            /// <summary>
            /// Plain fields filled by the provider's object initializer; either may be left null,
            /// which is why both are invoked with ?.Invoke.
            /// </summary>
            public Action AdLoadedAction;
            public Action<string> AdFailedToLoadAction;

            //---------------------------------------------------------------------
            public override void OnAdLoaded()
            {
                this.AdLoadedAction?.Invoke();

                base.OnAdLoaded();
            }
            //---------------------------------------------------------------------   
            public override void OnAdFailedToLoad(LoadAdError loadAdError)
            {
                // Maps the load error code to a name, e.g. ErrorCodeNoFill becomes
                // "ErrorCodeNoFill"; any code outside the five listed keeps "Unknown".
                string error = "Unknown";
                switch(loadAdError.Code)
                {
                    case AdRequest.ErrorCodeAppIdMissing:
                        error = "ErrorCodeAppIdMissing";
                        break;
                    case AdRequest.ErrorCodeInternalError :
                        error = "ErrorCodeInternalError";
                        break;
                    case AdRequest.ErrorCodeInvalidRequest :
                        error = "ErrorCodeInvalidRequest";
                        break;
                    case AdRequest.ErrorCodeNetworkError :
                        error = "ErrorCodeNetworkError";
                        break;
                    case AdRequest.ErrorCodeNoFill :
                        error = "ErrorCodeNoFill";
                        break;
                }

                // The renderer's handler runs before the base implementation, so a failover to the
                // next unit starts from inside this callback.
                this.AdFailedToLoadAction?.Invoke(error);

                base.OnAdFailedToLoad(loadAdError);
            }
        }
    }

	//-------------------------------------------------------------------------
	public class HorizontalBannerAdControlRenderer : ViewRenderer<HorizontalBannerAdControl, Android.Views.View>
    {
        //---------------------------------------------------------------------
        private IAdProvider _currentAdProvider;
        /// <summary>
        /// Queue of unit ids still to try; the head entry is the one loading now, and entries are
        /// removed from the front only when a load fails.
        /// </summary>
        private List<HorizontalBannerAdControl.AdUnitId> _adUnitIds = new List<HorizontalBannerAdControl.AdUnitId>();

        //---------------------------------------------------------------------
        private string _statusString = string.Empty;

        //---------------------------------------------------------------------
        public HorizontalBannerAdControlRenderer(Context context) : base(context)
        {
            // Subscribing in the constructor ties provider teardown to the view leaving its
            // window, independent of element changes.
            this.ViewDetachedFromWindow += this.HorizontalBannerAdControlRenderer_ViewDetachedFromWindow;
        }

        //---------------------------------------------------------------------
        private void HorizontalBannerAdControlRenderer_ViewDetachedFromWindow(object sender, ViewDetachedFromWindowEventArgs e)
        {
            this.CloseCurrentAdProvider();
        }

        //---------------------------------------------------------------------
        private void _currentAdProvider_AdLoadSuccess(object sender, EventArgs e)
        {
            // Because entries are removed only on failure, the head of _adUnitIds is still the
            // unit that just loaded, so the log names the winner.
            this._statusString += $"Success: Provider: {this._adUnitIds.First().Provider}, Id: {this._adUnitIds.First().Id}" + Environment.NewLine;

            this.Element.SignalAdLoaded(this._statusString);
        }

        //---------------------------------------------------------------------
        private void _currentAdProvider_AdLoadError(object sender, string error)
        {
            // The head is logged before it is removed. Trace with ids A then B: A fails, a Failed
            // line for A is added, A is removed and B loads; if B fails too, the list is empty and
            // the element receives both Failed lines.
            this._statusString += $"Failed: Provider: {this._adUnitIds.First().Provider}, Id: {this._adUnitIds.First().Id}, Error: {error}" + Environment.NewLine;
            // The failed provider is closed here because the else branch, which loads nothing
            // further, would otherwise leave it in place.
            this.CloseCurrentAdProvider();

            this._adUnitIds.RemoveAt(0);

            if (this._adUnitIds.Any() == true)
            {
                this.LoadNextAdProvider();
            }
            else
            {
                this.Element.SignalAdFailedToLoad(this._statusString);
            }
        }

        //---------------------------------------------------------------------       
        protected override void OnElementChanged(ElementChangedEventArgs<HorizontalBannerAdControl> e)
        {
            base.OnElementChanged(e);

            // Only an attach with no native control yet fills the queue and starts loading, so the
            // ids are not added twice for the same control.
            if (e.NewElement != null && this.Control == null)
            {
                this._adUnitIds.AddRange(this.Element.AdUnitIds);
                this.LoadNextAdProvider();
            }
        }

        //---------------------------------------------------------------------
        private void LoadNextAdProvider()
        {
            // Closing first unsubscribes and destroys any earlier provider, so only one provider's
            // events ever reach this renderer.
            this.CloseCurrentAdProvider();

            // The provider class follows the head entry's ProviderType; AdMob is the only type
            // handled here.
            if (this._adUnitIds.First().Provider == HorizontalBannerAdControl.AdUnitId.ProviderType.AdMob)
            {
                this._currentAdProvider = new AdMobAdProvider();
            }
            
            // Handlers are attached before Create because Create already starts the load.
            this._currentAdProvider.AdLoadError += this._currentAdProvider_AdLoadError;
            this._currentAdProvider.AdLoadSuccess += this._currentAdProvider_AdLoadSuccess;
            // SetNativeControl makes the new provider's view the renderer's native control,
            // replacing the previous one.
            this.SetNativeControl(this._currentAdProvider.Create(this.Context, this._adUnitIds.First().Id));
        }

        //---------------------------------------------------------------------
        private void CloseCurrentAdProvider()
        {
            // Does nothing when no provider is current, so it can run repeatedly, e.g. after a
            // final failure and again on detach.
            if (this._currentAdProvider != null)
            {
                this._currentAdProvider.AdLoadError -= this._currentAdProvider_AdLoadError;
                this._currentAdProvider.AdLoadSuccess -= this._currentAdProvider_AdLoadSuccess;
                this._currentAdProvider.Destroy();
                this._currentAdProvider = null;
            }
        }
    }
}
