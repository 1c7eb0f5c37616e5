/*
 * Android implementations of small platform services: opening the calendar with a prefilled event,
 * sending the user to the app's store page, and measuring the size of rendered text. The first two
 * launch intents from the current activity supplied by Plugin.CurrentActivity. Text measurement
 * builds a throwaway TextView each call and caches only the last typeface created by name.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Common.Utils;
using Java.Util;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.Utils
{
    public class PlatformSpecificUtils : IPlatformSpecificUtils
    {
        /// <summary>
        /// Cache of the most recent named typeface; only one is kept, so alternating between two
        /// font names creates a new typeface on every switch.
        /// </summary>
        private Typeface _textTypeface;
        private string _textTypefaceName;

        //---------------------------------------------------------------------
        public bool AddCalendarAppointment(string title, string description, DateTime startTime, DateTime stopTime)
        {
            try
            {
                var beginTime = Calendar.GetInstance(Java.Util.TimeZone.Default);
                // Java Calendar months are zero-based, hence Month - 1: March (3) is set as 2.
                // Seconds are not set, so they and the milliseconds keep the values from the
                // moment GetInstance ran.
                beginTime.Set(startTime.Year, startTime.Month - 1, startTime.Day, startTime.Hour, startTime.Minute);
                var endTime = Calendar.GetInstance(Java.Util.TimeZone.Default);
                endTime.Set(stopTime.Year, stopTime.Month - 1, stopTime.Day, stopTime.Hour, stopTime.Minute);
                // The edit action with the calendar event item type opens an event editor with the
                // title, description and both times, in milliseconds, filled in.
                var intent = new Intent(Intent.ActionEdit);
                intent.SetType("vnd.android.cursor.item/event");
                intent.PutExtra("title", title);
                intent.PutExtra("description", description);
                intent.PutExtra("beginTime", beginTime.TimeInMillis);
                intent.PutExtra("endTime", endTime.TimeInMillis);
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
                // True only means the activity was started; any exception while building or
                // starting the intent returns false.
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        //---------------------------------------------------------------------
        public void OpenRateAppStorePage()
        {
            try
            {
                // try to open the google play app
                var uri = Android.Net.Uri.Parse("market://details?id=" + CrossCurrentActivity.Current.Activity.PackageName);
                var intent = new Intent(Intent.ActionView, uri);
                intent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.MultipleTask | ActivityFlags.NewTask | ActivityFlags.NewDocument);
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
            catch (Exception)
            {
                // if the google play app is not installed, we must open the google play web page
                var uri = Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + CrossCurrentActivity.Current.Activity.PackageName);
                var intent = new Intent(Intent.ActionView, uri);
                intent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.MultipleTask | ActivityFlags.NewTask | ActivityFlags.NewDocument);
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
        }

        //---------------------------------------------------------------------
        public Size MeasureTextSize(string text, double width, double fontSize, string fontName = null)
        {
            var textView = new TextView(CrossCurrentActivity.Current.Activity);
            textView.Typeface = this.GetTypeface(fontName);
            textView.SetText(text, TextView.BufferType.Normal);
            textView.SetTextSize(Android.Util.ComplexUnitType.Px, (float)fontSize);
            // Width is an upper bound (AtMost) and height is unbounded, so long text wraps and the
            // measured height grows to fit it.
            int widthSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec((int)width, MeasureSpecMode.AtMost);
            int heightSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

            textView.Measure(widthSpec, heightSpec);

            // The size is in pixels, matching fontSize, which is applied in Px units rather than
            // scaled units.
            return new Xamarin.Forms.Size(textView.MeasuredWidth, textView.MeasuredHeight);
        }

        //--------------------------------------------------------------------- 
        private Typeface GetTypeface(string fontName)
        {
            // A null name returns the default typeface and leaves the cache untouched.
            if (fontName == null)
            {
                return Typeface.Default;
            }

            if (this._textTypeface == null || this._textTypefaceName != fontName)
            {
                this._textTypeface = Typeface.Create(fontName, TypefaceStyle.Normal);
                this._textTypefaceName = fontName;
            }

            return this._textTypeface;
        }
    }
}
