/*
 * Runs simple tween animations on Xamarin.Forms views: scale, opacity, position inside an
 * AbsoluteLayout, or a value the caller applies. Each method reads the start value once. It then
 * lets Animate report progress from 0 to 1, shaped by the easing, and maps that linearly from
 * start to target with CalculateAnimationValue. When the animation finishes, the optional
 * completion delegate gets a null view and the caller's tag. A fresh Guid names each animation, so
 * two animations on the same view don't cancel each other and can both write the property.
 */
using System;
using Xamarin.Forms;

namespace Common.UI.Animation
{
    public class AnimationHelper
    {
        #region Public methods

        public static void Scale(View view, TimeSpan duration, Easing easing, double targetScale, CompleteCallbackDelegate completeCallbackDelegate = null, object tag = null)
        {
            // The start is read once, not per frame, so a second call made mid-animation tweens
            // from the current partial scale while the first keeps running too.
            double startScale = view.Scale;

            // 16 is the frame interval in milliseconds (about 60 frames per second); casting the
            // duration to uint drops fractions of a millisecond.
            view.Animate(Guid.NewGuid().ToString(), animationValue =>
            {
                view.Scale = CalculateAnimationValue(startScale, targetScale, animationValue);
            }, 16, (uint)duration.TotalMilliseconds, easing, (d, b) =>
            {
                // The completion delegate gets null for its view argument, not the animated view;
                // only the tag carries context back to the caller.
                if (completeCallbackDelegate != null)
                {
                    completeCallbackDelegate(null, tag);
                }
            }, null);
        }


        public static void Opacity(View view, TimeSpan duration, Easing easing, double targetOpacity, CompleteCallbackDelegate completeCallbackDelegate = null, object tag = null)
        {
            double startOpacity = view.Opacity;

            view.Animate(Guid.NewGuid().ToString(), animationValue =>
            {
                view.Opacity = CalculateAnimationValue(startOpacity, targetOpacity, animationValue);
            }, 16, (uint)duration.TotalMilliseconds, easing, (d, b) =>
            {
                if (completeCallbackDelegate != null)
                {
                    completeCallbackDelegate(null, tag);
                }
            }, null);
        }


        public static void AbsolutePosition(View view, TimeSpan duration, Easing easing, Point targetPosition, CompleteCallbackDelegate completeCallbackDelegate = null, object tag = null)
        {
            // Only X and Y are tweened; width and height stay as they were at the start, and
            // SetLayoutBounds only moves the view when its parent is an AbsoluteLayout.
            Rectangle startBounds = AbsoluteLayout.GetLayoutBounds(view);

            view.Animate(Guid.NewGuid().ToString(), animationValue =>
            {
                // Example: start X 10, target X 110 and progress 0.25 give X 10 + 100 × 0.25 = 35.
                Rectangle targetBounds = new Rectangle(CalculateAnimationValue(startBounds.X, targetPosition.X, animationValue),
                                                       CalculateAnimationValue(startBounds.Y, targetPosition.Y, animationValue),
                                                       startBounds.Width,
                                                       startBounds.Height);

                AbsoluteLayout.SetLayoutBounds(view, targetBounds);
            }, 16, (uint)duration.TotalMilliseconds, easing, (d, b) =>
            {
                if (completeCallbackDelegate != null)
                {
                    completeCallbackDelegate(null, tag);
                }
            }, null);
        }


        /// <summary>
        /// Animates no view property. The animation is attached to the current main page, and each
        /// frame passes the interpolated value and the tag to manualCallbackDelegate, which must
        /// not be null.
        /// </summary>
        public static void Manual(TimeSpan duration, Easing easing, double from, double to, ManualCallbackDelegate manualCallbackDelegate, CompleteCallbackDelegate completeCallbackDelegate, object uniqueHandle = null, object tag = null)
        {
            Application.Current.MainPage.Animate(Guid.NewGuid().ToString(), animationValue =>
            {
                double calculatedValue = CalculateAnimationValue(from, to, animationValue);
                manualCallbackDelegate(calculatedValue, tag);
            }, 16, (uint)duration.TotalMilliseconds, easing, (d, b) =>
            {
                if (completeCallbackDelegate != null)
                {
                    completeCallbackDelegate(null, tag);
                }
            }, null);
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Linear interpolation: start 1.0, end 1.5 and progress 0.4 give 1.0 + 0.5 × 0.4 = 1.2.
        /// Easings that overshoot give progress outside 0..1 and so values past either end.
        /// </summary>
        static double CalculateAnimationValue(double start, double end, double relativeProgress)
        {
            return start + ((end - start) * relativeProgress);
        }

        #endregion


        #region Public delegates

        /// <summary>
        /// The methods above always pass null for view.
        /// </summary>
        public delegate void CompleteCallbackDelegate(View view, object tag);
        public delegate void ManualCallbackDelegate(double value, object tag);

        #endregion
    }
}
