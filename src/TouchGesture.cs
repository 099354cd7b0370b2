/*
 * Recognises one-finger swipes and two-finger pinch or spread gestures from raw touch frames and
 * raises SingleFingerGesture or DoubleFingerZoomGesture with the owner as sender. The constructor
 * subscribes to Touch.FrameReported, and each frame is logged and then fed through a four-state
 * machine held in _currentState. A finger going down records the start points and a begin
 * timestamp; a lift records the end points and builds the matching event args, which are raised
 * only when the movement exceeds 20 units. State and stored points persist between frames, so each
 * frame is read against earlier ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using valvotec.sl.client.Log;

namespace valvotec.sl.client
{
    public class TouchGesture
    {
        /// <summary>
        /// Touch positions are read relative to this element, and it is passed as sender to
        /// subscribers.
        /// </summary>
        private UIElement _owner;
        public event SingleFingerGestureEventHandler SingleFingerGesture;

        public event DoubleFingerZoomGestureEventHandler DoubleFingerZoomGesture;

        private enum TouchGestureState
        {
            None,
            SingleFingerBegin,
            DoubleFingerBegin,
            DoubleFingerEnd
        }
        /// <summary>
        /// Starts as None; only Touch_FrameReported changes it.
        /// </summary>
        private TouchGestureState _currentState;
        /// <summary>
        /// Timestamp of the frame that began the current gesture; subtracted from the ending
        /// frame's timestamp to give Duration.
        /// </summary>
        private Int32 _beginTime;
        private TouchPoint _fromPoint1;
        private TouchPoint _toPoint1;
        private TouchPoint _fromPoint2;
        private TouchPoint _toPoint2;

        public TouchGesture(UIElement owner)
        {
            _owner = owner;
            // FrameReported is a static, application-wide event, so this handler receives touch
            // frames for the whole application, with positions taken relative to _owner.
            Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
        }

        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            TouchPointCollection touchs = e.GetTouchPoints(_owner);
            String log = _currentState + " ";
            foreach (var t in touchs)
            {
                log += String.Format("[{0},{1},{2}] ", (Int32)t.Position.X, (Int32)t.Position.Y, t.Action);
            }
            LogManager.Ins.Log(log);
            // Frames with other point counts or actions leave the state unchanged, so a gesture is
            // concluded only by the specific lift frames handled below.
            switch (_currentState)
            {
                case TouchGestureState.None:
                    if (touchs.Count == 1 && touchs[0].Action == TouchAction.Down)
                    {
                        _fromPoint1 = touchs[0];
                        _beginTime = e.Timestamp;
                        _currentState = TouchGestureState.SingleFingerBegin;
                    }
                    else if (touchs.Count == 2)
                    {
                        // Either finger going down starts the pinch, with the points in collection
                        // order taken as finger 1 and finger 2.
                        if (touchs[0].Action == TouchAction.Down || touchs[1].Action == TouchAction.Down)
                        {
                            _fromPoint1 = touchs[0];
                            _fromPoint2 = touchs[1];
                            _beginTime = e.Timestamp;
                            _currentState = TouchGestureState.DoubleFingerBegin;
                        }
                    }
                    break;
                case TouchGestureState.SingleFingerBegin:
                    if (touchs.Count == 1 && touchs[0].Action == TouchAction.Up)
                    {
                        _toPoint1 = touchs[0];
                        var gesture = new SingleFingerGestureEventArgs(_fromPoint1, _toPoint1, e.Timestamp - _beginTime);
                        // Swipes of 20 units or less are dropped as taps, but the state still
                        // returns to None.
                        if (gesture.Distance > 20)
                        {
                            if (this.SingleFingerGesture != null)
                            {
                                this.SingleFingerGesture(_owner, gesture);
                            }
                        }
                        _currentState = TouchGestureState.None;
                    }
                    else if (touchs.Count == 2)
                    {
                        if (touchs[0].Action == TouchAction.Down || touchs[1].Action == TouchAction.Down)
                        {
                            _fromPoint1 = touchs[0];
                            _fromPoint2 = touchs[1];
                            _beginTime = e.Timestamp;
                            _currentState = TouchGestureState.DoubleFingerBegin;
                        }
                    }
                    break;
                case TouchGestureState.DoubleFingerBegin:
                    if (touchs.Count == 2)
                    {
                        // The gesture ends when either finger lifts; the other point's position in
                        // this same frame serves as its end point.
                        if (touchs[0].Action == TouchAction.Up || touchs[1].Action == TouchAction.Up)
                        {
                            _toPoint1 = touchs[0];
                            _toPoint2 = touchs[1];
                            var gesture = new DoubleFingerZoomGestureEventArgs(_fromPoint1, _toPoint1, _fromPoint2, _toPoint2, e.Timestamp - _beginTime);
                            // Compares the change in finger gap, not finger travel: two fingers
                            // sliding the same way keep their gap and are rejected.
                            if (Math.Abs(gesture.DeltaDistance) > 20)
                            {
                                if (this.DoubleFingerZoomGesture != null)
                                {
                                    this.DoubleFingerZoomGesture(_owner, gesture);
                                }
                            }
                            else
                            {
                                LogManager.Ins.Log("DeltaDistance is not enough " + gesture.DeltaDistance);
                            }
                            // Stays out of None until the remaining finger lifts, so that finger
                            // is not read as a new swipe; when both lift in this frame it is idle.
                            _currentState = (touchs[0].Action == TouchAction.Up && touchs[1].Action == TouchAction.Up)
                                ? TouchGestureState.None : TouchGestureState.DoubleFingerEnd;
                        }
                    }
                    break;
                case TouchGestureState.DoubleFingerEnd:
                    // A single lifting finger is taken as the last one and returns the machine to
                    // idle.
                    if (touchs.Count == 1 && touchs[0].Action == TouchAction.Up)
                    {
                        _currentState = TouchGestureState.None;
                    }
                    else if (touchs.Count == 2)
                    {
                        if (touchs[0].Action == TouchAction.Down || touchs[1].Action == TouchAction.Down)
                        {
                            _fromPoint1 = touchs[0];
                            _fromPoint2 = touchs[1];
                            _beginTime = e.Timestamp;
                            _currentState = TouchGestureState.DoubleFingerBegin;
                        }
                    }
                    break;
            }
        }
    }
}
