/*
 * Drives the site navigation bar, which shows either a full strip of seven category buttons or a
 * compact icon for the current category. The Mode and CurrentType setters pick the visible grid
 * through SetContentMode. LayoutRoot_Loaded builds the slide-and-glow storyboard and wires click
 * and Enter handlers onto the seven buttons. Hovering slides the selection tab to the button's
 * column, while clicking or pressing Enter records the button's category and raises SelectType
 * with a new TypeInfo. Clicking the compact icon returns to the full strip.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using valvotec.sl.client.Entity;
using System.Windows;
using valvotec.sl.client.Log;


namespace valvotec.sl.client
{
    /// <summary>
    /// 提供了全站导航栏，可以显示为大幅面模式和小幅面模式
    /// </summary>
    public partial class HeaderPanel : SceneUserControl
    {
        /// <summary>
        /// 两种显示模式
        /// </summary>
        public enum ContentMode
        {
            Simple,//小幅面模式
            Full//大幅面模式
        }
        public delegate void TypeSelectEventHandler(object sender, TypeInfo typeInfo);
        /// <summary>
        /// 当导航栏里的按钮被点击是触发的事件
        /// </summary>
        public event TypeSelectEventHandler SelectType;

        /// <summary>
        /// Starts as Simple, the first enum value. Nothing is shown for it until CurrentType
        /// becomes non-zero, because SetContentMode returns early at 0.
        /// </summary>
        private ContentMode _mode;
        /// <summary>
        /// 当前的显示模式（大幅面和小幅面）
        /// </summary>
        public ContentMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
                SetContentMode();
            }
        }

        /// <summary>
        /// 0 means no category has been chosen. While it stays 0, SetContentMode leaves both grids
        /// with the visibility set in XAML.
        /// </summary>
        private int _currentType = 0;
        /// <summary>
        /// 现在的节目类别
        /// </summary>
        public int CurrentType
        {
            get { return _currentType; }
            set 
            {
                _currentType = value;
                // Setting this or Mode refreshes the compact icon; Enter and click
                // write the field directly and skip the refresh.
                SetContentMode();
            }
        }


        /// <summary>
        /// 设置导航栏的一些动画
        /// </summary>
        Storyboard sb = new Storyboard();

        /// <summary>
        /// 导航栏滑动动画
        /// </summary>
        DoubleAnimationUsingKeyFrames _daukfNavMoving;
        /// <summary>
        /// 背光动画
        /// </summary>
        DoubleAnimationUsingKeyFrames _daukfEllipseOpacity;

        public HeaderPanel()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Declared with new, so the log line runs only when the setter is reached through a
        /// HeaderPanel-typed reference. Setting Visibility through a base-class reference goes
        /// straight to base.Visibility.
        /// </summary>
        public new Visibility Visibility
        {
            get
            {
                return base.Visibility;
            }

            set
            {
                LogManager.Ins.Log("HeaderPannel Set Visibility = " + value);
                base.Visibility = value;
            }
        }

        /// <summary>
        /// 导航栏上的按钮当鼠标移动进去时
        /// 显示导航栏按钮上的背光和滑动选项卡
        /// </summary>
        /// <param name="sender">HeaderButton</param>
        /// <param name="e"></param>
        private void HeaderButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Controls.HeaderButton headerButton = sender as Controls.HeaderButton;
            double targetLeft = 0;


            // The slide target is the button's left edge, column index times one seventh of
            // xFullGrid's width, e.g. 700 wide and 体育 (column 4) gives 400. These strings must
            // match TypeName in the XAML; any other name leaves targetLeft 0 and slides to the first
            // column.
            switch (headerButton.TypeName)
            {
                case ("电影"):
                    targetLeft = 0;
                    break;
                case ("电视剧"):
                    targetLeft = xFullGrid.ActualWidth / 7 * (1);
                    break;
                case ("动漫"):
                    targetLeft = xFullGrid.ActualWidth / 7 * (2);
                    break;
                case ("综艺"):
                    targetLeft = xFullGrid.ActualWidth / 7 * (3);
                    break;
                case ("体育"):
                    targetLeft = xFullGrid.ActualWidth / 7 * (4);
                    break;
                case ("资讯"):
                    targetLeft = xFullGrid.ActualWidth / 7 * (5);
                    break;
                case ("游戏"):
                    targetLeft = xFullGrid.ActualWidth / 7 * (6);
                    break;
            }
            // A null sender (not a HeaderButton) would throw at headerButton.TypeName above.
            SetNarCarSport(targetLeft);
        }

        /// <summary>
        /// 导航选项卡动画
        /// </summary>
        /// <param name="end"></param>
        private void SetNarCarSport(double end)
        {
            // The slide starts from the tab's current Canvas.Left value and ends at the target
            // given as the argument. Begin also replays the glow from opacity 0. The key frames
            // are created in LayoutRoot_Loaded, so this needs Loaded to have run.
            _daukfNavMoving.KeyFrames[0].Value = (double)xNavCarGrid.GetValue(Canvas.LeftProperty);
            _daukfNavMoving.KeyFrames[1].Value = end;
            sb.Begin();
        }
        /// <summary>
        /// 初始化动画属性
        /// </summary>
        private void InitNarCarSport()
        {
            // Both animations sit in one storyboard so a single Begin runs them together. The
            // tab's Canvas.Left eases between two key frames over 0.5 s, and the glow ellipse's
            // opacity eases from 0 to 1 over 1 s.
            _daukfNavMoving = new DoubleAnimationUsingKeyFrames();
            _daukfNavMoving.BeginTime = new TimeSpan(0, 0, 0);
            _daukfEllipseOpacity = new DoubleAnimationUsingKeyFrames();
            _daukfEllipseOpacity.BeginTime = new TimeSpan(0, 0, 0);
            Storyboard.SetTarget(_daukfEllipseOpacity, xBrightEllipse);
            Storyboard.SetTargetProperty(_daukfEllipseOpacity, new PropertyPath("Opacity"));
            Storyboard.SetTarget(_daukfNavMoving, xNavCarGrid);
            Storyboard.SetTargetProperty(_daukfNavMoving, new PropertyPath("(Canvas.Left)"));
            _daukfEllipseOpacity.KeyFrames.Add(new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                Value = 0,
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 3 }
            });
            _daukfEllipseOpacity.KeyFrames.Add(new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1)),
                Value = 1,
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 3 }
            });
            // These are added in this order so that KeyFrames[0] is the start and KeyFrames[1] the
            // end that SetNarCarSport overwrites before each Begin. Both frames are 0 until then.
            _daukfNavMoving.KeyFrames.Add(new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                Value = 0,
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 3 }
            });
            _daukfNavMoving.KeyFrames.Add(new EasingDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5)),
                Value = 0,
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 3 }
            });
            sb.Children.Add(_daukfNavMoving);
            sb.Children.Add(_daukfEllipseOpacity);
        }

        /// <summary>
        /// 设置现在导航栏的显示模式
        /// 全模式：
        ///         7个模式切换
        /// 小模式：
        ///         显示当前模式的图片
        ///         并显示当前模式图片和小的导航按钮
        /// </summary>
        private void SetContentMode()
        {

            // With no category chosen, a Mode change only stores the value. It becomes visible
            // once CurrentType is set to a non-zero value.
            if (_currentType == 0)
            {
                return;
            }
            // Both grids are collapsed first so that at most one is visible afterwards; a Mode
            // outside the two enum values leaves both collapsed.
            xSimpleGrid.Visibility = System.Windows.Visibility.Collapsed;
            xFullGrid.Visibility = System.Windows.Visibility.Collapsed;
            switch (_mode)
            {
                case ContentMode.Simple:
                    xSimpleGrid.Visibility = System.Windows.Visibility.Visible;
                     // Only the compact view shows the per-category icon.
                     SetButtonImg(_currentType);
                    break;
                case ContentMode.Full:
                    xFullGrid.Visibility = System.Windows.Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 设置显示的切换图片
        /// </summary>
        /// <param name="typeid">节目的类型序列号</param>
        private void SetButtonImg(int typeid)
        {
            // Maps category numbers 1 to 7 to an icon path and a label, e.g. 5 gives
            // icon-sport.png and 体育. Any other number assigns empty strings to both the image and
            // the name.
            string url="";
            string name="";
            switch (typeid)
            {
                case 1:
                    url= "../images/nav/icon-movie.png";
                    name="电影";
                    break;
                case 2:
                    url= "../images/nav/icon-tv.png";
                    name="电视";
                    break;
                case 3:
                    url= "../images/nav/icon-cartoon.png";
                    name="动漫";
                    break;
                case 4:
                    url= "../images/nav/icon-ent.png";
                    name="综艺";
                    break;
                case 5:
                    url= "../images/nav/icon-sport.png";
                    name="体育";
                    break;
                case 6:
                    url= "../images/nav/icon-news.png";
                    name="资讯";
                    break;
                case 7:
                    url= "../images/nav/icon-game.png";
                    name="游戏";
                    break;
                default:
                    break;
            }
            xSimpleButton.ImageSource = url;
            xSimpleButton.TypeName = name;
        }


        /// <summary>
        /// The storyboard is built first because hover and selection animation depend on it.
        /// ReadEffectSetting must run before _isOpenEffects is read, and that flag decides whether
        /// the background canvas is shown.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            InitNarCarSport();

            util.ReadEffectSetting();
            if (util._isOpenEffects)
            {
                xBackGroundCanvas.Visibility = Visibility.Visible;
            }
            else
            {
                xBackGroundCanvas.Visibility = Visibility.Collapsed;
            }

            // All seven buttons share one click handler and one key handler. These tell the
            // buttons apart only by the sender's TypeID and TypeName.
            xMovieButton.MouseLeftButtonDown += new MouseButtonEventHandler(Button_MouseLeftButtonDown);
            xTVButton.MouseLeftButtonDown += new MouseButtonEventHandler(Button_MouseLeftButtonDown);
            xCartoonButton.MouseLeftButtonDown += new MouseButtonEventHandler(Button_MouseLeftButtonDown);
            xEntertainmentButton.MouseLeftButtonDown += new MouseButtonEventHandler(Button_MouseLeftButtonDown);
            xSportButton.MouseLeftButtonDown += new MouseButtonEventHandler(Button_MouseLeftButtonDown);
            xNewsButton.MouseLeftButtonDown += new MouseButtonEventHandler(Button_MouseLeftButtonDown);
            xGameButton.MouseLeftButtonDown += new MouseButtonEventHandler(Button_MouseLeftButtonDown);

            xMovieButton.KeyDown += Button_KeyDown;
            xTVButton.KeyDown += Button_KeyDown;
            xCartoonButton.KeyDown += Button_KeyDown;
            xEntertainmentButton.KeyDown += Button_KeyDown;
            xSportButton.KeyDown +=Button_KeyDown;
            xNewsButton.KeyDown +=Button_KeyDown;
            xGameButton.KeyDown +=Button_KeyDown;
        }

        //键盘回车事件
        private void Button_KeyDown(object sender, KeyEventArgs e)
        {
            // Without a SelectType subscriber, Enter records nothing. Unlike a click, Enter does
            // not move the selected highlight.
            if (e.Key == Key.Enter && SelectType != null)
            {
                _currentType = (sender as Controls.HeaderButton).TypeID;
                // The count is 0 because a button carries only its id and name.
                TypeInfo ti = new TypeInfo((sender as Controls.HeaderButton).TypeID, (sender as Controls.HeaderButton).TypeName, 0);
                SelectType(this, ti);
            }
        }
        /// <summary>
        /// 响应其中的一个按钮被点击
        /// The method for dealing seven cliking-event sended by seven Buttons
        /// </summary>
        /// <param name="sender">indicating which button has been cliked</param>
        /// <param name="e"></param>
        private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The highlight moves even when no one listens, but the category is stored only when
            // SelectType has a subscriber.
            SetHeaderButtonBackground(sender as Controls.HeaderButton);
            if (SelectType != null)
            {
                _currentType = (sender as Controls.HeaderButton).TypeID;
                TypeInfo ti = new TypeInfo((sender as Controls.HeaderButton).TypeID, (sender as Controls.HeaderButton).TypeName, 0);
                SelectType(this, ti);
            }
        }
        /// <summary>
        /// 按钮被选中插入效果
        /// </summary>
        /// <param name="headerButton"></param>
        private void SetHeaderButtonBackground(Controls.HeaderButton headerButton)
        {
            // All seven are cleared before the sender is marked, so at most one button shows as
            // selected.
            xMovieButton.IsSelected = xTVButton.IsSelected = xCartoonButton.IsSelected = xEntertainmentButton.IsSelected = xSportButton.IsSelected = xNewsButton.IsSelected = xGameButton.IsSelected = false;
            headerButton.IsSelected = true;
        }

        private void xSimpleButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Going through the Mode setter reruns SetContentMode, which shows the full strip when
            // a category has already been chosen.
            Mode = ContentMode.Full;
        }
    }
}
