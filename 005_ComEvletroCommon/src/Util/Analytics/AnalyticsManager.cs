/*
 * Forwards analytics calls to a platform tool obtained through the Xamarin.Forms
 * DependencyService, from one lazily created instance. The two modes exclude each other. When
 * AppConfig.Instance.UseUserTrackingAnalyticsEvents is set, only TrackUserTrackingEvent sends;
 * otherwise only ChangePage and TrackEvent do. Each sending method first re-reads the UseAnalytics
 * app setting, creating the tool when the setting is "1" and dropping it otherwise, so a consent
 * change takes effect on the next call. User-tracking events carry location data from
 * UserTrackingInfo, which LoadGeoUserInfos fills by reverse geocoding the last known position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Location;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Com.Evletro.Common.Util.Analytics
{
    public class AnalyticsManager
    {
        private static AnalyticsManager _instance;
        private IAnalyticsTool _analyticsTool;
        public UserTrackingInfo UserTrackingInfo;

        /// <summary>
        /// This flag is set true only after LoadGeoUserInfos has parsed an address. While it is
        /// false, every user-tracking event starts another geocoding attempt.
        /// </summary>
        public bool GeodataLoaded;

        private AnalyticsManager()
        {
            UserTrackingInfo = new UserTrackingInfo();
        }

        public static AnalyticsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AnalyticsManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// The tool is created only when three conditions hold: the configured tool name is
        /// Firebase ignoring case, the platform is Android or iOS, and UseAnalytics is "1".
        /// Otherwise _analyticsTool keeps its previous value, and any exception is logged rather
        /// than thrown.
        /// </summary>
        public void InitAnalyticsTool()
        {
            try
            {
                if ("Firebase".Equals(AppConfig.Instance.AnalyticsTool, StringComparison.OrdinalIgnoreCase)
                    && (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
                    && "1".Equals(ProfileManager.Instance.GetAppSetting("UseAnalytics")))
                {
                    EvletroLogger.d("FIREBASE ACTIVATED!");
                    _analyticsTool = DependencyService.Get<IFirebaseAnalyticsTool>().InitAnalyticsTool();
                }
            }
            catch (Exception e)
            {
                EvletroLogger.e("Could not init analytics tool:" + e);
            }
        }

        public void ChangePage(string page)
        {
            if (AppConfig.Instance.UseUserTrackingAnalyticsEvents)
            {
                return;
            }

            // These calls are ignored before the profile is ready, because the next step reads a
            // profile app setting.
            if (page == null || !ProfileManager.IsInitialized)
            {
                return;
            }

            // When UseAnalytics is "1" and no tool exists yet, a tool is created. Any other value,
            // including a missing setting, drops the tool so that nothing is sent.
            if (_analyticsTool == null  && "1".Equals(ProfileManager.Instance.GetAppSetting("UseAnalytics")))
            {
                InitAnalyticsTool();
            }
            else if (!"1".Equals(ProfileManager.Instance.GetAppSetting("UseAnalytics")))
            {
                EvletroLogger.d("FIREBASE DEACTIVATED!");
                _analyticsTool = null;
            }

            if (_analyticsTool != null)
            {
                EvletroLogger.d("FIREBASE PAGE TRACKED! - " + page);
                _analyticsTool.ChangePage(page);
            }
        }

        public void TrackEvent(string name)
        {
            if (AppConfig.Instance.UseUserTrackingAnalyticsEvents)
            {
                return;
            }

            if (_analyticsTool == null && "1".Equals(ProfileManager.Instance.GetAppSetting("UseAnalytics")))
            {
                InitAnalyticsTool();
            }
            else if (!"1".Equals(ProfileManager.Instance.GetAppSetting("UseAnalytics")))
            {
                EvletroLogger.d("FIREBASE DEACTIVATED!");
                _analyticsTool = null;
            }

            if (_analyticsTool != null)
            {
                // Names longer than 40 characters keep their last 40. For example, a 45-character
                // name loses its first 5 characters, which are the start of its prefix.
                if (name.Length > 40)
                {
                    name = name.Substring(name.Length - 40, 40);
                }

                EvletroLogger.d("FIREBASE EVENT TRACKED! - " + name);
                _analyticsTool.TrackEvent(name);
            }
        }

        public void TrackUserTrackingEvent(string name, Dictionary<string, string> parameters = null)
        {
            // A null dictionary is replaced so the merge below has something to add to. A
            // dictionary supplied by the caller is changed in place.
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }

            if (!AppConfig.Instance.UseUserTrackingAnalyticsEvents)
            {
                return;
            }

            if (_analyticsTool == null && "1".Equals(ProfileManager.Instance.GetAppSetting("UseAnalytics")))
            {
                InitAnalyticsTool();
            }
            else if (!"1".Equals(ProfileManager.Instance.GetAppSetting("UseAnalytics")))
            {
                EvletroLogger.d("FIREBASE DEACTIVATED!");
                _analyticsTool = null;
            }

            // Without geodata, the lookup and the send run on a background task, so this method
            // returns before the event is sent. LoadGeoUserInfos returns at its first await, so
            // the merge that follows reads UserTrackingInfo as it is at that moment. On a first
            // call it may still lack the geocoded values.
            if (!GeodataLoaded)
            {
                Task.Factory.StartNew(
                    async () =>
                    {
                        LoadGeoUserInfos();
                        foreach (var contgent in UserTrackingInfo.GetParameterDictionary())
                        {
                            // Dictionary.Add throws on a key already present, so caller parameters
                            // must not repeat a key from UserTrackingInfo.
                            parameters.Add(contgent.Key, contgent.Value);
                        }
                        if (_analyticsTool != null)
                        {
                            EvletroLogger.d("FIREBASE USER EVENT TRACKED! - " + name);
                            _analyticsTool.TrackUserTrackingEvent(name, parameters);
                            // PreviousEvent changes only after a send, so it names the last event
                            // actually handed to the tool.
                            UserTrackingInfo.PreviousEvent = name;
                        }
                    });
            }
            else
            {
                if (_analyticsTool != null)
                {
                    EvletroLogger.d("FIREBASE USER EVENT TRACKED! - " + name);
                    foreach (var contgent in UserTrackingInfo.GetParameterDictionary())
                    {
                        parameters.Add(contgent.Key, contgent.Value);
                    }
                    _analyticsTool.TrackUserTrackingEvent(name, parameters);
                    UserTrackingInfo.PreviousEvent = name;
                }
            }
        }

        /// <summary>
        /// Reverse-geocodes EvletroLocationManager.LastDeterminedPosition and stores its
        /// coordinates, zip code, city and country in UserTrackingInfo. With no position it does
        /// nothing, and GeodataLoaded keeps its value.
        /// </summary>
        public async void LoadGeoUserInfos()
        {
            var geocoder = new Geocoder();

            try
            {
                EvletroPosition lastposition = EvletroLocationManager.LastDeterminedPosition;
                if (lastposition != null)
                {
                    Position position = new Position(lastposition.Latitude, lastposition.Longitude);
    
                    var possibleAddresses = await geocoder.GetAddressesForPositionAsync(position);
                    string address;
                    // With more than one candidate address the second one is used; otherwise the
                    // first is used, or null when there are none. A null address throws at the
                    // split and is caught below.
                    if (possibleAddresses.Count() > 1)
                    {
                        address = possibleAddresses.ToArray()[1];
                    }
                    else
                    {
                        address = possibleAddresses.FirstOrDefault();
                    }

                    char[] delimiterChars = {',', '\n'};
                    // The address is split on commas and newlines, and empty parts are dropped.
                    // Part 1 must hold zip and city and part 2 the country, so fewer than three
                    // parts throws. For example, "Main St 1\n12345 Bad Town\nLand" gives zip
                    // 12345, city BadTown and country Land.
                    var addresssplit = address.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                    var zipCityAddresssplit = addresssplit[1];
                    UserTrackingInfo.Lat = lastposition.Latitude.ToString();
                    UserTrackingInfo.Long = lastposition.Longitude.ToString();
                    UserTrackingInfo.ZipCode = new string(zipCityAddresssplit.Where(c => char.IsDigit(c)).ToArray());
                    UserTrackingInfo.City = new string(zipCityAddresssplit.Where(c => char.IsLetter(c)).ToArray());
                    UserTrackingInfo.Country = addresssplit[2];
                    GeodataLoaded = true;
                }
            }
            catch 
            { 
                // Any exception from the geocoder or the parsing clears the flag, so the next
                // user-tracking event tries again.
                EvletroLogger.e("Error while loading geouserinfo");
                GeodataLoaded = false;
            }
        }

        /// <summary>
        /// Creates the tool only when activating and none exists yet, then forwards the flag;
        /// deactivating with no tool does nothing. InitAnalyticsTool still requires UseAnalytics to
        /// be "1", so activating before that setting is stored leaves the tool unset.
        /// </summary>
        public void SetAnalyticsActivationState(bool active)
        {
            if (active && _analyticsTool == null)
            {
                InitAnalyticsTool();
            }
            if (_analyticsTool != null)
            {
                _analyticsTool.SetAnalyticsActivationState(active);
            }
        }
    }
}
