/*
 * Acts as the hub of the player screen. Once the layout has loaded, it subscribes to events from
 * the header, welcome, catalog, detail, control, setting and window controls and routes each one
 * either to the media element or to panel visibility. Each play request, whether from a list, a
 * detail view or a history record, first calls SaveChannelToHistory and hands the new channel to
 * the control panel, then goes through Play. Play sets the source, starts playback and the
 * position timer, and sends a playing report. While the timer runs, it pushes position and
 * download progress to the control panel twice a second, and full-screen changes, the Back key and
 * touch gestures go to whichever panel is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using valvotec.sl.client.Content;
using valvotec.sl.client.Controls;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;
using valvotec.sl.client.Log;

namespace valvotec.sl.client
{
    /// <summary>
    /// 主页面：创建并连接各个面板、控制条与播放器
    /// </summary>
    public partial class MainPage : UserControl
    {
        #region 全局变量
        /// <summary>
        /// 播放进度刷新定时器
        /// </summary>
        private DispatcherTimer _positionTimer;
        /// <summary>
        /// 播放统计（DACPlaying）
        /// </summary>
        private DACFactory _dacFactory = new DACFactory();
        /// <summary>
        /// Created on load for this page; only its single-finger and two-finger zoom gesture events
        /// are used.
        /// </summary>
        private TouchGesture _touchGesture;
        /// <summary>
        /// 续播时媒体打开后要跳到的位置（秒）
        /// </summary>
        private double _resumePosition;
        #endregion

        #region 构造函数
        public MainPage()
        {
            InitializeComponent();
        }
        #endregion

        #region 初始化
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            //导航栏
            xHeaderPanel.SelectType += new HeaderPanel.TypeSelectEventHandler(xHeaderPanel_SelectType);

            //欢迎面板
            xWelcomePanel.ChannelPlayClick += new WelcomePanel.ChannelPlayClickEventHandler(Panel_ChannelPlayClick);
            xWelcomePanel.ChannelDetailPlayClick += new WelcomePanel.ChannelDetailPlayClickEventHandler(Panel_ChannelDetailPlayClick);
            xWelcomePanel.HistoryRecordPlayClick += new WelcomePanel.HistoryRecoredPlayClickEventHandler(xWelcomePanel_HistoryRecordPlayClick);
            xWelcomePanel.HistoryRecordDetailPlayClick += new WelcomePanel.HistoryRecoredPlayByChannelInfoAndChannelDetailInfoClickEventHandler(xWelcomePanel_HistoryRecordDetailPlayClick);
            xWelcomePanel.Close += new WelcomePanel.CloseEventHandler(xWelcomePanel_Close);

            //分类面板
            xCatalogPanel.ChannelPlayClick += new CatalogPanel.ChannelPlayClickEventHandler(Panel_ChannelPlayClick);
            xCatalogPanel.ChannelDetailPlayClick += new CatalogPanel.ChannelDetailPlayClickEventHandler(Panel_ChannelDetailPlayClick);
            xCatalogPanel.Close += new CatalogPanel.CloseEventHandler(xCatalogPanel_Close);

            //频道详细面板
            xChannelDetailPanel.ChannelDetailPlayClick += new ChannelDetailPanel.ChannelPlayClickEventHandler(Panel_ChannelDetailPlayClick);
            xChannelDetailPanel.Close += new ChannelDetailPanel.CloseEventHandler(xChannelDetailPanel_Close);

            //控制条
            xControlPanel.ChannelDetailPlayClick += new ControlPanel.ChannelDetailPlayClickEventHandler(Panel_ChannelDetailPlayClick);
            xControlPanel.ControlPlay += new ControlPanel.ControlPlayEventHandler(xControlPanel_ControlPlay);
            xControlPanel.ControlPause += new ControlPanel.ControlPauseEventHandler(xControlPanel_ControlPause);
            xControlPanel.ControlStop += new ControlPanel.ControlStopEventHandler(xControlPanel_ControlStop);
            xControlPanel.Seek += new ControlPanel.SeekEventHandler(xControlPanel_Seek);
            xControlPanel.SoundValueChanged += new ControlPanel.SoundValueChangedEventHandler(xControlPanel_SoundValueChanged);
            xControlPanel.BrightValueChanged += new ControlPanel.BrightValueChangedEventHandler(xControlPanel_BrightValueChanged);
            xControlPanel.FullScreenChange += new ControlPanel.FullScreenEventHandler(FullScreenChange);
            xControlPanel.SearchClick += new ControlPanel.SearchClickEventHandler(xControlPanel_SearchClick);
            xControlPanel.ProgramClick += new ControlPanel.ProgramClickEvnetHandler(xControlPanel_ProgramClick);
            xControlPanel.DetailInfoClick += new ControlPanel.DetailInfoClickEvnetHandler(xControlPanel_DetailInfoClick);
            xControlPanel.MarkClick += new ControlPanel.MarkClickEvnetHandler(xControlPanel_MarkClick);
            xControlPanel.FavClick += new ControlPanel.FavClickEvnetHandler(xControlPanel_FavClick);

            //设置面板
            xSettingPanel.BackGroundChangeClick += new SettingPanel.BackGroundChangeClickEventHandler(xSettingPanel_BackGroundChangeClick);
            xSettingPanel.EffectSwitch += new SettingPanel.EffectSwitchEventHandler(xSettingPanel_EffectSwitch);

            //窗口
            xWindowControl.FullScreenChange += new WindowControl.FullScreenEventHandler(FullScreenChange);
            // The host raises this event for every full-screen change, including one the user
            // makes outside the buttons, so the layout follows the actual state.
            Application.Current.Host.Content.FullScreenChanged += new EventHandler(Content_FullScreenChanged);

            //播放进度
            _positionTimer = new DispatcherTimer();
            // At 500 ms the progress display updates about twice a second. The timer runs from
            // Play until Stop or a media failure.
            _positionTimer.Interval = TimeSpan.FromMilliseconds(500);
            _positionTimer.Tick += new EventHandler(positionTimer_Tick);

            //手势
            _touchGesture = new TouchGesture(this);
            _touchGesture.SingleFingerGesture += new SingleFingerGestureEventHandler(touchGesture_SingleFingerGesture);
            _touchGesture.DoubleFingerZoomGesture += new DoubleFingerZoomGestureEventHandler(touchGesture_DoubleFingerZoomGesture);

            //开机显示推荐内容
            xWelcomePanel.IsShowContent = true;

            // 拖动边在各自的 Loaded 中先隐藏，等它们都加载完再按窗口状态显示
            Dispatcher.BeginInvoke(delegate { Content_FullScreenChanged(this, EventArgs.Empty); });

            //检查更新
            if (Application.Current.IsRunningOutOfBrowser)
            {
                // Updates are checked only when running out of browser, and the result arrives in
                // Current_CheckAndDownloadUpdateCompleted.
                Application.Current.CheckAndDownloadUpdateCompleted += new CheckAndDownloadUpdateCompletedEventHandler(Current_CheckAndDownloadUpdateCompleted);
                Application.Current.CheckAndDownloadUpdateAsync();
            }
        }

        void Current_CheckAndDownloadUpdateCompleted(object sender, CheckAndDownloadUpdateCompletedEventArgs e)
        {
            // Errors are checked only when no update was found. A PlatformNotSupportedException
            // gets its own dialog, and any other error shows its message.
            if (e.UpdateAvailable)
            {
                new CustomizeDialog(CustomizeDialog.ContentTextType.UpdateSuccess, "").Show();
            }
            else if (e.Error != null)
            {
                if (e.Error is PlatformNotSupportedException)
                {
                    new CustomizeDialog(CustomizeDialog.ContentTextType.FailureCanNotRun, "").Show();
                }
                else
                {
                    new CustomizeDialog(CustomizeDialog.ContentTextType.FailureOthers, e.Error.Message).Show();
                }
            }
        }
        #endregion

        #region 导航
        void xHeaderPanel_SelectType(object sender, TypeInfo typeInfo)
        {
            // Choosing a type hides the welcome and detail panels, shows the catalog in List mode
            // for that type and puts the header in full mode with the type marked as current.
            xWelcomePanel.Visibility = Visibility.Collapsed;
            xChannelDetailPanel.Visibility = Visibility.Collapsed;
            xCatalogPanel.Visibility = Visibility.Visible;
            xCatalogPanel.xChannelListContent.Mode = ChannelListContent.ContentMode.List;
            xCatalogPanel.SelectType = typeInfo.TypeID;
            xCatalogPanel.IsShowContent = true;
            xHeaderPanel.Mode = HeaderPanel.ContentMode.Full;
            xHeaderPanel.CurrentType = typeInfo.TypeID;
        }

        void xCatalogPanel_Close(object sender)
        {
            // Closing the catalog brings back the welcome panel and asks it to show its content
            // again.
            xCatalogPanel.Visibility = Visibility.Collapsed;
            xWelcomePanel.Visibility = Visibility.Visible;
            xWelcomePanel.IsShowContent = true;
        }

        void xWelcomePanel_Close(object sender)
        {
            // No other panel is made visible when the welcome panel closes.
            xWelcomePanel.Visibility = Visibility.Collapsed;
        }

        void xChannelDetailPanel_Close(object sender)
        {
            xChannelDetailPanel.Visibility = Visibility.Collapsed;
        }

        void xControlPanel_SearchClick(object sender, string searchKey)
        {
            // Search reuses the catalog panel in Search mode. Unlike choosing a type, it leaves
            // the header's mode and current type as they were.
            xWelcomePanel.Visibility = Visibility.Collapsed;
            xChannelDetailPanel.Visibility = Visibility.Collapsed;
            xCatalogPanel.Visibility = Visibility.Visible;
            xCatalogPanel.xChannelListContent.Mode = ChannelListContent.ContentMode.Search;
            xCatalogPanel.xChannelListContent.SearchKey = searchKey;
            xCatalogPanel.IsShowContent = true;
        }

        /// <summary>
        /// 在频道详细面板中按模式显示当前频道
        /// </summary>
        private void ShowChannelDetailPanel(ChannelDetailInfo channelDetailInfo, int programIndex, ChannelDetailPanel.ContentMode mode)
        {
            // A null detail leaves the panel as it is.
            if (channelDetailInfo == null)
            {
                return;
            }
            xChannelDetailPanel.ChannelDetailInfo = channelDetailInfo;
            // The same object fills both properties; Play also accepts a ChannelDetailInfo where a
            // ChannelInfo is expected.
            xChannelDetailPanel.ChannelInfo = channelDetailInfo;
            xChannelDetailPanel.ProgramIndex = programIndex;
            xChannelDetailPanel.Visibility = Visibility.Visible;
            xChannelDetailPanel.Mode = mode;
        }

        void xControlPanel_ProgramClick(object sender, ChannelDetailInfo channelDetailInfo, int programIndex)
        {
            // The program index matters only in Program mode; the Content, Mark and Fav buttons
            // all pass 0.
            ShowChannelDetailPanel(channelDetailInfo, programIndex, ChannelDetailPanel.ContentMode.Program);
        }

        void xControlPanel_DetailInfoClick(object sender, ChannelDetailInfo channelDetailInfo)
        {
            ShowChannelDetailPanel(channelDetailInfo, 0, ChannelDetailPanel.ContentMode.Content);
        }

        void xControlPanel_MarkClick(object sender, ChannelDetailInfo channelDetailInfo)
        {
            ShowChannelDetailPanel(channelDetailInfo, 0, ChannelDetailPanel.ContentMode.Mark);
        }

        void xControlPanel_FavClick(object sender, ChannelDetailInfo channelDetailInfo)
        {
            ShowChannelDetailPanel(channelDetailInfo, 0, ChannelDetailPanel.ContentMode.Fav);
        }
        #endregion

        #region 播放
        void Panel_ChannelPlayClick(object sender, ChannelInfo channelInfo)
        {
            // Each play path calls SaveChannelToHistory before giving the control panel its new
            // channel. A plain list item always starts from position 0.
            xControlPanel.SaveChannelToHistory();
            xControlPanel.SetChannalInfo(channelInfo);
            Play(channelInfo, channelInfo.PlayLink, 0);
        }

        void Panel_ChannelDetailPlayClick(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex)
        {
            xControlPanel.SaveChannelToHistory();
            xControlPanel.SetDetailChannelInfo(channelDetailInfo, selectIndex);
            // GetPlayLink returns the selected episode's link when selectIndex is in range, and
            // the channel's own link otherwise.
            Play(channelDetailInfo, GetPlayLink(channelDetailInfo, selectIndex, channelDetailInfo.PlayLink), 0);
        }

        void xWelcomePanel_HistoryRecordPlayClick(object sender, HistoryRecordInfo historyRecordInfo)
        {
            xControlPanel.SaveChannelToHistory();
            xControlPanel.SetHistoryRecord(historyRecordInfo);
            // A history item resumes at its stored position once the media has opened.
            Play(historyRecordInfo, historyRecordInfo.PlayLink, historyRecordInfo.CurrentPosition);
        }

        void xWelcomePanel_HistoryRecordDetailPlayClick(object sender, ChannelInfo channelInfo, ChannelDetailInfo channelDetailInfo, int programIndex, HistoryRecordInfo historyRecordInfo)
        {
            xControlPanel.SaveChannelToHistory();
            xControlPanel.SetHistoryRecord(historyRecordInfo);
            // Falls back to the history record's own link when the detail has no episode at
            // programIndex.
            Play(historyRecordInfo, GetPlayLink(channelDetailInfo, programIndex, historyRecordInfo.PlayLink), historyRecordInfo.CurrentPosition);
        }

        /// <summary>
        /// 有剧集时取所选剧集的地址
        /// </summary>
        private string GetPlayLink(ChannelDetailInfo channelDetailInfo, int programIndex, string playLink)
        {
            // Example: with three programs, index 2 gives the third program's link, while -1, 3 or
            // a null list fall back to playLink.
            if (channelDetailInfo != null && channelDetailInfo.ProgramInfos != null
                && programIndex >= 0 && programIndex < channelDetailInfo.ProgramInfos.Count)
            {
                return channelDetailInfo.ProgramInfos[programIndex].PlayLink;
            }
            return playLink;
        }

        private void Play(ChannelInfo channelInfo, string playLink, double position)
        {
            LogManager.Ins.Log("MainPage Play " + channelInfo.VID + " " + playLink);
            // Kept for xMediaElement_MediaOpened, which seeks to this position after the new
            // source has opened and then clears it.
            _resumePosition = position;
            xMediaElement.Source = new Uri(playLink, UriKind.RelativeOrAbsolute);
            xMediaElement.Play();
            xControlPanel.IsEnable = true;
            xWelcomePanel.IsPlaying = true;
            xSettingPanel.IsPlaying = true;
            xWindowControl.IsPlaying = true;
            // The position timer starts together with playback. Stop and a media failure stop it,
            // but Pause leaves it running.
            _positionTimer.Start();

            // 与 DACTQD、DACTC 一样编码后上报
            util.ReadOrWritePCGUID();
            // ReadOrWritePCGUID runs first so that util._guid is set before it goes into the
            // report. DateTime.Now.ToString() uses the current culture's format.
            _dacFactory.DACPlaying(util.Encode("logname=Playing&uid=" + util._guid + "&vid=" + channelInfo.VID
                + "&title=" + channelInfo.Title + "&sendtime=" + DateTime.Now.ToString(), "valvotec"));
        }
        #endregion

        #region 播放器与控制条
        void xMediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // Every state change is forwarded unchanged to the control panel.
            xControlPanel.SetPlayerCurrentStateChanged(xMediaElement.CurrentState);
        }

        void xMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Only a positive resume position causes a seek. It is reset to 0 afterwards, so a
            // later open starts at the beginning.
            if (_resumePosition > 0)
            {
                xMediaElement.Position = TimeSpan.FromSeconds(_resumePosition);
                _resumePosition = 0;
            }
        }

        void xMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // When a file ends, the control panel's next-button handling decides what plays next.
            xControlPanel.xNextButtonManualClick();
        }

        void xMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // The timer stops so that no further positions are pushed while the failure dialog is
            // shown.
            _positionTimer.Stop();
            new CustomizeDialog(CustomizeDialog.ContentTextType.FailurePlay, e.ErrorException.Message).Show();
        }

        void positionTimer_Tick(object sender, EventArgs e)
        {
            // Until the duration is known there is nothing to scale the download progress against,
            // so the tick is skipped.
            if (!xMediaElement.NaturalDuration.HasTimeSpan)
            {
                return;
            }
            // The buffered point is the duration times DownloadProgress (0 to 1); for example, a
            // 600-second file that is 25% downloaded gives 150 seconds.
            xControlPanel.SetPlayerPostions(xMediaElement.NaturalDuration,
                                            xMediaElement.Position,
                                            TimeSpan.FromSeconds(xMediaElement.NaturalDuration.TimeSpan.TotalSeconds * xMediaElement.DownloadProgress));
        }

        void xControlPanel_ControlPlay(object sender)
        {
            xMediaElement.Play();
            // The timer is restarted because Stop or a media failure may have stopped it.
            _positionTimer.Start();
        }

        void xControlPanel_ControlPause(object sender)
        {
            xMediaElement.Pause();
        }

        void xControlPanel_ControlStop(object sender)
        {
            _positionTimer.Stop();
            // History is saved before Stop, which returns the media to its start.
            xControlPanel.SaveChannelToHistory();
            xMediaElement.Stop();
        }

        void xControlPanel_Seek(object sender, TimeSpan position)
        {
            xMediaElement.Position = position;
        }

        void xControlPanel_SoundValueChanged(object sender, double volume)
        {
            // The slider's 0 to 1 range maps directly onto MediaElement.Volume, which uses the
            // same range.
            xMediaElement.Volume = volume;
        }

        /// <summary>
        /// 亮度 1 为原亮度，越小遮罩越暗
        /// </summary>
        void xControlPanel_BrightValueChanged(object sender, double brightness)
        {
            // Example: brightness 1 makes the overlay fully transparent, and 0.7 gives an opacity
            // of 0.3.
            xBrightRect.Opacity = 1 - brightness;
        }
        #endregion

        #region 设置
        void xSettingPanel_BackGroundChangeClick(object sender, ImageSource imgSource)
        {
            xBackGroundImage.Source = imgSource;
        }

        /// <summary>
        /// 特效开关只影响导航栏的背光画布，其余由各控件在切换时自行读取 util._isOpenEffects
        /// </summary>
        void xSettingPanel_EffectSwitch(object sender)
        {
            // Shows or hides the header's background canvas according to the current value of
            // util._isOpenEffects.
            xHeaderPanel.xBackGroundCanvas.Visibility = util._isOpenEffects ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region 全屏与窗口
        void FullScreenChange(object sender)
        {
            // Only toggles the state; the FullScreenChanged event that follows updates the layout,
            // not this method.
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        void Content_FullScreenChanged(object sender, EventArgs e)
        {
            // Full screen hides the control panel and both drag edges and maximizes xWindowDrag.
            // Leaving full screen shows the control panel again.
            if (Application.Current.Host.Content.IsFullScreen)
            {
                xWindowControl.Mode = WindowControl.ContentMode.FullScreen;
                xControlPanel.Mode = ControlPanel.ControlPanelMode.Hide;
                xWindowDrag.windowMaximized();
                xHorizontalDrag.Visibility = Visibility.Collapsed;
                xVerticalDrag.Visibility = Visibility.Collapsed;
            }
            else
            {
                xWindowControl.Mode = WindowControl.ContentMode.Normal;
                xControlPanel.Mode = ControlPanel.ControlPanelMode.Show;
                // The normal window frame and the drag edges are restored only out of browser; in
                // the browser the edges stay hidden.
                if (Application.Current.IsRunningOutOfBrowser)
                {
                    xWindowDrag.windowNormal();
                    xHorizontalDrag.Visibility = Visibility.Visible;
                    xVerticalDrag.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        #region 按键与手势
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Back pressed inside a text box is left to the box for deleting characters.
            if (e.Key != Key.Back || e.OriginalSource is TextBox)
            {
                return;
            }
            // 由内向外关闭：详细面板、分类面板、欢迎面板
            if (xChannelDetailPanel.Visibility == Visibility.Visible)
            {
                xChannelDetailPanel.Visibility = Visibility.Collapsed;
            }
            else if (xCatalogPanel.Visibility == Visibility.Visible)
            {
                // The catalog and welcome panels handle Back themselves, while the detail panel is
                // simply hidden.
                xCatalogPanel.DoBackSpaceKeyDown();
            }
            else if (xWelcomePanel.Visibility == Visibility.Visible)
            {
                xWelcomePanel.DoBackSpaceKeyDown();
            }
        }

        void touchGesture_SingleFingerGesture(object sender, SingleFingerGestureEventArgs e)
        {
            // Only one panel receives the gesture, and the catalog takes it when both panels are
            // visible.
            if (xCatalogPanel.Visibility == Visibility.Visible)
            {
                xCatalogPanel.DoSinleFingerGusture(e);
            }
            else if (xWelcomePanel.Visibility == Visibility.Visible)
            {
                xWelcomePanel.DoSinleFingerGusture(e);
            }
        }

        void touchGesture_DoubleFingerZoomGesture(object sender, DoubleFingerZoomGestureEventArgs e)
        {
            // ZoomOut enters full screen and ZoomIn leaves it; any other direction does nothing.
            if (e.Direction == DoubleFingerZoomGestureEventArgs.DoubleFingerZoomGestureDrirection.ZoomOut)
            {
                Application.Current.Host.Content.IsFullScreen = true;
            }
            else if (e.Direction == DoubleFingerZoomGestureEventArgs.DoubleFingerZoomGestureDrirection.ZoomIn)
            {
                Application.Current.Host.Content.IsFullScreen = false;
            }
        }
        #endregion
    }
}
