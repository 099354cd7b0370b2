/*
 * Shows channels as a grid of cells sized to the control and loads one page at a time from a
 * remote search, a remote filtered list or the local favourites. The property setters, ReInitData,
 * the paging inputs, the slider and a size change that alters the grid all go through
 * StartInitData. StartInitData clears the grid, rebuilds its rows and columns, shows the loading
 * state and then picks a source by Mode. Remote results arrive through the ChannelFactory handlers
 * wired in the constructor, and favourites are sliced in place; both paths then call
 * InitChannelInfos to sync the page slider and place ChannelItem cells. A detail overlay blocks
 * input to the main grid while open, and play clicks from cells or the overlay are re-raised as
 * this control's own events.
 */
using System; using System.Windows; using System.Windows.Controls; using System.Windows.Documents; using System.Windows.Ink; using System.Windows.Input; using System.Windows.Media; using System.Windows.Media.Animation; using System.Windows.Shapes; using valvotec.sl.client.Controls; using valvotec.sl.client.Entity; using valvotec.sl.client.Factory;

using valvotec.sl.client.Log;
using System.Collections.Generic;
using System.Windows.Threading;

namespace valvotec.sl.client.Content {
    public partial class ChannelListContent : SceneUserControl {
        //事务
        #region Event

        public delegate void ChannelPlayClickEventHandler(object sender, ChannelInfo channelInfo);

        /// <summary>
        /// Carries the detail record plus the index chosen inside the detail overlay, passed
        /// through unchanged from that overlay.
        /// </summary>
        public delegate void ChannelDetailPlayClickEventHandler(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex);

        public delegate void CloseEventHandler(object sender);

        public delegate void PagingEventHandler(object sender);

        /// <summary>
        /// These events are raised with this control as sender, not the inner cell or overlay that
        /// produced the click.
        /// </summary>
        public event ChannelPlayClickEventHandler ChannelPlayClick;
        public event ChannelDetailPlayClickEventHandler ChannelDetailPlayClick;
        public event CloseEventHandler Close;

        /// <summary>
        /// Paging is raised only when a page step actually happens; page-up raises it before the
        /// index changes, page-down after the new page has been requested.
        /// </summary>
        public event PagingEventHandler Paging;

        #endregion Event

        #region Field

        #region xPage, xPage, cContentMode

        /// <summary>
        /// Selects which loader StartInitData dispatches to: keyword search, list by type and tags,
        /// or locally stored favourites.
        /// </summary>
        public enum ContentMode { Search, List, Favor }

        /// <summary>
        /// Sent as the first argument of the list request; it only matters in List mode.
        /// </summary>
        private int _selectType = 1;
        private List<TagInfo> _tags = new List<TagInfo>();
        private string _searchKey = "";
        private ContentMode _mode;
        /// <summary>
        /// Cells per page, derived from the current layout; for example, 4 columns by 2 rows gives
        /// 8, and 0 blocks any loading.
        /// </summary>
        private int _page_capacity { get { return _xCount * _yCount; } }
        /// <summary>
        /// Capacity before the latest resize, used to keep roughly the same first item visible when
        /// the grid shape changes.
        /// </summary>
        private int _old_page_capacity { get { return _xOldCount * _yOldCount; } }

        #endregion xPage, xPage, cContentMode

        #region 各种变量

        private bool _is_loaded = false;
        /// <summary>
        /// Column and row counts from the previous SizeChanged, compared with the new ones to
        /// decide whether a reload is needed.
        /// </summary>
        private int _xOldCount;
        private int _yOldCount;
        private int _xCount;
        private int _yCount;
        private int _channel_count;
        /// <summary>
        /// Last page count applied to the slider; InitChannelInfos reconfigures the slider only
        /// when _page_count differs from it.
        /// </summary>
        private int _old_page_count = 0;
        private int _page_count = 0;
        private int _page_index = 0;
        /// <summary>
        /// Set when SelectType, SearchKey or Mode changes to a new value; StartInitData then resets
        /// paging through InitVariables before requesting.
        /// </summary>
        private bool _is_Update = false;
        /// <summary>
        /// True while the detail overlay is open; the mouse wheel reads it so that it does not page
        /// the list behind the overlay.
        /// </summary>
        private bool _isShowDetailContent = false;

