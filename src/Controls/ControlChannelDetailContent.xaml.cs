/*
 * Fills a detail panel for one channel or show from a ChannelDetailInfo. Assigning the
 * ChannelDetailInfo property stores the object and, when it is non-null, passes it through
 * InitChannelDetailInfo to InitChannelDetailContentData, which writes labelled text, the image,
 * row visibility and the description.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using valvotec.sl.client.Entity;

namespace valvotec.sl.client.Controls
{
    public partial class ControlChannelDetailContent : UserControl
    {
        ChannelDetailInfo _channelDetailInfo;

        /// <summary>
        /// Assigning null stores null but leaves the panel showing the previous channel's text,
        /// image and visibility.
        /// </summary>
        public ChannelDetailInfo ChannelDetailInfo
        {
            get { return _channelDetailInfo; }
            set
            {
                _channelDetailInfo = value;
                if (_channelDetailInfo != null)
                {
                    InitChannelDetailInfo(_channelDetailInfo);
                }
            }
        }

        void InitChannelDetailInfo(ChannelDetailInfo channelDetailInfo)
        {
            InitChannelDetailContentData(channelDetailInfo);
        }

        public ControlChannelDetailContent()
        {
            InitializeComponent();
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        void InitChannelDetailContentData(ChannelDetailInfo channelDetailInfo)
        {
            this.xActorTB.Text = "演员:" + channelDetailInfo.ActTags;
            this.xAreaTB.Text = "地区:" + channelDetailInfo.AreaTags;
            // The number gets a K suffix, so a Bitrate of 800 shows as "码流:800K"; the duration
            // below gets a minute suffix the same way.
            this.xBitrateTB.Text = "码流:" + channelDetailInfo.Bitrate.ToString()+"K";
            this.xDirectorTB.Text = "导演:" + channelDetailInfo.DirectorTags;
            this.xDurationTB.Text = "片长:" + channelDetailInfo.Duration.ToString()+"分钟";
            this.xMarkTB.Text = "分数:" + channelDetailInfo.Mark.ToString();
            // The episode count is the number of entries in ProgramInfos, not a stored count
            // field.
            this.xProgramCountTB.Text = "集数:" + channelDetailInfo.ProgramInfos.Count.ToString();
            this.xTitleTB.Text = channelDetailInfo.Title;
            // TypeID is shown as its raw numeric text, not as a type name.
            this.xTypeTB.Text = "类型:" + channelDetailInfo.TypeID.ToString();
            this.xYearTB.Text = "年代:" + channelDetailInfo.YearTags;
            // The image source comes from util.GetImage given ImgUrl.
            this.xChannelImage.Source = util.GetImage(channelDetailInfo.ImgUrl);
            // Each row is hidden when its field is empty and shown again otherwise, so on a reused
            // control a row hidden for one show reappears for a later one that has the field.
            this.xActorTB.Visibility = string.IsNullOrEmpty(channelDetailInfo.ActTags) ? Visibility.Collapsed : Visibility.Visible;
            this.xAreaTB.Visibility = string.IsNullOrEmpty(channelDetailInfo.AreaTags) ? Visibility.Collapsed : Visibility.Visible;
            this.xDirectorTB.Visibility = string.IsNullOrEmpty(channelDetailInfo.DirectorTags) ? Visibility.Collapsed : Visibility.Visible;
            this.xTitleTB.Visibility = string.IsNullOrEmpty(channelDetailInfo.Title) ? Visibility.Collapsed : Visibility.Visible;
            this.xYearTB.Visibility = string.IsNullOrEmpty(channelDetailInfo.YearTags) ? Visibility.Collapsed : Visibility.Visible;
            // Unlike the rows above, the description block is shown even when Content is empty.
            // Its text is read from the stored field, which is the same object as the parameter
            // when the setter makes the call.
            this.xChannelInfoText.Visibility = Visibility.Visible;
            this.xChannelInfoText.Text = _channelDetailInfo.Content;

        }
    }
}
