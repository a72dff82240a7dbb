/*
 * Lists why navigation needs manual user confirmation; UNKNOWN, the zero value, is also the
 * default reason of SetUserKnowsBetterStatus.
 */
namespace Com.Evletro.Common.Navigation.Policies
{
    public enum ManualConfirmationReason
    {
        UNKNOWN,       
        LOCATION_UNAVAILABLE_AT_EVENT_TIME,
        PT_MISSED_ENTER,
        PT_MISSED_EXIT,
        PT_OFF_ROUTE,
        IT_MISSED,
        USER_KNOWS_BETTER_EXPIRED
    }
}
