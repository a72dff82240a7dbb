
/*
 * Enumerates geometry kinds stored in one byte, with Generic as zero.
 */
namespace Com.Evletro.Common.Maps.GIS
{
    public enum EvletroGisType: byte
    {
        Generic = 0,
        Line = 1,
        Area = 2,
        Point = 3
    }
}
