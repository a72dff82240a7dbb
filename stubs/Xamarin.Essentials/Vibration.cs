// Stand-in for Xamarin.Essentials.Vibration: the stand-in device reports how long it vibrates.
using System;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate(TimeSpan duration)
        {
            StandInDevice.Report("vibration", (int)duration.TotalMilliseconds + " ms");
        }
    }
}