        #endregion 各种变量

        #region 分级的网络请求访问

        /// <summary>
        /// One factory serves both search and list requests, so each new request cancels the
        /// previous one before starting.
        /// </summary>
        private ChannelFactory _channelFactory = new ChannelFactory();

        #endregion 分级的网络请求访问

        #endregion Field

        #region 构造

        /// <summary>
        /// 构造造函数
        /// </summary>
        public ChannelListContent() {
            this.InitializeComponent();
            // Subscribed once per instance; all six handlers only update the loading indicator or
            // fill the grid, so results land here whichever mode started them.
            _channelFactory.GetChannelsBySearchSucceed += new ChannelFactory.GetChannelsBySearchSucceedEventHandler(channelFactory_GetChannelsBySearchSucceed);
            _channelFactory.GetChannelsBySearchFailed += new ChannelFactory.GetChannelsBySearchFailedEventHandler(channelFactory_GetChannelsBySearchFailed);
            _channelFactory.GetChannelsBySearchTimeout += new ChannelFactory.GetChannelsBySearchTimeoutEventHandler(channelFactory_GetChannelsBySearchTimeout);
            _channelFactory.GetChannelsByListSucceed += new ChannelFactory.GetChannelsByListSucceedEventHandler(channelFactory_GetChannelsByListSucceed);
            _channelFactory.GetChannelsByListFailed += new ChannelFactory.GetChannelsByListFailedEventHandler(channelFactory_GetChannelsByListFailed);
            _channelFactory.GetChannelsByListTimeout += new ChannelFactory.GetChannelsByListTimeoutEventHandler(channelFactory_GetChannelsByListTimeout);
        }

        #endregion 构造

        #region 属性

        /// <summary>
        /// 类型
        /// </summary>
        public int SelectType {
            get { return _selectType; }
            set {
                // The page is reloaded on every assignment, even with the same value; only a real
                // change marks the parameters as updated so paging restarts at page 0.
                if (value != _selectType) {
                    _is_Update = true;
                }
                _selectType = value;
                StartInitData(_page_index);
            }
        }

        /// <summary>
        /// 标签
        /// </summary>
        public List<TagInfo> Tags {
            get { return _tags; }
            set {
                // This compares list references, not contents, so assigning a new list with the
                // same tags still resets to page 0 and the slider to 0.
                if (_tags != value) {
                    _page_index = 0;
                    xPageSlider.Value = 0;
                }
                _tags = value;
                StartInitData(_page_index);
            }
        }

        /// <summary>
        /// 搜索关键字
        /// </summary>
        public string SearchKey {
            get { return _searchKey; }
            set {
                // An empty or null key makes the search loader return without a request, which
                // leaves the grid empty in the loading state.
                if (value != _searchKey) {
                    _is_Update = true;
                }
                _searchKey = value;
                StartInitData(_page_index);
            }
        }

        /// <summary>
        /// 搜索的方式
        /// </summary>
        public ContentMode Mode {
            get { return _mode; }
            set {
                // Switching mode resets paging through _is_Update, so a new mode always starts
                // from its first page.
                if (value != _mode) {
                    _is_Update = true;
                }
                _mode = value;
                StartInitData(_page_index);
            }
        }

        /// <summary>
        /// Backspace closes the detail overlay first when it is showing; only when it is hidden
        /// does it ask the parent to close this whole list.
        /// </summary>
        public void DoBackSpaceKeyDown() {
            if (xContentChannelDetailContent.Visibility == System.Windows.Visibility.Visible) {
                xContentChannelDetailContent.DoBackSpaceKeyDown();
            } else {
                if (Close != null) {
                    Close(this);
                }
            }
        }

