/*
 * A general animation that interpolates between two points and reports each eased position to a
 * caller-supplied Update callback. It never touches the map view.
 */
using Com.Evletro.Common.Util.Basic;
using System;

namespace Com.Evletro.Common.Maps.Basic {
    public class PointAnimation : Animation {
        public readonly Point Start;
        public readonly Point End;
        public readonly Action<Point> Update;

        public PointAnimation(Point start, Point end, Action<Point> update, Func<double, double> easeFunction,
            double runningTimeMS = 400) : base(
            runningTimeMS, easeFunction) {
            Start = start;
            End = end;
            Update = update;
        }

        public PointAnimation(Point start, Point end, Action<Point> update, double runningTime = 400) :
            this(start, end, update, EaseFunctions.CubicEaseOut, runningTime) {
        }

        public override void Run(double f, IEvletroMapView mapView) {
            // f = [0, 1]
            var point = Start + (End - Start) * f;
            // Update must not be null, because it is invoked on every frame without a check.
            Update(point);
        }
    }
}
