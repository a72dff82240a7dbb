namespace Com.Evletro.Common.Efa.Content
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Com.Evletro.Common.Efa.Basic;
    using Com.Evletro.Common.Efa.Http;
    using Com.Evletro.Common.Efa.Http.Trip;
    using Com.Evletro.Common.Extensions;
    using Com.Evletro.Common.Http;
    using Com.Evletro.Common.Profile;
    using Com.Evletro.Common.Util;

    /// <summary>
    /// Request a set of trips with a helper, specified by parameters.
    /// </summary>
    public class TripHelper : IHttpListener, IEFAResponseListener
    {
        private bool _isAborted;

        private Odv _lastDestination;

        private bool _lastIsArrival;

        private Odv _lastOrigin;

        private long _lastTimestamp;

        private List<ViaPoint> _lastVias;

        private List<Trip> _trips = new List<Trip>();

        private List<Trip> _tripsOfLastRequest = new List<Trip>();

        private OdvRepairer _odvRepairer;

        private TripHelperListener _listener;

        private CancellationTokenSource _timeoutTimerToken;

        private CancellationTokenSource _cancelLoadLastTripsToken;

        private TripRequest _tripRequest = null;

        private MessageContainer _efaMessagesOfLastRequest;

        private DateTimeSetting _dts;
        
        public static string TripKeySeperator = "@:";

        public bool DoNotShowTripsBeforeCalcTime { get; set; }

        public AbstractEFAResponseHandler ResponseHandler
        {
            get
            {
                if (_tripRequest != null)
                {
                    return _tripRequest.EFAResponseHandler;
                }

                return null;
            }
        }

        public bool TripWithAllMOTs { get; set; }

        public string TripCategoryControllerKey { get; set; }

        public List<Trip> Trips => _trips;

        /// <summary>
        /// The list of trips that were only obtained with a specific connection request.
        /// </summary>
        public List<Trip> TripsOfLastRequest => _tripsOfLastRequest;

        /// <summary>EFA messages of the last trip request.</summary>
        public MessageContainer EFAMessagesOfLastRequest => _efaMessagesOfLastRequest;

        /// <summary>
        /// Current EfaConfig the tripping uses. Can be overwritten to modify the target EFA server.
        /// Defaults to current active profile.
        /// </summary>
        public AppConfig.EfaConfig EfaConfig { get; set; }

        public bool IsRequestRunning { get; private set; }

        /// <summary>
        /// Possible Listener for the helper.
        /// </summary>
        public TripHelperListener Listener
        {
            get
            {
                return _listener;
            }
            set
            {
                _listener = value;
            }
        }

        public string SettingsAlternativesMode { get; set; }

        /// <summary>
        /// Initializes a new <see cref="TripHelper" /> with a specified listener.
        /// </summary>
        /// <param name="listener">Listener for the trip helper.</param>
        /// <param name="efaConfig">Optional, when missing the active efa server from current active profile will be used</param>
        public TripHelper(TripHelperListener listener, Util.AppConfig.EfaConfig efaConfig = null)
        {
            _listener = listener;

            EfaConfig = efaConfig;
            if (EfaConfig == null)
            {
                EfaConfig = ProfileManager.Instance.GetActiveEfa();
            }
        }

        /// <summary>
        /// The finalizer drops the listener and stops any running request and timer, so no
        /// callbacks reach a collected owner.
        /// </summary>
        ~TripHelper()
        {
            _listener = null;
            if (_tripRequest != null)
            {
                _tripRequest.Abort();
            }

            if (_timeoutTimerToken != null)
            {
                _timeoutTimerToken.Cancel();
            }

            _trips.Clear();
        }

        /// <summary>
        /// Checks if the last request was sent with at least one mobility option (PT restrictions) enabled.
        /// </summary>
        /// <returns>True if at least one parameter is enabled; False if all parameters are disabled, or the parameters couldn't be found</returns>
        public bool AreMobilityOptionsEnabled()
        {
            // Requires a previous request; _tripRequest must not be null. Mobility options count
            // as enabled only when a value list contains the exact string "True".
            Dictionary<string, List<string>> parameters = _tripRequest.AdditionalParameters;
            foreach (string parameter in parameters.Keys)
            {
                List<string> parameterValues = parameters[parameter];
                if (parameter.Equals("noSolidStairs")
                    || parameter.Equals("noEscalators")
                    || parameter.Equals("noElevators")
                    || parameter.Equals("wheelchair"))
                {
                    if (parameterValues.Contains("True"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if the last request was sent with any pr options enabled.
        /// </summary>
        /// <returns>True if at least one parameter is enabled; False if all parameters are disabled, or the parameters couldn't be found</returns>
        public bool ArePROptionsEnabled()
        {
            Dictionary<string, List<string>> parameters = _tripRequest.AdditionalParameters;
            foreach (string parameter in parameters.Keys)
            {
                // Park and ride counts as enabled only when the first value is "1". An empty value
                // list throws.
                if (parameter.Equals("useParkRide")
                    && parameters[parameter][0].Equals("1"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if the last request was sent with any br options enabled.
        /// </summary>
        /// <returns>True if at least one parameter is enabled; False if all parameters are disabled, or the parameters couldn't be found</returns>
        public bool AreBROptionsEnabled()
        {
            Dictionary<string, List<string>> parameters = _tripRequest.AdditionalParameters;
            foreach (string parameter in parameters.Keys)
            {
                if (parameter.Equals("useBikeRide")
                    && parameters[parameter][0].Equals("1"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if the last request was sent with at least one mobility restriction (MOT) type disabled.
        /// </summary>
        /// <returns>True if at least one parameter is enabled; False if all parameters are disabled, or the parameters couldn't be found</returns>
        public bool AreMOTsExcluded()
        {
            Dictionary<string, List<string>> parameters = _tripRequest.AdditionalParameters;
            foreach (string parameter in parameters.Keys)
            {
                // Any key starting with exclMOT_ and having a first value of "1" counts as an
                // excluded means of transport.
                if ((parameter.StartsWith("exclMOT_"))
                    && parameters[parameter][0].Equals("1"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the trips of the helper.
        /// This also removes the messages and the TripsOfLastRequest
        /// </summary>
        public void ClearTrips()
        {
            _trips.Clear();
            _efaMessagesOfLastRequest = null;
            _tripsOfLastRequest.Clear();
        }
        
        /// <summary>
        /// Last server contact (UTC) time in milliseconds.
        /// </summary>
        public long LastServerContact 
        { 
            // Throws when no request has been made yet.
            get { return _tripRequest.LastServerContact; }
        }
                
        /// <summary>
        /// Returns the GET parameters of the last request
        /// </summary>
        /// <returns>trip parameters</returns>
        public string GetLastTripParameters()
        {
            string parameters = "";
            if (_tripRequest != null)
            {
                string url = _tripRequest.GetUrl();
                // The returned text includes the leading '?'. A URL without '?' throws.
                parameters = url.Substring(url.IndexOf("?"));
            }
            
            return parameters;
        }

        /// <summary>
        /// Gets last results timestamp.
        /// </summary>
        /// <returns>The last results timestamp.</returns>
        /// <param name="origin">Origin.</param>
        /// <param name="destination">Destination.</param>
        public long GetLastTripResultStamp(Odv origin, Odv destination)
        {
            long stamp = -1;
            try
            {
                string originKey = origin.GetParameterString("origin");
                string destinationKey = destination.GetParameterString("destination");
                string key = originKey + ";" + destinationKey;

                if (ProfileManager.Instance.HasAppSetting(key))
                {
                    // The separator array repeats "#", so this effectively splits on every single
                    // '#' and drops the empty pieces. For example, "12345####xml" gives two parts.
                    // Any other number of parts leaves the stamp at -1.
                    string[] response = ProfileManager.Instance.GetAppSetting(key).ToString().Split(new[] { "#", "#", "#", "#" }, StringSplitOptions.RemoveEmptyEntries);
                    if( response.Length == 2 )
                    {
                        stamp = long.Parse(response[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }

            return stamp;
        }

        /// <summary>
        /// Gets last results timestamp.
        /// </summary>
        /// <returns>The last results timestamp.</returns>
        /// <param name="origin">Origin.</param>
        /// <param name="destination">Destination.</param>
        public long GetLastTripResultStamp(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            long stamp = -1;
            try
            {
                string key = GetLastTripResultKey(origin, destination, vias);
                if (ProfileManager.Instance.HasLastTripResult(key))
                {
                    // A stored result has the form "<timestamp>####<response text>"; the first
                    // part is the stamp. A parse failure is logged and -1 is returned.
                    string[] response = ProfileManager.Instance.GetLastTripResults(key).Split(new[] { "####" }, StringSplitOptions.RemoveEmptyEntries);
                    if( response.Length != 0 )
                    {
                        stamp = long.Parse(response[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }

            return stamp;
        }

        /// <summary>
        /// Whether there are Last Results associated with the given origin and destination.
        /// </summary>
        /// <param name="origin">Origin.</param>
        /// <param name="destination">Destination.</param>
        public bool IsLastResultStored(Odv origin, Odv destination)
        {
            if (origin == null || destination == null)
            {
                return false;
            }

            // Uses the key without vias, so it matches only what UpdateLastTripResults saves for
            // routes without vias.
            string key = GetLastTripResultKey(origin, destination, null);

            return ProfileManager.Instance.HasLastTripResult(key);
        }

        /// <summary>
        /// Whether there are Last Results (including vias) associated with the given origin and destination.
        /// </summary>
        /// <param name="origin">Origin.</param>
        /// <param name="destination">Destination.</param>
        /// <param name="vias">Current vias to add to key.</param>
        public bool IsLastResultStored(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            // A null vias list returns false instead of falling back to the key without vias.
            if (origin == null || destination == null || vias == null)
            {
                return false;
            }

            string key = GetLastTripResultKey(origin, destination, vias);
            return ProfileManager.Instance.HasLastTripResult(key);
        }

        public bool IsShortWalkDurationSet()
        {
            Dictionary<string, List<string>> parameters = _tripRequest.AdditionalParameters;
            try
            {
                // A missing key or a non-numeric value ends up in the catch and yields false.
                List<string> setValues = parameters["trITMOTvalue100"];
                if (setValues.Count > 0)
                {
                    int currentSetValue = int.Parse(setValues[0]);
                    if (currentSetValue < 60)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catch this exc so we return false if something goes wrong
            }

            return false;
        }

        /// <summary>
        /// Loads the last calculated trips associated to the given origin and destination. Triggers events.
        /// </summary>
        /// <param name="origin">Origin.</param>
        /// <param name="destination">Destination.</param>
        /// <param name="vias">Current vias to account for in key.</param>
        public void LoadLastTripResults(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            // Each load gets a new token, so CancelLoadLastTrips cancels only the most recent
            // load. Cancelling before the task starts skips it entirely; a running task is not
            // interrupted.
            _cancelLoadLastTripsToken = new CancellationTokenSource();
            CancellationToken token = _cancelLoadLastTripsToken.Token;
            Task.Run(() =>
                {
                    try
                    {
                        string key = GetLastTripResultKey(origin, destination, vias);
                        string lastTripResult = ProfileManager.Instance.GetLastTripResults(key);
                        // A missing cache entry still finishes with null messages, so the listener
                        // always gets a completion or an error.
                        if (string.IsNullOrEmpty(lastTripResult))
                        {
                            if (_listener != null)
                            {
                                // No last results
                                _listener.OnTripRequestFinished(null);
                            }
                        }
                        else
                        {
                            // response[0] holds the timestamp written by UpdateLastTripResults and
                            // response[1] holds the stored server response text.
                            string[] response = lastTripResult.Split(new[] { "####" }, StringSplitOptions.RemoveEmptyEntries);
                            _lastOrigin = origin;
                            _lastDestination = destination;
                            _lastVias = vias;

                            _tripRequest = new TripRequest(origin, destination, this);
                            _tripRequest.EfaConfig = EfaConfig;

                            if (vias != null)
                            {
                                foreach (ViaPoint via in vias)
                                {
                                    _tripRequest.AddViaPoint(via);
                                }
                            }

                            // On Schedule needs this, rather than only relying on Calctime.
                            _tripRequest.SetCalcTime(long.Parse(response[0]), false);

                            List<Trip> obj = new List<Trip>();
                            TripResponseHandler handler = new TripResponseHandler(obj);
                            byte[] xmlBytes = null;
                            try
                            {
                                xmlBytes = GetXMLEncoding().GetBytes(response[1]);
                            }
                            catch (Exception ex)
                            {
                                EvletroLogger.e("Failed to load last trips bytes");
                            }

                            // For testing purpose.
                            long startParsing = DateTime.Now.Ticks / 10000;

                            OnParsingStarting();
                            // The stored text is encoded with the same XML encoding used when it
                            // was saved, so the parser reads back the original bytes.
                            HttpRequest.ParseXmlResponse(xmlBytes, handler);

                            foreach (Trip trip in obj)
                            {
                                // Realtime data from the cached response is stale, so it is
                                // stripped before each trip is published.
                                trip.ClearRealTime();

                                OnNewObjectParsed(handler, trip);
                            }

                            long stopParsing = DateTime.Now.Ticks / 10000;
                            EvletroLogger.v("Request parsing of saved trip took " + (stopParsing - startParsing).ToString() + "ms.");

                            if (_listener != null)
                            {
                                _listener.OnTripRequestFinished(handler.EFAMessages);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        EvletroLogger.e(exc);

                        if (_listener != null)
                        {
                            // Any failure while reading the cache is reported as a parsing error
                            // with HTTP status 0.
                            _listener.OnTripError(new TripHelper.TripError()
                            {
                                EvletroHttpStatusCode = EvletroHttpStatus.ParsingError,
                                HttpStatusCode = 0,
                            });
                        }
                    }
                }
                , token
            );
        }

        public void CancelLoadLastTrips()
        {
            if (_cancelLoadLastTripsToken != null)
            {
                _cancelLoadLastTripsToken.Cancel();
            }
        }

        /// <summary>
        /// Parses a given response text as if the server had sent it; each trip reaches
        /// OnNewObjectParsed through the handler's listener.
        /// </summary>
        public void FakeTripRequest(string tripResponse)
        {
            TripResponseHandler handler = new TripResponseHandler(new List<Trip>());
            handler.Listener = this;
            byte[] xmlBytes = null;
            try
            {
                xmlBytes = Encoding.UTF8.GetBytes(tripResponse);
            }
            catch (Exception e)
            {
            }

            try
            {
                HttpRequest.ParseXmlResponse(xmlBytes, handler);
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);

                _listener.OnTripError(new TripHelper.TripError()
                {
                    EvletroHttpStatusCode = EvletroHttpStatus.ParsingError,
                    HttpStatusCode = 0
                });
                return;
            }

            if (_listener != null)
            {
                _listener.OnTripRequestFinished(handler.EFAMessages);
            }
        }

        /// <summary>
        /// Determines whether this instance is ready to use.
        /// </summary>
        /// <returns>true if this instance is ready to use; otherwise, false.</returns>
        public bool IsReadyToUse()
        {
            // Ready once a request exists and the route is known; paging methods throw otherwise.
            return _tripRequest != null
                    && _lastOrigin != null
                    && _lastDestination != null;
        }

        #region Listener methods

        public void OnAborted(HttpRequest request)
        {
            // Last request failed, probably due to network problems or erroneous response from server or timeout.
            if (!_isAborted && ReferenceEquals(request, _tripRequest))
            {
                if (_listener != null)
                {
                    IsRequestRunning = false;

                    if (_timeoutTimerToken != null)
                    {
                        _timeoutTimerToken.Cancel();
                    }

                    _listener.OnTripError(new TripHelper.TripError()
                    {
                        EvletroHttpStatusCode = request.EvletroHttpStatusCode,
                        HttpStatusCode = request.HttpStatusCode
                    });
                }
            }
        }

        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject) // Called when there is an EFA Trip parse happening.
        {
            OnContentUpdate(_tripRequest, newObject);
        }

        public void OnParsingStarting()
        {
        }

        public void OnContentUpdate(HttpRequest source, object newContent) // The first trip comes here.
        {
            // After Abort, late results from the aborted request are ignored until
            // StartTimeoutTimer clears the flag on the next request.
            if (_isAborted)
            {
                return;
            }

            // Content from a request other than the current _tripRequest is ignored, so a replaced
            // request cannot add trips to the new result set.
            if (newContent is Trip && ReferenceEquals(source, _tripRequest))
            {
                _lastTimestamp = DateTime.Now.Ticks / 10000;
                
                // The first trip that arrives stops the timeout, so a slow but answering server
                // does not raise a timeout error.
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }

                //determine what to do with first and last trip when storing trips is deactivated (on Schedule Feature)
                if (_listener != null && AppConfig.Instance.TripRequest_StoreLastAndFirstTrips)
                {
                    var newTrip = (Trip) newContent;
                    _trips.Add(newTrip);
                    _tripsOfLastRequest.Add(newTrip);
                    _listener.OnNewTrip(newTrip);
                }
                else
                {
                    var tripRequest = (TripRequest) source;
                    string tag = (string) tripRequest.Tag;
                    var newTrip = (Trip) newContent;
                    if ((tag == null) || (!tag.Equals("LastTripRequest", StringComparison.OrdinalIgnoreCase) &&
                                          !tag.Equals("FirstTripRequest", StringComparison.OrdinalIgnoreCase)))
                    {
                        _trips.Add(newTrip);
                        _tripsOfLastRequest.Add(newTrip);
                    }

                    _listener?.OnNewTrip(newTrip);
                }
            }
        }

        public void OnResponseReceived(HttpRequest request) // Full trip response handler ends here.
        {
            if (_isAborted)
            {
                return;
            }
            
            // Error handling if there is an EFA error
            if (ReferenceEquals(request, _tripRequest) && CheckForEfaErrors(request))
            {
                IsRequestRunning = false;

                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }
            else if (ReferenceEquals(request, _tripRequest) && _listener != null)
            {
                IsRequestRunning = false;

                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }

                // Fallback chain for RequestTripsAndTryDifferentSettings, tried only while no trip
                // has arrived. WalkDuration moves on to MOTs if any exclMOT_ parameter is set,
                // otherwise to MobilityRestrictions if a mobility option is set. MOTs moves on to
                // MobilityRestrictions. Each step returns before the listener is told the request
                // finished, so OnTripRequestFinished fires only for the last attempt.
                if (SettingsAlternativesMode != null && _trips.Count == 0)
                {
                    if (SettingsAlternativesMode.Equals("WalkDuration"))
                    {
                        if (AreMOTsExcluded())
                        {
                            SettingsAlternativesMode = "MOTs";
                            RequestTripWithAllMOTs();
                            return;
                        }
                        else if (AreMobilityOptionsEnabled())
                        {
                            SettingsAlternativesMode = "MobilityRestrictions";
                            RequestTripWithoutMobilityOptions();
                            return;
                        }
                    }
                    else if (SettingsAlternativesMode.Equals("MOTs"))
                    {
                        if (AreMobilityOptionsEnabled())
                        {
                            SettingsAlternativesMode = "MobilityRestrictions";
                            RequestTripWithoutMobilityOptions();
                            return;
                        }
                    }
                }

                // Sorts the collected trips by realtime departure, earliest first, using the
                // millisecond difference as the comparison result. For example, 08:05 against
                // 08:03 gives 120000, a positive value, so the 08:03 trip comes first.
                // RequestLaterTrips relies on this order because it reads the last element as the
                // latest departure.
                _trips.Sort((t1, t2) => ((int)(t1.RealtimeDepartureStamp - t2.RealtimeDepartureStamp)));
                _efaMessagesOfLastRequest = request.EFAMessages;
                _listener.OnTripRequestFinished(request.EFAMessages);

                // In order to load later.
                // Only store and existing results. So AbstractTripController is responsible
                // for storing results when no trips are there
				if (_trips != null && _trips.Count > 0)
                {
                    // Routes with vias use the via-aware key; routes without vias use the plain
                    // key, so each variant is cached separately.
                    if (_lastVias != null && _lastVias.Count > 0)
                    {
                        UpdateLastTripResults(_lastOrigin, _lastDestination, _lastVias, request);
                    }
                    else
                    {
                        UpdateLastTripResults(_lastOrigin, _lastDestination, request);
                    }
                }
            }
        }

        private bool CheckForEfaErrors(HttpRequest request)
        {
            List<Odv> repairOdvs = new List<Odv>();
            if (request.EFAErrors.ContainsOriginInvalidError())
            {
                repairOdvs.Add(_lastOrigin);
            }

            if (request.EFAErrors.ContainsDestinationInvalidError())
            {
                repairOdvs.Add(_lastDestination);
            }

            if (request.EFAErrors.ContainsViaInvalidError())
            {
                // There should only be one via for our case
                repairOdvs.Add(_lastVias[0].Point);
            }

            // Any invalid origin, destination or via takes priority over the invalid-date check.
            // Returning true keeps OnResponseReceived from finishing normally while the repair
            // runs.
            if (repairOdvs.Count > 0)
            {
                // Repair a Odv that triggered error 4006 or 4007
                _odvRepairer = new OdvRepairer();
                _odvRepairer.TryToRepairOdv(repairOdvs);
                _odvRepairer.OdvRepairingFinished += OdvRepairingFinished;

                // It could be that even after repairing the error 4006 or 4007 appears again
                // In this case the user gets prompted the Efa error specific to this situation.
                return true;
            }
            else if (request.EFAErrors.ContainsInvalidDateError())
            {
                ShowInvalidDateError();
                return true;
            }

            return false;
        }

        private void ShowInvalidDateError()
        {
            if (_listener != null)
            {
                _listener.OnTripError(new TripHelper.TripError()
                {
                    EvletroHttpStatusCode = EvletroHttpStatus.InvalidDate,
                    HttpStatusCode = 0
                });
            }
        }

        private void OdvRepairingFinished(object sender, List<KeyValuePair<Odv, Odv>> repairedOdvs)
        {
            // The handler detaches itself on its first call, so each repair produces at most one
            // retry or one error.
            _odvRepairer.OdvRepairingFinished -= OdvRepairingFinished;

            // There could again be the possibility that even after the repairing the "name_sf" param
            // is empty and therefore error 4006 appears again
            // In this case the user gets prompted the Efa error specific to this situation.
            List<Odv> invalidOdvsAfterRepairing = new List<Odv>();
            foreach (var pair in repairedOdvs)
            {
                // A null value means the stop could not be repaired. Any such stop turns the
                // outcome into an error prompt instead of a retry.
                if (pair.Value == null)
                {
                    invalidOdvsAfterRepairing.Add(pair.Key);
                }
            }

            if (invalidOdvsAfterRepairing.Count > 0)
            {
                if (_listener != null)
                {
                    ErrorAssistantParameters errorParams = new ErrorAssistantParameters();
                    errorParams.Header = I18n.I18n.Get("Error_InvalidOdv_Header");
                    errorParams.Description = I18n.I18n.Get("Error_InvalidOdvTrip_Description");
                    foreach (Odv odv in invalidOdvsAfterRepairing)
                    {
                        string additionalDescription = "\n" + "   - " + odv.FullName;
                        errorParams.Description += additionalDescription;
                    }

                    errorParams.Actions = new List<Action>();
                    errorParams.ActionLabels = new List<string>();

                    // Option for cleaning entries from history that were invalid
                    Action action1 = () =>
                    {
                        Odv newOrigin = _lastOrigin;
                        Odv newDestination = _lastDestination;

                        List<ViaPoint> newVias = _lastVias;

                        // Builds the repaired connection only to identify the history entry to
                        // clean. Via points are changed in place on the shared _lastVias list.
                        foreach (KeyValuePair<Odv, Odv> pair in repairedOdvs)
                        {
                            if (newOrigin.EqualsForEFA(pair.Key) && pair.Value != null)
                            {
                                newOrigin = pair.Value;
                            }

                            if (newDestination.EqualsForEFA(pair.Key) && pair.Value != null)
                            {
                                newDestination = pair.Value;
                            }

                            if (newVias != null && newVias.Count > 0)
                            {
                                foreach (ViaPoint via in newVias)
                                {
                                    if (via.Point.EqualsForEFA(pair.Key) && pair.Value != null)
                                    {
                                        via.Point = pair.Value;
                                    }
                                }
                            }
                        }

                        FavouriteConnection fc = new FavouriteConnection(newOrigin, newDestination, newVias);
                        OdvRepairer repairer = new OdvRepairer();
                        repairer.CleanSingleTripHistoryEntry(fc);
                    };
                    errorParams.Actions.Add(action1);
                    errorParams.ActionLabels.Add(I18n.I18n.Get("OdvRepair_CleanSingleHistoryEntry"));

                    Action action2 = () =>
                    {
                        OdvRepairer repairer = new OdvRepairer();
                        repairer.CleanEntireTripHistory(invalidOdvsAfterRepairing);
                        repairer.CleanDepartureHistoryEntries(invalidOdvsAfterRepairing);
                    };
                    errorParams.Actions.Add(action2);
                    errorParams.ActionLabels.Add(I18n.I18n.Get("OdvRepair_CleanEntireHistory"));

                    Action action3 = () =>
                    {
                        // Do Nothing
                    };
                    errorParams.Actions.Add(action3);
                    errorParams.ActionLabels.Add(I18n.I18n.Get("OdvRepair_KeepEntry"));

                    // All three actions leave the page after the button is pressed; the third
                    // action intentionally does nothing.
                    errorParams.GoBackAfterButtonClick = true;

                    _listener.OnTripError(new TripHelper.TripError()
                    {
                        EvletroHttpStatusCode = EvletroHttpStatus.OdvCorrupt,
                        HttpStatusCode = 0,
                        ErrorAssistantParameters = errorParams
                    });
                }
            }
            else
            {
                // Every pair here has a non-null value, so the repaired stops replace the stored
                // ones before the original request is repeated.
                foreach (KeyValuePair<Odv, Odv> pair in repairedOdvs)
                {
                    if (pair.Key.EqualsForEFA(_lastOrigin))
                    {
                        _lastOrigin = pair.Value;
                    }

                    if (pair.Key.EqualsForEFA(_lastDestination))
                    {
                        _lastDestination = pair.Value;
                    }

                    if (_lastVias != null)
                    {
                        foreach (ViaPoint via in _lastVias)
                        {
                            if (via.Point.EqualsForEFA(pair.Key))
                            {
                                via.Point = pair.Value;
                            }
                        }
                    }
                }

                // Repeats the original search with the repaired stops and the stored time and
                // arrival flag. This also clears the trips and SettingsAlternativesMode.
                RequestTrips(_lastOrigin, _lastDestination, _lastTimestamp, _lastIsArrival, _lastVias);
            }
        }
        #endregion

        /// <summary>
        /// Removes the unused last trip results from the app settings in the system. Every last
        /// trip results that is saved in a setting but is not linked to any favourite or history
        /// trip connection shall be removed.
        /// </summary>
        protected void RemoveUnusedLastTripResults()
        {
            string[] keys = ProfileManager.Instance.GetAppSettingKeys();
            for (int i = 0; i < keys.Length; i++)
            {
                try
                {
                    string tripKey = keys[i];
                    // Only settings whose keys contain both "origin" and "destination" are treated
                    // as cached trip results; all other settings are skipped.
                    if (tripKey.Contains("origin") == false || tripKey.Contains("destination") == false)
                    {
                        continue;
                    }

                    // Key parts are split on ';': the first is the origin, the last the
                    // destination, and any in between are vias.
                    string[] odvParts = tripKey.Split(';');
                    string originKey = odvParts[0];
                    String[] viaKeyArray = null;
                    if (odvParts.Length > 2)
                    {
                        viaKeyArray = new string[odvParts.Length - 2];
                        for (int j = 1; j < odvParts.Length - 2; j++)
                        {
                            viaKeyArray[j - 1] = odvParts[j];
                        }
                    }

                    string destinationKey = odvParts[odvParts.Length - 1];

                    bool relatedResultFound = false;
                    List<FavouriteConnection> historyTrips = ProfileManager.Instance.GetLastTrips();
                    foreach (FavouriteConnection fc in historyTrips)
                    {
                        string originHistoryKey = fc.Origin.GetParameterString("origin");
                        if ((fc.Vias == null && viaKeyArray != null) || (fc.Vias != null && viaKeyArray == null) ||
                            (fc.Vias.Count != viaKeyArray.Length))
                        {
                            continue;
                        }

                        bool compareViaParameters = true;
                        if (fc.Vias != null)
                        {
                            for (int j = 0; j < fc.Vias.Count; j++)
                            {
                                if (!viaKeyArray[j].Equals(fc.Vias[j].Point.GetParameterString("via" + (j + 1)) + "|" +
                                                          fc.Vias[j].Mot + "|" + fc.Vias[j].InterchangeDuration))
                                {
                                    compareViaParameters = false;
                                    break;
                                }
                            }
                        }

                        string destinationHistoryKey = fc.Destination.GetParameterString("destination");
                        if (originHistoryKey.Equals(originKey) && destinationHistoryKey.Equals(destinationKey) &&
                            compareViaParameters)
                        {
                            relatedResultFound = true;
                            break;
                        }
                    }

                    // Favourite connections are compared by origin and destination only, without
                    // vias.
                    if (relatedResultFound == false)
                    {
                        List<FavouriteConnection> favouriteTrips = ProfileManager.Instance.GetFavouriteTrips();
                        foreach (FavouriteConnection fc in favouriteTrips)
                        {
                            string originHistoryKey = fc.Origin.GetParameterString("origin");
                            string destinationHistoryKey = fc.Destination.GetParameterString("destination");
                            if (originHistoryKey.Equals(originKey) && destinationHistoryKey.Equals(destinationKey))
                            {
                                relatedResultFound = true;
                                break;
                            }
                        }
                    }

                    if (relatedResultFound == false)
                    {
                        // A key matching no history or favourite connection is deleted. An error
                        // on one key is logged and the loop continues with the next.
                        ProfileManager.Instance.RemoveAppSetting(tripKey);
                    }
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(exc);
                }
            }
        }

        public bool RequestEarlierTrips(int count, Line excludedLine = null, string tripCategoryKey = "")
        {
            // Paging needs a previous search, because it reuses the stored route and vias.
            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            if (_trips.Count == 0)
            {
                return false;
            }

            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // Clear the trips of last request
            _efaMessagesOfLastRequest = null;
            _tripsOfLastRequest.Clear();

            // Request a number of n trips arriving one minute before the earliest arrival time of the current trips
            long earliestArrivalStamp = _trips[0].RealtimeArrivalStamp;
            foreach (Trip trip in _trips)
            {
                if (trip.RealtimeArrivalStamp < earliestArrivalStamp)
                {
                    earliestArrivalStamp = trip.RealtimeArrivalStamp;
                }
            }

            // Steps one minute back from the earliest realtime arrival and sends it as an arrival
            // time. For example, an earliest arrival of 08:30:00 gives 08:29:00, so the new
            // results arrive before the trips already shown.
            long newTimestamp = earliestArrivalStamp - 60 * 1000;

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            _tripRequest.NumberOfTrips = count;

            // Requests results in one time direction only, so paging does not return trips from
            // the other side of the reference time.
            _tripRequest.AddOrReplaceAdditionalParamenter("calcOneDirection", "1");

            if ("Multimodal".Equals(tripCategoryKey))
            {
                foreach (string param in ModeSharingManager.Instance.GetEfaTripAdditionalParameters())
                {
                    _tripRequest.AddAdditionalParamenter("msMacro_" + param, "true");
                }
            }

            // Add parameters like "mobility options", "max walk duration to nearest stop", etc. from the app settings.
            ProfileManager.Instance.AddTripParameter(_tripRequest.AdditionalParameters);
            FilterExcludeMotdParams(_tripRequest.AdditionalParameters);
            AddParametersForExcludedLine(excludedLine, _tripRequest.AdditionalParameters);
            _tripRequest.SetCalcTime(newTimestamp, true);
            _tripRequest.Start();

            StartTimeoutTimer();

            return true;
        }

        private void FilterExcludeMotdParams(Dictionary<string, List<string>> parameters)
        {
            // When TripWithAllMOTs is set, every exclMOT_ key added from the app settings is
            // dropped, so no means of transport is excluded. The filtered dictionary replaces the
            // request's parameters.
            if (TripWithAllMOTs)
            {
                var newParams = new Dictionary<string, List<string>>();
                foreach (string key in parameters.Keys)
                {
                    if (!key.StartsWith("exclMOT_"))
                    {
                        newParams.AddOrReplace(key, parameters[key]);
                    }
                }

                _tripRequest.AdditionalParameters = newParams;
            }
        }

        /// <summary>
        /// Requests the first trip on the day. Works basically the same way as RequestEarlierTrip.
        /// </summary>
        /// <param name="endOfTheDayHour">Calctime-Hour. When the former day "ends".</param>
        /// <param name="endOfTheDayMinute">Calctime-Minute. When the former day "ends".</param>
        /// <returns></returns>
        public bool RequestFirstTrip(int endOfTheDayHour, int endOfTheDayMinute, Line excludedLine = null)
        {
            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            // Without a current trip there is no reference day, so nothing is requested.
            if (_trips.Count == 0)
            {
                return false;
            }

            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // Clear the trips of last request
            _efaMessagesOfLastRequest = null;
            _tripsOfLastRequest.Clear();

            // First determine the start of the day according to the arrival time of the current trip
            _lastTimestamp = DateTime.Now.Ticks / 10000;

            Trip lastTrip = _trips[0];
            // Stamps are in milliseconds, while DateTime ticks are 100 ns, hence the factor of
            // 10000. The stamps in this class come from DateTime.Now.Ticks / 10000, so they count
            // milliseconds from DateTime's own epoch and not Unix time.
            DateTime arrivalDateTime = new DateTime(lastTrip.RealtimeArrivalStamp * 10000);
            _dts = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
            var year = (_dts != null && _dts.Date != null && _dts.Time != null) ? _dts.Date.Value.Year : DateTime.Now.Year;
            var month = (_dts != null && _dts.Date != null && _dts.Time != null) ? _dts.Date.Value.Month : DateTime.Now.Month;
            var day = (_dts != null && _dts.Date != null && _dts.Time != null) ? _dts.Date.Value.Day : DateTime.Now.Day;

            // The calc time is built from the date of the global DateTimeSetting, but only when it
            // has both a date and a time; otherwise today's date is used. The hour and minute come
            // from the end-of-day arguments, and the seconds and milliseconds from the first
            // trip's arrival. For example, with 03:00 the request departs at 03:00 on the chosen
            // day.
            arrivalDateTime = new DateTime(year, month, day, endOfTheDayHour, endOfTheDayMinute, arrivalDateTime.Second, arrivalDateTime.Millisecond, arrivalDateTime.Kind);
            long calcTime = arrivalDateTime.Ticks / 10000;

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            // First, last and normal searches copy the session requirement; earlier and later
            // paging does not set it.
            _tripRequest.RequiresEFASession = EfaConfig.RequiresSession;

            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            _tripRequest.NumberOfTrips = 1;

            _tripRequest.AddOrReplaceAdditionalParamenter("calcOneDirection", "1");

            // Only consider public transport trips 
            if (_tripRequest.AdditionalParameters.ContainsKey("useProxFootSearch"))
            {
                _tripRequest.AdditionalParameters.Remove("useProxFootSearch");
            }

            _tripRequest.AddOrReplaceAdditionalParamenter("useProxFootSearch", "0");
            if (_tripRequest.AdditionalParameters.ContainsKey("calcMonoPTTrip"))
            {
                _tripRequest.AdditionalParameters.Remove("calcMonoPTTrip");
            }

            _tripRequest.AddOrReplaceAdditionalParamenter("calcMonoPTTrip", "0");

            // Add parameters like "mobility options", "max walk duration to nearest stop", etc. from the app settings.
            ProfileManager.Instance.AddTripParameter(_tripRequest.AdditionalParameters);
            FilterExcludeMotdParams(_tripRequest.AdditionalParameters);
            AddParametersForExcludedLine(excludedLine, _tripRequest.AdditionalParameters);
            _tripRequest.SetCalcTime(calcTime, false);
            // The tag lets OnContentUpdate keep first and last trips out of _trips when storing
            // them is disabled.
            _tripRequest.Tag = "FirstTripRequest";
            _tripRequest.Start();

            StartTimeoutTimer();

            return true;
        }

        /// <summary>
        /// Requests the last trip on the day.
        /// </summary>
        /// <param name="endOfTheDayHour">Calctime-Hour. When the following day "ends".</param>
        /// <param name="endOfTheDayMinute">Calctime-Minute. When the following day "ends".</param>
        /// <returns></returns>
        public bool RequestLastTrip(int endOfTheDayHour, int endOfTheDayMinute, Line excludedLine = null)
        {
            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            if (_trips.Count == 0)
            {
                return false;
            }

            // Clear the trips of last request
            _efaMessagesOfLastRequest = null;
            _tripsOfLastRequest.Clear();

            _lastTimestamp = DateTime.Now.Ticks / 10000;

            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // First determine the end of the day according to the arrival time of the current trip
            Trip lastTrip = _trips[0];
            DateTime arrivalDateTime = new DateTime(lastTrip.RealtimeArrivalStamp * 10000);
            arrivalDateTime = new DateTime(arrivalDateTime.Year, arrivalDateTime.Month, arrivalDateTime.Day, endOfTheDayHour, endOfTheDayMinute,
                arrivalDateTime.Second, arrivalDateTime.Millisecond, arrivalDateTime.Kind);
            // Moves to the following day's end-of-day moment and sends it as an arrival time. For
            // example, a first trip arriving at 22:10 with an end of day of 03:00 gives 03:00 on
            // the next day, so the server returns the last connection arriving before then.
            arrivalDateTime = arrivalDateTime.AddDays(1.0);
            long calcTime = arrivalDateTime.Ticks / 10000;

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            _tripRequest.RequiresEFASession = EfaConfig.RequiresSession;

            // Set Realtime flag
            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            _tripRequest.NumberOfTrips = 1;

            _tripRequest.AddOrReplaceAdditionalParamenter("calcOneDirection", "1");

            // Only consider public transport trips
            if (_tripRequest.AdditionalParameters.ContainsKey("useProxFootSearch"))
            {
                _tripRequest.AdditionalParameters.Remove("useProxFootSearch");
            }

            _tripRequest.AddOrReplaceAdditionalParamenter("useProxFootSearch", "0");
            if (_tripRequest.AdditionalParameters.ContainsKey("calcMonoPTTrip"))
            {
                _tripRequest.AdditionalParameters.Remove("calcMonoPTTrip");
            }

            _tripRequest.AddOrReplaceAdditionalParamenter("calcMonoPTTrip", "0");

            // Add parameters like "mobility options", "max walk duration to nearest stop", etc. from the app settings.
            ProfileManager.Instance.AddTripParameter(_tripRequest.AdditionalParameters);
            FilterExcludeMotdParams(_tripRequest.AdditionalParameters);
            _tripRequest.SetCalcTime(calcTime, true);
            AddParametersForExcludedLine(excludedLine, _tripRequest.AdditionalParameters);
            _tripRequest.Tag = "LastTripRequest";
            _tripRequest.Start();

            StartTimeoutTimer();

            return true;
        }

        /// <summary>
        /// Requests the specified amout of trip after the current <see cref="Trip"/>.
        /// </summary>
        /// <param name="count">Number of trips.</param>
        /// <returns></returns>
        public bool RequestLaterTrips(int count, Line excludedLine = null, string tripCategoryKey = "")
        {
            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            if (_trips.Count == 0)
            {
                return false;
            }

            // Clear the trips of last request
            _efaMessagesOfLastRequest = null;
            _tripsOfLastRequest.Clear();
            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // Request a number of n trips departing one minute after the departure of the last trip
            long newTimestamp = _trips[_trips.Count - 1].RealtimeDepartureStamp + 60 * 1000;

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            _tripRequest.NumberOfTrips = count;

            _tripRequest.AddOrReplaceAdditionalParamenter("calcOneDirection", "1");

            if ("Multimodal".Equals(tripCategoryKey))
            {
                foreach (string param in ModeSharingManager.Instance.GetEfaTripAdditionalParameters())
                {
                    _tripRequest.AddAdditionalParamenter("msMacro_" + param, "true");
                }
            }

            // Add parameters like "mobility options", "max walk duration to nearest stop", etc. from the app settings.
            ProfileManager.Instance.AddTripParameter(_tripRequest.AdditionalParameters);
            FilterExcludeMotdParams(_tripRequest.AdditionalParameters);
            AddParametersForExcludedLine(excludedLine, _tripRequest.AdditionalParameters);
            _tripRequest.SetCalcTime(newTimestamp, false);
            _tripRequest.Start();

            StartTimeoutTimer();

            return true;
        }

        /// <summary>
        /// Needed for the shifted trip. Requests one connection from the origin of the trip to the destination
        /// of the given partial trip, arriving one minute before the arrival of that partial trip.
        /// The trip itself is <b>not affected.</b>
        /// </summary>
        /// <param name="trip">The trip - once again - will not be affected; only its origin odv is used.</param>
        /// <param name="pt">The partial trip whose destination and arrival time are used.</param>
        /// <param name="excludedLine">
        /// Optional, excludes a specific line from calculated connections.
        /// </param>
        public void RequestShiftedTripEarlier(Trip trip, PartialTrip pt, Line excludedLine = null)
        {
            Odv newOrigin = trip.Origin;
            Odv newDestination = pt.Destination;

            long newTimestamp = pt.ArrivalStamp;
            newTimestamp = newTimestamp - 60 * 1000;

            Dictionary<string, string> whitelist = new Dictionary<string, string>();
            whitelist.AddOrReplace("noAlt", "1");
            whitelist.AddOrReplace("calcOneDirection", "1");
            // Sent as an arrival time one minute before the partial trip's arrival, asking for a
            // single connection with no alternatives.
            RequestTrips(newOrigin, newDestination, newTimestamp, true, null, 1, excludedLine, null, whitelist);
        }

        /// <summary>
        /// Needed for the shifted trip. Requests one connection from the origin of the given partial trip to the
        /// destination of the trip, departing one minute after the departure of that partial trip.
        /// The trip itself is <b>not affected.</b>
        /// </summary>
        /// <param name="trip">The trip - once again - will not be affected; only its destination odv is used.</param>
        /// <param name="pt">The partial trip whose origin and departure time are used.</param>
        /// <param name="excludedLine">
        /// Optional, excludes a specific line from calculated connections.
        /// </param>
        public void RequestShiftedTripLater(Trip trip, PartialTrip pt, Line excludedLine = null)
        {
            Odv newOrigin = pt.Origin;
            Odv newDestination = trip.Destination;

            long newTimestamp = pt.DepartureStamp;
            newTimestamp = newTimestamp + 60 * 1000;

            Dictionary<string, string> whitelist = new Dictionary<string, string>();
            whitelist.AddOrReplace("noAlt", "1");
            whitelist.AddOrReplace("calcOneDirection", "1");
            // Sent as a departure time one minute after the partial trip's departure, with a
            // single connection and no alternatives.
            RequestTrips(newOrigin, newDestination, newTimestamp, false, null, 1, excludedLine, null, whitelist);
        }

        /// <summary>
        /// Requests trips with the given <see cref="Odv" />s and options. The trip history will be cleared.
        /// </summary>
        /// <param name="origin">Origin <see cref="Odv" />.</param>
        /// <param name="destination">Destination <see cref="Odv" />.</param>
        /// <param name="timestamp">A timestamp used as a reference point in time, can be arrival or departure of a trip.</param>
        /// <param name="isArrival">Whether the timestamp defines arrival time.</param>
        /// <param name="vias">List of optional via points.</param>
        /// <param name="numberOfTrips">Number of trips that should be requested. If set to zero (0), the default amount will be used.</param>
        /// <param name="excludedLine">
        /// Optional, excludes a specific line from calculated connections.
        /// </param>
        /// <param name="efa">
        /// Optional, when missing the efa server from current active profile will be used
        /// </param>
        public void RequestTrips(Odv origin, Odv destination, long timestamp, bool isArrival, List<ViaPoint> vias = null, int numberOfTrips = 0, Line excludedLine = null, AppConfig.EfaConfig efa = null, Dictionary<string, string> whitelistParameters = null, List<string> blacklistParameters = null, bool multimodal = false)
        {
            try
            {
                // Aborts the last request
                if (_tripRequest != null && _tripRequest.IsActive)
                {
                    _tripRequest.Abort();
                    if (_timeoutTimerToken != null)
                    {
                        _timeoutTimerToken.Cancel();
                    }
                }

                // Clears the current settings
                SettingsAlternativesMode = null;
                TripWithAllMOTs = false;
                // Starting a new search resets the fallback mode, the all-means-of-transport
                // retry, the trips and the messages, so nothing from the previous route remains.
                ClearTrips();

                // An explicit server configuration applies only to this request; EfaConfig is left
                // unchanged.
                AppConfig.EfaConfig efaConfig = efa;
                if (efaConfig == null)
                {
                    efaConfig = EfaConfig;
                }

                // Stores the last search parameters
                _lastOrigin = origin;
                _lastDestination = destination;
                _lastVias = vias;
                _lastTimestamp = timestamp;
                _lastIsArrival = isArrival;

                // -1 stands for "now". The stored timestamp is set to the current time for later
                // paging, while -1 itself is still passed to SetCalcTime.
                if (_lastTimestamp == -1)
                {
                    _lastTimestamp = DateTime.Now.Ticks / 10000;
                }

                _tripRequest = new TripRequest(origin, destination, this);
                _tripRequest.EfaConfig = efaConfig;

                if (vias != null)
                {
                    foreach (ViaPoint via in vias)
                    {
                        _tripRequest.AddViaPoint(via);
                    }
                }

                _tripRequest.RequiresEFASession = efaConfig.RequiresSession;

                if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
                {
                    if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                    {
                        _tripRequest.UseRealtime = true;
                    }
                    else
                    {
                        _tripRequest.UseRealtime = false;
                    }
                }
                else
                {
                    _tripRequest.UseRealtime = efaConfig.UseRealtime;
                }

                _tripRequest.DoNotShowTripsBeforeCalcTime = DoNotShowTripsBeforeCalcTime;

                // Zero or a negative count keeps the request's default number of trips.
                if (numberOfTrips > 0)
                {
                    _tripRequest.NumberOfTrips = numberOfTrips;
                }

				// Add parameters like "mobility options", "max walk duration to nearest stop", etc. from the app settings.
				_tripRequest.SetCalcTime(timestamp, isArrival);
				// Order matters: app settings first, then the MOT filter, then the excluded line,
				// then the whitelist (which overrides earlier values), then the multimodal macros,
				// and finally the blacklist, which removes keys even if they were whitelisted.
				ProfileManager.Instance.AddTripParameter(_tripRequest.AdditionalParameters);
                FilterExcludeMotdParams(_tripRequest.AdditionalParameters);
                AddParametersForExcludedLine(excludedLine, _tripRequest.AdditionalParameters);

                if (whitelistParameters != null)
                {
                    foreach (String key in whitelistParameters.Keys)
                    {
                        String value = whitelistParameters[key];

                        if (_tripRequest.AdditionalParameters.ContainsKey(key))
                        {
                            _tripRequest.AdditionalParameters.Remove(key);
                        }

                        _tripRequest.AddOrReplaceAdditionalParamenter(key, value);
                    }
                }

                if (multimodal)
                {
                    foreach (string param in ModeSharingManager.Instance.GetEfaTripAdditionalParameters())
                    {
                        _tripRequest.AddAdditionalParamenter("msMacro_" + param, "true");
                    }
                }

                if (blacklistParameters != null)
                {
                    foreach (string key in blacklistParameters)
                    {
                        _tripRequest.AdditionalParameters.Remove(key);
                    }
                }

                // Set just before starting the request; it is cleared on completion, an EFA error
                // or an abort.
                IsRequestRunning = true;
                _tripRequest.Start();

                StartTimeoutTimer();
            }
            catch (Exception ex)
            {
                EvletroLogger.d("Error in Request Trip Task in TripHelper: " + ex.ToString());
            }
        }

        private void AddParametersForExcludedLine(Line excludedLine, Dictionary<string, List<string>> tripAdditionalParameters)
        {

            if (excludedLine != null)
            {
                if (!tripAdditionalParameters.ContainsKey("selLine"))
                {
                    tripAdditionalParameters.Add("selLine", new List<string> { "1" });
                }
                if (!tripAdditionalParameters.ContainsKey("mustExcl"))
                {
                    tripAdditionalParameters.Add("mustExcl", new List<string> { "1" });
                }

                // Exclude this LineElement
                Line editedline = excludedLine.Copy();
                editedline.Direction = "";
                editedline.Project = "";
                editedline.Extension = "";
                // Spaces in the line ID are sent as %20. Direction, project and extension are
                // blanked on a copy, so the exclusion matches the line regardless of those parts
                // and the caller's line is not changed.
                string efaLineId = editedline.EfaLineID.Replace(" ", "%20");
                if (tripAdditionalParameters.ContainsKey("mustExclLine"))
                {
                    tripAdditionalParameters.Remove("mustExclLine");
                }
                tripAdditionalParameters.Add("mustExclLine", new List<string> { efaLineId });

            } else
            {
                // Without an excluded line, any exclusion carried over in the settings is removed,
                // so a previous exclusion does not leak into this request.
                tripAdditionalParameters.Remove("selLine");
                tripAdditionalParameters.Remove("mustExcl");
                tripAdditionalParameters.Remove("mustExclLine");
            }

        }

        public void RequestTripsAndTryDifferentSettings()
        {
            // Starts the fallback chain handled in OnResponseReceived.
            SettingsAlternativesMode = "WalkDuration";
            RequestTripWithLongerWalks();
        }

        public void RequestTripWithAllMOTs()
        {
            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // Clear the trips of last request
            ClearTrips();

            TripWithAllMOTs = true;

            // The previous parameters must be read before _tripRequest is replaced; they are the
            // base for the relaxed request.
            Dictionary<string, List<string>> lastTripAdditionalParameters = _tripRequest.AdditionalParameters;

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            _tripRequest.SetCalcTime(_lastTimestamp, _lastIsArrival);
            Dictionary<string, List<string>> parametersWithoutAllMots = new Dictionary<string, List<string>>();
            foreach (string key in lastTripAdditionalParameters.Keys)
            {
                if (!key.StartsWith("exclMOT_"))
                {
                    parametersWithoutAllMots.AddOrReplace(key, lastTripAdditionalParameters[key]);
                }
            }
            _tripRequest.AdditionalParameters = parametersWithoutAllMots;

            IsRequestRunning = true;
            _tripRequest.Start();

            StartTimeoutTimer();
        }

        public void RequestTripWithLongerWalks()
        {
            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // Clear the trips of last request
            ClearTrips();

            Dictionary<string, List<string>> lastTripAdditionalParameters = _tripRequest.AdditionalParameters;

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            // No calc time -> EFA server sets it on now.
            if (!GlobalDataManager.Instance.HasGlobalValue("DateTimeSetting") || (GlobalDataManager.Instance.HasGlobalValue("DateTimeSetting") && (((DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting")).IsNowSetAsDateTime)))
            {
                // With no DateTimeSetting, or one set to "now", -1 is sent so the server
                // calculates from its current time. Otherwise the stored time is reused.
                _tripRequest.SetCalcTime(-1, _lastIsArrival);
            }
            else
            {
                _tripRequest.SetCalcTime(_lastTimestamp, _lastIsArrival);
            }

            // Copy all parameters but short walks
            Dictionary<string, List<string>> parametersWithoutShortWalkDuration = new Dictionary<string, List<string>>();
            foreach (string key in lastTripAdditionalParameters.Keys)
            {
                if (!key.Equals("trITMOTvalue100"))
                {
                    parametersWithoutShortWalkDuration.AddOrReplace(key, lastTripAdditionalParameters[key]);
                }
            }
            // The walk value is forced to 60. IsShortWalkDurationSet reports values below 60 as
            // short, so this request no longer counts as short.
            parametersWithoutShortWalkDuration.AddOrReplace("trITMOTvalue100", new List<string> { "60" });
            _tripRequest.AdditionalParameters = parametersWithoutShortWalkDuration;

            IsRequestRunning = true;
            _tripRequest.Start();

            StartTimeoutTimer();
        }

        public void RequestTripsWithoutLine(string line)
        {
            // Request trips using the last query with the current vias, excluding the given line

            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            // Aborts the last request and the reset the timer
            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // Clear the trips of last request
            ClearTrips();

            // This dictionary is the previous request's own instance and is modified in place
            // before it is given to the new request.
            Dictionary<string, List<string>> lastTripAdditionalParameters = _tripRequest.AdditionalParameters;
            if (!lastTripAdditionalParameters.ContainsKey("selLine"))
            {
                lastTripAdditionalParameters.AddOrReplace("selLine", new List<string> { "1" });
            }

            if (!lastTripAdditionalParameters.ContainsKey("mustExcl"))
            {
                lastTripAdditionalParameters.AddOrReplace("mustExcl", new List<string> { "1" });
            }

            // Replace white space with '%20'
            line = line.Replace(" ", "%20");

            if (lastTripAdditionalParameters.ContainsKey("mustExclLine"))
            {
                lastTripAdditionalParameters.Remove("mustExclLine");
            }
            lastTripAdditionalParameters.AddOrReplace("mustExclLine", new List<string> { line });

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            _tripRequest.AdditionalParameters = lastTripAdditionalParameters;
            _tripRequest.SetCalcTime(_lastTimestamp, _lastIsArrival);

            IsRequestRunning = true;
            _tripRequest.Start();

            StartTimeoutTimer();
        }

        public void RequestTripWithoutBROptions()
        {
            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // Clear the trips of last request
            ClearTrips();

            Dictionary<string, List<string>> lastTripAdditionalParameters = _tripRequest.AdditionalParameters;

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            _tripRequest.SetCalcTime(_lastTimestamp, _lastIsArrival);
            Dictionary<string, List<string>> parametersWithoutBROptions = new Dictionary<string, List<string>>();
            foreach (string key in lastTripAdditionalParameters.Keys)
            {
                if (!key.Equals("useBikeRide")
                    && !key.Equals("bikeRideDistance")
                    && !key.Equals("bikeRideOptions")
                    && !key.Equals("bikeRideSelection")
                    )
                {
                    parametersWithoutBROptions.AddOrReplace(key, lastTripAdditionalParameters[key]);
                }
            }
            _tripRequest.AdditionalParameters = parametersWithoutBROptions;

            IsRequestRunning = true;
            _tripRequest.Start();

            StartTimeoutTimer();
        }

        public void RequestTripWithoutPROptions()
        {
            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // Clear the trips of last request
            ClearTrips();

            Dictionary<string, List<string>> lastTripAdditionalParameters = _tripRequest.AdditionalParameters;

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            _tripRequest.SetCalcTime(_lastTimestamp, _lastIsArrival);
            Dictionary<string, List<string>> parametersWithoutPROptions = new Dictionary<string, List<string>>();
            foreach (string key in lastTripAdditionalParameters.Keys)
            {
                if (!key.Equals("useParkRide")
                    && !key.Equals("ParkRideUseOnlyFree")
                    && !key.Equals("ParkRideNearStartFromDest")
                    && !key.Equals("parkRideSelection")
                    )
                {
                    parametersWithoutPROptions.AddOrReplace(key, lastTripAdditionalParameters[key]);
                }
            }
            _tripRequest.AdditionalParameters = parametersWithoutPROptions;

            IsRequestRunning = true;
            _tripRequest.Start();

            StartTimeoutTimer();
        }

        public void RequestTripWithoutMobilityOptions()
        {
            if (_tripRequest == null || _lastOrigin == null || _lastDestination == null)
            {
                throw new ArgumentException("No normal trip request was calculated previously!");
            }

            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
                if (_timeoutTimerToken != null)
                {
                    _timeoutTimerToken.Cancel();
                }
            }

            // Clear the trips of last request
            ClearTrips();

            Dictionary<string, List<string>> lastTripAdditionalParameters = _tripRequest.AdditionalParameters;

            _tripRequest = new TripRequest(_lastOrigin, _lastDestination, this);
            _tripRequest.EfaConfig = EfaConfig;

            if (ProfileManager.Instance.HasAppSetting("UseRealtime"))
            {
                if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
                {
                    _tripRequest.UseRealtime = true;
                }
                else
                {
                    _tripRequest.UseRealtime = false;
                }
            }
            else
            {
                _tripRequest.UseRealtime = EfaConfig.UseRealtime;
            }

            if (_lastVias != null)
            {
                foreach (ViaPoint via in _lastVias)
                {
                    _tripRequest.AddViaPoint(via);
                }
            }

            _tripRequest.SetCalcTime(_lastTimestamp, _lastIsArrival);
            Dictionary<string, List<string>> parametersWithoutMobilityOptions = new Dictionary<string, List<string>>();
            foreach (string key in lastTripAdditionalParameters.Keys)
            {
                if (!key.Equals("noSolidStairs")
                    && !key.Equals("noEscalators")
                    && !key.Equals("noElevators")
                    && !key.Equals("wheelchair"))
                {
                    parametersWithoutMobilityOptions.AddOrReplace(key, lastTripAdditionalParameters[key]);
                }
            }
            _tripRequest.AdditionalParameters = parametersWithoutMobilityOptions;

            IsRequestRunning = true;
            _tripRequest.Start();

            StartTimeoutTimer();
        }

        /// <summary>
        /// Starts and resets the trip timeout.
        /// </summary>
        protected void StartTimeoutTimer()
        {
            // Clears the abort flag so callbacks from the new request are processed again. Each
            // request gets a fresh token source, so cancelling it affects only this timeout.
            _isAborted = false;
            _timeoutTimerToken = new CancellationTokenSource();

            Task.Run(async () =>
                    {
                        try
                        {
                            // Cancelling the token makes the delay throw, and the catch swallows
                            // it, so a cancelled timer raises no error. Only an uncancelled delay
                            // aborts the request and reports a timeout.
                            await Task.Delay(TimeSpan.FromMilliseconds(HttpRequest.CONNECTION_TIMEOUT), _timeoutTimerToken.Token).ConfigureAwait(false);
                            if (_tripRequest != null && _tripRequest.IsActive)
                            {
                                _tripRequest.Abort();
                            }

                            if (_listener != null)
                            {
                                _listener.OnTripError(new TripHelper.TripError()
                                {
                                    EvletroHttpStatusCode = EvletroHttpStatus.Timeout,
                                    HttpStatusCode = 0,
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            //nevermind
                        }
                    }
            );
        }

        protected void UpdateLastTripResults(Odv origin, Odv destination, HttpRequest request)
        {
            // Results from the current position are never cached because that origin changes
            // between requests.
            if (origin == null || origin.Type.Equals("current_position"))
            {
                return;
            }

            try
            {
                string key = GetLastTripResultKey(origin, destination, null);
                byte[] response = ((TripRequest)request).Response;
                String trip = null;
                try
                {
                    trip = GetXMLEncoding().GetString(response, 0, response.Length);
                }
                catch (Exception ex)
                {
                    EvletroLogger.e("Error while getting trip response", ex);
                }

                // Stored as "<timestamp>####<response>", the format read back by
                // LoadLastTripResults and GetLastTripResultStamp.
                ProfileManager.Instance.SaveLastTripResults(key, _lastTimestamp.ToString() + "####" + trip);

                // Share with systems, which are not communicating with the ProfileManager
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TripResponse", trip);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }

            // Remove unused entries after looking up the response to prevent clearing
            // the settings when originally the response was not set and the timestamp equals -1.
            // This can happen when fast switching the mode from time table to departure monitor.
            //
            // NOTE: It is a big disadvantage to the support of this mode, of course.
            //       A better solution should be found. Since the long delay with removing the entries
            //       is not acceptable.
            RemoveUnusedLastTripResults();
        }

        protected void UpdateLastTripResults(Odv origin, Odv destination, List<ViaPoint> vias, HttpRequest request)
        {
            if (origin == null || origin.Type.Equals("current_position"))
            {
                return;
            }

            try
            {
                // Also save the full, serialized response, so we can frame our own trip picker, even when user was offline
                // when it was displayed or the basereqeust load failed.
                string key = GetLastTripResultKey(origin, destination, vias);
                byte[] response = ((TripRequest)request).Response;
                String trip = null;
                try
                {
                    trip = GetXMLEncoding().GetString(response, 0, response.Length);
                }
                catch (Exception ex)
                {
                }
                ProfileManager.Instance.SaveLastTripResults(key, _lastTimestamp.ToString() + "####" + trip);

                // Share with systems, which are not communicating with the ProfileManager
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TripResponse", trip);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }

            // Remove unused entries after looking up the response to prevent clearing
            // the settings when originally the response was not set and the timestamp equals -1.
            // This can happen when fast switching the mode from time table to departure monitor.
            //
            // NOTE: It is a big disadvantage to the support of this mode, of course.
            //       A better solution should be found. Since the long delay with removing the entries
            //       is not acceptable.
            RemoveUnusedLastTripResults();
        }

        private string GetLastTripResultKey(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            // The key is the controller key, "@:", then the stops joined by ';', with each via
            // written as point|mot|interchangeDuration. For example, "K@:A;B|0|5;C". A null
            // TripCategoryControllerKey gives a key starting with "@:".
            return TripCategoryControllerKey + TripKeySeperator + GetLastTripResultKeyWithoutControllerKey(origin, destination, vias);
        }

        public static string GetLastTripResultKeyWithoutControllerKey(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            string key = string.Empty;

            // A non-empty StatelessID is preferred over the parameter string unless
            // Odv.IGNORE_STATELESS_ID is set. The same stop can therefore yield a different key
            // depending on that flag.
            if (!Odv.IGNORE_STATELESS_ID && origin.StatelessID != null && origin.StatelessID.Length > 0)
            {
                key += origin.StatelessID + ";";
            }
            else
            {
                key += origin.GetParameterString("origin") + ";";
            }

            if (vias != null && vias.Count > 0)
            {
                int viaCounter = 1;
                foreach (ViaPoint via in vias)
                {
                    if (!Odv.IGNORE_STATELESS_ID && via.Point.StatelessID != null && via.Point.StatelessID.Length > 0)
                    {
                        key += via.Point.StatelessID + "|" + via.Mot + "|" + via.InterchangeDuration + ";";
                    }
                    else
                    {
                        // Via parameter names are numbered from 1 in list order, so reordering the
                        // vias changes the key.
                        key += via.Point.GetParameterString("via" + viaCounter) + "|" + via.Mot + "|" + via.InterchangeDuration + ";";
                    }

                    viaCounter += 1;
                }
            }

            if (!Odv.IGNORE_STATELESS_ID && destination.StatelessID != null && destination.StatelessID.Length > 0)
            {
                key += destination.StatelessID;
            }
            else
            {
                key += destination.GetParameterString("destination");
            }

            return key;
        }

        /// <summary>
        /// Aborts the timeout.
        /// </summary>
        public void Abort()
        {
            // Setting the flag first makes callbacks that are still in flight be ignored.
            _isAborted = true;

            if (_tripRequest != null && _tripRequest.IsActive)
            {
                _tripRequest.Abort();
            }

            if (_timeoutTimerToken != null)
            {
                _timeoutTimerToken.Cancel();
            }
        }

        /// <summary>
        /// Gets the XML encoding encoding.
        /// </summary>
        /// <returns>The XML encoding encoding.</returns>
        protected Encoding GetXMLEncoding()
        {
            // Turns a configured name into a .NET encoding name, for example "ISO_8859_1" into
            // "iso-8859-1". An unknown name throws.
            return Encoding.GetEncoding(EfaConfig.XMLEncoding.ToLower().Replace('_', '-'));
        }

        /// <summary>
        /// Tests, if origin and destination are viable selections by themselves and if they vary.
        /// </summary>
        /// <returns><c>true</c>, if odv selection was viable, <c>false</c> otherwise.</returns>
        /// <param name="origin">Origin.</param>
        /// <param name="destination">Destination.</param>
        /// <param name="vias">Specific vias to test.</param>
        public static bool IsOdvSelectionViable(Odv origin, Odv destination, List<ViaPoint> vias = null)
        {
            if (origin == null || destination == null)
            {
                return false;
            }

            // Origin and destination must differ apart from their names; each via must differ from
            // both ends.
            if (origin.EqualsIgnoreName(destination))
            {
                return false;
            }

            if (vias != null && vias.Count > 0)
            {
                foreach (ViaPoint via in vias)
                {
                    // For origin destination vias assure set odvs are not identical. This might happen if the vias are 
                    // set from the via beam modal page and afterwards the origin or destination is changed.
                    // In that case the change of origin or destination is instantly saved as last results for vias,
                    // but not for the trip beam, since on change we can't tell wether the trip will be calced utlimately.
                    if (origin.EqualsIgnoreName(via.Point) || destination.EqualsIgnoreName(via.Point))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Interface definition for a callback to be invoked when a trip request
        /// has been finished.
        /// </summary>
        public interface TripHelperListener
        {
            /// <summary>
            /// Ons the new trip.
            /// </summary>
            /// <param name="trip">Trip.</param>
            void OnNewTrip(Trip trip);

            /// <summary>
            /// On trip error.
            /// </summary>
            /// <param name="tripError">Trip error.</param>
            void OnTripError(TripHelper.TripError tripError);

            /// <summary>
            /// On trip request finished.
            /// </summary>
            void OnTripRequestFinished(MessageContainer efaMessages);
        }

        /// <summary>
        /// Names of the codes a TripError carries, as the brand's trip page reads them; the same
        /// codes Companion's NetworkEvletroHttpStatusCode names.
        /// </summary>
        public static class EvletroHttpStatusCode
        {
            public const EvletroHttpStatus NO_CONNECTION_ERROR = EvletroHttpStatus.NoNetworkAvailable;
            public const EvletroHttpStatus REQUEST_ERROR = EvletroHttpStatus.ParsingError;
            public const EvletroHttpStatus BAD_REQUEST = EvletroHttpStatus.Http4xx;
            public const EvletroHttpStatus SERVER_ERROR = EvletroHttpStatus.Http5xx;
            public const EvletroHttpStatus ERROR_ASSISTANT_REQUESTED = EvletroHttpStatus.OdvCorrupt;
            public const EvletroHttpStatus INVALID_DATE_ERROR = EvletroHttpStatus.InvalidDate;
        }

        /// <summary>
        /// An error sent to the listener. HttpStatusCode is 0 for errors that do not come from
        /// HTTP, and ErrorAssistantParameters is set only for unrepairable stops.
        /// </summary>
        public class TripError
        {
            public EvletroHttpStatus EvletroHttpStatusCode { get; set; }
            public int HttpStatusCode { get; set; }
            public ErrorAssistantParameters ErrorAssistantParameters { get; set; }
        }
    }
}
