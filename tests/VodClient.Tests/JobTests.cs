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
                Assert.Equal(7, s.Lines("HeaderButton x").Length);
                Assert.Equal(8, s.Lines("ChannelItem").Length);
                Assert.Single(s.Lines("星际迷航者"));
                Assert.Single(s.Lines("WelcomeBar xWelcomeBar"));
                Assert.Single(s.Lines("TextBlock xPositionText \"00:00:00/00:00:00\""));
                Assert.Single(s.Lines("TextBox xSearchTextBox"));
                Assert.Single(s.Lines("SettingBar xSettingBar"));
                Assert.Single(s.Lines("WindowControl xWindowControl"));
            }
            using (Session s = new Session(keepStore: true))
            {
            }
            var tqd = Vod.Reports("TQD", from);
            Assert.Equal(2, tqd.Count);
            Assert.False(string.IsNullOrEmpty(tqd[0]["uid"]));
            Assert.Equal(tqd[0]["uid"], tqd[1]["uid"]);
        }
    }
}