        /// <summary>
        /// This hides the base Visibility with new rather than overriding it, so the reset below
        /// runs only when callers set it through a ChannelListContent reference.
        /// </summary>
        public new Visibility Visibility {
            get {
                return base.Visibility;
            }
            set {
                // Only a transition from Collapsed to Visible closes the detail overlay, so a list
                // shown again never reopens on a stale detail.
                if (base.Visibility == System.Windows.Visibility.Collapsed && value == System.Windows.Visibility.Visible) {
                    SetChannelDetailContentShowOrHide(false, null);

                }
                base.Visibility = value;
            }
        }

        #endregion 属性

        #region method

        /// <summary>
        /// A downward swipe goes to the previous page and an upward swipe to the next, the same as
        /// the page-up and page-down buttons.
        /// </summary>
        public void DoSinleFingerGusture(SingleFingerGestureEventArgs e) {
            switch (e.Direction) {
                case SingleFingerGestureEventArgs.SingleFingerGestureDrirection.Down:
                    this.xPageupButton_Click(this, null);
                    break;

                case SingleFingerGestureEventArgs.SingleFingerGestureDrirection.Up:
                    this.xPagedownButton_Click(this, null);
                    break;
            }
        }

        /// <summary>
        /// 重绘数据接口
        /// </summary>
        public void ReInitData() {
            // Reloads the current page with the current parameters; it still passes the guards in
            // StartInitData, so it does nothing before loading or at zero capacity.
            StartInitData(_page_index);
        }

        #endregion method

        #region event

        /// <summary>
        /// The overlay events are hooked here, not in the constructor, and _is_loaded is set last
        /// so that StartInitData only runs once these handlers are in place.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e) {
            LogManager.Ins.Log("ChanenlListContent LayoutRoot_Loaded");
            //事务
            xContentChannelDetailContent.Close += new ChannelDetailContent.CloseEventHandler(contentChannelDetailContent_Close);
            xContentChannelDetailContent.ChannelDetailPlayClick += new ChannelDetailContent.ChannelDetailPlayClickEventHandler(contentChannelDetailContent_ChannelDetailPlayClick);
            xContentChannelDetailContent.ChannelPlayClick += new ChannelDetailContent.ChannelPlayClickEventHandler(contentChannelDetailContent_ChannelPlayClick);

            _is_loaded = true;
            // The indicator is made visible at load time; later calls only switch its state
            // through SetFlower.
            xWaitFlower.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Forwards a play click from the overlay, replacing the sender with this control.
        /// </summary>
        void contentChannelDetailContent_ChannelPlayClick(object sender, ChannelInfo channelInfo) {
            if (ChannelPlayClick != null) {
                ChannelPlayClick(this, channelInfo);
            }
        }

        void contentChannelDetailContent_ChannelDetailPlayClick(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex) {
            if (ChannelDetailPlayClick != null) {
                ChannelDetailPlayClick(this, channelDetailInfo, selectIndex);
            }
        }

        /// <summary>
        /// Resets page index, slider and tag list and cancels any pending request; StartInitData
        /// calls it only when _is_Update is set.
        /// </summary>
        private void InitVariables() {
            _is_Update = false;
            _page_index = 0;
            _tags = null;
            xPageSlider.Value = 0;
            _channelFactory.Cancel();
        }

        private void StartInitData(int page_index) {
            // The overlay is hidden before the guards, so even a call that returns early still
            // closes it.
            SetChannelDetailContentShowOrHide(false, null);
            //如果页面还没有加载完成就返回
            if (!_is_loaded) {
                LogManager.Ins.DebugLog("页面还没有加载完成，不能开始初始化数据");
                return;
            }
            //如果页面数据容量为0时要返回
            if (_page_capacity == 0) {
                LogManager.Ins.DebugLog("页面数据表格容量为0，不能开始初始化数据");
                return;
            }
            //判断如果参数更新，那么就把页数等初始化
            if (_is_Update) {
                InitVariables();
                // 请求也从第 0 页开始，与上面复位的页号一致
                page_index = _page_index;
            }
            LogManager.Ins.Log("ChanenlListContent StartInitData " + page_index);
            // Old cells are removed before the new request, so stale items never sit next to a
            // loading indicator, and a garbage collection is forced right after.
            xChannelListContentGrid.Children.Clear();
            System.GC.Collect();
            // Rows and columns are rebuilt from the current counts each time, because a resize may
            // have changed them since the last page.
            SetGrid();
            SetFlower(Flower.DataState.Loading);
            //通知父亲我要显示数据
            switch (_mode) {
                case ContentMode.Search:
                    StartInitDataBySearch(page_index);
                    break;

                case ContentMode.List:
                    StartInitDataByList(page_index);
                    break;

                case ContentMode.Favor:
                    StartInitDataByFavor(page_index);
                    break;
            }
        }

