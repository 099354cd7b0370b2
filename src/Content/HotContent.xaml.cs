/*
 * Shows a ranked list of hot channels for one category, sized to however many 34-pixel rows fit in
 * the border, and lets the user open a detail panel over it or play a channel. Setting HotType, or
 * a resize that changes the row count, calls StartInitData, which asks a ChannelFactory for that
 * many ranked channels. The success handler then rebuilds the list panel and sets the header text.
 * Play and detail clicks from the rows and from the detail panel are re-raised through this
 * control's own events with itself as sender, and Close asks the parent to dismiss it. Fetching
 * waits until Loaded has run and a positive row count is known.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;
using valvotec.sl.client.Log;
using System.Windows.Shapes;
using valvotec.sl.client.Controls;

namespace valvotec.sl.client.Content
{
    /// <summary>
    /// 频道列表--热门--权重
    /// </summary>
    public partial class HotContent : SceneUserControl
    {
        #region 事件
        /// <summary>
        /// Raised both when a row's play button is clicked and when the detail panel raises its own
        /// ChannelPlayClick, and the sender is always this control.
        /// </summary>
        public delegate void ChannelPlayClickEventHandler(object sender, ChannelInfo channelInfo);
        public event ChannelPlayClickEventHandler ChannelPlayClick;
        /// <summary>
        /// Only forwarded from the detail panel, with selectIndex passed through unchanged.
        /// </summary>
        public delegate void ChannelDetailPlayClickEventHandler(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex);
        public event ChannelDetailPlayClickEventHandler ChannelDetailPlayClick;
        /// <summary>
        /// Raised by the close button, or by Backspace when no detail panel is open.
        /// </summary>
        public delegate void CloseEventHandler(object sender);
        public event CloseEventHandler Close;
        #endregion

        /// <summary>
        /// Set in the Loaded handler. Until then StartInitData only logs and returns, so a HotType
        /// assigned before loading just stores the value.
        /// </summary>
        private bool _is_loaded = false;
        /// <summary>
        /// 初始过的YCount的数，如果没有改变，就不再重新加载
        /// </summary>
        private int _yOldCount = 0;
        /// <summary>
        /// 节目单表格数量
        /// </summary>
        private int _yCount = 0;
        /// <summary>
        /// 热门类型 1 - 电影 2 - 电视剧 3 - 动漫 4 - 综艺 5 - 体育 6 - 资讯 7 - 游戏
        /// </summary>
        private int _hot_type = 1;
        /// <summary>
        /// 最近一次请求的工厂，新请求发出时取消它
        /// </summary>
        private ChannelFactory _channelFactory;

        public HotContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every assignment starts a new fetch, even when the value is unchanged, and the header
        /// text only follows the new type once that fetch succeeds.
        /// </summary>
        public int HotType
        {
            get { return _hot_type; }
            set
            {
                _hot_type = value;
                StartInitData();
            }
        }

        /// <summary>
        /// Backspace goes to the detail panel first while it is visible, and only closes this
        /// control when it is not.
        /// </summary>
        public void DoBackSpaceKeyDown()
        {
            if (xChannelDetailContent.Visibility == Visibility.Visible)
            {
                xChannelDetailContent.DoBackSpaceKeyDown();
            }
            else
            {
                if (Close != null)
                {
                    //通知父控件释放掉并隐藏
                    Close(this);
                }
            }
        }

        /// <summary>
        /// Hides the inherited property, so only assignments made through a HotContent reference
        /// also collapse the detail panel. Showing or hiding the control this way always returns it
        /// to list mode.
        /// </summary>
        new public Visibility Visibility
        {
            get { return base.Visibility; }
            set
            {
                base.Visibility = value;
                SetChannelDetailContentIsVisibility(false);
            }
        }
        #region LayoutRoot_
        /// <summary>
        /// Hooks the detail panel's events and empties the list panel before any data arrives. It
        /// does not fetch, because the row count comes from SizeChanged.
        /// </summary>
        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            _is_loaded = true;
            this.xChannelDetailContent.Close += new ChannelDetailContent.CloseEventHandler(xChannelDetailContent_Close);
            this.xChannelDetailContent.ChannelPlayClick += new ChannelDetailContent.ChannelPlayClickEventHandler(xChannelDetailContent_ChannelPlayClick);
            this.xChannelDetailContent.ChannelDetailPlayClick += new ChannelDetailContent.ChannelDetailPlayClickEventHandler(xChannelDetailContent_ChannelDetailPlayClick);
            xHotChannelListPanel.Children.Clear();
        }
        /// <summary>
        /// Opens or closes the detail panel together with the gray overlay rectangle behind it. In
        /// both cases xGridMain is made hit-testable first, then util.SetControlIsHitTestVisible is
        /// called with the opposite of isShowContent.
        /// </summary>
        private void SetChannelDetailContentIsVisibility(bool isShowContent)
        {
            if (isShowContent)
            {
                xChannelDetailContent.Visibility = Visibility.Visible;
                xGrayRect.Visibility = Visibility.Visible;
                xGridMain.IsHitTestVisible = true;
                //如果把回车控制权给了详情面板则使用详情面板的焦点控制
                util.SetControlIsHitTestVisible(xGridMain, false);
            }
            else
            {
                xChannelDetailContent.Visibility = Visibility.Collapsed;
                xGrayRect.Visibility = Visibility.Collapsed;
                xGridMain.IsHitTestVisible = true;
                //如果现在没有详情面板显示则使用页面自己的焦点控制
                util.SetControlIsHitTestVisible(xGridMain, true);
            }
        }
        private void StartInitData()
        {
            if (!_is_loaded)
            {
                LogManager.Ins.DebugLog("页面还没有加载完成，不能开始初始化数据");
                return;
            }
            // Zero rows means no size has been measured yet or the panel is under 102 px tall, and a
            // negative count means the panel is shorter than its header, so no request is made.
            if (_yCount <= 0)
            {
                LogManager.Ins.DebugLog("页面数据表格容量为0，不能开始初始化数据");
                return;
            }
            LogManager.Ins.Log("ChanenlListContent StartInitData");
            try
            {
                // A new factory with its own handlers is created on every call. The previous
                // request is cancelled, so only the latest one can fill the panel.
                ChannelFactory channelFactory = new ChannelFactory();
                channelFactory.GetChannelsByRankSucceed += new ChannelFactory.GetChannelsByRankSucceedEventHandler(channelFactory_GetChannelsByRankSucceed);
                channelFactory.GetChannelsByRankFailed += new ChannelFactory.GetChannelsByRankFailedEventHandler(channelFactory_GetChannelsByRankFailed);
                // The previous factory is cancelled only after this request has been issued, and
                // the new one then takes its place in _channelFactory.
                channelFactory.GetChannelsByRankAsync(_hot_type, _yCount);
                if (_channelFactory != null)
                {
                    _channelFactory.Cancel();
                }
                _channelFactory = channelFactory;
            }
            catch (Exception exc)
            {
                // If anything above throws, the exception is logged and _channelFactory still
                // refers to the earlier request.
                LogManager.Ins.Log("StartInitData() Error " + exc);
            }
        }
        /// <summary>
        /// Failures are ignored, so the panel keeps whatever rows it showed before.
        /// </summary>
        private void channelFactory_GetChannelsByRankFailed(object sender, Exception exc)
        {
        }
        private void channelFactory_GetChannelsByRankSucceed(object sender, List<ChannelInfo> channelInfos)
        {
            LogManager.Ins.Log("HotContent GetChannelsByRankAsync 数据下载成功");
            // A null or empty result returns before the panel is cleared, leaving the previous
            // rows and header text in place.
            if (channelInfos == null || channelInfos.Count == 0)
            {
                LogManager.Ins.Log("HotContent 因为 channelInfos.Count == 0上 导致无法显示数据 ");
                return;
            }
            xHotChannelListPanel.Children.Clear();
            // Each channel adds two children: a 372-wide row built with its 1-based position (i +
            // 1), then a 1-pixel white rectangle as a separator. So 10 channels give 20 children.
            for (int i = 0; i < channelInfos.Count; i++)
            {
                ChannelHorzizonItem item = new ChannelHorzizonItem(channelInfos[i], i+1);
                item.Name = "xItem" + i;
                item.Width = 372;
                item.ChannelPlayClick += new ChannelHorzizonItem.ChannelPlayClickEventHandler(xChannelHorzizonItem_ChannelPlayClick);
                item.ChannelDetailInfoClick += new ChannelHorzizonItem.ChannelDetailInfoClickEventHandler(xChannelHorzizonItem_ChannelDetailInfoClick);
                xHotChannelListPanel.Children.Add(item);
                Rectangle rect = new Rectangle();
                rect.Fill = new SolidColorBrush(Colors.White);
                rect.Height = 1;
                xHotChannelListPanel.Children.Add(rect);
            }
            // The header text follows _hot_type as it is when the response arrives. Values outside
            // 1 to 7 leave the previous text.
            switch (_hot_type)
            {
                case 1:
                    this.xHotTypeText.Text = "电影";
                    break;
                case 2:
                    this.xHotTypeText.Text = "电视剧";
                    break;
                case 3:
                    this.xHotTypeText.Text = "动漫";
                    break;
                case 4:
                    this.xHotTypeText.Text = "综艺";
                    break;
                case 5:
                    this.xHotTypeText.Text = "体育";
                    break;
                case 6:
                    this.xHotTypeText.Text = "资讯";
                    break;
                case 7:
                    this.xHotTypeText.Text = "游戏";
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Passes the clicked channel to the detail panel before showing it.
        /// </summary>
        private void xChannelHorzizonItem_ChannelDetailInfoClick(object sender, ChannelInfo channelInfo)
        {
            //将当前的频道信息发送给 xChannelDetailContent 对象
            xChannelDetailContent.ChannelInfo = channelInfo;
            SetChannelDetailContentIsVisibility(true);
        }
        private void xChannelHorzizonItem_ChannelPlayClick(object sender, ChannelInfo channelInfo)
        {
            if (ChannelPlayClick != null)
            {
                ChannelPlayClick(this, channelInfo);
            }
        }
        private void xChannelDetailContent_ChannelDetailPlayClick(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex)
        {
            if (ChannelDetailPlayClick != null)
            {
                ChannelDetailPlayClick(this, channelDetailInfo, selectIndex);
            }
        }
        private void xLayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LogManager.Ins.Log("ChanenlListContent LayoutRoot大小改变 " + this.xHotBorder.ActualWidth + " " + this.xHotBorder.ActualHeight);
            // Subtracting 68 pixels and dividing by a 34-pixel row height gives the row count. For
            // a border 442 pixels high, (442 - 68) / 34 = 11 rows are requested.
            _yCount = (((int)this.xHotBorder.ActualHeight) - 68) / 34;
            // Fetching only when the count differs means resizes within the same 34-pixel band
            // don't reload. _yOldCount is updated whether or not a fetch was actually started.
            if (_yCount != _yOldCount)
            {
                StartInitData();
            }
            _yOldCount = _yCount;
        }
        #endregion

        private void xCloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (Close != null)
            {
                //通知父控件释放掉并隐藏
                Close(this);
            }
        }
        /// <summary>
        /// Returning from the detail panel hands control back to the list.
        /// </summary>
        private void xChannelDetailContent_Close(object sender)
        {
            SetChannelDetailContentIsVisibility(false);
        }
        private void xChannelDetailContent_ChannelPlayClick(object sender, ChannelInfo channelInfo)
        {
            if (ChannelPlayClick != null)
            {
                ChannelPlayClick(this, channelInfo);
            }
        }
        #region GotFocus_LortFocus
        /// <summary>
        /// Both focus handlers set the same white border brush, so a focus change doesn't alter the
        /// border's look.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            xLayoutRoot.BorderBrush = new SolidColorBrush(Colors.White);
            base.OnGotFocus(e);
        }
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            xLayoutRoot.BorderBrush = new SolidColorBrush(Colors.White);
            base.OnLostFocus(e);
        }
        #endregion
    }
}
