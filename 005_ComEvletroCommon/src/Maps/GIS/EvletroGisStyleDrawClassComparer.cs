/*
 * Orders EvletroGisStyle objects by ascending DrawClass by subtracting the second class from the
 * first; both arguments are cast, so an argument of any other type throws.
 */
using System.Collections;

namespace Com.Evletro.Common.Maps.GIS
{
    public class EvletroGisStyleDrawClassComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var styleX = (EvletroGisStyle)x;
            var styleY = (EvletroGisStyle)y;
            return styleX.DrawClass - styleY.DrawClass;
        }
    }
}
