/*
 * Maps the exact, case-sensitive names GisArea, GisLine and GisPoint to their EvletroGisType
 * values; any other string gives Generic, and a null string throws NullReferenceException.
 */
using System;

namespace Com.Evletro.Common.Maps.GIS
{
    public static class EvletroGisTypeParser
    {
        public static EvletroGisType Parse(String str)
        {
            var gisType = EvletroGisType.Generic;
            if (str.Equals("GisArea"))
            {
                gisType = EvletroGisType.Area;
            }
            else if (str.Equals("GisLine"))
            {
                gisType = EvletroGisType.Line;
            }
            else if (str.Equals("GisPoint"))
            {
                gisType = EvletroGisType.Point;
            }

            return gisType;
        }
    }
}
