using System.Windows.Input;

namespace valvotec.sl.client
{
    /// <summary>
    /// 鼠标左键按下事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MouseLeftOnceDownEventHandler(object sender, MouseButtonEventArgs e);

    /// <summary>
    /// 鼠标左键双击事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MouseLeftDoubleDownEventHandler(object sender, MouseButtonEventArgs e);

    /// <summary>
    /// 单指手势事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void SingleFingerGestureEventHandler(object sender, SingleFingerGestureEventArgs e);

    /// <summary>
    /// 双指手势事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DoubleFingerZoomGestureEventHandler(object sender, DoubleFingerZoomGestureEventArgs e);
}
