/*
 * Builds and sends a GET trip request to an EFA server and collects the trips it returns. Both
 * constructors attach a TripResponseHandler that fills the shared _trips list and calls back into
 * this object as its listener. Callers set the time, via points and options, then call Start.
 * GenerateUrl builds the query string from the active profile's config, the request fields,
 * customizer output and extra parameters. When the response arrives, HandleResponse keeps the raw
 * bytes, stamps each parsed trip with the handler's session id, request id and position, and
 * notifies the HTTP listener.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Evletro.Common.Efa.Http.Trip
{
    public class TripRequest : HttpGetRequest, IEFAResponseListener
    {
        #region Instance variables
        /// <summary>
        /// Starts as the app config's map name and is sent as coordOutputFormat.
        /// </summary>
        protected string _coordOutputFormat = AppConfig.Instance.Map_Name;
        protected long _calcTime;
        protected Odv _destination;
        protected bool _isArrivalTime;
        /// <summary>
        /// -1 leaves the trip count to the server, because GenerateUrl only sends calcNumberOfTrips
        /// when the value is above zero.
        /// </summary>
        protected int _numberOfTrips = -1;
        protected Odv _origin;
        protected int _realDesc = -1;
        private bool _useRealtime = true;
        /// <summary>
        /// The same list instance is handed to the response handler, cleared in OnParsingStarting
        /// and exposed through Trips, so readers see the handler's results without any copying.
        /// </summary>
        private readonly List<Efa.Basic.Trip> _trips = new List<Efa.Basic.Trip>();
        /// <summary>
        /// Stays null until the first via is added, and both add methods append right after
        /// creating it, so within this class a non-null list holds at least one entry; GenerateUrl
        /// relies on that when it reads index 0.
        /// </summary>
        protected List<ViaPoint> _viaPoints;
        public bool DoNotShowTripsBeforeCalcTime { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Raw body of the last response, copied from InputStream in HandleResponse; it stays null
        /// when no stream was present.
        /// </summary>
        public byte[] Response { get; protected set; }

        public int NumberOfTrips
        {
            get { return _numberOfTrips; }
            set { _numberOfTrips = value; }
        }

        public bool UseRealtime
        {
            get { return _useRealtime; }
            set { _useRealtime = value; }
        }

        public int RealDesc
        {
            set { _realDesc = value; }
        }

        public List<Efa.Basic.Trip> Trips
        {
            get { return _trips; }
        }
        #endregion

        #region c'tor and d'tor
        public TripRequest(Odv origin, Odv destination, IHttpListener listener)
        {
            _origin = origin;
            _destination = destination;
            HttpListener = listener;
            // A configured count of -1 means not set and keeps the field's default of -1.
            int n = AppConfig.Instance.TripCalculation_NumberOfTrips;
            if (n != -1)
                _numberOfTrips = n;
            // Both option flags are stored as additional parameters, so they reach the URL through
            // GenerateAdditionalParameterString.
            AddAdditionalParamenter("ptOptionsActive", "1");
            AddAdditionalParamenter("itOptionsActive", "1");

            // The handler writes straight into _trips and reports parsing events back through
            // OnParsingStarting and OnNewObjectParsed.
            EFAResponseHandler = new TripResponseHandler(_trips);
            EFAResponseHandler.Listener = this;
        }

        /// <summary>
        /// Leaves origin and destination null; they must be assigned before GenerateUrl runs,
        /// because it calls GetParameterString on both.
        /// </summary>
        public TripRequest()
        {
            int n = AppConfig.Instance.TripCalculation_NumberOfTrips;
            if (n != -1)
                _numberOfTrips = n;
            AddAdditionalParamenter("ptOptionsActive", "1");
            AddAdditionalParamenter("itOptionsActive", "1");

            EFAResponseHandler = new TripResponseHandler(_trips);
            EFAResponseHandler.Listener = this;
        }
        #endregion

        /// <summary>
        /// calcTime is in milliseconds on the DateTime tick scale: GenerateUrl multiplies it by
        /// 10000 to get ticks, so 1 ms becomes 10000 ticks. A value of zero or less sends no time
        /// at all.
        /// </summary>
        public void SetCalcTime(long calcTime, bool isArrivalTime)
        {
            _calcTime = calcTime;
            _isArrivalTime = isArrivalTime;
        }

        /// <summary>
        /// A mot of -1 sends no mode for this via, and the interchange duration is only sent when
        /// it is above zero.
        /// </summary>
        public void AddVia(Odv via, int mot, int interchangeDuration)
        {
            if (_viaPoints == null)
            {
                _viaPoints = new List<ViaPoint>();
            }
            ViaPoint viaPoint = new ViaPoint(via, mot, interchangeDuration);
            _viaPoints.Add(viaPoint);
        }

        public void AddViaPoint(ViaPoint viaPoint)
        {
            if (_viaPoints == null)
            {
                _viaPoints = new List<ViaPoint>();
            }
            _viaPoints.Add(viaPoint);
        }

        protected override string GenerateUrl()
        {
            var config = EfaConfig;
            // The request's own EfaConfig is used only when it is set and the active profile key
            // is "Efa1"; in every other case the active profile's config is used.
            if (config == null || !ProfileManager.Instance.GetActiveEfaKey().Equals("Efa1"))
            {
                config = ProfileManager.Instance.GetActiveEfa();
            }
            var baseUrl = config.TripRequest_BaseUrl;
            if (baseUrl == null)
                baseUrl = config.BaseUrl;

            if (!baseUrl.EndsWith("/"))
                baseUrl = $"{baseUrl}/";
            baseUrl = $"{baseUrl}XML_TRIP_REQUEST2?";
            // Zero placeholders for the session and request ids are sent when the base request
            // needs an EFA session.
            if (RequiresEFASession)
            {
                baseUrl = $"{baseUrl}sessionID=0";
                baseUrl = $"{baseUrl}&";
                baseUrl = $"{baseUrl}requestID=0";
                baseUrl = $"{baseUrl}&";
            }
            baseUrl = $"{baseUrl}{config.GetLanguageParameter(true)}";
            if (_numberOfTrips > 0)
            {
                baseUrl += "calcNumberOfTrips=" + _numberOfTrips;
                baseUrl = $"{baseUrl}&";
            }
            baseUrl = $"{baseUrl}coordListOutputFormat=STRING";
            baseUrl = $"{baseUrl}&";
            baseUrl += "coordOutputFormat=" + _coordOutputFormat;
            baseUrl = $"{baseUrl}&";
            baseUrl = $"{baseUrl}coordOutputFormatTail=0";
            baseUrl = $"{baseUrl}&";
            baseUrl = $"{baseUrl}useRealtime=" + (_useRealtime ? "1" : "0");
            baseUrl = $"{baseUrl}&";
            baseUrl = $"{baseUrl}locationServerActive=1";
            baseUrl = $"{baseUrl}&";

            if (_calcTime > 0)
            {
                // The hour, minute, day, month and year are written as plain integers with no
                // padding, so an hour of 9 becomes itdTimeHour=9.
                DateTime dateTime = new DateTime(_calcTime * 10000);
                baseUrl += "itdTimeHour=" + dateTime.Hour;
                baseUrl = $"{baseUrl}&";
                baseUrl += "itdTimeMinute=" + dateTime.Minute;
                baseUrl = $"{baseUrl}&";
                baseUrl += "itdDateDay=" + dateTime.Day;
                baseUrl = $"{baseUrl}&";
                baseUrl += "itdDateMonth=" + dateTime.Month;
                baseUrl = $"{baseUrl}&";
                baseUrl += "itdDateYear=" + dateTime.Year;
                baseUrl = $"{baseUrl}&";
            }
            // calcOneDirection=1 is always sent when no time is set or the caller asks to hide
            // earlier trips. Otherwise it depends on whether the time lies after DateTime.Now,
            // which uses the future-trip flag, or not, which uses the past-trip flag.
            if ((_calcTime <= 0) || (DoNotShowTripsBeforeCalcTime))
            {
                baseUrl = $"{baseUrl}calcOneDirection=1&";
            }
            else
            {
                var tripDateTime = new DateTime(_calcTime * 10000);
                if (tripDateTime.CompareTo(DateTime.Now) > 0)
                {
                    if (AppConfig.Instance.TripCalculation_DoNotShowTripsBeforeCalcTimeForFutureTrips)
                    {
                        baseUrl = $"{baseUrl}calcOneDirection=1&";
                    }
                }
                else if (AppConfig.Instance.TripCalculation_DoNotShowTripsBeforeCalcTimeForPastTrips)
                {
                    baseUrl = $"{baseUrl}calcOneDirection=1&";
                }
            }

            if (_isArrivalTime)
            {
                baseUrl = $"{baseUrl}itdTripDateTimeDepArr=arr&";
            }

            // The destination pair has no trailing separator, so each later block adds its own "&"
            // first.
            baseUrl = $"{baseUrl}{_origin.GetParameterString("origin")}";
            baseUrl = $"{baseUrl}&";
            baseUrl = $"{baseUrl}{_destination.GetParameterString("destination")}";

            if (_viaPoints != null)
            {
                baseUrl = $"{baseUrl}&";

                // A single via without the show-only-one option uses computationType=sequence with
                // an unnumbered via and dwellTimeMinutes. Every other case uses the numbered form
                // below.
                if (_viaPoints.Count <= 1 && !config.TripRequest_ShowOnlyOneResultWithVia)
                {
                    var viaPoint = _viaPoints[0];
                    baseUrl += "computationType=sequence";
                    baseUrl = $"{baseUrl}&";
                    baseUrl = $"{baseUrl}{viaPoint.Point.GetParameterString("via")}";
                    if (viaPoint.InterchangeDuration > 0)
                    {
                        baseUrl = $"{baseUrl}&";
                        baseUrl += "dwellTimeMinutes=" + viaPoint.InterchangeDuration;
                    }
                }
                else
                {
                    baseUrl += "addViaPos=1";
                    baseUrl = $"{baseUrl}&";
                    baseUrl += "computationType=sequenceex";
                    // Names are 1-based. For example, two vias where only the second has mot 5
                    // give via1…, via2…&mot_via2=5, plus dwellTime_viaN for any via with a
                    // positive duration.
                    for (var i = 0; i < _viaPoints.Count; i++)
                    {
                        string index = "via";
                        index = $"{index}{i+1}";
                        baseUrl = $"{baseUrl}&";
                        baseUrl = $"{baseUrl}{_viaPoints[i].Point.GetParameterString(index)}";
                        if (_viaPoints[i].Mot != -1)
                        {
                            baseUrl = $"{baseUrl}&";
                            baseUrl += "mot_" + index + "=" + _viaPoints[i].Mot;
                        }
                        if (_viaPoints[i].InterchangeDuration > 0)
                        {
                            baseUrl = $"{baseUrl}&";
                            baseUrl += "dwellTime_" + index + "=" + _viaPoints[i].InterchangeDuration;
                        }
                    }
                }
            }

            // Snapshot of the additional parameters, taken before the customizer runs, so that
            // anything it adds for this URL is discarded when the snapshot is restored below.
            foreach (var pair in AdditionalParameters)
            {
                BackupAdditionalParameters.Add(pair.Key, pair.Value);
            }

            var customTripParameters = AppConfig.Instance.Request_Customizer.HandleCustomTripParameters(this);
            if (customTripParameters != null && customTripParameters.Length > 0)
            {
                // Adds a separator only when the customizer's string does not already start with
                // one.
                if (!customTripParameters[0].Equals('&'))
                {
                    baseUrl = $"{baseUrl}&";
                }
                baseUrl = $"{baseUrl}{customTripParameters}";
            }

            var complexParameters = AppConfig.Instance.Request_Customizer.HandleComplexTripParameters(this);
            if (complexParameters != null && complexParameters.Length > 0)
            {
                baseUrl = $"{baseUrl}&";
                baseUrl = $"{baseUrl}{complexParameters}";
            }

            var additionalParameters = GenerateAdditionalParameterString();
            if (additionalParameters != null && additionalParameters.Length > 0)
            {
                baseUrl = $"{baseUrl}&";
                baseUrl = $"{baseUrl}{additionalParameters}";
            }
            // The snapshot restore must come after GenerateAdditionalParameterString so customizer
            // entries appear in this URL once and do not carry over to the next call.
            AdditionalParameters.Clear();
            foreach (var pair in BackupAdditionalParameters)
            {
                AdditionalParameters.Add(pair.Key, pair.Value);
            }
            BackupAdditionalParameters.Clear();

            var tripRequestAdditionalParameters = config.TripRequest_AdditionalParameters;
            if (tripRequestAdditionalParameters != null)
            {
                baseUrl = $"{baseUrl}&";
                baseUrl = $"{baseUrl}{tripRequestAdditionalParameters}";
            }

            // These checks search the whole URL, so they also react to values contributed by the
            // customizer, extra parameters or profile config.
            if (baseUrl.Contains("trITMOTvalue100=0"))
            {
                baseUrl = $"{baseUrl}&";
                baseUrl = $"{baseUrl}calcMonoTrip=0";
            }

            if (baseUrl.Contains("trITDepMOTvalue101"))
            {
                baseUrl = $"{baseUrl}&";
                baseUrl = $"{baseUrl}trITDepMOT=101";
            }

            if (baseUrl.Contains("trITArrMOTvalue101"))
            {
                baseUrl = $"{baseUrl}&";
                baseUrl = $"{baseUrl}trITArrMOT=101";
            }

            if (!baseUrl.EndsWith("&"))
            {
                baseUrl = $"{baseUrl}&";
            }
            // The current tick count makes each generated URL different.
            baseUrl = $"{baseUrl}itdLPxx_timestamp=" + DateTime.Now.Ticks;

            if (!baseUrl.EndsWith("&"))
            {
                baseUrl = $"{baseUrl}&";
            }
            // The session app id and counter always come last.
            baseUrl = $"{baseUrl}{GlobalDataManager.Instance.SessionAppIdAndCounter}";

            return baseUrl;
        }

        internal string GetUrl()
        {
            return GenerateUrl();
        }

        #region IEFAResponseListener
        /// <summary>
        /// Each object the handler parses is forwarded to the HTTP listener as a content update
        /// before the full response is reported.
        /// </summary>
        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject)
        {
            if (HttpListener != null)
            {
                HttpListener.OnContentUpdate(this, newObject);
            }
        }

        public void OnParsingStarting()
        {
            // Clearing here means a repeated request never mixes old trips with new ones.
            _trips.Clear();
        }
        #endregion

        #region HttpGetRequest
        protected override void HandleResponse()
        {
            // The bytes are stored before the active check, so Response is filled even when the
            // request was aborted.
            ConvertStreamToByteArray();

            if (!IsActive)
                return;

            for (var i = 0; i < _trips.Count; i++)
            {
                Efa.Basic.Trip trip = _trips[i];
                trip.SessionId = EFAResponseHandler.SessionId;
                trip.RequestId = EFAResponseHandler.RequestId;
                // ResultIndex is the zero-based position of the trip in the parsed list.
                trip.ResultIndex = i;
            }

            if (!IsActive)
                return;

            if (HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }

        private void ConvertStreamToByteArray()
        {
            if (InputStream == null)
                return;
            using (var memoryStream = new MemoryStream())
            {
                // Rewinds before copying, so the stream must support seeking.
                InputStream.Position = 0;
                InputStream.CopyTo(memoryStream);
                Response = memoryStream.ToArray();
            }
        }

        public void Start()
        {
            // Any request still running is aborted first; IsNoCache is set on every call before
            // the new request is sent.
            if(IsActive)
            {
                Abort();
            }
            IsNoCache = true;
            Request();
        }
        #endregion
    }
}
