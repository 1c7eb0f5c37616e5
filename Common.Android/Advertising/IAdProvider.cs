/*
 * Defines an ad source that builds an Android view for an ad unit and signals load success or
 * error through events.
 */
using System;
using Android.Content;
using Android.Views;

namespace Common.Droid.Advertising
{
    internal interface IAdProvider
    {
        event EventHandler AdLoadSuccess;
        event EventHandler<string> AdLoadError;

        View Create(Context context, string adUnitId);

        void Destroy();
    }
}
