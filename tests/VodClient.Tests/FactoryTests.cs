/*
 * Exercises each factory against the test VOD server. A test subscribes to Succeed, Failed or
 * Timeout events, starts an async request, then either pumps with Plugin.RunUntilIdle or moves the
 * clock with Plugin.Advance before asserting what the handlers collected. Every test opens a
 * Session first, because the factories run on its UI thread. Server changes sit in try/finally, so
 * they are undone for later tests: stopping it and restarting it on the http_proxy port, or giving
 * it a delay while RequestWait is shortened. DAC reports are read from the server's report list,
 * starting at the count taken before the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;
using Xunit;

namespace VodClient.Tests
{
    /// <summary>
    /// 各工厂的解析、失败与超时；会话提供工厂运行所在的 UI 线程
    /// </summary>
    public class FactoryTests
    {
        [Fact]
        public void TypeFactory_GetTypesAsyncGivesEveryTypeOfTheReply()
        {
            using (new Session())
            {
                // The handler overwrites got; if the event never fires, got stays null and the
                // Select below throws.
                List<TypeInfo> got = null;
                TypeFactory factory = new TypeFactory();
                factory.GetTypesSucceed += (sender, typeInfos) => got = typeInfos;
                factory.GetTypesAsync();
                Plugin.RunUntilIdle();
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, got.Select(t => t.TypeID));
                Assert.Equal("电影", got[0].TypeName);
                Assert.Equal("游戏", got[6].TypeName);
                Assert.Equal(4, got[6].TypeCount);
            }
        }

        [Fact]
        public void Factories_ARequestStartedFromTheSucceedHandlerStillReportsBack()
        {
            using (new Session())
            {
                // 各工厂在第一次成功的处理方法里再发起一次请求，两次都应报回
                List<string> got = new List<string>();
                TypeFactory types = new TypeFactory();
                types.GetTypesSucceed += (sender, typeInfos) =>
                {
                    got.Add("types");
                    // A reply is counted only after it arrives, so the nested request is started
                    // just once, from the first reply.
                    if (got.Count(g => g == "types") == 1)
                        types.GetTypesAsync();
                };
                types.GetTypesAsync();
                TagFactory tags = new TagFactory();
                tags.GetTagsSucceed += (sender, tagInfos) =>
                {
                    got.Add("tags " + tagInfos[0].Dimension);
                    // Chaining area to year makes the second reply tell itself apart from the
                    // first through its Dimension.
                    if (tagInfos[0].Dimension == "area")
                        tags.GetTagsAsync(2, "year");
                };
                tags.GetTagsAsync(2, "area");
                ChannelDetailFactory detail = new ChannelDetailFactory();
                detail.GetChannelDetailByVIDSucceed += (sender, info) =>
                {
                    got.Add("detail " + info.VID);
                    if (info.VID == 3)
                        detail.GetChannelDetailAsync(13);
                };
                detail.GetChannelDetailAsync(3);
                ImageInfoFactory images = new ImageInfoFactory();
                images.GetImageInfo += (sender, imageInfos) =>
                {
                    got.Add("images");
                    if (got.Count(g => g == "images") == 1)
                        images.GetImageInfos();
                };
                images.GetImageInfos();
                Plugin.RunUntilIdle();
                // Replies from different factories may arrive in any order, so the list is sorted
                // ordinally before comparing: two per factory, eight in all.
                Assert.Equal(new[] { "detail 13", "detail 3", "images", "images", "tags area", "tags year", "types", "types" }, got.OrderBy(g => g, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void DACFactory_AStartedAgainCountsTheStayTimeFromTheNewStart()
        {
            using (new Session())
            {
                // Taking the count first means only reports sent by this test are read.
                int from = Vod.Server.Reports.Count;
                DACFactory factory = new DACFactory();
                // The second DACTQD, 3 seconds after the first, restarts the stay timer, so the TC
                // report 5 seconds later must say 5 rather than 8.
                factory.DACTQD();
                Plugin.Advance(TimeSpan.FromSeconds(3));
                factory.DACTQD();
                Plugin.Advance(TimeSpan.FromSeconds(5));
                factory.DACTC();
                Plugin.RunUntilIdle();
                var tc = Vod.Reports("TC", from);
                Assert.Single(tc);
                Assert.Equal("5", tc[0]["staytime"]);
            }
        }

        [Fact]
        public void ChannelDetailFactory_ReadsFieldsFlagsResolutionAndEpisodes()
        {
            using (new Session())
            {
                // The two requests run one after another with a pump between them, so got[0] is
                // VID 3 and got[1] is VID 13.
                List<ChannelDetailInfo> got = new List<ChannelDetailInfo>();
                ChannelDetailFactory factory = new ChannelDetailFactory();
                factory.GetChannelDetailByVIDSucceed += (sender, info) => got.Add(info);
                factory.GetChannelDetailAsync(3);
                Plugin.RunUntilIdle();
                factory.GetChannelDetailAsync(13);
                Plugin.RunUntilIdle();

                ChannelDetailInfo film = got[0];
                Assert.Equal("星际迷航者", film.Title);
                Assert.Equal(9.1, film.Mark);
                Assert.Equal(2000, film.Bitrate);
                Assert.Equal(1920, film.ResolutionWidth);
                Assert.Equal(1080, film.ResolutionHeight);
                // VID 3 is a film with all four flags set and no episodes. VID 13 is a series with
                // no flags; its episodes carry their own links, and the series play link equals
                // its first episode's.
                Assert.True(film.IsHD && film.IsRecommand && film.IsNew && film.Is3D);
                Assert.Empty(film.ProgramInfos);
                Assert.Contains("飞船", film.Content);

                ChannelDetailInfo series = got[1];
                Assert.False(series.IsHD || series.IsRecommand || series.IsNew || series.Is3D);
                Assert.Equal(new[] { "第1集", "第2集", "第3集" }, series.ProgramInfos.Select(p => p.Title));
                Assert.All(series.ProgramInfos, p => Assert.Equal(13, p.ChannelVID));
                Assert.Equal("http://media.vod.example/play/13/3.wmv", series.ProgramInfos[2].PlayLink);
                Assert.Equal("http://media.vod.example/play/13/1.wmv", series.PlayLink);
            }
        }

        [Fact]
        public void TagFactory_CountsTheTypesTagsInOneDimension()
        {
            using (new Session())
            {
                List<TagInfo> got = null;
                TagFactory factory = new TagFactory();
                factory.GetTagsSucceed += (sender, tags) => got = tags;
                // For type 2's area dimension, four tags are expected, each with a count above
                // zero and a total of 6.
                factory.GetTagsAsync(2, "area");
                Plugin.RunUntilIdle();
                Assert.Equal(new[] { "内地", "台湾", "韩国", "香港" }, got.Select(t => t.TagName));
                Assert.All(got, t => Assert.True(t.TypeID == 2 && t.Dimension == "area" && t.TagCount > 0));
                Assert.Equal(6, got.Sum(t => t.TagCount));
            }
        }

        [Fact]
        public void ChannelFactory_ListFiltersByEveryTagAndPagesWithTotals()
        {
            using (new Session())
            {
                List<ChannelInfo> page = null;
                int count = 0, pages = 0;
                ChannelFactory factory = new ChannelFactory();
                factory.GetChannelsByListSucceed += (sender, infos, c, p) => { page = infos; count = c; pages = p; };

                // Page 3 at size 3 over 8 channels: ceil(8 / 3) gives 3 pages, and the last page
                // holds 8 - 6 = 2.
                factory.GetChannelsByListAsync(1, null, 3, 3);
                Plugin.RunUntilIdle();
                Assert.Equal(2, page.Count);
                Assert.Equal(8, count);
                Assert.Equal(3, pages);

                // Both tags filter at once, so only channels that match both catalog 剧情 and area
                // 内地 remain: VIDs 1 and 7 on a single page of size 8.
                List<TagInfo> tags = new List<TagInfo> { new TagInfo(1, "catalog", "剧情", 0), new TagInfo(1, "area", "内地", 0) };
                factory.GetChannelsByListAsync(1, tags, 1, 8);
                Plugin.RunUntilIdle();
                Assert.Equal(new[] { 1, 7 }, page.Select(c => c.VID).OrderBy(v => v));
                Assert.All(page, c => Assert.True(c.CatalogTags.Contains("剧情") && c.AreaTags == "内地"));
                Assert.Equal(1, pages);
            }
        }

        [Fact]
        public void ChannelFactory_RankOrdersByPlaysAndSearchMatchesAcrossTypes()
        {
            using (new Session())
            {
                List<ChannelInfo> ranked = null, found = null;
                int count = 0;
                ChannelFactory factory = new ChannelFactory();
                factory.GetChannelsByRankSucceed += (sender, infos) => ranked = infos;
                factory.GetChannelsBySearchSucceed += (sender, infos, c, p) => { found = infos; count = c; };

                // The three highest-played channels of type 1 come back most played first, so the
                // order is 3, 1, 2.
                factory.GetChannelsByRankAsync(1, 3);
                Plugin.RunUntilIdle();
                Assert.Equal(new[] { 3, 1, 2 }, ranked.Select(c => c.VID));

                // Search is not limited by type: the two hits fall in types 1 and 2.
                factory.GetChannelsBySearchAsync("追踪", 1, 8);
                Plugin.RunUntilIdle();
                Assert.Equal(2, count);
                Assert.Equal(new[] { 1, 2 }, found.Select(c => c.TypeID).OrderBy(t => t));
            }
        }

        [Fact]
        public void Factories_ReportFailedWhenTheServerCannotAnswer()
        {
            using (new Session())
            {
                List<string> failed = new List<string>();
                ChannelDetailFactory detail = new ChannelDetailFactory();
                detail.GetChannelDetailByVIDFailed += (sender, exc) => failed.Add("detail");
                // VID 9999 reaches a running server but has no detail, and that must also raise
                // Failed.
                detail.GetChannelDetailAsync(9999);
                Plugin.RunUntilIdle();
                Assert.Equal(new[] { "detail" }, failed);

                // With the server stopped, all five remaining requests are started before one
                // pump, and each uses its own factory instance so every Failed event is told
                // apart.
                int port = new Uri(Environment.GetEnvironmentVariable("http_proxy")).Port;
                Vod.Server.Stop();
                try
                {
                    TypeFactory types = new TypeFactory();
                    types.GetTypesFailed += (sender, exc) => failed.Add("types");
                    types.GetTypesAsync();
                    TagFactory tags = new TagFactory();
                    tags.GetTagsFailed += (sender, exc) => failed.Add("tags");
                    tags.GetTagsAsync(1, "catalog");
                    ChannelFactory channels = new ChannelFactory();
                    channels.GetChannelsByRankFailed += (sender, exc) => failed.Add("rank");
                    channels.GetChannelsByRankAsync(1, 8);
                    ChannelFactory list = new ChannelFactory();
                    list.GetChannelsByListFailed += (sender, exc) => failed.Add("list");
                    list.GetChannelsByListAsync(1, null, 1, 8);
                    ChannelFactory search = new ChannelFactory();
                    search.GetChannelsBySearchFailed += (sender, exc) => failed.Add("search");
                    search.GetChannelsBySearchAsync("追踪", 1, 8);
                    Plugin.RunUntilIdle();
                }
                finally
                {
                    Vod.Server.Start(port);
                }
                // Failures arrive in any order, so the list is sorted before comparing.
                Assert.Equal(new[] { "detail", "list", "rank", "search", "tags", "types" }, failed.OrderBy(f => f));
            }
        }

        [Fact]
        public void Factories_RaiseOnlyTimeoutWhenTheServerIsTooSlow()
        {
            using (new Session())
            {
                List<string> raised = new List<string>();
                // The server delay outlasts the wait. Even with RequestWait shortened to 20 ms,
                // advancing 9 seconds must raise nothing and 2 more must raise every timeout.
                Vod.Server.Delay = TimeSpan.FromSeconds(20);
                Plugin.RequestWait = TimeSpan.FromMilliseconds(20);
                try
                {
                    ChannelDetailFactory detail = new ChannelDetailFactory();
                    detail.GetChannelDetailTimeout += sender => raised.Add("detail");
                    // The detail factory also subscribes to Succeed, to show that a late reply
                    // after the timeout is not reported as well.
                    detail.GetChannelDetailByVIDSucceed += (sender, info) => raised.Add("detail ok");
                    detail.GetChannelDetailAsync(3);
                    TypeFactory types = new TypeFactory();
                    types.GetTypesTimeout += sender => raised.Add("types");
                    types.GetTypesAsync();
                    TagFactory tags = new TagFactory();
                    tags.GetTagsTimeout += sender => raised.Add("tags");
                    tags.GetTagsAsync(1, "catalog");
                    ChannelFactory channels = new ChannelFactory();
                    channels.GetChannelsByRankTimeout += sender => raised.Add("rank");
                    channels.GetChannelsByRankAsync(1, 8);
                    ChannelFactory list = new ChannelFactory();
                    list.GetChannelsByListTimeout += sender => raised.Add("list");
                    list.GetChannelsByListAsync(1, null, 1, 8);
                    ChannelFactory search = new ChannelFactory();
                    search.GetChannelsBySearchTimeout += sender => raised.Add("search");
                    search.GetChannelsBySearchAsync("追踪", 1, 8);

                    Plugin.Advance(TimeSpan.FromSeconds(9));
                    Assert.Empty(raised);
                    Plugin.Advance(TimeSpan.FromSeconds(2));
                }
                finally
                {
                    // The delay and the 10-second RequestWait are restored even if an assert
                    // inside the try fails, so later tests get prompt replies.
                    Vod.Server.Delay = TimeSpan.Zero;
                    Plugin.RequestWait = TimeSpan.FromSeconds(10);
                }
                Assert.Equal(new[] { "detail", "list", "rank", "search", "tags", "types" }, raised.OrderBy(f => f));
            }
        }
    }
}
