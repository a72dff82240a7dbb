using System;
using System.Collections.Generic;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Droid;
using Com.Evletro.Companion.Droid.Widget;
using Xunit;
using static Tests.Common.JourneyPlannerParserTests;
using static Tests.Start.StartTests;

namespace Tests.Android
{
    /// <summary>
    /// The home-screen widgets, as the launcher's widget host drives them: placed through their
    /// configure activity, filled by their provider.
    /// </summary>
    public class WidgetTests
    {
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
            departure.PlannedDepartureTime = new DateTime(2024, 5, 1, 8, 5, 0).Ticks / 10000;
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(WidgetDepartureListProvider.DepartureWidgetDeparturesListKey, new List<Departure> { departure });
            var intent = new Intent(Application.Context, typeof(WidgetDepartureListService)).PutExtra(AppWidgetManager.ExtraAppwidgetId, 3);

            var list = new WidgetDepartureListService().OnGetViewFactory(intent);
            list.OnDataSetChanged();
            var row = list.GetViewAt(0);

            Assert.Equal(1, list.Count);
            Assert.Equal("S1", row.Get(Resource.Id.departure_list_item_departure_line_text, "setText"));
            Assert.Equal("Hauptbahnhof", row.Get(Resource.Id.departure_list_item_direction_text, "setText"));
            Assert.Equal("08:05", row.Get(Resource.Id.departure_list_item_departure_time, "setText"));
        }

        [Fact]
        public void DepartureWidgetShowsTheDeparturesOfTheStopPickedWhenPlaced()
        {
            string screen = RunHost("widget departures", "", "type 1 Klinikum", "", "tap 4", "", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("[StopFinderPage]", screen);
            Assert.Contains("widget 1 (DepartureWidget)", screen);
            Assert.Matches(@"row: \d\d:\d\d \| 62 \| Messe", screen.Substring(screen.LastIndexOf("[home screen]")));
        }

        [Fact]
        public void DepartureWidgetPlacedOnTheCurrentPositionDoesNotEndTheApp()
        {
            string screen = RunHost("location 51.05 13.738", "", "widget departures", "", "tap CurrentPosition", "", "", "", "quit");

            Assert.DoesNotContain("Unhandled exception", screen);
            Assert.Contains("widget 1 (DepartureWidget)", screen.Substring(screen.LastIndexOf("[home screen]")));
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
    }
}