        /// <summary>
        /// Sets the indicator back to the loading state on each tick.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e) {
            SetFlower(Flower.DataState.Loading);
        }

        /// <summary>
        /// Pages favourites locally: it reads the whole list, works out the page count and copies
        /// one page slice into InitChannelInfos.
        /// </summary>
        private void StartInitDataByFavor(int page_index) {
            SetFlower(Flower.DataState.Loading);

            LogManager.Ins.Log("ChanenlListContent 开始搜索驱动数据下载");
            try {
                FavourFactory favourFactory = new FavourFactory();
                var favourites = favourFactory.GetFavours();
                // An empty favourites list counts as a single page, hides the slider and shows the
                // no-favourites state instead of an empty grid.
                if(favourites.Count == 0) {
                    _page_count = 1;
                    xPageSliderGrid.Visibility = Visibility.Collapsed;
                    SetFlower(Flower.DataState.NoFav);
                    return;
                }
                if (_xCount == 0 || _yCount == 0) {
                    LogManager.Ins.Log("ChanenlListContent 因为 _xCount == 0 || _yCount == 0 导致无法显示数据 ");
                    return;
                }
                _channel_count = favourites.Count;
                // Ceiling division: 20 favourites at capacity 8 give 3 pages, and 16 give 2.
                _page_count = (favourites.Count + _page_capacity - 1) / _page_capacity;
                // Slice bounds for the page; for example, 20 favourites, capacity 8 and page 2
                // give start 16 and end 24, which is clamped to 20, so 4 items are shown.
                int cisStartIndex = page_index * _page_capacity;
                int cisEndIndex = (cisStartIndex + _page_capacity);
                if (cisEndIndex > _channel_count) {
                    cisEndIndex = _channel_count;
                }
                List<ChannelInfo> channelInfos = new List<ChannelInfo>();
                for (int i = cisStartIndex; i < cisEndIndex; i++) {
                    channelInfos.Add(favourites[i]);
                }
                LogManager.Ins.Log("cisStartIndex:" + cisStartIndex + " cisEndIndex:" + cisEndIndex +
                    " 总页数:" + _page_count +
                    " 当前页:" + page_index +
                    " channelInfos的个数:" + channelInfos.Count);
                InitChannelInfos(channelInfos);
                SetFlower(Flower.DataState.Success);
            }
            catch (Exception) {
                throw;
            }
        }

        private void StartInitDataBySearch(int page_index) {
            LogManager.Ins.Log("ChanenlListContent 开始搜索驱动数据下载");
            try {
                // No request is made for an empty key; the previous request is cancelled only when
                // a new one is about to start.
                if (string.IsNullOrEmpty(_searchKey)) {
                    return;
                }
                _channelFactory.Cancel();
                // The factory takes one-based page numbers, so page_index 0 is sent as page 1,
                // with the page size equal to the grid capacity.
                _channelFactory.GetChannelsBySearchAsync(this._searchKey, page_index + 1, _page_capacity);
            }
            catch (Exception exc) {
                LogManager.Ins.Log("ChanenlListContent 驱动搜索数据下载失败 " + exc);
            }
        }

        private void channelFactory_GetChannelsBySearchTimeout(object sender) {
            SetFlower(Flower.DataState.Timeout);
        }

