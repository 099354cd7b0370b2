using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace valvotec.sl.client
{
    /// <summary>
    /// The translations are signed. The sign gives the direction along each axis and the size gives
    /// the distance.
    /// </summary>
    public partial class SingleFingerGestureEventArgs : EventArgs
    {
        /// <summary>
        /// x轴移动方向和大小
        /// </summary>
        public double TranslationX { get; set; }
        /// <summary>
        /// y轴移动方向和大小
        /// </summary>
        public double TranslationY { get; set; }
    }

    /// <summary>
    /// Carries a pan and a zoom together. The scale values multiply the current size: 1 leaves it
    /// unchanged, 2 doubles it and 0.5 halves it.
    /// </summary>
    public partial class DoubleFingerZoomGestureEventArgs : EventArgs
    {
        /// <summary>
        /// x轴移动方向和大小
        /// </summary>
        public double TranslationX { get; set; }
        /// <summary>
        /// y轴移动方向和大小
        /// </summary>
        public double TranslationY { get; set; }
        /// <summary>
        /// 缩放（大于1变大，小于1变小）
        /// </summary>
        public double ScaleX { get; set; }
        /// <summary>
        /// 缩放（大于1变大，小于1变小）
        /// </summary>
        public double ScaleY { get; set; }
    }
}
