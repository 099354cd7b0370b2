/*
 * Drives the content views through a UI session. Each test opens a Session, clicks or keys named
 * elements, lets queued work finish with Plugin.RunUntilIdle, and then checks the visual tree or
 * the loading flower's state. The helpers build entity objects with fixed filler fields, so only
 * the VID and the mark vary, and they find elements by name under the application's root visual.
 * Tests that stop the VOD server restart it in a finally block on the port read from http_proxy,
 * so later tests still reach it. Tests that seed favourites or history clear the store first and
 * pass keepStore, so the session keeps those records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using valvotec.sl.client.Content;
using valvotec.sl.client.Controls;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;
using Xunit;

namespace VodClient.Tests
{
    /// <summary>
    /// 各内容视图（src/Content）：列表翻页与失败、收藏页数、历史重开、评分、剧集按钮、推荐加载
    /// </summary>
    public class ContentTests
    {
        /// <summary>
        /// Finds LayoutRoot under the current root visual. It is only called inside a Session
        /// block, where a root visual exists; outside one, the FindName call has nothing to run on.
        /// </summary>
        private static Grid RootGrid()
        {
            return (Grid)((FrameworkElement)Application.Current.RootVisual).FindName("LayoutRoot");
        }

        /// <summary>
        /// Builds a channel whose title and play link come from vid; for example, vid 5 gives the
        /// title 片5 and a link whose path holds 5. The mark defaults to 7.5 and every other
        /// argument is fixed filler.
        /// </summary>
        private static ChannelInfo Channel(int vid, double mark = 7.5)
        {
            return new ChannelInfo(vid, "片" + vid, "http://media.vod.example/play/" + vid + "/1.wmv", 1, "img", "剧情", "导演", "演员", "2010", "内地",
                0, "", mark, 800, 640, 360, false, false, false, false, 90);
        }

        /// <summary>
        /// Builds the same filler as Channel but as a history record; the extra trailing fields are
        /// false, empty and zero.
        /// </summary>
        private static HistoryRecordInfo Record(int vid)
        {
            return new HistoryRecordInfo(vid, "片" + vid, "http://media.vod.example/play/" + vid + "/1.wmv", 1, "img", "剧情", "导演", "演员", "2010", "内地",
                0, "", 7.5, 800, 640, 360, false, false, false, false, 90, false, "", 0, 0);
        }

        /// <summary>
        /// Reaches the channel list's wait flower through two nested FindName lookups under the
        /// catalog panel. Its LoadDataState shows whether the last list or search load ended in
        /// failure.
        /// </summary>
        private static Flower CatalogListFlower()
        {
            FrameworkElement catalog = (FrameworkElement)((FrameworkElement)Application.Current.RootVisual).FindName("xCatalogPanel");
            FrameworkElement list = (FrameworkElement)catalog.FindName("xChannelListContent");
            return (Flower)list.FindName("xWaitFlower");
        }

        [Fact]
        public void ChannelList_ANewTypeOnALaterPageLoadsItsFirstPage()
        {
            // The expected count of four titles depends on this 600 by 500 window, so the
            // page-down moves to a second page before the type changes.
            using (Session s = new Session(width: 600, height: 500))
            {
                s.Click("HeaderButton xMovieButton");
                s.Click("Button xPagedownButton");
                // Changing the type on a later page must reset paging: the slider is expected back
                // at value 0 with a full first page of titles.
                s.Click("HeaderButton xTVButton");
                Assert.Equal(4, s.Lines("TextBlock xChannelTitleText").Length);
                Assert.Contains("value=0", s.Line("Slider xPageSlider"));
            }
        }

        [Fact]
        public void ChannelList_AFailedListOrSearchShowsTheFailState()
        {
            using (Session s = new Session())
            {
                s.Click("HeaderButton xMovieButton");
                // The port is read before stopping, so the finally block can restart the server on
                // the same one; without the restart, every later test would lose its server.
                int port = new Uri(Environment.GetEnvironmentVariable("http_proxy")).Port;
                Vod.Server.Stop();
                try
                {
                    s.Click("HeaderButton xTVButton");
                    Assert.Equal(Flower.DataState.Fail, CatalogListFlower().LoadDataState);
                    // The search box is addressed by its session index, typed into and submitted
                    // with Enter; a search against the stopped server must also leave the flower
                    // in Fail.
                    s.Do("type " + s.Index("TextBox xSearchTextBox") + " 追踪");
                    s.Do("key Enter");
                    Assert.Equal(Flower.DataState.Fail, CatalogListFlower().LoadDataState);
                }
                finally
                {
                    Vod.Server.Start(port);
                }
            }
        }

        [Fact]
        public void Favourites_AnExactMultipleOfThePageHasNoEmptyPage()
        {
            // The store is cleared first so that the four favourites added here are the only ones:
            // exactly one full page at this window size.
            Vod.ClearStore();
            FavourFactory favours = new FavourFactory();
            foreach (int vid in new[] { 1, 2, 3, 4 })
            {
                favours.AddFavours(Channel(vid));
            }
            using (Session s = new Session(keepStore: true, width: 600, height: 500))
            {
                s.Click("Button xFavButton");
                Assert.Equal(4, s.Lines("ChannelItem cItems").Length);
                // With exactly four items, PageDown must not open an empty second page, so the
                // same four items stay shown.
                s.Do("key " + s.Index("ChannelListContent xFavContent") + " PageDown");
                Assert.Equal(4, s.Lines("ChannelItem cItems").Length);
            }
        }

        [Fact]
        public void History_ReopenedAfterNewRecordsShowsThemAndPagesThrough()
        {
            // Two records exist when history first opens; 28 more (vids 103 to 130) are added
            // while it is shown, so reopening must reload rather than reuse the first list.
            Vod.ClearStore();
            HistoryRecordFactory history = new HistoryRecordFactory();
            history.AddHistoryRecord(Record(101));
            history.AddHistoryRecord(Record(102));
            using (Session s = new Session(keepStore: true))
            {
                s.Click("Button xHistoryButton");
                Assert.Equal(2, s.Lines("HistoryRecordItem xItem").Length);
                for (int vid = 103; vid <= 130; vid++)
                {
                    history.AddHistoryRecord(Record(vid));
                }
                // Leaving for the recommend view and coming back forces history to reopen.
                s.Click("Button xRecomandButton");
                s.Click("Button xHistoryButton");
                // Exactly one xItem0 marks the first page; after PageDown none remains while other
                // xItem entries do, which shows the second page was reached.
                Assert.Single(s.Lines("HistoryRecordItem xItem0"));
                s.Click("Button xPagedownButton");
                Assert.Empty(s.Lines("HistoryRecordItem xItem0"));
                Assert.NotEmpty(s.Lines("HistoryRecordItem xItem"));
            }
        }

        [Fact]
        public void Ratings_AChannelSetBeforeLoadGetsFiveItemsOnce()
        {
            using (new Session())
            {
                // Both controls get their channel before they join the tree, so their load work
                // has to pick it up. The rating value is the mark divided by ten: 7.5 gives 0.75
                // and 9.0 gives 0.9.
                MarkContent mark = new MarkContent();
                mark.ChannelInfo = Channel(1);
                MarkContentOutSider outSider = new MarkContentOutSider();
                outSider.ChannelInfo = Channel(2, 9.0);
                RootGrid().Children.Add(mark);
                RootGrid().Children.Add(outSider);
                Plugin.RunUntilIdle();

                Rating rating = (Rating)mark.FindName("xRating");
                Assert.Equal(5, rating.Items.Count);
                Assert.Equal(0.75, rating.Value);
                Rating outSiderRating = (Rating)outSider.FindName("xRating");
                Assert.Equal(5, outSiderRating.Items.Count);
                Assert.Equal(0.9, outSiderRating.Value);
                // Clearing the channel must neither rebuild nor drop the rating items, so the
                // count stays at five.
                outSider.ChannelInfo = null;
                Assert.Equal(5, outSiderRating.Items.Count);
            }
        }

        [Fact]
        public void ProgramList_ASizeBeforeAnyDetailIsQuietAndTheFirstDetailsButtonsTakeTheTitleWidth()
        {
            // The plugin log is captured to catch an Unhandled Error from sizing before any detail
            // exists; the finally block resets it to null so later tests do not write into this
            // writer.
            StringWriter log = new StringWriter();
            Plugin.LogWriter = log;
            try
            {
                using (new Session())
                {
                    ProgramListContent list = new ProgramListContent();
                    RootGrid().Children.Add(list);
                    Plugin.RunUntilIdle();
                    Assert.DoesNotContain("Unhandled Error", log.ToString());

                    List<ProgramInfo> programs = new List<ProgramInfo> { new ProgramInfo(13, "第1集", "a"), new ProgramInfo(13, "第2集", "b") };
                    // The detail carries two programs, so two buttons are expected, each 33 wide,
                    // which the test name ties to the title width.
                    list.ChannelDetailInfo = new ChannelDetailInfo(13, "剧", "a", 2, "img", "", "", "", "", "", 0, "", 0, 0, 0, 0,
                        false, false, false, false, 0, "", programs);
                    Plugin.RunUntilIdle();
                    Grid grid = (Grid)list.FindName("xGridContent");
                    Assert.Equal(2, grid.Children.Count);
                    Assert.All(grid.Children, b => Assert.Equal(33, ((Button)b).Width));
                }
            }
            finally
            {
                Plugin.LogWriter = null;
            }
        }

        [Fact]
        public void Welcome_ASizeBeforeLoadedStillLoadsTheChannels()
        {
            using (new Session())
            {
                WelcomeContent welcome = new WelcomeContent();
                RootGrid().Children.Add(welcome);
                // UpdateLayout forces a size pass before the loaded work runs; the channel grid
                // must still fill afterwards.
                welcome.UpdateLayout();
                Plugin.RunUntilIdle();
                Assert.NotEmpty(((Grid)welcome.FindName("xChannelListGrid")).Children);
            }
        }
    }
}
