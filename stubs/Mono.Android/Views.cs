// Stand-in for Mono.Android (Xamarin.Android, not available here): views, text measuring by a plain estimate, Java calendar.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int MeasuredWidth { get; protected set; }
        public int MeasuredHeight { get; protected set; }

        public event EventHandler<ViewDetachedFromWindowEventArgs> ViewDetachedFromWindow;

        public virtual void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public void DispatchDetachedFromWindow()
        {
            ViewDetachedFromWindow?.Invoke(this, new ViewDetachedFromWindowEventArgs(this));
        }

        public class ViewDetachedFromWindowEventArgs : EventArgs
        {
            public ViewDetachedFromWindowEventArgs(View detachedView)
            {
                DetachedView = detachedView;
            }

            public View DetachedView { get; }
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ~0x3FFFFFFF);
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}

namespace Android.Widget
{
    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class TextView : Android.Views.View
    {
        public enum BufferType { Normal, Spannable, Editable }

        public TextView(Context context) : base(context)
        {
        }

        public Typeface Typeface { get; set; }
        public string Text { get; set; } = string.Empty;
        public float TextSize { get; private set; } = 14;

        public void SetText(string text, BufferType type) => Text = text ?? string.Empty;

        /// <summary>
        /// The unit is ignored and the number is kept as given, unlike Android, which converts sp,
        /// dip and the other units into pixels.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;

        /// <summary>
        /// This estimates instead of measuring glyphs: each character counts as half the text size
        /// in width and each line as 1.2 times it in height. At size 14 with an AtMost width of
        /// 100, 14 characters fit a line (100 / 7), so 30 characters measure 98 px wide and 3
        /// lines, 51 px high.
        /// </summary>
        public override void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var mode = MeasureSpec.GetMode(widthMeasureSpec);
            int size = MeasureSpec.GetSize(widthMeasureSpec);
            double charWidth = TextSize * 0.5;
            int perLine = mode == Android.Views.MeasureSpecMode.Unspecified ? int.MaxValue : Math.Max(1, (int)(size / charWidth));
            int lines = 0, longest = 0;
            foreach (var line in Text.Split('\n'))
            {
                lines += Math.Max(1, (int)Math.Ceiling(line.Length / (double)perLine));
                longest = Math.Max(longest, Math.Min(line.Length, perLine));
            }

            MeasuredWidth = mode == Android.Views.MeasureSpecMode.Exactly ? size : (int)Math.Ceiling(longest * charWidth);
            MeasuredHeight = (int)Math.Ceiling(lines * TextSize * 1.2);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public int SelectionStart { get; set; }
        public int SelectionEnd { get; set; }

        public void SelectAll()
        {
            SelectionStart = 0;
            SelectionEnd = Text.Length;
        }
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal, Bold, Italic, BoldItalic }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface Default { get; } = new Typeface();

        public string FamilyName { get; private set; }
        public TypefaceStyle Style { get; private set; }

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface { FamilyName = familyName, Style = style };
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px, Dip, Sp, Pt, In, Mm }
}

namespace Java.Util
{
    public class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default => new TimeZone { Info = TimeZoneInfo.Local };

        public TimeZoneInfo Info { get; private set; }
    }

    public class Calendar : Java.Lang.Object
    {
        private TimeZone _zone;
        private DateTime _time;

        public static Calendar GetInstance(TimeZone zone) => new Calendar { _zone = zone, _time = TimeZoneInfo.ConvertTime(DateTime.UtcNow, zone.Info) };

        public long TimeInMillis => new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(_time, DateTimeKind.Unspecified), _zone.Info)).ToUnixTimeMilliseconds();

        public void Set(int year, int month, int date, int hourOfDay, int minute)
        {
            // Out-of-range fields throw here, unlike the lenient Java Calendar, which rolls a day
            // of 32 over into the next month.
            _time = new DateTime(year, month + 1, date, hourOfDay, minute, _time.Second).AddMilliseconds(_time.Millisecond);
        }
    }
}
