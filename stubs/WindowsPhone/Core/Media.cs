// Stand-in for the phone platform's media types (System.Windows.Media, .Imaging): brushes, colours, transforms and
// image sources as plain values. Nothing is drawn.
using System;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Media
{
    public partial struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }

        /// <summary>Parses a XAML colour: #AARRGGBB, #RRGGBB or a name from Colors.</summary>
        internal static Color Parse(string text)
        {
            if (text.StartsWith("#"))
            {
                uint v = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
                if (text.Length == 7) v |= 0xFF000000;
                return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null) throw new FormatException("Unknown colour " + text);
            return (Color)named.GetValue(null);
        }
    }

    public static partial class Colors
    {
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
    }

    public partial class Brush : DependencyObject
    {
    }

    public partial class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public partial class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public partial class ImageSource : DependencyObject
    {
    }

    /// <summary>
    /// Only None is defined; the platform's Stretch also has Fill, Uniform and UniformToFill.
    /// </summary>
    public enum Stretch { None }

    public partial class Transform : GeneralTransform
    {
    }

    public partial class GeneralTransform : DependencyObject
    {
        /// <summary>
        /// Returns the point unchanged for every transform, unlike the platform, where each
        /// transform applies its own mapping.
        /// </summary>
        public Point Transform(Point point) { return point; }
    }

    public partial class CompositeTransform : Transform
    {
    }

    public partial class Projection : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public partial class BitmapSource : ImageSource
    {
    }

    public partial class BitmapImage : BitmapSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public partial class Timeline : DependencyObject
    {
    }
}
