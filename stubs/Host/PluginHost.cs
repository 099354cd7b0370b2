// 替身（stand-in）：浏览器插件宿主。像插件那样创建 App，把可见元素树打印成文字屏幕，并把键入的命令变成用户输入。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Host
{
    /// <summary>
    /// 插件宿主：启动、屏幕与输入命令
    /// </summary>
    public class PluginHost
    {
        #region 全局变量
        private List<UIElement> _screen = new List<UIElement>();
        private bool _exited;
        #endregion

        #region 启动与退出
        /// <summary>
        /// 设置源地址与窗口大小，在当前线程（UI 线程）上创建 App 并引发 Startup
        /// </summary>
        public PluginHost(Uri source, double width, double height, bool outOfBrowser)
        {
            Plugin.Start(() => new valvotec.sl.client.App(), source, width, height, outOfBrowser);
        }

        /// <summary>
        /// 应用的 web 目录：从程序目录向上找 src/ClientBin
        /// </summary>
        public static Uri DefaultSource()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "src", "ClientBin")))
            {
                dir = dir.Parent;
            }
            string web = dir == null ? Directory.GetCurrentDirectory() : Path.Combine(dir.FullName, "src", "ClientBin");
            return new Uri(Path.Combine(web, "valvotec.sl.client.xap"));
        }

        /// <summary>
        /// 引发 Exit（DACTC 上报），等待未完成的请求
        /// </summary>
        public void Quit()
        {
            if (_exited)
            {
                return;
            }
            _exited = true;
            Plugin.Exit();
        }
        #endregion

        #region 命令
        /// <summary>
        /// 执行一行命令，之后运行调度器直到空闲，返回屏幕或错误
        /// </summary>
        public string Execute(string line)
        {
            string[] parts = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return "";
            }
            try
            {
                switch (parts[0])
                {
                    case "screen":
                        break;
                    case "click":
                        Plugin.Click(Element(parts[1]));
                        break;
                    case "type":
                        TextBox textBox = Element(parts[1]) as TextBox;
                        if (textBox == null)
                        {
                            return "refused: not a TextBox";
                        }
                        Plugin.Type(textBox, string.Join(" ", parts, 2, parts.Length - 2));
                        break;
                    case "key":
                        if (parts.Length > 2)
                        {
                            SendKey(Element(parts[1]), parts[2]);
                        }
                        else
                        {
                            SendKey(null, parts[1]);
                        }
                        break;
                    case "wheel":
                        Plugin.Wheel(Element(parts[1]), int.Parse(parts[2], CultureInfo.InvariantCulture));
                        break;
                    case "enter":
                        Plugin.Enter(Element(parts[1]));
                        break;
                    case "leave":
                        Plugin.Leave(Element(parts[1]));
                        break;
                    case "drag":
                        Plugin.Drag(Element(parts[1]), double.Parse(parts[2], CultureInfo.InvariantCulture), double.Parse(parts[3], CultureInfo.InvariantCulture));
                        break;
                    case "swipe":
                        Swipe(parts[1]);
                        break;
                    case "zoom":
                        Zoom(parts[1] == "out");
                        break;
                    case "wait":
                        Plugin.Advance(TimeSpan.FromSeconds(double.Parse(parts[1], CultureInfo.InvariantCulture)));
                        break;
                    case "quit":
                        Quit();
                        return "bye";
                    default:
                        return "unknown command: " + parts[0];
                }
            }
            catch (InvalidOperationException exc)
            {
                Plugin.RunUntilIdle();
                return "refused: " + exc.Message;
            }
            catch (Exception exc) when (exc is FormatException || exc is IndexOutOfRangeException || exc is ArgumentException)
            {
                return "bad command: " + exc.Message;
            }
            Plugin.RunUntilIdle();
            return Screen();
        }

        private UIElement Element(string index)
        {
            int i = int.Parse(index, CultureInfo.InvariantCulture);
            if (i < 0 || i >= _screen.Count)
            {
                throw new ArgumentException("no element " + i + " on the last screen");
            }
            return _screen[i];
        }

        /// <summary>
        /// KEY 形如 Enter、PageDown、Shift+Right
        /// </summary>
        private void SendKey(UIElement target, string text)
        {
            ModifierKeys modifiers = ModifierKeys.None;
            string[] keys = text.Split('+');
            for (int i = 0; i < keys.Length - 1; i++)
            {
                modifiers |= (ModifierKeys)Enum.Parse(typeof(ModifierKeys), keys[i] == "Ctrl" ? "Control" : keys[i], true);
            }
            Key key = (Key)Enum.Parse(typeof(Key), keys[keys.Length - 1], true);
            Plugin.Key(target, key, modifiers);
        }

        /// <summary>
        /// 单指滑动：屏幕中心按下，向该方向移动 200 后抬起
        /// </summary>
        private void Swipe(string direction)
        {
            double x = Application.Current.Host.Content.ActualWidth / 2;
            double y = Application.Current.Host.Content.ActualHeight / 2;
            double dx = direction == "left" ? -200 : direction == "right" ? 200 : 0;
            double dy = direction == "up" ? -200 : direction == "down" ? 200 : 0;
            if (dx == 0 && dy == 0)
            {
                throw new ArgumentException("swipe left|right|up|down");
            }
            Plugin.Touch((1, x, y, TouchAction.Down));
            Plugin.Advance(TimeSpan.FromMilliseconds(200));
            Plugin.Touch((1, x + dx, y + dy, TouchAction.Up));
        }

        /// <summary>
        /// 双指缩放：两指张开为 out，收拢为 in
        /// </summary>
        private void Zoom(bool isOut)
        {
            double x = Application.Current.Host.Content.ActualWidth / 2;
            double y = Application.Current.Host.Content.ActualHeight / 2;
            double to = isOut ? 200 : 20;
            Plugin.Touch((1, x - 100, y, TouchAction.Down), (2, x + 100, y, TouchAction.Down));
            Plugin.Advance(TimeSpan.FromMilliseconds(200));
            Plugin.Touch((1, x - to, y, TouchAction.Up), (2, x + to, y, TouchAction.Up));
            Plugin.Touch((2, x + to, y, TouchAction.Up));
        }
        #endregion

        #region 屏幕
        /// <summary>
        /// 每个可见元素一行：序号、按深度缩进的类型、x:Name 及其文字、内容、值、选中状态或 IsEnabled=False
        /// </summary>
        public string Screen()
        {
            _screen.Clear();
            StringBuilder sb = new StringBuilder();
            if (Application.Current != null)
            {
                // 不编号的首行：内容区大小、浏览器外的窗口状态、是否全屏
                Content content = Application.Current.Host.Content;
                sb.Append(new string(' ', 5)).Append("Plugin size=").Append(content.ActualWidth.ToString(CultureInfo.InvariantCulture))
                  .Append('x').Append(content.ActualHeight.ToString(CultureInfo.InvariantCulture))
                  .Append(" window=").Append(Application.Current.IsRunningOutOfBrowser ? Application.Current.MainWindow.WindowState.ToString() : "InBrowser")
                  .Append(" fullscreen=").Append(content.IsFullScreen ? "yes" : "no").AppendLine();
            }
            if (Application.Current != null && Application.Current.RootVisual != null)
            {
                Describe(Application.Current.RootVisual, 0, sb);
            }
            foreach (ChildWindow window in Plugin.Overlays)
            {
                Describe(window, 0, sb);
            }
            return sb.ToString();
        }

        private void Describe(UIElement element, int depth, StringBuilder sb)
        {
            if (element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            sb.Append(_screen.Count.ToString(CultureInfo.InvariantCulture).PadLeft(4)).Append(' ');
            sb.Append(new string(' ', depth * 2)).Append(element.GetType().Name);
            FrameworkElement fe = element as FrameworkElement;
            if (fe != null && !string.IsNullOrEmpty(fe.Name))
            {
                sb.Append(' ').Append(fe.Name);
            }
            sb.Append(Detail(element)).AppendLine();
            _screen.Add(element);
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                UIElement child = VisualTreeHelper.GetChild(element, i) as UIElement;
                if (child != null)
                {
                    Describe(child, depth + 1, sb);
                }
            }
        }

        private static string Detail(UIElement element)
        {
            StringBuilder sb = new StringBuilder();
            if (element is TextBlock)
            {
                sb.Append(" \"").Append(((TextBlock)element).Text).Append('"');
            }
            else if (element is TextBox)
            {
                sb.Append(" \"").Append(((TextBox)element).Text).Append('"');
            }
            else if (element is ContentControl && ((ContentControl)element).Content is string)
            {
                sb.Append(" \"").Append(((ContentControl)element).Content).Append('"');
            }
            Brush foreground = element is TextBlock ? ((TextBlock)element).Foreground : element is Control ? ((Control)element).Foreground : null;
            if (foreground is SolidColorBrush)
            {
                sb.Append(" foreground=").Append(((SolidColorBrush)foreground).Color);
            }
            if (element is ToggleButton)
            {
                sb.Append(" checked=").Append(((ToggleButton)element).IsChecked);
            }
            if (element is RangeBase)
            {
                sb.Append(" value=").Append(((RangeBase)element).Value.ToString(CultureInfo.InvariantCulture));
            }
            if (element is Rating)
            {
                sb.Append(" value=").Append(((Rating)element).Value.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
            }
            if (element is Image && ((Image)element).Source is BitmapImage)
            {
                sb.Append(" source=").Append(((BitmapImage)((Image)element).Source).UriSource);
            }
            if (element is MediaElement)
            {
                MediaElement media = (MediaElement)element;
                sb.Append(" source=").Append(media.Source).Append(" state=").Append(media.CurrentState)
                  .Append(" position=").Append(media.Position.ToString("hh\\:mm\\:ss"))
                  .Append(" volume=").Append(media.Volume.ToString(CultureInfo.InvariantCulture));
            }
            if (element is Control && !((Control)element).IsEnabled)
            {
                sb.Append(" IsEnabled=False");
            }
            return sb.ToString();
        }
        #endregion
    }
}
