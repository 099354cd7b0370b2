/*
 * Immutable description of a completed two-finger gesture: the start and end touch point of each
 * finger plus the elapsed duration. Every distance is computed on demand as the Euclidean distance
 * between two stored positions. Direction and ToString both derive from DeltaDistance, the change
 * in the gap between the fingers.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace valvotec.sl.client
{
    public partial class DoubleFingerZoomGestureEventArgs
    {
        private TouchPoint _fromPoint1;
        private TouchPoint _toPoint1;
        private TouchPoint _fromPoint2;
        private TouchPoint _toPoint2;
        private Int32 _duration;

        public Int32 Duration
        {
            get { return _duration; }
        }

        /// <summary>
        /// How far the first finger travelled from its start to its end position; Distance2 does
        /// the same for the second finger.
        /// </summary>
        public Double Distance1
        {
            get { return Math.Sqrt((_fromPoint1.Position.X - _toPoint1.Position.X) * (_fromPoint1.Position.X - _toPoint1.Position.X) + (_fromPoint1.Position.Y - _toPoint1.Position.Y) * (_fromPoint1.Position.Y - _toPoint1.Position.Y)); }
        }
        public Double Distance2
        {
            get { return Math.Sqrt((_fromPoint2.Position.X - _toPoint2.Position.X) * (_fromPoint2.Position.X - _toPoint2.Position.X) + (_fromPoint2.Position.Y - _toPoint2.Position.Y) * (_fromPoint2.Position.Y - _toPoint2.Position.Y)); }
        }
        /// <summary>
        /// Gap between the two fingers at the start; ToDistance is the gap at the end.
        /// </summary>
        public Double FromDistance
        {
            get { return Math.Sqrt((_fromPoint1.Position.X - _fromPoint2.Position.X) * (_fromPoint1.Position.X - _fromPoint2.Position.X) + (_fromPoint1.Position.Y - _fromPoint2.Position.Y) * (_fromPoint1.Position.Y - _fromPoint2.Position.Y)); }
        }
        public Double ToDistance
        {
            get { return Math.Sqrt((_toPoint1.Position.X - _toPoint2.Position.X) * (_toPoint1.Position.X - _toPoint2.Position.X) + (_toPoint1.Position.Y - _toPoint2.Position.Y) * (_toPoint1.Position.Y - _toPoint2.Position.Y)); }
        }
        /// <summary>
        /// Positive when the fingers moved apart; e.g. a start gap of 100 and an end gap of 160
        /// give 60.
        /// </summary>
        public Double DeltaDistance
        {
            get { return ToDistance - FromDistance; }
        }
        public enum DoubleFingerZoomGestureDrirection
        {
            ZoomIn,
            ZoomOut,
            None
        }
        /// <summary>
        /// Spreading the fingers (positive delta) is reported as ZoomOut and pinching as ZoomIn;
        /// only an exactly unchanged gap gives None.
        /// </summary>
        public DoubleFingerZoomGestureDrirection Direction
        {
            get
            {
                if (DeltaDistance > 0)
                {
                    return DoubleFingerZoomGestureDrirection.ZoomOut;
                }
                else if (DeltaDistance < 0)
                {
                    return DoubleFingerZoomGestureDrirection.ZoomIn;
                }
                else
                {
                    return DoubleFingerZoomGestureDrirection.None;
                }
            }
        }
        public DoubleFingerZoomGestureEventArgs(TouchPoint fromPoint1, TouchPoint toPoint1, TouchPoint fromPoint2, TouchPoint toPoint2, Int32 duration)
        {
            _fromPoint1 = fromPoint1;
            _toPoint1 = toPoint1;
            _fromPoint2 = fromPoint2;
            _toPoint2 = toPoint2;
            _duration = duration;
        }
        /// <summary>
        /// Produces text such as "DoubleFingerZoomGesture:ZoomOut:60" from the values above.
        /// </summary>
        public override String ToString()
        {
            return "DoubleFingerZoomGesture:" + this.Direction + ":" + this.DeltaDistance;
        }
    }
}
