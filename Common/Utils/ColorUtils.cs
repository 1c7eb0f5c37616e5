/*
 * Paints views with random colors, either one view or a whole visual tree, drawing each channel
 * from one shared Random instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Common.Utils
{
    public static class ColorUtils
    {
        #region Public methods

        public static Color GetRandomColor()
        {
            // Random.Next(255) returns 0 to 254, so no channel ever reaches 255.
            return Color.FromRgb(
                _random.Next(byte.MaxValue),
                _random.Next(byte.MaxValue),
                _random.Next(byte.MaxValue));
        }


        /// <summary>
        /// Walks Layout&lt;View&gt; children depth-first. A view listed in excludeViews keeps its
        /// color, but its children are still visited. A view that is not a Layout&lt;View&gt; ends
        /// the walk, so any content it holds is not colored.
        /// </summary>
        public static void SetRandomBackgroundColorsOnVisualTree(View view, List<View> excludeViews = null)
        {
            if (excludeViews == null || !excludeViews.Contains(view))
            {
                view.BackgroundColor = GetRandomColor();
            }

            if (view is Layout<View>)
            {
                foreach (View childView in ((Layout<View>)view).Children)
                {
                    SetRandomBackgroundColorsOnVisualTree(childView, excludeViews);
                }
            }
        }

        #endregion


        #region Private variables

        static Random _random = new Random();

        #endregion
    }
}
