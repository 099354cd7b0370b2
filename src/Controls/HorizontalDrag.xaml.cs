/*
 * Provides a strip that widens or narrows the main window when dragged, and only out of browser
 * with elevated permissions. Pressing the left button captures the mouse and starts the drag. Each
 * move then sets the window width to the pointer's X, with a minimum of 780. Releasing the button
 * ends the drag and raises DragMouseLeftUp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace valvotec.sl.client.Controls
{
    public partial class HorizontalDrag : UserControl
    {
        /// <summary>
        /// True from left button down to left button up; moves change the window only while it is
        /// set.
        /// </summary>
        private bool _isDrag;

        public delegate void DragMouseLeftUpEventHandler(object sender);

        public event DragMouseLeftUpEventHandler DragMouseLeftUp;

        public HorizontalDrag()
        {
            InitializeComponent();
            this.Cursor = Cursors.SizeWE;

            this.Loaded += new RoutedEventHandler(LayoutRoot_Loaded);
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // The control hides itself on load in every mode, and the mouse handlers are attached
            // only when running out of browser.
            this.Visibility = Visibility.Collapsed;
            if (!Application.Current.IsRunningOutOfBrowser)
                return;

            MouseLeftButtonDown += new MouseButtonEventHandler(HorizontalDrag_MouseLeftButtonDown);
            MouseMove += new MouseEventHandler(HorizontalDrag_MouseMove);
            MouseLeftButtonUp += new MouseButtonEventHandler(HorizontalDrag_MouseLeftButtonUp);
        }

        private void HorizontalDrag_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Application.Current.IsRunningOutOfBrowser || !Application.Current.HasElevatedPermissions)
                return;

            ReleaseMouseCapture();
            _isDrag = false;
            if (DragMouseLeftUp != null)
            {
                DragMouseLeftUp(this);
            }
        }

        private void HorizontalDrag_MouseMove(object sender, MouseEventArgs e)
        {
            if (!Application.Current.IsRunningOutOfBrowser || !Application.Current.HasElevatedPermissions)
                return;

            if (_isDrag)
            {
                // With null, the position is relative to the application's root content, so X
                // works as the new window width.
                var xy = e.GetPosition(null);
                // For example, a pointer at X = 650 pins the width at 780, while X = 900 sets it
                // to 900.
                if (xy.X < 780)
                {
                    Application.Current.MainWindow.Width = 780;
                    return;
                }
                Application.Current.MainWindow.Width = xy.X;
            }
        }

        private void HorizontalDrag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!Application.Current.IsRunningOutOfBrowser || !Application.Current.HasElevatedPermissions)
                return;
            
            _isDrag = true;
            // Capturing the mouse keeps move events arriving after the pointer leaves the narrow
            // strip.
            CaptureMouse();
        }

    }
}
