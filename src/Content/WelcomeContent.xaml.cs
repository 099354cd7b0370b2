/*
 * Shows a grid of channel tiles sized to the space available, filled by a rank query on
 * ChannelFactory, with a detail panel that can overlay the grid. Loaded marks the control ready,
 * wires the detail panel's events and starts the first load. After that, SizeChanged reloads when
 * the number of whole 120 by 170 pixel cells changes, and the SelectType setter reloads for the
 * new rank type. Each load asks for as many channels as there are cells, and the success handler
 * rebuilds the grid row by row. Play clicks from tiles and from the detail panel are raised again
 * as this control's own events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valvotec.sl.client.Controls;
using valvotec.sl.client.Log;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;
using System.Collections.Generic;
using valvotec.sl.client.Content;

namespace valvotec.sl.client.Content
{
    public partial class WelcomeContent : SceneUserControl
    {
        /// <summary>
        /// Rank type passed to GetChannelsByRankAsync; it starts at 1 and is changed through
        /// SelectType.
        /// </summary>
        int _selectType = 1;
        /// <summary>
        /// Points at the factory of the most recent request, or at this first instance, so that
        /// StartInitData has something to cancel before it replaces it.
        /// </summary>
        ChannelFactory _channelFactory = new ChannelFactory();

        public event ChannelPlayClickEventHandler ChannelPlayClick;
        public event ChannelDetailPlayClickEventHandler ChannelDetailPlayClick;
        public event CloseEventHandler Close;

        public WelcomeContent()
        {
            InitializeComponent();
            _channelFactory.GetChannelsByRankSucceed += new ChannelFactory.GetChannelsByRankSucceedEventHandler(channelFactory_GetChannelsByRankSucceed);
            _channelFactory.GetChannelsByRankFailed += new ChannelFactory.GetChannelsByRankFailedEventHandler(channelFactory_GetChannelsByRankFailed);
            _channelFactory.GetChannelsByRankTimeout += new ChannelFactory.GetChannelsByRankTimeoutEventHandler(channelFactory_GetChannelsByRankTimeout);
        }

        /// <summary>
        /// Every set reloads, even when the value is the same; StartInitData ignores it until the
        /// control is loaded and has a non-zero cell count.
        /// </summary>
        public int SelectType
        {
            get
            {
                return _selectType;
            }
            set
            {
                _selectType = value;
                StartInitData();
            }
        }

        /// <summary>
        /// Backspace closes the innermost layer first: if the detail panel is showing, the key goes
        /// to it and Close is not raised.
        /// </summary>
        public void DoBackSpaceKeyDown()
        {
            if (xChannelDetailContent.Visibility == Visibility.Visible)
            {
                xChannelDetailContent.DoBackSpaceKeyDown();
                return;
            }

            if (Close != null)
            {
                Close(this);
            }
        }

        /// <summary>
        /// Hides the base property, so it applies only when the control is used through this type.
        /// Any set, visible or hidden, also collapses the detail panel.
        /// </summary>
        public new System.Windows.Visibility Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                base.Visibility = value;
                SetChannelDetailContentVisibility(false);
            }
        }

        private void xCloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (Close != null)
            {
                Close(this);
            }
        }

        /// <summary>
        /// StartInitData does nothing until this is set in Loaded.
        /// </summary>
        bool _is_loaded = false;
        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            _is_loaded = true;

            xChannelDetailContent.Close += new ChannelDetailContent.CloseEventHandler(xChannelDetailContent_Close);
            xChannelDetailContent.ChannelPlayClick += new ChannelDetailContent.ChannelPlayClickEventHandler(xChannelDetailContent_ChannelPlayClick);
            xChannelDetailContent.ChannelDetailPlayClick += new ChannelDetailContent.ChannelDetailPlayClickEventHandler(xChannelDetailContent_ChannelDetailPlayClick);

            xChannelListGrid.Children.Clear();
            // A size that arrived before Loaded was skipped by StartInitData, so the load starts
            // here.
            StartInitData();
        }

        void xChannelDetailContent_ChannelPlayClick(object sender, ChannelInfo channelInfo)
        {
            if (ChannelPlayClick != null)
            {
                ChannelPlayClick(this, channelInfo);
            }
        }

        /// <summary>
        /// Column and row counts from the last SizeChanged. The old pair lets a resize that keeps
        /// the same cell counts skip the reload.
        /// </summary>
        int _xOldCount = 0;
        int _yOldCount = 0;
        int _xCount = 0;
        int _yCount = 0;

        /// <summary>
        /// Number of channels requested per load; for example 4 columns by 3 rows asks for 12.
        /// </summary>
        int _page_capacity
        {
            get
            {
                return _xCount * _yCount;
            }
        }

        int _old_page_capacity
        {
            get
            {
                return _xOldCount * _yOldCount;
            }
        }

        private void xLayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LogManager.Ins.Log("ChanenlListContent LayoutRoot大小改变 " + xMainGrid.ActualWidth + " " + xMainGrid.ActualHeight);
            // The cast binds before the division, so a width of 500.7 becomes 500/120 = 4 columns
            // and a height of 520 becomes 3 rows.
            _xCount = (int)xChannelListGrid.ActualWidth / 120;
            _yCount = (int)xChannelListGrid.ActualHeight / 170;

            // A width change from 500 to 530 still gives 4 columns, so no new request is made.
            if (_xCount != _xOldCount || _yCount != _yOldCount)
            {
                StartInitData();
            }

            // Updated even when StartInitData returned early before Loaded; the Loaded handler
            // then starts the load itself.
            _xOldCount = _xCount;
            _yOldCount = _yCount;
        }

        private void StartInitData()
        {
            if (!_is_loaded)
            {
                LogManager.Ins.DebugLog("页面还没有加载完成，不能开始初始化数据");
                return;
            }

            // A list area narrower than 120 or shorter than 170 pixels gives a zero count, so no
            // request is sent.
            if (_xCount == 0 || _yCount == 0)
            {
                LogManager.Ins.DebugLog("页面数据表格容量为0，不能开始初始化数据");
                return;
            }

            LogManager.Ins.Log("ChanenlListContent StartInitData");

            try
            {
                // Each request subscribes a new factory to the same handlers. The previous request
                // is cancelled, so only the latest one can fill the grid.
                ChannelFactory factory = new ChannelFactory();
                factory.GetChannelsByRankSucceed += new ChannelFactory.GetChannelsByRankSucceedEventHandler(channelFactory_GetChannelsByRankSucceed);
                factory.GetChannelsByRankFailed += new ChannelFactory.GetChannelsByRankFailedEventHandler(channelFactory_GetChannelsByRankFailed);
                factory.GetChannelsByRankTimeout += new ChannelFactory.GetChannelsByRankTimeoutEventHandler(channelFactory_GetChannelsByRankTimeout);
                // The new request starts before the old factory is cancelled and replaced.
                factory.GetChannelsByRankAsync(_selectType, _page_capacity);
                _channelFactory.Cancel();
                _channelFactory = factory;
            }
            catch (Exception exp)
            {
                LogManager.Ins.Log("StartInitData() Error " + exp);
            }
        }

        /// <summary>
        /// Showing the panel adds the gray overlay and passes false for xMainGrid to
        /// util.SetControlIsHitTestVisible; hiding removes both and passes true.
        /// </summary>
        private void SetChannelDetailContentVisibility(bool isShowContent)
        {
            if (isShowContent)
            {
                xChannelDetailContent.Visibility = System.Windows.Visibility.Visible;
                xGrayRect.Visibility = System.Windows.Visibility.Visible;

                xMainGrid.IsHitTestVisible = true;
                util.SetControlIsHitTestVisible(xMainGrid, false);
            }
            else
            {
                xChannelDetailContent.Visibility = System.Windows.Visibility.Collapsed;
                xGrayRect.Visibility = System.Windows.Visibility.Collapsed;

                xMainGrid.IsHitTestVisible = true;
                util.SetControlIsHitTestVisible(xMainGrid, true);
            }
        }

        /// <summary>
        /// On a timeout the grid keeps whatever it showed before.
        /// </summary>
        private void channelFactory_GetChannelsByRankTimeout(object sender)
        {

        }

        /// <summary>
        /// On a failure the grid is also left as it was; the error is only logged.
        /// </summary>
        private void channelFactory_GetChannelsByRankFailed(object sender, Exception exp)
        {
            LogManager.Ins.DebugLog("数据获得失败，无法显示 " + exp);
        }

        private void channelFactory_GetChannelsByRankSucceed(object sender, List<ChannelInfo> channelInfos)
        {
            try
            {
                LogManager.Ins.Log("channelFactory_GetChannelsByRankSucceed Count=" + channelInfos.Count);

                // The old tiles are cleared and the rows and columns are rebuilt from the current
                // counts before the empty check. An empty result therefore leaves an empty grid of
                // the right shape.
                xChannelListGrid.Children.Clear();

                SetGrid();

                if (channelInfos.Count == 0)
                {
                    return;
                }

                // j is the next list index and always equals _xCount * i + k. With 4 columns, 3
                // rows and 10 channels, rows 0 and 1 take indices 0 to 7. Row 2 places 8 and 9,
                // then at k = 2 the test gives 11 > 10 and breaks. Channels beyond the cell count
                // are never placed.
                int j = 0;
                for (int i = 0; i < _yCount; ++i)
                {
                    for (int k = 0; k < _xCount; ++k)
                    {
                        if (_xCount * i + (k + 1) > channelInfos.Count)
                        {
                            break;
                        }

                        ChannelItem channelItem = new ChannelItem(channelInfos[j]);
                        // The name carries the list index, which keeps each tile's name distinct.
                        channelItem.Name = "cItems " + j;

                        channelItem.ChannelPlayClick += new ChannelItem.ChannelPlayClickEventHandler(xChannelItem_ChannelPlayClick);
                        channelItem.ChannelDetailInfoClick += new ChannelItem.ChannelDetailInfoClickEventHandler(xChannelItem_ChannelDetailInfoClick);

                        xChannelListGrid.Children.Add(channelItem);
                        Grid.SetRow(channelItem, i);
                        Grid.SetColumn(channelItem, k);

                        ++j;
                    }
                }
            }
            catch (Exception exp)
            {
                LogManager.Ins.Log("channelFactory_GetChannelsByRankSucceed Exception: " + exp);
            }
        }

        /// <summary>
        /// A RowDefinition or ColumnDefinition has a default size of one star, so the cells share
        /// the grid space equally.
        /// </summary>
        private void SetGrid()
        {
            xChannelListGrid.RowDefinitions.Clear();
            for (int i = 0; i < _yCount; ++i)
            {
                xChannelListGrid.RowDefinitions.Insert(i,
                    new System.Windows.Controls.RowDefinition());
            }

            xChannelListGrid.ColumnDefinitions.Clear();
            for (int i = 0; i < _xCount; ++i)
            {
                xChannelListGrid.ColumnDefinitions.Insert(i,
                    new System.Windows.Controls.ColumnDefinition());
            }
        }

        /// <summary>
        /// The panel gets its ChannelInfo before it is shown.
        /// </summary>
        private void xChannelItem_ChannelDetailInfoClick(object sender, ChannelInfo channelInfo)
        {
            xChannelDetailContent.ChannelInfo = channelInfo;
            SetChannelDetailContentVisibility(true);
        }

        /// <summary>
        /// A tile's play click is raised again with this control as the sender.
        /// </summary>
        private void xChannelItem_ChannelPlayClick(object sender, ChannelInfo channelInfo)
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

        /// <summary>
        /// Raised when the detail panel closes itself; hiding it also restores input to the main
        /// grid.
        /// </summary>
        private void xChannelDetailContent_Close(object sender)
        {
            SetChannelDetailContentVisibility(false);
        }

        /// <summary>
        /// Focus gain and focus loss both set a white border brush.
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

        #region 定义回调
        /// <summary>
        /// Signatures of the three public events above.
        /// </summary>
        public delegate void ChannelPlayClickEventHandler(object sender, ChannelInfo channelInfo);
        public delegate void ChannelDetailPlayClickEventHandler(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex);
        public delegate void CloseEventHandler(object sender);
        #endregion
    }
}
