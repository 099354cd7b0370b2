// 替身（stand-in）：System.Windows.Input（键、鼠标与触摸事件参数、焦点、光标）。
using System;
using System.Collections.ObjectModel;

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1 = 21, D2 = 22, D3 = 23, D4 = 24, D5 = 25, D6 = 26, D7 = 27, D8 = 28, D9 = 29,
        A = 30, B = 31, C = 32, D = 33, E = 34, F = 35, G = 36, H = 37, I = 38, J = 39, K = 40, L = 41, M = 42,
        N = 43, O = 44, P = 45, Q = 46, R = 47, S = 48, T = 49, U = 50, V = 51, W = 52, X = 53, Y = 54, Z = 55,
        F1 = 56, F2 = 57, F3 = 58, F4 = 59, F5 = 60, F6 = 61, F7 = 62, F8 = 63, F9 = 64, F10 = 65, F11 = 66, F12 = 67,
        NumPad0 = 68, NumPad1 = 69, NumPad2 = 70, NumPad3 = 71, NumPad4 = 72, NumPad5 = 73, NumPad6 = 74, NumPad7 = 75,
        NumPad8 = 76, NumPad9 = 77, Multiply = 78, Add = 79, Subtract = 80, Decimal = 81, Divide = 82, Unknown = 255
    }

    /// <summary>
    /// This stub defines only None, Alt, Control and Shift. The Silverlight ModifierKeys also
    /// defines Windows and Apple flags, both with the value 8, so those keys never appear in
    /// Keyboard.Modifiers here.
    /// </summary>
    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4
    }

    /// <summary>当前按下的修饰键（宿主发送按键期间有效）。</summary>
    public static class Keyboard
    {
        public static ModifierKeys Modifiers { get; internal set; }
    }

    #region 事件参数
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }

        public bool Handled
        {
            get { return _handled; }
            set { _handled = value; }
        }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    /// <summary>鼠标事件：位置保存为根坐标，GetPosition 按布局偏移换算到指定元素。</summary>
    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point _position;

        internal MouseEventArgs(Point position)
        {
            _position = position;
        }

        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null)
            {
                return _position;
            }
            Point origin = relativeTo.AbsolutePosition;
            return new Point(_position.X - origin.X, _position.Y - origin.Y);
        }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(Point position) : base(position)
        {
        }

        public bool Handled
        {
            get { return _handled; }
            set { _handled = value; }
        }
    }

    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);

    public sealed class MouseWheelEventArgs : MouseEventArgs
    {
        internal MouseWheelEventArgs(Point position, int delta) : base(position)
        {
            Delta = delta;
        }

        public int Delta { get; private set; }

        public bool Handled
        {
            get { return _handled; }
            set { _handled = value; }
        }
    }
    #endregion

    #region 焦点与捕获
    internal static class FocusManager
    {
        internal static UIElement Focused;

        /// <summary>移动焦点：旧元素 LostFocus、新元素 GotFocus（都冒泡）。</summary>
        internal static void SetFocus(UIElement element)
        {
            if (Focused == element)
            {
                return;
            }
            UIElement old = Focused;
            Focused = element;
            if (old != null && old._isLive)
            {
                UIElement.Route(old, InputEvent.LostFocus, new RoutedEventArgs(), true);
            }
            if (Focused == element && element != null)
            {
                UIElement.Route(element, InputEvent.GotFocus, new RoutedEventArgs(), true);
            }
        }
    }

    internal static class InputManager
    {
        internal static UIElement Captured;
    }
    #endregion

    #region 光标
    public sealed class Cursor
    {
        private readonly string _name;

        internal Cursor(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// Only four cursors exist here. Silverlight's Cursors also offers Arrow, IBeam, Wait, None,
    /// SizeNESW and others, and code that asks for them does not compile against this stub.
    /// </summary>
    public static class Cursors
    {
        private static readonly Cursor _hand = new Cursor("Hand");
        private static readonly Cursor _sizeNS = new Cursor("SizeNS");
        private static readonly Cursor _sizeWE = new Cursor("SizeWE");
        private static readonly Cursor _sizeNWSE = new Cursor("SizeNWSE");

        public static Cursor Hand { get { return _hand; } }
        public static Cursor SizeNS { get { return _sizeNS; } }
        public static Cursor SizeWE { get { return _sizeWE; } }
        public static Cursor SizeNWSE { get { return _sizeNWSE; } }
    }
    #endregion

    #region 触摸
    public enum TouchAction
    {
        Down = 1,
        Move = 2,
        Up = 3
    }

    public sealed class TouchPoint
    {
        internal TouchPoint(Point position, TouchAction action)
        {
            Position = position;
            Action = action;
        }

        public TouchAction Action { get; private set; }
        public Point Position { get; private set; }
    }

    public sealed class TouchPointCollection : Collection<TouchPoint>
    {
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    /// <summary>一帧触摸：点以根坐标保存，GetTouchPoints 换算到指定元素。</summary>
    public sealed class TouchFrameEventArgs : EventArgs
    {
        private readonly TouchPoint[] _points;

        internal TouchFrameEventArgs(TouchPoint[] points, int timestamp)
        {
            _points = points;
            Timestamp = timestamp;
        }

        public int Timestamp { get; private set; }

        /// <summary>
        /// Unlike Silverlight's TouchFrameEventArgs, this stub has no GetPrimaryTouchPoint and no
        /// SuspendMousePromotionUntilTouchUp. Its points also carry only a position and an action,
        /// with no TouchDevice or size.
        /// </summary>
        public TouchPointCollection GetTouchPoints(UIElement relativeTo)
        {
            TouchPointCollection result = new TouchPointCollection();
            Point origin = relativeTo == null ? new Point() : relativeTo.AbsolutePosition;
            foreach (TouchPoint p in _points)
            {
                result.Add(new TouchPoint(new Point(p.Position.X - origin.X, p.Position.Y - origin.Y), p.Action));
            }
            return result;
        }
    }

    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;

        internal static void Report(TouchFrameEventArgs e)
        {
            if (FrameReported != null)
            {
                FrameReported(null, e);
            }
        }

        internal static void Reset()
        {
            FrameReported = null;
        }
    }
    #endregion
}
