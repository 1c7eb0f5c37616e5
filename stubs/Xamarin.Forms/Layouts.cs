// Stand-in for Xamarin.Forms (not available here): layouts (children and attached properties only, no measuring).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    #region Layout bases

    public abstract class Layout : View
    {
        public Thickness Padding { get => Get(new Thickness()); set => Set(value); }
        public bool IsClippedToBounds { get => Get(false); set => Set(value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        ElementCollection<T> _children;

        public IList<T> Children => _children ??= CreateChildren();

        internal virtual ElementCollection<T> CreateChildren() => new ElementCollection<T>(this);

        internal override IEnumerable<Element> VisualChildren => Children;
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        View _content;

        public View Content { get => _content; set => SetChild(ref _content, value); }

        internal override IEnumerable<Element> VisualChildren => new Element[] { _content };
    }

    public class Frame : ContentView
    {
        public Frame()
        {
            Padding = new Thickness(20);
        }

        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public float CornerRadius { get => Get(-1f); set => Set(value); }
        public bool HasShadow { get => Get(true); set => Set(value); }
    }

    #endregion


    #region StackLayout, Grid, AbsoluteLayout

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get => Get(StackOrientation.Vertical); set => Set(value); }
        public double Spacing { get => Get(6.0); set => Set(value); }
    }

    public class RowDefinition : BindableObject
    {
        public GridLength Height { get => Get(GridLength.Star); set => Set(value); }
    }

    public class ColumnDefinition : BindableObject
    {
        public GridLength Width { get => Get(GridLength.Star); set => Set(value); }
    }

    public class RowDefinitionCollection : List<RowDefinition>
    {
    }

    public class ColumnDefinitionCollection : List<ColumnDefinition>
    {
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public new GridChildren Children => (GridChildren)base.Children;
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get => Get(6.0); set => Set(value); }
        public double ColumnSpacing { get => Get(6.0); set => Set(value); }

        internal override ElementCollection<View> CreateChildren() => new GridChildren(this);

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        public class GridChildren : ElementCollection<View>
        {
            internal GridChildren(Grid owner) : base(owner)
            {
            }

            /// <summary>
            /// Xamarin.Forms throws ArgumentOutOfRangeException for a negative left or top, but
            /// this stub stores any values.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }

            /// <summary>
            /// Spans are right minus left and bottom minus top, so Add(v, 1, 3, 0, 2) puts v in
            /// column 1 spanning 2 and row 0 spanning 2. Xamarin.Forms throws
            /// ArgumentOutOfRangeException when left or top is negative, or when right or bottom
            /// does not exceed it. Here a span of zero or less is stored as it is.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                SetRow(view, top);
                SetColumnSpan(view, right - left);
                SetRowSpan(view, bottom - top);
                Add(view);
            }
        }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;

        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public new AbsoluteChildren Children => (AbsoluteChildren)base.Children;

        internal override ElementCollection<View> CreateChildren() => new AbsoluteChildren(this);

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        public class AbsoluteChildren : ElementCollection<View>
        {
            internal AbsoluteChildren(AbsoluteLayout owner) : base(owner)
            {
            }

            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                Add(view);
            }

            public void Add(View view, Point position)
            {
                SetLayoutBounds(view, new Rectangle(position.X, position.Y, AutoSize, AutoSize));
                Add(view);
            }
        }
    }

    #endregion


    #region ScrollView

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        View _content;

        public View Content { get => _content; set => SetChild(ref _content, value); }
        public ScrollOrientation Orientation { get => Get(ScrollOrientation.Vertical); set => Set(value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => Get(ScrollBarVisibility.Default); set => Set(value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => Get(ScrollBarVisibility.Default); set => Set(value); }
        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }

        public event EventHandler<ScrolledEventArgs> Scrolled;

        internal override IEnumerable<Element> VisualChildren => new Element[] { _content };

        public void SetScrolledPosition(double x, double y)
        {
            ScrollX = x;
            ScrollY = y;
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
        }

        /// <summary>
        /// The animated flag is ignored. The position changes and Scrolled fires before the already
        /// completed task returns, whereas in Xamarin.Forms the platform performs the scroll and
        /// the task completes afterwards.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            SetScrolledPosition(x, y);
            return Task.CompletedTask;
        }
    }

    #endregion
}
