/*
 * Immutable description of a one-finger swipe: its start and end touch points and its duration.
 * Distance is the straight-line length between the two points, and Direction sorts the movement
 * vector into one of eight directions by its angle. ToString combines both for logging.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace valvotec.sl.client
{
    public partial class SingleFingerGestureEventArgs
    {
        private TouchPoint _from;
        public TouchPoint From
        {
            get { return _from; }
        }
        private TouchPoint _to;
        public TouchPoint To
        {
            get { return _to; }
        }
        private Int32 _duration;
        public Int32 Duration
        {
            get { return _duration; }
        }
        /// <summary>
        /// Euclidean length of the swipe, e.g. from (0,0) to (30,40) gives 50; the path between the
        /// two points is ignored.
        /// </summary>
        public Double Distance
        {
            get { return Math.Sqrt((_from.Position.X - _to.Position.X) * (_from.Position.X - _to.Position.X) + (_from.Position.Y - _to.Position.Y) * (_from.Position.Y - _to.Position.Y)); }
        }
        public enum SingleFingerGestureDrirection
        {
            Left,
            Right,
            Up,
            Down,
            LeftUp,
            RightUp,
            LeftDown,
            RightDown
        }
        /// <summary>
        /// Only the two end positions count, so a curved stroke is classified by its net
        /// displacement.
        /// </summary>
        public SingleFingerGestureDrirection Direction
        {
            get
            {
                var deltaX = _to.Position.X - _from.Position.X;
                // Y is negated because screen Y grows downward, so upward movement gets a positive
                // deltaY and the angle follows the usual counter-clockwise convention; e.g. a
                // screen move of (+10, -10) gives deltaY 10, angle pi/4 and RightUp.
                var deltaY = -(_to.Position.Y - _from.Position.Y);
                // Atan2 returns radians in [-pi, pi]; each of the eight directions owns a pi/4
                // sector centred on its axis, e.g. 0.5 rad falls in (pi/8, 3pi/8] and is RightUp.
                var angle = Math.Atan2(deltaY, deltaX);
                if (angle > -7 * Math.PI / 8 && angle <= -5 * Math.PI / 8)
                {
                    return SingleFingerGestureDrirection.LeftDown;
                }
                else if (angle > -5 * Math.PI / 8 && angle <= -3 * Math.PI / 8)
                {
                    return SingleFingerGestureDrirection.Down;
                }
                else if (angle > -3 * Math.PI / 8 && angle <= -Math.PI / 8)
                {
                    return SingleFingerGestureDrirection.RightDown;
                }
                else if (angle > -Math.PI / 8 && angle <= Math.PI / 8)
                {
                    // A purely rightward horizontal swipe, or from equal to to (Atan2(0,0) is 0), lands
                    // here.
                    return SingleFingerGestureDrirection.Right;
                }
                else if (angle > Math.PI / 8 && angle <= 3 * Math.PI / 8)
                {
                    return SingleFingerGestureDrirection.RightUp;
                }
                else if (angle > 3 * Math.PI / 8 && angle <= 5 * Math.PI / 8)
                {
                    return SingleFingerGestureDrirection.Up;
                }
                else if (angle > 5 * Math.PI / 8 && angle <= 7 * Math.PI / 8)
                {
                    return SingleFingerGestureDrirection.LeftUp;
                }
                else
                {
                    // The remaining sector surrounds pi and wraps from above 7pi/8 round to
                    // -7pi/8, so it cannot be written as one range like the others.
                    return SingleFingerGestureDrirection.Left;
                }
            }
        }
        public SingleFingerGestureEventArgs(TouchPoint from, TouchPoint to, Int32 duration)
        {
            _from = from;
            _to = to;
            _duration = duration;
        }
        public override String ToString()
        {
            // Produces text such as "SingleFingerGesture:Right:50".
            return "SingleFingerGesture:" + this.Direction + ":" + this.Distance;
        }
    }
}
