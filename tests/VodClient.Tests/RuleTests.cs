/*
 * Checks the rules the jobs depend on, mostly beneath the screen text. These cover scene controls
 * hiding through their states, list capacity at different sizes, the control panel's episode
 * buttons, touch gesture classification, update error messages, util helpers and a welcome-panel
 * swipe case. Several tests build client types directly inside a Session so that
 * Application.Current exists. Touches go straight to Plugin rather than through host commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using valvotec.sl.client;
using valvotec.sl.client.Content;
using valvotec.sl.client.Factory;
using Xunit;

namespace VodClient.Tests
{
    /// <summary>
    /// 任务所依赖的规则：场景控件的显示隐藏、列表容量与翻页、控制条、手势与 util
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SceneUserControl_HidesThroughItsStatesOrPlainlyWithoutThem()
        {
            using (new Session())
            {
                SettingContent withStates = new SettingContent();
                UIElement root = (UIElement)withStates.FindName("xLayoutRoot");
                // SettingContent hides through its layout root. Its own Visibility reads
                // Collapsed, the base UIElement property stays Visible, and xLayoutRoot is
                // collapsed.
                withStates.Visibility = Visibility.Collapsed;
                Assert.Equal(Visibility.Collapsed, withStates.Visibility);
                Assert.Equal(Visibility.Visible, ((UIElement)withStates).Visibility);
                Assert.Equal(Visibility.Collapsed, root.Visibility);
                withStates.Visibility = Visibility.Visible;
                Assert.Equal(Visibility.Visible, root.Visibility);

                // ControlPanel, by contrast, ends up with the base property itself Collapsed.
                ControlPanel withoutStates = new ControlPanel();
                withoutStates.Visibility = Visibility.Collapsed;
                Assert.Equal(Visibility.Collapsed, ((UIElement)withoutStates).Visibility);
            }
        }

        [Fact]
        public void ChannelList_CapacityFollowsTheSizeAndKeepsTheFirstItemOnResize()
        {
            using (Session s = new Session(width: 600, height: 500))
            {
                s.Click("HeaderButton xMovieButton");
                // At 600x500 a page holds four items and the page slider appears. Three page-downs
                // reach a last page that still holds four.
                Assert.Equal(4, s.Lines("ChannelItem cItems").Length);
                Assert.Single(s.Lines("Grid xPageSliderGrid"));
                s.Click("Button xPagedownButton");
                s.Click("Button xPagedownButton");
                s.Click("Button xPagedownButton");
                string[] last = s.Lines("TextBlock xChannelTitleText");
                Assert.Equal(4, last.Length);
                // After resizing to 1024x768 and refreshing the screen, capacity rises to eight
                // and the slider is gone.
                Plugin.Resize(1024, 768);
                s.Do("screen");
                Assert.Equal(8, s.Lines("ChannelItem cItems").Length);
                Assert.Empty(s.Lines("Grid xPageSliderGrid"));
            }
        }

        [Fact]
        public void ControlPanel_PrevNextFollowTheEpisodeAndStopSavesItToHistory()
        {
            using (Session s = new Session())
            {
                s.Click("Button xChannelImageButton");
                // A channel with a single media file disables both Prev and Next.
                Assert.Contains("IsEnabled=False", s.Line("Button xPrevButton"));
                Assert.Contains("IsEnabled=False", s.Line("Button xNextButton"));

                s.Click("HeaderButton xTVButton");
                s.Click("Button xChannelImageButton", 2);
                Assert.Contains("IsEnabled=False", s.Line("Button xPrevButton"));
                Assert.DoesNotContain("IsEnabled=False", s.Line("Button xNextButton"));
                // Two Next clicks from episode 1 reach episode 3, the last one, which disables
                // Next and enables Prev.
                s.Click("Button xNextButton");
                s.Click("Button xNextButton");
                Assert.Contains("play/13/3.wmv state=Playing", s.Screen);
                Assert.DoesNotContain("IsEnabled=False", s.Line("Button xPrevButton"));
                Assert.Contains("IsEnabled=False", s.Line("Button xNextButton"));
                s.Do("wait 2.5");
                s.Click("Button xStopButton");
            }
            // The store is read after the session ends, newest first: 13, then 3. ProgramIndex 2
            // is the zero-based index of 第3集, and position 2 comes from the 2.5 s wait.
            var records = new HistoryRecordFactory().GetHistoryRecords(true);
            Assert.Equal(new[] { 13, 3 }, records.Select(r => r.VID));
            Assert.True(records[0].HasProgram);
            Assert.Equal("第3集", records[0].ProgramTitle);
            Assert.Equal(2, records[0].ProgramIndex);
            Assert.Equal(2, records[0].CurrentPosition);
            Assert.Equal(0, records[1].CurrentPosition);
        }

        [Fact]
        public void TouchGesture_GivesTheSwipesDirectionIgnoresShortMovesAndReadsPinches()
        {
            using (new Session())
            {
                TouchGesture gesture = new TouchGesture(Application.Current.RootVisual);
                List<string> seen = new List<string>();
                gesture.SingleFingerGesture += (sender, e) => seen.Add(e.Direction.ToString());
                gesture.DoubleFingerZoomGesture += (sender, e) => seen.Add(e.Direction.ToString());
                // Screen y grows downward, so (100, -100) is RightUp. The eight 100-pixel moves
                // give the eight directions, and the last move, (15, 10), is too short to add
                // anything.
                var moves = new[] { (100, 0), (100, -100), (0, -100), (-100, -100), (-100, 0), (-100, 100), (0, 100), (100, 100), (15, 10) };
                foreach (var (dx, dy) in moves)
                {
                    Plugin.Touch((1, 500, 400, TouchAction.Down));
                    Plugin.Touch((1, 500 + dx, 400 + dy, TouchAction.Up));
                }
                Assert.Equal(new[] { "Right", "RightUp", "Up", "LeftUp", "Left", "LeftDown", "Down", "RightDown" }, seen);

                seen.Clear();
                // Fingers start 200 apart around x=500, and a spread s lifts them 2s apart. So 400
                // gives ZoomOut, 80 gives ZoomIn, and 220 adds nothing.
                foreach (double spread in new[] { 200.0, 40.0, 110.0 })
                {
                    Plugin.Touch((1, 400, 400, TouchAction.Down), (2, 600, 400, TouchAction.Down));
                    Plugin.Touch((1, 500 - spread, 400, TouchAction.Up), (2, 500 + spread, 400, TouchAction.Up));
                    Plugin.Touch((2, 500 + spread, 400, TouchAction.Up));
                }
                Assert.Equal(new[] { "ZoomOut", "ZoomIn" }, seen);
            }
        }

        [Fact]
        public void UpdateCheck_EachErrorShowsItsOwnMessage()
        {
            try
            {
                // UpdateError sets the failure the update check meets, and each exception type
                // maps to its own message. It is reset in finally.
                Plugin.UpdateError = new PlatformNotSupportedException();
                using (Session s = new Session(outOfBrowser: true))
                {
                    Assert.Contains("不能运行在您的 Silverlight 版本中", s.Line("TextBlock xInfoTextBlock \"发现新版本"));
                }
                Plugin.UpdateError = new InvalidOperationException("磁盘已满");
                using (Session s = new Session(outOfBrowser: true))
                {
                    Assert.Contains("不能升级，错误原因是: 磁盘已满", s.Line("TextBlock xInfoTextBlock \"发现新版本"));
                }
            }
            finally
            {
                Plugin.UpdateError = null;
            }
        }

        [Fact]
        public void Util_EncodesReversiblyForAUrlSplitsKeepingEmptyFieldsAndParsesColours()
        {
            string text = "logname=TC&uid=机器&staytime=5";
            // The test reverses this below: the output is lowercase hex of the text's UTF-8 bytes
            // XORed with the repeating UTF-8 key, and another key gives another output.
            string encoded = util.Encode(text, "valvotec");
            Assert.Matches("^[0-9a-f]+$", encoded);
            Assert.NotEqual(encoded, util.Encode(text, "other"));
            byte[] key = Encoding.UTF8.GetBytes("valvotec");
            byte[] bytes = Convert.FromHexString(encoded).Select((b, i) => (byte)(b ^ key[i % key.Length])).ToArray();
            Assert.Equal(text, Encoding.UTF8.GetString(bytes));

            // Splitting on the five-character separator keeps empty fields. The doubled separator
            // gives the empty second field, and the trailing one gives the empty last field.
            Assert.Equal(new[] { "True", "", "3", "" }, util.Splite("True||||||||||3|||||", "|||||"));

            // The string is read as #AARRGGBB, one byte each for alpha, red, green and blue.
            var colour = util.ToColor("#66EDB607");
            Assert.Equal(new byte[] { 0x66, 0xED, 0xB6, 0x07 }, new[] { colour.A, colour.R, colour.G, colour.B });
        }

        [Fact]
        public void WelcomePanel_LeftSwipeKeepsAnOpenHotPanel()
        {
            using (Session s = new Session())
            {
                // After the hot panel is opened, closed with X and a type chosen, a left swipe
                // must leave the hot type text on screen.
                s.Click("Button xHotButton");
                s.Click("Button xCloseButton \"X\"");
                s.Click("Button \"电视剧\"");
                s.Do("swipe left");
                Assert.Contains("\"电视剧\"", s.Line("TextBlock xHotTypeText"));
            }
        }

        [Fact]
        public void TouchGesture_ASwipeCountsAfterAPinchWhoseFingersLiftTogether()
        {
            using (new Session())
            {
                TouchGesture gesture = new TouchGesture(Application.Current.RootVisual);
                List<string> seen = new List<string>();
                gesture.SingleFingerGesture += (sender, e) => seen.Add(e.Direction.ToString());
                gesture.DoubleFingerZoomGesture += (sender, e) => seen.Add(e.Direction.ToString());
                // Both fingers lift in the same frame, 400 apart against 200 at the start, which
                // gives ZoomOut. The following 200-pixel single-finger move still counts as Left.
                Plugin.Touch((1, 400, 400, TouchAction.Down), (2, 600, 400, TouchAction.Down));
                Plugin.Touch((1, 300, 400, TouchAction.Up), (2, 700, 400, TouchAction.Up));
                Plugin.Touch((1, 500, 400, TouchAction.Down));
                Plugin.Touch((1, 300, 400, TouchAction.Up));
                Assert.Equal(new[] { "ZoomOut", "Left" }, seen);
            }
        }
    }
}
