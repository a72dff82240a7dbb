/*
 * Interpolates the zoom level from Start to End with the eased fraction and hands it to SetZoom.
 */
using System;

namespace Com.Evletro.Common.Maps.Basic {
    public class MapZoomAnimation : Animation {
        public readonly double Start;
        public readonly double End;

        public MapZoomAnimation(double start, double end, Func<double, double> easeFunction, double runningTimeMS = 400)
            : base(runningTimeMS, easeFunction) {
            Start = start;
            End = end;
        }

        public MapZoomAnimation(double start, double end, double runningTimeMS = 400) :
            this(start, end, EaseFunctions.CubicEaseOut, runningTimeMS) {
        }

        public override void Run(double f, IEvletroMapView mapView) {
            var zoom = Start + (End - Start) * f;
            // The flag is true only when the interpolated zoom compares equal to End, so
            // intermediate frames pass false.
            mapView.SetZoom(zoom, zoom.CompareTo(End) == 0);
        }
    }
}
