/*
 * Holds the current trip, its destination and any further destinations, which start as an empty
 * list rather than null.
 */
using Com.Evletro.Common.Efa.Basic;
using System.Collections.Generic;

namespace Com.Evletro.Companion.Template.Page
{
    public class CurrentNavigationParameters
    {
        public Trip CurrentTrip { get; set; }
        public Odv Destination { get; set; }
        public List<Odv> SuccessiveDestinations { get; set; } = new List<Odv>();
    }
}
