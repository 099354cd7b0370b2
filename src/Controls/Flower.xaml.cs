/*
 * Loading indicator that runs a spinning flower storyboard and, from a DataState value, switches
 * between a loading panel with status text and a tip border with an empty-result message. Setting
 * LoadDataState first resets both panels, then applies what each state needs. start, stop and
 * hidden control the visibility of the whole control and the spin, and isSport keeps a repeated
 * start from restarting it. A rotation storyboard built in code can also turn the whole control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace valvotec.sl.client.Controls
{
    public partial class Flower : UserControl
    {
        /// <summary>
        /// The spin repeats forever from construction. State changes later show or hide it;
        /// LoadingNoText also speeds it up and restarts it, and stop() stops it.
        /// </summary>
        public Flower()
        {
            InitializeComponent();
            sbFlowerSpin.RepeatBehavior = RepeatBehavior.Forever;
            sbFlowerSpin.Begin();
        }

        /// <summary>
        /// Each value has its own case in the LoadDataState setter, which is the only place these
        /// states take effect.
        /// </summary>
        public enum DataState
        {
            Loading = 0,
            Timeout = 1,
            Fail = 2,
            NoData = 3,
            Success = 4,
            NoFav=5,
            NoHistory=6,
            LoadingNoText=7
        }

        private DataState _loadDataState;

        public DataState LoadDataState
        {
            get { return _loadDataState; }
            set
            {
                _loadDataState = value;
                // Both panels are reset before the switch, so each case changes only what differs:
                // the loading panel stays visible and the tip border stays hidden unless a case
                // says otherwise.
                this.LayoutRoot.Visibility = Visibility.Visible;
                this.xNoChannelTipBorder.Visibility = Visibility.Collapsed;
                switch (_loadDataState)
                {
                    case DataState.Loading:
                        {
                            xInfoTextBlock.Text = "正在加载节目...";
                            break;
                        }
                    case DataState.Timeout:
                        {
                            // Timeout and Fail hide the loading panel and set the info text, but
                            // they do not show the tip border.
                            this.LayoutRoot.Visibility = Visibility.Collapsed;
                            xInfoTextBlock.Text = "节目加载超时";
                            break;
                        }
                    case DataState.Fail:
                        {
                            this.LayoutRoot.Visibility = Visibility.Collapsed;
                            xInfoTextBlock.Text = "节目加载失败";
                            break;
                        }
                    case DataState.NoData:
                        {
                            // NoData, NoFav and NoHistory follow one pattern: the loading panel is
                            // hidden, the info text is cleared and the tip border is shown with a
                            // message for that state.
                            this.LayoutRoot.Visibility = Visibility.Collapsed;
                            xInfoTextBlock.Text = "";
                            xNoDataTextBlock.Text = "无该分类节目";
                            this.xNoChannelTipBorder.Visibility = Visibility.Visible;
                            break;
                        }
                    case DataState.NoFav:
                        {
                            this.LayoutRoot.Visibility = Visibility.Collapsed;
                            xInfoTextBlock.Text = "";
                            xNoDataTextBlock.Text = "您还未收藏节目";
                            this.xNoChannelTipBorder.Visibility = Visibility.Visible;
                            break;
                        }
                    case DataState.NoHistory:
                        {
                            this.LayoutRoot.Visibility = Visibility.Collapsed;
                            xInfoTextBlock.Text = "";
                            xNoDataTextBlock.Text = "您还未观看任何节目";
                            this.xNoChannelTipBorder.Visibility = Visibility.Visible;
                            break;
                        }
                    case DataState.Success:
                        {
                            this.LayoutRoot.Visibility = Visibility.Collapsed;
                            xInfoTextBlock.Text = "";
                            break;
                        }

                    case DataState.LoadingNoText:
                        {
                            this.LayoutRoot.Visibility = Visibility.Visible;
                            // The new key time stays in place for all later states and later Begin
                            // calls, because nothing in this class sets it back.
                            xEasingDoubleKeyFrame2.KeyTime = TimeSpan.FromSeconds(1);
                            sbFlowerSpin.Begin();
                            xInfoTextBlock.Text = "";
                            break;
                        }
                }
            }
        }

        #region 走马灯动画
        /// <summary>
        /// Built only by initFlowerSport, so both stay null until it runs.
        /// </summary>
        Storyboard _rotateStoryboard;
        DoubleAnimationUsingKeyFrames _rotateAnimation;

        /// <summary>
        /// Rotates the control from 0 to 360 degrees over 5 seconds with no easing. AutoReverse
        /// then turns it back to 0, so each full cycle lasts 10 seconds and repeats forever.
        /// </summary>
        private void initFlowerSport()
        {
            _rotateStoryboard = new Storyboard();
            _rotateAnimation = new DoubleAnimationUsingKeyFrames() { BeginTime = new TimeSpan(0, 0, 0, 0, 0) };
            _rotateAnimation.RepeatBehavior = RepeatBehavior.Forever;
            _rotateAnimation.AutoReverse = true;
            _rotateAnimation.KeyFrames.Add(new EasingDoubleKeyFrame()
            {
                KeyTime = TimeSpan.FromSeconds(0),
                Value = 0,
                EasingFunction = null
            });
            _rotateAnimation.KeyFrames.Add(new EasingDoubleKeyFrame()
            {
                KeyTime = TimeSpan.FromSeconds(5),
                Value = 360,
                EasingFunction = null
            });
            Storyboard.SetTarget(_rotateAnimation, this);
            // The path needs the control's RenderTransform to be a RotateTransform when the
            // storyboard begins.
            Storyboard.SetTargetProperty(_rotateAnimation, new PropertyPath("(FrameworkElement.RenderTransform).(RotateTransform.Angle)"));
            _rotateStoryboard.Children.Add(_rotateAnimation);
            _rotateStoryboard.Begin();
        }


        /// <summary>
        /// start sets this and stop clears it. The constructor starts the spin without setting it,
        /// so the first start still calls Begin.
        /// </summary>
        public bool isSport { get; set; }

        /// <summary>
        /// 开始走
        /// </summary>
        public void start()
        {
            if (isSport == true)
            {
                // If the flag is already set, the call returns at once and neither visibility nor
                // the storyboard changes.
                return;
            }
            isSport = true;
            this.Visibility = Visibility.Visible;
            this.sbFlowerSpin.Begin();
        }
        /// <summary>
        /// 停止
        /// </summary>
        public void stop()
        {
            isSport = false;
            this.sbFlowerSpin.Stop();
            // This collapses the control itself. LoadDataState changes only the inner panels, so
            // after stop only start makes the control visible again.
            this.hidden();
        }
        /// <summary>
        /// 隐藏
        /// </summary>
        public void hidden()
        {
            this.Visibility = Visibility.Collapsed;
        }
        #endregion

    }
}
