using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using valvotec.sl.client.Factory;

namespace valvotec.sl.client
{
    public partial class App : Application
    {
        /// <summary>
        /// Created in the constructor so it exists before Startup calls into it and still exists
        /// when Exit calls into it.
        /// </summary>
        private DACFactory _dacFactory;
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
            _dacFactory = new DACFactory();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
            // Runs only after RootVisual is set, so the main page is in place before the
            // access-control service starts.
            _dacFactory.DACTQD();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
            // Exit is the counterpart of the call made in Application_Startup.
            _dacFactory.DACTC();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!System.Diagnostics.Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                // Reporting is deferred to the dispatcher so the handler returns first; e.Handled
                // is already true, so the app keeps running.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CRLF becomes a literal \n, because the
                // text is placed inside a double-quoted JavaScript string literal passed to Eval.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

                // Any failure while reporting is swallowed, so error reporting cannot raise a
                // second unhandled exception.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
