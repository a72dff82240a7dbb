/*
 * Names the observer that raised a navigation event, plus Unknown.
 */
namespace Com.Evletro.Common.Navigation.Events
{
    public enum NavigationEventSource
    {
        LocationObserver,
        RealtimeObserver,
        TimeObserver,
        TrackingObserver,
        UserInputObserver,
        Unknown
    }
}
