// 替身（stand-in）：Silverlight 运行时的基础类型（依赖对象、值类型、路由事件参数、资源字典）。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows
{
    #region 依赖属性
    /// <summary>
    /// 依赖属性：这里只用于附加属性（Canvas.Left、Grid.Row、ToolTipService.ToolTip 等）的存取。
    /// </summary>
    public class DependencyProperty
    {
        internal string Name;
        internal Type PropertyType;
        internal Type OwnerType;
        internal object DefaultValue;

        /// <summary>
        /// Properties are built only through this internal constructor. Unlike Silverlight, there
        /// is no Register or RegisterAttached and no metadata callbacks.
        /// </summary>
        internal DependencyProperty(string name, Type propertyType, Type ownerType, object defaultValue)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            DefaultValue = defaultValue;
        }

    }

    public abstract class DependencyObject
    {
        private Dictionary<DependencyProperty, object> _values;

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values != null && _values.TryGetValue(dp, out value))
            {
                return value;
            }
            return dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (_values == null)
            {
                _values = new Dictionary<DependencyProperty, object>();
            }
            // The value is first converted to PropertyType, so the string "2" stored under an int
            // property becomes 2. Silverlight's SetValue throws on a value of the wrong type
            // instead.
            _values[dp] = ValueConverter.ConvertTo(value, dp.PropertyType);
            OnAttachedValueChanged(dp);
        }

        public void ClearValue(DependencyProperty dp)
        {
            if (_values != null && _values.Remove(dp))
            {
                OnAttachedValueChanged(dp);
            }
        }

        internal virtual void OnAttachedValueChanged(DependencyProperty dp)
        {
        }
    }

    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public PropertyPath(object parameter)
        {
            Path = parameter == null ? null : parameter.ToString();
        }

        public string Path { get; private set; }
    }
    #endregion

    #region 值类型
    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString()
        {
            return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture);
        }
    }

    public struct Size
    {
        /// <summary>
        /// Negative sizes are accepted here, whereas Silverlight's Size constructor throws
        /// ArgumentException for a negative width or height.
        /// </summary>
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString()
        {
            return Width.ToString(CultureInfo.InvariantCulture) + "," + Height.ToString(CultureInfo.InvariantCulture);
        }
    }

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is stored as given, whereas Silverlight's Rect constructor
        /// throws for them.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius)
        {
        }

        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft) : this()
        {
            TopLeft = topLeft;
            TopRight = topRight;
            BottomRight = bottomRight;
            BottomLeft = bottomLeft;
        }

        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct GridLength
    {
        private double _value;
        private GridUnitType _type;

        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            _value = type == GridUnitType.Auto ? 1 : value;
            _type = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }

        public double Value { get { return _value; } }
        public GridUnitType GridUnitType { get { return _type; } }
        public bool IsAuto { get { return _type == GridUnitType.Auto; } }
        public bool IsStar { get { return _type == GridUnitType.Star; } }
        public bool IsAbsolute { get { return _type == GridUnitType.Pixel; } }
    }

    /// <summary>
    /// 时长：new Duration() 为 Automatic（HasTimeSpan 为 false）。
    /// </summary>
    public struct Duration
    {
        private TimeSpan _timeSpan;
        private int _kind; // 0 Automatic, 1 TimeSpan, 2 Forever

        public Duration(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
            _kind = 1;
        }

        public static Duration Automatic
        {
            get { return new Duration(); }
        }

        public static Duration Forever
        {
            get { Duration d = new Duration(); d._kind = 2; return d; }
        }

        public bool HasTimeSpan
        {
            get { return _kind == 1; }
        }

        public TimeSpan TimeSpan
        {
            get
            {
                if (_kind != 1)
                {
                    throw new InvalidOperationException("Duration has no TimeSpan");
                }
                return _timeSpan;
            }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }

        public override string ToString()
        {
            return _kind == 1 ? _timeSpan.ToString() : (_kind == 2 ? "Forever" : "Automatic");
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum TextWrapping
    {
        Wrap = 1,
        NoWrap = 2
    }

    public enum TextTrimming
    {
        None,
        WordEllipsis
    }

    public struct FontWeight
    {
        internal int Weight;

        public override string ToString()
        {
            return Weight.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Only Normal and Bold exist here; Silverlight's FontWeights also offers weights such as Thin,
    /// Light, SemiBold and Black.
    /// </summary>
    public static class FontWeights
    {
        private static FontWeight Make(int w)
        {
            FontWeight f = new FontWeight();
            f.Weight = w;
            return f;
        }

        public static FontWeight Normal { get { return Make(400); } }
        public static FontWeight Bold { get { return Make(700); } }
    }

    #endregion

    #region 路由事件参数
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        internal bool _handled;

        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize)
        {
            PreviousSize = previousSize;
            NewSize = newSize;
        }

        public Size PreviousSize { get; private set; }
        public Size NewSize { get; private set; }
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        internal ExceptionRoutedEventArgs(Exception error)
        {
            ErrorException = error;
        }

        public Exception ErrorException { get; private set; }
    }
    #endregion

    #region 样式与资源
    public abstract class SetterBase
    {
    }

    /// <summary>样式中的一项：Property 为目标类型的属性名。</summary>
    public sealed class Setter : SetterBase
    {
        /// <summary>
        /// Property is a name resolved by reflection to a CLR property of the element, whereas
        /// Silverlight's Setter.Property is a DependencyProperty.
        /// </summary>
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : Collection<SetterBase>
    {
    }

    /// <summary>样式：赋给元素时把各 Setter 的值写到元素的同名属性（先 BasedOn）。</summary>
    [ContentProperty("Setters")]
    public class Style
    {
        private readonly SetterBaseCollection _setters = new SetterBaseCollection();

        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }

        public SetterBaseCollection Setters
        {
            get { return _setters; }
        }

        /// <summary>
        /// TargetType is never checked here: every setter whose property is found and writable on
        /// the element is applied. Silverlight throws when the element's type does not match the
        /// TargetType.
        /// </summary>
        internal void ApplyTo(FrameworkElement element)
        {
            if (BasedOn != null)
            {
                BasedOn.ApplyTo(element);
            }
            foreach (SetterBase b in _setters)
            {
                Setter setter = b as Setter;
                PropertyInfo p = setter == null || setter.Property == null ? null : Media.Animation.PropertyAccess.MostDerived(element.GetType(), setter.Property);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(element, ValueConverter.ConvertTo(setter.Value, p.PropertyType));
                }
            }
        }
    }

    /// <summary>
    /// 资源字典：索引器与 Contains 先查自身，再从后往前查 MergedDictionaries；枚举只给自身条目（DictionaryEntry）。
    /// 设置 Source 时由 XAML 加载器填充。
    /// </summary>
    public class ResourceDictionary : Hashtable
    {
        private readonly List<ResourceDictionary> _merged = new List<ResourceDictionary>();
        private Uri _source;

        /// <summary>拥有此字典的元素（其中 Storyboard 的名称范围由它决定）。</summary>
        internal FrameworkElement Owner;

        public IList<ResourceDictionary> MergedDictionaries
        {
            get { return _merged; }
        }

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                if (value != null)
                {
                    XamlLoader.LoadDictionary(this, value);
                }
            }
        }

        public override object this[object key]
        {
            get
            {
                if (base.ContainsKey(key))
                {
                    return base[key];
                }
                for (int m = _merged.Count - 1; m >= 0; m--)
                {
                    if (_merged[m].Contains(key))
                    {
                        return _merged[m][key];
                    }
                }
                return null;
            }
            set { base[key] = value; }
        }

        public override bool Contains(object key)
        {
            return base.ContainsKey(key) || _merged.Exists(m => m.Contains(key));
        }

        public override void Add(object key, object value)
        {
            base.Add(key, value);
            Media.Animation.Storyboard sb = value as Media.Animation.Storyboard;
            if (sb != null && Owner != null)
            {
                sb.Owner = Owner;
            }
        }

        internal void SetOwner(FrameworkElement owner)
        {
            Owner = owner;
            foreach (DictionaryEntry e in this)
            {
                Media.Animation.Storyboard sb = e.Value as Media.Animation.Storyboard;
                if (sb != null)
                {
                    sb.Owner = owner;
                }
            }
        }
    }
    #endregion

    #region 值转换
    /// <summary>
    /// 把动画关键帧、附加属性等给出的值（常为 XAML 字符串）转换到目标属性类型。
    /// </summary>
    internal static class ValueConverter
    {
        public static object ConvertTo(object value, Type type)
        {
            if (type == null || type == typeof(object) || value == null)
            {
                return value;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
            {
                return ConvertTo(value, nullable);
            }
            string text = value as string;
            if (type.IsEnum)
            {
                return text != null ? Enum.Parse(type, text.Trim(), true) : Enum.ToObject(type, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            throw new InvalidCastException("Cannot convert '" + value + "' to " + type.Name);
        }
    }
    #endregion
}
