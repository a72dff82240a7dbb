/*
 * Extends share providers with a way to hand over the trip to share.
 */
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Common.Sharing.Trips
{
    public interface IShareableTripProvider: IShareableContentProvider
    {
        void SetTrip(Trip trip);
    }
}
