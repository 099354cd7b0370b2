/*
 * Hosts a catalog bar and a channel list content area, and routes input and events between them.
 * Its Loaded handler subscribes to the content's close and play events. Play events are re-raised
 * to the panel's own subscribers with the panel as sender. The back key and left swipes first
 * close the content area; only when it is already collapsed do they raise the panel's Close event.
 * The panel does not collapse itself on Close.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using valvotec.sl.client.Content;
using valvotec.sl.client.Controls;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Log;

namespace valvotec.sl.client
{
    public partial class CatalogPanel : SceneUserControl
    {
        public delegate void ChannelPlayClickEventHandler(object sender, ChannelInfo channelInfo);
        /// <summary>
        /// 频道播放事件
        /// </summary>
        public event ChannelPlayClickEventHandler ChannelPlayClick;
        public delegate void ChannelDetailPlayClickEventHandler(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex);
        /// <summary>
        /// 频道点播事件
        /// </summary>
        public event ChannelDetailPlayClickEventHandler ChannelDetailPlayClick;
        public delegate void CloseEventHandler(object sender);
        public event CloseEventHandler Close;
        public CatalogPanel()
        {
            // Required to initialize variables
            InitializeComponent();
            
        }
        /// <summary>
        /// Showing means Visible and hiding means Collapsed, so a hidden list takes no layout
        /// space.
        /// </summary>
        public bool IsShowContent
        {
            get { return xChannelListContent.Visibility == Visibility.Visible; }
            set {
                if (value)
                {
                    xChannelListContent.Visibility = Visibility.Visible;
                }
                else
                {
                    xChannelListContent.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Write-only. It pushes the same type to both the bar and the content so they stay in
        /// step.
        /// </summary>
        public int SelectType
        {
            set
            {
                xCatalogBar.SelectType = value;
                xChannelListContent.SelectType = value;
            }
        }

       
        /// <summary>
        /// Two-level back: a visible list gets the key first; Close is raised only once the list is
        /// collapsed.
        /// </summary>
        public void DoBackSpaceKeyDown()
        {
            if (xChannelListContent.Visibility == Visibility.Visible)
                xChannelListContent.DoBackSpaceKeyDown();
            else
            {
                if (Close != null)
                    Close(this);
            }
        }
        public void DoSinleFingerGusture(SingleFingerGestureEventArgs e)
        {
            LogManager.Ins.Log("CatalogPanel.DoSinleFingerGusture " + e.Direction);
            // Only Left and Right change state here; other directions fall through to the
            // forwarding check below.
            switch (e.Direction)
            {
                case SingleFingerGestureEventArgs.SingleFingerGestureDrirection.Left:
                    {
                        if (xChannelListContent.Visibility == Visibility.Visible)
                        {
                            xChannelListContent.Visibility = Visibility.Collapsed;
                        }
                        else if (Close != null)
                        {
                            Close(this);
                        }
                        break;
                    }
                case SingleFingerGestureEventArgs.SingleFingerGestureDrirection.Right:
                    {
                        if (xChannelListContent.Visibility == Visibility.Collapsed)
                        {
                            // A right swipe reopens the list in List mode with the bar's current
                            // type, so it matches the bar's selection.
                            xChannelListContent.Mode = Content.ChannelListContent.ContentMode.List;
                            xChannelListContent.SelectType = xCatalogBar.SelectType;
                            xChannelListContent.Visibility = Visibility.Visible;
                        }
                        break;
                    }
            }
            // This check runs after the switch. A right swipe that just opened the list is also
            // passed to it, while a left swipe that collapsed it is not.
            if (xChannelListContent.Visibility == Visibility.Visible)
            {
                xChannelListContent.DoSinleFingerGusture(e);
            }
        }
        /// <summary>
        /// This hides the base property with 'new', so the extra logic runs only when the panel is
        /// accessed through a CatalogPanel-typed reference.
        /// </summary>
        public new Visibility Visibility
        {
            get { return base.Visibility; }
            set {
                // Only the Visible to Collapsed change collapses the list, so the panel reappears
                // with its list closed.
                if (base.Visibility == Visibility.Visible && value == Visibility.Collapsed)
                {
                    xChannelListContent.Visibility = Visibility.Collapsed;
                }
                base.Visibility = value;
            }
        }
        /// <summary>
        /// Sets List mode and subscribes to the content's events once the layout root has loaded.
        /// Before that, nothing from the content reaches the panel's events.
        /// </summary>
        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            xChannelListContent.Mode = Content.ChannelListContent.ContentMode.List;
            xChannelListContent.Close += new Content.ChannelListContent.CloseEventHandler(xChannelListContent_Close);
            xChannelListContent.ChannelPlayClick += new Content.ChannelListContent.ChannelPlayClickEventHandler(xChannelListContent_ChannelPlayClick);
            xChannelListContent.ChannelDetailPlayClick += new Content.ChannelListContent.ChannelDetailPlayClickEventHandler(xChannelListContent_ChannelDetailPlayClick);
        }

        /// <summary>
        /// The content is replaced as sender, so subscribers always see the panel.
        /// </summary>
        void xChannelListContent_ChannelDetailPlayClick(object sender, ChannelDetailInfo channelDetailInfo, int selectIndex)
        {
            if (ChannelDetailPlayClick != null)
            {
                ChannelDetailPlayClick(this, channelDetailInfo, selectIndex);
            }
        }

        void xChannelListContent_ChannelPlayClick(object sender, ChannelInfo channelInfo)
        {
            if (ChannelPlayClick != null)
            {
                ChannelPlayClick(this, channelInfo);
            }
        }

        /// <summary>
        /// The content's own close request only collapses the list. It does not close the panel.
        /// </summary>
        void xChannelListContent_Close(object sender)
        {
            xChannelListContent.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A tag selection from the bar shows the list and hands the chosen tags to it.
        /// </summary>
        void xCatalogBar_TagSelect(object sender, List<TagInfo> tagInfos)
        {
            xChannelListContent.Visibility = Visibility.Visible;
            xChannelListContent.Tags = tagInfos;
        }
    }
}
