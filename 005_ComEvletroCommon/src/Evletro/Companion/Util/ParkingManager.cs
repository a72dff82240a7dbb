/*
 * Keeps one shared list of parking objects (Odv) loaded from the server and answers lookup, icon
 * and map-visibility questions about them. UpdateParkingObject starts either a CoordRequest or a
 * MultiParkObjectRequest, depending on Mode. It passes this object as the listener and copies
 * AdditionalParameters into the request. OnResponseReceived replaces ParkingObjects and raises
 * OnParkingObjectsUpdate, while OnAborted raises OnParkingObjectsUpdateFailed. The _updateRunning
 * flag makes further update calls return at once until one of those two callbacks clears it.
 * Visibility combines AppConfig map flags with ProfileManager app settings that hold
 * Keys.MapFilter_CheckedValue, and the filter helpers apply that result per object type.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Coord;
using Com.Evletro.Common.Efa.Http.ParkObject;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evletro.Companion.Util
{
    /// <summary>
    /// Implements IHttpListener so the requests it starts can report their outcome back through
    /// OnResponseReceived, OnAborted and OnContentUpdate.
    /// </summary>
    public class ParkingManager : IHttpListener
    {
        /// <summary>
        /// Selects which request type UpdateParkingObject builds and sends.
        /// </summary>
        public enum ParkingManagerMode
        { 
            CoordRequest,
            ParkObjectRequest
        }

        /// <summary>
        /// CreateInstance builds objects of this type through Activator. Assigning a subclass type
        /// here before Instance is first read makes the shared instance that subclass. The type
        /// needs a public parameterless constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(ParkingManager);

        private static ParkingManager _instance;
        public static ParkingManager Instance
        {
            get
            {
                // Created on first read and reused afterwards; there is no locking around this
                // check.
                if(_instance == null)
                {
                    _instance = CreateInstance();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns a new object on every call, separate from the one held by Instance.
        /// </summary>
        public static ParkingManager CreateInstance()
        {
            return (ParkingManager) Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// Set when a request is started and cleared only in OnAborted or OnResponseReceived.
        /// </summary>
        private bool _updateRunning;

        public ParkingManagerMode Mode = ParkingManagerMode.ParkObjectRequest;

        /// <summary>
        /// Stays null until the first response arrives; the lookup and type helpers below treat
        /// null as an empty list.
        /// </summary>
        public List<Odv> ParkingObjects { get; private set; }
        /// <summary>
        /// Extra key/value pairs copied into every request. The dictionary object also serves as
        /// the lock shared with AddOrReplaceAdditionalParameters.
        /// </summary>
        public Dictionary<string, string> AdditionalParameters { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// These three properties re-read configuration and settings on every access, so they
        /// reflect changes without a refresh.
        /// </summary>
        public bool ShowBRinMap => ShouldShowBRinMap();

        public bool ShowPRinMap => ShouldShowPRinMap();

        public bool ShowAdditionalParkingInMap => ShouldShowAdditionalParking();

        public bool ShowChargingStationsInMap
        {
            get
            {
                // A missing setting counts as hidden; only a stored value equal to the checked
                // value shows charging stations.
                return (ProfileManager.Instance.HasAppSetting("ShowChargingStations")) &&
                       (ProfileManager.Instance.GetAppSetting("ShowChargingStations").Equals(Keys.MapFilter_CheckedValue));
            }
        }

        /// <summary>
        /// Raised with this manager as sender and null event arguments, after ParkingObjects has
        /// been replaced.
        /// </summary>
        public event EventHandler OnParkingObjectsUpdate;
        /// <summary>
        /// The event argument is the request that was aborted.
        /// </summary>
        public event EventHandler<HttpRequest> OnParkingObjectsUpdateFailed;

        public void UpdateParkingObject()
        {
            // A call made while a request is in flight is dropped silently; no event is raised for
            // the skipped call.
            if (_updateRunning)
            {
                return;
            }

            _updateRunning = true;

            // Holding the lock keeps AddOrReplaceAdditionalParameters from changing the dictionary
            // while it is copied into the request.
            lock (AdditionalParameters)
            {
                if (Mode == ParkingManagerMode.CoordRequest)
                {
                    var request = new CoordRequest(this);
                    foreach (var item in AdditionalParameters)
                    {
                        request.AddAdditionalParamenter(item.Key, item.Value);
                    }
                    request.Start();
                }
                else
                {
                    var request = new MultiParkObjectRequest(this);
                    foreach (var item in AdditionalParameters)
                    {
                        request.AddAdditionalParamenter(item.Key, item.Value);
                    }
                    request.Start();
                }
            }
        }
        /// <summary>
        /// Empty virtual hook that subclasses can override.
        /// </summary>
        public virtual void InitCustomData()
        {
        }

        public void OnAborted(HttpRequest request)
        {
            // Clears the flag before notifying, so a failure handler can call UpdateParkingObject
            // again right away.
            _updateRunning = false;
            NotifyOnParkingObjectsUpdateFailed(request);
        }

        /// <summary>
        /// Partial content is ignored; only the final response updates ParkingObjects.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
        }

        public void OnResponseReceived(HttpRequest request)
        {
            
            if (request is MultiParkObjectRequest)
            {
                MultiParkObjectRequest pkRequest = (MultiParkObjectRequest)request;
                // Copies the request's list into a new list, so later adds or removes on the
                // request's list don't change ParkingObjects.
                ParkingObjects = new List<Odv>(pkRequest.Odvs);
            }
            else if (request is CoordRequest)
            {
                CoordRequest coordRequest = (CoordRequest)request;
                // Null matches become an empty list, so ParkingObjects is never null after a
                // coordinate response.
                ParkingObjects = coordRequest.FoundMatches != null ? new List<Odv>(coordRequest.FoundMatches) : new List<Odv>();
            }

            // The flag is cleared and the event is raised even if the request matched neither
            // type; in that case ParkingObjects is left unchanged.
            _updateRunning = false;
            NotifyOnParkingObjectsUpdate();
        }


        private void NotifyOnParkingObjectsUpdate()
        {
            OnParkingObjectsUpdate?.Invoke(this, null);
        }

        private void NotifyOnParkingObjectsUpdateFailed(HttpRequest request)
        {
            OnParkingObjectsUpdateFailed?.Invoke(this, request);
        }

        /// <summary>
        /// Linear scan that compares ids with string equality (case-sensitive) and stops at the
        /// first match.
        /// </summary>
        public bool HasParkingObject(string id)
        {
            if (ParkingObjects == null)
            {
                return false;
            }
            foreach (var odv in ParkingObjects)
            {
                if (odv.Id.Equals(id))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as HasParkingObject, returning the first matching object, or null when none
        /// matches or nothing is loaded yet.
        /// </summary>
        public Odv GetParkingObject(string id)
        {
            if (ParkingObjects == null)
            {
                return null;
            }
            foreach (var odv in ParkingObjects)
            {
                if (odv.Id.Equals(id))
                {
                    return odv;
                }
            }
            return null;
        }

        /// <summary>
        /// Buckets OccupiedPlaces into an icon: above 100 gives none, 90 to 100 high, 75 to 89
        /// medium, 0 to 74 low, and negatives none. For example, 80 gives
        /// parking_occupation_medium, 101 gives none and -1 gives none. Missing detail or real-time
        /// info also gives none.
        /// </summary>
        public ImageSource GetOccupancyIcon(Odv odv)
        {
            if (odv == null)
            {
                return null;
            }
            if (odv.CoordInfoDetail == null)
            {
                return ImageHelper.GetImageSource("parking_occupation_none");
            }
            else if (odv.CoordInfoDetail.RealTimeInfo == null)
            {
                return ImageHelper.GetImageSource("parking_occupation_none");
            }
            else if (odv.CoordInfoDetail.RealTimeInfo.OccupiedPlaces > 100)
            {
                return ImageHelper.GetImageSource("parking_occupation_none");
            }
            else if (odv.CoordInfoDetail.RealTimeInfo.OccupiedPlaces >= 90)
            {
                return ImageHelper.GetImageSource("parking_occupation_high");
            }
            else if (odv.CoordInfoDetail.RealTimeInfo.OccupiedPlaces >= 75)
            {
                return ImageHelper.GetImageSource("parking_occupation_medium");
            }
            else if (odv.CoordInfoDetail.RealTimeInfo.OccupiedPlaces >= 0)
            {
                return ImageHelper.GetImageSource("parking_occupation_low");
            }
            return ImageHelper.GetImageSource("parking_occupation_none");
        }

        /// <summary>
        /// Builds an icon name from Type plus the occupancy suffix. A park_and_ride object with
        /// OccupiedLevel 2 gives "parking_park_and_ride_medium". A parking object whose
        /// ParkingObjectType is "1" and has no real-time info gives "parking_garage". Every branch
        /// assigns a name, so the empty default is never returned.
        /// </summary>
        public string GetParkingIconName(Odv odv)
        {
            string iconName = string.Empty;

            if (odv.Type.Equals("bike_and_ride"))
            {
                iconName = "parking_bike_and_ride";
            }
            else if (odv.Type.Equals("charging_station"))
            {
                iconName = "parking_charging_station";
            }
            else if (odv.Type.Equals("park_and_ride"))
            {
                iconName = "parking_park_and_ride" + GetParkingIconOccupationSurfix(odv.CoordInfoDetail?.RealTimeInfo);
            }
            else if (odv.Type.Equals("parking") && odv.Attributes != null && odv.Attributes.ContainsKey("ParkingObjectType"))
            {
                // Types "2" and "8" give the same name as the final else branch; only "1" selects
                // the garage icon.
                if (odv.Attributes["ParkingObjectType"].Equals("2") || odv.Attributes["ParkingObjectType"].Equals("8"))
                {
                    iconName = "parking" + GetParkingIconOccupationSurfix(odv.CoordInfoDetail?.RealTimeInfo);
                }
                else if (odv.Attributes["ParkingObjectType"].Equals("1"))
                {
                    iconName = "parking_garage" + GetParkingIconOccupationSurfix(odv.CoordInfoDetail?.RealTimeInfo);
                }
                else
                {
                    iconName = "parking" + GetParkingIconOccupationSurfix(odv.CoordInfoDetail?.RealTimeInfo);
                }
            }
            else if (odv.CoordInfoDetail != null)
            {
                iconName = "parking" + GetParkingIconOccupationSurfix(odv.CoordInfoDetail?.RealTimeInfo);
            }
            else
            {
                iconName = "parking";
            }

            return iconName;
        }

        /// <summary>
        /// Adds a single parameter with value "true"; AppConfig decides which macro key name is
        /// used.
        /// </summary>
        public virtual void AddNeededParameters(CoordRequest currentRequest)
        {
            currentRequest.AddAdditionalParamenter(AppConfig.Instance.UseSeperateParkingMacrosForParkObjectAndCoordRequest ? "parkingCoordMacro" : "parkingMacro", "true");
        }

        /// <summary>
        /// Maps OccupiedLevel 1, 2 and 3 to a suffix. Null info or any other level returns empty,
        /// so the base icon name is used alone.
        /// </summary>
        public virtual string GetParkingIconOccupationSurfix(Odv.RealTimeInfo realTimeInfo)
        {
            if (realTimeInfo == null)
            {
                return string.Empty;
            }

            if (realTimeInfo.OccupiedLevel == 1)
            {
                return "_low";
            }
            if (realTimeInfo.OccupiedLevel == 2)
            {
                return "_medium";
            }
            if (realTimeInfo.OccupiedLevel == 3)
            {
                return "_high";
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns true when the entry should be kept; FilterCoordResponse adds exactly the entries
        /// for which this is true. Types not listed here are always kept.
        /// </summary>
        public bool ShouldFilterOdv(Odv entry)
        {
            if (entry.Type.Equals("bike_and_ride"))
            {
                return ShowBRinMap;
            }
            else if (entry.Type.Equals("parking"))
            {
                return ShowAdditionalParkingInMap;
            }
            else if (entry.Type.Equals("park_and_ride"))
            {
                return ShowPRinMap;
            }
            else if (entry.Type.Equals("charging_station"))
            {
                return ShowChargingStationsInMap;
            }
            return true;
        }

        /// <summary>
        /// Returns a new list, never null; a null or empty match list gives an empty result.
        /// </summary>
        public virtual List<Odv> FilterCoordResponse(CoordRequest request)
        {
            var result = request.FoundMatches;
            List<Odv> odvs = new List<Odv>();
            if (result == null || result.Count == 0)
            {
                return odvs;
            }
            foreach (var odv in result)
            {
                if (ShouldFilterOdv(odv))
                {
                    odvs.Add(odv);
                }
            }

            return odvs;
        }

        /// <summary>
        /// Exact, case-sensitive type match; returns an empty list rather than null when nothing is
        /// loaded.
        /// </summary>
        public List<Odv> GetBikeRideObjects()
        {
            if(ParkingObjects == null)
            {
                return new List<Odv>();
            }

            var resultList = new List<Odv>();
            foreach (var item in ParkingObjects)
            {
                if (item.Type.Equals("bike_and_ride"))
                {
                    resultList.Add(item);
                }
            }

            return resultList;
        }

        public List<Odv> GetParkRideObjects()
        {
            if (ParkingObjects == null)
            {
                return new List<Odv>();
            }

            var resultList = new List<Odv>();
            foreach (var item in ParkingObjects)
            {
                if (item.Type.Equals("park_and_ride"))
                {
                    resultList.Add(item);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Gathers both park_and_ride and parking objects and leaves out bike_and_ride and
        /// charging_station.
        /// </summary>
        public List<Odv> GetCarParkObjects()
        {
            if (ParkingObjects == null)
            {
                return new List<Odv>();
            }

            var resultList = new List<Odv>();
            foreach (var item in ParkingObjects)
            {
                if (item.Type.Equals("park_and_ride"))
                {
                    resultList.Add(item);
                }
                else if (item.Type.Equals("parking"))
                {
                    resultList.Add(item);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Any one of the four sources is enough to show the object. Overlapping settings are
        /// honored: ShowParking also enables bike and ride and park and ride, and ShowAllCarParking
        /// also enables park and ride, but not bike and ride.
        /// </summary>
        private bool ShouldShowAdditionalParking()
        {
            if(AppConfig.Instance.Map_ShowAdditionalParking)
            {
                return true;
            }
            if(ProfileManager.Instance.HasAppSetting("ShowAllCarParking") && ProfileManager.Instance.GetAppSetting("ShowAllCarParking").Equals(Keys.MapFilter_CheckedValue))
            {
                return true;
            }
            if (ProfileManager.Instance.HasAppSetting("ShowParking") && ProfileManager.Instance.GetAppSetting("ShowParking").Equals(Keys.MapFilter_CheckedValue))
            {
                return true;
            }
            if (ProfileManager.Instance.HasAppSetting("ShowAddParking") && ProfileManager.Instance.GetAppSetting("ShowAddParking").Equals(Keys.MapFilter_CheckedValue))
            {
                return true;
            }
            return false;
        }

        private bool ShouldShowBRinMap()
        {
            if (AppConfig.Instance.Map_ShowBikeAndRide)
            {
                return true;
            }
            if (ProfileManager.Instance.HasAppSetting("ShowParking") && ProfileManager.Instance.GetAppSetting("ShowParking").Equals(Keys.MapFilter_CheckedValue))
            {
                return true;
            }
            if (ProfileManager.Instance.HasAppSetting("ShowBikeAndRide") && ProfileManager.Instance.GetAppSetting("ShowBikeAndRide").Equals(Keys.MapFilter_CheckedValue))
            {
                return true;
            }
            return false;
        }

        private bool ShouldShowPRinMap()
        {
            if (AppConfig.Instance.Map_ShowParkAndRide)
            {
                return true;
            }
            if (ProfileManager.Instance.HasAppSetting("ShowAllCarParking") && ProfileManager.Instance.GetAppSetting("ShowAllCarParking").Equals(Keys.MapFilter_CheckedValue))
            {
                return true;
            }
            if (ProfileManager.Instance.HasAppSetting("ShowParking") && ProfileManager.Instance.GetAppSetting("ShowParking").Equals(Keys.MapFilter_CheckedValue))
            {
                return true;
            }
            if (ProfileManager.Instance.HasAppSetting("ShowParkAndRide") && ProfileManager.Instance.GetAppSetting("ShowParkAndRide").Equals(Keys.MapFilter_CheckedValue))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Merges the given pairs into the existing dictionary without clearing it first, so keys
        /// not in the list are kept. Pairs added here reach the next request built by
        /// UpdateParkingObject.
        /// </summary>
        public void AddOrReplaceAdditionalParameters(List<(string, string)> parameters)
        {
            lock (AdditionalParameters)
            {
                if(AdditionalParameters == null)
                {
                    AdditionalParameters = new Dictionary<string, string>();
                }

                foreach (var item in parameters)
                {
                    AdditionalParameters.AddOrReplace(item.Item1, item.Item2);
                }
            }
        }
    }

}
