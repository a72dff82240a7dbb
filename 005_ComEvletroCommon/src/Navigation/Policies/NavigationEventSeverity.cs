/*
 * Ranks navigation events from plain information up to a critical change.
 */
namespace Com.Evletro.Common.Navigation.Policies
{
    public enum NavigationEventSeverity
    {
        Information,
        Change,
        CriticalChange
    }
}
