/*
 * Implements a media seek bar. xTotalRect is the track, xDragerRect is a handle placed by
 * Canvas.Left, and xTimeBorder with xTimeText is a time tooltip. The player pushes times in
 * through SetSlider, which moves the handle unless the user is dragging it. Clicks, drags and
 * Shift+arrow keys turn a pixel x into seconds as total * x / width inside SeekInRect, which
 * raises Seek. The handle moves to the sought time only when the player next calls SetSlider.
 * IsEnable set to false blocks SetSlider, clicks, drag starts and key seeking, and a per-key
 * DispatcherTimer hides the tooltip after key presses.
 */
using valvotec.sl.client.Log;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace valvotec.sl.client.Controls
{
    public partial class WindowControlPlayerSlider : UserControl
    {
        /// <summary>
        /// position is a time measured from the start, computed from a pixel offset on the track.
        /// </summary>
        public delegate void SeekEventHandler(object sender, TimeSpan position);

        public event SeekEventHandler Seek;
        /// <summary>
        /// Setting these directly only stores the values. The handle moves only through SetSlider.
        /// </summary>
        public Duration DurationTotal { get { return this._durationTotal; } set { _durationTotal = value; } }
        public Duration DurationCurrent { get { return this._durationCurrent; } set { _durationCurrent = value; } }
        public Duration DurationDownload { get { return this._durationDownload; } set { this._durationDownload = value; } }

        /// <summary>
        /// When false, SetSlider returns before storing anything, and no seek can start.
        /// </summary>
        public Boolean IsEnable { get { return this._isEnable; } set { this._isEnable = value; } }

        /// <summary>
        /// This is true from a press on the handle until its release. While it is set, SetSlider
        /// stores the times but leaves the handle where the user put it.
        /// </summary>
        private Boolean _isDragging = false;
        private Boolean _isEnable = true;
        /// <summary>
        /// Starts as an automatic Duration with no TimeSpan, so the paths that check HasTimeSpan do
        /// nothing until the player supplies a total.
        /// </summary>
        private Duration _durationTotal= new Duration();
        private Duration _durationCurrent = new Duration(TimeSpan.FromSeconds(0));
        private Duration _durationDownload= new Duration();
        /// <summary>
        /// A new timer is made on each accepted key press, and the previous one is stopped first so
        /// that only the latest one acts.
        /// </summary>
        private DispatcherTimer _timer = null;

        public WindowControlPlayerSlider()
        {
            InitializeComponent();
        }

        public void SetSlider(Duration durationTotal, Duration durationCurrent, Duration durationDownload)
        {

            if (!_isEnable)
            {
                return;
            }

            _durationTotal = durationTotal;
            _durationCurrent = durationCurrent;
            _durationDownload = durationDownload;
            if (_isDragging)
            {
                return;
            }

            if (_durationTotal.TimeSpan.TotalSeconds == 0)
            {
                // With a zero total there is no scale, so Left becomes the track width times the
                // current seconds. At a current time of 0 this is 0, the left end.
                xDragerRect.SetValue(Canvas.LeftProperty,  xTotalRect.ActualWidth * _durationCurrent.TimeSpan.TotalSeconds );
            }
            else
            {
                
                // Maps seconds to pixels proportionally. For example, width 400, total 200 s and
                // current 50 s give 400 / 200 * 50 = 100 px. There is no clamping here.
                xDragerRect.SetValue(Canvas.LeftProperty,  xTotalRect.ActualWidth / _durationTotal.TimeSpan.TotalSeconds* _durationCurrent.TimeSpan.TotalSeconds);
            }
         
        }

        /// <summary>
        /// Converts a pixel offset inside xTotalRect to a time and raises Seek. A zero total would
        /// make every position zero, and an automatic total (before the player supplies one) has
        /// no time at all, so nothing is raised. x is not clamped here; callers keep it
        /// within 0..ActualWidth where they need that.
        /// </summary>
        private void SeekInRect(double x)
        {
            if (!_durationTotal.HasTimeSpan || _durationTotal.TimeSpan.TotalSeconds == 0)
            {
                return;
            }
            // For example, total 200 s, width 400 and x 100 give 200 * 100 / 400 = 50 s.
            TimeSpan position = TimeSpan.FromSeconds(_durationTotal.TimeSpan.TotalSeconds * x / xTotalRect.ActualWidth);
            LogManager.Ins.Log("Seek Position = " + position);

            if (null != Seek)
            {
                Seek(this, position);
            }
        }


        #region 拳柄和拳柄背景的事件
        /// <summary>
        /// The text is refreshed only while a total is known, and otherwise keeps its previous
        /// value. The box is centred horizontally on the pointer and placed 25 px above it.
        /// </summary>
        private void xProcessRect_MouseMove(object sender, MouseEventArgs e)
        {
            /// <summary>
            /// 更新界面上的时间值
            /// </summary>
            if (_durationTotal.HasTimeSpan)
            {
                System.Windows.Point point = e.GetPosition(xTotalRect);
                xTimeText.Text = TimeSpan.FromSeconds(_durationTotal.TimeSpan.TotalSeconds * point.X / xTotalRect.ActualWidth).ToString(@"hh\:mm\:ss");
            }


            /// <summary>
            /// 更新时间提示的位置
            /// </summary>
            if (string.IsNullOrEmpty(xTimeText.Text))
            {
                xTimeBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                xTimeBorder.Visibility = System.Windows.Visibility.Visible;
             
                xTimeBorderCompositeTransform.TranslateX = e.GetPosition(xLayoutRoot).X - xTimeBorder.ActualWidth / 2;
                xTimeBorderCompositeTransform.TranslateY = e.GetPosition(xLayoutRoot).Y - 25;
            }
        }

        private void xProcessRect_MouseLeave(object sender, MouseEventArgs e)
        {
            this.xTimeBorder.Visibility = System.Windows.Visibility.Collapsed;
        }     
        #endregion

        #region 拳柄和拉柄事件
        /// <summary>
        /// Seeks straight to the clicked x. The handle itself moves only when the player later
        /// reports the new time through SetSlider.
        /// </summary>
        private void xProcessRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isEnable)
            {
                return;
            }
            if (!_durationTotal.HasTimeSpan || _durationTotal.TimeSpan.TotalSeconds == 0)
            {
                return;
            }

            SeekInRect(e.GetPosition(this.xTotalRect).X);

        
      
        }

        /// <summary>
        /// Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming to the handle when the
        /// pointer leaves it. _isDragging is set only after both checks pass.
        /// </summary>
        private void xDragerRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isEnable)
            {
                return ;
            }
            if (!_durationTotal.HasTimeSpan || _durationTotal.TimeSpan.TotalSeconds == 0)
            {
                return;
            }
            xDragerRect.CaptureMouse();
            _isDragging = true;
            // 拖动中拉柄总在目标位置右侧 2 px（见 MouseMove），按下即照此放置，不移动就松开时定位不变
            xDragerRect.SetValue(Canvas.LeftProperty, (double)xDragerRect.GetValue(Canvas.LeftProperty) + 2);
        }

        /// <summary>
        /// Clamps x to 0..ActualWidth before adding the 2 px offset, so on release Left minus 2
        /// maps back into the track. For example, width 400 with the pointer at 450 gives x 400 and
        /// Left 402, and the release then seeks to 400 px, which is the full total.
        /// </summary>
        private void xDragerRect_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                double x = e.GetPosition(this.xTotalRect).X;
                if (x < 0)
                {
                    x = 0;
                }
                if (x > xTotalRect.ActualWidth)
                {
                    x = xTotalRect.ActualWidth;
                }
                xDragerRect.SetValue(Canvas.LeftProperty,  x + 2 );

            }
        }

        /// <summary>
        /// Capture is released even when no drag was started.
        /// </summary>
        private void xDragerRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            xDragerRect.ReleaseMouseCapture();
            // 没有在拖动（未按下、滑块不可用或总时长未知）时不定位
            if (!_isDragging)
            {
                return;
            }
            _isDragging = false;
            // Removing the 2 px drag offset gives back the clamped x that the handle stands for.
            SeekInRect((double)xDragerRect.GetValue(Canvas.LeftProperty) - 2);
      

        }
        #endregion

        /// <summary>
        /// xBorder acts as the focus indicator and is shown only while the control has focus.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            this.xBorder.Visibility = Visibility.Visible;
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            this.xBorder.Visibility = Visibility.Collapsed;
            base.OnLostFocus(e);
        }

        /// <summary>
        /// The old timer is stopped even when the control is disabled. This keeps an earlier
        /// countdown from outliving a later key press.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            /// <summary>
            /// 停止老定时器
            /// </summary>
            if (_timer != null)
            {
                _timer.Stop();
            }

            if (!_isEnable)
            {
                return;
            }


            #region 使用KeyDown按键的时候不会隐藏时间
            _timer = new DispatcherTimer();
            this._timer.Interval = new TimeSpan(0, 0, 1);
            this._timer.Tick += _timer_Tick;
            this._timer.Start();
            #endregion




            // Only Shift with an arrow seeks. Plain arrows restart the timer and change nothing
            // else. Up acts like Right, and Down acts like Left.
            switch (e.Key)
            {

                //快进
                case Key.Up:
                case Key.Right:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                         LogManager.Ins.Log("**********向右滑***向右滑***********");
                        // Steps 2 px past the handle's Left, clamped to the track. For example,
                        // width 400, total 200 s and Left 100 seek at 102 px, which is 51 s. The
                        // handle does not move here; it follows the next SetSlider.
                        var left = (double)xDragerRect.GetValue(Canvas.LeftProperty) + 2;
                        if (left < 0)
                        {
                            left = 0;
                        }
                        if (left > xTotalRect.ActualWidth)
                        {
                            left = xTotalRect.ActualWidth;
                        }
                        SeekInRect(left);



                        if (_durationTotal.HasTimeSpan)
                        {

                            xTimeText.Text = TimeSpan.FromSeconds(this._durationTotal.TimeSpan.TotalSeconds * left / xTotalRect.ActualWidth).ToString(@"hh\:mm\:ss");

                            LogManager.Ins.Log("_durationTotal.TimeSpan.TotalSeconds * x / xTotalRect.ActualWidth:" + (_durationTotal.TimeSpan.TotalSeconds * left / xTotalRect.ActualWidth));
                        }

                        if (string.IsNullOrEmpty(this.xTimeText.Text))
                        {
                            this.xTimeBorder.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            this.xTimeBorder.Visibility = System.Windows.Visibility.Visible;

                            // The tooltip is centred over the handle's current Left, which is
                            // still the position before the seek, and placed 25 px above the
                            // track.
                            xTimeBorderCompositeTransform.TranslateX = Canvas.GetLeft(xDragerRect)  - xTimeBorder.ActualWidth / 2;
                            LogManager.Ins.Log("Canvas.GetLeft(xDragerRect):" + Canvas.GetLeft(xDragerRect));
                            xTimeBorderCompositeTransform.TranslateY = -25;
                        }
                    }
                    break;

                //退后
                case Key.Left:
                case Key.Down:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        // Steps 2 px back from the handle's Left. For example, Left 100 with total
                        // 200 s over 400 px seeks at 98 px, which is 49 s. This value is not
                        // clamped before SeekInRect or the time text.
                        var left = (double)xDragerRect.GetValue(Canvas.LeftProperty) - 2;
                        SeekInRect(left);
                        LogManager.Ins.Log("**********向左滑***向左滑***********");
                        if (_durationTotal.HasTimeSpan)
                        {

                            xTimeText.Text = TimeSpan.FromSeconds(this._durationTotal.TimeSpan.TotalSeconds * left / xTotalRect.ActualWidth).ToString(@"hh\:mm\:ss");

                            LogManager.Ins.Log("_durationTotal.TimeSpan.TotalSeconds * x / xTotalRect.ActualWidth:" + (_durationTotal.TimeSpan.TotalSeconds * left / xTotalRect.ActualWidth));
                        }
                        if (string.IsNullOrEmpty(this.xTimeText.Text))
                        {
                            this.xTimeBorder.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            this.xTimeBorder.Visibility = System.Windows.Visibility.Visible;

                            xTimeBorderCompositeTransform.TranslateX = Canvas.GetLeft(xDragerRect) - xTimeBorder.ActualWidth / 2;
                            LogManager.Ins.Log("Canvas.GetLeft(xDragerRect):" + Canvas.GetLeft(xDragerRect));
                            xTimeBorderCompositeTransform.TranslateY = -25;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs each second, counted from the last accepted key press, and hides the tooltip that
        /// the key handling showed.
        /// </summary>
        void _timer_Tick(Object sender, EventArgs e)
        {
            this.xTimeBorder.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
