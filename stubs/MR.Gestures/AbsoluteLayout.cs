// Stand-in for MR.Gestures (not available here): an AbsoluteLayout whose long press the host raises, as the platform would.
using System;

namespace MR.Gestures
{
    public class LongPressEventArgs : EventArgs
    {
    }

    public class AbsoluteLayout : Xamarin.Forms.AbsoluteLayout
    {
        public event EventHandler<LongPressEventArgs> LongPressing;

        public void RaiseLongPressing()
        {
            LongPressing?.Invoke(this, new LongPressEventArgs());
        }
    }
}
