/*
 * Names the departure and trip pages a footer can appear on.
 */
namespace Com.Evletro.Common.Views
{
    public enum FooterLocation
    {
        DeparturePage, DepartureResultPage, TripPage, TripResultPage
    }
}
