// Stand-in for Xamarin.Forms (not available here): value types, enums and easings.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    #region Value types

    public readonly record struct Color(double R, double G, double B, double A)
    {
        public Color(double r, double g, double b) : this(r, g, b, 1) { }

        public bool IsDefault => this == Default;

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length <= 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            return hex.Length == 8
                ? FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24))
                : FromRgb((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
        }

        public static Color Parse(string text)
        {
            if (text.StartsWith("#"))
            {
                return FromHex(text);
            }
            FieldInfo field = typeof(Color).GetField(text.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return field != null ? (Color)field.GetValue(null) : throw new FormatException("Unknown color " + text);
        }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color Red = new Color(1, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = new Color(0, 0, 1);
    }

    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public record struct Point(double X, double Y);

    public record struct Size(double Width, double Height);

    public record struct Rectangle(double X, double Y, double Width, double Height);

    public enum LayoutAlignment { Start, Center, End, Fill }

    public record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    /// <summary>
    /// Negative or NaN values are stored as given in this stub, whereas Xamarin.Forms throws
    /// ArgumentException for them.
    /// </summary>
    public record struct GridLength(double Value, GridUnitType GridUnitType)
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }

        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    #endregion


    #region Enums

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public enum TextAlignment { Start, Center, End }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }

    public enum StackOrientation { Vertical, Horizontal }

    public enum ScrollBarVisibility { Default, Always, Never }

    public enum Aspect { AspectFit, AspectFill, Fill }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = ~0
    }

    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    #endregion


    #region Easing

    public class Easing
    {
        readonly Func<double, double> _easingFunc;

        /// <summary>
        /// A null function is accepted here and fails only when Ease is called; Xamarin.Forms
        /// throws ArgumentNullException in the constructor.
        /// </summary>
        public Easing(Func<double, double> easingFunc)
        {
            _easingFunc = easingFunc;
        }

        public double Ease(double v) => _easingFunc(v);

        public static implicit operator Easing(Func<double, double> func) => new Easing(func);

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinIn = new Easing(x => 1 - Math.Cos(x * Math.PI / 2));
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI / 2));
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5 ? 4 * x * x * x : Math.Pow(2 * x - 2, 3) / 2 + 1);
    }

    #endregion
}
