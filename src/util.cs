/*
 * Keeps two process-wide values next to stateless helpers for hex encoding, image loading,
 * hit-test toggling, splitting and colour parsing. The two values are the machine id and the
 * effects flag, both read from IsolatedStorageSettings.ApplicationSettings; the id is also written
 * there when it is first created. The two loaders only log an exception and leave the static field
 * as it was. ChangeStyle does nothing itself.
 */
using System;
using System.IO.IsolatedStorage;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using valvotec.sl.client.Log;

namespace valvotec.sl.client
{
    /// <summary>
    /// 全局设置与常用工具方法
    /// </summary>
    public class util
    {
        #region 全局变量
        /// <summary>
        /// 是否开启特效（Florid 状态组与样式）；没有保存过设置时为开启，
        /// 与 XAML 里默认启用 Florid 动作、停用 Basic 动作一致。
        /// </summary>
        public static bool _isOpenEffects = true;

        /// <summary>
        /// 本机的唯一标识，由 ReadOrWritePCGUID 填入。
        /// </summary>
        public static string _guid = "";

        /// <summary>
        /// DAC 统计服务地址，后面接 Encode 过的查询串。
        /// </summary>
        public static string _DACUrl = "http://dac.vod.example/dac.ashx?";

        /// <summary>
        /// The id is stored as a string; a stored value of another type reads back as null through
        /// the cast and is replaced by a fresh id.
        /// </summary>
        private const string _guidKey = "PCGUID";
        /// <summary>
        /// The value is read through Convert.ToString, so both a stored bool (which gives "True")
        /// and the text "true" parse, because bool.TryParse ignores case.
        /// </summary>
        private const string _effectsKey = "isOpenEffects";
        #endregion

        #region 设置
        /// <summary>
        /// 从应用设置读出本机标识；第一次运行时生成一个 Guid 并保存。
        /// </summary>
        public static void ReadOrWritePCGUID()
        {
            try
            {
                IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
                string guid = null;
                if (appSettings.Contains(_guidKey))
                {
                    guid = appSettings[_guidKey] as string;
                }
                // This covers the first run and an empty or non-string stored value. Save is
                // called at once, so later runs reuse this id instead of generating another.
                if (string.IsNullOrEmpty(guid))
                {
                    guid = Guid.NewGuid().ToString();
                    appSettings[_guidKey] = guid;
                    appSettings.Save();
                }
                _guid = guid;
            }
            catch (Exception ex)
            {
                LogManager.Ins.DebugLog("ReadOrWritePCGUID Exception " + ex);
            }
        }

        /// <summary>
        /// 读回 SettingBar 保存的 "isOpenEffects"（文本 "true"/"false"）；没有或读不懂时保持原值。
        /// </summary>
        public static void ReadEffectSetting()
        {
            try
            {
                IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
                bool isOpen;
                // A missing key or unparsable text, including a null value that converts to "",
                // leaves _isOpenEffects unchanged.
                if (appSettings.Contains(_effectsKey)
                    && bool.TryParse(Convert.ToString(appSettings[_effectsKey]), out isOpen))
                {
                    _isOpenEffects = isOpen;
                }
            }
            catch (Exception ex)
            {
                LogManager.Ins.DebugLog("ReadEffectSetting Exception " + ex);
            }
        }

        /// <summary>
        /// SettingBar 改了 _isOpenEffects 之后调用。
        /// </summary>
        public static void ChangeStyle()
        {
            // 标志管的东西都已各有去处，这里不再重复：SceneUserControl 每次显示/隐藏时现读标志，样式字典由 SettingBar
            // 紧接着自己换，导航栏的光晕画布由 SettingBar 的 EffectSwitch 事件经 SettingPanel 送到主页面去设，ChannelItem 等
            // 的 Florid/Basic 动作开关只写在 XAML 里、没有代码随标志改（新建的条目也总是 XAML 的默认值），所以什么也不做。
        }
        #endregion

        #region 工具方法
        /// <summary>
        /// 文本的 UTF-8 字节与密钥的 UTF-8 字节循环异或，写成小写十六进制（每字节两位）。
        /// </summary>
        public static string Encode(string text, string key)
        {
            // Null text or key count as empty, and empty text gives an empty result.
            byte[] data = Encoding.UTF8.GetBytes(text ?? "");
            byte[] keyBytes = Encoding.UTF8.GetBytes(key ?? "");
            StringBuilder sb = new StringBuilder(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                // The key repeats byte by byte, not character by character. Text "ab" (0x61 0x62)
                // with key "a" (0x61) gives 0x00 and 0x03, so the result is "0003". An empty key
                // leaves the bytes as they are, giving plain UTF-8 hex.
                byte b = keyBytes.Length == 0 ? data[i] : (byte)(data[i] ^ keyBytes[i % keyBytes.Length]);
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 按地址取图片（相对地址相对于应用的地址）；地址不能用时返回 null，不抛异常。
        /// </summary>
        public static BitmapImage GetImage(string url)
        {
            try
            {
                // Only exceptions thrown while building the Uri or the BitmapImage reach the
                // catch, which logs the message and returns null.
                return new BitmapImage(new Uri(url ?? "", UriKind.RelativeOrAbsolute));
            }
            catch (Exception ex)
            {
                LogManager.Ins.DebugLog("GetImage " + url + " Exception " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 设置元素所有后代的 IsHitTestVisible（元素本身不变）。
        /// </summary>
        public static void SetControlIsHitTestVisible(DependencyObject element, bool isHitTestVisible)
        {
            if (element == null)
            {
                return;
            }
            // The walk goes depth-first over the visual tree. Children that are not UIElements are
            // left unchanged but are still descended into.
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                UIElement uiElement = child as UIElement;
                if (uiElement != null)
                {
                    uiElement.IsHitTestVisible = isHitTestVisible;
                }
                SetControlIsHitTestVisible(child, isHitTestVisible);
            }
        }

        /// <summary>
        /// 按分隔串切分，保留空字段（"a|||||" 切成 "a" 和 ""）。
        /// </summary>
        public static string[] Splite(string text, string separator)
        {
            // Null text becomes one empty field, and "a||b" split on "|" gives "a", "" and "b".
            return (text ?? "").Split(new string[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// "#AARRGGBB" 转成颜色。
        /// </summary>
        public static Color ToColor(string text)
        {
            // TrimStart drops every leading '#', and then the first eight hex digits are read in
            // A, R, G, B order, so "#80FF0000" gives alpha 128, red 255, green 0 and blue 0. A
            // six-digit "#RRGGBB" throws ArgumentOutOfRangeException at the blue Substring, and
            // non-hex digits throw FormatException. Digits after the eighth are ignored.
            string hex = (text ?? "").TrimStart('#');
            byte a = Convert.ToByte(hex.Substring(0, 2), 16);
            byte r = Convert.ToByte(hex.Substring(2, 2), 16);
            byte g = Convert.ToByte(hex.Substring(4, 2), 16);
            byte b = Convert.ToByte(hex.Substring(6, 2), 16);
            return Color.FromArgb(a, r, g, b);
        }
        #endregion
    }
}
