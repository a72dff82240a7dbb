/*
 * Draws tariff regions on a map. Choosing a relation key, either directly or through a selection
 * view in the bottom panel, saves it as the global "RelationId" and starts a TariffScopeRequest.
 * Its response is handled in OnResponseReceived, which joins the regions' feature IDs into a WFS
 * query, fetches and parses the GIS data, and hands the areas to DisplayTariffRegions on the main
 * thread. That method swaps the previous polygon layers for new ones and centres the map on them.
 * Responses of other request types go to the base handler.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Tariff;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Maps.Basic;

namespace Evletro.Companion.Maps.Basic
{
    public class TariffRegionMapHandler : EvletroMapHandler
    {
        /// <summary>
        /// Holds the layers currently drawn for tariff regions. The list is replaced as a whole on
        /// each display, so the next call can remove exactly these layers.
        /// </summary>
        private List<EvletroSkiaPolygonLayer> _tariffRegionLayers = new List<EvletroSkiaPolygonLayer>();
        /// <summary>
        /// Created on the first GIS fetch and reused for later ones; it asks for deflate and gzip
        /// responses to be decompressed automatically.
        /// </summary>
        private HttpClient _relationIdHttpClient;

        public static Type TEMPLATE_TYPE = typeof(TariffRegionMapHandler);

        /// <summary>
        /// Builds through TEMPLATE_TYPE rather than the constructor, so the concrete type comes
        /// from whatever that static field holds. The type must have a public (IEvletroMapView,
        /// EvletroAnchorPage) constructor or Activator throws.
        /// </summary>
        public static TariffRegionMapHandler CreateInstance(IEvletroMapView mapView, EvletroAnchorPage anchorPage)
        {
            return (TariffRegionMapHandler) Activator.CreateInstance(TEMPLATE_TYPE, mapView, anchorPage);
        }

        public TariffRegionMapHandler(IEvletroMapView mapView, EvletroAnchorPage anchorPage)
            : base(mapView, anchorPage, false)
        {
        }

        protected override void InitMapViewport()
        {
            // Every viewport initialisation starts from the configured initial zoom and centre.
            MapView.Zoomlevel = (float)CurrentMapConfig.ZoomlevelInit;
            MapView.Center = CurrentMapConfig.CenterInit;
        }

        public override void OnResponseReceived(HttpRequest request)
        {
            if (request is TariffScopeRequest)
            {
                TariffScopeRequest tariffScopeRequest = (TariffScopeRequest)request;
                EvletroLogger.d("Found zones! count=" + tariffScopeRequest.TariffRegions.Count);
                StringBuilder regionsString = new StringBuilder();
                // i counts the appended IDs, so "%2C", a URL-encoded comma, goes only between
                // them. IDs A, B, C give "A%2CB%2CC", and an empty region list gives an empty
                // string.
                int i = 0;
                foreach (GISTariffRegion region in tariffScopeRequest.TariffRegions)
                {
                    if (i > 0)
                    {
                        regionsString.Append("%2C");
                    }
                    regionsString.Append(region.ToGetFeatureID());
                    i++;
                }

                // Without a base URL nothing is fetched, and any region layers already drawn stay
                // on the map.
                if (ProfileManager.Instance.GetActiveEfa().TariffRegionGIS_BaseUrl == null)
                {
                    EvletroLogger.i("No TariffRegionGIS_BaseUrl set!");
                    return;
                }

                EvletroGisWFSRequestGenerator wfsRequest =
                    new EvletroGisWFSRequestGenerator(regionsString.ToString(),
                        ProfileManager.Instance.GetActiveEfa().TariffRegionGIS_BaseUrl);
                String url = wfsRequest.GetURL();

                try
                {
                    EvletroLogger.i("HTTP GET: " + url);
                    if (_relationIdHttpClient == null)
                    {
                        _relationIdHttpClient = new HttpClient(new HttpClientHandler()
                        {
                            AutomaticDecompression =
                                System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip
                        });
                    }

                    // Download and parse run as a continuation, but reading Result below blocks
                    // this thread until both finish. A failed download makes obj.Result throw, and
                    // that reaches the catch below wrapped in an AggregateException.
                    Task<EvletroGisObjects> taskForParsedGis = _relationIdHttpClient.GetStringAsync(url)
                        .ContinueWith((Task<String> obj) =>
                        {
                            string gisString = obj.Result;

                            return wfsRequest.ParseGisObjects(gisString);
                        });

                    EvletroGisObjects objects = taskForParsedGis.Result;

                    // Layer changes go through the main thread, and objects is captured for that
                    // later call.
                    MainThreadHelper.InvokeOnMainThread(() => { DisplayTariffRegions(objects.Areas); });
                }
                catch (Exception e)
                {
                    // Any failure in fetching, parsing or the blocking wait is logged with the URL
                    // and swallowed, leaving the map unchanged.
                    EvletroLogger.e(String.Format("Exception when requesting GIS data.\nURL={0}\nException={1}", url,
                        e.ToString()));
                }
            }
            else
            {
                base.OnResponseReceived(request);
            }
        }

        private void DisplayTariffRegions(List<EvletroGisArea> regions)
        {
            if (_tariffRegionLayers != null)
            {
                //remove previous region layers
                foreach (EvletroSkiaPolygonLayer regionLayer in _tariffRegionLayers)
                {
                    // The old layers are removed before any new ones are added, so regions from
                    // earlier selections never stay visible.
                    MapView.RemoveLayer(regionLayer);
                }
            }

            EvletroSkiaPolygonLayer firstLayer = null;
            List<EvletroSkiaPolygonLayer> regionLayers = new List<EvletroSkiaPolygonLayer>();
            foreach (EvletroGisArea area in regions)
            {
                // firstLayer is reset for each area, so after the loop it refers to the last
                // area's layer. The map is therefore recentred only when that last area was a
                // Polygon or MultiPolygon, and areas with other geometry types get no layer.
                firstLayer = null;
                if (area.Geometry is Polygon)
                {
                    firstLayer = new EvletroSkiaPolygonLayer((area.Geometry as Polygon).Points);
                }
                else if (area.Geometry is MultiPolygon)
                {
                    firstLayer = new EvletroSkiaPolygonLayer((area.Geometry as MultiPolygon).Polygons);
                }

                if (firstLayer != null)
                {
                    // The fill colour differs from the stroke colour only in its top byte.
                    firstLayer.FillColor = new EvletroColor(0x663388ff);
                    firstLayer.StrokeColor = new EvletroColor(0xff3388ff);
                    MapView.AddLayer(firstLayer);
                    regionLayers.Add(firstLayer);
                }
            }
            _tariffRegionLayers = regionLayers;
            if (firstLayer != null)
            {
                // The box spans every new layer, not just the first one.
                Rectangle boundingBox = EvletroSkiaPolygonLayer.GetBoundingBox(regionLayers);

                CenterOnBoundingBox(boundingBox);
            }
        }

        public void DisplayTariffRegionSelection(List<RelationKey> relKeys, RelationKey selectedRelKey)
        {
            TicketRelationIDSelectionView ticketRelationIDSelectionView =
                TicketRelationIDSelectionView.CreateInstance(relKeys,
                    selectedRelKey);

            _anchorPage.SetBottomView(new BottomViewParameters()
            {
                Header = ticketRelationIDSelectionView,
            });

            // With several keys, later picks come through the OnRelationIDSelected event, and a
            // given selectedRelKey is applied at once. With a single key, that key is used
            // directly and no handler is subscribed.
            if (relKeys.Count > 1)
            {
                ticketRelationIDSelectionView.OnRelationIDSelected += RelIdSelectionView_OnRelationIDSelected;
                if (selectedRelKey != null)
                {
                    RelIdSelectionView_OnRelationIDSelected(this, selectedRelKey);
                }
            }
            else
            {
                RelIdSelectionView_OnRelationIDSelected(this, relKeys[0]);
            }
        }

        private void RelIdSelectionView_OnRelationIDSelected(object sender, RelationKey e)
        {
            // The chosen key is stored globally before the request starts. The handler passes
            // itself to TariffScopeRequest, and that request's result is handled in
            // OnResponseReceived.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("RelationId", e);
            EvletroLogger.d("Show area on map for " + e.ID);
            new TariffScopeRequest(e.ID, e.Net, this).Start();
        }
    }
}
