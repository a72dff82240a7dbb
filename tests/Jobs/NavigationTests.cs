using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Util.Helpers;
using Tests.Servers;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Guidance on the started app: from where the device stands to a stop picked by name, the
    /// navigation plans a trip and, once started, shows its legs and the time left; its
    /// instruction follows the device's position from the walk to the boarding stop on to the
    /// arrival, and a walk-only guidance ends when the device reaches its destination. It runs at
    /// 08:17:30, when the walk to Hauptbahnhof ends well before that stop's next tram (08:23) and
    /// the one before has left even with its delay.
    /// </summary>
    [Collection("Planner server")]
    public class NavigationTests : IClassFixture<PlannerServer>
    {
        [Fact]
        public void GuidesFromTheDevicesPlaceToAPickedStop()
        {
            string screen = RunHostAt("08:17:30", "location 51.0406 13.7321", "menu", "tap Sidebar_Navigation", "", "tap Destination_Input_Hint",
                "type 1 Albert", "", "tap Albertplatz", "", "tap Navigation_GuideMe", "", "", "tap Navigation_StartNavigationNow", "",
                "location 51.0405 13.7320", "", "", "tap Navigation_Details", "", "location 51.0630 13.7475", "", "tap Navigation_CancelNavigation",
                "location 51.0500 13.7378", "menu", "tap Sidebar_Navigation", "", "tap Destination_Input_Hint", "type 1 Postpl", "",
                "tap Postplatz", "", "tap Navigation_GuideMe", "", "", "tap Navigation_StartNavigationNow", "location 51.0508 13.7335", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            int atStop = screen.IndexOf("> location 51.0405"), details = screen.IndexOf("> tap Navigation_Details");
            int arrived = screen.IndexOf("> location 51.0630"), walk = screen.IndexOf("> location 51.0500");
            string guidance = screen.Substring(details, arrived - details);
            Assert.Contains("Nähe Hauptbahnhof", screen);
            Assert.Contains("TripAction_WALK_ARRIVE Hauptbahnhof", screen.Substring(0, atStop));
            Assert.Contains("Navigation_EnterVehicle", screen.Substring(atStop, details - atStop));
            Assert.Contains("Albertplatz, Elbstadt", guidance);
            Assert.Matches("\\d+ min", guidance);
            Assert.DoesNotContain("Navigation_StartNavigationNow", guidance);
            Assert.DoesNotContain("Navigation_ReachedDestination", screen.Substring(0, arrived));
            Assert.Contains("Navigation_ReachedDestinationText", screen.Substring(arrived, walk - arrived));
            int atPostplatz = screen.IndexOf("> location 51.0508");
            Assert.Contains("TripAction_WALK_ARRIVE Postplatz", screen.Substring(walk, atPostplatz - walk));
            Assert.DoesNotContain("Navigation_ReachedDestination", screen.Substring(walk, atPostplatz - walk));
            Assert.Contains("Navigation_ReachedDestination", screen.Substring(atPostplatz));
        }

        /// <summary>The clock announces a boarding half a minute ahead as coming soon.</summary>
        [Fact]
        public void BoardingHalfAMinuteAheadIsSuggestedAsSoon()
        {
            var board = new TripEvent(TripEvent.Action.ENTER_VEHICLE, null) { Time = DateTimeHelper.Now() + 30000 };
            var leave = new TripEvent(TripEvent.Action.EXIT_VEHICLE, null) { Time = DateTimeHelper.Now() + 600000 };
            var observer = new TimeObserver(null, null, new List<TripEvent> { board, leave });
            var suggested = new TaskCompletionSource<UpdateOnCurrentTripEventArgs>();
            observer.OnNavigationEvent = args => { if (args is UpdateOnCurrentTripEventArgs e) suggested.TrySetResult(e); };
            observer.SetCurrentTripEventIndex(0, -1);

            observer.Start();
            try
            {
                Assert.True(suggested.Task.Wait(5000), "no suggestion");
                Assert.Equal(UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Soon, suggested.Task.Result.Type);
            }
            finally
            {
                observer.Stop(true, true);
            }
        }
    }
}
