// 替身（stand-in）：Application、宿主（SilverlightHost/Content）、窗口、安装与更新、MessageBox。
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class StartupEventArgs : EventArgs
    {
        internal StartupEventArgs()
        {
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CheckAndDownloadUpdateCompletedEventHandler(object sender, CheckAndDownloadUpdateCompletedEventArgs e);

    public class CheckAndDownloadUpdateCompletedEventArgs : EventArgs
    {
        internal CheckAndDownloadUpdateCompletedEventArgs(bool updateAvailable, Exception error)
        {
            UpdateAvailable = updateAvailable;
            Error = error;
        }

        public bool UpdateAvailable { get; private set; }
        public Exception Error { get; private set; }
    }

    public enum InstallState
    {
        NotInstalled,
        Installing,
        Installed,
        InstallFailed
    }

    public class Application
    {
        private static Application _current;
        private UIElement _rootVisual;
        private ResourceDictionary _resources = new ResourceDictionary();
        private readonly SilverlightHost _host = new SilverlightHost();
        private readonly Window _mainWindow = new Window();
        private InstallState _installState;
        private static Exception _reported;

        public Application()
        {
            _current = this;
            _installState = Plugin.OutOfBrowser ? InstallState.Installed : InstallState.NotInstalled;
        }

        public static Application Current
        {
            get { return _current; }
        }

        internal static void Reset()
        {
            _current = null;
            _reported = null;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>/程序集;component/路径 形式的嵌入资源；没有时返回 null。</summary>
        public static Resources.StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string text = uriResource.OriginalString;
            int i = text.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (i < 0)
            {
                return null;
            }
            string assemblyName = text.Substring(0, i).TrimStart('/');
            string path = text.Substring(i + ";component/".Length);
            foreach (Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
                {
                    IO.Stream stream = a.GetManifestResourceStream(path);
                    return stream == null ? null : new Resources.StreamResourceInfo(stream, null);
                }
            }
            return null;
        }

        #region 事件
        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event EventHandler InstallStateChanged;
        public event CheckAndDownloadUpdateCompletedEventHandler CheckAndDownloadUpdateCompleted;

        internal void RaiseStartup()
        {
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs());
            }
        }

        internal void RaiseExit()
        {
            if (Exit != null)
            {
                Exit(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 运行 a；逃出的异常交给 Application.UnhandledException，未被处理则重新抛出
        /// （已报告过的异常在外层直接放行，不重复报告）。
        /// </summary>
        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                if (ex == _reported)
                {
                    throw;
                }
                _reported = ex;
                Application app = _current;
                ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(ex, false);
                if (app != null && app.UnhandledException != null)
                {
                    app.UnhandledException(app, e);
                }
                if (!e.Handled)
                {
                    throw;
                }
            }
        }
        #endregion

        #region 属性
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                if (_rootVisual == value)
                {
                    return;
                }
                if (_rootVisual != null)
                {
                    _rootVisual.SetLive(false);
                }
                _rootVisual = value;
                if (value != null)
                {
                    value.SetLive(true);
                }
                LayoutManager.Invalidate();
            }
        }

        public ResourceDictionary Resources
        {
            get { return _resources; }
            set { _resources = value; }
        }

        public SilverlightHost Host
        {
            get { return _host; }
        }

        public Window MainWindow
        {
            get { return _mainWindow; }
        }

        public bool IsRunningOutOfBrowser
        {
            get { return Plugin.OutOfBrowser; }
        }

        /// <summary>
        /// Here any out-of-browser run counts as elevated. Silverlight grants elevated permissions
        /// only to out-of-browser applications installed with elevated trust.
        /// </summary>
        public bool HasElevatedPermissions
        {
            get { return Plugin.OutOfBrowser; }
        }

        public InstallState InstallState
        {
            get { return _installState; }
        }
        #endregion

        #region 安装与更新
        /// <summary>开始安装：状态 Installing，随后（在调度器上）Installed，每次变化引发 InstallStateChanged。</summary>
        public bool Install()
        {
            if (_installState == InstallState.Installed || _installState == InstallState.Installing)
            {
                return false;
            }
            // No install prompt is shown here: the state reaches Installed on a later dispatcher
            // turn without the user's consent, whereas Silverlight asks the user to confirm the
            // install.
            SetInstallState(InstallState.Installing);
            Deployment.Current.Dispatcher.BeginInvoke(delegate { SetInstallState(InstallState.Installed); });
            Plugin.WriteLog("Install");
            return true;
        }

        private void SetInstallState(InstallState state)
        {
            _installState = state;
            if (InstallStateChanged != null)
            {
                InstallStateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>检查更新；答复来自 Plugin.UpdateAvailable / Plugin.UpdateError（默认“无更新”）。</summary>
        public void CheckAndDownloadUpdateAsync()
        {
            // Nothing is downloaded here: the answer comes from Plugin settings read at call time,
            // while Silverlight checks the application's origin server for a newer version.
            bool available = Plugin.UpdateAvailable;
            Exception error = Plugin.UpdateError;
            Plugin.WriteLog("CheckAndDownloadUpdate: " + (error != null ? "error " + error.Message : available ? "update available" : "no update"));
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                if (CheckAndDownloadUpdateCompleted != null)
                {
                    CheckAndDownloadUpdateCompleted(this, new CheckAndDownloadUpdateCompletedEventArgs(available, error));
                }
            });
        }
        #endregion
    }

    public class Deployment
    {
        private static readonly Deployment _current = new Deployment();

        public static Deployment Current
        {
            get { return _current; }
        }

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }
    }

    #region 宿主
    public class SilverlightHost
    {
        private readonly Content _content = new Content();

        public Uri Source
        {
            get { return Plugin.Source; }
        }

        public Content Content
        {
            get { return _content; }
        }
    }

    /// <summary>插件内容区：窗口大小或全屏时的屏幕大小。</summary>
    public class Content
    {
        private bool _isFullScreen;

        public event EventHandler FullScreenChanged;
        public event EventHandler Resized;

        public double ActualWidth
        {
            get { return _isFullScreen ? Plugin.ScreenWidth : Plugin.Width; }
        }

        public double ActualHeight
        {
            get { return _isFullScreen ? Plugin.ScreenHeight : Plugin.Height; }
        }

        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set
            {
                if (_isFullScreen == value)
                {
                    return;
                }
                _isFullScreen = value;
                LayoutManager.Invalidate();
                if (FullScreenChanged != null)
                {
                    FullScreenChanged(this, EventArgs.Empty);
                }
                RaiseResized();
            }
        }

        internal void RaiseResized()
        {
            LayoutManager.Invalidate();
            if (Resized != null)
            {
                Resized(this, EventArgs.Empty);
            }
        }
    }

    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    /// <summary>浏览器外运行时的主窗口；宽高即插件内容区的大小。</summary>
    public class Window
    {
        private WindowState _windowState;

        public double Width
        {
            get { return Plugin.Width; }
            set { Plugin.ResizeCore(value, Plugin.Height); }
        }

        public double Height
        {
            get { return Plugin.Height; }
            set { Plugin.ResizeCore(Plugin.Width, value); }
        }

        public WindowState WindowState
        {
            get { return _windowState; }
            set
            {
                // The value is only stored and logged, and the stub's window size does not change,
                // whereas Silverlight minimizes or maximizes the out-of-browser window.
                _windowState = value;
                Plugin.WriteLog("WindowState " + value);
            }
        }

        /// <summary>关闭窗口：应用在调度器上退出（Plugin.IsClosed 随即为 true）。</summary>
        public void Close()
        {
            Plugin.WriteLog("Window.Close");
            Plugin.IsClosed = true;
            Deployment.Current.Dispatcher.BeginInvoke(delegate { Plugin.ExitCore(); });
        }
    }
    #endregion

    #region MessageBox
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>没有浏览器：消息写入日志并按“确定”返回。</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Plugin.WriteLog("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
    #endregion
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(IO.Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public IO.Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
