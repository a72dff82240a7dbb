/*
 * Chooses whether times are shown as realtime or as planned.
 */
namespace Com.Evletro.Common.Util.Config
{

    public enum TimeDisplayType
    {
        Realtime,
        PlannedTime
    }
}
