/*
 * Holds the flags that control how real-time departure times, delays and hints are shown. It also
 * exposes three colours, which are looked up in Application.Current.Resources each time they are
 * read. Because this is a struct, it is copied on assignment, so changing a copy leaves the
 * original unchanged.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.Util.Config
{
    public struct DeparturesRealtimeDisplayConfig
    {
        public TimeDisplayType TimeDisplayType { get; set; }
        public bool HandleEarlyDepartureAsDelay { get; set; }
        public bool ShowCancellationHint { get; set; }
        public bool ShowDelayBelowTime { get; set; }
        public bool ShowPlannedTimeHint { get; set; }
        public bool ShowRelativeDepTime { get; set; }
        public bool ShowPlannedTimeHintIcon { get; set; }
        public bool ShowOnTimeHint { get; set; }
        public bool Departures_ShowRealtimeTemplate { get; set; }
        public bool ShowRealtimeMonitoredHint { get; set; }

        public Color DelayColorOnTime
        {
            get
            {
                return (Color)Application.Current.Resources["RealtimeOnTimeColor"];
            }
        }

        public Color DelayColorDelayed
        {
            get
            {
                return (Color)Application.Current.Resources["RealtimeDelayColor"];
            }
        }

        /// <summary>
        /// When MarkEarlyDepsAsDelay is set, early departures use the delay colour;
        /// HandleEarlyDepartureAsDelay is not consulted here.
        /// </summary>
        public Color DelayColorEarly
        {
            get
            {
                if (MarkEarlyDepsAsDelay)
                {
                    return DelayColorDelayed;
                }

                return (Color)Application.Current.Resources["RealtimeEarlyColor"];
            }
        }
        public bool UseColoredTimeLabel { get; set; }
        public bool UseColoredHintLabel { get; set; }
        public bool MarkEarlyDepsAsDelay { get; set; }
    }
}
