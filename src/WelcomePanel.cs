/*
 * Runs a welcome screen made of a navigation bar, xWelcomeBar, and four content panels
 * (xWelcomeContent, xHotContent, xHistroryContent, xFavContent), and SetMode shows exactly one
 * panel for each of the four bar types it handles. Choices on the bar switch panels through
 * SetMode. A panel's Close event collapses that panel and sets the bar type to None. Play clicks
 * from the panels are raised again with this control as sender. The back key and swipes close the
 * visible panel, or raise Close when no panel is visible. The Visibility and IsPlaying setters
 * decide which panels are collapsed when the screen is shown or hidden, and all child events are
 * wired in xLayoutRoot_Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using valvotec.sl.client.Controls;
using valvotec.sl.client.Content;
using valvotec.sl.client.Log;
using valvotec.sl.client.Entity;

namespace valvotec.sl.client
{
    /// <summary>
    /// 开机画面
    /// </summary>
    public partial class WelcomePanel : SceneUserControl
    {
        #region 事件

        /// <summary>
        /// These events carry the panels' play requests outward with this control as sender, and
        /// each forwarding handler below checks for null first, so a click with no subscriber does
        /// nothing.
        /// </summary>
        public delegate void ChannelPlayClickEventHandler(object sender, ChannelInfo channelInfo);
        public event ChannelPlayClickEventHandler ChannelPlayClick;
        public delegate void ChannelDetailPlayClickEventHandler(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex);
        public event ChannelDetailPlayClickEventHandler ChannelDetailPlayClick;
        public delegate void HistoryRecoredPlayClickEventHandler(object sender, HistoryRecordInfo historyRecordInfo);
        public event HistoryRecoredPlayClickEventHandler HistoryRecordPlayClick;
        public delegate void HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler(object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, int programIndex, HistoryRecordInfo historyRecordInfo);
        public event HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler HistoryRecordDetailPlayClick;

        public delegate void CloseEventHandler(object sender);
        /// <summary>
        /// Raised by the back key or a right swipe only when none of the four panels is visible.
        /// </summary>
        public event CloseEventHandler Close;

        #endregion

        public WelcomePanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read by the Visibility setter to pick its branch, and copied to the bar each time
        /// IsPlaying is set.
        /// </summary>
        private bool _isPlaying = false;
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { _isPlaying = value; xWelcomeBar.IsPlaying = value; }
        }

        /// <summary>
        /// Declared with new, so this logic runs only when the property is set through a
        /// WelcomePanel reference; setting it through a base-typed reference changes
        /// base.Visibility without resetting the bar or the panels.
        /// </summary>
        public new Visibility Visibility
        {
            get
            {
                return  base.Visibility;
            }
            set
            {
                    // Called on every set, even when the new value equals the current one.
                    xWelcomeBar.SetReset();

                    if (!_isPlaying)
                    {
                        // When nothing is playing, the bar type becomes Recommand on every set, so
                        // that a later left swipe over an empty screen runs SetMode(Recommand) and
                        // opens the recommended panel.
                        xWelcomeBar.WelcomeType = WelcomeBar.WelcomeTypeEnum.Recommand;
                        if (base.Visibility == Visibility.Visible && value == Visibility.Collapsed)
                        {
                            // The bar's own SetMode runs only on a Visible to Collapsed change; if
                            // the value does not change, this step and the panel collapse below
                            // are both skipped.
                            xWelcomeBar.SetMode();
                        }
                        // On Collapsed to Visible the screen shows with every panel collapsed, so
                        // only the bar appears until the user opens a panel.
                        if (base.Visibility == Visibility.Collapsed && value == Visibility.Visible)
                        {
                            if (xWelcomeContent.Visibility == Visibility.Visible) { xWelcomeContent.Visibility = Visibility.Collapsed; }
                            if (xHotContent.Visibility == Visibility.Visible) { xHotContent.Visibility = Visibility.Collapsed; }
                            if (xHistroryContent.Visibility == Visibility.Visible) { xHistroryContent.Visibility = Visibility.Collapsed; }
                            if (xFavContent.Visibility == Visibility.Visible) { xFavContent.Visibility = Visibility.Collapsed; }
                        }
                    }

                    else
                    {
                        // While playing the bar is reset a second time and its type is left as it
                        // was.
                        xWelcomeBar.SetReset();

                        // While playing, all panels are collapsed on both transitions, so any open
                        // panel is closed whichever way visibility changes.
                        if (base.Visibility == Visibility.Visible && value == Visibility.Collapsed)
                        {
                            if (xWelcomeContent.Visibility == Visibility.Visible) { xWelcomeContent.Visibility = Visibility.Collapsed; }
                            if (xHotContent.Visibility == Visibility.Visible) { xHotContent.Visibility = Visibility.Collapsed; }
                            if (xHistroryContent.Visibility == Visibility.Visible) { xHistroryContent.Visibility = Visibility.Collapsed; }
                            if (xFavContent.Visibility == Visibility.Visible) { xFavContent.Visibility = Visibility.Collapsed; }
                        }
                        if (base.Visibility == Visibility.Collapsed && value == Visibility.Visible)
                        {
                            if (xWelcomeContent.Visibility == Visibility.Visible) { xWelcomeContent.Visibility = Visibility.Collapsed; }
                            if (xHotContent.Visibility == Visibility.Visible) { xHotContent.Visibility = Visibility.Collapsed; }
                            if (xHistroryContent.Visibility == Visibility.Visible) { xHistroryContent.Visibility = Visibility.Collapsed; }
                            if (xFavContent.Visibility == Visibility.Visible) { xFavContent.Visibility = Visibility.Collapsed; }
                        }
                    }

                    // The base value is assigned last because every check above compares the old
                    // base.Visibility with the incoming value.
                    base.Visibility = value;
            }
        }

        #region 遥控器处理

        /// <summary>
        /// Checks the panels in a fixed order and gives the key to the first visible one, which may
        /// then raise its own Close, handled further below. Close is raised on this control only
        /// when no panel is visible.
        /// </summary>
        public void DoBackSpaceKeyDown()
        {
            if (xWelcomeContent.Visibility == Visibility.Visible) { xWelcomeContent.DoBackSpaceKeyDown(); }
            else if (xHotContent.Visibility == Visibility.Visible) { xHotContent.DoBackSpaceKeyDown(); }
            else if (xHistroryContent.Visibility == Visibility.Visible) { xHistroryContent.DoBackSpaceKeyDown(); }
            else if (xFavContent.Visibility == Visibility.Visible) { xFavContent.DoBackSpaceKeyDown(); }
            else { if (Close != null) { Close(this); } }
        }

        /// <summary>
        /// True when any of the four panels is visible.
        /// </summary>
        public bool IsShowContent
        {
            get 
            {
                if (xWelcomeContent.Visibility == Visibility.Visible) { return true; }
                else if (xHotContent.Visibility == Visibility.Visible) { return true; }
                else if (xHistroryContent.Visibility == Visibility.Visible) { return true; }
                else if (xFavContent.Visibility == Visibility.Visible) { return true; }
                else { return false; }
            }
            set 
            {
                // With false, the bar type becomes None, but SetMode(None) falls to its default
                // branch and changes no panel's visibility.
                if (!value)
                {
                    xWelcomeBar.WelcomeType = WelcomeBar.WelcomeTypeEnum.None;
                    SetMode(WelcomeBar.WelcomeTypeEnum.None);
                }
                else
                {
                    // With true, the bar goes to Recommand and the recommended panel is shown
                    // while the other three are collapsed.
                    xWelcomeBar.WelcomeType = WelcomeBar.WelcomeTypeEnum.Recommand;
                    SetMode(WelcomeBar.WelcomeTypeEnum.Recommand);
                }
            }
        }

        #endregion

        #region 滑动手势

        /// <summary>
        /// Every direction is logged, but only Left and Right change panels here; any other
        /// direction is only passed on to the Fav or History panel below.
        /// </summary>
        public void DoSinleFingerGusture(SingleFingerGestureEventArgs e)
        {
            LogManager.Ins.Log("WelcomePanel.DoSinleFingerGusture " + e.Direction.ToString());

            switch (e.Direction)
            {
                case SingleFingerGestureEventArgs.SingleFingerGestureDrirection.Left:
                    {
                        // Left acts only when no panel is showing. It re-shows the panel that
                        // matches the bar's current type, and falls back to Recommand when the
                        // bar is on None.
                        if (xWelcomeContent.Visibility == Visibility.Collapsed && xHotContent.Visibility == Visibility.Collapsed
                            && xHistroryContent.Visibility == Visibility.Collapsed && xFavContent.Visibility == Visibility.Collapsed)
                        {
                            // Example: after a panel's Close handler the bar type is None, so this
                            // branch sets it to Recommand and opens the recommended panel. After a
                            // right swipe the type is unchanged, and the same panel comes back.
                            if (xWelcomeBar.WelcomeType == WelcomeBar.WelcomeTypeEnum.None)
                            {
                                xWelcomeBar.WelcomeType = WelcomeBar.WelcomeTypeEnum.Recommand;
                                SetMode(WelcomeBar.WelcomeTypeEnum.Recommand);
                            }
                            else
                            {
                                SetMode(xWelcomeBar.WelcomeType);
                            }
                        }
                    }
                    break;
                // Collapses only the first visible panel in the fixed order and leaves the bar
                // type as it is. With nothing visible it raises Close instead.
                case SingleFingerGestureEventArgs.SingleFingerGestureDrirection.Right:
                    {
                        if (xWelcomeContent.Visibility == Visibility.Visible) { xWelcomeContent.Visibility = Visibility.Collapsed; }
                        else if (xHotContent.Visibility == Visibility.Visible) { xHotContent.Visibility = Visibility.Collapsed; }
                        else if (xHistroryContent.Visibility == Visibility.Visible) { xHistroryContent.Visibility = Visibility.Collapsed; }
                        else if (xFavContent.Visibility == Visibility.Visible) { xFavContent.Visibility = Visibility.Collapsed; }
                        else { if (Close != null) { Close(this); } }
                    }
                    break;
            }

            // Runs after the switch, so a left swipe that has just opened the Fav or History panel
            // is also handed to that panel. A right swipe that collapsed it is not passed on. The
            // welcome and hot panels never get gestures from here.
            if (xFavContent.Visibility == Visibility.Visible) { xFavContent.DoSinleFingerGusture(e); }
            else if (xHistroryContent.Visibility == Visibility.Visible) { xHistroryContent.DoSinleFingerGusture(e); }
        }

        #endregion

        #region 事件处理只向下传递一层

        /// <summary>
        /// Subscriptions are added each time this Loaded handler runs. Events raised by the
        /// children before it runs are not forwarded.
        /// </summary>
        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            //导航条
            xWelcomeBar.WelcomeTypeSelect += new Controls.WelcomeBar.WelcomeTypeSelectHandler(xWelcomeBar_WelcomeTypeSelect);
            xWelcomeBar.HotTypeSelect += new WelcomeBar.HotTypeSelectHandler(xWelcomeBar_HotTypeSelect);

            
            //返回事件注册
            xWelcomeContent.Close += new Content.WelcomeContent.CloseEventHandler(xWelcomeContent_Close);
            xHotContent.Close += new Content.HotContent.CloseEventHandler(xHotContent_Close);
            xHistroryContent.Close += new Content.HistoryContent.CloseEventHandler(xHistroryContent_Close);
            xFavContent.Close += new Content.ChannelListContent.CloseEventHandler(xFavContent_Close);

            //频道播放
            xWelcomeContent.ChannelPlayClick += new Content.WelcomeContent.ChannelPlayClickEventHandler(xRootLayout_ChannelPlayClick);
            xWelcomeContent.ChannelDetailPlayClick += new Content.WelcomeContent.ChannelDetailPlayClickEventHandler(xRootLayout_ChannelDetailPlayClick);

            xHotContent.ChannelPlayClick += new Content.HotContent.ChannelPlayClickEventHandler(xRootLayout_ChannelPlayClick);
            xHotContent.ChannelDetailPlayClick += new Content.HotContent.ChannelDetailPlayClickEventHandler(xRootLayout_ChannelDetailPlayClick);

            //播放头
            xHistroryContent.HistoryRecordPlayClick += new Content.HistoryContent.HistoryRecoredPlayClickEventHandler(xRootLayout_HistoryRecordPlayClick);
            xHistroryContent.HistoryRecordDetailPlayClick += new Content.HistoryContent.HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler(xHistroryContent_HistoryRecordDetailPlayClick);
            xHistroryContent.ChannelDetailPlayClick += new Content.HistoryContent.ChannelDetailPlayClickEventHandler(xRootLayout_ChannelDetailPlayClick);

            xFavContent.ChannelPlayClick += new Content.ChannelListContent.ChannelPlayClickEventHandler(xRootLayout_ChannelPlayClick);
            xFavContent.ChannelDetailPlayClick += new Content.ChannelListContent.ChannelDetailPlayClickEventHandler(xRootLayout_ChannelDetailPlayClick);
        }

        void xHistroryContent_HistoryRecordDetailPlayClick(object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, int programIndex, HistoryRecordInfo historyRecordInfo)
        {
            // Passes all four values through unchanged and puts this control in place of the
            // history panel as sender.
            if (HistoryRecordDetailPlayClick != null) { HistoryRecordDetailPlayClick(this, channelInfo, channelDetailInfo, programIndex , historyRecordInfo); }
        }
        /// <summary>
        /// Sets HotType before the hot panel is made visible. This does not go through SetMode, so
        /// the other panels keep their current visibility.
        /// </summary>
        void xWelcomeBar_HotTypeSelect(object sender, int typdID)
        {
            xHotContent.HotType = typdID;
            xHotContent.Visibility = Visibility.Visible;
        }

        void xRootLayout_HistoryRecordPlayClick(object sender, HistoryRecordInfo historyRecordInfo)
        {
            if (HistoryRecordPlayClick != null) { HistoryRecordPlayClick(this, historyRecordInfo); }
        }

        /// <summary>
        /// Shared by all four panels, so subscribers cannot tell from the sender which panel the
        /// click came from.
        /// </summary>
        void xRootLayout_ChannelDetailPlayClick(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex)
        {
            if (ChannelDetailPlayClick != null) { ChannelDetailPlayClick(this, channelDetailInfo, selectIndex); }
        }

        /// <summary>
        /// Shared by the welcome, hot and fav panels.
        /// </summary>
        void xRootLayout_ChannelPlayClick(object sender, ChannelInfo channelInfo)
        {
            if (ChannelPlayClick != null) { ChannelPlayClick(this, channelInfo); }
        }

        #endregion

        #region 内容页与导航条的处理

        void xWelcomeBar_WelcomeTypeSelect(object sender, WelcomeBar.WelcomeTypeEnum welcomeType)
        {
            // A choice on the bar goes straight to SetMode; the bar itself keeps track of which
            // type it has selected.
            SetMode(welcomeType);
        }

        /// <summary>
        /// For Recommand, Hot, History and Fav, exactly one panel is made visible and the other
        /// three are collapsed. None and any other value fall to default and leave every panel as
        /// it is.
        /// </summary>
        private void SetMode(WelcomeBar.WelcomeTypeEnum welcomeType)
        {
            switch (welcomeType)
            {
                case WelcomeBar.WelcomeTypeEnum.Recommand:
                    {
                        xWelcomeContent.Visibility = Visibility.Visible;
                        xHotContent.Visibility = Visibility.Collapsed;
                        xHistroryContent.Visibility = Visibility.Collapsed;
                        xFavContent.Visibility = Visibility.Collapsed;
                    }
                    break;
                case WelcomeBar.WelcomeTypeEnum.Hot:
                    {
                        xWelcomeContent.Visibility = Visibility.Collapsed;
                        xHotContent.Visibility = Visibility.Visible;
                        xHistroryContent.Visibility = Visibility.Collapsed;
                        xFavContent.Visibility = Visibility.Collapsed;
                    }
                    break;
                case WelcomeBar.WelcomeTypeEnum.History:
                    {
                        xWelcomeContent.Visibility = Visibility.Collapsed;
                        xHotContent.Visibility = Visibility.Collapsed;
                        xHistroryContent.Visibility = Visibility.Visible;
                        xFavContent.Visibility = Visibility.Collapsed;
                    }
                    break;
                case WelcomeBar.WelcomeTypeEnum.Fav:
                    {
                        xWelcomeContent.Visibility = Visibility.Collapsed;
                        xHotContent.Visibility = Visibility.Collapsed;
                        xHistroryContent.Visibility = Visibility.Collapsed;
                        xFavContent.Visibility = Visibility.Visible;
                        // Forces an immediate layout pass on the fav panel right after it becomes
                        // visible, rather than waiting for the next layout cycle.
                        xFavContent.UpdateLayout();
                    }
                    break;
                default:
                    break;
            }
        }

        void xWelcomeContent_Close(object sender)
        {
            xWelcomeContent.Visibility = Visibility.Collapsed;
            // Setting the type to None makes a later left swipe on an empty screen open the
            // recommended panel rather than this one. The same holds for the three Close handlers
            // below.
            xWelcomeBar.WelcomeType = WelcomeBar.WelcomeTypeEnum.None;
        }

        void xHotContent_Close(object sender)
        {
            xHotContent.Visibility = Visibility.Collapsed;
            xWelcomeBar.WelcomeType = WelcomeBar.WelcomeTypeEnum.None;
        }

        void xHistroryContent_Close(object sender)
        {
            xHistroryContent.Visibility = Visibility.Collapsed;
            xWelcomeBar.WelcomeType = WelcomeBar.WelcomeTypeEnum.None;
        }

        void xFavContent_Close(object sender)
        {
            xFavContent.Visibility = Visibility.Collapsed;
            xWelcomeBar.WelcomeType = WelcomeBar.WelcomeTypeEnum.None;
        }

        #endregion
    }
}
