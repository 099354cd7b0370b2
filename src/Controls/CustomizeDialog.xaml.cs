/*
 * Code-behind for a modal ChildWindow that shows one message, chosen by the caller, about an
 * application update or a playback failure, and closes with an OK or Cancel result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace valvotec.sl.client.Controls
{
    public partial class CustomizeDialog : ChildWindow
    {
        /// <summary>
        /// Selects which message the dialog shows; the numeric values are set explicitly, so adding
        /// a member does not shift the existing ones.
        /// </summary>
        public enum ContentTextType
        {
            UpdateSuccess = 0,
            FailureCanNotRun = 1,
            FailureOthers = 2,
            FailurePlay = 3,
        }

        /// <summary>
        /// Sets no text on xInfoTextBlock, unlike the two-argument constructor.
        /// </summary>
        public CustomizeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Picks the message for contentTextType. The error text is shown only for FailureOthers and
        /// FailurePlay, and a value outside the enum leaves the text block empty.
        /// </summary>
        public CustomizeDialog(ContentTextType contentTextType, string error)
        {
            this.InitializeComponent();

            // UpdateSuccess asks the user to restart the application, and FailureCanNotRun says
            // the new version cannot run on the installed Silverlight and points to the home page;
            // error is ignored for both.
            switch (contentTextType)
            {
                case ContentTextType.UpdateSuccess:
                    xInfoTextBlock.Text = "发现新版本的 WELNOTIA， 请重新启动你的应用程序";
                    break;
                case ContentTextType.FailureCanNotRun:
                    xInfoTextBlock.Text = "发现新版本的 WELNOTIA， 但是不能运行在您的 Silverlight 版本中，请访问程序主页更新";
                    break;
                case ContentTextType.FailureOthers:
                    // A null error is concatenated as nothing, so the message ends with its
                    // prefix.
                    xInfoTextBlock.Text = "发现新版本的 WELNOTIA， 但是不能升级，错误原因是: " + error;
                    break;
                case ContentTextType.FailurePlay:
                    xInfoTextBlock.Text = "不能播放该视频，错误原因是: " + error;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Setting DialogResult closes the ChildWindow; the caller can read true for OK and false
        /// for Cancel once it has closed.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {

        }


    }
}
