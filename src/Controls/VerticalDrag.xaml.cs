/*
 * Lets the user resize the out-of-browser main window vertically by dragging this control. A
 * left-button press captures the mouse, each move during the drag sets the window height from the
 * pointer's Y position, and release ends the drag and raises DragMouseLeftUp. The mouse handlers
 * are attached only out of browser, and each of them also needs elevated permissions before it
 * acts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace valvotec.sl.client.Controls
{
    //垂直拖动条
    public partial class VerticalDrag : UserControl
    {
        public delegate void DragMouseLeftUpEventHandler(object sender);

        public event DragMouseLeftUpEventHandler DragMouseLeftUp;

        /// <summary>
        /// Set on press and cleared on release; mouse moves resize the window only while it is
        /// true.
        /// </summary>
        bool _isDrag = false;
        public VerticalDrag()
        {
            InitializeComponent();

            
            this.Cursor = Cursors.SizeNS;


            this.Loaded += new RoutedEventHandler(VerticalDrag_Loaded);
        }

        /// <summary>
        /// Collapses the control on every load, even out of browser, so it stays hidden until other
        /// code shows it; in the browser it returns before wiring any mouse handler.
        /// </summary>
        private void VerticalDrag_Loaded(object sender, RoutedEventArgs e)
        {
            //暂时隐藏
            this.Visibility = System.Windows.Visibility.Collapsed;

            if (!App.Current.IsRunningOutOfBrowser)
                return;

            this.MouseLeftButtonDown += new MouseButtonEventHandler(VerticalDrag_MouseLeftButtonDown);
            this.MouseMove += new MouseEventHandler(VerticalDrag_MouseMove);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(VerticalDrag_MouseLeftButtonUp);
        }


        void VerticalDrag_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!App.Current.IsRunningOutOfBrowser)
                return;

            if (App.Current.HasElevatedPermissions)
            {
                this.ReleaseMouseCapture();

                _isDrag = false;

                if (DragMouseLeftUp != null)
                    DragMouseLeftUp(this);
            }
        }

        void VerticalDrag_MouseMove(object sender, MouseEventArgs e)
        {
            if (!App.Current.IsRunningOutOfBrowser)
                return;

            if (App.Current.HasElevatedPermissions)
            {
                if (!_isDrag)
                    return;

                //鼠标相对于应用程序窗口的坐标
                Point p = e.GetPosition(null);

                // GetPosition(null) is relative to the application root, so the height follows the
                // pointer with 540 as the floor: Y = 300 gives 540, Y = 700 gives 700.
                if (p.Y < 540)
                {
                    App.Current.MainWindow.Height = 540;
                }
                else
                {
                    App.Current.MainWindow.Height = p.Y;
                }
            }
        }

        void VerticalDrag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!App.Current.IsRunningOutOfBrowser)
                return;

            if (App.Current.HasElevatedPermissions)
            {
                _isDrag = true;

                // Capture keeps MouseMove and MouseLeftButtonUp arriving while the pointer leaves
                // the control during the drag.
                this.CaptureMouse();
            }
        }
    }
}
