/*
 * Holds a product's routes and ordered stops with a timetable period; the constructor creates both
 * lists so the Add and Remove methods work unless a setter later replaces them with null.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Basic {
    public class LineStopSequence {

        public LineStopSequence() {
            Routes = new List<Route>();
            Stops = new List<Odv>();
        }

        public String Product { get; set; }
        public List<Route> Routes { get; set; }
        public List<Odv> Stops { get; set; }
        public String TimetablePeriod { get; set; }

        public void AddRoute(Route route)
        {
            Routes.Add(route);
        }

        public void AddStop(Odv stop)
        {
            Stops.Add(stop);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when index is outside the stop list.
        /// </summary>
        public void RemoveStop(int index)
        {
            Stops.RemoveAt(index);
        }

        public void RemoveStop(Odv stop)
        {
            Stops.Remove(stop);
        }
    }
}
