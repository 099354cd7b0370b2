/*
 * Drives the client end to end through Session, with one test per job. Each test starts a host,
 * usually with an emptied store, and issues clicks, keys, gestures and waits. It then checks the
 * screen text, the global Application state or the reports the server has received. Persistence
 * tests dispose the first Session and open a second one with keepStore: true. Report tests take
 * Vod.Server.Reports.Count first so that only their own reports are counted.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace VodClient.Tests
{
    /// <summary>
    /// shared/JOBS.md 的每个任务一个短测试，从启动开始经宿主驱动
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Job01_StartShowsThePageAndReportsTheSameUidTwice()
        {
            int from = Vod.Server.Reports.Count;
            using (Session s = new Session())
            {
                // At the default 1024x768 the start screen has seven header buttons and eight
                // channel items.
                Assert.Equal(7, s.Lines("HeaderButton x").Length);
                Assert.Equal(8, s.Lines("ChannelItem").Length);
                Assert.Single(s.Lines("星际迷航者"));
                Assert.Single(s.Lines("WelcomeBar xWelcomeBar"));
                Assert.Single(s.Lines("TextBlock xPositionText \"00:00:00/00:00:00\""));
                Assert.Single(s.Lines("TextBox xSearchTextBox"));
                Assert.Single(s.Lines("SettingBar xSettingBar"));
                Assert.Single(s.Lines("WindowControl xWindowControl"));
            }
            // An empty second launch that keeps the store; its only use is to send a second TQD
            // report.
            using (Session s = new Session(keepStore: true))
            {
            }
            var tqd = Vod.Reports("TQD", from);
            Assert.Equal(2, tqd.Count);
            Assert.False(string.IsNullOrEmpty(tqd[0]["uid"]));
            // Both TQD reports carry the same uid, so the id survives a restart that keeps the
            // store.
            Assert.Equal(tqd[0]["uid"], tqd[1]["uid"]);
        }

        [Fact]
        public void Job02_BrowseATypeShowsItsDimensionsAndFirstPage()
        {
            using (Session s = new Session())
            {
                s.Click("HeaderButton xTVButton");
                Assert.Single(s.Lines("TextBlock xTitleTextBlock \"类型\""));
                Assert.Single(s.Lines("TextBlock xTitleTextBlock \"地区\""));
                Assert.Single(s.Lines("TextBlock xTitleTextBlock \"年代\""));
                // One 全部 button per dimension: three titled dimensions, three buttons.
                Assert.Equal(3, s.Lines("Button \"全部\"").Length);
                Assert.Equal(6, s.Lines("ChannelItem cItems").Length);
                Assert.Single(s.Lines("小城故事三则"));
                Assert.Empty(s.Lines("星际迷航者"));
                // The selected header button is drawn with foreground #FFFFFF00.
                Assert.Contains("foreground=#FFFFFF00", s.Line("\"电视剧\""));
                // Browsing a type removes the welcome content.
                Assert.Empty(s.Lines("WelcomeContent xWelcomeContent"));
            }
        }

        [Fact]
        public void Job03_TagsFilterTheListAndAllDropsThem()
        {
            using (Session s = new Session())
            {
                s.Click("HeaderButton xTVButton");
                s.Click("Button \"悬疑\"");
                string[] items = s.Lines("TextBlock xChannelTitleText");
                // A tag leaves at least one and at most five of the six items.
                Assert.True(items.Length > 0 && items.Length < 6);
                s.Click("Button \"全部\"");
                Assert.Equal(6, s.Lines("TextBlock xChannelTitleText").Length);
            }
        }

        [Fact]
        public void Job04_PagingMovesThroughPagesAndStopsAtTheEnds()
        {
            // The smaller window lowers the page capacity below eight, so the movie list has more
            // than one page.
            using (Session s = new Session(width: 600, height: 500))
            {
                s.Click("HeaderButton xMovieButton");
                string first = s.Line("TextBlock xChannelTitleText");
                int perPage = s.Lines("TextBlock xChannelTitleText").Length;
                Assert.True(perPage < 8);
                s.Click("Button xPagedownButton");
                // The first title being gone from the screen shows that the page moved.
                Assert.DoesNotContain(first, s.Screen);
                // PageUp is sent as a key to the list element itself, addressed by its number.
                s.Do("key " + s.Index("ChannelListContent xChannelListContent") + " PageUp");
                Assert.Contains(first, s.Screen);
                // Paging up on the first page leaves the first page in place.
                s.Click("Button xPageupButton");
                Assert.Contains(first, s.Screen);
                // A negative wheel delta pages down, and the swipe down that follows pages back
                // up.
                s.Do("wheel " + s.Index("ChannelListContent xChannelListContent") + " -120");
                Assert.DoesNotContain(first, s.Screen);
                s.Do("swipe down");
                Assert.Contains(first, s.Screen);
            }
        }

        [Fact]
        public void Job05_SearchListsMatchingTitlesAndIgnoresThePlaceholder()
        {
            using (Session s = new Session())
            {
                s.Click("Button xSearchButton");
                // The search view opens without a channel list until a query runs.
                Assert.Empty(s.Lines("ChannelListContent xChannelListContent"));
                // type addresses the text box by its number; the Enter key then runs the search.
                s.Do("type " + s.Index("TextBox xSearchTextBox") + " 追踪");
                s.Do("key Enter");
                string[] titles = s.Lines("TextBlock xChannelTitleText");
                // Exactly two titles match, and each contains the query.
                Assert.Equal(2, titles.Length);
                Assert.All(titles, t => Assert.Contains("追踪", t));
            }
        }

        [Fact]
        public void Job06_HotListRanksATypeByPlays()
        {
            using (Session s = new Session())
            {
                // The hot list opens first, and then a type button picks which ranking is shown.
                s.Click("Button xHotButton");
                s.Click("Button \"电视剧\"");
                Assert.Contains("\"电视剧\"", s.Line("TextBlock xHotTypeText"));
                string[] titles = s.Lines("TextBlock xSimpleChannelTitleText");
                Assert.Equal(6, titles.Length);
                Assert.Contains("长安乐师", titles[0]);
                // The first ranked entry shows rank text "1".
                Assert.Contains("\"1\"", s.Line("TextBlock xSimpleNoText"));
            }
        }

        [Fact]
        public void Job07_DetailsShowTheFieldsHideEmptyOnesAndClose()
        {
            using (Session s = new Session())
            {
                s.Click("Button xDetailInfoButton \"i\"");
                Assert.Contains("星际迷航者", s.Line("TextBlock xTitleTB"));
                Assert.Contains("大卫·米勒", s.Line("TextBlock xDirectorTB"));
                Assert.Contains("罗伯特·韦恩", s.Line("TextBlock xActorTB"));
                Assert.Contains("美国", s.Line("TextBlock xAreaTB"));
                Assert.Contains("9.1", s.Line("TextBlock xMarkTB"));
                Assert.Contains("2000K", s.Line("TextBlock xBitrateTB"));
                Assert.Contains("飞船", s.Line("TextBlock xChannelInfoText"));
                // This channel shows no episode-count line at all, which is how empty fields are
                // hidden.
                Assert.Empty(s.Lines("TextBlock xProgramCountTB"));
                s.Click("Button xCloseButton \"关闭\"");
                Assert.Empty(s.Lines("TextBlock xTitleTB"));
                Assert.Equal(8, s.Lines("ChannelItem").Length);

                // The first sport channel's details show a title line but no director line.
                s.Click("HeaderButton xSportButton");
                s.Click("Button xDetailInfoButton \"i\"");
                Assert.Single(s.Lines("TextBlock xTitleTB"));
                Assert.Empty(s.Lines("TextBlock xDirectorTB"));
            }
        }

        [Fact]
        public void Job08_EpisodesListOneButtonEachAndPlayTheChosenOne()
        {
            using (Session s = new Session())
            {
                s.Click("HeaderButton xTVButton");
                // nth=2 picks the third info button on the TV page, the channel whose media URLs
                // below carry 13.
                s.Click("Button xDetailInfoButton \"i\"", 2);
                Assert.Contains("3", s.Line("TextBlock xProgramCountTB"));
                s.Click("Button xProgramsButton");
                // Before a choice, the first episode button is drawn with foreground #FFFFA500.
                Assert.Single(s.Lines("Button \"第1集\" foreground=#FFFFA500"));
                Assert.Single(s.Lines("Button \"第3集\""));
                s.Click("Button \"第2集\"");
                // The URL path is play/{vid}/{episode}, so choosing episode 2 of channel 13 plays
                // 13/2.wmv.
                Assert.Contains("source=http://media.vod.example/play/13/2.wmv state=Playing", s.Screen);
                Assert.Contains("正在播放 小城故事三则", s.Line("TextBlock xStatusText"));
            }
        }

        [Fact]
        public void Job09_PlayShowsStatusAdvancesAndTheBarActsOnThePlayer()
        {
            using (Session s = new Session())
            {
                s.Click("Button xChannelImageButton");
                // Clicking the first start-page picture plays channel 3 from episode 1.
                Assert.Contains("source=http://media.vod.example/play/3/1.wmv state=Playing", s.Screen);
                Assert.Contains("正在播放 星际迷航者", s.Line("TextBlock xStatusText"));
                // After 3.5 s the position shows whole seconds, 00:00:03, against a 02:15:00
                // length.
                s.Do("wait 3.5");
                Assert.Contains("\"00:00:03 / 02:15:00\"", s.Line("TextBlock xPositionText"));
                s.Click("Button xPauseButton");
                Assert.Contains("state=Paused", s.Screen);
                s.Click("Button xPlayButton");
                // Shift+Right on the slider seeks forward, so one second later the position must
                // not read the unseeked 00:00:04.
                s.Do("key " + s.Index("WindowControlPlayerSlider") + " Shift+Right");
                s.Do("wait 1");
                Assert.DoesNotContain("\"00:00:04 /", s.Screen);
                s.Click("Button xMuteButton");
                // Mute sets the MediaElement volume to 0, and unmute returns it to 0.5.
                Assert.Contains("volume=0", s.Line("MediaElement"));
                s.Click("Button xUnmuteButton");
                Assert.Contains("volume=0.5", s.Line("MediaElement"));
                s.Click("Button xStopButton");
                Assert.Contains("state=Stopped", s.Screen);
                s.Click("Button xFullScreenButton");
                // Full screen is read from the global Application host, not from the screen text.
                Assert.True(System.Windows.Application.Current.Host.Content.IsFullScreen);
            }
        }

        [Fact]
        public void Job09_AtAnEpisodesEndTheNextPlaysAndAfterTheLastPlaybackStops()
        {
            using (Session s = new Session())
            {
                s.Click("HeaderButton xTVButton");
                // The third TV channel (13) starts at its first episode.
                s.Click("Button xChannelImageButton", 2);
                Assert.Contains("play/13/1.wmv state=Playing", s.Screen);
                // After 6 s episode 2 is playing. Twelve seconds later the last episode has ended
                // and the player is Stopped on episode 3 instead of moving on.
                s.Do("wait 6");
                Assert.Contains("play/13/2.wmv state=Playing", s.Screen);
                s.Do("wait 12");
                Assert.Contains("play/13/3.wmv state=Stopped", s.Screen);
            }
        }

        [Fact]
        public void Job10_HistoryKeepsARecordPerChannelAndResumesIt()
        {
            using (Session s = new Session())
            {
                // The first session plays channel 3 briefly, then plays channel 13, moves to
                // episode 2 and stops at about 2 s.
                s.Click("Button xChannelImageButton");
                s.Click("HeaderButton xTVButton");
                s.Click("Button xChannelImageButton", 2);
                s.Click("Button xNextButton");
                s.Do("wait 2.5");
                s.Click("Button xStopButton");
            }
            using (Session s = new Session(keepStore: true))
            {
                s.Click("Button xHistoryButton");
                // The newest record comes first, with the episode title and whole-second position.
                // The channel-3 record has an empty episode part, hence the double space.
                Assert.Contains("小城故事三则 观看到 第2集 (00:00:02)", s.Line("TextBlock xSimpleRecordText"));
                Assert.Contains("星际迷航者 观看到  (00:00:00)", s.Line("TextBlock xSimpleRecordText", 1));
                // Mouse-enter on the first record item comes before clicking its resume button.
                s.Do("enter " + s.Index("HistoryRecordItem xItem0"));
                s.Click("Button xHistoryRecordButton");
                // Resuming plays the saved episode from the saved position, 00:00:02.
                Assert.Contains("play/13/2.wmv state=Playing position=00:00:02", s.Screen);
            }
        }

        [Fact]
        public void Job11_FavouritesAskAddAndListTheChannel()
        {
            using (Session s = new Session())
            {
                s.Click("Button xFavButton");
                // An empty store shows the no-favourites message.
                Assert.Single(s.Lines("TextBlock xNoDataTextBlock \"您还未收藏节目\""));
                s.Click("Button xRecomandButton");
                s.Click("Button xChannelImageButton");
                s.Click("Button xFavorButton");
                // The first press asks a question, OK adds the channel and closes the dialog, and
                // a second press reports it as already added.
                Assert.Single(s.Lines("TextBlock xQuestionTextBlock"));
                s.Click("Button xOKButton");
                Assert.Empty(s.Lines("AddFavDialog"));
                s.Click("Button xFavorButton");
                Assert.Single(s.Lines("TextBlock xAddedTextBlock"));
                s.Click("Button xAddedOKButton");
            }
            using (Session s = new Session(keepStore: true))
            {
                s.Click("Button xFavButton");
                // The added favourite is still listed after a restart that keeps the store.
                Assert.Single(s.Lines("ChannelItem cItems"));
                Assert.Contains("星际迷航者", s.Line("TextBlock xChannelTitleText"));
            }
        }

        [Fact]
        public void Job12_RatingShowsTheMarkAsStars()
        {
            using (Session s = new Session())
            {
                s.Click("Button xChannelImageButton");
                s.Click("Button xMarkButton");
                // A mark of 9.1 out of 10 shows as rating value 0.91.
                Assert.Contains("value=0.91", s.Line("Rating xRating"));
                s.Click("Button xOKButton");
                Assert.Empty(s.Lines("Rating xRating"));
            }
        }

        [Fact]
        public void Job13_ChangeSkinSetsTheClickedPictureAsBackground()
        {
            using (Session s = new Session())
            {
                s.Click("Button xChangeSkinButton");
                // The picker lists bg1 to bg4, and clicking the third makes bg3 the background
                // image.
                Assert.Contains("Images/bg1.png", s.Line("Image xBGImage1"));
                Assert.Contains("Images/bg4.png", s.Line("Image xBGImage4"));
                s.Click("Image xBGImage3");
                Assert.Contains("Images/bg3.png", s.Line("Image xBackGroundImage"));
            }
        }

        [Fact]
        public void Job14_EffectsFlagFlipsIsSavedAndSwapsTheStyles()
        {
            bool before;
            using (Session s = new Session())
            {
                s.Click("Button xSystemSettingButton");
                // The starting flag is read from the screen, so the test holds for either default.
                before = s.Lines("CheckBox xEffectsSwitchCheckBox checked=True").Length == 1;
                s.Click("CheckBox xEffectsSwitchCheckBox");
                Assert.Single(s.Lines("CheckBox xEffectsSwitchCheckBox checked=" + !before));
                // Unchecking from checked loads the Basic button styles, and checking from
                // unchecked loads the Florid ones.
                Assert.Contains(System.Windows.Application.Current.Resources.MergedDictionaries,
                    d => d.Source.OriginalString.Contains(before ? "Styles/Basic/Buttons.xaml" : "Styles/Florid/Buttons.xaml"));
            }
            using (Session s = new Session(keepStore: true))
            {
                s.Click("Button xSystemSettingButton");
                // The second launch shows the flipped value, so the flag was saved to the store.
                Assert.Single(s.Lines("CheckBox xEffectsSwitchCheckBox checked=" + !before));
                s.Click("CheckBox xEffectsSwitchCheckBox");
                s.Click("HeaderButton xTVButton");
                // Each switch swaps style dictionaries, so the 全部 button foreground alternates
                // between #FFF5F5F5 and #FFFFFFFF.
                Assert.Contains("foreground=" + (before ? "#FFF5F5F5" : "#FFFFFFFF"), s.Line("Button \"全部\""));
                s.Click("CheckBox xEffectsSwitchCheckBox");
                Assert.Contains("foreground=" + (before ? "#FFFFFFFF" : "#FFF5F5F5"), s.Line("Button \"全部\""));
            }
        }

        [Fact]
        public void Job15_InstallOnceThenWindowControlsOutOfBrowser()
        {
            using (Session s = new Session())
            {
                s.Click("Button xInstallButton");
                Assert.Equal(System.Windows.InstallState.Installed, System.Windows.Application.Current.InstallState);
                // LogWriter captures the plugin log only around the second install click, which
                // logs 无需再次安装. It is reset to null so later tests don't write into it.
                StringWriter log = new StringWriter();
                System.Windows.Plugin.LogWriter = log;
                s.Click("Button xInstallButton");
                System.Windows.Plugin.LogWriter = null;
                Assert.Contains("无需再次安装", log.ToString());
                // In the browser, Max and Restore toggle full screen.
                s.Click("Button xMaxButton");
                Assert.True(System.Windows.Application.Current.Host.Content.IsFullScreen);
                s.Click("Button xRestoreButton");
                Assert.False(System.Windows.Application.Current.Host.Content.IsFullScreen);
            }
            using (Session s = new Session(outOfBrowser: true))
            {
                // Out of browser, a drag on the window drag area by -500,-500 leaves the main
                // window at 780 by 540.
                s.Do("drag " + s.Index("WindowDrag xWindowDrag") + " -500 -500");
                Assert.Equal(780, System.Windows.Application.Current.MainWindow.Width);
                Assert.Equal(540, System.Windows.Application.Current.MainWindow.Height);
                s.Click("Button xMinButton");
                Assert.Equal(System.Windows.WindowState.Minimized, System.Windows.Application.Current.MainWindow.WindowState);
                s.Click("Button xCloseButton \"关闭\"");
                // Close out of browser shuts the plugin down.
                Assert.True(System.Windows.Plugin.IsClosed);
            }
        }

        [Fact]
        public void Job16_GesturesOpenCloseAndPageTheVisiblePanelAndZoomTogglesFullScreen()
        {
            using (Session s = new Session())
            {
                s.Click("HeaderButton xMovieButton");
                // A left swipe hides the open movie list and a right swipe brings all eight items
                // back. Zoom out enters full screen and zoom in leaves it.
                s.Do("swipe left");
                Assert.Empty(s.Lines("ChannelItem"));
                s.Do("swipe right");
                Assert.Equal(8, s.Lines("ChannelItem").Length);
                s.Do("zoom out");
                Assert.True(System.Windows.Application.Current.Host.Content.IsFullScreen);
                s.Do("zoom in");
                Assert.False(System.Windows.Application.Current.Host.Content.IsFullScreen);
            }
        }

        [Fact]
        public void Job17_BackspaceClosesTheInnermostView()
        {
            using (Session s = new Session())
            {
                s.Click("HeaderButton xMovieButton");
                s.Click("Button xDetailInfoButton \"i\"");
                // Each Back closes one level: first the details, then the channel list, then the
                // catalog dimensions.
                s.Do("key Back");
                Assert.Empty(s.Lines("TextBlock xTitleTB"));
                Assert.Equal(8, s.Lines("ChannelItem").Length);
                s.Do("key Back");
                Assert.Empty(s.Lines("ChannelItem"));
                Assert.Single(s.Lines("CatalogDimension xCatalogtDimension"));
                s.Do("key Back");
                Assert.Empty(s.Lines("CatalogDimension xCatalogtDimension"));
            }
        }

        [Fact]
        public void Job18_QuitReportsTheStayTime()
        {
            int from = Vod.Server.Reports.Count;
            using (Session s = new Session())
            {
                // Stay time is reported in whole seconds, so a 5 s wait gives staytime 5.
                s.Do("wait 5");
                // The quit command's screen output is the plain text "bye".
                Assert.Equal("bye", s.Do("quit"));
            }
            var tc = Vod.Reports("TC", from);
            Assert.Single(tc);
            Assert.Equal("5", tc[0]["staytime"]);
        }

        [Fact]
        public void Job19_AChannelWithoutMediaShowsTheFailureDialog()
        {
            using (Session s = new Session())
            {
                // nth=6 picks the seventh start-page channel. It has no media, so the failure
                // dialog shows AG_E_NETWORK_ERROR.
                s.Click("Button xChannelImageButton", 6);
                Assert.Contains("AG_E_NETWORK_ERROR", s.Line("TextBlock xInfoTextBlock \"不能播放该视频，错误原因是: "));
            }
        }

        [Fact]
        public void Job20_UpdateCheckOutOfBrowserShowsItsOutcome()
        {
            using (Session s = new Session(outOfBrowser: true))
            {
                // With no update available, an out-of-browser start shows no dialog.
                Assert.Empty(s.Lines("CustomizeDialog"));
            }
            // A global flag, reset in finally so later tests start without an update.
            System.Windows.Plugin.UpdateAvailable = true;
            try
            {
                using (Session s = new Session(outOfBrowser: true))
                {
                    Assert.Single(s.Lines("TextBlock xInfoTextBlock \"发现新版本"));
                }
            }
            finally
            {
                System.Windows.Plugin.UpdateAvailable = false;
            }
        }

        [Fact]
        public void Job21_PlayingReportsTheChannel()
        {
            int from = Vod.Server.Reports.Count;
            using (Session s = new Session())
            {
                s.Click("Button xChannelImageButton");
            }
            var playing = Vod.Reports("Playing", from);
            Assert.Single(playing);
            // Exactly one Playing report, carrying vid 3 of the first channel.
            Assert.Equal("3", playing[0]["vid"]);
        }
    }
}
