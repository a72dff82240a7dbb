/*
 * Declares analytics tracking. InitAnalyticsTool returns an IAnalyticsTool so a call can be
 * chained, and the tool tracks page changes, events, user tracking events with string parameters
 * and an activation switch.
 */
using System.Collections.Generic;

namespace Com.Evletro.Common.Util.Analytics
{
    public interface IAnalyticsTool
    {
        IAnalyticsTool InitAnalyticsTool();
        void ChangePage(string page);
        void TrackEvent(string name);
        void TrackUserTrackingEvent(string name, Dictionary<string, string> parameters);
        void SetAnalyticsActivationState(bool active);
    }
}
