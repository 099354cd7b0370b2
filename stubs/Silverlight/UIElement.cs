// 替身（stand-in）：UIElement 与 FrameworkElement（元素树、路由输入事件、Loaded、名称范围、布局数据）。
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>替身内部的输入事件种类，用于路由。</summary>
    internal enum InputEvent
    {
        KeyDown,
        KeyUp,
        GotFocus,
        LostFocus,
        MouseEnter,
        MouseLeave,
        MouseMove,
        MouseLeftButtonDown,
        MouseLeftButtonUp,
        MouseWheel
    }

    public abstract class UIElement : DependencyObject
    {
        #region 树
        internal UIElement _parent;
        internal bool _isLive;
        internal bool _loaded;

        internal virtual int VisualChildrenCount
        {
            get { return 0; }
        }

        internal virtual UIElement GetVisualChild(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        /// <summary>把 child 挂到本元素下；若本元素在活动树中，child 的子树随之进入（排队 Loaded、重新布局）。</summary>
        internal void AttachChild(UIElement child)
        {
            if (child == null)
            {
                return;
            }
            if (child._parent != null && child._parent != this)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            child._parent = this;
            if (_isLive)
            {
                child.SetLive(true);
            }
            LayoutManager.Invalidate();
        }

        internal void DetachChild(UIElement child)
        {
            if (child == null || child._parent != this)
            {
                return;
            }
            child._parent = null;
            if (child._isLive)
            {
                child.SetLive(false);
            }
            LayoutManager.Invalidate();
        }

        /// <summary>进入或离开活动树：子树中每个 FrameworkElement 排队一次 Loaded 或 Unloaded（先父后子）。</summary>
        internal void SetLive(bool live)
        {
            List<UIElement> all = new List<UIElement>();
            Collect(this, all);
            foreach (UIElement e in all)
            {
                e._isLive = live;
            }
            if (!live && FocusManager.Focused != null && all.Contains(FocusManager.Focused))
            {
                FocusManager.Focused = null;
            }
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                foreach (UIElement e in all)
                {
                    FrameworkElement fe = e as FrameworkElement;
                    if (fe == null || fe._isLive != live || fe._loaded == live)
                    {
                        continue;
                    }
                    fe._loaded = live;
                    if (live)
                    {
                        fe.RaiseLoaded();
                    }
                    else
                    {
                        fe.RaiseUnloaded();
                    }
                }
            });
            LayoutManager.Invalidate();
        }

        internal static void Collect(UIElement e, List<UIElement> list)
        {
            list.Add(e);
            int n = e.VisualChildrenCount;
            for (int i = 0; i < n; i++)
            {
                UIElement c = e.GetVisualChild(i);
                if (c != null)
                {
                    Collect(c, list);
                }
            }
        }

        /// <summary>本元素及全部祖先可见。</summary>
        internal bool IsVisibleInTree
        {
            get
            {
                for (UIElement e = this; e != null; e = e._parent)
                {
                    if (e._visibility == Visibility.Collapsed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion

        #region 属性
        internal Visibility _visibility = Visibility.Visible;
        private double _opacity = 1;
        private bool _isHitTestVisible = true;

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    LayoutManager.Invalidate();
                }
            }
        }

        public double Opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }

        public bool IsHitTestVisible
        {
            get { return _isHitTestVisible; }
            set { _isHitTestVisible = value; }
        }

        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }

        internal override void OnAttachedValueChanged(DependencyProperty dp)
        {
            LayoutManager.Invalidate();
        }
        #endregion

        #region 布局数据
        internal Size _desired;
        internal double _actualWidth;
        internal double _actualHeight;
        internal double _offsetX;
        internal double _offsetY;
        internal double _reportedWidth;
        internal double _reportedHeight;

        /// <summary>本元素左上角在根（RootVisual 或浮层）坐标系中的位置。</summary>
        internal Point AbsolutePosition
        {
            get
            {
                double x = 0, y = 0;
                for (UIElement e = this; e != null; e = e._parent)
                {
                    x += e._offsetX;
                    y += e._offsetY;
                }
                return new Point(x, y);
            }
        }

        public void UpdateLayout()
        {
            LayoutManager.UpdateLayout();
        }

        internal virtual void Measure(Size availableSize)
        {
            _desired = new Size(0, 0);
        }

        internal virtual void Arrange(Rect finalRect)
        {
            _offsetX = finalRect.X;
            _offsetY = finalRect.Y;
            _actualWidth = _visibility == Visibility.Collapsed ? 0 : finalRect.Width;
            _actualHeight = _visibility == Visibility.Collapsed ? 0 : finalRect.Height;
        }
        #endregion

        #region 鼠标捕获
        public bool CaptureMouse()
        {
            // Capture is always granted and taken from whichever element held it, unlike
            // Silverlight, which returns false when capture cannot be taken, such as while another
            // element holds it.
            InputManager.Captured = this;
            return true;
        }

        public void ReleaseMouseCapture()
        {
            if (InputManager.Captured == this)
            {
                InputManager.Captured = null;
            }
        }
        #endregion

        #region 路由输入事件
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseEventHandler MouseMove;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseWheelEventHandler MouseWheel;

        /// <summary>控件的 On… 重写（类处理程序）在实例事件之前调用。</summary>
        internal virtual void OnClassInput(InputEvent kind, RoutedEventArgs e)
        {
        }

        internal void InvokeInput(InputEvent kind, RoutedEventArgs e)
        {
            OnClassInput(kind, e);
            if (e._handled)
            {
                return;
            }
            switch (kind)
            {
                case InputEvent.KeyDown: if (KeyDown != null) KeyDown(this, (KeyEventArgs)e); break;
                case InputEvent.KeyUp: if (KeyUp != null) KeyUp(this, (KeyEventArgs)e); break;
                case InputEvent.GotFocus: if (GotFocus != null) GotFocus(this, e); break;
                case InputEvent.LostFocus: if (LostFocus != null) LostFocus(this, e); break;
                case InputEvent.MouseEnter: if (MouseEnter != null) MouseEnter(this, (MouseEventArgs)e); break;
                case InputEvent.MouseLeave: if (MouseLeave != null) MouseLeave(this, (MouseEventArgs)e); break;
                case InputEvent.MouseMove: if (MouseMove != null) MouseMove(this, (MouseEventArgs)e); break;
                case InputEvent.MouseLeftButtonDown: if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, (MouseButtonEventArgs)e); break;
                case InputEvent.MouseLeftButtonUp: if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, (MouseButtonEventArgs)e); break;
                case InputEvent.MouseWheel: if (MouseWheel != null) MouseWheel(this, (MouseWheelEventArgs)e); break;
            }
        }

        /// <summary>从 source 起（冒泡时逐级向上）调用类处理程序与事件，直到 Handled。</summary>
        internal static void Route(UIElement source, InputEvent kind, RoutedEventArgs e, bool bubble)
        {
            e.OriginalSource = source;
            for (UIElement el = source; el != null; el = bubble ? el._parent : null)
            {
                el.InvokeInput(kind, e);
                if (e._handled)
                {
                    break;
                }
            }
        }
        #endregion
    }

    public abstract class FrameworkElement : UIElement
    {
        #region 名称范围
        /// <summary>XAML 根元素的名称表（非根为 null）。</summary>
        internal Dictionary<string, object> NameScopeTable;

        internal void RegisterName(string name, object value)
        {
            if (NameScopeTable == null)
            {
                NameScopeTable = new Dictionary<string, object>();
            }
            NameScopeTable[name] = value;
        }

        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e._parent)
            {
                FrameworkElement fe = e as FrameworkElement;
                if (fe != null && fe.NameScopeTable != null)
                {
                    object value;
                    return fe.NameScopeTable.TryGetValue(name, out value) ? value : null;
                }
            }
            return null;
        }
        #endregion

        #region 属性
        private double _width = double.NaN;
        private double _height = double.NaN;
        private double _minWidth;
        private double _minHeight;
        private double _maxWidth = double.PositiveInfinity;
        private double _maxHeight = double.PositiveInfinity;
        private Thickness _margin;
        private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Stretch;
        private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;
        private ResourceDictionary _resources;

        public string Name { get; set; }
        public object Tag { get; set; }
        private Style _style;

        /// <summary>设置样式即应用其 Setter。</summary>
        public Style Style
        {
            get { return _style; }
            set
            {
                // Nothing here undoes the setters of an earlier style when Style is replaced or
                // set to null, unlike Silverlight, where a style's values go away once that style
                // is no longer applied.
                _style = value;
                if (value != null)
                {
                    value.ApplyTo(this);
                }
            }
        }
        public Cursor Cursor { get; set; }

        public DependencyObject Parent
        {
            get { return _parent; }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null)
                {
                    _resources = new ResourceDictionary();
                    _resources.SetOwner(this);
                }
                return _resources;
            }
            set
            {
                _resources = value;
                if (value != null)
                {
                    value.SetOwner(this);
                }
            }
        }

        public double Width
        {
            get { return _width; }
            set { _width = value; LayoutManager.Invalidate(); }
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; LayoutManager.Invalidate(); }
        }

        public double MinWidth
        {
            get { return _minWidth; }
            set { _minWidth = value; LayoutManager.Invalidate(); }
        }

        public double MinHeight
        {
            get { return _minHeight; }
            set { _minHeight = value; LayoutManager.Invalidate(); }
        }

        public double MaxWidth
        {
            get { return _maxWidth; }
            set { _maxWidth = value; LayoutManager.Invalidate(); }
        }

        public double MaxHeight
        {
            get { return _maxHeight; }
            set { _maxHeight = value; LayoutManager.Invalidate(); }
        }

        public Thickness Margin
        {
            get { return _margin; }
            set { _margin = value; LayoutManager.Invalidate(); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            set { _horizontalAlignment = value; LayoutManager.Invalidate(); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return _verticalAlignment; }
            set { _verticalAlignment = value; LayoutManager.Invalidate(); }
        }

        public double ActualWidth
        {
            get { return _actualWidth; }
        }

        public double ActualHeight
        {
            get { return _actualHeight; }
        }
        #endregion

        #region 事件
        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;

        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();
                e.OriginalSource = this;
                Loaded(this, e);
            }
        }

        internal void RaiseUnloaded()
        {
            if (Unloaded != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();
                e.OriginalSource = this;
                Unloaded(this, e);
            }
        }

        internal void RaiseSizeChanged(Size previous, Size current)
        {
            if (SizeChanged != null)
            {
                SizeChangedEventArgs e = new SizeChangedEventArgs(previous, current);
                e.OriginalSource = this;
                SizeChanged(this, e);
            }
        }
        #endregion

        #region 布局
        /// <summary>内容所需大小（不含 Margin 与本元素的显式尺寸）。</summary>
        internal virtual Size MeasureOverride(Size availableSize)
        {
            return new Size(0, 0);
        }

        /// <summary>在本元素坐标内排列子元素。</summary>
        internal virtual void ArrangeOverride(Size finalSize)
        {
        }

        private static double Clamp(double v, double min, double max)
        {
            if (v > max) v = max;
            if (v < min) v = min;
            return v;
        }

        internal override void Measure(Size availableSize)
        {
            if (_visibility == Visibility.Collapsed)
            {
                _desired = new Size(0, 0);
                return;
            }
            Thickness m = _margin;
            double aw = Math.Max(0, availableSize.Width - m.Left - m.Right);
            double ah = Math.Max(0, availableSize.Height - m.Top - m.Bottom);
            aw = double.IsNaN(_width) ? Math.Min(aw, _maxWidth) : Clamp(_width, _minWidth, _maxWidth);
            ah = double.IsNaN(_height) ? Math.Min(ah, _maxHeight) : Clamp(_height, _minHeight, _maxHeight);
            Size c = MeasureOverride(new Size(aw, ah));
            double w = double.IsNaN(_width) ? c.Width : _width;
            double h = double.IsNaN(_height) ? c.Height : _height;
            w = Clamp(w, _minWidth, _maxWidth);
            h = Clamp(h, _minHeight, _maxHeight);
            if (double.IsInfinity(w) || double.IsNaN(w)) w = 0;
            if (double.IsInfinity(h) || double.IsNaN(h)) h = 0;
            _desired = new Size(w + m.Left + m.Right, h + m.Top + m.Bottom);
        }

        internal override void Arrange(Rect slot)
        {
            if (_visibility == Visibility.Collapsed)
            {
                _offsetX = slot.X;
                _offsetY = slot.Y;
                _actualWidth = 0;
                _actualHeight = 0;
                return;
            }
            Thickness m = _margin;
            double aw = Math.Max(0, slot.Width - m.Left - m.Right);
            double ah = Math.Max(0, slot.Height - m.Top - m.Bottom);
            double dw = Math.Max(0, _desired.Width - m.Left - m.Right);
            double dh = Math.Max(0, _desired.Height - m.Top - m.Bottom);
            double w, h;
            if (!double.IsNaN(_width)) w = Clamp(_width, _minWidth, _maxWidth);
            else if (_horizontalAlignment == HorizontalAlignment.Stretch) w = Clamp(aw, _minWidth, _maxWidth);
            else w = Clamp(Math.Min(dw, aw), _minWidth, _maxWidth);
            if (!double.IsNaN(_height)) h = Clamp(_height, _minHeight, _maxHeight);
            else if (_verticalAlignment == VerticalAlignment.Stretch) h = Clamp(ah, _minHeight, _maxHeight);
            else h = Clamp(Math.Min(dh, ah), _minHeight, _maxHeight);
            double ox = 0, oy = 0;
            switch (_horizontalAlignment)
            {
                case HorizontalAlignment.Right: ox = aw - w; break;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch: ox = (aw - w) / 2; break;
            }
            switch (_verticalAlignment)
            {
                case VerticalAlignment.Bottom: oy = ah - h; break;
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch: oy = (ah - h) / 2; break;
            }
            _offsetX = slot.X + m.Left + Math.Max(0, ox);
            _offsetY = slot.Y + m.Top + Math.Max(0, oy);
            _actualWidth = w;
            _actualHeight = h;
            ArrangeOverride(new Size(w, h));
        }
        #endregion
    }
}
