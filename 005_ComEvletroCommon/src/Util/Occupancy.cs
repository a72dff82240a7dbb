
/*
 * Defines occupancy levels from low to high, and numbered tile kinds.
 */
namespace Com.Evletro.Common.Util
{
    public enum Occupancy
    {
        LOW,
        MEDIUM,
        HIGH
    }
    public enum TileTypes
    {
        PrimaryTile = 0,
        Unknown = 1,
        PinnedTrip = 2,
        PinnedDeparture = 3,
    }
}
