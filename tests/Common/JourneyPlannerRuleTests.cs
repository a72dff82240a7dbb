/*
 * Checks rules of the planner parser through the same Feed helper and RecordingListener: which
 * stop-search points are kept and how they are named, how a delay is counted across midnight, that
 * arrivals without realtime keep their planned time, how leg points and transport kinds are told
 * apart in trips, and which route point is closest to a position.
 */
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Departure;
using Com.Evletro.Common.Efa.Http.Point;
using Com.Evletro.Common.Efa.Http.Trip;
using Com.Evletro.Common.Util;
using Xunit;
using static Tests.Common.JourneyPlannerParserTests;

namespace Tests.Common
{
    /// <summary>
    /// Rules the stop search and the departure monitor rest on.
    /// </summary>
    public class JourneyPlannerRuleTests
    {
        /// <summary>
        /// Same one-time AppConfig set-up as in JourneyPlannerParserTests, as either class may run
        /// first.
        /// </summary>
        public JourneyPlannerRuleTests()
        {
            if (AppConfig.Instance == null)
            {
                AppConfig.Init(new TestConfig());
            }
        }

        [Fact]
        public void UnknownPointsTakeThePlaceNameAndNamelessPointsAreDropped()
        {
            var request = new StopFinderRequest("x", new RecordingListener());
            // The first point is named UNKNOWN_POINT and takes its <pc> as name; the second has no
            // <n> and is dropped, leaving one match.
            Feed(request, "<efa><sf>"
                + "<p><n>UNKNOWN_POINT</n><ty>loc</ty><r><id>7</id><pc>Musterstadt</pc></r></p>"
                + "<p><ty>any</ty><r><id>8</id></r></p>"
                + "</sf></efa>");

            Odv place = Assert.Single(request.PossibleMatches);
            Assert.Equal("Musterstadt", place.Name);
        }

        [Fact]
        public void APointWithoutANameIsShownByItsPlace()
        {
            // No Name is set, so both names fall back to PlaceName, with the platform added after
            // a space.
            var point = new Odv { Type = "stop", PlaceName = "Musterstadt", PlatformString = "3" };

            Assert.Equal("Musterstadt", point.FullName);
            Assert.Equal("Musterstadt 3", point.FullNameWithPlatform);
        }

        [Fact]
        public void DelayOverMidnightCountsFromThePlannedDay()
        {
            var request = new DepartureRequest(new Odv(), new RecordingListener());
            // Planned 23:58 on one day, realtime 00:03 on the next: counting from each date gives
            // 5 minutes, where the clock times alone would give minus 1435.
            Feed(request, "<efa><dps><dp><n>Nordpark</n><u>departure</u><realtime>1</realtime>"
                + "<r><id>1</id></r><st><da>20240105</da><t>2358</t><rda>20240106</rda><rt>0003</rt></st>"
                + "<m><n>Bus 7</n><nu>7</nu><ty>5</ty></m></dp></dps></efa>");

            Departure departure = request.DepartureList.Single();
            Assert.Equal(5 * 60000, departure.RealtimeDepartureTime - departure.PlannedDepartureTime);
        }

        [Fact]
        public void ArrivalsWithoutRealtimeKeepThePlannedTime()
        {
            var request = new DepartureRequest(new Odv(), new RecordingListener());
            // No <rda> or <rt> is given and realtime is 0, so the realtime time copies the planned
            // one; <from> fills FromText for an arrival.
            Feed(request, "<efa><dps><dp><n>Nordpark</n><u>arrival</u><realtime>0</realtime>"
                + "<r><id>1</id></r><st><da>20240105</da><t>1200</t></st>"
                + "<m><n>Bus 7</n><nu>7</nu><ty>5</ty></m><from>Südpark</from></dp></dps></efa>");

            Departure arrival = request.DepartureList.Single();
            Assert.True(arrival.IsArrival);
            Assert.False(arrival.IsRealtimeMonitored);
            Assert.Equal("Südpark", arrival.FromText);
            Assert.Equal(arrival.PlannedDepartureTime, arrival.RealtimeDepartureTime);
        }
            [Fact]
        public void LegPointsWithoutUsageAreOriginThenDestinationAndWalksAreIndividual()
        {
            var request = new TripRequest(new Odv(), new Odv(), new RecordingListener());
            // The first leg's points have no <u>, so they are taken in order as origin then
            // destination; its mode type 100 makes it individual transport, type 4 public.
            Feed(request, "<efa><ts><tp><ls>"
                + "<l><ps><p><n>Start</n><r><id>1</id></r><st><da>20240105</da><t>0900</t></st></p>"
                + "<p><n>Hauptbahnhof</n><r><id>2</id></r><st><da>20240105</da><t>0905</t></st></p></ps>"
                + "<m><n>Fußweg</n><ty>100</ty><co>100</co></m></l>"
                + "<l><ps><p><n>Hauptbahnhof</n><u>departure</u><r><id>2</id></r><st><da>20240105</da><t>0907</t></st></p>"
                + "<p><n>Nordpark</n><u>arrival</u><r><id>3</id></r><st><da>20240105</da><t>0920</t></st></p></ps>"
                + "<m><n>Tram 1</n><nu>1</nu><ty>4</ty><co>4</co></m></l>"
                + "</ls></tp></ts></efa>");

            var legs = Assert.Single(request.Trips).PartialTrips;
            Assert.Equal(new[] { "Start", "Hauptbahnhof" }, new[] { legs[0].Origin.Name, legs[0].Destination.Name });
            Assert.True(legs[0].IsIndividualTransport);
            Assert.True(legs[1].IsPublicTransport);
            Assert.Equal("Nordpark", legs[1].Destination.Name);
        }

        [Fact]
        public void ClosestRoutePointIsFoundOnDecimalDegrees()
        {
            var route = new Route();
            route.AddPoint(new RoutePoint(13.7335, 51.0508));
            route.AddPoint(new RoutePoint(13.7378, 51.0500));
            route.AddPoint(new RoutePoint(13.7420, 51.0490));

            // Points are given as x then y; the query is 0.0001 from the third point on each axis,
            // while the others lie 0.0041 and 0.0084 away in x alone.
            Assert.Same(route.Points[2], route.GetClosestPointTo(13.7419, 51.0491));
        }
    }
}