        private void StartInitDataByList(int page_index) {
            try {
                _channelFactory.Cancel();
                // Same one-based page conversion as the search path; the result comes back through
                // the list handlers, and the call is logged after it is issued.
                _channelFactory.GetChannelsByListAsync(_selectType, _tags, page_index + 1, _page_capacity);

                LogManager.Ins.Log(string.Format("ChanenlListContent 开始List数据下载　{0} {1} {2}",_selectType,page_index+1,_page_capacity));
            }
            catch (Exception exc) {
                LogManager.Ins.Log("ChanenlListContent 驱动List下载失败 " + exc);
            }
        }

        private void channelFactory_GetChannelsByListTimeout(object sender) {
            SetFlower(Flower.DataState.Timeout);
        }

        private void channelFactory_GetChannelsByListSucceed(object sender, List<ChannelInfo> channelInfos, int channel_count, int page_count) {
            try {
                LogManager.Ins.Log("ChanenlListContent channelFactory_GetChannelsByListSucceed");
                // A zero column or row count means there is nowhere to place cells, so the result
                // is dropped and the indicator stays as it was.
                if (_xCount == 0 || _yCount == 0) {
                    LogManager.Ins.Log("ChanenlListContent 因为 _xCount == 0 || _yCount == 0 导致无法显示数据 ");
                    return;
                }
                // An empty page is shown as a single-page no-data state with the slider hidden.
                if (channelInfos == null || channelInfos.Count == 0) {
                    LogManager.Ins.Log("ChanenlListContent 因为 channelInfos.Count == 0上 导致无法显示数据 ");
                    _page_count = 1;
                    this.xPageSliderGrid.Visibility = System.Windows.Visibility.Collapsed;
                    SetFlower(Flower.DataState.NoData);
                    return;
                }
                // Totals come from the response, not from local counting, because the list holds
                // only the current page.
                _channel_count = channel_count;
                _page_count = page_count;
                this.InitChannelInfos(channelInfos);
            }
            catch (Exception exc) {
                LogManager.Ins.Log("channelFactory_GetChannelsByListSucceed Except: " + exc);
            }
        }

        /// <summary>
        /// List and search failures both only log the error and switch the indicator to its failure
        /// state; the grid is left empty.
        /// </summary>
        private void channelFactory_GetChannelsByListFailed(object sender, Exception exc) {
            LogManager.Ins.Log("ChanenlListContent channelFactory_GetChannelsByListFailed " + exc);
            SetFlower(Flower.DataState.Fail);
        }

        private void channelFactory_GetChannelsBySearchFailed(object sender, Exception exc) {
            LogManager.Ins.Log("ChanenlListContent channelFactory_GetChannelsBySearchFailed " + exc);
            SetFlower(Flower.DataState.Fail);
        }
        
        /// <summary>
        /// All indicator state changes go through here so that every path sets the same control.
        /// </summary>
        private void SetFlower(valvotec.sl.client.Controls.Flower.DataState dataState) {
            xWaitFlower.LoadDataState = dataState;
        }

        /// <summary>
        /// Same handling as the list handler, except that an empty result only shows no-data and
        /// keeps the previous page count and slider.
        /// </summary>
        private void channelFactory_GetChannelsBySearchSucceed(object sender, List<ChannelInfo> channelInfos, int channel_count, int page_count) {
            LogManager.Ins.Log("ChanenlListContent channelFactory_GetChannelsBySearchSucceed");
            if (_xCount == 0 || _yCount == 0) {
                LogManager.Ins.Log("ChanenlListContent 因为 _xCount == 0 || _yCount == 0 导致无法显示数据 ");
                return;
            }
            if (channelInfos == null || channelInfos.Count == 0) {
                LogManager.Ins.Log("ChanenlListContent 因为 channelInfos.Count == 0上 导致无法显示数据 ");
                SetFlower(Flower.DataState.NoData);
                return;
            }
            _channel_count = channel_count;
            _page_count = page_count;

            this.InitChannelInfos(channelInfos);
        }

