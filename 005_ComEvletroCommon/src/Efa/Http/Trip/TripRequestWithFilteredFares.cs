/*
 * Asks an EFA server to add fares to one trip that is already known, sending the trip's legs as
 * POST form data. The trip constructor keeps the original trip for building the data. It gives the
 * response handler a copy with all tickets and tariff zones removed, which the handler fills as
 * TripWithConnectionTickets. GenerateUrl assigns EfaConfig and returns the endpoint URL.
 * GeneratePostData encodes network, zones, every public-transport leg and its intermediate stops,
 * then the customizer and extra parameters. HandleResponse only notifies the listener; Start
 * aborts any running request and sends a new one.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Com.Evletro.Common.Efa.Http.Trip
{
    public class TripRequestWithFilteredFares : HttpPostRequest
    {
        #region Instance variables
        private Odv _destination;
        private Odv _origin;
        /// <summary>
        /// An empty string still counts as set: GeneratePostData checks only for null, so it sends
        /// an empty network= pair.
        /// </summary>
        private string _net = "";
        /// <summary>
        /// Each entry becomes its own zone= pair in the post data.
        /// </summary>
        private List<string> _zones;
        #endregion

        #region Properties
        public int NumberOfTrips { get; set; }
        /// <summary>
        /// The trip as passed in; GeneratePostData reads its legs, so it must be set before the
        /// request is sent.
        /// </summary>
        public Efa.Basic.Trip Trip { get; private set; }
        /// <summary>
        /// The copy the response handler fills; in the trip constructor it starts as a copy of Trip
        /// with tickets and tariff zones cleared.
        /// </summary>
        public Efa.Basic.Trip TripWithConnectionTickets { get; private set; }
        #endregion

        #region c'tor and d'tor
        /// <summary>
        /// Shared setup. It is replaced in the trip constructor, which then assigns a new
        /// TripWithConnectionTickets and handler, so the objects made here only remain with the
        /// other constructor.
        /// </summary>
        private TripRequestWithFilteredFares()
        {
            NumberOfTrips = AppConfig.Instance.TripCalculation_NumberOfTrips;
            TripWithConnectionTickets = new Efa.Basic.Trip();
            EFAResponseHandler = new TripRequestWithFilteredFaresResponseHandler(TripWithConnectionTickets);
        }

        public TripRequestWithFilteredFares(Efa.Basic.Trip trip, string[] zones, string net,
            IHttpListener listener) : this()
        {
            Trip = trip;
            // Tickets are cleared on the trip and on every partial trip, so only fares from this
            // response end up on the copy.
            TripWithConnectionTickets = trip.Copy();
            TripWithConnectionTickets.Tickets.Clear();
            TripWithConnectionTickets.TariffZones.Clear();
            foreach (PartialTrip part in TripWithConnectionTickets.PartialTrips)
            {
                part.Tickets.Clear();
            }
            HttpListener = listener;
            _net = net;
            _zones = new List<string>(zones);
            // The handler must be rebuilt here because the one from this() points at the empty
            // trip that has just been replaced.
            EFAResponseHandler = new TripRequestWithFilteredFaresResponseHandler(TripWithConnectionTickets);
        }

        /// <summary>
        /// Sets only the endpoints and listener; Trip and _zones stay null, and GeneratePostData
        /// needs both.
        /// </summary>
        public TripRequestWithFilteredFares(Odv origin, Odv destination, List<Odv> vias,
            IHttpListener listener) : this()
        {
            _origin = origin;
            _destination = destination;
            HttpListener = listener;
        }
        #endregion

        protected override string GenerateUrl()
        {
            var profileName = ProfileManager.Instance.GetActiveEfaKey();
            // Same config choice as the GET trip request, except that the result is stored in
            // EfaConfig rather than a local.
            if (EfaConfig == null || !ProfileManager.Instance.GetActiveEfaKey().Equals("Efa1"))
            {
                EfaConfig = ProfileManager.Instance.GetActiveEfa();
            }

            // Only BaseUrl is used here; all request parameters travel in the POST body, and only
            // the session app id and counter are appended to the query.
            var baseUrl = EfaConfig.BaseUrl;
            if (!baseUrl.EndsWith("/"))
                baseUrl = $"{baseUrl}/";
            baseUrl = $"{baseUrl}XML_ADDFARES2TRIP_REQUEST?";
            baseUrl = $"{baseUrl}{GlobalDataManager.Instance.SessionAppIdAndCounter}";
            return baseUrl;
        }

        protected override HttpContent GeneratePostData()
        {
            var profileName = ProfileManager.Instance.GetActiveEfaKey();
            var parameterString = "";

            if (RequiresEFASession)
            {
                parameterString = $"{parameterString}sessionID=0";
                parameterString = $"{parameterString}&";
                parameterString = $"{parameterString}requestID=0";
                parameterString = $"{parameterString}&";
            }

            // Language parameters come from the config keyed by the active profile, not from
            // EfaConfig.
            parameterString = $"{parameterString}{AppConfig.Instance.EfaConfigs[profileName].GetLanguageParameter(true)}";
            if (_net != null)
            {
                parameterString = $"{parameterString}network=" + _net;
                parameterString = $"{parameterString}&";
            }

            foreach (var zone in _zones)
            {
                parameterString = $"{parameterString}zone=" + zone;
                parameterString = $"{parameterString}&";
            }

            // Reconstruct trip without individual transport at start and end
            var parts = new List<PartialTrip>(Trip.PartialTrips);
            // Individual-transport legs are dropped from both ends only; such legs between
            // public-transport legs stay in the list and are handled by the filter below.
            while (parts.Count > 0 && parts[0].IsIndividualTransport)
            {
                parts.RemoveAt(0);
            }
            while (parts.Count > 0 && parts[parts.Count-1].IsIndividualTransport)
            {
                parts.RemoveAt(parts.Count-1);
            }

            var realPartIndex = 0;
            // realPartIndex counts only the legs that are written. For example, [walk, bus,
            // artificial interchange, train, walk] becomes [bus, interchange, train] after
            // trimming and is sent as pr1 for the bus and pr2 for the train.
            for (var i = 1; i <= parts.Count; ++i)
            {
                var part = parts[i-1];
                if (!part.Origin.Id.Equals(part.Destination.Id) && !part.IsArtificialInterchange)
                {
                    realPartIndex++;
                    var origin = part.Origin;
                    // PlannedTime is in milliseconds and is multiplied by 10000 to get ticks.
                    // Dates are sent as yyyyMMdd and times as two-digit hour plus minute, so 8:05
                    // becomes 0805.
                    var date = new DateTime(origin.PlannedTime * 10000);
                    parameterString += "pr" + realPartIndex + "OID=" + origin.Id + "&";
                    if (origin.Area != null && !"".Equals(origin.Area))
                        parameterString += "pr" + realPartIndex + "OArea=" + origin.Area + "&";
                    if (origin.DIVAPlatform != null && !"".Equals(origin.DIVAPlatform))
                        parameterString += "pr" + realPartIndex + "OPlatform=" + origin.DIVAPlatform + "&";
                    parameterString += "pr" + realPartIndex + "ODate=" + date.ToString("yyyyMMdd") + "&";
                    parameterString += "pr" + realPartIndex + "OTime=" + $"{date.Hour:00}" + $"{date.Minute:00}" + "&";

                    var destination = part.Destination;
                    date = new DateTime(destination.PlannedTime * 10000);
                    parameterString += "pr" + realPartIndex + "DID=" + destination.Id + "&";
                    if (destination.Area != null && !"".Equals(destination.Area))
                        parameterString += "pr" + realPartIndex + "DArea=" + destination.Area + "&";
                    if (destination.DIVAPlatform != null && !"".Equals(destination.DIVAPlatform))
                        parameterString += "pr" + realPartIndex + "DPlatform=" + destination.DIVAPlatform + "&";
                    parameterString += "pr" + realPartIndex + "DDate=" + date.ToString("yyyyMMdd") + "&";
                    parameterString += "pr" + realPartIndex + "DTime=" + $"{date.Hour:00}" + $"{date.Minute:00}" + "&";

                    var line = part.Line;
                    // A line id of "::::" is not sent at all.
                    if (!"::::".Equals(line.EfaLineID))
                        parameterString += "pr" + realPartIndex + "L=" + line.EfaLineID + "&";

                    if (part.TripCode != null && !"".Equals(part.TripCode))
                        parameterString += "pr" + realPartIndex + "tC=" + part.TripCode + "&";

                    // Passed stops that match the leg's origin at the start, or its destination at
                    // the end, are removed, so only intermediate stops are numbered from sS1.
                    var passedStops = new List<Odv>(part.PassedStops);
                    while(passedStops.Count > 0 && passedStops[0].EqualsForEFA(part.Origin))
                    {
                        passedStops.RemoveAt(0);
                    }
                    while(passedStops.Count > 0 && passedStops[passedStops.Count-1].EqualsForEFA(part.Destination))
                    {
                        passedStops.RemoveAt(passedStops.Count-1);
                    }

                    for (int j = 1; j <= passedStops.Count; j++)
                    {
                        var passedStop = passedStops[j-1];
                        parameterString += "pr" + realPartIndex + "sS" + j + "ID=" + passedStop.Id + "&";
                        if (passedStop.Area != null && !"".Equals(passedStop.Area))
                            parameterString += "pr" + realPartIndex + "sS" + j + "Area=" + passedStop.Area + "&";
                        if (passedStop.DIVAPlatform != null && !"".Equals(passedStop.DIVAPlatform))
                            parameterString += "pr" + realPartIndex + "sS" + j + "Platform=" + passedStop.DIVAPlatform + "&";
                        // The three excluded values mean no time, for arrivals and departures
                        // alike. The first stop sends only its departure and the last stop only
                        // its arrival. Any other stop, or an end stop missing its own time, sends
                        // whichever of the two are valid; a single stop without a departure can
                        // therefore still send its arrival.
                        if (j == 1 && passedStop.AdditionalStopInfo.DeparturePlannedTime != -1 &&
                            passedStop.AdditionalStopInfo.DeparturePlannedTime != 0 &&
                            passedStop.AdditionalStopInfo.DeparturePlannedTime != -62170160400000L)
                        {
                            date = new DateTime(passedStop.AdditionalStopInfo.DeparturePlannedTime * 10000);
                            parameterString += "pr" + realPartIndex + "sS" + j + "DepDate=" + date.ToString("yyyyMMdd") + "&";
                            parameterString += "pr" + realPartIndex + "sS" + j + "DepTime=" + $"{date.Hour:00}" + $"{date.Minute:00}" + "&";
                        }
                        else if (j == passedStops.Count && passedStop.AdditionalStopInfo.ArrivalPlannedTime != -1 &&
                            passedStop.AdditionalStopInfo.ArrivalPlannedTime != 0 &&
                            passedStop.AdditionalStopInfo.ArrivalPlannedTime != -62170160400000L)
                        {
                            date = new DateTime(passedStop.AdditionalStopInfo.ArrivalPlannedTime * 10000);
                            parameterString += "pr" + realPartIndex + "sS" + j + "ArrDate=" + date.ToString("yyyyMMdd") + "&";
                            parameterString += "pr" + realPartIndex + "sS" + j + "ArrTime=" + $"{date.Hour:00}" + $"{date.Minute:00}" + "&";
                        }
                        else
                        {
                            if (passedStop.AdditionalStopInfo.DeparturePlannedTime != -1 &&
                                passedStop.AdditionalStopInfo.DeparturePlannedTime != 0 &&
                                passedStop.AdditionalStopInfo.DeparturePlannedTime != -62170160400000L)
                            {
                                date = new DateTime(passedStop.AdditionalStopInfo.DeparturePlannedTime * 10000);
                                parameterString += "pr" + realPartIndex + "sS" + j + "DepDate=" + date.ToString("yyyyMMdd") + "&";
                                parameterString += "pr" + realPartIndex + "sS" + j + "DepTime=" + $"{date.Hour:00}" + $"{date.Minute:00}" + "&";
                            }
                            if (passedStop.AdditionalStopInfo.ArrivalPlannedTime != -1 &&
                                passedStop.AdditionalStopInfo.ArrivalPlannedTime != 0 &&
                                passedStop.AdditionalStopInfo.ArrivalPlannedTime != -62170160400000L)
                            {
                                date = new DateTime(passedStop.AdditionalStopInfo.ArrivalPlannedTime * 10000);
                                parameterString += "pr" + realPartIndex + "sS" + j + "ArrDate=" + date.ToString("yyyyMMdd") + "&";
                                parameterString += "pr" + realPartIndex + "sS" + j + "ArrTime=" + $"{date.Hour:00}" + $"{date.Minute:00}" + "&";
                            }
                        }
                    }
                }
            }

            var customTripParameters = AppConfig.Instance.Request_Customizer.HandleCustomTripParameters(this);
            if (customTripParameters != null && customTripParameters.Length > 0)
            {
                // Unlike the GET request, each appended block adds a separator only when the
                // string does not already end with one.
                if (!parameterString.EndsWith("&"))
                {
                    parameterString = $"{parameterString}&";
                }
                parameterString = $"{parameterString}{customTripParameters}";
            }

            var complexParameters = AppConfig.Instance.Request_Customizer.HandleComplexTripParameters(this);
            if (complexParameters != null && complexParameters.Length > 0)
            {
                if (!parameterString.EndsWith("&"))
                {
                    parameterString = $"{parameterString}&";
                }
                parameterString = $"{parameterString}{complexParameters}";
            }

            var additionalParameters = GenerateAdditionalParameterString();
            if (additionalParameters != null && additionalParameters.Length > 0)
            {
                if (!parameterString.EndsWith("&"))
                {
                    parameterString = $"{parameterString}&";
                }
                parameterString = $"{parameterString}{additionalParameters}";
            }
            var tripRequestAdditionalParameters = AppConfig.Instance.EfaConfigs[profileName].TripRequest_AdditionalParameters;
            if (tripRequestAdditionalParameters != null)
            {
                if (!parameterString.EndsWith("&"))
                {
                    parameterString = $"{parameterString}&";
                }
                parameterString = $"{parameterString}{tripRequestAdditionalParameters}";
            }

            // These searches cover the whole string, including parts that the customizer and
            // config added.
            if (parameterString.Contains("trITDepMOTvalue101"))
            {
                parameterString = $"{parameterString}&";
                parameterString = $"{parameterString}trITDepMOT=101";
            }

            if (parameterString.Contains("trITArrMOTvalue101"))
            {
                parameterString = $"{parameterString}&";
                parameterString = $"{parameterString}trITArrMOT=101";
            }

            if (!parameterString.EndsWith("&"))
            {
                parameterString = $"{parameterString}&";
            }
            // The tick count makes each body unique.
            parameterString = $"{parameterString}itdLPxx_timestamp=" + DateTime.Now.Ticks;

            // Only spaces are escaped; other characters in the values are sent as they are.
            parameterString = parameterString.Replace(" ", "%20");
            var content = new StringContent(parameterString);
            // Clearing the headers drops the text/plain content type that StringContent sets by
            // default.
            content.Headers.Clear();
            return content;
        }

        /// <summary>
        /// No response data is handled here; the listener is only called while the request is still
        /// active.
        /// </summary>
        protected override void HandleResponse()
        {
            if (!IsActive)
                return;

            if (!IsActive)
                return;

            if (HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }

        public void Start()
        {
            // A request that is still running is aborted before caching is turned off and a new
            // request is sent.
            if(IsActive)
            {
                Abort();
            }
            IsNoCache = true;
            Request();
        }
    }
}
