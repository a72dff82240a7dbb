using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Location;
using System;

namespace Com.Evletro.Common.Maps.Basic {
    /// <summary>
    /// <para>An animation which moves the current position point from start point to end point.</para>
    /// </summary>
    /// <seealso cref="Animation"/>
    public class CurrentPositionMoveAnimation : Animation {
        public readonly Point Start;
        public readonly Point End;

        public CurrentPositionMoveAnimation(Point start, Point end, Func<double, double> easeFunction, double runningTimeMS = 400)
            : base(runningTimeMS, easeFunction) {
            Start = start;
            End = end;
        }

        public CurrentPositionMoveAnimation(Point start, Point end, double runningTime = 400) :
            this(start, end, EaseFunctions.CubicEaseOut, runningTime) {

        }

        /// <summary>
        /// The listener is told first, then the map position is set. The double.MaxValue argument
        /// goes unchanged into UpdateCurrentPosition.
        /// </summary>
        public override void Run(double f, IEvletroMapView mapView) {
            var point = Start + (End - Start) * f;
            var currentPosition = new EvletroPosition();
            currentPosition.Longitude = point.X;
            currentPosition.Latitude = point.Y;
            OnAnimationProgressMade?.Invoke(point);
            mapView.UpdateCurrentPosition(currentPosition, double.MaxValue);
        }

        /// <summary>
        /// This delegate informs about the progress of this animation. 
        /// </summary>
        /// <param name="currentPosition">The current position animated by this animation.</param>
        public delegate void OnAnimationProgressMadeDelegate(Point currentPosition);
        public OnAnimationProgressMadeDelegate OnAnimationProgressMade;
    }
}
