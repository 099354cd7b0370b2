/*
 * Shows the viewing history as a paged list with a detail overlay, and passes play and close
 * requests on to its owner. History is read into _historyRecords when the layout loads and again
 * each time Visibility is set. InitDataToContent works out rows per page from the border height
 * and counts the pages, and ShowData builds the rows for _pageIndex. Buttons, the slider,
 * gestures, keys and the wheel all move _pageIndex and call ShowData. Play clicks from rows and
 * from the overlay are raised again as this control's own events, with this control as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using valvotec.sl.client.Controls;
using valvotec.sl.client.Entity;

namespace valvotec.sl.client.Content
{
    public partial class HistoryContent : SceneUserControl
    {

        //播放记录按钮按下事件委托
        public delegate void HistoryRecoredPlayClickEventHandler(object sender, HistoryRecordInfo historyRecordInfo);
        /// <summary>
        /// Raised when a row's own play request comes in, with that row's record.
        /// </summary>
        public event HistoryRecoredPlayClickEventHandler HistoryRecordPlayClick;

        //播放节目列表项按下事件委托
        public delegate void ChannelDetailPlayClickEventHandler(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex);
        /// <summary>
        /// Raised when the detail overlay reports a program choice; selectIndex is passed through
        /// unchanged.
        /// </summary>
        public event ChannelDetailPlayClickEventHandler ChannelDetailPlayClick;

        //播放节目详情 监控项按钮按下事件委托
        public delegate void HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler(object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, int programIndex, HistoryRecordInfo historyRecordInfo);
        /// <summary>
        /// Raised for detail play requests from either a list row or the detail overlay, with the
        /// same arguments they supply.
        /// </summary>
        public event HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler HistoryRecordDetailPlayClick;

        //返回事件
        public delegate void CloseEventHandler(object sender);
        /// <summary>
        /// Raised by the close button, or by backspace when the detail overlay is not showing.
        /// </summary>
        public event CloseEventHandler Close;

        /// <summary>
        /// Replaced on each successful load; if a load throws, the previous list stays, which is
        /// empty until the first read succeeds.
        /// </summary>
        List<HistoryRecordInfo> _historyRecords = new List<HistoryRecordInfo>();

        /// <summary>
        /// The row count from the last layout pass; a change in rows per page is detected by
        /// comparing against it.
        /// </summary>
        private int _yOldCount = 0;
        /// <summary>
        /// Rows that fit on one page, taken from the border height.
        /// </summary>
        private int _yCount = 0;
        /// <summary>
        /// Zero-based index of the page on screen.
        /// </summary>
        private int _pageIndex = 0;
        /// <summary>
        /// Number of pages; zero when there are no records.
        /// </summary>
        private int _pageCount = 0;

        //构造函数
        public HistoryContent()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 返回上一步操作
        /// </summary>
        public void DoBackSpaceKeyDown()
        {
            // While the overlay is open, backspace goes to the overlay first, and only closes this
            // control when no overlay is showing.
            if (xChannelDetailContent.Visibility == Visibility.Visible)
            {
                xChannelDetailContent.DoBackSpaceKeyDown();
            }
            else
            {
                if (Close != null)
                {
                    Close(this);
                }
            }
        }
        /// <summary>
        /// 显示与隐藏控件
        /// </summary>
        public new Visibility Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                // Because this property uses new, a write through a base-class reference skips
                // this setter and everything below it. Any write here, Collapsed included, closes
                // the overlay, reloads history and goes back to page 0.
                xChannelDetailContent.Visibility = Visibility.Collapsed;
                base.Visibility = value;

                LoadDataAndEvent();
                // The remembered row count is dropped, so the page count and slider range are
                // recomputed for the reloaded history even when the size is unchanged.
                _yOldCount = 0;
                InitDataToContent();
                // InitDataToContent returns early while the border has no size, so the page and
                // slider are reset here as well.
                _pageIndex = 0;
                xPageSlider.Value = 0;
                ShowData();
            }
        }

        /// <summary>
        /// 执行单指手势命令
        /// </summary>
        /// <param name="e"></param>
        public void DoSinleFingerGusture(SingleFingerGestureEventArgs e)
        {
            // A downward swipe goes to the previous page and an upward one to the next; other
            // directions are ignored.
            switch (e.Direction)
            {
                case SingleFingerGestureEventArgs.SingleFingerGestureDrirection.Down:
                    xPageupButton_Click(this, null);
                    break;
                case SingleFingerGestureEventArgs.SingleFingerGestureDrirection.Up:
                    xPagedownButton_Click(this, null);
                    break;
            }
        }

        //布局加载完成事件
        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // The overlay's play and close events are routed to handlers that raise this control's
            // events or hide the overlay.
            xChannelDetailContent.ChannelDetailPlayClick += new ChannelDetailContent.ChannelDetailPlayClickEventHandler(xChannelDetailContent_ChannelDetailPlayClick);
            xChannelDetailContent.HistoryRecordDetailPlayClick += new ChannelDetailContent.HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler(xChannelDetailContent_HistoryRecordDetailPlayClick);
            xChannelDetailContent.Close += new ChannelDetailContent.CloseEventHandler(xChannelDetailContent_Close);
            LoadDataAndEvent();
        }

        void xChannelDetailContent_Close(object sender)
        {
            SetChannelDetailContentIsVisibility(false);
        }
        private void LoadDataAndEvent()
        {
            try
            {
                // The argument is passed as given to the factory; the result replaces the whole
                // list.
                _historyRecords = new Factory.HistoryRecordFactory().GetHistoryRecords(true);
                Log.LogManager.Ins.Log("共读取观看历史记录 " + _historyRecords.Count + " 条");
            }
            catch (Exception err)
            {
               // A failed read is only logged; the list and paging keep their earlier values.
               Log.LogManager.Ins.Log("读取历史记录失败 " + err);
            }
        }

        void xChannelDetailContent_HistoryRecordDetailPlayClick(object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, int programIndex, HistoryRecordInfo historyRecordInfo)
        {
            if (HistoryRecordDetailPlayClick != null)
            {
                HistoryRecordDetailPlayClick(this, channelInfo, channelDetailInfo, programIndex, historyRecordInfo);
            }
        }

        //布局大小改变事件
        private void xLayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           // Each size change recomputes rows per page and redraws the list.
           InitDataToContent();
        }

        private void InitDataToContent()
        {
            xHistroryChannelListPanel.Children.Clear();
            // The list was cleared above, so it stays empty until the border has a real size.
            if (xHistoryBorder.ActualWidth == 0 || xHistoryBorder.ActualHeight == 0) return;
            Log.LogManager.Ins.Log("HistoryContent LayoutRoot大小改变 " + xHistoryBorder.ActualWidth + " " + xHistoryBorder.ActualHeight);
            // The cast happens before the division, so integer division gives whole rows. For
            // example, a height of 400 gives (400 - 68) / 34 = 332 / 34 = 9 rows, and a height of
            // 102 gives exactly 1 row.
            _yCount = (int)(xHistoryBorder.ActualHeight - 68) / 34;
            // When the row count is unchanged, the list emptied above is rebuilt on the current
            // page by the else branch below.
            if (_yCount > 0 && _yCount != _yOldCount)
            {
                // This rounds the page count up. For example, 20 records at 9 rows give 20 % 9 =
                // 2, so 20 / 9 + 1 = 3 pages; 0 records give 0 pages.
                _pageCount = _historyRecords.Count % _yCount == 0 ? _historyRecords.Count / _yCount : _historyRecords.Count / _yCount + 1;
                // The page is reset because the old index may be past the new last page.
                _pageIndex = 0;
                Log.LogManager.Ins.Log(string.Format("HistoryContent LayoutRoot大小改变 视频个数：{0} 页数:{1} 当前页:{2}", _historyRecords.Count, _pageCount, _pageIndex));

                // With no records the page count is 0, so the else branch runs; ShowData then
                // hides the pager on its empty path.
                if (_pageCount == 1)
                {
                    xPageSlider.Minimum = 0;
                    xPageSlider.Maximum = 0;
                    xPageSliderGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    xPageSlider.Minimum = 0;
                    // Each slider step stands for one zero-based page, so the slider value can be
                    // used directly as _pageIndex.
                    xPageSlider.Maximum = _pageCount - 1;
                    xPageSliderGrid.Visibility = Visibility.Visible;
                }

                ShowData();
            }
            else if (_yCount > 0)
            {
                ShowData();
            }
            // This is stored even when the new count is zero, so any later usable size differs
            // from it and the pages are recounted.
            _yOldCount = _yCount;
        }

        private void SetFlower(Flower.DataState dataState)
        {
            // This drives the wait/status indicator; it is set to NoHistory when the list is empty
            // and Success after rows are built.
            xWaitFlower.LoadDataState = dataState ;
        }

        private void ShowData()
        {
            Log.LogManager.Ins.Log("HistroryContent 开始显示数据");
            // The pager is shown only for more than one page, and hidden again on the empty path
            // below.
            xPageSliderGrid.Visibility = _pageCount > 1 ? Visibility.Visible : Visibility.Collapsed;

            // A null list is treated the same as an empty one and shows the no-history state.
            if (_historyRecords == null || _historyRecords.Count == 0)
            {
                Log.LogManager.Ins.Log("目前我还没有观看多任何一部影片 ");
                SetFlower(Flower.DataState.NoHistory);
                xPageSliderGrid.Visibility = Visibility.Collapsed;
                return;
            }

            // The row count is zero before the first layout pass or when the border is over 34 but
            // under 102 pixels tall; a shorter border gives a negative count, which passes this
            // check. Nothing here divides by it; this branch leaves the busy indicator as it is.
            if (_yCount == 0)
            {
                Log.LogManager.Ins.Log("目前黑没有计算容器大小，无法显示 ");
                return ;
            }

            // The panel is cleared so that moving to another page replaces the rows instead of
            // adding to them.
            xHistroryChannelListPanel.Children.Clear();

            // Page p covers records p*_yCount up to (p+1)*_yCount - 1, cut off at the end of the
            // list. For example, page 1 with 9 rows shows records 9 to 17.
            for (int i = _pageIndex * _yCount; i < _historyRecords.Count && i < (_pageIndex + 1) * _yCount; i++)
            {
                // The second argument is the record's 1-based place in the whole history, not its
                // place on the page.
                HistoryRecordItem item = new HistoryRecordItem(_historyRecords[i], i + 1);
                // Names come from the global index, so they stay distinct within the panel.
                item.Name = "xItem" + i;
                item.HistoryRecordPlayClick  += new HistoryRecordItem.HistoryRecoredPlayClickEventHandler(xHistoryRecordItem_HistoryRecordPlayClick);
                item.HistoryRecordInfoClick += new HistoryRecordItem.HistoryRecoredInfoClickEventHandler(xHistoryRecordItem_HistoryRecordInfoClick);
                xHistroryChannelListPanel.Children.Add(item);
                item.HistoryRecordDetailPlayClick+=new HistoryRecordItem.HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler(xHistoryRecordItem_HistoryRecordDetailPlayClick);
                // A 1-pixel white separator follows every row, including the last, so the panel
                // holds two children per record.
                var line = new Rectangle();
                line.Fill = new SolidColorBrush(Colors.White);
                line.Height = 1;
                xHistroryChannelListPanel.Children.Add(line);
            }
            SetFlower(Flower.DataState.Success);
        }

        private void SetChannelDetailContentIsVisibility(bool isShowContent)
        {
            if (isShowContent)
            {
                xChannelDetailContent.Visibility = Visibility.Visible;
                // The main grid's own flag is true in both branches; only the helper call's
                // argument differs between showing and hiding the overlay.
                xMainGrid.IsHitTestVisible = true;
                util.SetControlIsHitTestVisible(xMainGrid, false);
            }
            else
            {
                xChannelDetailContent.Visibility = Visibility.Collapsed;
                xMainGrid.IsHitTestVisible = true;
                util.SetControlIsHitTestVisible(xMainGrid, true);
            }
        }

        void xHistoryRecordItem_HistoryRecordInfoClick(object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, HistoryRecordInfo historyRecordInfo)
        {
            // The overlay is made visible first, and its channel, detail and record properties are
            // set afterwards.
            SetChannelDetailContentIsVisibility(true);
            xChannelDetailContent.ChannelInfo = channelInfo;
            xChannelDetailContent.ChannelDetailInfo = channelDetailInfo;
            xChannelDetailContent.HistoryRecordInfo = historyRecordInfo;
        }

        void xHistoryRecordItem_HistoryRecordDetailPlayClick(object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, int programIndex, HistoryRecordInfo historyRecordInfo)
        {
            if (HistoryRecordDetailPlayClick != null)
            {
                // This forwards with the same arguments as the overlay path, so the owner cannot
                // tell which source sent the request.
                HistoryRecordDetailPlayClick(this, channelInfo, channelDetailInfo, programIndex, historyRecordInfo);
            }
        }

        void xHistoryRecordItem_HistoryRecordPlayClick(object sender, HistoryRecordInfo historyRecordInfo)
        {
            if (HistoryRecordPlayClick != null)
            {
                HistoryRecordPlayClick(this, historyRecordInfo);
            }
        }

        void xChannelDetailContent_ChannelDetailPlayClick(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex)
        {
            if (ChannelDetailPlayClick != null)
            {
                ChannelDetailPlayClick(this, channelDetailInfo, selectIndex);
            }
            
        }

        private void xPageupButton_Click(object sender, RoutedEventArgs e)
        {
            // Keys, gestures and the wheel call this with null arguments; at the first page
            // nothing happens.
            if (_pageIndex <= 0) return;
            _pageIndex--;
            xPageSlider.Value = _pageIndex;
            ShowData();
        }

        private void xPagedownButton_Click(object sender, RoutedEventArgs e)
        {
            // With 0 pages the limit is -1, so page 0 already counts as the last and nothing
            // happens.
            if (_pageIndex >= _pageCount - 1) return;
            _pageIndex++;
            xPageSlider.Value = _pageIndex;
            ShowData();
        }

        private void xPageSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The slider value is truncated toward zero, so 2.7 gives page 2, and writing it back
            // snaps the thumb onto that page. Pages change only on release, not while dragging.
            _pageIndex = (int)xPageSlider.Value;
            xPageSlider.Value = _pageIndex;
            ShowData();
        }

        private void xCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The overlay is hidden before Close is raised, so the control opens on the list the
            // next time.
            SetChannelDetailContentIsVisibility(false);
            if (Close != null)
            {
                Close(this);
            }
        }

        #region 设置焦点处理

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Gaining focus and losing focus both set the same white border brush.
            xLayoutRoot.BorderBrush = new SolidColorBrush(Colors.White);
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            xLayoutRoot.BorderBrush = new SolidColorBrush(Colors.White);
            base.OnLostFocus(e);
        }

        #endregion

        #region //鼠标及键盘响应
        protected override void OnKeyDown(KeyEventArgs e)
        {
            Log.LogManager.Ins.Log("ChannelListContent OnKeyDown " + e.Key);
            switch (e.Key)
            {
                //PageUp
                case Key.PageUp:
                    {
                        xPageupButton_Click(this, null);
                        // Focus is put back on this control after paging, so later PageUp and
                        // PageDown keys still come here.
                        this.Focus();
                        break;
                    }
                //PageDown
                case Key.PageDown:
                    {
                        xPagedownButton_Click(this, null);
                        this.Focus();
                        break;
                    }
            }
        }


        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            
            // A positive delta goes to the previous page and a negative one to the next; a zero
            // delta does nothing.
            if (e.Delta > 0)
            {
                xPageupButton_Click(this, null);
                return;
            }

            if (e.Delta < 0)
            {
                xPagedownButton_Click(this, null);
                return;
            }
        }
        #endregion

        
    }
}
