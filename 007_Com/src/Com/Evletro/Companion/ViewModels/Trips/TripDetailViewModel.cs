/*
 * Plain holder for a trip passed in at construction and settable later.
 */
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Companion.ViewModels.Trips
{
    public class TripDetailViewModel
    {
        public Trip Trip { get; set; }

        public TripDetailViewModel(Trip trip)
        {

            Trip = trip;
        }

    }

}
