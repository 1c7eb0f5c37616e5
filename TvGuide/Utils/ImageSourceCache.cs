/*
 * Caches image sources built from embedded resources so each name is created once, and formats
 * times as local clock text in culture, 24-hour or 12-hour style.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using Xamarin.Essentials;
using System;

namespace TvGuide.Utils
{
    public static class ImageSourceCache
    {
        public static ImageSource GetImageSource(string image)
        {
            ImageSource imageSource = null;
            // A miss builds and stores the source; later calls with that name get the same
            // instance.
            if (!_cache.TryGetValue(image, out imageSource))
            {
                imageSource = ImageSource.FromResource(image);
                _cache.Add(image, imageSource);
            }

            return imageSource;
        }

        private static Dictionary<string, ImageSource> _cache = new Dictionary<string, ImageSource>();
    }

    public static class TimeUtil
    {
        public enum TimeFormats
        {
            Auto,
            Hour24,
            Hour12,
        }
        
        public static string GetTimeString(DateTime dateTime, TimeFormats timeFormat = TimeFormats.Auto)
        {
            string dateTimeFormat = "t";
            switch (timeFormat)
            {
                case TimeFormats.Hour24:
                    dateTimeFormat = "HH:mm";
                    break;

                case TimeFormats.Hour12:
                    // Escaped letters print a literal AM or PM in any culture, so 13:05 local
                    // gives "1:05 PM".
                    dateTimeFormat = "h:mm " + ((dateTime.ToLocalTime().Hour < 12) ? "\\A\\M" : "\\P\\M"); //hh:mm tt or => h:mm AM;
                    break;
            }
            
            return dateTime.ToLocalTime().ToString(dateTimeFormat);
        }

    }
}
