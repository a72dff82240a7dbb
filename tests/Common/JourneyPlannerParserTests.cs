/*
 * Feeds hand-written planner answers straight into each request's response handler, with no
 * network, and checks what the handler builds: stop matches from a stop search, departures with
 * line, times and cancellation, and trips with legs, fares, tariff zones and session id. Each test
 * creates a request with a RecordingListener, passes its XML through Feed, then reads both the
 * listener's recorded content and the request's own result lists. The helper types and Feed are
 * internal and static so JourneyPlannerRuleTests reuses them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Departure;
using Com.Evletro.Common.Efa.Http.Point;
using Com.Evletro.Common.Efa.Http.Trip;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// Answers in the server stand-in's format go through the handler each request sets up; the
    /// listener must get the parsed objects.
    /// </summary>
    public class JourneyPlannerParserTests
    {
        /// <summary>
        /// An empty subclass, only so AppConfig.Init has an instance to take.
        /// </summary>
        internal class TestConfig : AppConfig { }

        /// <summary>
        /// Keeps only what arrives through OnContentUpdate, in arrival order; the other callbacks
        /// are ignored.
        /// </summary>
        internal class RecordingListener : IHttpListener
        {
            public readonly List<object> Content = new List<object>();
            public void OnAborted(HttpRequest request) { }
            public void OnContentUpdate(HttpRequest request, object content) { Content.Add(content); }
            public void OnErrorReceived(HttpRequest request) { }
            public void OnResponseReceived(HttpRequest request) { }
        }

        /// <summary>
        /// AppConfig.Instance is static and outlives one test, so it is initialised only when no
        /// earlier test has done so.
        /// </summary>
        public JourneyPlannerParserTests()
        {
            if (AppConfig.Instance == null)
            {
                AppConfig.Init(new TestConfig());
            }
        }

        /// <summary>
        /// Encodes as UTF-8 so names such as Hauptstraße reach the parser intact, then drives the
        /// request's own EFAResponseHandler as a server answer would.
        /// </summary>
        internal static void Feed(HttpRequest request, string xml)
        {
            HttpRequest.ParseXmlResponse(Encoding.UTF8.GetBytes(xml), request.EFAResponseHandler);
        }

        [Fact]
        public void StopSearchHandsEachPointToTheListener()
        {
            var listener = new RecordingListener();
            var request = new StopFinderRequest("Haupt", listener);
            // Two <p> entries, a stop and an address, each with a place name <pc> and coordinates
            // <c> given as x,y.
            Feed(request, "<efa><now>2024-01-05T09:00:00</now><sf>"
                + "<p><n>Hauptbahnhof</n><ty>stop</ty><qal>1000</qal><ms>4</ms>"
                + "<r><id>1000001</id><stateless>1000001</stateless><omc>9000000</omc><pid>1</pid>"
                + "<pc>Musterstadt</pc><c>8.68182,50.11996</c></r></p>"
                + "<p><n>Hauptstraße 3</n><ty>address</ty><qal>700</qal>"
                + "<r><id>2</id><pc>Musterstadt</pc><c>8.69,50.12</c></r></p>"
                + "</sf></efa>");

            Assert.Equal(2, request.PossibleMatches.Count);
            Odv stop = Assert.IsType<Odv>(listener.Content[0]);
            Assert.Equal("Hauptbahnhof", stop.Name);
            Assert.Equal("Musterstadt", stop.PlaceName);
            Assert.Equal("1000001", stop.StatelessID);
            // The first number of <c> becomes CoordX and the second CoordY, compared to five
            // decimal places.
            Assert.Equal(8.68182, stop.CoordX, 5);
            Assert.Equal(50.11996, stop.CoordY, 5);
        }

        [Fact]
        public void DeparturesCarryLineTimesAndCancellation()
        {
            var listener = new RecordingListener();
            var request = new DepartureRequest(new Odv(), listener);
            // <rts>TRIP_CANCELLED</rts> marks the departure cancelled while <realtime>1</realtime>
            // keeps it realtime monitored; <st> holds the planned date and time (da, t) and the
            // realtime ones (rda, rt).
            Feed(request, "<efa><now>2024-01-05T09:00:00</now>"
                + "<dm><p><n>Hauptbahnhof</n><ty>stop</ty><r><id>1000001</id><pc>Musterstadt</pc><c>8.68182,50.11996</c></r></p></dm>"
                + "<dps><dp><n>Hauptbahnhof</n><u>departure</u><realtime>1</realtime><rts>TRIP_CANCELLED</rts>"
                + "<r><id>1000001</id><pl>2</pl><c>8.68182,50.11996</c></r>"
                + "<st><da>20240105</da><t>0907</t><rda>20240105</rda><rt>0909</rt></st>"
                + "<m><n>Tram 1</n><nu>1</nu><ty>4</ty><co>4</co><des>Nordpark</des>"
                + "<dv><li>01001</li><su>_</su><pr>j24</pr><dct>H</dct><ne>mst</ne><stateless>mst:01001:_:H:j24</stateless></dv>"
                + "<tc>4711</tc><op><n>Musterbahn</n><co>MB</co></op></m></dp></dps></efa>");

            // The <dm> point sets DeparturePoint but is not passed to the listener, so the
            // departure is its only content, and the same object sits in DepartureList.
            Departure departure = Assert.IsType<Departure>(Assert.Single(listener.Content));
            Assert.Same(departure, request.DepartureList.Single());
            Assert.Equal("Hauptbahnhof", request.DeparturePoint.Name);
            Assert.Equal("1", departure.Line.Number);
            Assert.Equal("Nordpark", departure.TowardsText);
            Assert.True(departure.IsRealtimeMonitored);
            Assert.True(departure.IsCanceled);
            // 09:09 is two minutes after the planned 09:07.
            Assert.Equal(2 * 60000, departure.RealtimeDepartureTime - departure.PlannedDepartureTime);
        }

        [Fact]
        public void TripsCarryLegsTicketsAndSession()
        {
            var listener = new RecordingListener();
            var request = new TripRequest(new Odv(), new Odv(), listener);
            // The sessionID pair under <pas> becomes the handler's SessionId; the trip has one leg
            // <l> whose two points carry their usage, one ticket <tc> and two zones <z>.
            Feed(request, "<efa><now>2024-01-05T09:00:00</now>"
                + "<pas><pa><n>sessionID</n><v>S1</v></pa><pa><n>requestID</n><v>1</v></pa></pas>"
                + "<ts><tp><d>00:27</d><ic>0</ic><ls><l><ps>"
                + "<p><n>Hauptbahnhof</n><pc>Musterstadt</pc><ty>stop</ty><u>departure</u>"
                + "<r><id>1000001</id><pl>2</pl><c>8.68182,50.11996</c></r>"
                + "<st><da>20240105</da><t>0907</t><rda>20240105</rda><rt>0909</rt></st></p>"
                + "<p><n>Nordpark</n><pc>Musterstadt</pc><ty>stop</ty><u>arrival</u>"
                + "<r><id>1000002</id><c>8.70,50.14</c></r>"
                + "<st><da>20240105</da><t>0934</t><rda>20240105</rda><rt>0936</rt></st></p></ps>"
                + "<m><n>Tram 1</n><nu>1</nu><ty>4</ty><co>4</co><des>Nordpark</des><tc>4711</tc></m>"
                + "<pt>8.68182,50.11996 8.70,50.14</pt><realtime>1</realtime></l></ls>"
                + "<tcs><tc><n>Einzelfahrt</n><fa>2.90</fa><fc>1.50</fc><net>mst</net><pe>ADULT</pe>"
                + "<ua>1</ua><un>Zone</un><ida>T1</ida><idc>T1C</idc><cat>single</cat><fromPR>0</fromPR><toPR>0</toPR></tc></tcs>"
                + "<zs><z>100</z><z>101</z></zs></tp></ts></efa>");

            // Only the whole trip reaches the listener, not its legs or tickets.
            Trip trip = Assert.IsType<Trip>(Assert.Single(listener.Content));
            Assert.Equal("S1", request.EFAResponseHandler.SessionId);
            PartialTrip leg = Assert.Single(trip.PartialTrips);
            Assert.Equal("Hauptbahnhof", leg.Origin.Name);
            Assert.Equal("Nordpark", leg.Destination.Name);
            Assert.Equal("1", leg.Line.Number);
            // Planned 09:07 against realtime 09:09 at the origin gives 120000 ms.
            Assert.Equal(2 * 60000, leg.Origin.RealTime - leg.Origin.PlannedTime);
            // One <tc> holds the adult (fa) and the child (fc) fare.
            Assert.Equal(new[] { 2.90f, 1.50f }, trip.Tickets.Select(t => t.Fare).ToArray());
            // Zones keep document order.
            Assert.Equal(new[] { "100", "101" }, trip.TariffZones.ToArray());
        }
    }
}
