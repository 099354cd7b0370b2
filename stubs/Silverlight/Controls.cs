// 替身（stand-in）：System.Windows.Controls 的控件基类、内容控件与常用控件（文字、文本框、图像、滚动、子窗口）。
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public enum ScrollBarVisibility
    {
        Disabled,
        Auto,
        Hidden,
        Visible
    }

    #region Control
    public class Control : FrameworkElement
    {
        private bool _isEnabled = true;
        private Thickness _padding;
        private Thickness _borderThickness;
        private double _fontSize = 11;

        public Control()
        {
            IsTabStop = true;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Setting IsEnabled raises no IsEnabledChanged event and changes no visuals here,
            // unlike Silverlight. Descendants see the change only by walking the ancestor chain in
            // IsEnabledInTree.
            set { _isEnabled = value; }
        }

        public bool IsTabStop { get; set; }
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Brush BorderBrush { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }

        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; LayoutManager.Invalidate(); }
        }

        public Thickness Padding
        {
            get { return _padding; }
            set { _padding = value; LayoutManager.Invalidate(); }
        }

        public Thickness BorderThickness
        {
            get { return _borderThickness; }
            set { _borderThickness = value; LayoutManager.Invalidate(); }
        }

        /// <summary>本控件及其所有祖先控件都可用。</summary>
        internal bool IsEnabledInTree
        {
            get
            {
                for (UIElement e = this; e != null; e = e._parent)
                {
                    Control c = e as Control;
                    if (c != null && !c._isEnabled)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>可获得焦点：IsTabStop、可用、可见且在活动树中。</summary>
        public bool Focus()
        {
            if (!IsTabStop || !IsEnabledInTree || !_isLive || !IsVisibleInTree)
            {
                return false;
            }
            FocusManager.SetFocus(this);
            return true;
        }

        #region On… 重写点
        internal override void OnClassInput(InputEvent kind, RoutedEventArgs e)
        {
            switch (kind)
            {
                case InputEvent.KeyDown: OnKeyDown((KeyEventArgs)e); break;
                case InputEvent.KeyUp: OnKeyUp((KeyEventArgs)e); break;
                case InputEvent.GotFocus: OnGotFocus(e); break;
                case InputEvent.LostFocus: OnLostFocus(e); break;
                case InputEvent.MouseEnter: OnMouseEnter((MouseEventArgs)e); break;
                case InputEvent.MouseLeave: OnMouseLeave((MouseEventArgs)e); break;
                case InputEvent.MouseMove: OnMouseMove((MouseEventArgs)e); break;
                case InputEvent.MouseLeftButtonDown: OnMouseLeftButtonDown((MouseButtonEventArgs)e); break;
                case InputEvent.MouseLeftButtonUp: OnMouseLeftButtonUp((MouseButtonEventArgs)e); break;
                case InputEvent.MouseWheel: OnMouseWheel((MouseWheelEventArgs)e); break;
            }
        }

        protected internal virtual void OnKeyDown(KeyEventArgs e) { }
        protected internal virtual void OnKeyUp(KeyEventArgs e) { }
        protected internal virtual void OnGotFocus(RoutedEventArgs e) { }
        protected internal virtual void OnLostFocus(RoutedEventArgs e) { }
        protected internal virtual void OnMouseEnter(MouseEventArgs e) { }
        protected internal virtual void OnMouseLeave(MouseEventArgs e) { }
        protected internal virtual void OnMouseMove(MouseEventArgs e) { }
        protected internal virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected internal virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected internal virtual void OnMouseWheel(MouseWheelEventArgs e) { }
        #endregion

        #region 布局
        /// <summary>边框与内边距合计。</summary>
        internal Thickness Chrome
        {
            get
            {
                return new Thickness(_padding.Left + _borderThickness.Left, _padding.Top + _borderThickness.Top,
                    _padding.Right + _borderThickness.Right, _padding.Bottom + _borderThickness.Bottom);
            }
        }

        internal Size MeasureSingle(object content, Size available)
        {
            Thickness c = Chrome;
            Size inner = new Size(Math.Max(0, available.Width - c.Left - c.Right), Math.Max(0, available.Height - c.Top - c.Bottom));
            Size s;
            UIElement child = content as UIElement;
            if (child != null)
            {
                child.Measure(inner);
                s = child._desired;
            }
            else
            {
                s = TextBlock.MeasureText(content == null ? null : content.ToString(), TextWrapping.NoWrap, inner.Width);
            }
            return new Size(s.Width + c.Left + c.Right, s.Height + c.Top + c.Bottom);
        }

        internal void ArrangeSingle(object content, Size size)
        {
            UIElement child = content as UIElement;
            if (child != null)
            {
                Thickness c = Chrome;
                child.Arrange(new Rect(c.Left, c.Top, Math.Max(0, size.Width - c.Left - c.Right), Math.Max(0, size.Height - c.Top - c.Bottom)));
            }
        }
        #endregion
    }
    #endregion

    #region 内容控件
    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                object old = _content;
                if (old == value)
                {
                    return;
                }
                if (old is UIElement)
                {
                    DetachChild((UIElement)old);
                }
                _content = value;
                if (value is UIElement)
                {
                    AttachChild((UIElement)value);
                }
                LayoutManager.Invalidate();
            }
        }

        internal override int VisualChildrenCount
        {
            get { return _content is UIElement ? 1 : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return (UIElement)_content;
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            return MeasureSingle(_content, availableSize);
        }

        internal override void ArrangeOverride(Size finalSize)
        {
            ArrangeSingle(_content, finalSize);
        }
    }

    /// <summary>
    /// 用户控件：Content 是其 XAML 根的唯一子元素；默认不是制表位。
    /// Content 与 Silverlight 一样不对派生类以外公开（这里为 internal），所以派生类里的 Content.X 指向同名命名空间。
    /// </summary>
    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement _content;

        public UserControl()
        {
            IsTabStop = false;
        }

        internal UIElement Content
        {
            get { return _content; }
            set
            {
                if (_content == value)
                {
                    return;
                }
                if (_content != null)
                {
                    DetachChild(_content);
                }
                _content = value;
                AttachChild(value);
                LayoutManager.Invalidate();
            }
        }

        internal override int VisualChildrenCount
        {
            get { return _content != null ? 1 : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return _content;
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            return MeasureSingle(_content, availableSize);
        }

        internal override void ArrangeOverride(Size finalSize)
        {
            ArrangeSingle(_content, finalSize);
        }
    }

    public class ScrollViewer : ContentControl
    {
        private double _verticalOffset;

        public ScrollViewer()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public void ScrollToVerticalOffset(double offset)
        {
            // Only negative offsets are clamped here, while Silverlight also clamps to
            // ScrollableHeight. An offset past the end of the content is kept and shifts the
            // content further up.
            _verticalOffset = Math.Max(0, offset);
            LayoutManager.Invalidate();
        }

        /// <summary>可滚动方向上以无限空间测量内容，自身所需不超过可用空间。</summary>
        internal override Size MeasureOverride(Size availableSize)
        {
            UIElement child = Content as UIElement;
            if (child == null)
            {
                return new Size(0, 0);
            }
            Thickness c = Chrome;
            double w = Math.Max(0, availableSize.Width - c.Left - c.Right);
            double h = Math.Max(0, availableSize.Height - c.Top - c.Bottom);
            child.Measure(new Size(HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled ? w : double.PositiveInfinity,
                VerticalScrollBarVisibility == ScrollBarVisibility.Disabled ? h : double.PositiveInfinity));
            return new Size(Math.Min(child._desired.Width, w) + c.Left + c.Right, Math.Min(child._desired.Height, h) + c.Top + c.Bottom);
        }

        internal override void ArrangeOverride(Size finalSize)
        {
            UIElement child = Content as UIElement;
            if (child == null)
            {
                return;
            }
            Thickness c = Chrome;
            double w = Math.Max(0, finalSize.Width - c.Left - c.Right);
            double h = Math.Max(0, finalSize.Height - c.Top - c.Bottom);
            if (HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled) w = Math.Max(w, child._desired.Width);
            if (VerticalScrollBarVisibility != ScrollBarVisibility.Disabled) h = Math.Max(h, child._desired.Height);
            child.Arrange(new Rect(c.Left, c.Top - _verticalOffset, w, h));
        }
    }

    /// <summary>工具包的 ScrollViewer 扩展方法。</summary>
    public static class ScrollViewerExtensions
    {
        public static void ScrollToTop(this ScrollViewer viewer)
        {
            viewer.ScrollToVerticalOffset(0);
        }
    }

    public class ToolTip : ContentControl
    {
    }

    /// <summary>工具提示附加属性（只存取，不显示）。</summary>
    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = new DependencyProperty("ToolTip", typeof(object), typeof(ToolTipService), null);

        public static object GetToolTip(DependencyObject element)
        {
            return element.GetValue(ToolTipProperty);
        }

        public static void SetToolTip(DependencyObject element, object value)
        {
            element.SetValue(ToolTipProperty, value);
        }
    }
    #endregion

    #region 文字
    public sealed class TextBlock : FrameworkElement
    {
        private string _text = "";
        private TextWrapping _textWrapping = TextWrapping.NoWrap;
        private double _fontSize = 11;

        public string Text
        {
            get { return _text; }
            set { _text = value ?? ""; LayoutManager.Invalidate(); }
        }

        public TextWrapping TextWrapping
        {
            get { return _textWrapping; }
            set { _textWrapping = value; LayoutManager.Invalidate(); }
        }

        public double FontSize
        {
            get { return _fontSize; }
            // FontSize only triggers relayout here, because MeasureText ignores it and
            // TextTrimming and uses a fixed 7 by 16 per character. Silverlight measures text with
            // real font metrics.
            set { _fontSize = value; LayoutManager.Invalidate(); }
        }

        public TextTrimming TextTrimming { get; set; }
        public Brush Foreground { get; set; }

        /// <summary>简单的文字尺寸：每字 7 宽、每行 16 高；换行时按可用宽度折行。</summary>
        internal static Size MeasureText(string text, TextWrapping wrapping, double availableWidth)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new Size(0, 0);
            }
            double w = text.Length * 7;
            if (wrapping == TextWrapping.Wrap && !double.IsInfinity(availableWidth) && availableWidth > 0 && w > availableWidth)
            {
                return new Size(availableWidth, 16 * Math.Ceiling(w / availableWidth));
            }
            return new Size(w, 16);
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            return MeasureText(_text, _textWrapping, availableSize.Width);
        }
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// This TextBox has no key handling, so typing never edits Text; unlike Silverlight's TextBox,
    /// text changes only through the Text setter.
    /// </summary>
    public class TextBox : Control
    {
        private string _text = "";

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return _text; }
            set
            {
                value = value ?? "";
                if (_text == value)
                {
                    return;
                }
                _text = value;
                LayoutManager.Invalidate();
                if (TextChanged != null)
                {
                    TextChangedEventArgs e = new TextChangedEventArgs();
                    e.OriginalSource = this;
                    TextChanged(this, e);
                }
            }
        }

        /// <summary>点击文本框即获得焦点。</summary>
        protected internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Focus();
            e.Handled = true;
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            Thickness c = Chrome;
            Size s = TextBlock.MeasureText(_text, TextWrapping.NoWrap, availableSize.Width);
            // The size is computed here rather than coming from a template as in Silverlight: 22
            // high and at least 28 wide, plus chrome. For example, empty text with no border or
            // padding gives 28 by 22.
            return new Size(Math.Max(s.Width, 20) + 8 + c.Left + c.Right, 22 + c.Top + c.Bottom);
        }
    }
    #endregion

    #region 图像
    public sealed class Image : FrameworkElement
    {
        /// <summary>
        /// Setting Source loads nothing here, and there are no ImageOpened or ImageFailed events as
        /// on Silverlight's Image.
        /// </summary>
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }
    #endregion
}
