// 替身（stand-in）：System.Windows.Media（颜色、画刷、变换、字体、图像源、可视树遍历）。
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Media
{
    #region 颜色与画刷
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color c = new Color();
            c.A = a;
            c.R = r;
            c.G = g;
            c.B = b;
            return c;
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public abstract class Brush : DependencyObject
    {
        private double _opacity = 1;

        public double Opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    #endregion

    #region 变换与几何
    public abstract class Transform : DependencyObject
    {
    }

    /// <summary>
    /// Only Angle exists here. Silverlight's RotateTransform also has CenterX and CenterY, so a
    /// rotation in this stub has no center that can be set.
    /// </summary>
    public sealed class RotateTransform : Transform
    {
        public double Angle { get; set; }
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Only the translate offsets exist here. Silverlight's CompositeTransform also has rotation,
    /// scale, skew and center values.
    /// </summary>
    public sealed class CompositeTransform : Transform
    {
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }

    public sealed class DoubleCollection : List<double>
    {
    }
    #endregion

    #region 字体与图像
    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }

        public override string ToString()
        {
            return Source;
        }
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Individualizing,
        AcquiringLicense
    }
    #endregion

    /// <summary>可视树：ContentControl/UserControl/ScrollViewer/ChildWindow 的内容、Border 的子元素、Panel 的子元素。</summary>
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            UIElement e = reference as UIElement;
            return e == null ? 0 : e.VisualChildrenCount;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            UIElement e = reference as UIElement;
            if (e == null || childIndex < 0 || childIndex >= e.VisualChildrenCount)
            {
                throw new ArgumentOutOfRangeException("childIndex");
            }
            return e.GetVisualChild(childIndex);
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            UIElement e = reference as UIElement;
            return e == null ? null : e._parent;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>位图：只记住地址（没有解码）。</summary>
    public class BitmapImage : ImageSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

    }

    public sealed class DownloadProgressEventArgs : RoutedEventArgs
    {
        internal DownloadProgressEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; private set; }
    }
}
