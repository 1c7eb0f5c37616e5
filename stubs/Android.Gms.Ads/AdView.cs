// Stand-in for Google Play Services Ads (not available here): an ad view that loads for any ad unit id and fails for an empty one.
using Android.Content;
using Android.OS;

namespace Android.Gms.Ads
{
    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize { Width = 320, Height = 50 };

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class AdRequest
    {
        public const int ErrorCodeInternalError = 0;
        public const int ErrorCodeInvalidRequest = 1;
        public const int ErrorCodeNetworkError = 2;
        public const int ErrorCodeNoFill = 3;
        public const int ErrorCodeAppIdMissing = 8;

        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class LoadAdError
    {
        public LoadAdError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }
        public string Message { get; }
    }

    public class AdListener
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError loadAdError)
        {
        }
    }

    public class AdView : Android.Views.ViewGroup
    {
        public AdView(Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// This stub never touches the network. Any non-empty ad unit id gets OnAdLoaded and an
        /// empty one gets an invalid-request failure, whereas real ad loads can also fail with no
        /// fill or network errors.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            Looper.MainLooper.Post(() =>
            {
                if (IsDestroyed || AdListener == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(AdUnitId))
                {
                    AdListener.OnAdFailedToLoad(new LoadAdError(AdRequest.ErrorCodeInvalidRequest, "Invalid request: no ad unit id"));
                }
                else
                {
                    AdListener.OnAdLoaded();
                }
            });
        }

        public void Destroy()
        {
            IsDestroyed = true;
        }
    }
}
