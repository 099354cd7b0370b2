/*
 * Shows a settings panel that either displays four background thumbnails or collapses itself,
 * depending on its mode. Both assigning ContentMode and the root's Loaded event run
 * SetContentMode. The background mode starts a fetch through ImageInfoFactory, and the factory's
 * GetImageInfo callback fills the four images. Clicking a thumbnail raises BackGroundChangeClick
 * with that image's source, and the close button raises Close; what happens next is left to
 * subscribers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;

namespace valvotec.sl.client.Content
{
    /// <summary>
    /// 设置面板内容的UserControl
    /// </summary>
    public partial class SettingContent : SceneUserControl
    {
        /// <summary>
        /// 设置面板的模式
        /// </summary>
        public enum SettingContentMode
        {
            /// <summary>
            /// 背景图片模式
            /// </summary>
            BackgroundSkinSetting,
            /// <summary>
            /// 系统设置模式
            /// </summary>
            SystemSetting,
        };
        /// <summary>
        /// Starts at the enum's first member, BackgroundSkinSetting, unless a mode is assigned
        /// before Loaded.
        /// </summary>
        SettingContentMode _contentMode;

        /// <summary>
        /// 设置面板的模式
        /// </summary>
        public SettingContentMode ContentMode
        {
            get { return _contentMode; }
            // Runs SetContentMode on every assignment, even when the value is unchanged, so
            // assigning BackgroundSkinSetting again fetches the images again.
            set
            {
                _contentMode = value;
                SetContentMode();
               
            }
        }

        private void SetContentMode()
        {
            switch (_contentMode)
            {
                case SettingContentMode.BackgroundSkinSetting:
                    this.Visibility = System.Windows.Visibility.Visible;
                    // A new factory and handler subscription are created on each call, so each
                    // switch to this mode requests the image list anew.
                    ImageInfoFactory imageInfoFactory = new ImageInfoFactory();
                    imageInfoFactory.GetImageInfo += new ImageInfoFactory.GetImageInfoEventHandler(imageInfoFactory_GetImageInfo);
                    imageInfoFactory.GetImageInfos();
                    break;
                case SettingContentMode.SystemSetting:
                    // In SystemSetting mode the control is only collapsed if it is currently
                    // visible; nothing is loaded.
                    if (this.Visibility == System.Windows.Visibility.Visible)
                    {
                        this.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    break;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SettingContent()
        {
            InitializeComponent();
        }


        #region 事件

        /// <summary>
        /// 背景点击事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="imgSource">图片资源源</param>
        public delegate void BackGroundChangeClickEventHandler(object sender, ImageSource imgSource);
        /// <summary>
        /// 背景点击事件
        /// </summary>
        public event BackGroundChangeClickEventHandler BackGroundChangeClick;

        /// <summary>
        /// 设置面板关闭事件
        /// </summary>
        /// <param name="sender"></param>
        public delegate void CloseEventHandler(object sender);
        /// <summary>
        /// 设置面板关闭事件
        /// </summary>
        public event CloseEventHandler Close;

        #endregion

        #region 事件

        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the current mode once the visual tree is ready. With no earlier assignment
            // this is BackgroundSkinSetting, so the panel shows and loads thumbnails at startup.
            SetContentMode();
        }

        /// <summary>
        /// 获取到图像信息
        /// </summary>
        /// <param name="sender">Factory.ImageInfoFactory</param>
        /// <param name="imageInfos">获取到的图像信息</param>
        private void imageInfoFactory_GetImageInfo(object sender, List<ImageInfo> imageInfos)
        {
            // Reads entries 0 to 3 into the four image slots in order, so the list must hold at
            // least four items; any further items are ignored.
            this.xBGImage1.Source = util.GetImage(imageInfos[0].Url);
            this.xBGImage2.Source = util.GetImage(imageInfos[1].Url);
            this.xBGImage3.Source = util.GetImage(imageInfos[2].Url);
            this.xBGImage4.Source = util.GetImage(imageInfos[3].Url);
        }

        private void xLayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked Image is both the reported sender and the owner of the forwarded source,
            // so subscribers receive the thumbnail itself rather than this control.
            Image image = sender as Image;

            if (this.BackGroundChangeClick != null)
            {
                this.BackGroundChangeClick(sender, image.Source);
            }
        }

        private void xCloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Close != null)
            {
                // Passes this control as sender; hiding it is left to the subscriber, such as
                // SettingPanel.
                this.Close(this);
            }
        }
        #endregion
    }
}
