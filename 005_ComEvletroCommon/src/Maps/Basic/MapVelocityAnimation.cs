/*
 * Fling pan: End is Start minus the velocity times the duration in seconds, so (100,0) over 400 ms
 * shifts X by -40.
 */
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.Basic {
    public class MapVelocityAnimation : MapScrollAnimation {
        public MapVelocityAnimation(Point start, Point velocity, double runningTime) :
            base(start, new Point(start.X - velocity.X * runningTime / 1000,
                start.Y - velocity.Y * runningTime / 1000), EaseFunctions.CubicEaseOut, runningTime) {
        }
    }
}
