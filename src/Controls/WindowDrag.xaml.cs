/*
 * Resize grip for an out-of-browser window: while the left button is held on the control, each
 * mouse move sets the main window's width and height to the pointer position, floored at 780 by
 * 540. The Loaded handler hides the control and attaches the mouse handlers only when running out
 * of browser, and each handler also requires elevated permissions. The isDrag flag and mouse
 * capture join the down, move and up events into one drag, and releasing the button raises
 * DragMouseLeftUp. windowMaximized and windowNormal let callers hide or show the grip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using valvotec.sl.client.Log;

namespace valvotec.sl.client.Controls
{
    public partial class WindowDrag : UserControl
    {
        public WindowDrag()
        {
            InitializeComponent();

            this.Cursor = Cursors.SizeNWSE;

            this.Loaded += new RoutedEventHandler(WindowDrag_Loaded);
        }
        /// <summary>
        /// Starts collapsed in every case; in the browser it returns before attaching the mouse
        /// handlers, so the grip stays inert there.
        /// </summary>
        void WindowDrag_Loaded(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            if (!Application.Current.IsRunningOutOfBrowser)
            {
                return;
            }
            defaultWindowWidth = Application.Current.Host.Content.ActualWidth;
            defaultWindowHeight = Application.Current.Host.Content.ActualHeight;
            this.MouseLeftButtonDown += new MouseButtonEventHandler(WindowBottomRightBar_MouseLeftButtonDown);
            this.MouseMove += new MouseEventHandler(WindowDrag_MouseMove);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(WindowBottomRightBar_MouseLeftButtonUp);
        }
        void WindowBottomRightBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions)
            {
                isDrag = true;
                // Capture keeps move and up events reaching this control after the pointer leaves
                // its bounds.
                this.CaptureMouse();
            }
        }
        void WindowDrag_MouseMove(object sender, MouseEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions && isDrag)
            {
                // The position is taken relative to the application's root content, so X and Y
                // become the new width and height; e.g. a pointer at (700, 600) yields 780 by 600.
                var p = e.GetPosition(null);
                LogManager.Ins.Log("WindowDrag_MouseMove " + p);
                if (p.X < 780)
                {
                    Application.Current.MainWindow.Width = 780;
                }
                else
                {
                    Application.Current.MainWindow.Width = p.X;
                }
                if (p.Y < 540)
                {
                    Application.Current.MainWindow.Height = 540;
                }
                else
                {
                    Application.Current.MainWindow.Height = p.Y;
                }
            }
        }
        void WindowBottomRightBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions)
            {
                this.ReleaseMouseCapture();
                isDrag = false;
                // Raised only after capture is released and isDrag is cleared, so further moves no
                // longer resize the window.
                if (DragMouseLeftUp != null)
                {
                    DragMouseLeftUp(this);
                }
            }
        }
        public void windowMaximized()
        {
            this.Visibility = Visibility.Collapsed;
        }
        public void windowNormal()
        {
            this.Visibility = Visibility.Visible;
        }

        public delegate void DragMouseLeftUpEventHandler(object sender);
        public event DragMouseLeftUpEventHandler DragMouseLeftUp;

        private double defaultWindowWidth;
        private double defaultWindowHeight;
        private Boolean isDrag;
    }
}
