/*
 * Pans the map center in a straight line from Start to End, scaled by the eased fraction.
 */
using Com.Evletro.Common.Util.Basic;
using System;

namespace Com.Evletro.Common.Maps.Basic {
    public class MapScrollAnimation : Animation {
        public readonly Point Start;
        public readonly Point End;

        public MapScrollAnimation(Point start, Point end, Func<double, double> easeFunction, double runningTimeMS = 400)
            : base(runningTimeMS, easeFunction) {
            Start = start;
            End = end;
        }

        public MapScrollAnimation(Point start, Point end, double runningTime = 400) :
            this(start, end, EaseFunctions.CubicEaseOut, runningTime) {
        }

        public override void Run(double f, IEvletroMapView mapView) {
            // X and Y move together, so with Start (0,0), End (10,4) and f 0.5 the center is set
            // to (5,2).
            var point = Start + (End - Start) * f;
            mapView.SetCenter(point.X, point.Y, false);
        }
    }
}
