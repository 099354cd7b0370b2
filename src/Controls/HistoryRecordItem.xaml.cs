/*
 * Shows one watch-history entry as a list item with a compact layout and a full layout, and raises
 * play and info events for the host list. Assigning HistoryRecordInfoValue fills the texts of both
 * layouts from the record and builds a ChannelInfo from it. It also starts an asynchronous detail
 * lookup, whose result is kept only if its VID still matches the current record. Hovering or
 * focusing the item switches it to the full layout, and leaving switches it back. The events pass
 * the cached channel, detail and record fields, so the detail may still be null if a click comes
 * before the lookup answers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using valvotec.sl.client;
using valvotec.sl.client.Entity;
using System.Windows.Controls.Primitives;
using valvotec.sl.client.Log;
using valvotec.sl.client.Factory;

namespace valvotec.sl.client.Controls
{
    public partial class HistoryRecordItem : UserControl
    {

        #region Event
        /// <summary>
        /// Raised only by the Enter key, and it carries the record alone.
        /// </summary>
        public event HistoryRecoredPlayClickEventHandler HistoryRecordPlayClick;
        /// <summary>
        /// Raised by both the image click and the record button click, with the record's own
        /// ProgramIndex.
        /// </summary>
        public event HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler HistoryRecordDetailPlayClick;
        public event HistoryRecoredInfoClickEventHandler HistoryRecordInfoClick;
        #endregion

        #region Delegate
        public delegate void HistoryRecoredPlayClickEventHandler(object sender, HistoryRecordInfo historyRecordInfo);
        public delegate void HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler(object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, int programIndex, HistoryRecordInfo historyRecordInfo);
        public delegate void HistoryRecoredInfoClickEventHandler(object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, HistoryRecordInfo historyRecordInfo);
        #endregion

        #region Constructors

        public HistoryRecordItem()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The record and number are set after InitializeComponent because their setters write into
        /// named XAML elements that exist only after it runs.
        /// </summary>
        public HistoryRecordItem(HistoryRecordInfo historyRecordInfo, int no)
        {
            InitializeComponent();
            HistoryRecordInfoValue = historyRecordInfo;
            No = no;
        }
        #endregion


        #region Properties

        /// <summary>
        /// Stores the record only. Unlike HistoryRecordInfoValue, it updates no text or image,
        /// builds no ChannelInfo and starts no detail lookup.
        /// </summary>
        public HistoryRecordInfo HistoryRecordInfo
        {
            set
            {
                _historyRecordInfo = value;
            }
        }

        public HistoryRecordInfo HistoryRecordInfoValue
        {
            get
            {
                return _historyRecordInfo;
            }
            set
            {
                // The field is assigned before the try block. A null record is therefore still
                // stored, while its Title access throws and is only logged.
                _historyRecordInfo = value;

                try
                {
                    // This fallback label is kept when the episode title equals the channel title.
                    string title = "第1集";
                    string channelTitle = _historyRecordInfo.Title;

                    if (_historyRecordInfo.ProgramTitle != _historyRecordInfo.Title)
                    {
                        title = _historyRecordInfo.ProgramTitle;

                        // Episode titles longer than 7 characters keep their first 7, so a
                        // 12-character title shows 7. The full text stays in the tooltip set
                        // below.
                        if (_historyRecordInfo.ProgramTitle.Length > 7)
                        {
                            title = _historyRecordInfo.ProgramTitle.Substring(0, 7);
                        }
                    }

                    // Cutting starts only above 9 characters but keeps 8. A 9-character title is
                    // shown whole, while a 10-character one drops to 8.
                    if (_historyRecordInfo.Title.Length > 9)
                    {
                        channelTitle = _historyRecordInfo.Title.Substring(0, 8);
                    }

                    // The position is read as seconds, so 3725 renders as 01:02:05.
                    xSimpleRecordText.Text = string.Format("{0} 观看到 {1} ({2})", channelTitle, title, TimeSpan.FromSeconds(this._historyRecordInfo.CurrentPosition));

                    xChannelTitleText.Text = channelTitle;
                    ToolTipService.SetToolTip(xChannelTitleText, _historyRecordInfo.Title);
                    xRecordText.Text = string.Format("观看到 {0} ({1})", title, TimeSpan.FromSeconds(this._historyRecordInfo.CurrentPosition));
                    ToolTipService.SetToolTip(xRecordText, _historyRecordInfo.ProgramTitle);
                    xChannelImage.Source = util.GetImage(_historyRecordInfo.ImgUrl);

                    // Built purely from the record's own fields, so it is ready at once, before
                    // any detail arrives.
                    ChannelInfo channelInfo = new ChannelInfo(_historyRecordInfo.VID, _historyRecordInfo.Title, _historyRecordInfo.PlayLink, _historyRecordInfo.ImgUrl, _historyRecordInfo.Bitrate, _historyRecordInfo.IsHD, _historyRecordInfo.IsRecommand, _historyRecordInfo.IsNew, _historyRecordInfo.Is3D, _historyRecordInfo.ResolutionWidth, _historyRecordInfo.ResolutionHeight, _historyRecordInfo.TypeID);
                    _channelInfo = channelInfo;

                    ChannelDetailFactory channelDetailFactory = new ChannelDetailFactory();
                    channelDetailFactory.GetChannelDetailByVIDSucceed += new ChannelDetailFactory.GetChannelDetailByVIDSucceedEventHandler(channelDetailFactory_GetChannelDetailByVIDSucceed);
                    // Each assignment creates a new factory and a new request. The handler below
                    // decides which answer is kept.
                    channelDetailFactory.GetChannelDetailAsync(channelInfo.VID);
                    // The Tag holds the channel, but the click handler reads the _channelInfo
                    // field instead.
                    xChannelInfoButton.Tag = channelInfo;
                    // 先移除再添加，记录多次设置时单击也只引发一次
                    xChannelInfoButton.Click -= new RoutedEventHandler(xChannelInfoButton_Click);
                    xChannelInfoButton.Click += new RoutedEventHandler(xChannelInfoButton_Click);
                }
                catch (Exception ex)
                {
                    // After a failure, the texts and image may be partly updated, and _channelInfo
                    // may still belong to the previous record.
                    LogManager.Ins.Log("HistoryRecordItem Set HistoryRecordInfo Exception " + ex);
                }
            }
        }

        public ChannelDetailInfo ChannelDetailInfo
        {
            set
            {
                _channelDetailInfo = value;
            }
        }

        public ChannelInfo ChannelInfo
        {
            set
            {
                _channelInfo = value;
            }
        }

        private void channelDetailFactory_GetChannelDetailByVIDSucceed(object sender, ChannelDetailInfo channelDetailInfo)
        {
            // 之前的记录所发请求晚到时，其详情不属于当前记录，不予保存
            if (channelDetailInfo == null || channelDetailInfo.VID == _historyRecordInfo.VID)
            {
                // A null answer is stored too, which clears any detail kept earlier.
                _channelDetailInfo = channelDetailInfo;
            }
        }

        public ModeEnum Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                // _mode starts at Simple, the enum's first value. Assigning Simple before any
                // change therefore returns here, and the XAML's initial visibility stays in
                // effect.
                if (_mode == value)
                    return;

                _mode = value;

                switch (_mode)
                {
                    case ModeEnum.Simple:
                        xSimpleLayoutRoot.Visibility = Visibility.Visible;
                        xFullLayoutRoot.Visibility = Visibility.Collapsed;
                        break;
                    case ModeEnum.Full:
                        xSimpleLayoutRoot.Visibility = Visibility.Collapsed;
                        xFullLayoutRoot.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
        }

        public int No
        {
            get
            {
                return _no;
            }
            set
            {
                _no = value;
                // Both layouts show the same number, so they stay in step.
                xNoText.Text = _no.ToString();
                xSimpleNoText.Text = _no.ToString();
            }
        }

        #endregion

        #region Methods
        private void xChannelInfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (HistoryRecordInfoClick != null)
            {
                HistoryRecordInfoClick(this, _channelInfo, _channelDetailInfo, _historyRecordInfo);
            }
        }

        private void xHistoryRecordImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (HistoryRecordDetailPlayClick != null)
            {
                // ProgramIndex is read from the record, so the receiver can resume the episode
                // that was being watched.
                HistoryRecordDetailPlayClick(this, _channelInfo, _channelDetailInfo, _historyRecordInfo.ProgramIndex, _historyRecordInfo);
            }
        }

        private void xHistoryRecordButton_Click(object sender, RoutedEventArgs e)
        {
            if (HistoryRecordDetailPlayClick != null)
            {
                HistoryRecordDetailPlayClick(this, _channelInfo, _channelDetailInfo, _historyRecordInfo.ProgramIndex, _historyRecordInfo);
            }
        }

        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Keyboard navigation gets the same expanded view as hovering.
            Mode = ModeEnum.Full;
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            Mode = ModeEnum.Simple;
            base.OnLostFocus(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            Mode = ModeEnum.Full;
            Focus();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving returns to the compact layout while focus can remain, so keys still reach
            // this item until focus moves elsewhere.
            Mode = ModeEnum.Simple;
            base.OnMouseLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter checks that a record is set. The click handlers above read
                    // ProgramIndex without that check.
                    if (HistoryRecordPlayClick != null && _historyRecordInfo != null)
                    {
                        HistoryRecordPlayClick(this, _historyRecordInfo);
                    }
                    break;
                // Mirrors the info button with the same cached fields, so the detail may be null
                // if the lookup has not answered.
                case Key.I:
                    if (HistoryRecordInfoClick != null)
                    {
                        HistoryRecordInfoClick(this, _channelInfo, _channelDetailInfo, _historyRecordInfo);
                    }
                    break;
                default:
                    break;
            }
            // Handled is left unset here for both handled keys.
            base.OnKeyDown(e);
        }
        #endregion

        #region Variables
        /// <summary>
        /// Defaults to Simple and changes only through the Mode setter, which also toggles the two
        /// layouts.
        /// </summary>
        private ModeEnum _mode;
        private HistoryRecordInfo _historyRecordInfo;
        private int _no;
        /// <summary>
        /// Stays null until a detail lookup succeeds for the current VID, unless the
        /// ChannelDetailInfo setter assigns it.
        /// </summary>
        private ChannelDetailInfo _channelDetailInfo;
        private ChannelInfo _channelInfo;
        #endregion

        public enum ModeEnum
        {
            /// <summary>
            /// The compact single-line view shown when the item is neither hovered nor focused.
            /// </summary>
            Simple,
            Full,
        }
    }
}
