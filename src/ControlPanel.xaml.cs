/*
 * Acts as the control bar over a media player. It turns button clicks, slider moves and key
 * presses into public events for the host, and never drives playback itself. The host reports back
 * through SetPlayerCurrentStateChanged and SetPlayerPostions, which update the play/pause/stop
 * buttons, the position text and the progress slider. Channel details arrive either directly
 * (SetDetailChannelInfo) or from an asynchronous ChannelDetailFactory lookup (SetChannalInfo,
 * SetHistoryRecord). _channelDetailInfo and _selectProgramIndex are shared by the episode buttons,
 * the history saving and the event arguments. Reset clears them before each new channel is set,
 * and the mute state is kept only as the mute button's visibility.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valvotec.sl.client.Controls;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;
using valvotec.sl.client.Log;

#endregion

namespace valvotec.sl.client
{
    public partial class ControlPanel : SceneUserControl
    {
        #region delegate and event

        /// <summary>
        /// selectIndex is the index into ProgramInfos of the episode to play; from current index 2,
        /// Next passes 3 and Prev passes 1.
        /// </summary>
        public delegate void ChannelDetailPlayClickEventHandler(object sender,
                                                                ChannelDetailInfo channelDetailInfo,
                                                                int selectIndex);

        public delegate void FullScreenEventHandler(object sender);

        public delegate void SearchClickEventHandler(object sender, string searchKey);

        public delegate void ProgramClickEvnetHandler(object sender,
                                                      ChannelDetailInfo channelDetailInfo,
                                                      int programIndex);

        public delegate void DetailInfoClickEvnetHandler(object sender, ChannelDetailInfo channelDetailInfo);

        public delegate void MarkClickEvnetHandler(object sender, ChannelDetailInfo channelDetailInfo);

        public delegate void FavClickEvnetHandler(object sender, ChannelDetailInfo channelDetailInfo);

        public delegate void SoundValueChangedEventHandler(object sender, double volume);

        public delegate void ControlPlayEventHandler(object sender);

        public delegate void ControlPauseEventHandler(object sender);

        public delegate void ControlStopEventHandler(object sender);

        public delegate void SeekEventHandler(object sender, TimeSpan position);

        public delegate void BrightValueChangedEventHandler(object sender, double brightness);

        /// <summary>
        /// Every event is raised only after a null check, so with no subscriber a click changes
        /// nothing beyond the panel's own UI.
        /// </summary>
        public event ChannelDetailPlayClickEventHandler ChannelDetailPlayClick;
        public event FullScreenEventHandler FullScreenChange;
        public event SearchClickEventHandler SearchClick;
        public event ProgramClickEvnetHandler ProgramClick;
        public event DetailInfoClickEvnetHandler DetailInfoClick;
        public event MarkClickEvnetHandler MarkClick;
        public event FavClickEvnetHandler FavClick;
        public event SoundValueChangedEventHandler SoundValueChanged;
        public event ControlPlayEventHandler ControlPlay;
        public event ControlPauseEventHandler ControlPause;
        public event ControlStopEventHandler ControlStop;
        public event SeekEventHandler Seek;
        public event BrightValueChangedEventHandler BrightValueChanged;
        #endregion

        #region var

        /// <summary>
        /// Setting it forwards the flag to the progress slider, so seeking follows the panel's
        /// state. xPlayButton_Click and moving to a next episode set it true; reaching the last
        /// episode in xNextButtonManualClick sets it false.
        /// </summary>
        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                xWindowControlPlayerSlider.IsEnable = value;
            }
        }

        private bool _isEnable = true;

        /// <summary>
        /// Last value reported by the custom sound slider, starting at 0.5. Unmuting sends it
        /// again, so the volume comes back to the latest slider setting.
        /// </summary>
        private double _Soundvalue = 0.5;
        private ChannelDetailInfo _channelDetailInfo;
        /// <summary>
        /// A default Duration has no TimeSpan, which SetPlayerPostions treats as no known length
        /// and shows as zeros.
        /// </summary>
        private Duration _naturalDuration = new Duration();
        /// <summary>
        /// Checked before the slider thumb is moved, so a position update does not overwrite a drag
        /// in progress.
        /// </summary>
        private bool _isDragging;

        #endregion

        public enum ControlPanelMode
        {
            Hide = 0, Show = 1
        }
        /// <summary>
        /// Show by default. In Hide mode the border stays collapsed except while the mouse is over
        /// the panel.
        /// </summary>
        ControlPanelMode _mode = ControlPanelMode.Show;
        /// <summary>
        /// Index into _channelDetailInfo.ProgramInfos of the current episode. It is 0 after Reset
        /// and for channels looked up by VID.
        /// </summary>
        int _selectProgramIndex;

        public ControlPanel()
        {
            InitializeComponent();
        }

        public ChannelDetailInfo ChannelDetailInfoValue {
            get {
                return _channelDetailInfo;
            }
        }

        /// <summary>
        /// Clears the panel and starts an asynchronous lookup of the channel by VID. The status
        /// text keeps the loading message until factory_GetChannelDetailByVIDSucceed fills in the
        /// buttons, or until the failure handler replaces it.
        /// </summary>
        public void SetChannalInfo(ChannelInfo channelInfo)
        {
            Reset();
            xStatusText.Text = "正在获取频道信息";
            ChannelDetailFactory factory = new ChannelDetailFactory();
            // Both handlers are attached to a fresh factory before the request starts, so either
            // outcome reaches this panel.
            factory.GetChannelDetailByVIDSucceed += new ChannelDetailFactory.GetChannelDetailByVIDSucceedEventHandler(this.factory_GetChannelDetailByVIDSucceed);
            factory.GetChannelDetailByVIDFailed += new ChannelDetailFactory.GetChannelDetailByVIDFailedEventHandler(this.factory_GetChannelDetailByVIDFailed);
            factory.GetChannelDetailAsync(channelInfo.VID);
            // A default Duration sends SetPlayerPostions into its no-length branch, so the text
            // reads 00:00:00 / 00:00:00 and both progress bars drop to zero.
            SetPlayerPostions(new Duration(), new TimeSpan(), new TimeSpan());
        }

        /// <summary>
        /// Used when the details are already at hand. There is no lookup, and the buttons and
        /// status text are set at once for the given episode index.
        /// </summary>
        public void SetDetailChannelInfo(ChannelDetailInfo channelDetailInfo,
                                         int selectProgramIndex)
        {
            Reset();
            SetChannelDetailInfo(channelDetailInfo, selectProgramIndex);
            SetPlayerPostions(new Duration(), new TimeSpan(), new TimeSpan());
        }
        HistoryRecordInfo _tempHistoryRecordInfo;

        /// <summary>
        /// Resumes a history entry. The record is kept in _tempHistoryRecordInfo so the success
        /// handler can find the saved episode by title.
        /// </summary>
        public void SetHistoryRecord(HistoryRecordInfo historyRecordInfo)
        {
            Reset();
            xStatusText.Text = "正在获取频道信息";
            ChannelDetailFactory factory = new ChannelDetailFactory();
            // Stored after Reset, which clears this field; the other order would leave null here,
            // and the success handler would drop the result.
            _tempHistoryRecordInfo = historyRecordInfo;
            factory.GetChannelDetailByVIDSucceed +=
                new ChannelDetailFactory.GetChannelDetailByVIDSucceedEventHandler(this.factoryForHistory_GetChannelDetailByVIDSucceed);
            factory.GetChannelDetailByVIDFailed +=
                new ChannelDetailFactory.GetChannelDetailByVIDFailedEventHandler(this.factoryForHistory_GetChannelDetailByVIDFailed);
            factory.GetChannelDetailAsync(historyRecordInfo.VID);
            // The saved position is passed, but with an empty Duration SetPlayerPostions ignores
            // it and shows zeros.
            SetPlayerPostions(new Duration(),
                              TimeSpan.FromSeconds(historyRecordInfo.CurrentPosition),
                              new TimeSpan());
        }

        /// <summary>
        /// Only the status text is cleared; the channel state and the buttons stay as they are.
        /// </summary>
        public void SetNone()
        {
            xStatusText.Text = "";
        }

        /// <summary>
        /// The setter applies visibility at once: Hide collapses xBorder and Show makes it visible.
        /// </summary>
        public ControlPanelMode Mode
        {
            get { return _mode; }
            set
            {

                _mode = value;
                if (_mode == ControlPanelMode.Hide)
                {
                    xBorder.Visibility = Visibility.Collapsed;
                }
                else
                {
                    xBorder.Visibility = Visibility.Visible;
                }

            }
        }

        /// <summary>
        /// Active states (Playing, Buffering, Opening) show Pause, enable Stop and put the channel
        /// title in the status text. Idle states show Play, disable Stop and clear the text. Any
        /// other state only swaps in the Play button and is logged. An exception, for example from
        /// reading Title while _channelDetailInfo is still null, is logged and not rethrown.
        /// </summary>
        public void SetPlayerCurrentStateChanged(System.Windows.Media.MediaElementState state)
        {
            try
            {
                LogManager.Ins.Log("xPPvodMedia_CurrentStateChanged " + state);
                if ((state == MediaElementState.Playing) || (state == MediaElementState.Buffering) ||
                    (state == MediaElementState.Opening))
                {
                    xStopButton.IsEnabled = true;
                    xPauseButton.Visibility = Visibility.Visible;
                    xPlayButton.Visibility = Visibility.Collapsed;
                    xStatusText.Text = "正在播放 " + _channelDetailInfo.Title;
                }
                else if ((state == MediaElementState.Stopped) || (state == MediaElementState.Individualizing) ||
                         (state == MediaElementState.Closed) || (state == MediaElementState.Paused))
                {
                    xPauseButton.Visibility = Visibility.Collapsed;
                    xPlayButton.Visibility = Visibility.Visible;
                    xStopButton.IsEnabled = false;
                    xStatusText.Text = "";
                }
                else
                {
                    {
                        xPauseButton.Visibility = Visibility.Collapsed;
                        xPlayButton.Visibility = Visibility.Visible;
                        LogManager.Ins.Log("出现不应该出现的状态: " + state);
                    }

                }
            }
            catch (Exception exc)
            {
                LogManager.Ins.Log("xPPvodMedia_CurrentStateChanged Exception:" + exc.ToString());
            }

        }
        /// <summary>
        /// 保存观看记录
        /// </summary>
        public void SaveChannelToHistory()
        {
            //判断电影是否播放
            if (xPositionText.Text == "")
            {
                return;
            }
            // The position text has the form "hh:mm:ss / hh:mm:ss", so splitting on '/' gives, for
            // example, "00:12:30 " and " 01:30:00". The first part parses to the current position,
            // 750 seconds in that example.
            String[] tempPositions = xPositionText.Text.Split(new char[] { '/' });
            LogManager.Ins.Log("保存电影观看记录");
            // The split above must come first, because this call overwrites xPositionText with
            // zeros; in the other order the saved position would always be 0.
            SetPlayerPostions(new Duration(), new TimeSpan(), new TimeSpan());
            HistoryRecordFactory factory = new HistoryRecordFactory();
            double currentPostion = TimeSpan.Parse(tempPositions[0]).TotalSeconds;
            bool isHasSubPro = false;
            string programTitle = "";
            // Notes whether the channel has episodes and, if it does, the title of the selected
            // one. SetHistoryRecord later uses that title to find the episode again.
            if (_channelDetailInfo != null && _channelDetailInfo.ProgramInfos.Count != 0 &&
                _channelDetailInfo.ProgramInfos != null)
            {
                isHasSubPro = true;
                // _selectProgramIndex must be inside ProgramInfos here, or the indexer throws.
                programTitle = _channelDetailInfo.ProgramInfos[_selectProgramIndex].Title;
            }
            // Without channel details nothing is saved, although the position display has already
            // been zeroed above.
            if (_channelDetailInfo == null)
            {
                return;
            }
            // The record copies the channel's descriptive fields plus the episode flag, the
            // episode title, the position in seconds and the episode index. Storing is left to
            // HistoryRecordFactory.
            factory.AddHistoryRecord(new HistoryRecordInfo(_channelDetailInfo.VID,
                                                        _channelDetailInfo.Title,
                                                        _channelDetailInfo.PlayLink,
                                                        _channelDetailInfo.TypeID,
                                                        _channelDetailInfo.ImgUrl,
                                                        _channelDetailInfo.CatalogTags,
                                                        _channelDetailInfo.DirectorTags,
                                                        _channelDetailInfo.ActTags,
                                                        _channelDetailInfo.YearTags,
                                                        _channelDetailInfo.AreaTags,
                                                        _channelDetailInfo.State,
                                                        _channelDetailInfo.Note,
                                                        _channelDetailInfo.Mark,
                                                        _channelDetailInfo.Bitrate,
                                                        _channelDetailInfo.ResolutionWidth,
                                                        _channelDetailInfo.ResolutionHeight,
                                                        _channelDetailInfo.IsHD,
                                                        _channelDetailInfo.IsRecommand,
                                                        _channelDetailInfo.IsNew, _channelDetailInfo.Is3D,
                                                        _channelDetailInfo.Duration,
                                                        isHasSubPro, programTitle, currentPostion, _selectProgramIndex));
        }

        /// <summary>
        /// Shows "position / length" and sizes the two bars inside the player slider. Each bar's
        /// width is the track width times its share of the length: with a 400-pixel track, a
        /// 3600-second length, 900 seconds played and 1800 downloaded, the play bar is 100 and the
        /// download bar 200 pixels.
        /// </summary>
        public void SetPlayerPostions(Duration naturalDuration, TimeSpan playPosition, TimeSpan downloadPosition)
        {
            _naturalDuration = naturalDuration;
            if (naturalDuration.HasTimeSpan)
            {
                xPositionText.Text = playPosition.ToString("hh\\:mm\\:ss") + " / " +
                                    naturalDuration.TimeSpan.ToString("hh\\:mm\\:ss");
                // A zero length would divide by zero and give infinite or NaN widths, so both bars
                // are set to 0 instead.
                if (naturalDuration.TimeSpan.TotalSeconds != 0)
                {
                    xWindowControlPlayerSlider.xDownloedRect.Width = xWindowControlPlayerSlider.xTotalRect.ActualWidth *
                                                                    downloadPosition.TotalSeconds /
                                                                    naturalDuration.TimeSpan.TotalSeconds;
                    xWindowControlPlayerSlider.xPlayRect.Width = xWindowControlPlayerSlider.xTotalRect.ActualWidth *
                                                                playPosition.TotalSeconds /
                                                                naturalDuration.TimeSpan.TotalSeconds;
                    // The thumb moves only when no drag is under way, so a user drag is not pulled
                    // back by playback updates.
                    if (!_isDragging)
                    {
                        xWindowControlPlayerSlider.SetSlider(naturalDuration, playPosition, downloadPosition);
                    }

                }
                else
                {
                    xWindowControlPlayerSlider.xDownloedRect.Width = 0;
                    xWindowControlPlayerSlider.xPlayRect.Width = 0;
                    if (!_isDragging)
                    {
                        xWindowControlPlayerSlider.SetSlider(new Duration(TimeSpan.FromSeconds(0)), new Duration(TimeSpan.FromSeconds(0)), new Duration(TimeSpan.FromSeconds(0)));
                    }
                }
            }
            else
            {
                // Without a known length, as right after a channel is set, the text and both bars
                // fall back to zero.
                LogManager.Ins.Log("SetPlayerPostions naturalDuration.HasTimeSpan == false");
                xPositionText.Text = "00:00:00 / 00:00:00";
                xWindowControlPlayerSlider.xDownloedRect.Width = 0;
                xWindowControlPlayerSlider.xPlayRect.Width = 0;
                if (!_isDragging)
                {
                    xWindowControlPlayerSlider.SetSlider(new Duration(TimeSpan.FromSeconds(0)), new Duration(TimeSpan.FromSeconds(0)), new Duration(TimeSpan.FromSeconds(0)));
                }
            }
        }

        /// <summary>
        /// Clears everything tied to the previous channel. Nulling _tempHistoryRecordInfo makes a
        /// late history lookup be ignored. The channel buttons stay disabled until
        /// SetChannelDetailInfo runs for the new channel.
        /// </summary>
        void Reset()
        {
            _tempHistoryRecordInfo = null;
            _channelDetailInfo = null;
            _selectProgramIndex = 0;
            xStatusText.Text = "";
            xProgramButton.IsEnabled = false;
            xDetailInfoButton.IsEnabled = false;
            xFavorButton.IsEnabled = false;
            xMarkButton.IsEnabled = false;
            xPrevButton.IsEnabled = false;
            xNextButton.IsEnabled = false;
            _naturalDuration = new Duration();
            // This text has no spaces around the slash, unlike the text SetPlayerPostions writes;
            // SaveChannelToHistory can parse both forms.
            xPositionText.Text = "00:00:00/00:00:00";
        }

        #region control event

        /// <summary>
        /// Runs when the layout root loads. It resets the panel and subscribes to the custom sound,
        /// brightness and player sliders, whose changes are relayed as this panel's events.
        /// </summary>
        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            Reset();
            xSoundCustomerSlider.SliderValueChange += new CustomerSlider.SliderValueChangeEventHandler(xSoundCustomerSlider_SliderValueChange);
            xWindowControlPlayerSlider.Seek += new WindowControlPlayerSlider.SeekEventHandler(xWindowControlPlayerSlider_Seek);
            xBrightCustomerSlider.SliderValueChange += new CustomerSlider.SliderValueChangeEventHandler(xBrightCustomerSlider_SliderValueChange);
            xLayoutRoot.MouseLeftButtonDown += new MouseButtonEventHandler(xLayoutRoot_MouseLeftButtonDown);
            xLayoutRoot.MouseLeftButtonUp += new MouseButtonEventHandler(xLayoutRoot_MouseLeftButtonUp);
            xBrightCustomerSlider.ValueMode = "full";
        }

        void xLayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        void xLayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Brightness is forwarded exactly as the custom slider reports it, with no scaling.
        /// </summary>
        void xBrightCustomerSlider_SliderValueChange(object sender, double value)
        {
            if (BrightValueChanged != null)
            {
                BrightValueChanged(this, value);
            }
        }

        /// <summary>
        /// While muted the host is told 0, but the value is still kept in _Soundvalue. Unmuting
        /// then restores the latest slider setting.
        /// </summary>
        void xSoundCustomerSlider_SliderValueChange(object sender, double value)
        {
            if (IsMute)
            {
                if (SoundValueChanged != null)
                {
                    SoundValueChanged(this, 0);
                }
            }
            else
            {
                if (SoundValueChanged != null)
                {
                    SoundValueChanged(this, value);
                }
            }
            _Soundvalue = value;
        }

        /// <summary>
        /// Relays the requested position; the seek itself is done by whoever handles Seek.
        /// </summary>
        void xWindowControlPlayerSlider_Seek(object sender, TimeSpan position)
        {
            if (Seek != null)
            {
                Seek(this, position);
            }
        }

        /// <summary>
        /// Stores the channel and episode index, then enables the buttons. Program needs more than
        /// one episode; Prev is off on the first episode and Next on the last, and both are off
        /// with 0 or 1 episodes. For example, with 5 episodes and index 4, Prev is on and Next is
        /// off. The index is not range-checked.
        /// </summary>
        private void SetChannelDetailInfo(ChannelDetailInfo channelDetailInfo, int selectProgramIndex)
        {
            _selectProgramIndex = selectProgramIndex;
            _channelDetailInfo = channelDetailInfo;
            if (_channelDetailInfo.ProgramInfos.Count > 1)
            {
                xProgramButton.IsEnabled = true;
            }
            xDetailInfoButton.IsEnabled = true;
            xFavorButton.IsEnabled = true;
            xMarkButton.IsEnabled = true;
            xPrevButton.IsEnabled = true;
            xNextButton.IsEnabled = true;

            if (channelDetailInfo.ProgramInfos.Count <= 1)
            {
                xPrevButton.IsEnabled = false;
                xNextButton.IsEnabled = false;
            }
            else if (selectProgramIndex <= 0)
            {
                xPrevButton.IsEnabled = false;
            }
            else if (selectProgramIndex >= channelDetailInfo.ProgramInfos.Count - 1)
            {
                xNextButton.IsEnabled = false;
            }
            if (_channelDetailInfo.ProgramInfos.Count == 0)
            {
                xStatusText.Text = "正在播放 " + _channelDetailInfo.Title;
            }
            else
            {
                // With episodes present the episode title is appended, which needs
                // _selectProgramIndex inside ProgramInfos.
                xStatusText.Text = "正在播放 " + _channelDetailInfo.Title + "  " + _channelDetailInfo.ProgramInfos[_selectProgramIndex].Title;
            }
        }

        #region click

        /// <summary>
        /// SearchClick carries the trimmed text. An empty box, or one still holding the placeholder
        /// "搜索片名...", raises nothing; Enter in xSearchTextBox_KeyDown applies the same checks.
        /// </summary>
        private void xSearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (xSearchTextBox.Text.Trim() == "" || xSearchTextBox.Text.Trim() == "搜索片名...")
            {
                return;
            }
            if (SearchClick != null)
            {
                SearchClick(this, xSearchTextBox.Text.Trim());
            }
        }
        private void xSearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Focus is requested on every key press; only Enter triggers the search.
            xSearchTextBox.Focus();
            if (e.Key == Key.Enter)
            {
                if (xSearchTextBox.Text.Trim() == "搜索片名..." || xSearchTextBox.Text.Trim() == "")
                {
                    return;
                }
                if (SearchClick != null)
                {
                    SearchClick(this, xSearchTextBox.Text.Trim());
                }
            }
        }
        /// <summary>
        /// Reset disables this button until details load, but the handler itself does not check, so
        /// subscribers get whatever _channelDetailInfo holds.
        /// </summary>
        private void xProgramButton_Click(object sender, RoutedEventArgs e)
        {
            if (_channelDetailInfo != null)
            {
                LogManager.Ins.Log("xProgramButton_Click _channelDetailInfo == " +
                                   _channelDetailInfo.Title);
            }
            if (ProgramClick != null)
            {
                ProgramClick(this, _channelDetailInfo, _selectProgramIndex);
            }
        }

        private void xDetailInfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (_channelDetailInfo != null)
            {
                LogManager.Ins.Log("xDetailInfoButton_Click _channelDetailInfo == " +
                                   _channelDetailInfo.Title);
            }
            if (DetailInfoClick != null)
            {
                DetailInfoClick(this, _channelDetailInfo);
            }
        }

        /// <summary>
        /// Unlike the program, detail and mark buttons, this click is not logged.
        /// </summary>
        private void xFavorButton_Click(object sender, RoutedEventArgs e)
        {
            if (FavClick != null)
            {
                FavClick(this, _channelDetailInfo);
            }
        }

        private void xMarkButton_Click(object sender, RoutedEventArgs e)
        {
            if (_channelDetailInfo != null)
            {
                LogManager.Ins.Log("xMarkButton_Click _channelDetailInfo == " +
                                   _channelDetailInfo.Title);
            }
            if (MarkClick != null)
            {
                MarkClick(this, _channelDetailInfo);
            }
        }

        #endregion

        /// <summary>
        /// Failure only changes the status text; the buttons stay disabled from Reset.
        /// </summary>
        void factory_GetChannelDetailByVIDFailed(object sender, Exception exc)
        {
            xStatusText.Text = "获得频道信息失败";


        }

        /// <summary>
        /// Details looked up by VID always start at the first episode.
        /// </summary>
        void factory_GetChannelDetailByVIDSucceed(object sender, ChannelDetailInfo channelDetailInfo)
        {
            SetChannelDetailInfo(channelDetailInfo, 0);
        }

        void factoryForHistory_GetChannelDetailByVIDFailed(object sender, Exception exc)
        {
            xStatusText.Text = "获得频道信息失败";
        }

        void factoryForHistory_GetChannelDetailByVIDSucceed(object sender, ChannelDetailInfo channelDetailInfo)
        {
            // A lookup that another channel has since replaced (Reset clears the record) is dropped.
            if (_tempHistoryRecordInfo == null || _tempHistoryRecordInfo.VID != channelDetailInfo.VID)
            {
                return;
            }
            // Falls back to index 0 when no episode title matches the saved one or the channel has
            // no episodes. With titles A, B, C and saved title B, the loop stops at index 1.
            _selectProgramIndex = 0;
            for (int i = 0; i < channelDetailInfo.ProgramInfos.Count; i++)
            {
                if (channelDetailInfo.ProgramInfos[i].Title == _tempHistoryRecordInfo.ProgramTitle)
                {
                    _selectProgramIndex = i;
                    break;
                }
            }
            SetChannelDetailInfo(channelDetailInfo, _selectProgramIndex);
        }

        /// <summary>
        /// Asks the host to play the previous episode. It returns quietly with no channel, no
        /// episodes, or an index already at 0. _selectProgramIndex is not changed here; it changes
        /// only through SetChannelDetailInfo, Reset or the history handler.
        /// </summary>
        private void xPrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (_channelDetailInfo == null)
            {
                return;
            }
            if (_channelDetailInfo.ProgramInfos.Count == 0)
            {
                return;
            }
            if (_selectProgramIndex <= 0)
            {
                return;
            }

            if (ChannelDetailPlayClick != null)
            {
                ChannelDetailPlayClick(this, _channelDetailInfo, _selectProgramIndex - 1);
            }
        }

        /// <summary>
        /// Mirrors Prev for the next episode. With 5 episodes and index 4, 4 is not below 4, so
        /// nothing is raised.
        /// </summary>
        private void xNextButton_Click(object sender, RoutedEventArgs e)
        {

            if (_channelDetailInfo == null)
            {
                return;
            }
            if (_channelDetailInfo.ProgramInfos.Count == 0)
            {
                return;
            }
            if (_selectProgramIndex >= _channelDetailInfo.ProgramInfos.Count - 1)
            {
                return;
            }
            if (ChannelDetailPlayClick != null)
            {
                ChannelDetailPlayClick(this, _channelDetailInfo, _selectProgramIndex + 1);
            }
        }
        /// <summary>
        /// Advances past the current episode, but only when ChannelDetailPlayClick has a
        /// subscriber. With 5 episodes and index 4, 4 &lt; 5, so it raises ControlStop and disables
        /// the panel. At a lower index it requests the next episode and enables the panel. Either
        /// way the current position is then saved to history.
        /// </summary>
        public void  xNextButtonManualClick()
        {
            if (ChannelDetailPlayClick != null)
            {
                //判断是否还有下一集
                if ((_channelDetailInfo.ProgramInfos.Count - 1) < (_selectProgramIndex + 1))
                {
                    //播放停止  
                    if (ControlStop != null)
                    {
                        ControlStop(this);
                    }
                    this.IsEnable = false;
                    LogManager.Ins.Log("无下一集");
                }
                else
                {
                    //换台
                    if (ChannelDetailPlayClick != null)
                    {
                        ChannelDetailPlayClick(this, _channelDetailInfo, _selectProgramIndex + 1);
                    }
                    this.IsEnable = true;
                }
                // Runs after the event, so it uses whatever channel and index the panel holds at
                // that point.
                SaveChannelToHistory();
            }
        }

        /// <summary>
        /// Muted means the mute button is collapsed and the unmute button is shown. Both accessors
        /// tolerate named elements that are not yet set.
        /// </summary>
        bool IsMute
        {
            get
            {
                // Before InitializeComponent has set the named fields the panel reports unmuted.
                if (xMuteButton == null)
                {
                    return false;
                }
                else
                {
                    return (xMuteButton.Visibility == Visibility.Collapsed);
                }

            }
            set
            {
                if (value == true)
                {
                    if (xMuteButton != null)
                    {
                        xMuteButton.Visibility = Visibility.Collapsed;
                    }
                    if (xUnmuteButton != null)
                    {
                        xUnmuteButton.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (xMuteButton != null)
                    {
                        xMuteButton.Visibility = Visibility.Visible;
                    }
                    if (xUnmuteButton != null)
                    {
                        xUnmuteButton.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a standard Slider and divides its value by 100, so 50 becomes 0.5; while muted,
        /// 0 is sent instead. This path does not update _Soundvalue.
        /// </summary>
        private void xSoundSlide_ValueChanged(object sender,
                                              RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsMute)
            {
                if (SoundValueChanged != null)
                {
                    SoundValueChanged(this, 0);
                }
            }
            else
            {
                if (SoundValueChanged != null)
                {
                    SoundValueChanged(this, e.NewValue / 100.00d);
                }
            }
        }

        /// <summary>
        /// Sends 0 to the host and moves focus to the unmute button, which the setter has just made
        /// visible.
        /// </summary>
        private void xMuteButton_Click(object sender, RoutedEventArgs e)
        {
            IsMute = true;
            xUnmuteButton.Focus();
            if (SoundValueChanged != null)
            {
                SoundValueChanged(this, 0);
            }
        }
        /// <summary>
        /// Resends _Soundvalue, the last custom-slider value, not the standard slider's value.
        /// </summary>
        private void xUnmuteButton_Click(object sender, RoutedEventArgs e)
        {
            IsMute = false;
            xMuteButton.Focus();
            if (SoundValueChanged != null)
            {
                SoundValueChanged(this, _Soundvalue);
            }
        }

        private void xPauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (ControlPause != null)
            {
                ControlPause(this);
            }
        }

        /// <summary>
        /// Also re-enables the panel, which reaching the last episode in xNextButtonManualClick
        /// disables.
        /// </summary>
        private void xPlayButton_Click(object sender, RoutedEventArgs e)
        {
            if (ControlPlay != null)
            {
                ControlPlay(this);
            }
            this.IsEnable = true;
        }

        private void xStopButton_Click(object sender, RoutedEventArgs e)
        {
            if (ControlStop != null)
            {
                ControlStop(this);
            }
        }

        private void xFullScreenButton_Click(object sender, RoutedEventArgs e)
        {

            if (FullScreenChange != null)
            {
                FullScreenChange(this);
            }
        }

        /// <summary>
        /// Arrow keys change the value by SmallChange only while Shift is held, clamped to Minimum
        /// and Maximum; without Shift the keys do nothing here. The slider is disabled for the
        /// length of the handler and re-enabled at its end.
        /// </summary>
        private void xSoundSlide_KeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is Slider))
            {
                return;
            }
            Slider slider = (sender as Slider);
            slider.IsEnabled = false;
            switch (e.Key)
            {
                case Key.Right:
                case Key.Up:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        slider.Value += slider.SmallChange;
                        if (slider.Value > slider.Maximum)
                        {
                            slider.Value = slider.Maximum;
                        }
                    }
                    break;
                case Key.Left:
                case Key.Down:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        slider.Value -= slider.SmallChange;
                        if (slider.Value < slider.Minimum)
                        {
                            slider.Value = slider.Minimum;
                        }
                    }
                    break;
            }
            slider.IsEnabled = true;
        }

        private void xBrightSlide_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (BrightValueChanged != null)
            {
                BrightValueChanged(this, e.NewValue);
            }
        }


        /// <summary>
        /// Toggles the brightness slider between visible and collapsed.
        /// </summary>
        private void xLightControlButton_Click(object sender, RoutedEventArgs e)
        {
            if (xBrightCustomerSlider.Visibility == Visibility.Collapsed)
            {
                xBrightCustomerSlider.Visibility = Visibility.Visible;
            }
            else
            {
                xBrightCustomerSlider.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Clears the placeholder on focus so typing starts in an empty box; any other text is
        /// kept.
        /// </summary>
        private void xSearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (xSearchTextBox.Text.Trim() == "搜索片名...")
            {
                xSearchTextBox.Text = "";
            }
        }
        #region mouse
        /// <summary>
        /// In Hide mode the border reappears at full opacity while the pointer is over the panel.
        /// base.OnMouseEnter is called only in that mode.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            LogManager.Ins.Log("OnMouseEnter " + _mode);
            if (_mode == ControlPanelMode.Hide)
            {
                xBorder.Visibility = Visibility.Visible;
                xBorder.Opacity = 1;
                base.OnMouseEnter(e);
            }
        }

        /// <summary>
        /// In Hide mode the border collapses again when the pointer leaves; in Show mode it stays,
        /// and base.OnMouseLeave is always called.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            LogManager.Ins.Log("OnMouseLeave " + _mode);
            if (_mode == ControlPanelMode.Hide)
            {
                xBorder.Visibility = Visibility.Collapsed;
            }
            base.OnMouseLeave(e);

        }

        private void xBrightSlide_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void xBrightSlide_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void xSoundSlide_GotFocus(object sender, RoutedEventArgs e)
        {
            SetSlideBorderShowOrHide(true, xSoundSlideBorder);
        }

        /// <summary>
        /// Shows or collapses the given border. The focus handlers below use it so the sound and
        /// brightness borders are visible only while their slider has focus.
        /// </summary>
        private void SetSlideBorderShowOrHide(bool isShow, Border border)
        {
            if (isShow)
            {
                border.Visibility = Visibility.Visible;
            }
            else
            {
                border.Visibility = Visibility.Collapsed;
            }
        }

        private void xSoundSlide_LostFocus(object sender, RoutedEventArgs e)
        {
            SetSlideBorderShowOrHide(false, xSoundSlideBorder);
        }

        private void xBrightSlide_GotFocus(object sender, RoutedEventArgs e)
        {
            SetSlideBorderShowOrHide(true, xBrightSlideBorder);
        }

        private void xBrightSlide_LostFocus(object sender, RoutedEventArgs e)
        {
            SetSlideBorderShowOrHide(false, xBrightSlideBorder);
        }
        #endregion
        #endregion

    }
}
