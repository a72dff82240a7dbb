using System;

namespace Com.Evletro.Common.Maps
{
    /// <summary>
    /// Easing curves mapping the elapsed share of an animation in [0, 1] to its progress in [0, 1].
    /// </summary>
    public static class EaseFunctions
    {
        public static readonly Func<double, double> CubicEaseOut = t => 1 - Math.Pow(1 - t, 3);

        public static readonly Func<double, double> EaseOut = t => 1 - (1 - t) * (1 - t);
    }
}
