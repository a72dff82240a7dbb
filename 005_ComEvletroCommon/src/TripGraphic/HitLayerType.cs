/*
 * Kinds of element a trip graphic hit can land on.
 */
namespace Com.Evletro.Common.TripGraphic
{
    public enum HitLayerType
    {
        Trip, TicketView
    }
}
