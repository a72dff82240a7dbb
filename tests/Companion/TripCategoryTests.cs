/*
 * Exercises trip searches against the PlannerServer fixture at two levels: a single
 * TripCategoryController from the AppConfig factory, whose answers arrive through its success and
 * error events, and TELVILIATripPageController, whose search reports through its listener and
 * whose cancel handler arrives through MessagingCenter. Two tests add a "Multimodal" EfaConfig
 * only around the controller's setup and remove it right after, so the shared AppConfig is as
 * before for later tests. The last test checks how FileProfileManager stores the trip history; it
 * depends on GlobalDataManager.CurrentOdv, which it clears and then restores.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile.File;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using ElbeZa.PageController;
using Tests.Servers;
using Xamarin.Forms;
using Xunit;

namespace Tests.Companion
{
    /// <summary>
    /// The trip page's search: each trip category of the factory asks the journey planner (the
    /// server stand-in) and reports the trips of each request with its key.
    /// </summary>
    [Collection("Planner server")]
    public class TripCategoryTests : IClassFixture<PlannerServer>
    {
        static Odv Stop(string id) => new Odv { StatelessID = id, Type = Odv.TYPE_ODV_STOP };

        /// <summary>
        /// Milliseconds since 1 January of year 1 for tomorrow at the given time, e.g. Tomorrow(8,
        /// 0) is midnight of tomorrow plus 8 h, converted with TicksPerMillisecond.
        /// </summary>
        static long Tomorrow(int hour, int minute) => DateTime.Today.AddDays(1).AddHours(hour).AddMinutes(minute).Ticks / TimeSpan.TicksPerMillisecond;

        /// <summary>Runs the request and waits for the category's next result.</summary>
        static TripCategoryController.TripResult Next(TripCategoryController category, Action request)
        {
            var result = new TaskCompletionSource<TripCategoryController.TripResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Both handlers are attached before the request runs, so an answer raised during the
            // call itself is not missed; an error turns into an exception carrying the HTTP status
            // code.
            EventHandler<TripCategoryController.TripResult> success = (s, r) => result.TrySetResult(r);
            EventHandler<TripHelper.TripError> error = (s, e) => result.TrySetException(new Exception("trip error " + e.EvletroHttpStatusCode));
            category.OnTripRequestSuccess += success;
            category.OnTripRequestError += error;
            request();
            Assert.True(result.Task.Wait(30000), "no answer");
            category.OnTripRequestSuccess -= success;
            category.OnTripRequestError -= error;
            // Result rethrows an error as an AggregateException, which fails the test with the
            // status code in its message.
            return result.Task.Result;
        }

        [Fact]
        public void PublicTransportCategoryFindsTripsAndPagesToLaterOnes()
        {
            // The factory must list exactly one category, and it must be the public transport one.
            TripCategoryController category = Assert.Single(AppConfig.Instance.TripCategoryControllerFactory.GetTripCategoryControllerList());
            Assert.Equal("PublicTransport", category.Key);

            var first = Next(category, () => category.RequestTrips(Stop("1000006"), Stop("1000011"), null, Tomorrow(8, 0), false, null));

            Assert.NotEmpty(first.Trips);
            Assert.All(first.Trips, t => Assert.Equal("PublicTransport", t.TripCategoryKey));
            Assert.All(first.Trips, t => Assert.Equal(new[] { "1", "RB 30" }, t.PartialTrips.Select(l => l.Line.Number)));

            var later = Next(category, () => category.RequestLaterTrips(2, null, category.Key));

            Assert.NotEmpty(later.Trips);
            // Later trips must all depart after the latest departure of the first page, e.g. a
            // first page whose last trip leaves at 08:40 allows only trips leaving after 08:40.
            long lastShown = first.Trips.Max(t => t.PartialTrips[0].Origin.PlannedTime);
            Assert.All(later.Trips, t => Assert.True(t.PartialTrips[0].Origin.PlannedTime > lastShown));
        }

        [Fact]
        public void CancellingASearchOfTwoCategoriesGoesBackOnePage()
        {
            // A navigation stack of three pages: the root and two pushed pages.
            var stack = new NavigationPage(new ContentPage());
            stack.PushAsync(new ContentPage(), false).Wait();
            stack.PushAsync(new ContentPage(), false).Wait();
            NavigationManager.Instance.MasterDetailPage = new MasterDetailPage { Master = new ContentPage { Title = "menu" }, Detail = stack };
            // The Multimodal config exists only while the controller is built; removing it
            // straight after leaves the shared AppConfig as other tests expect it.
            AppConfig.Instance.EfaConfigs["Multimodal"] = new AppConfig.EfaConfig { IsMultimodal = true };
            var trips = new TELVILIATripPageController();
            AppConfig.Instance.EfaConfigs.Remove("Multimodal");
            ProgressViewCancelledHandler cancel = null;
            // The progress view's cancel handler comes as a SetProgressViewOnCancel message during
            // RequestTrips and is captured so the test can cancel by itself.
            MessagingCenter.Subscribe<object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel", (s, onCancel) => cancel = onCancel);

            trips.RequestTrips();
            MessagingCenter.Unsubscribe<object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel");
            // If no such message arrived, cancel is still null and this call throws a
            // NullReferenceException.
            cancel(null);

            // Cancelling leaves two pages, one fewer than the three set up above.
            Assert.Equal(2, stack.Navigation.NavigationStack.Count);
            // Clears the shared navigation root so later tests do not find this page stack.
            NavigationManager.Instance.MasterDetailPage = null;
        }

        class Listener : PageControllerListener
        {
            public readonly TaskCompletionSource<bool> Finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public void OnCommandTriggered(PageController source, EvletroCommand cmd)
            {
                if (cmd.CommandAction == EvletroCommandAction.TRIP_CALCULATION_FINISHED) Finished.TrySetResult(true);
            }
        }

        [Fact]
        public void SearchWithAMultimodalCategoryReportsItsPublicTransportAnswer()
        {
            var listener = new Listener();
            var trips = new TELVILIATripPageController { ControllerListener = listener };
            AppConfig.Instance.EfaConfigs["Multimodal"] = new AppConfig.EfaConfig { IsMultimodal = true };
            trips.CurrentVias = null;
            AppConfig.Instance.EfaConfigs.Remove("Multimodal");
            trips.CurrentOrigin = new Odv { StatelessID = "1000006", Id = "1000006", Type = Odv.TYPE_ODV_STOP };
            trips.CurrentDestination = new Odv { StatelessID = "1000011", Id = "1000011", Type = Odv.TYPE_ODV_STOP };

            trips.RequestTrips();

            // Waits up to 30 s for the listener to see TRIP_CALCULATION_FINISHED.
            Assert.True(listener.Finished.Task.Wait(30000), "the search did not finish");
        }

        /// <summary>A trip from the current position goes into the history without its coordinates, and one with no origin before a fix is left out.</summary>
        [Fact]
        public void TripFromTheCurrentPositionIsKeptWithoutItsCoordinates()
        {
            // A current-position origin that carries coordinates.
            var here = new Odv { Type = Odv.TYPE_ODV_CURRENT_POSITION, Name = "CurrentPosition", CoordX = 1529362.82, CoordY = 13407418.55 };

            var profile = new FileProfileManager(true);
            profile.UpdateLastTrip(here, Stop("1000011"));

            Odv kept = profile.GetLastTrips()[0].Origin;
            // The history keeps that origin with both coordinates set to -1.
            Assert.Equal((-1d, -1d), (kept.CoordX, kept.CoordY));

            // Before any location fix, a trip without an origin is not saved.
            int saved = profile.GetLastTrips().Count;
            // The current fix is cleared so the profile manager has no position to use, and
            // restored in finally for the tests that follow.
            Odv fix = GlobalDataManager.Instance.CurrentOdv;
            GlobalDataManager.Instance.CurrentOdv = null;
            try
            {
                // Both UpdateLastTrip overloads get a null origin, and neither may add an entry.
                profile.UpdateLastTrip(null, Stop("1000006"));
                profile.UpdateLastTrip(null, Stop("1000006"), null);
            }
            finally
            {
                GlobalDataManager.Instance.CurrentOdv = fix;
            }
            // The history has the same number of trips as before the two calls.
            Assert.Equal(saved, profile.GetLastTrips().Count);
        }
    }
}
