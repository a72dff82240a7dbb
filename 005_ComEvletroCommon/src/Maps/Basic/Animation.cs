/*
 * Base class for timed map animations. A caller passes the elapsed milliseconds to Run, which
 * clamps them to Duration and eases the fraction. Run then hands the eased value to the subclass's
 * abstract Run.
 */
using System;

namespace Com.Evletro.Common.Maps.Basic {
    public abstract class Animation {
        public readonly double Duration;
        public readonly Func<double, double> EaseFunction;

        public bool Cancelable = true;
        public bool Enabled = true;
        public Action Finished;
        internal bool Remove;
        internal long StartTime;

        protected Animation(double duration, Func<double, double> easeFunction) {
            Duration = duration;
            EaseFunction = easeFunction;
        }

        protected Animation(double duration, bool cancelable, Func<double, double> easeFunction) {
            Duration = duration;
            Cancelable = cancelable;
            EaseFunction = easeFunction;
        }

        public bool Run(IEvletroMapView mapView, double runningTimeMS) {
            // A disabled animation does nothing but reports that it is still running.
            if (!Enabled) {
                return true;
            }

            // Clamping makes the last frame use fraction 1, so 520 ms elapsed against a Duration
            // of 400 still yields 400/400.
            if (runningTimeMS > Duration) {
                runningTimeMS = Duration;
            }

            // map normalized [0, 1] f to easing [0, 1]
            var fz = EaseFunction(runningTimeMS / Duration);
            Run(fz, mapView);

            // Returns false once the clamped time reaches Duration.
            return runningTimeMS < Duration;
        }

        public abstract void Run(double f, IEvletroMapView mapView);
    }
}
