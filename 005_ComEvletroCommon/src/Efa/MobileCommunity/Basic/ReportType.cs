/*
 * Six report kinds, numbered 0 to 5 in declaration order, so inserting a value renumbers every
 * value after it.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Location;
using SQLite;

namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    public enum ReportType
    {
        DISRUPTION,
        INFRASTRUCTURE,

        VENDINGMACHINE,

        DAMAGE,

        OCCUPANCY,

        TaxiStand
    }
}
