// 替身（stand-in）：面板与 Border（Panel、Grid、StackPanel、Canvas、WrapPanel）及其简单布局。
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>面板的子元素集合：加入即挂到面板下，移除即摘下。</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            _owner.AttachChild(item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement item = this[index];
            base.RemoveItem(index);
            _owner.DetachChild(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            UIElement old = this[index];
            _owner.DetachChild(old);
            _owner.AttachChild(item);
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            List<UIElement> old = new List<UIElement>(this);
            base.ClearItems();
            foreach (UIElement e in old)
            {
                _owner.DetachChild(e);
            }
        }
    }

    /// <summary>元素变化时让布局失效的集合（行列定义等）。</summary>
    public class LayoutCollection<T> : Collection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            LayoutManager.Invalidate();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            LayoutManager.Invalidate();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            LayoutManager.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            LayoutManager.Invalidate();
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        protected Panel()
        {
            _children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        public Brush Background { get; set; }

        internal override int VisualChildrenCount
        {
            get { return _children.Count; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return _children[index];
        }
    }

    #region Grid
    /// <summary>
    /// RowDefinition here has no MinHeight or MaxHeight, and ColumnDefinition below has no MinWidth
    /// or MaxWidth. Silverlight's definitions have these properties and clamp the row or column to
    /// them.
    /// </summary>
    public sealed class RowDefinition
    {
        private GridLength _height = new GridLength(1, GridUnitType.Star);

        public GridLength Height
        {
            get { return _height; }
            set { _height = value; LayoutManager.Invalidate(); }
        }

        public double ActualHeight { get; internal set; }
    }

    public sealed class ColumnDefinition
    {
        private GridLength _width = new GridLength(1, GridUnitType.Star);

        public GridLength Width
        {
            get { return _width; }
            set { _width = value; LayoutManager.Invalidate(); }
        }

        public double ActualWidth { get; internal set; }
    }

    public sealed class RowDefinitionCollection : LayoutCollection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : LayoutCollection<ColumnDefinition>
    {
    }

    /// <summary>
    /// 网格：像素、Auto 与星号行列，支持跨越。每个子元素只测量一次：先测不含星号的单元格得到 Auto 尺寸，
    /// 再按剩余空间算出星号尺寸测量其余子元素；排列时星号按最终大小重新分配。
    /// </summary>
    public class Grid : Panel
    {
        /// <summary>
        /// Silverlight's Grid also has ShowGridLines, which this stub omits.
        /// </summary>
        public static readonly DependencyProperty RowProperty = new DependencyProperty("Row", typeof(int), typeof(Grid), 0);
        public static readonly DependencyProperty ColumnProperty = new DependencyProperty("Column", typeof(int), typeof(Grid), 0);
        public static readonly DependencyProperty RowSpanProperty = new DependencyProperty("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly DependencyProperty ColumnSpanProperty = new DependencyProperty("ColumnSpan", typeof(int), typeof(Grid), 1);

        private readonly RowDefinitionCollection _rows = new RowDefinitionCollection();
        private readonly ColumnDefinitionCollection _columns = new ColumnDefinitionCollection();
        private double[] _autoWidths = new double[0];
        private double[] _autoHeights = new double[0];

        public RowDefinitionCollection RowDefinitions { get { return _rows; } }
        public ColumnDefinitionCollection ColumnDefinitions { get { return _columns; } }

        public static int GetRow(UIElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(UIElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(UIElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(UIElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(UIElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(UIElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(UIElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        private GridLength[] Lengths(bool columns)
        {
            int n = columns ? _columns.Count : _rows.Count;
            if (n == 0)
            {
                return new GridLength[] { new GridLength(1, GridUnitType.Star) };
            }
            GridLength[] result = new GridLength[n];
            for (int i = 0; i < n; i++)
            {
                result[i] = columns ? _columns[i].Width : _rows[i].Height;
            }
            return result;
        }

        private static void Span(UIElement child, bool columns, int count, out int start, out int span)
        {
            start = columns ? GetColumn(child) : GetRow(child);
            span = columns ? GetColumnSpan(child) : GetRowSpan(child);
            start = Math.Max(0, Math.Min(start, count - 1));
            span = Math.Max(1, Math.Min(span, count - start));
        }

        private static bool HasStar(GridLength[] lengths, int start, int span)
        {
            for (int i = start; i < start + span; i++)
            {
                if (lengths[i].IsStar) return true;
            }
            return false;
        }

        /// <summary>单元格的测量约束：像素为定值，Auto 为无限，星号为当前星号尺寸（无限可用空间时为无限）。</summary>
        private static double Constraint(GridLength[] lengths, double[] sizes, int start, int span, bool starsKnown)
        {
            double total = 0;
            for (int i = start; i < start + span; i++)
            {
                if (lengths[i].IsAbsolute) total += lengths[i].Value;
                else if (lengths[i].IsStar && starsKnown) total += sizes[i];
                else return double.PositiveInfinity;
            }
            return total;
        }

        /// <summary>按子元素所需更新 Auto 尺寸（跨越时把不足部分加到最后一个 Auto 上）。</summary>
        private static void Grow(GridLength[] lengths, double[] autos, int start, int span, double desired)
        {
            if (HasStar(lengths, start, span))
            {
                return;
            }
            double have = 0;
            int lastAuto = -1;
            for (int i = start; i < start + span; i++)
            {
                have += lengths[i].IsAbsolute ? lengths[i].Value : autos[i];
                if (lengths[i].IsAuto) lastAuto = i;
            }
            if (lastAuto >= 0 && desired > have)
            {
                autos[lastAuto] += desired - have;
            }
        }

        /// <summary>星号尺寸：有限空间时按权重分配剩余；否则按内容（各星号所需按权重归一后的最大值）。</summary>
        private static double[] Sizes(GridLength[] lengths, double[] autos, double available, double[] starContent)
        {
            double[] sizes = new double[lengths.Length];
            double used = 0, weights = 0, ratio = 0;
            for (int i = 0; i < lengths.Length; i++)
            {
                if (lengths[i].IsAbsolute) { sizes[i] = lengths[i].Value; used += sizes[i]; }
                else if (lengths[i].IsAuto) { sizes[i] = autos[i]; used += sizes[i]; }
                else
                {
                    weights += lengths[i].Value;
                    if (starContent != null && lengths[i].Value > 0) ratio = Math.Max(ratio, starContent[i] / lengths[i].Value);
                }
            }
            double remaining = double.IsInfinity(available) ? ratio * weights : Math.Max(0, available - used);
            for (int i = 0; i < lengths.Length; i++)
            {
                if (lengths[i].IsStar)
                {
                    sizes[i] = weights > 0 ? remaining * lengths[i].Value / weights : 0;
                }
            }
            return sizes;
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            GridLength[] cl = Lengths(true), rl = Lengths(false);
            double[] autoW = new double[cl.Length], autoH = new double[rl.Length];
            double[] starW = new double[cl.Length], starH = new double[rl.Length];
            List<UIElement> later = new List<UIElement>();
            int cs, cn, rs, rn;

            // 1. 不含星号的单元格
            foreach (UIElement child in Children)
            {
                Span(child, true, cl.Length, out cs, out cn);
                Span(child, false, rl.Length, out rs, out rn);
                if (HasStar(cl, cs, cn) || HasStar(rl, rs, rn))
                {
                    later.Add(child);
                    continue;
                }
                child.Measure(new Size(Constraint(cl, null, cs, cn, false), Constraint(rl, null, rs, rn, false)));
                Grow(cl, autoW, cs, cn, child._desired.Width);
                Grow(rl, autoH, rs, rn, child._desired.Height);
            }

            // 2. 含星号的单元格
            double[] colSizes = Sizes(cl, autoW, availableSize.Width, null);
            double[] rowSizes = Sizes(rl, autoH, availableSize.Height, null);
            foreach (UIElement child in later)
            {
                Span(child, true, cl.Length, out cs, out cn);
                Span(child, false, rl.Length, out rs, out rn);
                child.Measure(new Size(Constraint(cl, colSizes, cs, cn, !double.IsInfinity(availableSize.Width)),
                    Constraint(rl, rowSizes, rs, rn, !double.IsInfinity(availableSize.Height))));
                Grow(cl, autoW, cs, cn, child._desired.Width);
                Grow(rl, autoH, rs, rn, child._desired.Height);
                if (cn == 1 && cl[cs].IsStar) starW[cs] = Math.Max(starW[cs], child._desired.Width);
                if (rn == 1 && rl[rs].IsStar) starH[rs] = Math.Max(starH[rs], child._desired.Height);
            }
            _autoWidths = autoW;
            _autoHeights = autoH;

            double w = 0, h = 0;
            foreach (double d in Sizes(cl, autoW, double.PositiveInfinity, starW)) w += d;
            foreach (double d in Sizes(rl, autoH, double.PositiveInfinity, starH)) h += d;
            return new Size(w, h);
        }

        internal override void ArrangeOverride(Size finalSize)
        {
            GridLength[] cl = Lengths(true), rl = Lengths(false);
            double[] autoW = _autoWidths.Length == cl.Length ? _autoWidths : new double[cl.Length];
            double[] autoH = _autoHeights.Length == rl.Length ? _autoHeights : new double[rl.Length];
            double[] cw = Sizes(cl, autoW, finalSize.Width, null);
            double[] rh = Sizes(rl, autoH, finalSize.Height, null);
            for (int i = 0; i < _columns.Count && i < cw.Length; i++) _columns[i].ActualWidth = cw[i];
            for (int i = 0; i < _rows.Count && i < rh.Length; i++) _rows[i].ActualHeight = rh[i];

            foreach (UIElement child in Children)
            {
                int cs, cn, rs, rn;
                Span(child, true, cl.Length, out cs, out cn);
                Span(child, false, rl.Length, out rs, out rn);
                double x = 0, y = 0, w = 0, h = 0;
                for (int i = 0; i < cs; i++) x += cw[i];
                for (int i = cs; i < cs + cn; i++) w += cw[i];
                for (int i = 0; i < rs; i++) y += rh[i];
                for (int i = rs; i < rs + rn; i++) h += rh[i];
                child.Arrange(new Rect(x, y, w, h));
            }
        }
    }
    #endregion

    #region StackPanel / Canvas / WrapPanel
    public class StackPanel : Panel
    {
        private Orientation _orientation = Orientation.Vertical;

        public Orientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; LayoutManager.Invalidate(); }
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            bool vertical = _orientation == Orientation.Vertical;
            double w = 0, h = 0;
            foreach (UIElement child in Children)
            {
                child.Measure(vertical ? new Size(availableSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height));
                if (vertical) { w = Math.Max(w, child._desired.Width); h += child._desired.Height; }
                else { w += child._desired.Width; h = Math.Max(h, child._desired.Height); }
            }
            return new Size(w, h);
        }

        internal override void ArrangeOverride(Size finalSize)
        {
            double offset = 0;
            foreach (UIElement child in Children)
            {
                if (_orientation == Orientation.Vertical)
                {
                    child.Arrange(new Rect(0, offset, finalSize.Width, child._desired.Height));
                    offset += child._desired.Height;
                }
                else
                {
                    child.Arrange(new Rect(offset, 0, child._desired.Width, finalSize.Height));
                    offset += child._desired.Width;
                }
            }
        }
    }

    public class Canvas : Panel
    {
        /// <summary>
        /// Silverlight's Canvas also has the ZIndex attached property. Only Left and Top exist
        /// here, so children keep the order of Children.
        /// </summary>
        public static readonly DependencyProperty LeftProperty = new DependencyProperty("Left", typeof(double), typeof(Canvas), 0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty("Top", typeof(double), typeof(Canvas), 0.0);

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }

        /// <summary>子元素以无限空间测量、按 Left/Top 放置；画布自身不要求空间。</summary>
        internal override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return new Size(0, 0);
        }

        internal override void ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                child.Arrange(new Rect(GetLeft(child), GetTop(child), child._desired.Width, child._desired.Height));
            }
        }
    }

    /// <summary>工具包的换行面板：按方向排满一行（列）再换行。</summary>
    public class WrapPanel : Panel
    {
        /// <summary>
        /// The toolkit's WrapPanel also has ItemWidth and ItemHeight, which give every item a fixed
        /// slot. This stub has neither and lays each child out at its own desired size.
        /// </summary>
        private Orientation _orientation = Orientation.Horizontal;

        public Orientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; LayoutManager.Invalidate(); }
        }

        /// <summary>按可用宽（高）分行，返回每个子元素的位置与总大小。</summary>
        private Size Flow(double limit, List<Rect> places)
        {
            bool horizontal = _orientation == Orientation.Horizontal;
            double u = 0, v = 0, line = 0, maxU = 0;
            foreach (UIElement child in Children)
            {
                Size s = child._desired;
                double su = horizontal ? s.Width : s.Height, sv = horizontal ? s.Height : s.Width;
                if (u > 0 && u + su > limit)
                {
                    v += line;
                    u = 0;
                    line = 0;
                }
                if (places != null)
                {
                    places.Add(horizontal ? new Rect(u, v, su, sv) : new Rect(v, u, sv, su));
                }
                u += su;
                line = Math.Max(line, sv);
                maxU = Math.Max(maxU, u);
            }
            v += line;
            return horizontal ? new Size(maxU, v) : new Size(v, maxU);
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
            }
            return Flow(_orientation == Orientation.Horizontal ? availableSize.Width : availableSize.Height, null);
        }

        internal override void ArrangeOverride(Size finalSize)
        {
            List<Rect> places = new List<Rect>();
            Flow(_orientation == Orientation.Horizontal ? finalSize.Width : finalSize.Height, places);
            for (int i = 0; i < places.Count; i++)
            {
                Children[i].Arrange(places[i]);
            }
        }
    }
    #endregion

    #region Border
    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _child;
        private Thickness _padding;
        private Thickness _borderThickness;

        public UIElement Child
        {
            get { return _child; }
            set
            {
                if (_child == value)
                {
                    return;
                }
                if (_child != null)
                {
                    DetachChild(_child);
                }
                _child = value;
                AttachChild(value);
            }
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public CornerRadius CornerRadius { get; set; }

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

        internal override int VisualChildrenCount
        {
            get { return _child != null ? 1 : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return _child;
        }

        private Thickness Chrome
        {
            get
            {
                return new Thickness(_padding.Left + _borderThickness.Left, _padding.Top + _borderThickness.Top,
                    _padding.Right + _borderThickness.Right, _padding.Bottom + _borderThickness.Bottom);
            }
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            Thickness c = Chrome;
            double w = c.Left + c.Right, h = c.Top + c.Bottom;
            if (_child != null)
            {
                _child.Measure(new Size(Math.Max(0, availableSize.Width - w), Math.Max(0, availableSize.Height - h)));
                w += _child._desired.Width;
                h += _child._desired.Height;
            }
            return new Size(w, h);
        }

        internal override void ArrangeOverride(Size finalSize)
        {
            if (_child != null)
            {
                Thickness c = Chrome;
                _child.Arrange(new Rect(c.Left, c.Top, Math.Max(0, finalSize.Width - c.Left - c.Right), Math.Max(0, finalSize.Height - c.Top - c.Bottom)));
            }
        }
    }
    #endregion
}
