// 替身（stand-in）：XAML 特性文本到属性类型的转换（XAML 加载器用）。
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace System.Windows
{
    internal static class XamlValueConverter
    {
        private static readonly CultureInfo _invariant = CultureInfo.InvariantCulture;

        /// <summary>把特性文本转换为 type；Type 类型的值用 resolveType 按元素的命名空间解析。</summary>
        public static object FromText(string text, Type type, Func<string, Type> resolveType)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            string t = text.Trim();
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type == typeof(double))
            {
                return t == "Auto" ? double.NaN : double.Parse(t, _invariant);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(t);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, t, true);
            }
            if (type == typeof(Thickness))
            {
                double[] p = Numbers(t, 1, 2, 4);
                return p.Length == 1 ? new Thickness(p[0]) : p.Length == 2 ? new Thickness(p[0], p[1], p[0], p[1]) : new Thickness(p[0], p[1], p[2], p[3]);
            }
            if (type == typeof(CornerRadius))
            {
                double[] p = Numbers(t, 1, 4);
                return p.Length == 1 ? new CornerRadius(p[0]) : new CornerRadius(p[0], p[1], p[2], p[3]);
            }
            if (type == typeof(GridLength))
            {
                if (string.Equals(t, "Auto", StringComparison.OrdinalIgnoreCase))
                {
                    return GridLength.Auto;
                }
                if (t.EndsWith("*", StringComparison.Ordinal))
                {
                    return new GridLength(t.Length == 1 ? 1 : double.Parse(t.Substring(0, t.Length - 1), _invariant), GridUnitType.Star);
                }
                return new GridLength(double.Parse(t, _invariant), GridUnitType.Pixel);
            }
            if (type == typeof(Color))
            {
                return ParseColor(t);
            }
            if (type.IsAssignableFrom(typeof(SolidColorBrush)))
            {
                return new SolidColorBrush(ParseColor(t));
            }
            if (type == typeof(Duration))
            {
                return t == "Automatic" ? Duration.Automatic : t == "Forever" ? Duration.Forever : new Duration(ParseTime(t));
            }
            if (type == typeof(TimeSpan))
            {
                return ParseTime(t);
            }
            if (type == typeof(KeyTime))
            {
                return KeyTime.FromTimeSpan(ParseTime(t));
            }
            if (type == typeof(PropertyPath))
            {
                return new PropertyPath(t);
            }
            if (type.IsAssignableFrom(typeof(BitmapImage)))
            {
                return new BitmapImage(new Uri(t, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(Uri))
            {
                return new Uri(t, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(Point))
            {
                double[] p = Numbers(t, 2);
                return new Point(p[0], p[1]);
            }
            if (type == typeof(DoubleCollection))
            {
                DoubleCollection c = new DoubleCollection();
                foreach (double d in Numbers(t))
                {
                    c.Add(d);
                }
                return c;
            }
            if (type == typeof(Cursor))
            {
                return Named(typeof(Cursors), t);
            }
            if (type == typeof(FontWeight))
            {
                return Named(typeof(FontWeights), t);
            }
            if (type == typeof(FontFamily))
            {
                return new FontFamily(t);
            }
            if (type == typeof(Type))
            {
                return resolveType(t);
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(t, type, _invariant);
            }
            throw new FormatException("没有从文本到 " + type.FullName + " 的转换");
        }

        /// <summary>以逗号或空白分隔的数；counts 非空时个数须是其中之一。</summary>
        private static double[] Numbers(string text, params int[] counts)
        {
            double[] result = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, _invariant)).ToArray();
            if (counts.Length > 0 && Array.IndexOf(counts, result.Length) < 0)
            {
                throw new FormatException("数的个数应为 " + string.Join("/", counts));
            }
            return result;
        }

        /// <summary>TimeSpan 的文本形式，如 "0:0:0.2"、"0"。</summary>
        private static TimeSpan ParseTime(string text)
        {
            return TimeSpan.Parse(text, _invariant);
        }

        /// <summary>#AARRGGBB、#RRGGBB、#ARGB、#RGB 或 Colors 中的颜色名。</summary>
        internal static Color ParseColor(string text)
        {
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = text.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    hex = string.Concat(hex.Select(c => new string(c, 2)));
                }
                if (hex.Length == 6)
                {
                    hex = "FF" + hex;
                }
                if (hex.Length != 8)
                {
                    throw new FormatException("颜色应为 #AARRGGBB 或 #RRGGBB");
                }
                uint v = uint.Parse(hex, NumberStyles.HexNumber, _invariant);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            // Only names found as public static members of Colors convert here. Silverlight's XAML
            // parser also accepts named colors, such as CornflowerBlue, that its own small Colors
            // class does not define.
            return (Color)Named(typeof(Colors), text);
        }

        /// <summary>holder 上与 name 同名（不分大小写）的静态属性或字段的值，如 Colors.White、Cursors.Hand、FontWeights.Bold。</summary>
        private static object Named(Type holder, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            PropertyInfo p = holder.GetProperty(name, flags);
            FieldInfo f = p == null ? holder.GetField(name, flags) : null;
            if (p == null && f == null)
            {
                throw new FormatException(holder.Name + " 中没有 " + name);
            }
            return p != null ? p.GetValue(null) : f.GetValue(null);
        }
    }
}
