/*
 * Shows one channel tile and turns user input into two events that carry the stored ChannelInfo.
 * The ChannelInfo constructor fills in a quality label worked out from the bitrate, the image and
 * a shortened title. Clicks on the image, the image button or the title button, and the Enter key,
 * raise ChannelPlayClick. The detail button and the Up key raise ChannelDetailInfoClick. Entering
 * the tile with the mouse gives it focus, which lets the key paths fire, and leaving dims its
 * background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Log;

namespace valvotec.sl.client.Controls
{
    public partial class ChannelItem : UserControl
    {
        /// <summary>
        /// Backing delegate for ChannelPlayClick, so every play path can invoke the subscribers
        /// directly.
        /// </summary>
        private ChannelPlayClickEventHandler _handler;
        public event ChannelPlayClickEventHandler ChannelPlayClick
        {
            add
            {
                _handler += value;
            }
            remove
            {
                _handler -= value;
            }
        }

        /// <summary>
        /// Backing delegate for ChannelDetailInfoClick, invoked by the detail button and the Up
        /// key.
        /// </summary>
        private ChannelDetailInfoClickEventHandler _handlerDetail;
        public event ChannelDetailInfoClickEventHandler ChannelDetailInfoClick
        {
            add
            {
                _handlerDetail += value;
            }
            remove
            {
                _handlerDetail -= value;
            }
        }

        public delegate void ChannelPlayClickEventHandler(object sender, ChannelInfo channelInfo);
        public delegate void ChannelDetailInfoClickEventHandler(object sender, ChannelInfo channelInfo);

        /// <summary>
        /// Leaves _channelInfo null, so the play paths, which require it, raise nothing.
        /// </summary>
        public ChannelItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only writes a debug log line when the garbage collector finalizes the control.
        /// </summary>
        ~ChannelItem()
        {
            LogManager.Ins.DebugLog(" ChannelItem Deconstruct");
        }

        private ChannelInfo _channelInfo;
        public ChannelItem(ChannelInfo channelInfo)
        {
            InitializeComponent();

            _channelInfo = channelInfo;
            // The label comes from the bitrate alone, for example 900 gives the third label.
            xChannelDefinitionText.Text = GetChannelDefinition(_channelInfo.Bitrate);

            //传入进来的图片下载地址
            xChannelImage.Source = util.GetImage(_channelInfo.ImgUrl);

            // Both texts get the full title first, so the button tip keeps it even when the
            // visible text is cut.
            xChannelTitleText.Text = _channelInfo.Title;
            xChannelTitleTextButtonTip.Text = _channelInfo.Title;
            // Titles longer than 7 characters show only their first 7, for example a 10-character
            // title shows 7.
            if (_channelInfo.Title.Length > 7)
            {
                xChannelTitleText.Text = _channelInfo.Title.Substring(0, 7);
            }
            this.Loaded += new RoutedEventHandler(ChannelItem_Loaded);
        }

        private void ChannelItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the control is loaded and puts xFlower into its LoadingNoText state.
            xFlower.LoadDataState = Flower.DataState.LoadingNoText;
        }

        /// <summary>
        /// Stops the DispatcherTimer that raised the tick, so that timer fires only once.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
        }

        void bi_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
        }

        /// <summary>
        /// 根据频道码率 设置 频道清晰度文本
        /// </summary>
        /// <param name="bitrate"></param>
        /// <returns></returns>
        private string GetChannelDefinition(int bitrate)
        {
            // The ranges do not overlap, so at most one branch overrides this default. Any bitrate
            // of 400 or less, including zero or negatives, keeps it.
            string strDefinition = "流畅版";
            if (bitrate > 400 && bitrate <= 700)
            {
                strDefinition = "高清版";
            }
            // Upper bounds are inclusive: 700 still gives the second label, 701 the third, and
            // 1200 the third.
            if (bitrate > 700 && bitrate <= 1200)
            {
                strDefinition = "超高清版";
            }
            if (bitrate > 1200)
            {
                strDefinition = "蓝光版";
            }
            return strDefinition;
        }


        private void imgChannel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A subscriber and a channel are both required; otherwise the click does nothing.
            if (_handler != null && _channelInfo != null)
            {
                _handler.Invoke(this, _channelInfo);
            }
        }

        private void xChannelImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (_handler != null && _channelInfo != null)
            {
                _handler.Invoke(this, _channelInfo);
            }
        }
        /// <summary>
        /// 显示详细信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void xDetailInfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (_handlerDetail != null)
            {
                LogManager.Ins.Log("Click Detail Info Button " + this._channelInfo);
                _handlerDetail.Invoke(this, _channelInfo);
            }
        }

        private void xChannelTitleTextButton_Click(object sender, RoutedEventArgs e)
        {
            if (_handler != null && _channelInfo != null)
            {
                _handler.Invoke(this, _channelInfo);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {            
            // Taking focus on hover is what lets OnKeyDown receive Enter and Up without a prior
            // click.
            Focus();
            base.OnMouseEnter(e);            
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Lowers the background opacity to 0.6 when the pointer leaves.
            this.xBGGrid.Opacity = 0.6;
            base.OnMouseLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only Enter and Up are handled; any other key just falls through to the base call.
            switch (e.Key)
            {
                case Key.Enter:
                    {
                        if (_handler != null && _channelInfo != null)
                        {
                            _handler.Invoke(this, _channelInfo);
                        }
                    }
                    break;
                case Key.Up:
                    {
                        if (_handlerDetail != null)
                        {
                            _handlerDetail.Invoke(this, _channelInfo);
                        }
                    }
                    break;
            }
            // Runs after the switch for every key, so base handling still happens.
            base.OnKeyDown(e);
        }
    }
}
