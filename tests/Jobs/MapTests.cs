using System.Linq;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Companion.Maps.Filter;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// The interactive map on the started app: around the device it shows the stops, parking
    /// places and sharing vehicles the servers hold; its parking filter hides the parking places,
    /// a tapped stop opens that stop's departures, a bike provider deselected in the options
    /// leaves its station off the map, and the options, closed, open again from the map's button.
    /// </summary>
    public class MapTests
    {
        [Fact]
        public void ShowsFiltersAndOpensAStopsDepartures()
        {
            // Before the day's first bus: no live vehicle passing the stop shares the tap on it.
            string screen = RunHostAt("04:30:00", "location 51.0497 13.7385", "menu", "tap Sidebar_InteractiveMap", "", "", "", "tap MapButtonView.Button.map_more", "",
                "tap switch: on", "", "", "tap MapOptions_ModeSharer_Provider", "tap ElbRad", "back", "", "tap Altmarkt (stop)", "",
                "tap OdvDetailOption_departures", "", "", "location 51.0412 13.7326", "menu", "tap Sidebar_InteractiveMap", "", "",
                "tap MapButtonView.Button.map_more", "", "tap EvletroCloseView.Image.Close", "tap MapButtonView.Button.map_more", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("[map: Parkhaus Altmarkt (parking)]", screen);
            Assert.Contains("[map: Kleinwagen EZ-C 1 (sharing)]", screen);
            Assert.Contains("row: ElbRad", screen);
            string atStation = screen.Substring(screen.LastIndexOf("> tap Sidebar_InteractiveMap"));
            Assert.Contains("[map: Hauptbahnhof (stop)]", atStation);
            Assert.DoesNotContain("ElbRad Hauptbahnhof", atStation);
            string filtered = screen.Substring(screen.IndexOf("[switch: off]"));
            Assert.DoesNotContain("(parking)", filtered.Substring(0, filtered.IndexOf("[DepartureResultPage]")));
            // The map's buttons are back after the options closed by back, the map reopened, and by their X.
            Assert.Contains("MapOptions_Title", screen.Substring(screen.LastIndexOf("> tap MapButtonView.Button.map_more")));
            // The stop's departures: the day's first buses.
            Assert.Matches("row: \\d\\d:\\d\\d \\| 62 .*Messe", screen.Substring(screen.LastIndexOf("Altmarkt, Elbstadt")));
        }

        /// <summary>A map style's scale for text borders is read from its own key.</summary>
        [Fact]
        public void StyleKeepsItsTextBorderScale()
        {
            var styles = new EvletroGisStyleRequestGenerator("http://127.0.0.1/").ParseJson(
                "{\"areaStyles\": {\"1\": {\"maxScaleTextBorder\": 5000, \"minScaleBorder\": 100}}, \"lineStyles\": {}, \"pointStyles\": {}}");

            Assert.Equal(5000f, styles.AreaStyles.Single().Scale.MaxTextBorder);
        }

        /// <summary>A map layer given without bounds, which covers every point, has no pixel size.</summary>
        [Fact]
        public void SublayerWithoutBoundsHasNoPixelSize()
        {
            var settings = EvletroMapSettings.FromJson("{caption: 'Karte', crs: {code: 'MRCV', transform: [1, 0, 0, 1], baseCrs: {code: 'WGS84', transform: [1, 0, 0, 1]},"
                + " scales: [2, 1]}, layers: [{id: 'base', subLayer: [{url: ['t'], tileSize: [256, 256], tilingOrigin: [[0, 0]], minZoom: 0, maxZoom: 1}]}]}");
            var layer = settings.Layers[0];

            Assert.True(settings.PixelSizeForSublayer(layer, layer.Sublayers[0]).IsEmpty());
        }

        /// <summary>
        /// The live vehicles of line 1 near Altmarkt at midday (they run from 05:00): a tapped one
        /// shows its line and direction and its delay in minutes (on a day it is a minute late); with the options' switches off,
        /// the public transport's last among them, none is left.
        /// </summary>
        [Fact]
        public void ShowsLiveVehiclesUntilTheirFilterIsOff()
        {
            string screen = RunHostAt("2026-12-14 12:00:00", "location 51.0497 13.7385", "menu", "tap Sidebar_InteractiveMap", "", "", "", "", "", "",
                "tap (vehicle)", "", "back", "tap MapButtonView.Button.map_more", "", "tap switch: on", "tap switch: on", "tap switch: on",
                "tap switch: on", "", "", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Matches(@"\[map: 1 (Nordbad|Südpark) \(vehicle\)\]", screen);
            Assert.Matches(@"\n +\d+  1 (Nordbad|Südpark)\n +\d+  \+1\n", screen.Substring(screen.IndexOf("> tap (vehicle)")));
            string off = screen.Substring(screen.LastIndexOf("> tap switch: on"));
            Assert.Contains("Settings_veloc", off);
            Assert.DoesNotContain("(vehicle)", off.Substring(off.LastIndexOf("[MapDetailPage]")));
        }

        [Fact]
        public void ACopiedPoiFilterKeepsItsDrawClass()
        {
            Assert.Equal(12, Assert.IsType<PoiMapFilter>(new PoiMapFilter(12).Copy()).DrawClass);
        }
    }
}
