// 替身（stand-in）：插件一侧——宿主用它启动应用、推进虚拟时钟、调整大小并按插件的事件路径送入输入。
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO.IsolatedStorage;

namespace System.Windows
{
    /// <summary>
    /// 插件一侧（替身专用，Silverlight 中没有此类）：当前线程即 UI 线程；所有工作在 RunUntilIdle 中执行；
    /// 时间只由 Advance 推进。输入方法在目标不可见、不可用或不可点击（或被打开的子窗口挡住）时抛出 InvalidOperationException。
    /// </summary>
    public static class Plugin
    {
        internal static readonly List<UIElement> OverlayList = new List<UIElement>();
        private static bool _exited;
        private static TextWriter _logWriter = TextWriter.Null;

        #region 状态
        public static Uri Source { get; private set; }
        public static double Width { get; private set; }
        public static double Height { get; private set; }
        public static bool OutOfBrowser { get; private set; }

        /// <summary>全屏时内容区的大小（屏幕分辨率）。</summary>
        public static double ScreenWidth { get; set; } = 1280;
        public static double ScreenHeight { get; set; } = 800;

        /// <summary>CheckAndDownloadUpdateAsync 的答复（默认“无更新”）。</summary>
        public static bool UpdateAvailable { get; set; }
        public static Exception UpdateError { get; set; }

        /// <summary>运行到空闲时为在途请求实等的最长时间（默认 10 秒；超时测试可调小）。</summary>
        public static TimeSpan RequestWait { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>应用已关闭（MainWindow.Close 或 Exit）。</summary>
        public static bool IsClosed { get; internal set; }

        /// <summary>虚拟时钟的当前时刻。</summary>
        public static TimeSpan Now
        {
            get { return Clock.Now; }
        }

        /// <summary>打开的子窗口（自下而上）。</summary>
        public static IList<ChildWindow> Overlays
        {
            get
            {
                List<ChildWindow> list = new List<ChildWindow>();
                foreach (UIElement e in OverlayList)
                {
                    list.Add((ChildWindow)e);
                }
                return list;
            }
        }

        /// <summary>替身的日志（MessageBox、HtmlPage.Window.Eval 等）写到这里。</summary>
        public static TextWriter LogWriter
        {
            get { return _logWriter; }
            set { _logWriter = value ?? TextWriter.Null; }
        }

        internal static void WriteLog(string line)
        {
            _logWriter.WriteLine(line);
        }
        #endregion

        #region 生命周期
        /// <summary>当前线程成为 UI 线程；创建应用（其构造函数调用 InitializeComponent），引发 Startup 并运行到空闲。</summary>
        public static void Start(Func<Application> createApp, Uri source, double width, double height, bool outOfBrowser)
        {
            Dispatcher dispatcher = new Dispatcher(Thread.CurrentThread);
            Dispatcher.Current = dispatcher;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(dispatcher));
            Application.Reset();
            Clock.Now = TimeSpan.Zero;
            DispatcherTimer.Active.Clear();
            Storyboard.Active.Clear();
            MediaElement.Active.Clear();
            FocusManager.Focused = null;
            InputManager.Captured = null;
            Keyboard.Modifiers = ModifierKeys.None;
            Input.Touch.Reset();
            OverlayList.Clear();
            IsolatedStorageSettings.Reset();
            LayoutManager.IsDirty = false;
            IsClosed = false;
            _exited = false;

            Source = source;
            Width = width;
            Height = height;
            OutOfBrowser = outOfBrowser;

            Application app = createApp();
            Application.Guard(app.RaiseStartup);
            RunUntilIdle();
        }

        /// <summary>处理排队的工作、布局与在途的 HTTP 请求直到无事可做（计时器不触发）。</summary>
        public static void RunUntilIdle()
        {
            Dispatcher.Current.RunUntilIdle();
        }

