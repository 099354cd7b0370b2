/*
 * Shows a child window that either asks whether to add a channel to favourites or, when IsAdded is
 * set, shows the added-state text with its own OK button. Callers set IsAdded and ChannelInfo
 * before the window loads, and LayoutRoot_Loaded then chooses which text and buttons appear. OK
 * passes ChannelInfo to FavourFactory.AddFavours and closes the window. The other buttons only
 * close it. Arrow keys move focus among the buttons that can be used in the current state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using valvotec.sl.client.Entity;
using System.IO.IsolatedStorage;
using valvotec.sl.client.Factory;

namespace valvotec.sl.client.Controls
{
    public partial class AddFavDialog : ChildWindow
    {
        public AddFavDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is read only when the layout loads, so changing it afterwards does not switch the
        /// visible controls.
        /// </summary>
        private Boolean _isAdded = false;
        public Boolean IsAdded
        {
            get { return _isAdded; }
            set { this._isAdded = value; }
        }

        /// <summary>
        /// If this is still null when OK is pressed, the click does nothing and the dialog stays
        /// open.
        /// </summary>
        private ChannelInfo _channelInfo;
        public ChannelInfo ChannelInfo
        {
            get { return this._channelInfo; }
            set { _channelInfo = value; }
        }
        /// <summary>
        /// Shows every control and enables Cancel, then hides one set. When added, the question and
        /// OK are hidden and Cancel stays visible but disabled. Otherwise the added text and its OK
        /// button are hidden. Resetting first means a rerun carries nothing over from an earlier
        /// state.
        /// </summary>
        private void SetWindowControls()
        {
            this.xQuestionTextBlock.Visibility = Visibility.Visible;
            this.xOKButton.Visibility = Visibility.Visible;

            this.xCancelButton.Visibility = Visibility.Visible;
            this.xCancelButton.IsEnabled = true;

            this.xAddedOKButton.Visibility = Visibility.Visible;

            this.xAddedTextBlock.Visibility = Visibility.Visible;
            if (this._isAdded)
            {

                this.xQuestionTextBlock.Visibility = Visibility.Collapsed;
                this.xOKButton.Visibility = Visibility.Collapsed;

                this.xCancelButton.IsEnabled = false;
            }
            else
            {
                this.xAddedTextBlock.Visibility = Visibility.Collapsed;
                this.xAddedOKButton.Visibility = Visibility.Collapsed;

                this.xCancelButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Close comes after AddFavours, so if AddFavours throws, the window stays open.
        /// </summary>
        private void AddFav()
        {
            FavourFactory factory = new FavourFactory();
            factory.AddFavours(this._channelInfo);
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (_channelInfo != null)
            {
                AddFav();
            }

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetWindowControls();



        }

        private void xAddedOKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// In the added state, both key groups focus the added-state OK button, because Cancel is
        /// disabled there. Otherwise Left and Up focus OK, and Right and Down focus Cancel.
        /// </summary>
        private void LayoutRoot_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Left||e.Key==Key.Up)
            {
                if (this.xAddedOKButton.Visibility == Visibility.Visible)
                {

                    this.xAddedOKButton.Focus();
                }
                else
                {
                    this.xOKButton.Focus();
                }
            }
            else if (e.Key == Key.Right || e.Key == Key.Down)
            {
                if (this.xAddedOKButton.Visibility == Visibility.Visible)
                {

                    this.xAddedOKButton.Focus();
                }
                else
                {

                    this.xCancelButton.Focus();
                }
            }

        }

    
    }
}
