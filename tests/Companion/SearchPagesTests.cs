using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Com.Evletro.Common.Droid.Util;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Companion.Efa.Views.Disruption;
using Com.Evletro.Companion.ViewModels.Disruption;
using Xamarin.Forms;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Companion
{
    /// <summary>
    /// The search pages as a user goes through them on the started app: a stop or a connection
    /// chosen in the stop finder opens the result page, which shows what the planner stand-in
    /// answers. Empty commands give the app time to get its answers.
    /// </summary>
    public class SearchPagesTests
    {
        [Fact]
        public void ChosenStopOpensItsDepartures()
        {
            string screen = RunHost("tap 2", "type 1 Hauptbahnhof", "", "", "tap 4", "", "", "quit");

            string results = screen.Substring(screen.LastIndexOf("[DepartureResultPage]"));
            Assert.Contains("-- Hauptbahnhof, Elbstadt --", results);
            Assert.Contains("| RB 30 | - Elbtal Bahn | Departure_DirectionLabel_Departure Flughafen |", results);
            Assert.DoesNotContain("[crash]", screen);
        }

        [Fact]
        public void ChosenOriginAndDestinationOpenTheirTrips()
        {
            string screen = RunHost("menu", "tap Sidebar_Trips", "tap 3", "type 1 Südpark", "", "", "tap 4",
                "tap 6", "type 1 Flughafen", "", "", "tap 4", "", "", "quit");

            string results = screen.Substring(screen.LastIndexOf("[TripResultPage]"));
            Assert.Contains("Südpark, Elbstadt", results);
            Assert.Contains("| 1 | RB 30 |", results);
            Assert.DoesNotContain("[crash]", screen);
        }

        /// <summary>
        /// The current position asked for in the stop finder while the device has no fix: after
        /// the request's 30 s the wait ends with the position error.
        /// </summary>
        [Fact]
        public void CurrentPositionWithoutAFixEndsWithAnError()
        {
            string screen = RunHost(new[] { "tap 2", "", "tap 2" }.Concat(Enumerable.Repeat("", 80)).Append("quit").ToArray());

            string last = screen.Substring(screen.LastIndexOf("\n== "));
            Assert.Contains("Error_CurrentPosition\n", last);
            Assert.DoesNotContain("PleaseWait_CurrentPosition", last);
        }

        [Fact]
        public void DisruptionPageListsTheNoticesWhenFirstShown()
        {
            string screen = RunHost("menu", "tap Sidebar_Disruption", "", "", "quit");

            string page = screen.Substring(screen.LastIndexOf("[DisruptionPage]"));
            Assert.Contains("| RB 30", page);
            Assert.Contains("| 62", page);
        }

        [Fact]
        public void ProviderFilterKeepsTheChosenProvidersNoteOfALine()
        {
            Forms.Init(global::Android.App.Application.Context, null);
            DependencyService.Register<IImageHelperUtils, AndroidImageHelperUtils>();
            var notes = new List<Note> { new Note { Provider = "EVB" }, new Note { Provider = "DB" } };
            var lines = new ObservableCollection<DisruptionLineViewModel> { new DisruptionLineViewModel(new Line(), notes, null, null) };

            new DisruptionProviderFilter(null) { SelectedElement = "EVB" }.Filter(lines);

            Assert.Equal("EVB", Assert.Single(Assert.Single(lines).Notes).Provider);
        }
    }
}