        /// <summary>以 100 毫秒为步推进虚拟时钟：每步触发到期的计时器、动画与媒体进度，然后运行到空闲。</summary>
        public static void Advance(TimeSpan span)
        {
            TimeSpan end = Clock.Now + span;
            RunUntilIdle();
            while (Clock.Now < end)
            {
                TimeSpan step = end - Clock.Now;
                if (step > TimeSpan.FromMilliseconds(100))
                {
                    step = TimeSpan.FromMilliseconds(100);
                }
                Clock.Now += step;
                Storyboard.Tick();
                MediaElement.Tick();
                DispatcherTimer.FireDue();
                RunUntilIdle();
            }
        }

        /// <summary>退出：引发 Application.Exit，保存 IsolatedStorageSettings，并让在途请求完成。</summary>
        public static void Exit()
        {
            ExitCore();
            RunUntilIdle();
        }

        internal static void ExitCore()
        {
            if (_exited)
            {
                return;
            }
            _exited = true;
            IsClosed = true;
            Application app = Application.Current;
            if (app != null)
            {
                Application.Guard(app.RaiseExit);
            }
            IsolatedStorageSettings.SaveIfLoaded();
        }

        /// <summary>改变插件（窗口）大小，引发 Content.Resized 并重新布局。</summary>
        public static void Resize(double width, double height)
        {
            ResizeCore(width, height);
            RunUntilIdle();
        }

        internal static void ResizeCore(double width, double height)
        {
            Width = width;
            Height = height;
            Application app = Application.Current;
            if (app != null && !app.Host.Content.IsFullScreen)
            {
                app.Host.Content.RaiseResized();
            }
            LayoutManager.Invalidate();
        }
        #endregion

        #region 输入
        /// <summary>目标须在活动树中、可见、可用（鼠标输入还须可点击），且不在打开的子窗口之下。</summary>
        private static void CheckInput(UIElement element)
        {
            CheckInput(element, true);
        }

        private static void CheckInput(UIElement element, bool mouse)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (!element._isLive)
            {
                throw new InvalidOperationException("元素不在可见的树中");
            }
            UIElement root = element;
            for (UIElement e = element; e != null; e = e._parent)
            {
                if (e._visibility == Visibility.Collapsed)
                {
                    throw new InvalidOperationException("元素不可见（它或其祖先已折叠）");
                }
                if (mouse && !e.IsHitTestVisible)
                {
                    throw new InvalidOperationException("元素不可点击（IsHitTestVisible 为 false）");
                }
                Control c = e as Control;
                if (c != null && !c.IsEnabled)
                {
                    throw new InvalidOperationException("元素不可用（IsEnabled 为 false）");
                }
                root = e;
            }
            if (OverlayList.Count > 0 && root != OverlayList[OverlayList.Count - 1])
            {
                throw new InvalidOperationException("有打开的子窗口挡住了该元素");
            }
        }

        private static Point Centre(UIElement element)
        {
            Point p = element.AbsolutePosition;
            return new Point(p.X + element._actualWidth / 2, p.Y + element._actualHeight / 2);
        }

        private static void Raise(UIElement source, InputEvent kind, RoutedEventArgs e, bool bubble)
        {
            Application.Guard(delegate { UIElement.Route(source, kind, e, bubble); });
        }

        /// <summary>点击：MouseLeftButtonDown 与 MouseLeftButtonUp（冒泡；按钮由此引发 Click，开关按钮先切换 IsChecked）。</summary>
        public static void Click(UIElement element)
        {
            // No MouseEnter or MouseMove is raised before the button goes down, although the real
            // plugin raises them as the pointer moves onto the element. Call Enter first where a
            // handler depends on them.
            CheckInput(element);
            Point p = Centre(element);
            Raise(element, InputEvent.MouseLeftButtonDown, new MouseButtonEventArgs(p), true);
            RunUntilIdle();
            Raise(InputManager.Captured ?? element, InputEvent.MouseLeftButtonUp, new MouseButtonEventArgs(p), true);
            InputManager.Captured = null;
            RunUntilIdle();
        }

