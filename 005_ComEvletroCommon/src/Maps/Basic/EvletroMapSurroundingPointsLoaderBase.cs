/*
 * Base class for loaders that fetch map points around the visible area. OnHandleViewportChanged is
 * the entry point. When the viewport leaves the last requested area or the zoom changes, it aborts
 * the running CoordRequest and builds a new one on the viewport scaled by 1.5. ConfigureRequest
 * then adds filters from zoom thresholds, profile settings and the parking and mode-sharing
 * managers, and the request is started when the app config allows it. The request reports back
 * through IHttpListener: OnResponseReceived filters the results with FilterOdvs, passes them to
 * the subclass's UpdateLayers, clears _currentRequest and raises OnSurroundingPointsUpdated.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using static Com.Evletro.Common.Efa.Gis.DrawClasses;
using Com.Evletro.Common.Efa.Http.Coord;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Tasks;
using global::Evletro.Companion.Util;
using SkiaSharp;
using Point = Com.Evletro.Common.Util.Basic.Point;

namespace Com.Evletro.Common.Maps.Basic
{
    public abstract class EvletroMapSurroundingPointsLoaderBase : IEvletroMapSurroundingPointsLoader, IHttpListener
    {
        /**************************************************************************
         * Statics
         **************************************************************************/

        public static DrawClassCollection DefaultDrawClasses = new DrawClassCollection(
            new [] {
                  36, 
                  37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, // POI_AREA
                  50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, // POI_POINT
                  78, 79, 80, 81, 82,
                  83, 84, // DrawClass.CHARGINGSTATION, DrawClass.CARSHARING
                  85, // DrawClass.PARKANDRIDE
                  88 // DrawClass.CITY, // City
            },
            null,
            new [] {
                  36, 
                  37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, // POI_AREA
                  50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, // POI_POINT
                  78, 79, 80, 81, 82,
                  83, 84, // DrawClass.CHARGINGSTATION, DrawClass.CARSHARING
                  85, // DrawClass.PARKANDRIDE
                  88 // DrawClass.CITY, // City
            }
            );

        /// <summary>
        /// Empty by default. ConfigureRequest checks this static array, not the instance copy, to
        /// decide whether a hierarchy filter is sent at all.
        /// </summary>
        public static string[] DefaultPOIHierarchies = new string[0];


        /**************************************************************************
         * Delegates
         **************************************************************************/

        public delegate string AdditionalFiltersDelegate(double zoomlevel);

        /// <summary>
        /// Returns a filter name and two query strings. ConfigureRequest passes them to AddFilter
        /// in place of the plain "STOP" filter.
        /// </summary>
        public delegate (string name, string complexQuery, string simpleQuery) CustomStopFilterDelegate(double zoomlevel);


        /**************************************************************************
         * Events
         **************************************************************************/

        public event EventHandler OnSurroundingPointsUpdated;


        /**************************************************************************
         * Members
         **************************************************************************/

        protected CoordRequest _currentRequest;
        /// <summary>
        /// Scaled area covered by the last request. Null forces the next viewport change to issue a
        /// request.
        /// </summary>
        private Rectangle _lastScaledViewport = Rectangle.Null;
        /// <summary>
        /// Stays -1 until the first viewport change is handled.
        /// </summary>
        private double _lastZoomlevel = -1;
        /// <summary>
        /// Serialises viewport handling, so replacing and aborting _currentRequest happens one call
        /// at a time.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Per-instance copy, so changing these draw classes leaves DefaultDrawClasses untouched.
        /// </summary>
        public DrawClassCollection DrawClasses { get; } = new DrawClassCollection(DefaultDrawClasses);

        public string[] POIHierarchies { get; private set; }

        /// <summary>
        /// Minimum whole zoom levels per category. For ParkObjMin and ModeSharerMin, a value of 0
        /// or below turns the category off. StopMin and PoiMin have no such rule.
        /// </summary>
        public int StopMin;
        public int PoiMin;
        public int ParkObjMin;
        public int ModeSharerMin;

        public CustomStopFilterDelegate CustomStopFilter;

        /// <summary>
        /// Each delegate is called with the zoom level on every configured request, and its result
        /// is added as a filter.
        /// </summary>
        public readonly List<AdditionalFiltersDelegate> AdditionalFiltersDelegates = new List<AdditionalFiltersDelegate>();




        /**************************************************************************
         * Constructors
         **************************************************************************/

        protected EvletroMapSurroundingPointsLoaderBase(int stopMin, int poiMin, int parkObjMin = -1, int modeSharerMin = -1)
        {
            POIHierarchies = new string[DefaultPOIHierarchies.Length];
            // Copies the defaults so that editing this instance's elements leaves the shared
            // static array as it is.
            DefaultPOIHierarchies.CopyTo(POIHierarchies, 0);

            StopMin = stopMin;
            PoiMin = poiMin;
            ParkObjMin = parkObjMin;
            ModeSharerMin = modeSharerMin;
        }




        /**************************************************************************
         * Implemented methods
         **************************************************************************/

        public abstract IEnumerable<IEvletroSkiaMapLayer> HitTest(IEvletroMapView mapView, Point p, int toleranceMeters, EvletroMapSimpleGeometryHelper geometry);
        public abstract void Draw(EvletroMapDrawingContext context, Action layerUpdateAction);

        public void OnHandleViewportChanged(object sender, ViewportChangedEventArgs e)
        {
            lock (_lockObject)
            {
                // Skips reloading while the new viewport lies inside the enlarged area of the last
                // request at the same zoom, so small pans do not refetch.
                if (!_lastScaledViewport.IsNull() && _lastScaledViewport.Contains(e.Viewport)
                    && _lastZoomlevel == e.Zoomlevel)
                {
                    return;
                }

                _lastZoomlevel = e.Zoomlevel;

                if (_currentRequest != null)
                {
                    // Aborts the old request before replacing it, so at most one request is
                    // outstanding.
                    _currentRequest.Abort();
                    _currentRequest = null;
                }

                // A viewport narrower than 1 unit sends nothing. The zoom is already stored, but
                // the last area is not replaced.
                if (e.Viewport.Width < 1)
                {
                    return;
                }


                _lastScaledViewport = new Rectangle(e.Viewport);
                // The area is enlarged by 1.5 so the next viewport change can fall inside it and
                // skip the request.
                _lastScaledViewport.Scale(1.5);


                _currentRequest = new CoordRequest(_lastScaledViewport, e.MapName, this);

                // False means no category applies at this zoom. Listeners are still notified with
                // null args, and the last area stays stored, so later changes inside it are
                // skipped.
                if (!ConfigureRequest(_currentRequest, e))
                {
                    OnSurroundingPointsUpdated?.Invoke(this, null);
                    return;
                }

                // When this setting is off, the request is configured and kept in _currentRequest
                // but not started here.
                if (AppConfig.Instance.Map_Send_CoordRequest_Automatically)
                {
                    _currentRequest.Start();
                }
            }
        }

        protected bool ShouldLoadStops(ViewportChangedEventArgs e)
        {
            // The zoom is truncated by the cast. Example: StopMin 15 and zoom 14.9 give 14, so
            // stops are not loaded.
            return (StopMin <= (int)e.Zoomlevel);
        }

        protected bool ShouldLoadPois(ViewportChangedEventArgs e)
        {
            return (PoiMin <= (int)e.Zoomlevel);
        }

        protected bool ShouldLoadParkObj(ViewportChangedEventArgs e)
        {
            return (ParkObjMin <= (int)e.Zoomlevel) && ParkObjMin > 0;
        }

        protected bool ShouldLoadModeSharer(ViewportChangedEventArgs e)
        {
            return (ModeSharerMin <= (int)e.Zoomlevel) && ModeSharerMin > 0;
        }

        /// <summary>
        /// Filters are added to _currentRequest. In OnHandleViewportChanged that is the same object
        /// passed as request. Returns false only when no category passes its zoom check.
        /// </summary>
        protected virtual bool ConfigureRequest(CoordRequest request, ViewportChangedEventArgs e)
        {
            var shouldloadStops = ShouldLoadStops(e);
            var shouldloadPois = ShouldLoadPois(e);
            var shouldloadParkObj = ShouldLoadParkObj(e);
            var shouldloadModeSharer = ShouldLoadModeSharer(e);

            if (!shouldloadStops && !shouldloadPois && !shouldloadParkObj && !shouldloadModeSharer)
            {
                return false;
            }

            // POIs also require an initialised profile, with "ShowPois" either unset or equal to
            // the checked value.
            if (shouldloadPois && ProfileManager.IsInitialized)
            {
                if (!ProfileManager.Instance.HasAppSetting("ShowPois")
                    || ProfileManager.Instance.GetAppSetting("ShowPois").Equals(Keys.MapFilter_CheckedValue))
                {
                    if (!DrawClasses.Areas.IsEmpty())
                    {
                        // Draw class numbers are joined with colons; areas 36 and 37 become
                        // "36:37".
                        var filterOpt = string.Join(":", DrawClasses.Areas.StringEnumerator());
                        _currentRequest.AddFilter("POI_AREA", filterOpt);
                    }

                    if (!DrawClasses.Points.IsEmpty())
                    {
                        var filterOpt = string.Join(":", DrawClasses.Points.StringEnumerator());
                        // The customizer's string is appended as-is to the joined point classes.
                        filterOpt += AppConfig.Instance.Request_Customizer.GetAdditionalDrawClassesPoints();
                        _currentRequest.AddFilter("POI_POINT", filterOpt);
                    }

                    if (!string.IsNullOrEmpty(AppConfig.Instance.Map_Surroundings_GisPointDrawClasses))
                        AddGisPoints();

                    if (DefaultPOIHierarchies != null && DefaultPOIHierarchies.Length > 0)
                    {
                        var filterOpt = string.Join(":", POIHierarchies);
                        _currentRequest.AddHierarchy("POI_POINT", filterOpt);
                    }
                }
            }

            // Stops follow the same profile rule, using the "ShowStops" setting.
            if (shouldloadStops && ProfileManager.IsInitialized)
            {
                if (!ProfileManager.Instance.HasAppSetting("ShowStops")
                    || ProfileManager.Instance.GetAppSetting("ShowStops").Equals(Keys.MapFilter_CheckedValue))
                {
                    if (CustomStopFilter != null)
                    {
                        // returns (filtername; complexQuery; simpleQuery)
                        var (name, complexQuery, simpleQuery) = CustomStopFilter(e.Zoomlevel);
                        _currentRequest.AddFilter(name, null, null, complexQuery, simpleQuery);
                    }
                    else
                    {
                        _currentRequest.AddFilter("STOP");
                    }
                }
            }

            // Park objects need the zoom threshold plus at least one of the four ParkingManager
            // display flags. No profile setting is checked.
            if (shouldloadParkObj)
            {
                if (ParkingManager.Instance.ShowBRinMap
                    || ParkingManager.Instance.ShowAdditionalParkingInMap
                    || ParkingManager.Instance.ShowPRinMap
                    || ParkingManager.Instance.ShowChargingStationsInMap
                )
                    ParkingManager.Instance.AddNeededParameters(_currentRequest);
            }

            if (shouldloadModeSharer)
            {
                ModeSharingManager.Instance.AddNeededParameters(_currentRequest);
            }

            // These filters are added whenever at least one category passed, whatever the
            // individual thresholds.
            foreach (var addFilterDelegate in AdditionalFiltersDelegates)
            {
                _currentRequest.AddFilter(addFilterDelegate(e.Zoomlevel));
            }

            return true;
        }

        protected virtual void AddGisPoints()
        {
            _currentRequest.AddFilter("GIS_POINT", AppConfig.Instance.Map_Surroundings_GisPointDrawClasses);
        }

        /// <summary>
        /// The parking manager filters the request's matches, and the mode-sharing manager then
        /// filters that result.
        /// </summary>
        protected virtual List<Odv> FilterOdvs(CoordRequest coordrequest)
        {
            var requests = coordrequest.FoundMatches;

            requests = ParkingManager.Instance.FilterCoordResponse(coordrequest);
            requests = ModeSharingManager.Instance.FilterCoordRespone(requests);

            return requests;
        }

        /// <summary>
        /// Subclasses turn the filtered points into map layers.
        /// </summary>
        protected abstract void UpdateLayers(List<Odv> odvs);

        /// <summary>
        /// The next viewport change will request again, even inside the previous area.
        /// </summary>
        public void SetForceUpdate()
        {
            _lastScaledViewport = Rectangle.Null;
        }

        public void OnAborted(HttpRequest request)
        {
        }

        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
        }

        /// <summary>
        /// Responses from other request types are ignored. This runs outside _lockObject, on
        /// whatever thread the request calls back on.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            if (!(request is CoordRequest))
                return;

            var coordrequest = request as CoordRequest;

            var filteredOdvs = FilterOdvs(coordrequest);
            UpdateLayers(filteredOdvs);

            // Cleared after UpdateLayers, so a later viewport change does not abort a request that
            // has already finished.
            _currentRequest = null;

            OnSurroundingPointsUpdated?.Invoke(this, null);
        }
    }
}
