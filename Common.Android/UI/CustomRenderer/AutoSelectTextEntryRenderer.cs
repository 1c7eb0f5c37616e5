/*
 * Selects all the text in the native Android edit control whenever an AutoSelectTextEntry gains
 * focus. OnElementChanged moves the Focused subscription from the old element to the new one, so
 * Element_OnFocused only responds to the element this renderer currently shows.
 */
using System;
using Android.Content;
using Common.UI.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(AutoSelectTextEntry), typeof(Common.Droid.UI.CustomRenderer.AutoSelectTextEntryRenderer))]

namespace Common.Droid.UI.CustomRenderer
{
    public class AutoSelectTextEntryRenderer : EntryRenderer
    {
        //---------------------------------------------------------------------
        public AutoSelectTextEntryRenderer(Context context) : base(context)
        {
        }

        //---------------------------------------------------------------------
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unsubscribing here stops a replaced entry from still triggering selection in
                // this renderer's control.
                e.OldElement.Focused -= this.Element_OnFocused;
            }

            if (e.NewElement != null)
            {
                e.NewElement.Focused += this.Element_OnFocused;
            }
        }

        //---------------------------------------------------------------------
        private void Element_OnFocused(object sender, FocusEventArgs e)
        {
            // Control is the native Android edit view; selecting its whole text means the next
            // keystroke replaces the existing content.
            this.Control.SelectAll();
        }
    }
}