        /// <summary>在文本框中输入：获得焦点，设置 Text（引发 TextChanged）。</summary>
        public static void Type(TextBox textBox, string text)
        {
            // The whole string is set in one assignment, so TextChanged is raised once. Typing
            // into a real Silverlight TextBox raises it after each character.
            CheckInput(textBox, false);
            Application.Guard(delegate
            {
                textBox.Focus();
                textBox.Text = text;
            });
            RunUntilIdle();
        }

        /// <summary>按键：KeyDown 再 KeyUp（冒泡）；target 为 null 时发给焦点元素（没有则发给 RootVisual）。</summary>
        public static void Key(UIElement target, Key key, ModifierKeys modifiers)
        {
            if (target == null)
            {
                UIElement focused = FocusManager.Focused;
                // 控件变为不可用时失去键盘焦点，键交给页面
                Control control = focused as Control;
                target = focused != null && focused._isLive && focused.IsVisibleInTree && (control == null || control.IsEnabledInTree) ? focused : null;
                if (target == null && OverlayList.Count > 0)
                {
                    target = OverlayList[OverlayList.Count - 1];
                }
                if (target == null && Application.Current != null)
                {
                    target = Application.Current.RootVisual;
                }
            }
            CheckInput(target, false);
            Keyboard.Modifiers = modifiers;
            try
            {
                Raise(target, InputEvent.KeyDown, new KeyEventArgs(key), true);
                Raise(target, InputEvent.KeyUp, new KeyEventArgs(key), true);
            }
            finally
            {
                Keyboard.Modifiers = ModifierKeys.None;
            }
            RunUntilIdle();
        }

        /// <summary>滚轮（冒泡）。</summary>
        public static void Wheel(UIElement element, int delta)
        {
            CheckInput(element);
            Raise(element, InputEvent.MouseWheel, new MouseWheelEventArgs(Centre(element), delta), true);
            RunUntilIdle();
        }

        /// <summary>鼠标进入（不冒泡）。</summary>
        public static void Enter(UIElement element)
        {
            CheckInput(element);
            Raise(element, InputEvent.MouseEnter, new MouseEventArgs(Centre(element)), false);
            RunUntilIdle();
        }

        /// <summary>鼠标离开（不冒泡）。</summary>
        public static void Leave(UIElement element)
        {
            if (element == null || !element._isLive)
            {
                throw new InvalidOperationException("元素不在可见的树中");
            }
            Raise(element, InputEvent.MouseLeave, new MouseEventArgs(Centre(element)), false);
            RunUntilIdle();
        }

        /// <summary>拖动：在中心按下，移动到中心加偏移处，在那里松开（鼠标被捕获时发给捕获者）。</summary>
        public static void Drag(UIElement element, double dx, double dy)
        {
            CheckInput(element);
            Point from = Centre(element);
            Point to = new Point(from.X + dx, from.Y + dy);
            Raise(element, InputEvent.MouseLeftButtonDown, new MouseButtonEventArgs(from), true);
            RunUntilIdle();
            Raise(InputManager.Captured ?? element, InputEvent.MouseMove, new MouseEventArgs(to), true);
            RunUntilIdle();
            Raise(InputManager.Captured ?? element, InputEvent.MouseLeftButtonUp, new MouseButtonEventArgs(to), true);
            InputManager.Captured = null;
            RunUntilIdle();
        }

        /// <summary>报告一帧触摸（坐标为插件内容区坐标），时间戳为虚拟时钟的毫秒数。</summary>
        public static void Touch(params (int id, double x, double y, TouchAction action)[] points)
        {
            TouchPoint[] list = new TouchPoint[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                list[i] = new TouchPoint(new Point(points[i].x, points[i].y), points[i].action);
            }
            TouchFrameEventArgs e = new TouchFrameEventArgs(list, (int)Clock.Now.TotalMilliseconds);
            Application.Guard(delegate { Input.Touch.Report(e); });
            RunUntilIdle();
        }
        #endregion
    }
}
