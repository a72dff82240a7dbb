using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Departure
{
    using Departure = Com.Evletro.Common.Efa.Basic.Departure;

    /// <summary>
    /// Request that calls the departure monitor (XML_DM_REQUEST) for one stop. Each parsed
    /// departure is handed to the listener as it arrives; DepartureList holds all of them and
    /// DeparturePoint the stop the server answered for.
    /// </summary>
    public class DepartureRequest : HttpGetRequest, IEFAResponseListener
    {
        private readonly Odv _origin;
        private readonly List<Departure> _departures = new List<Departure>();
        private long _departureTime = -1;
        private bool _isArrival;

        public bool UseRealtime { get; set; } = true;

        public string CoordOutputFormat { get; set; } = AppConfig.Instance.Map_Name;

        /// <summary>
        /// The stop as the server resolved it; the requested one until the answer names it.
        /// </summary>
        public Odv DeparturePoint
        {
            get { return ((DepartureResponseHandler)EFAResponseHandler).DeparturePoint ?? _origin; }
        }

        public List<Departure> DepartureList
        {
            get { return _departures; }
        }

        public DepartureRequest(Odv origin, IHttpListener listener)
        {
            _origin = origin;
            HttpListener = listener;
            EFAResponseHandler = new DepartureResponseHandler(_departures);
            EFAResponseHandler.Listener = this;
        }

        /// <summary>
        /// time is in milliseconds on the tick scale; -1 means now.
        /// </summary>
        public void SetDepartureTime(long time, bool isArrival)
        {
            _departureTime = time;
            _isArrival = isArrival;
        }

        protected override string GenerateUrl()
        {
            AppConfig.EfaConfig config = EfaConfig ?? ProfileManager.Instance.GetActiveEfa();
            string result = config.DepartureRequest_BaseUrl ?? config.BaseUrl;
            if (!result.EndsWith("/")) result += "/";
            result += "XML_DM_REQUEST?";
            result += config.GetLanguageParameter(true);
            result += GetOriginParameter();
            if (_departureTime > 0)
            {
                DateTime dateTime = new DateTime(_departureTime * TimeSpan.TicksPerMillisecond);
                result += "&itdDate=" + dateTime.ToString("yyyyMMdd");
                result += "&itdTime=" + dateTime.ToString("HHmm");
            }
            result += "&itdDateTimeDepArr=" + (_isArrival ? "arr" : "dep");
            result += "&useRealtime=" + (UseRealtime ? "1" : "0");
            result += "&coordOutputFormat=" + CoordOutputFormat;
            string custom = AppConfig.Instance.Request_Customizer.HandleCustomDepartureParameters(AdditionalParameters);
            if (!string.IsNullOrEmpty(custom))
            {
                result += "&" + custom.TrimStart('&');
            }

            string additionalParameters = GenerateAdditionalParameterString();
            if (additionalParameters.Length > 0)
            {
                result += "&" + additionalParameters;
            }
            // The lines chosen in the departure filter (keyed by line id) narrow the monitor to them.
            if (GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListLines) is Dictionary<string, string> lines)
            {
                foreach (string line in lines.Keys)
                {
                    result += "&line=" + Uri.EscapeDataString(line);
                }
            }
            if (config.DepartureRequest_AdditionalParameters != null)
            {
                result += "&" + config.DepartureRequest_AdditionalParameters;
            }
            if (!result.EndsWith("&")) result += "&";
            result += "itdLPxx_timestamp=" + DateTime.Now.Ticks;
            result += "&" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return result;
        }

        /// <summary>
        /// Stops go by their id after the subnet mapping of StopIdMappingHelper; every other
        /// point as Odv.GetParameterString gives it.
        /// </summary>
        private string GetOriginParameter()
        {
            if ((Odv.TYPE_ODV_STOP.Equals(_origin.Type) || Odv.TYPE_ODV_ANY_STOP.Equals(_origin.Type)) && !string.IsNullOrEmpty(_origin.Id))
            {
                string convertedId = StopIdMappingHelper.Instance.GetConvertedStopID(_origin.Id);
                if (!convertedId.Equals(_origin.Id))
                {
                    return "name_dm=" + convertedId + "&type_dm=stop";
                }
            }
            return _origin.GetParameterString("dm");
        }

        #region IEFAResponseListener
        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject)
        {
            if (HttpListener != null)
            {
                HttpListener.OnContentUpdate(this, newObject);
            }
        }

        public void OnParsingStarting()
        {
        }
        #endregion

        protected override void HandleResponse()
        {
            // do not handle response if the request has been canceled
            if (!IsActive) return;

            if (HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }

        /// <summary>
        /// A running request is aborted first so only the latest one reports back.
        /// </summary>
        public void Start()
        {
            if (IsActive)
            {
                Abort();
            }
            IsNoCache = true;
            Request();
        }
    }
}
