/*
 * Zero means undefined, and negatives mark client-side failures or whole HTTP status classes, such
 * as -400 for 4xx.
 */
namespace Com.Evletro.Common.Http
{
    public enum EvletroHttpStatus
    {
        NotDefined = 0, ParsingError = -1, NoNetworkAvailable = -2, Timeout = -3, InvalidDate = -4, OdvCorrupt = -98, InternalClientError = -99, Http201_3xx = -300, Http4xx = -400, Http5xx = -500
    }
}
