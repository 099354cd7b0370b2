/*
 * Checks three controls through a Session: the wait flower's start and stop, the player slider's
 * clicks before and during playback, and whether the control panel's detail rows come back between
 * two channels. Clicks and keys target elements named in the session's listing, and
 * Plugin.LogWriter captures any Unhandled Error during the clicks made before anything plays.
 */
using System.IO;
using System.Windows;
using valvotec.sl.client;
using valvotec.sl.client.Controls;
using Xunit;

namespace VodClient.Tests
{
    /// <summary>
    /// 控件：等待花的开始与停止、播放进度条的单击与拉柄、控制条详情的行显示
    /// </summary>
    public class ControlTests
    {
        [Fact]
        public void Flower_StopHidesItAndStartShowsIt()
        {
            using (new Session())
            {
                Flower flower = new Flower();
                flower.stop();
                Assert.Equal(Visibility.Collapsed, flower.Visibility);
                flower.start();
                Assert.Equal(Visibility.Visible, flower.Visibility);
            }
        }

        [Fact]
        public void PlayerSlider_ClicksWithoutATotalFailNothingAndAHandleClickSeeksOnlyInADrag()
        {
            using (Session s = new Session())
            {
                // Before anything plays there is no total, so clicks on the process bar and the
                // handle and a Shift+Right key must all log nothing unhandled.
                StringWriter log = new StringWriter();
                Plugin.LogWriter = log;
                s.Click("Rectangle xProcessRect");
                s.Click("Rectangle xDragerRect");
                s.Do("key " + s.Index("WindowControlPlayerSlider") + " Shift+Right");
                Plugin.LogWriter = null;
                Assert.DoesNotContain("Unhandled Error", log.ToString());

                // Starting a channel and waiting 600 gives the player a total; the handle click is
                // then expected to put the media at 00:10:00.
                s.Click("Button xChannelImageButton");
                s.Do("wait 600");
                s.Click("Rectangle xDragerRect");
                Assert.Contains("position=00:10:00", s.Line("MediaElement"));

                // After one more wait step and with the control panel disabled, the next handle
                // click is expected to report 00:10:01.
                s.Do("wait 1");
                ((ControlPanel)((FrameworkElement)Application.Current.RootVisual).FindName("xControlPanel")).IsEnable = false;
                s.Click("Rectangle xDragerRect");
                Assert.Contains("position=00:10:01", s.Line("MediaElement"));
            }
        }

        [Fact]
        public void ControlDetail_ARowHiddenForOneShowComesBackForTheNext()
        {
            using (Session s = new Session())
            {
                // The cartoon's detail hides the actor row; the movie opened next must show it
                // again with its 演员: label, so the hidden state must not carry over.
                s.Click("HeaderButton xCartoonButton");
                s.Click("Button xChannelImageButton");
                s.Click("Button xDetailInfoButton \"详情\"");
                Assert.Empty(s.Lines("TextBlock xActorTB"));
                s.Click("HeaderButton xMovieButton");
                s.Click("Button xChannelImageButton");
                s.Click("Button xDetailInfoButton \"详情\"");
                Assert.Contains("演员:", s.Line("TextBlock xActorTB"));
            }
        }
    }
}
