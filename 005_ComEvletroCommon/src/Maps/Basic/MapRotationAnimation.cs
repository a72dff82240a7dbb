/*
 * Rotates the map from the Start angle to the End angle along the shorter way round, passing each
 * eased angle to SetRotation.
 */
using System;

namespace Com.Evletro.Common.Maps.Basic {
    public class MapRotationAnimation : Animation {
        public readonly double Start;
        public readonly double End;
        private readonly double Delta;

        public MapRotationAnimation(double start, double end, Func<double, double> easeFunction, double runningTimeMS = 400)
            : base(runningTimeMS, easeFunction) {
            Start = start;
            End = end;
            Delta = End - Start;
            // The angles are in radians, and Delta is wrapped into [-π, π] to pick the shorter
            // direction. For example, start 0.1 and end 6.0 give a Delta of 5.9, which becomes
            // about -0.38.
            if (Delta > Math.PI) {
                Delta -= 2 * Math.PI;
            } else if (Delta < -Math.PI) {
                Delta += 2 * Math.PI;
            }
        }

        public MapRotationAnimation(double start, double end, double runningTimeMS = 400) :
            this(start, end, EaseFunctions.CubicEaseOut, runningTimeMS) {
        }

        public override void Run(double f, IEvletroMapView mapView) {
            var angle = Start + Delta * f;
            mapView.SetRotation(angle, false);
        }
    }
}
