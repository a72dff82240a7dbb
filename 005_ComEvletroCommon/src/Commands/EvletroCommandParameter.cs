/*
 * Keys for the values an EvletroCommand carries; its dictionary is keyed by object, so these share
 * it with EvletroCommandAction keys, and a boxed parameter never equals a boxed action even when
 * both have the same number.
 */
namespace Com.Evletro.Common.Commands
{
    /// <summary>
    /// Keys of the values a command carries.
    /// </summary>
    public enum EvletroCommandParameter
    {
        /// <summary>
        /// Values are implicit, counting from 0 in declared order.
        /// </summary>
        ACTIONS,
        BOOKED_TRIP,
        CONTROLLER_KEY,
        DELEGATE,
        DEPARTURE,
        DIALOGPARAMETERS,
        DURATION,
        ERRORASSISTANTPARAMETER,
        FROMCURRENTLOCATION,
        LINE,
        MESSAGE,
        MODE,
        MODE_SHARING_ERROR,
        MODE_SHARING_STATE,
        NAVIGATION_GPS_STATUS,
        NAVIGATION_LOCATION_MANAGER,
        NAVIGATION_NEW_TRIPEVENT,
        NAVIGATION_REALTIME_STATUS,
        NAVIGATION_VEHICLES,
        NETWORKPLAN,
        ODV,
        PARTIALTRIPS,
        PINNED,
        PRODUCT,
        SHARINGRENTAL,
        STOPSEQUENCE,
        TICKETS,
        TITLE,
        TRIP,
        TRIPEVENT,
        TYPE,
        URI,
        VALUE,
        VEHICLES,
        VIEW
    }
}
