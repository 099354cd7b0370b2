// 替身（stand-in）：按钮与范围控件（ButtonBase、Button、ToggleButton、CheckBox、RangeBase、Slider）及工具包的 Rating。
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    /// <summary>按钮基类：左键按下时获得焦点并捕获鼠标（事件被处理），松开时引发 Click。</summary>
    public abstract class ButtonBase : ContentControl
    {
        private bool _isPressed;

        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            if (Click != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();
                e.OriginalSource = this;
                Click(this, e);
            }
        }

        protected internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            Focus();
            _isPressed = true;
            CaptureMouse();
        }

        /// <summary>
        /// Releasing the button anywhere raises Click here, because only the press flag is checked.
        /// Silverlight's ButtonBase clicks only if the pointer is still over the button, and it
        /// also honors ClickMode, which this stub lacks.
        /// </summary>
        protected internal override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (!_isPressed)
            {
                return;
            }
            _isPressed = false;
            ReleaseMouseCapture();
            OnClick();
        }
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        /// <summary>先切换 IsChecked，再引发 Click。</summary>
        protected override void OnClick()
        {
            // Only two states are cycled here: null becomes true, while Silverlight turns null
            // into false. This stub also has no IsThreeState and no Checked or Unchecked events.
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    /// <summary>范围控件：Value 限制在 Minimum..Maximum 内，变化时引发 ValueChanged。</summary>
    public abstract class RangeBase : Control
    {
        private double _minimum;
        private double _maximum = 1;
        private double _value;

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double SmallChange { get; set; } = 0.1;
        public double LargeChange { get; set; } = 1;

        public double Minimum
        {
            get { return _minimum; }
            set
            {
                _minimum = value;
                if (_maximum < value) _maximum = value;
                Coerce();
            }
        }

        public double Maximum
        {
            get { return _maximum; }
            set
            {
                _maximum = Math.Max(value, _minimum);
                Coerce();
            }
        }

        public double Value
        {
            get { return _value; }
            set { SetValueCore(value); }
        }

        private void Coerce()
        {
            SetValueCore(_value);
        }

        private void SetValueCore(double value)
        {
            double v = Math.Max(_minimum, Math.Min(_maximum, value));
            double old = _value;
            if (old == v)
            {
                return;
            }
            _value = v;
            OnValueChanged(old, v);
        }

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            if (ValueChanged != null)
            {
                RoutedPropertyChangedEventArgs<double> e = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
                e.OriginalSource = this;
                ValueChanged(this, e);
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    /// <summary>滑块：点击把值移到点击位置，拖动跟随指针（按布局尺寸换算）。</summary>
    public class Slider : RangeBase
    {
        private Orientation _orientation = Orientation.Horizontal;

        public bool IsDirectionReversed { get; set; }

        public Orientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; LayoutManager.Invalidate(); }
        }

        private void MoveTo(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            bool horizontal = _orientation == Orientation.Horizontal;
            double length = horizontal ? ActualWidth : ActualHeight;
            if (length <= 0)
            {
                return;
            }
            double ratio = Math.Max(0, Math.Min(1, (horizontal ? p.X : p.Y) / length));
            if (!horizontal) ratio = 1 - ratio;
            if (IsDirectionReversed) ratio = 1 - ratio;
            Value = Minimum + (Maximum - Minimum) * ratio;
        }

        /// <summary>
        /// A press jumps Value straight to the pointer position here. Silverlight's Slider moves by
        /// LargeChange toward a click on the track and follows the pointer only while its thumb is
        /// dragged.
        /// </summary>
        protected internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Focus();
            MoveTo(e);
            CaptureMouse();
        }

        protected internal override void OnMouseMove(MouseEventArgs e)
        {
            if (InputManager.Captured == this)
            {
                MoveTo(e);
            }
        }

        protected internal override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            return _orientation == Orientation.Horizontal ? new Size(100, 20) : new Size(20, 100);
        }
    }

    #region 工具包 Rating
    public enum RatingSelectionMode
    {
        Continuous,
        Individual
    }

    public class RatingItem : ButtonBase
    {
    }

    /// <summary>评分：Items 中的元素水平排列；Value 为 0..1 的比例。</summary>
    public class Rating : Control
    {
        private readonly UIElementCollection _items;

        public Rating()
        {
            _items = new UIElementCollection(this);
        }

        public Collection<UIElement> Items
        {
            get { return _items; }
        }

        public double? Value { get; set; }
        public RatingSelectionMode SelectionMode { get; set; }

        internal override int VisualChildrenCount
        {
            get { return _items.Count; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return _items[index];
        }

        internal override Size MeasureOverride(Size availableSize)
        {
            double w = 0, h = 0;
            foreach (UIElement item in _items)
            {
                item.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                w += item._desired.Width;
                h = Math.Max(h, item._desired.Height);
            }
            return new Size(w, h);
        }

        internal override void ArrangeOverride(Size finalSize)
        {
            double x = 0;
            foreach (UIElement item in _items)
            {
                item.Arrange(new Rect(x, 0, item._desired.Width, finalSize.Height));
                x += item._desired.Width;
            }
        }
    }
    #endregion
}
