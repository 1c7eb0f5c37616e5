/*
 * Defines a Xamarin.Forms view that holds a list of ad unit identifiers and turns status reports
 * into two events. Nothing here loads an ad. The Signal methods only pass a status string on to
 * whoever subscribed to the matching event, with this control as the sender.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Advertising
{
    public class HorizontalBannerAdControl : View
    {
        #region Properties

        public List<AdUnitId> AdUnitIds
        {
            get { return (List<AdUnitId>)GetValue(AdUnitIdsProperty); }
            set { SetValue(AdUnitIdsProperty, value); }
        }


        /// <summary>
        /// The default list is one instance created along with the property, so every control left
        /// on the default returns that same list.
        /// </summary>
        public static readonly BindableProperty AdUnitIdsProperty = BindableProperty.Create(
                propertyName: "AdUnitIds",
                returnType: typeof(List<AdUnitId>),
                declaringType: typeof(HorizontalBannerAdControl),
                defaultValue: new List<AdUnitId>(),
                defaultBindingMode: BindingMode.OneWay);


        public class AdUnitId
        {
            public ProviderType Provider { get; set; }
            public string Id { get; set; }

            public enum ProviderType
            {
                AdMob
            }
        }
        #endregion

        #region Events


        public event EventHandler<string> AdLoadedEvent;
        public event EventHandler<string> AdFailedToLoadEvent;

        #endregion


        #region Methods called from Native AdView

        public void SignalAdLoaded(string status)
        {
            // With no subscribers the null-conditional call does nothing, so signalling before
            // anyone subscribes is harmless and the status is dropped.
            AdLoadedEvent?.Invoke(this, status);
        }


        public void SignalAdFailedToLoad(string status)
        {
            AdFailedToLoadEvent?.Invoke(this, status);
        }

        #endregion
    }
}
