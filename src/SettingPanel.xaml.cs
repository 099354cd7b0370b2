/*
 * Hosts a settings bar and a SettingContent panel and relays their interactions. Once the root has
 * loaded, it subscribes to the bar's open, close, mode and effect events and to the content's
 * close and background events. Closes from the bar or the content drive IsShowContent, which
 * toggles the content's visibility. A mode click is passed to the content's ContentMode, and
 * background and effect clicks are re-raised as this control's own events. Hiding the whole panel
 * through its Visibility property also collapses the content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Content;
using valvotec.sl.client.Controls;

namespace valvotec.sl.client
{
    /// <summary>
    /// 设置面板的UserControl
    /// </summary>
    public partial class SettingPanel : SceneUserControl
    {
        /// <summary>
        /// 背景切换事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="imgSource">图片资源源</param>
        public delegate void BackGroundChangeClickEventHandler(object sender, ImageSource imgSource);
        /// <summary>
        /// 背景切换点击事件
        /// </summary>
        public event BackGroundChangeClickEventHandler BackGroundChangeClick;

        /// <summary>
        /// 切换动态效果事件
        /// </summary>
        /// <param name="sender">事件来源</param>
        public delegate void EffectSwitchEventHandler(object sender);
        /// <summary>
        /// 切换动态效果事件
        /// </summary>
        public event EffectSwitchEventHandler EffectSwitch;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SettingPanel()
        {
            InitializeComponent(); 
        }

        /// <summary>
        /// 切换显示状态
        /// </summary>
        public new Visibility Visibility
        {
            get { return base.Visibility; }
            set
            {
               //当设置面板从显示状态切换到隐藏状态时
               if ((base.Visibility == Visibility.Visible)
                    && (value == Visibility.Collapsed))
               {
                   //主设置隐藏
                   xSettingContent.Visibility = Visibility.Collapsed;                  
               }
               // The content is collapsed before the panel, and only on a change from Visible to
               // Collapsed, so reopening the panel leaves the content hidden until the bar opens
               // it again.
               base.Visibility = value;
            }
        }

        #region 属性

        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        bool _isPlaying;
        /// <summary>
        /// 音乐是否正在播放
        /// </summary>
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { _isPlaying = value; }
        }

        /// <summary>
        /// 是否显示主设置
        /// </summary>
        public bool IsShowContent
        {
            // Reflects the content's actual visibility, so changes made directly on
            // xSettingContent, such as by its SystemSetting mode, show up here too.
            get { return (xSettingContent.Visibility == Visibility.Visible); }
            set
            {
                if (value)
                {
                    // Only toggles visibility; it does not run the content's SetContentMode, so
                    // reopening triggers no image fetch.
                    xSettingContent.Visibility = Visibility.Visible;
                }
                else
                {
                    xSettingContent.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region 事件
        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // 初始化SettingContent
            this.xSettingContent.BackGroundChangeClick += new SettingContent.BackGroundChangeClickEventHandler(xSettingContent_BackGroundChangeClick);

            // 初始化SettingBar
            this.xSettingBar.SettingClick += new valvotec.sl.client.Controls.SettingBar.SettingClickEventHandler(xSettingBar_SettingClick);
            this.xSettingContent.Close += new valvotec.sl.client.Content.SettingContent.CloseEventHandler(xSettingContent_Close);
            this.xSettingBar.Open += new valvotec.sl.client.Controls.SettingBar.OpenEventHandler(xSettingBar_Open);
            this.xSettingBar.Close += new valvotec.sl.client.Controls.SettingBar.CloseEventHandler(xSettingBar_Close);
            this.xSettingBar.EffectSwitch += new valvotec.sl.client.Controls.SettingBar.EffectSwitchEventHandler(xSettingBar_EffectSwitch);
        }

        private void xSettingBar_EffectSwitch(object sender)
        {
            if (EffectSwitch != null)
            {
                // Re-raised with this panel as sender, unlike the background relay, which keeps
                // the original sender.
                EffectSwitch(this);
            }
        }

        /// <summary>
        /// 点击关闭后测设置面板
        /// </summary>
        /// <param name="sender"></param>
        private void xSettingBar_Close(object sender)
        {
            // Guarded so that a close while the content is already hidden does nothing.
            if (xSettingContent.Visibility == Visibility.Visible)
            {
                IsShowContent = false;
            }
        }

        /// <summary>
        /// 点击打开后侧设置面板
        /// </summary>
        /// <param name="sender"></param>
        private void xSettingBar_Open(object sender)
        {
            // Guarded so that an open while the content is already visible does nothing.
            if (xSettingContent.Visibility != Visibility.Visible)
            {
                IsShowContent = true;
            }
        }

        /// <summary>
        /// SettingContent点击关闭事件
        /// </summary>
        /// <param name="sender"></param>
        private void xSettingContent_Close(object sender)
        {
            // Unconditional, unlike the bar's close; setting Collapsed again gives the same result
            // either way.
            IsShowContent = false;
        }

        /// <summary>
        /// SettingBar点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="contentMode"></param>
        private void xSettingBar_SettingClick(object sender, SettingContent.SettingContentMode contentMode)
        {
            // Delegates to SettingContent: SystemSetting collapses the content, while
            // BackgroundSkinSetting shows it and reloads the thumbnails.
            this.xSettingContent.ContentMode = contentMode;
        }

        /// <summary>
        /// 背景点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="imgSource"></param>
        private void xSettingContent_BackGroundChangeClick(object sender, ImageSource imgSource)
        {
            if (this.BackGroundChangeClick != null)
            {
                // Forwards the original sender, which is the clicked Image inside SettingContent,
                // along with its image source.
                this.BackGroundChangeClick(sender, imgSource);
            }
        }

        #endregion
    }
}
