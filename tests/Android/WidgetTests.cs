/*
 * Drives the home-screen widgets in two ways: directly, by building the departure list's view
 * factory or calling a provider's OnUpdate and reading what lands in GlobalDataManager, and end to
 * end, through RunHost scripts whose screen text is then cut up and matched. The widget id ties
 * the pieces together: it suffixes the stored departure key, the profile setting holding a
 * widget's stop and the intent extra the list service reads. HomeBefore and the LastIndexOf("[home
 * screen]") cuts choose which rendering of the home screen each assertion looks at. AppConfig has
 * to be initialised before any of it runs, which the constructor sees to.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Droid;
using Com.Evletro.Companion.Droid.Widget;
using Xunit;
using static Tests.Common.JourneyPlannerParserTests;
using Tests.Servers;
using static Tests.Start.StartTests;

namespace Tests.Android
{
    /// <summary>
    /// The home-screen widgets, as the launcher's widget host drives them: placed through their
    /// configure activity, filled by their provider.
    /// </summary>
    [Collection("Planner server")]
    public class WidgetTests : IClassFixture<PlannerServer>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the null check initialises AppConfig once
        /// and leaves a config already set in the process untouched.
        /// </summary>
        public WidgetTests()
        {
            if (AppConfig.Instance == null)
            {
                AppConfig.Init(new TestConfig());
            }
        }

        [Fact]
        public void DepartureListShowsEachDepartureWithItsLineTimeAndDirection()
        {
            var departure = new Departure { Line = new Line { Number = "S1", MotCode = 1 }, TowardsText = "Hauptbahnhof", DeparturePoint = new Odv() };
            // PlannedDepartureTime is in milliseconds: Ticks / 10000 turns 100-ns ticks into
            // milliseconds since 1 January of year 1, and the row is expected to render this value
            // as 08:05.
            departure.PlannedDepartureTime = new DateTime(2024, 5, 1, 8, 5, 0).Ticks / 10000;
            // The key suffix 3 must equal the widget id put into the intent below, because the
            // factory is expected to read the list stored under that combined key.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(WidgetDepartureListProvider.DepartureWidgetDeparturesListKey + 3, new List<Departure> { departure });
            var intent = new Intent(Application.Context, typeof(WidgetDepartureListService)).PutExtra(AppWidgetManager.ExtraAppwidgetId, 3);

            var list = new WidgetDepartureListService().OnGetViewFactory(intent);
            // OnDataSetChanged is called before Count and GetViewAt, the order in which a widget
            // host drives a RemoteViews factory.
            list.OnDataSetChanged();
            var row = list.GetViewAt(0);

            Assert.Equal(1, list.Count);
            // Each row is checked by view id and the text its setText action was given.
            Assert.Equal("S1", row.Get(Resource.Id.departure_list_item_departure_line_text, "setText"));
            Assert.Equal("Hauptbahnhof", row.Get(Resource.Id.departure_list_item_direction_text, "setText"));
            Assert.Equal("08:05", row.Get(Resource.Id.departure_list_item_departure_time, "setText"));
        }

        [Fact]
        public void DepartureWidgetShowsTheDeparturesOfTheStopPickedWhenPlaced()
        {
            // Adds a departure widget, types Klinikum into the stop finder's first field and taps
            // control 4 to pick a result; the empty commands give the app time to answer.
            string screen = RunHost("widget departures", "", "type 1 Klinikum", "", "tap 4", "", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("[StopFinderPage]", screen);
            Assert.Contains("widget 1 (DepartureWidget)", screen);
            Assert.Matches(@"row: \d\d:\d\d \| 62 \| Messe", screen.Substring(screen.LastIndexOf("[home screen]")));
        }

        [Fact]
        public void OneUpdateOfTwoDepartureWidgetsFillsEachWithItsOwnStopsDepartures()
        {
            Xamarin.Forms.Application.Current = new Xamarin.Forms.Application { Resources = { ["PrimaryColor"] = Xamarin.Forms.Color.Blue, ["ToolbarElementColor"] = Xamarin.Forms.Color.White } };
            // These settings give widgets 41 and 42 their stops; the suffixes must match the ids
            // passed to OnUpdate below and the Widget_Departures_ keys read afterwards.
            ProfileManager.Instance.AddAppSetting("ProfileManagerWidgetStopString_41", "Klinikum#Elbstadt# #1000007#stop");
            ProfileManager.Instance.AddAppSetting("ProfileManagerWidgetStopString_42", "Neustadt Bahnhof#Elbstadt# #1000010#stop");

            new WidgetCurrentPosition().OnUpdate(Application.Context, AppWidgetManager.GetInstance(Application.Context), new[] { 41, 42 });

            // Polls every 100 ms, for at most 30 s, until departures for both widget ids are
            // stored; the assertions below then show which widget got none.
            var wait = System.Diagnostics.Stopwatch.StartNew();
            while (!(GlobalDataManager.Instance.HasGlobalValue("Widget_Departures_41") && GlobalDataManager.Instance.HasGlobalValue("Widget_Departures_42")) && wait.ElapsedMilliseconds < 30000)
                System.Threading.Thread.Sleep(100);
            var klinikum = (List<Departure>)GlobalDataManager.Instance.GetGlobalValue("Widget_Departures_41");
            var neustadt = (List<Departure>)GlobalDataManager.Instance.GetGlobalValue("Widget_Departures_42");
            Assert.NotEmpty(klinikum);
            Assert.All(klinikum, d => Assert.Equal("62", d.Line.Number));
            Assert.NotEmpty(neustadt);
            Assert.All(neustadt, d => Assert.Equal("RB 30", d.Line.Number));
        }

        /// <summary>The home screen as it showed last before the command was typed.</summary>
        static string HomeBefore(string screen, string command)
        {
            // Takes the text up to the first time the command was typed; a command absent from the
            // screen makes IndexOf return -1 and Substring throw, which fails the test.
            string before = screen.Substring(0, screen.IndexOf("> " + command + "\n", StringComparison.Ordinal));
            // Then keeps only the last home screen in that text, e.g. the refreshed widget just
            // before "tap 4" moves it to the next stop.
            return before.Substring(before.LastIndexOf("[home screen]"));
        }

        [Fact]
        public void DepartureWidgetOnTheCurrentPositionShowsTheNearestStopsDepartures()
        {
            // Controls: 1 header, 2 refresh, 3 settings, 4 (and 5) the arrows shown.
            string screen = RunHost("location 51.0497 13.7385", "", "widget departures", "", "tap CurrentPosition", "", "", "",
                "location 51.0655 13.7435", "tap 2", "", "", "", "tap 4", "", "", "", "quit");

            Assert.DoesNotContain("Unhandled exception", screen);
            string altmarkt = HomeBefore(screen, "location 51.0655 13.7435");
            Assert.Contains("Altmarkt, Elbstadt", altmarkt);
            Assert.Matches(@"row: \d\d:\d\d \| (1|62) \|", altmarkt);
            // After the location change and the refresh (tap 2), it shows Neustadt Bahnhof with RB
            // 30.
            string neustadt = HomeBefore(screen, "tap 4");
            Assert.Contains("Neustadt Bahnhof, Elbstadt", neustadt);
            Assert.Matches(@"row: \d\d:\d\d \| RB 30 \|", neustadt);
            string next = screen.Substring(screen.LastIndexOf("[home screen]"));
            Assert.Contains("Albertplatz, Elbstadt", next);
            Assert.Matches(@"row: \d\d:\d\d \| 1 \|", next);
            Assert.DoesNotContain("RB 30", next);
        }

        [Fact]
        public void DepartureWidgetOnTheCurrentPositionShowsAStopOfTheNewListAfterAMove()
        {
            // At Altmarkt the arrows lead to the third stop (Rathaus Ost); at Neustadt Bahnhof fewer stops are near.
            string screen = RunHost("location 51.0497 13.7385", "", "widget departures", "", "tap CurrentPosition", "", "", "",
                "tap 4", "", "", "tap 5", "", "", "location 51.0655 13.7435", "tap 2", "", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("Rathaus Ost, Elbstadt", HomeBefore(screen, "location 51.0655 13.7435"));
            // After the move and refresh the widget shows a stop of the new list, Neustadt
            // Bahnhof, instead of staying on Rathaus Ost.
            string moved = screen.Substring(screen.LastIndexOf("[home screen]"));
            Assert.Contains("Neustadt Bahnhof, Elbstadt", moved);
            Assert.Matches(@"row: \d\d:\d\d \| RB 30 \|", moved);
        }

        [Fact]
        public void TwoDepartureWidgetsKeepTheirOwnStopsDepartures()
        {
            // Controls: 1-3 the Klinikum widget's, 4-6 the current-position widget's (5 refresh), 7 its right arrow.
            string screen = RunHost("location 51.0655 13.7435", "", "widget departures", "", "type 1 Klinikum", "", "tap 4", "", "", "",
                "widget departures", "", "tap CurrentPosition", "", "", "", "tap 5", "", "", "", "tap 7", "", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            // Splitting at "widget 2 (" puts the Klinikum widget in the first part and the
            // current-position widget in the second.
            string[] refreshed = HomeBefore(screen, "tap 7").Split("widget 2 (");
            Assert.Matches(@"row: \d\d:\d\d \| 62 \|", refreshed[0]);
            Assert.Matches(@"Neustadt Bahnhof, Elbstadt(.|\n)*row: \d\d:\d\d \| RB 30 \|", refreshed[1]);
            string[] moved = screen.Substring(screen.LastIndexOf("[home screen]")).Split("widget 2 (");
            Assert.Matches(@"row: \d\d:\d\d \| 62 \|", moved[0]);
            Assert.Matches(@"Albertplatz, Elbstadt(.|\n)*row: \d\d:\d\d \| 1 \|", moved[1]);
            Assert.DoesNotContain("| 62 |", refreshed[1] + moved[1]);
        }

        [Fact]
        public void TripWidgetShowsTheTripsBetweenTheStopsPickedWhenPlaced()
        {
            string screen = RunHost("widget trips", "", "tap 2", "", "type 1 Klinikum", "", "tap 4", "", "tap 5", "", "type 1 Messe", "", "tap 4", "",
                "tap 7", "", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            string home = screen.Substring(screen.LastIndexOf("[home screen]"));
            Assert.Contains("widget 1 (TripWidget)", home);
            Assert.Contains("Klinikum, Elbstadt", home);
            Assert.DoesNotContain("Time_Template", home);
            Assert.Matches(@"row: \d+:\d\d \| \d+:\d\d \| 14 min \| 62", home);
        }

        [Fact]
        public void TripWidgetSwapsItsStopsAndOpensATrip()
        {
            // Controls: 1 header, 2 swap, then the trip rows.
            string screen = RunHost("widget trips", "", "tap 2", "", "type 1 Klinikum", "", "tap 4", "", "tap 5", "", "type 1 Messe", "", "tap 4", "",
                "tap 7", "", "", "tap 2", "", "", "", "tap 3", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            string swapped = HomeBefore(screen, "tap 3");
            // After the swap (tap 2) the header names Messe first and Klinikum after the
            // DestinationLabel.
            Assert.Contains("Messe, Elbstadt | DestinationLabel | Klinikum, Elbstadt", swapped);
            Assert.Matches(@"3  row: \d+:\d\d \| \d+:\d\d \| 14 min \| 62", swapped);
            string trip = screen.Substring(screen.LastIndexOf("[MapDetailPage]"));
            // Opening that row shows a trip running from Messe to Klinikum, the swapped direction.
            Assert.True(trip.IndexOf("Messe, Elbstadt") < trip.IndexOf("Klinikum, Elbstadt"), trip);
        }

        [Fact]
        public void TripWidgetOpensATripOnceAndTheNextTapOpensItsTrip()
        {
            // Controls: 1 header, 2 swap, then the trip rows.
            string screen = RunHost("widget trips", "", "tap 2", "", "type 1 Klinikum", "", "tap 4", "", "tap 5", "", "type 1 Messe", "", "tap 4", "",
                "tap 7", "", "", "", "tap 3", "", "", "back", "", "home", "", "app", "", "home", "", "tap 4", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            // Cuts out what the app showed from reopening it up to the first "> home" after that.
            string resumed = screen.Substring(screen.IndexOf("> app\n"));
            resumed = resumed.Substring(0, resumed.IndexOf("> home\n"));
            // Reopening the app returns to the trip page and not to the trip opened from the
            // widget, so that open happened only once.
            Assert.Contains("TripPage]", resumed);
            Assert.DoesNotContain("MapDetailPage]", resumed);
            // The later widget tap (tap 4) still opens its own trip.
            Assert.Contains("MapDetailPage]", screen.Substring(screen.LastIndexOf("> tap 4")));
        }
    }
}
