/*
 * Wraps Device.StartTimer as an object with an event. Start schedules the timer from the main
 * thread. Each tick raises TimerElapsed, and the handler's boolean result decides whether the
 * timer keeps ticking.
 */
using System;
using Xamarin.Forms;

namespace Common.Utils
{
    public class Timer
    {
        #region Public methods

        public void Start(TimeSpan timeSpan, object tag = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Each call to Start begins a separate schedule, and every schedule raises the
                // same event.
                Device.StartTimer(timeSpan, () => TimerCallback(tag));
            });
        }

        #endregion


        #region Private methods

        bool TimerCallback(object tag)
        {
            // With no subscriber the result is false and the timer stops; with several
            // subscribers, only the last handler's return value counts.
            return TimerElapsed?.Invoke(this, tag) ?? false;
        }

        #endregion


        #region Public events

        public delegate bool TimerElapsedHandler(object sender, object tag);
        public event TimerElapsedHandler TimerElapsed;

        #endregion
    }
}
