/*
 * Runs the app's own stop-search, departure and trip request classes against a local HTTP server
 * and checks what they parse. PlannerServer is an xUnit class fixture: it starts the server, gives
 * the Android context a temporary data folder, initialises Forms, registers the settings and
 * network services, sets up the profile manager and points the Efa1 config's base URL at the
 * server. On dispose it stops the server and deletes the folder. Each test makes a request with
 * its own Listener and starts it through Run, which blocks until a response or an abort, then
 * reads the request's parsed results. Times go to the requests as milliseconds from DateTime
 * ticks, and Clock turns them back into hours and minutes for the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Com.Evletro.Common.Droid.Http;
using Com.Evletro.Common.Droid.Profile;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Departure;
using Com.Evletro.Common.Efa.Http.Point;
using Com.Evletro.Common.Efa.Http.Trip;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Profile.File;
using Com.Evletro.Common.Util;
using Evletro.Stubs.Servers;
using Xamarin.Forms;
using Xunit;
using ContextImpl = Android.App.ContextImpl;

namespace Tests.Servers
{
    /// <summary>
    /// The server stand-in on a free loopback port, with the app's journey-planner profile pointed
    /// at it; Forms runs on the Android stand-in with the app's Android settings and network
    /// services.
    /// </summary>
    public sealed class PlannerServer : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder for each fixture, removed with all its contents in Dispose.
        /// </summary>
        readonly string _data = Directory.CreateTempSubdirectory("evletro-servers-").FullName;

        /// <summary>
        /// Started as soon as the fixture is built, so its BaseUrl is ready when the constructor
        /// body reads it.
        /// </summary>
        public StandInServer Server { get; } = new StandInServer { Log = null }.Start();

        public PlannerServer()
        {
            // Set before any other step, so everything the constructor sets up afterwards already
            // sees this folder as the data root.
            ContextImpl.Instance.DataRoot = _data;
            Forms.Init(global::Android.App.Application.Context, null);
            DependencyService.Register<ISettingsContainer, AndroidSettingsContainer>();
            DependencyService.Register<INetworkInformation, AndroidNetworkInformation>();
            ProfileManager.Init(new FileProfileManager(false));
            // AppConfig is set up only once per process. A later fixture keeps the existing
            // instance and changes only its Efa1 entry below.
            if (AppConfig.Instance == null)
            {
                AppConfig.Init(new Tests.Common.JourneyPlannerParserTests.TestConfig());
            }
            // Overwrites the Efa1 entry every time, so requests go to the server's efa/ path even
            // when the config came from an earlier fixture.
            AppConfig.Instance.EfaConfigs["Efa1"] = new AppConfig.EfaConfig { BaseUrl = Server.BaseUrl + "efa/" };
        }

        /// <summary>
        /// The server is stopped first, then the data folder is deleted with everything in it.
        /// </summary>
        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(_data, true);
        }
    }

    /// <summary>
    /// Stop search, departures and trips through the app's request classes against the stand-in.
    /// </summary>
    [Collection("Planner server")]
    public class JourneyPlannerServerTests : IClassFixture<PlannerServer>
    {
        /// <summary>
        /// Records what one request reports. Done is completed by whichever comes first, a response
        /// or an abort, and Content collects each content update.
        /// </summary>
        class Listener : IHttpListener
        {
            /// <summary>
            /// RunContinuationsAsynchronously stops waiting code from running inline on the thread
            /// that calls the listener.
            /// </summary>
            public readonly TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public readonly List<object> Content = new List<object>();
            public void OnAborted(HttpRequest request) => Done.TrySetResult(false);
            /// <summary>
            /// Locked because the request can call this from a thread other than the test's.
            /// </summary>
            public void OnContentUpdate(HttpRequest request, object content) { lock (Content) Content.Add(content); }
            /// <summary>
            /// TrySetResult keeps the first outcome, so a response after an abort, or the other way
            /// round, does not throw.
            /// </summary>
            public void OnResponseReceived(HttpRequest request) => Done.TrySetResult(true);
        }

        /// <summary>Starts the request and waits for its answer; true when it was received.</summary>
        static bool Run(Action start, Listener listener)
        {
            start();
            // Waits up to 30 seconds. On a timeout the test fails with "no answer" instead of
            // hanging.
            Assert.True(listener.Done.Task.Wait(30000), "no answer");
            return listener.Done.Task.Result;
        }

        /// <summary>
        /// The ticks for tomorrow at the given hour and minute, divided into milliseconds. Using
        /// tomorrow keeps the time ahead of the clock whenever the test runs.
        /// </summary>
        static long Tomorrow(int hour, int minute) => DateTime.Today.AddDays(1).AddHours(hour).AddMinutes(minute).Ticks / TimeSpan.TicksPerMillisecond;

        static Odv Stop(string id) => new Odv { StatelessID = id, Type = Odv.TYPE_ODV_STOP };

        /// <summary>
        /// The reverse of Tomorrow's scale: milliseconds are multiplied back into ticks, so
        /// Tomorrow(8, 0) comes back as "08:00".
        /// </summary>
        static string Clock(long stamp) => new DateTime(stamp * TimeSpan.TicksPerMillisecond).ToString("HH:mm");

        [Fact]
        public void StopSearchFindsTheStopWithItsPlaceAndCoordinates()
        {
            var listener = new Listener();
            var request = new StopFinderRequest("Postplatz", listener);

            Assert.True(Run(request.Start, listener));

            Odv stop = Assert.Single(request.PossibleMatches);
            // The request's one match and the listener's one content item must be the very same
            // object.
            Assert.Same(stop, Assert.Single(listener.Content));
            Assert.Equal("1000003", stop.StatelessID);
            Assert.Equal("Elbstadt", stop.PlaceName);
            Assert.Equal(13.7335, stop.CoordX, 4);
            Assert.Equal(51.0508, stop.CoordY, 4);
        }

        [Fact]
        public void DeparturesLeaveTheStopInTimeOrderFromTheRequestedTime()
        {
            var listener = new Listener();
            var request = new DepartureRequest(Stop("1000001"), listener);
            request.SetDepartureTime(Tomorrow(8, 0), false);

            Assert.True(Run(request.Start, listener));

            Assert.Equal("Hauptbahnhof", request.DeparturePoint.Name);
            List<Departure> departures = request.DepartureList;
            Assert.NotEmpty(departures);
            Assert.All(departures, d => Assert.Equal("1000001", d.DeparturePoint.Id));
            // The trams pass at 08:03 both ways, the train leaves at 08:05.
            Assert.Equal("08:03", Clock(departures[0].PlannedDepartureTime));
            // The list must equal its own copy sorted by planned time, so it is already in
            // ascending order.
            Assert.Equal(departures.Select(d => d.PlannedDepartureTime).OrderBy(t => t), departures.Select(d => d.PlannedDepartureTime));
            Assert.Equal(new[] { "1", "RB 30" }, departures.Select(d => d.Line.Number).Distinct().OrderBy(n => n));
            Assert.Contains(departures, d => d.TowardsText == "Flughafen");
        }

        [Fact]
        public void TripChangesFromTheTramToTheTrainAtTheMainStation()
        {
            var listener = new Listener();
            var request = new TripRequest(Stop("1000006"), Stop("1000011"), listener);
            request.SetCalcTime(Tomorrow(8, 0), false);
            request.DoNotShowTripsBeforeCalcTime = true;

            Assert.True(Run(request.Start, listener));

            Trip trip = request.Trips.First();
            Assert.Equal(new[] { "1", "RB 30" }, trip.PartialTrips.Select(l => l.Line.Number));
            Assert.Equal(1, trip.InterchangeCount);
            Assert.Equal("Südpark", trip.PartialTrips[0].Origin.Name);
            Assert.Equal("08:00", Clock(trip.PartialTrips[0].Origin.PlannedTime));
            Assert.Equal("Hauptbahnhof", trip.PartialTrips[1].Origin.Name);
            Assert.Equal("Flughafen", trip.PartialTrips[1].Destination.Name);
            Assert.Equal("08:20", Clock(trip.PartialTrips[1].Destination.PlannedTime));
            Assert.NotNull(trip.SessionId);
            Assert.Contains(trip.Tickets, t => t.Fare > 0);
        }

        [Fact]
        public void ArrivalSearchGivesTripsArrivingBeforeTheTime()
        {
            var listener = new Listener();
            var request = new TripRequest(Stop("1000006"), Stop("1000011"), listener);
            request.SetCalcTime(Tomorrow(8, 0), true);
            request.DoNotShowTripsBeforeCalcTime = true;

            Assert.True(Run(request.Start, listener));

            Assert.NotEmpty(request.Trips);
            // Every trip's last leg arrives no later than 08:00, and the latest of these arrivals
            // is 07:50.
            Assert.All(request.Trips, t => Assert.True(t.PartialTrips.Last().Destination.PlannedTime <= Tomorrow(8, 0)));
            Assert.Equal("07:50", Clock(request.Trips.Max(t => t.PartialTrips.Last().Destination.PlannedTime)));
        }

        [Fact]
        public void UnknownOriginAndDateOutsideTheTimetableComeBackAsTheErrorsTheAppRepairs()
        {
            var listener = new Listener();
            // An ANY-type point that carries only a name and no ID.
            var unknown = new TripRequest(new Odv { Name = "Nirgendwo", Type = Odv.TYPE_ODV_ANY }, Stop("1000011"), listener);
            Assert.True(Run(unknown.Start, listener));
            Assert.True(unknown.EFAErrors.ContainsOriginInvalidError());
            Assert.False(unknown.EFAErrors.ContainsDestinationInvalidError());
            Assert.Empty(unknown.Trips);

            // A new listener is needed because the first one's Done is already complete and would
            // end the next wait at once.
            listener = new Listener();
            var late = new TripRequest(Stop("1000006"), Stop("1000011"), listener);
            // A calculation time two years from today, which the server answers with an
            // invalid-date error.
            late.SetCalcTime(DateTime.Today.AddYears(2).Ticks / TimeSpan.TicksPerMillisecond, false);
            Assert.True(Run(late.Start, listener));
            Assert.True(late.EFAErrors.ContainsInvalidDateError());
        }
    }
}
