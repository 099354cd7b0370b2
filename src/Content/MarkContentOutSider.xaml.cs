/*
 * Shows a channel's score on a five-item rating control, and hides itself and raises Close when
 * either button is clicked. The score is applied both when ChannelInfo is set and when the layout
 * root loads, so the channel can be assigned before or after loading.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valvotec.sl.client.Entity;

namespace valvotec.sl.client.Content
{
    public partial class MarkContentOutSider : UserControl
    {
        public delegate void CloseEventHandler(object sender);
        public event CloseEventHandler Close;

        /// <summary>
        /// Stays null until ChannelInfo is set, and SetRate then leaves the score untouched.
        /// </summary>
        private ChannelInfo _channelInfo;
        
        public MarkContentOutSider()
        {
            InitializeComponent();
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            SetRate(_channelInfo);
        }
        public ChannelInfo ChannelInfo
        {
            get { return _channelInfo; }
            set
            {
                _channelInfo = value;
                SetRate(_channelInfo);
            }
        }

        /// <summary>
        /// With a channel, this sets the score. The five level items are added on the first call
        /// only, with or without a channel.
        /// </summary>
        private void SetRate(ChannelInfo channelInfo)
        {
            if (channelInfo != null)
            {
                // Mark is scaled down by ten, so a Mark of 35 gives a value of 3.5.
                xRating.Value = channelInfo.Mark * 0.1;
            }
            // The setter and Loaded both call this method, so without this check the items would
            // be added twice.
            if (xRating.Items.Count > 0)
            {
                return;
            }
            string[] values = { "差", "不好", "一般", "好", "很好" };
            foreach (var value in values)
            {
                RatingItem item = new RatingItem
                {
                    Content = value,
                    FontSize = 10,
                    Foreground = new SolidColorBrush(Colors.Orange),
                    Margin = new Thickness(15, 0, 15, 0)
                };
                ToolTipService.SetToolTip(item, value);
                xRating.Items.Add(item);
            }
            xRating.SelectionMode = RatingSelectionMode.Continuous;

        }

        private void xOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons do the same thing, and no rating value is read back here.
            this.Visibility = Visibility.Collapsed;
            if(Close != null)
            Close(this);
        }

        private void xCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            if (Close != null)
            Close(this);
        }
    }
}
