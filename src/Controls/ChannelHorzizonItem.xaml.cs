using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using valvotec.sl.client.Entity;
using System.Windows.Threading;

namespace valvotec.sl.client.Controls
{
    public partial class ChannelHorzizonItem : UserControl
    {
        /// <summary>
        /// Raised with the current channel by the image button, the title button and the Enter key,
        /// so a subscriber gets one play request however the user chooses the channel.
        /// </summary>
        public event ChannelPlayClickEventHandler ChannelPlayClick;
        public event ChannelDetailInfoClickEventHandler ChannelDetailInfoClick;

        /// <summary>
        /// Simple and Full each match one layout root in the markup, and only the root for the
        /// current mode is visible.
        /// </summary>
        public enum ModeEnum
        {
            Simple=0,
            Full
        }

        public delegate void ChannelPlayClickEventHandler(object sender, valvotec.sl.client.Entity.ChannelInfo channelInfo);
        public delegate void ChannelDetailInfoClickEventHandler(object sender, valvotec.sl.client.Entity.ChannelInfo channelInfo);

        /// <summary>
        /// Starts as Simple (0). Setting Simple before any other mode returns early, so the
        /// starting visibility comes from the markup alone.
        /// </summary>
        private ModeEnum _mode;
        private ChannelInfo _channelInfoValue;

        public ModeEnum Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                // Returning early when the value is unchanged keeps the mouse and focus handlers,
                // which both set the mode, from rewriting visibility on every call.
                if (_mode == value)
                    return;
                else
                    _mode = value;

                // After a change, exactly one root is Visible and the other is Collapsed.
                switch (_mode)
                {
                    case ModeEnum.Simple:
                        xSimpleLayoutRoot.Visibility = Visibility.Visible;
                        xFullLayoutRoot.Visibility = Visibility.Collapsed;
                        break;
                    case ModeEnum.Full:
                        xSimpleLayoutRoot.Visibility = Visibility.Collapsed;
                        xFullLayoutRoot.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }

            }
        }
        public ChannelInfo ChannelInfoValue
        {
            get 
            {
                return _channelInfoValue;
            }
            set
            {
                // The value must not be null, because its members are read right after this line
                // to fill both layouts.
                _channelInfoValue = value;

                //设置
                xSimpleChannelTitleText.Text = _channelInfoValue.Title;
                xSimpleChannelStateText.Text = "评分：" + _channelInfoValue.Mark;

                xChannelTitleText.Text = _channelInfoValue.Title;
                xChannelImage.Source = util.GetImage(_channelInfoValue.ImgUrl);
                // With Bitrate 512 and Mark 8 the full text reads "码流率: 512  评分: 8".
                xChannelStateText.Text = "码流率: " + _channelInfoValue.Bitrate + "  评分: " + _channelInfoValue.Mark;
            }
        }
        public int No
        {
            get
            {
                return _no;
            }
            set
            {
                _no = value;

                // Both layouts show the same number. The field starts at 1, but the texts change
                // only when this setter runs, so the parameterless constructor leaves the markup
                // text in place.
                xSimpleNoText.Text = _no.ToString();
                xNoText.Text = _no.ToString();
            }
        }
        private int _no = 1;

        public ChannelHorzizonItem()
        {
            InitializeComponent();
        }
        public ChannelHorzizonItem(ChannelInfo channel_info, int no)
        {
            InitializeComponent();
            // The channel must be non-null here as well, since this goes through the setter that
            // fills the texts.
            ChannelInfoValue = channel_info;
            No = no;
        }

        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void xChannelImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (ChannelPlayClick != null)
                ChannelPlayClick(this, _channelInfoValue);
        }

        private void xChannelTitleButton_Click(object sender, RoutedEventArgs e)
        {
            if (ChannelPlayClick != null)
                ChannelPlayClick(this, _channelInfoValue);
        }

        private void xChannelInfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (ChannelDetailInfoClick != null)
                ChannelDetailInfoClick(this, _channelInfoValue);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            Mode = ModeEnum.Full;
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            Mode = ModeEnum.Simple;
            base.OnLostFocus(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            Mode = ModeEnum.Full;
            this.Focus();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Mode = ModeEnum.Simple;
            base.OnMouseLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Play is raised only when a channel has been set.
                case Key.Enter:
                    //响应场景播放事件
                    if (ChannelPlayClick != null && _channelInfoValue != null)
                        ChannelPlayClick(this, _channelInfoValue);
                    break;
                case Key.I:
                    if (ChannelDetailInfoClick != null)
                        ChannelDetailInfoClick(this, _channelInfoValue);
                    break;
                default:
                    break;
            }
            // The base handler runs for every key after this control's own handling.
            base.OnKeyDown(e);
        }
    }
}