        private void LayoutRoot_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            // A zero-sized main grid would give a negative or zero cell count, so such sizes are
            // skipped before the counts are recomputed.
            if (xMainGrid.ActualHeight == 0 || xMainGrid.ActualWidth == 0) {
                return;
            }
            LogManager.Ins.Log("ChanenlListContent LayoutRoot大小改变 " + xMainGrid.ActualWidth + " " + xMainGrid.ActualHeight);

            //重新计算大小
            _xCount = (int)((xMainGrid.ActualWidth - 45) / 120);
            // Each cell takes 120 by 170 units after fixed margins of 45 and 14; for example, 525
            // by 354 gives (525-45)/120 = 4 columns and (354-14)/170 = 2 rows.
            _yCount = (int)((xMainGrid.ActualHeight - 14) / 170);

            if (_xCount != _xOldCount || _yCount != _yOldCount) {
                // Keeps the first visible item in view across a reshape: page 2 at old capacity 6
                // is item 12, which at new capacity 8 becomes page 1; on the first resize the old
                // capacity is 0, so paging starts at 0.
                int index = (_page_index * _old_page_capacity);
                _page_index = _page_capacity == 0 ? 0 : index / _page_capacity;
                StartInitData(_page_index);
            }

            // The old counts are stored after the comparison so that the next resize compares
            // against this layout.
            _xOldCount = _xCount;
            _yOldCount = _yCount;
        }

        private void SetGrid() {
            //调整ChannelListContent主表格xChannelListContentGrid
            xChannelListContentGrid.RowDefinitions.Clear();
            // One equal-sized row per _yCount and one column per _xCount; a zero count leaves the
            // grid with no definitions.
            for (int y = 0; y < _yCount; y++) {
                xChannelListContentGrid.RowDefinitions.Insert(y, new RowDefinition());
            }
            xChannelListContentGrid.ColumnDefinitions.Clear();
            for (int x = 0; x < _xCount; x++) {
                xChannelListContentGrid.ColumnDefinitions.Insert(x, new ColumnDefinition());
            }
        }

        private void InitChannelInfos(List<ChannelInfo> channelInfos) {
            LogManager.Ins.Log("ChanenlListContent 开始加载数据 cItems.Count = " + channelInfos.Count);
            // The slider range is touched only when the page count changes, which avoids resetting
            // its position on every page turn.
            if (_page_count != this._old_page_count) {
                LogManager.Ins.Log("PageCount 改变，所以进度条改变 _page_count=" + _page_count + " _old_page_count=" + _old_page_count);
                // A single page gets a zero-width range and the slider is hidden.
                if (_page_count == 1) {
                    xPageSlider.Minimum = 0;
                    xPageSlider.Maximum = 0;
                    xPageSlider.Value = 0;
                    xPageSliderGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
                else {
                    // The current index is clamped into 0 to _page_count-1 before it becomes the
                    // slider value; for example, index 5 with 3 pages becomes 2.
                    if (_page_index < 0) {
                        _page_index = 0;
                    }
                    if (_page_index >= _page_count) {
                        _page_index = _page_count - 1;
                    }
                    xPageSlider.Minimum = 0;
                    xPageSlider.Maximum = _page_count-1;
                    xPageSlider.Value = this._page_index;
                    xPageSliderGrid.Visibility = System.Windows.Visibility.Visible;
                    LogManager.Ins.Log(String.Format("xPageSlider 调整为 ({0},{1},{2}", xPageSlider.Minimum, xPageSlider.Maximum, xPageSlider.Value));
                }
                _old_page_count = _page_count;
            }
            // Cells fill row by row; the list index is _xCount*j+i, so with 3 columns and 5 items
            // row 0 takes items 0 to 2 and row 1 takes 3 and 4, then breaks when 3*1+3 = 6 exceeds
            // 5.
            if (channelInfos != null && channelInfos.Count != 0) {
                int cisIndex = 0;
                for (int j = 0; j < _yCount; j++) {
                    for (int i = 0; i < _xCount; i++) {
                        if (_xCount * j + (i + 1) > channelInfos.Count) {
                            break;
                        }
                        ChannelItem cell = new ChannelItem(channelInfos[_xCount * j + i]);
                        cell.InitializeComponent();
                        cell.Name = "cItems" + cisIndex;
                        cell.ChannelPlayClick += new ChannelItem.ChannelPlayClickEventHandler(channelItem_ChannelPlayClick);
                        cell.ChannelDetailInfoClick += new ChannelItem.ChannelDetailInfoClickEventHandler(channelItem_ChannelDetailInfoClick);
                        Grid.SetRow(cell, j);
                        Grid.SetColumn(cell, i);
                        xChannelListContentGrid.Children.Add(cell);
                        cisIndex++;
                    }
                }
            }
            SetFlower(Flower.DataState.Success);
        }

        /// <summary>
        /// Fields are filled with a placeholder text and a blank image before the overlay opens, so
        /// values from the previously viewed channel are not shown while the new one loads.
        /// </summary>
        private void channelItem_ChannelDetailInfoClick(object sender, ChannelInfo channelInfo) {
            LogManager.Ins.Log("ChannelListContent_ChannelDetailInfoClick");
            
            xContentChannelDetailContent.xActorTB.Text = xContentChannelDetailContent.xAreaTB.Text = xContentChannelDetailContent.xBitrateTB.Text = xContentChannelDetailContent.xChannelInfoText.Text = xContentChannelDetailContent.xDirectorTB.Text = xContentChannelDetailContent.xDurationTB.Text = xContentChannelDetailContent.xMarkTB.Text = xContentChannelDetailContent.xProgramCountTB.Text = xContentChannelDetailContent.xTitleTB.Text = xContentChannelDetailContent.xTypeTB.Text = xContentChannelDetailContent.xYearTB.Text = "正在读取中...";
            xContentChannelDetailContent.xChannelImage.Source = util.GetImage("");
            xContentChannelDetailContent.Visibility = System.Windows.Visibility.Visible;
            SetChannelDetailContentShowOrHide(true, channelInfo);
        }

        /// <summary>
        /// Showing the overlay greys the background and turns off hit testing on the main grid and,
        /// through util, on its content; hiding reverses each step.
        /// </summary>
        private void SetChannelDetailContentShowOrHide(bool isShowDetailContent, ChannelInfo channelInfo) {
            if (isShowDetailContent == false) {
                xContentChannelDetailContent.Visibility = Visibility.Collapsed;
                xGrayRect.Visibility = Visibility.Collapsed;
                xMainGrid.IsHitTestVisible = true;
                util.SetControlIsHitTestVisible(xMainGrid, true);
                _isShowDetailContent = false;
            }
            else {
                // The channel is handed to the overlay only when opening; closing passes null and
                // leaves the overlay's last ChannelInfo as it was.
                _isShowDetailContent = true;
                xGrayRect.Visibility = Visibility.Visible;
                xContentChannelDetailContent.Visibility = Visibility.Visible;
                xContentChannelDetailContent.ChannelInfo = channelInfo;
                xMainGrid.IsHitTestVisible = false;
                util.SetControlIsHitTestVisible(xMainGrid, false);
            }
        }

        /// <summary>
        /// Forwards a cell's play click with this control as sender; the success log line is
        /// written only when a handler is attached.
        /// </summary>
        private void channelItem_ChannelPlayClick(object sender, ChannelInfo channelInfo) {
            if (ChannelPlayClick != null) {
                ChannelPlayClick(this, channelInfo);
                LogManager.Ins.Log("channelItem_ChannelPlayClick成功执行");
            }
        }

        /// <summary>
        /// The overlay's own close request only hides it; the list stays as it was.
        /// </summary>
        private void contentChannelDetailContent_Close(object sender) {
            SetChannelDetailContentShowOrHide(false, null);
        }

        /// <summary>
        /// Already on page 0 means nothing happens and Paging is not raised.
        /// </summary>
        private void xPageupButton_Click(object sender, RoutedEventArgs e) {
            if (_page_index <= 0) {
                return;
            }
            if (this.Paging != null) {
                Paging(this);
            }
            _page_index--;
            xPageSlider.Value = _page_index;
            LogManager.Ins.Log("xPageupButton_Click _page_index=" + _page_index);
            StartInitData(_page_index);
        }

        /// <summary>
        /// Stops at the last page; with 3 pages the index never goes past 2.
        /// </summary>
        private void xPagedownButton_Click(object sender, RoutedEventArgs e) {
            if (_page_index >= (_page_count - 1)) {
                return;
            }
            _page_index++;
            xPageSlider.Value = _page_index;
            LogManager.Ins.Log("xPagedownButton_Click _page_index=" + _page_index);
            StartInitData(_page_index);

            if (this.Paging != null) {
                Paging(this);
            }
        }

        /// <summary>
        /// The close button always asks the parent to close, whether or not the overlay is open.
        /// </summary>
        private void xCloseButton_Click(object sender, RoutedEventArgs e) {
            if (Close != null) {
                Close(this);
            }
        }

        /// <summary>
        /// Moves the page-number badge to the mouse's vertical position and shows it as one-based
        /// current/total, for example 2/5 on page index 1 of 5.
        /// </summary>
        private void SetxPageShowBorder(MouseEventArgs e, bool isShow) {
            // Without mouse arguments there is no position, so the badge is not updated at all.
            if (e == null) {
                return;
            }
            translateTransformBorder.Y = e.GetPosition(this).Y;
            if (isShow == false) {
                xPageShowBorder.Visibility = Visibility.Collapsed;
            }
            else {
                xPageShowBorder.Visibility = Visibility.Visible;
            }
            xPageShowTextBlock.Text = (_page_index + 1) + "/" + _page_count;
        }

        /// <summary>
        /// MouseEnter passes null, so the badge first appears on the first MouseMove over the
        /// slider.
        /// </summary>
        private void xPageSlider_MouseEnter(object sender, MouseEventArgs e) {
            SetxPageShowBorder(null, true);
        }

        private void xPageSlider_MouseLeave(object sender, MouseEventArgs e) {
            SetxPageShowBorder(e, false);
        }

        private void xPageSlider_MouseMove(object sender, MouseEventArgs e) {
            SetxPageShowBorder(e, true);
        }

        /// <summary>
        /// The slider value is truncated to an integer page, for example 2.7 becomes 2, and
        /// releasing on the current page triggers no reload.
        /// </summary>
        private void xPageSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if ((int)xPageSlider.Value == _page_index) {
                return;
            }
            _page_index = (int)xPageSlider.Value;
            StartInitData(_page_index);
            // Written back after loading so that the slider snaps to the whole page index that was
            // requested.
            xPageSlider.Value = _page_index;
        }
        #endregion event

        #region override
        /// <summary>
        /// Both focus changes set the layout border to a white brush before the base handling runs.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e) {
            xLayoutRoot.BorderBrush = new SolidColorBrush(Colors.White);
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e) {
            xLayoutRoot.BorderBrush = new SolidColorBrush(Colors.White);
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Only PageUp and PageDown are handled; focus is taken back after paging so that further
        /// key presses still reach this control.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e) {
            LogManager.Ins.Log("ChannelListContent OnKeyDown " + e.Key);
            switch (e.Key) {
                case Key.PageUp:
                    this.xPageupButton_Click(this, null);
                    this.Focus();
                    break;
                case Key.PageDown:
                    this.xPagedownButton_Click(this, null);
                    this.Focus();
                    break;
            }
        }

        /// <summary>
        /// A positive wheel delta, the wheel turned away from the user, goes to the previous page;
        /// while the detail overlay is open the wheel does nothing.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e) {
            if (e.Delta > 0) {
                if(_isShowDetailContent == false){
                    xPageupButton_Click(this, null);
                }
            } else if (e.Delta < 0) {
                if (_isShowDetailContent == false) {
                    xPagedownButton_Click(this, null);
                }
            }
        }
        
        #endregion override
    }
}
