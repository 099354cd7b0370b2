/*
 * Shows a channel's mark as a star rating. The ChannelInfo setter and the Loaded handler both call
 * SetRate, so whichever runs first builds the five labelled stars. Each later channel assignment
 * rescales that channel's Mark into the rating value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace valvotec.sl.client.Content
{
    public partial class MarkContent : UserControl
    {
        private Entity.ChannelInfo _channelInfo;
        public MarkContent()
        {
            InitializeComponent();
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs even when no channel has been assigned, so the stars exist once the
            // control is shown.
            SetRate(_channelInfo);
        }

        public Entity.ChannelInfo ChannelInfo
        {
            set
            {
                _channelInfo = value;
                SetRate(_channelInfo);
            }
            get { return _channelInfo; }
        }

        /// <summary>
        /// A channel sets the value. The five stars and the selection mode are built on the first
        /// call only, with or without a channel.
        /// </summary>
        private void SetRate(Entity.ChannelInfo channelInfo)
        {
            if (channelInfo != null)
            {
                // The mark is scaled by a tenth, so a Mark of 35 gives a rating value of 3.5.
                xRating.Value = channelInfo.Mark*0.1;
            }
            // Loaded and every setter call both reach this point, so this check keeps the stars
            // from being added twice.
            if (xRating.Items.Count == 0)
            {
                string[] values = new string[] { "差", "不好", "一般", "好", "很好" };
                foreach (var value in values)
                {
                    RatingItem item = new RatingItem()
                    {
                        Content = value,
                        FontSize = 10,
                        Foreground = new SolidColorBrush(Colors.Orange),
                        Margin = new Thickness(15, 0, 15, 0),
                    };
                    // The tooltip repeats the item's own label text.
                    item.SetValue(ToolTipService.ToolTipProperty, value);
                    xRating.Items.Add(item); //增加五个评星和提示
                }  
                xRating.SelectionMode = RatingSelectionMode.Individual;
            }
        }
    }
}
