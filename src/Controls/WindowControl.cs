/*
 * Provides the title-bar buttons for the application. In the browser it offers install and
 * maximise, and out of browser it offers minimise, maximise and close. The control never switches
 * full screen itself. Maximise, restore and minimise (when full screen) raise FullScreenChange,
 * and the handler must do the switching. Which of the maximise/restore pair is visible is set
 * again by SizeChanged from the host's IsFullScreen, or by the Mode setter from the caller's
 * value. Whichever of these runs last decides the buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using valvotec.sl.client.Factory;
using valvotec.sl.client.Log;

namespace valvotec.sl.client.Controls
{
    public partial class WindowControl : UserControl
    {
        /// <summary>
        /// Only the sender is passed, so handlers must read the current full-screen state
        /// themselves to decide which way to switch.
        /// </summary>
        public delegate void FullScreenEventHandler(object sender);

        public event FullScreenEventHandler FullScreenChange;
        public Boolean IsPlaying { get { return this._isPlaying; } set { this._isPlaying = value; } }
        private Boolean _isPlaying = false;
        public WindowControl()
        {
            InitializeComponent();
            this.LayoutRoot.Loaded += LayoutRoot_Loaded;

        }

        /// <summary>
        /// This only makes buttons visible and never hides any. Restore is left for SizeChanged and
        /// Mode to show.
        /// </summary>
        void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        { 

            /// <summary>
            /// 如果程序不是安装后运行的，那么要加入安装按钮
            /// </summary>
            if (Application.Current.IsRunningOutOfBrowser)
            {
                xMinButton.Visibility = Visibility.Visible;
                xMaxButton.Visibility = Visibility.Visible;
                xCloseButton.Visibility = Visibility.Visible;
            }
            else
            {
                xInstallButton.Visibility = Visibility.Visible;
                xMaxButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Install is called only when the application is neither installed nor installing.
        /// Otherwise a message box says that another instance is installing, or that the
        /// application is already installed locally. In the browser check fails out of browser, so
        /// the button does nothing there.
        /// </summary>
        private void xInstallButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Application.Current.IsRunningOutOfBrowser)
            {

                if (Application.Current.InstallState != InstallState.Installed
                    && Application.Current.InstallState != InstallState.Installing)
                {
                    Application.Current.Install();
                }
                else
                {
                    if (Application.Current.InstallState == InstallState.Installing)
                    {
                        MessageBox.Show("StarView 网络电视荧光版另外一个实例正在安装，请关闭这个页面，一会再试");
                    }
                    else
                    {
                        MessageBox.Show("StarView 网络电视荧光版已经安装到了本地，无需再次安装");
                    }
                }
            }
        }

        /// <summary>
        /// While the host is full screen, this raises FullScreenChange first and then minimises the
        /// main window. In the browser the button does nothing.
        /// </summary>
        private void xMinButton_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser)
            {

                if (Application.Current.Host.Content.IsFullScreen)
                {
                    if (FullScreenChange != null)
                    {
                        FullScreenChange(this);
                    }
                }
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }

        }

        /// <summary>
        /// This swaps to the restore button at once, before the handler runs. A later SizeChanged
        /// sets both buttons again from the actual host state.
        /// </summary>
        private void xMaxButton_Click(object sender, RoutedEventArgs e)
        {
            this.xRestoreButton.Visibility = Visibility.Visible;
            this.xMaxButton.Visibility = Visibility.Collapsed;
            if (FullScreenChange != null)
            {
                FullScreenChange(this);
            }
        }

        /// <summary>
        /// Closes the main window only when running out of browser. In the browser the click has no
        /// effect.
        /// </summary>
        private void xCloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// Unlike maximise, this does not swap the buttons itself. It leaves that to SizeChanged
        /// and Mode.
        /// </summary>
        private void xRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (FullScreenChange != null)
            {
                FullScreenChange(this);
            }
        }

        /// <summary>
        /// Sets the buttons from Host.Content.IsFullScreen on every resize. Full screen shows
        /// restore only, and otherwise maximise only. Both are shown first so that exactly one
        /// stays visible.
        /// </summary>
        private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.xRestoreButton.Visibility = Visibility.Visible;
            this.xMaxButton.Visibility = Visibility.Visible;
            if (Application.Current.Host.Content.IsFullScreen)
            {
                this.xMaxButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.xRestoreButton.Visibility = Visibility.Collapsed;
            }
        }

        public enum ContentMode { FullScreen, Normal };

        /// <summary>
        /// Defaults to FullScreen, the first enum value, but the buttons change only when the
        /// setter runs.
        /// </summary>
        private ContentMode _mode;
        public ContentMode Mode
        {
            get { return this._mode; }
            // Uses the same show-both-then-hide-one pattern as SizeChanged, but follows the
            // caller's value instead of the host state.
            set
            {
                this._mode = value;
                this.xMaxButton.Visibility = Visibility.Visible;
                this.xRestoreButton.Visibility = Visibility.Visible;
                switch (this._mode)
                {
                    case ContentMode.FullScreen:
                        {
                            xMaxButton.Visibility = Visibility.Collapsed;
                        }
                        break;

                    case ContentMode.Normal:
                        {
                            xRestoreButton.Visibility = Visibility.Collapsed;
                        }
                        break;
                }
            }
        }

        private void xSettingModeButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
