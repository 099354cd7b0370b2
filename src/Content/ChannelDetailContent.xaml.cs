/*
 * Shows one channel's detail panel. Assigning ChannelInfo starts an asynchronous lookup by its
 * VID, and the success callback fills the text blocks, image and title, hides empty fields and
 * opens the content tab. The content, programs and mark buttons share one pattern:
 * SetUserControlsVisibleIsCollapsedEmptyTXT hides every panel and clears the text,
 * SetButtonSelected highlights the pressed button, and then the chosen panel is shown. The favour
 * button only highlights itself and opens a dialog. Playback is never started here; the play
 * button and the program list raise events carrying the channel, its details and an index for the
 * host to handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;
using valvotec.sl.client.Controls;
using System.Windows.Controls.Primitives;
using valvotec.sl.client.Log;

namespace valvotec.sl.client.Content
{
    public partial class ChannelDetailContent : SceneUserControl
    {
        public event ChannelDetailPlayClickEventHandler ChannelDetailPlayClick;
        /// <summary>
        /// selectIndex is the index passed up unchanged from the program list's own
        /// ChannelDetailPlayClick event.
        /// </summary>
        public delegate void ChannelDetailPlayClickEventHandler(Object sender, ChannelDetailInfo channelDetailInfo , int selectIndex);
        public event ChannelPlayClickEventHandler ChannelPlayClick;
        public delegate void ChannelPlayClickEventHandler(Object sender, ChannelInfo channelInfo);
        public event HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler HistoryRecordDetailPlayClick;
        /// <summary>
        /// Raised by the play button together with ChannelPlayClick, so a host subscribed to both
        /// receives two notifications per click.
        /// </summary>
        public delegate void HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler(Object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, int programIndex, HistoryRecordInfo historyRecordInfo);
        public event CloseEventHandler Close;
        public delegate void CloseEventHandler(Object sender);

        ChannelDetailInfo _channelDetailInfo;
        /// <summary>
        /// Write-only; the fetch callback also overwrites the field, so the last of the two
        /// assignments wins.
        /// </summary>
        public ChannelDetailInfo ChannelDetailInfo
        {
            set { _channelDetailInfo = value; }
        }
        HistoryRecordInfo _historyRecordInfo;
        /// <summary>
        /// Write-only; it must be set before the play button is pressed whenever
        /// HistoryRecordDetailPlayClick has a subscriber, because the handler reads ProgramIndex
        /// from it.
        /// </summary>
        public HistoryRecordInfo HistoryRecordInfo
        {
            set { _historyRecordInfo = value; }
        }

        ChannelInfo _channelInfo = null;
        public ChannelInfo ChannelInfo
        {
            get { return _channelInfo; }
            set
            {
                // The field is stored even when the value is null, but only a non-null value
                // triggers a fetch, so clearing it leaves the old details on screen.
                _channelInfo = value;
                if (_channelInfo != null)
                {
                    LogManager.Ins.Log(_channelInfo.VID + "");
                    GetAndInitChannelDetailInfoDataByChannelInfo(_channelInfo);
                }
            }
        }

        public new Visibility Visibility
        {
            get { return base.Visibility; }
            set
            {
                // Scrolling back to the top only on a Visible to Collapsed change means a reopened
                // panel starts at the beginning of the description text.
                if (this.Visibility == Visibility.Visible && value == Visibility.Collapsed)
                {
                    this.xInfoTextScrollViewer.ScrollToTop();
                }
                base.Visibility = value;                
            }
        }

        ChannelDetailFactory channelDetailFactory;

        public ChannelDetailContent()
        {
            InitializeComponent();
            
            channelDetailFactory = new ChannelDetailFactory();
            channelDetailFactory.GetChannelDetailByVIDFailed += channelDetailFactory_GetChannelDetailByVIDFailed;
            channelDetailFactory.GetChannelDetailByVIDSucceed += channelDetailFactory_GetChannelDetailByVIDSucceed;
        }

        public void DoBackSpaceKeyDown()
        {
            if (Close != null)
            {
                Close(this);
            }
        }

        /// <summary>
        /// 获得 并初始化ChannelDetailInfo数据 
        /// </summary>
        private void GetAndInitChannelDetailInfoDataByChannelInfo(ChannelInfo channelInfo)
        {
            // Returns at once; the UI is filled later by the succeeded handler, and nothing
            // changes when the failed event fires.
            channelDetailFactory.GetChannelDetailAsync(channelInfo.VID);
        }
        void channelDetailFactory_GetChannelDetailByVIDSucceed(object sender, ChannelDetailInfo channelDetailInfo)
        {
            LogManager.Ins.Log(channelDetailInfo.Title+" "+channelDetailInfo.ImgUrl);
            _channelDetailInfo = channelDetailInfo;
            InitChannelDetailContentData(_channelDetailInfo);
        }
        void channelDetailFactory_GetChannelDetailByVIDFailed(object sender, Exception exc)
        {
            // Failure is only logged, so the controls keep whatever the previous channel showed.
            LogManager.Ins.DebugLog("获取ChannelDetailByVID数据错误");
        }
        private void InitChannelDetailContentData(ChannelDetailInfo channelDetailInfo)
        {
            // Visibility and enabled state are reset first because the checks below may have
            // collapsed fields or disabled buttons for a previous channel.
            SetControlsVisibleAndEnable();

            this.xActorTB.Text = "演员:" + channelDetailInfo.ActTags;
            this.xAreaTB.Text = "地区:" + channelDetailInfo.AreaTags;
            this.xBitrateTB.Text = "码流:" + channelDetailInfo.Bitrate.ToString() + "K";
            this.xDirectorTB.Text = "导演:" + channelDetailInfo.DirectorTags;
            this.xDurationTB.Text = "片长:" + channelDetailInfo.Duration.ToString() + "分钟";
            this.xMarkTB.Text = "分数:" + channelDetailInfo.Mark.ToString();
            this.xProgramCountTB.Text = "集数:" + channelDetailInfo.ProgramInfos.Count.ToString();
            // Titles longer than 25 characters are cut to 24; a 30-character title shows its first
            // 24, while one of exactly 25 is shown whole. The tooltip always carries the full
            // title.
            if (channelDetailInfo.Title.Length>25)
            {
                this.xTitleTB.Text = channelDetailInfo.Title.Substring(0,24);
            }
            else
            {
                this.xTitleTB.Text = channelDetailInfo.Title;
            }
            ToolTipService.SetToolTip(this.xTitleTB, channelDetailInfo.Title);
            this.xTypeTB.Text = "类型:" + channelDetailInfo.TypeID.ToString();
            this.xYearTB.Text = "年代:" + channelDetailInfo.YearTags;
            this.xChannelImage.Source = util.GetImage(channelDetailInfo.ImgUrl);

            if (string.IsNullOrEmpty(channelDetailInfo.ActTags))
            {
                this.xActorTB.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(channelDetailInfo.AreaTags))
            {
                this.xAreaTB.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(channelDetailInfo.DirectorTags))
            {
                this.xDirectorTB.Visibility = System.Windows.Visibility.Collapsed;
            }
            // With zero or one program there is no list to choose from, so the count is hidden and
            // the programs tab is disabled.
            if (channelDetailInfo.ProgramInfos.Count <= 1)
            {
                this.xProgramCountTB.Visibility = System.Windows.Visibility.Collapsed;
                this.xProgramsButton.IsEnabled = false;
            }
            if (string.IsNullOrEmpty(channelDetailInfo.Title))
            {
                this.xTitleTB.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(channelDetailInfo.YearTags))
            {
                this.xYearTB.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Ends on the content tab, the same state as clicking xContentButton.
            SetUserControlsVisibleIsCollapsedEmptyTXT();
            SetButtonSelected(this.xContentButton);
            this.xChannelInfoText.Visibility = System.Windows.Visibility.Visible;
            this.xChannelInfoText.Text = _channelDetailInfo.Content;
        }

        private void SetControlsVisibleAndEnable()
        {
            this.xActorTB.Visibility = System.Windows.Visibility.Visible;
            this.xAreaTB.Visibility = System.Windows.Visibility.Visible;
            this.xDirectorTB.Visibility = System.Windows.Visibility.Visible;
            this.xProgramCountTB.Visibility = System.Windows.Visibility.Visible;
            this.xProgramsButton.IsEnabled = true;
            this.xContentButton.IsEnabled = true;
            this.xFavourButton.IsEnabled = true;
            this.xMarkButton.IsEnabled = true;
            this.xTitleTB.Visibility = System.Windows.Visibility.Visible;
            this.xYearTB.Visibility = System.Windows.Visibility.Visible;
        }
        private void xPlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Both events are raised independently when both have subscribers, each with the
            // channel currently held by this control.
            if (ChannelPlayClick != null)
            {
                ChannelPlayClick(this, _channelInfo);
            }
            if (HistoryRecordDetailPlayClick != null)
            {
                HistoryRecordDetailPlayClick(this, _channelInfo, _channelDetailInfo, _historyRecordInfo.ProgramIndex, _historyRecordInfo);
            }
        }
        private void xCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Assigning through the overriding Visibility property also scrolls the description
            // back to the top before Close is raised.
            this.Visibility = System.Windows.Visibility.Collapsed;
            if (Close != null)
            {
                Close(this);
            }
        }

        private void xContentButton_Click(object sender, RoutedEventArgs e)
        {
            SetUserControlsVisibleIsCollapsedEmptyTXT();
            SetButtonSelected(sender as Button);
            this.xChannelInfoText.Visibility = System.Windows.Visibility.Visible;
            this.xChannelInfoText.Text = _channelDetailInfo.Content;
        }
        private void SetButtonSelected(Button button)
        {
            // Restores the default brush captured in LayoutRoot_Loaded on all four tab buttons,
            // then marks only the pressed one orange.
            this.xContentButton.Foreground = _colorButton;
            this.xProgramsButton.Foreground = _colorButton;
            this.xFavourButton.Foreground = _colorButton;
            this.xMarkButton.Foreground = _colorButton;
            button.Foreground = new SolidColorBrush(Colors.Orange);
        }
        /// <summary>
        /// Holds the content button's original foreground and stays null until LayoutRoot_Loaded
        /// runs.
        /// </summary>
        Brush _colorButton = null;
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Details assigned before loading are passed to the program list here; details fetched
            // afterwards reach it only through the programs button.
            if (_channelDetailInfo != null)
            {
                this.xProgramListContent.ChannelDetailInfo = _channelDetailInfo;
            }
            // The subscription is added on each Loaded event, so if the control loads more than
            // once, the handler is attached more than once.
            this.xProgramListContent.ChannelDetailPlayClick += programListContent_ChannelPlayClick;

            _colorButton = this.xContentButton.Foreground;
        }
        /// <summary>
        /// Re-raises the program list's click as this control's ChannelDetailPlayClick, keeping the
        /// details and index and replacing the sender with this control.
        /// </summary>
        void programListContent_ChannelPlayClick(object sender, ChannelDetailInfo channelDetailInfo, int index)
        {
            if (ChannelDetailPlayClick != null)
            {
                ChannelDetailPlayClick(this, channelDetailInfo, index);
            }
        }
        private void xMarkButton_Click(object sender, RoutedEventArgs e)
        {
            SetUserControlsVisibleIsCollapsedEmptyTXT();
            SetButtonSelected(sender as Button);
            // The mark panel receives the channel each time the tab is opened, so it follows
            // whichever channel is current.
            this.xMarkContent.ChannelInfo = _channelInfo;
            this.xMarkContent.Visibility = System.Windows.Visibility.Visible;
            
        }

        private void xProgramsButton_Click(object sender, RoutedEventArgs e)
        {
            SetUserControlsVisibleIsCollapsedEmptyTXT();
            SetButtonSelected(sender as Button);
            this.xProgramListContent.Visibility = System.Windows.Visibility.Visible;
            // The list is refreshed from the latest fetched details every time the tab opens.
            this.xProgramListContent.ChannelDetailInfo = _channelDetailInfo;
            LogManager.Ins.Log("xProgramListContent.ChannelDetailInfo.count:" + xProgramListContent.ChannelDetailInfo.ProgramInfos.Count);
        }
        private void SetUserControlsVisibleIsCollapsedEmptyTXT()
        {
            // Clearing the text together with collapsing all three panels leaves exactly one view
            // visible after a tab handler shows its own.
            this.xChannelInfoText.Text = "";
            this.xProgramListContent.Visibility = System.Windows.Visibility.Collapsed;
            this.xMarkContent.Visibility = System.Windows.Visibility.Collapsed;
            this.xChannelInfoText.Visibility = System.Windows.Visibility.Collapsed;
        }
        private void xFavourButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other tabs, this neither hides the current panel nor shows a new one; it
            // only highlights the button and opens a dialog.
            SetButtonSelected(sender as Button);
            FavourFactory factory = new FavourFactory();
            List<ChannelInfo> channelInfos = factory.GetFavours();
            bool isAdded = false;
            // Membership is decided by VID alone; the first match stops the scan, and an empty
            // favourites list leaves isAdded false.
            foreach (var ci in channelInfos)
            {
                if (ci.VID == _channelInfo.VID)
                {
                    isAdded = true;
                    break;
                }
            }
            // The dialog receives the current channel and whether it is already a favourite.
            AddFavDialog dialog = new AddFavDialog()
            {
                IsAdded = isAdded,
                ChannelInfo = _channelInfo
            };
            dialog.Show();
        }
    }

}
