using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;

namespace Com.Evletro.Common.Efa.Http.Trip
{
    /// <summary>
    /// This class is used to customize the Requests. <br/>
    /// There is no need to override this class. Use the desired method of this class
    /// to do your stuff! Each "Handle"-Method takes an argument to store things you custom
    /// parameters as well as an argument holding the changed settings. The given setting
    /// string can be changed.
    /// </summary>
    public class RequestCustomizer
    {
        /// <summary>
        /// Turns the app-only park-and-ride and bike-and-ride switches into server query text and
        /// removes them from the request's AdditionalParameters, so the caller must read this map
        /// only after this call. Returns an empty string when none of these keys are present.
        /// </summary>
        public string HandleComplexTripParameters(HttpRequest request)
        {
            Dictionary<string, List<string>> additionalParameters = request.AdditionalParameters;
            string changedSettingsAsString = "";
            // Only the first value of each key is read, and only "1" enables the option. Any other
            // value still removes the key.
            if (additionalParameters.ContainsKey("useParkRide"))
            {
                if (additionalParameters["useParkRide"][0].Equals("1"))
                {
                    // Multimodal configurations get no routing macro, but the key is still removed
                    // below.
                    if (!request.EfaConfig.IsMultimodal)
                    {
                        // Each appended part starts with "&", so the caller must join the result
                        // directly after existing query text.
                        changedSettingsAsString += "&prRoutingMacro=true";
                    }
                }
                // this parameter is not part of the API, so it gets to be removed
                 additionalParameters.Remove("useParkRide");
                
            }
            if (additionalParameters.ContainsKey("useBikeRide"))
            {
                Boolean useBikeRide = additionalParameters["useBikeRide"][0].Equals("1");
                if (useBikeRide)
                {
                    if (!request.EfaConfig.IsMultimodal)
                    {
                        changedSettingsAsString += "&brRoutingMacro=true";
                    }
                }
                additionalParameters.Remove("useBikeRide");
            }
            // bikeRideOptions is only dropped and never sent to the server.
            if (additionalParameters.ContainsKey("bikeRideOptions"))
            {
                additionalParameters.Remove("bikeRideOptions");
            }
            // This is independent of useBikeRide. A distance is sent even when bike-and-ride is
            // off. The value is passed on unescaped, for example "500" gives
            // "&parkingMaxDistance=500".
            if (additionalParameters.ContainsKey("bikeRideDistance"))
            {
                string bikeRideDistance = additionalParameters["bikeRideDistance"][0];
                
                changedSettingsAsString += "&parkingMaxDistance=" + bikeRideDistance;

                additionalParameters.Remove("bikeRideDistance");
            }


            return changedSettingsAsString;
        }
        /// <summary>
        /// to insert own options, override this. Don't forget to call this method at
        /// the end!
        /// </summary>
        public virtual string HandleCustomTripParameters(HttpRequest request)
        {
            return "";
        }

        /// <summary>
        /// to insert own options, override this in a way that the standard getDepartures
        /// is excluded in favor to your method. Don't forget to call this method at
        /// the end!
        /// </summary>
        public virtual string HandleCustomDepartureParameters(Dictionary<string, List<string>> additionalParameters)
        {
            return "";
        }

        /// <summary>
        /// to insert own options, override this in a way that the standard getLineFinder is
        /// excluded in favor to your method. Don't forget to call this method at the
        /// end!
        /// </summary>
        public virtual string HandleCustomLineFinderParameters(Dictionary<string, List<string>> additionalParameters)
        {
            return "";
        }

        /// <summary>
        /// to insert own options, override this in a way that the standard getParkingInfo is
        /// excluded in favor to your method. Don't forget to call this method at the
        /// end!
        /// </summary>
        public virtual string HandleCustomParkObjectParameters(Dictionary<string, List<string>> additionalParameters)
        {
            return "";
        }

        /// <summary>
        /// to insert own options, override this in a way that the standard getServingLines is
        /// excluded in favor to your method. Don't forget to call this method at the
        /// end!
        /// </summary>
        public virtual string HandleCustomServingLinesParameters(Dictionary<string, List<string>> additionalParameters)
        {
            return "";
        }

        /// <summary>
        /// to insert own options, override this in a way that the standard getStopSeqCoordData is
        /// excluded in favor to your method. Don't forget to call this method at the
        /// end!
        /// </summary>
        public virtual string HandleCustomStopSeqCoordParameters(Dictionary<string, List<string>> additionalParameters)
        {
            return "";
        }

        /// <summary>
        /// to insert own options, override this in a way that the standard trip realtime refresh is
        /// excluded in favor to your method. Don't forget to call this method at the
        /// end!
        /// </summary>
        public virtual string HandleCustomTripRefreshRealtimeParameters(Dictionary<string, List<string>> additionalParameters)
        {
            return "";
        }

        /// <summary>
        /// may be overridden to change the parsing result of some Settings.
        /// </summary>
        public virtual string GetChangedSettingAsString(string key, string value)
        {
            // Returning null, as opposed to an empty string, marks a setting as unchanged.
            return null;
        }

        public virtual string GetAdditionalDrawClassesPoints()
        {
            return "";
        }

        public virtual void InitCustomDefaultSettings()
        {
        }

        public virtual string HandleCustomGeoObjLineID(Line line)
        {
            // The default uses the line's own EfaLineID unchanged.
            return line.EfaLineID;
        }
    }
}
