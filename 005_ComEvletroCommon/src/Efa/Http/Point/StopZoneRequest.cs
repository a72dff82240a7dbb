/*
 * Requests the fare zones of one stop with an HTTP GET in XML mode, built from the Odv's Id, a
 * date string and an optional price level. The response is parsed by a StopZoneResponseHandler
 * bound to the same Odv, which adds relation keys to that Odv's AdditionalStopInfo. The Odv's
 * existing keys are cleared in the constructor and in each Start call, so each response replaces
 * the previous one instead of adding to it. The HTTP listener is notified after parsing only if
 * the request is still active.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Point
{
    /// <summary>
    /// Request that calls the StopZoneRequest command using the xml mode
    /// </summary>
    public class StopZoneRequest : HttpGetRequest, IEFAResponseListener
    {

        /// <summary>
        /// The given Odv
        /// </summary>
        public Odv Odv { get; private set; }
        

        private string _dateString;
        private string _priceLevel;

        /// <summary>
        /// Constructor for a request to retrieve the stop zones for a given odv
        /// </summary>
        public StopZoneRequest(Odv odv, string dateString, string priceLevel, IHttpListener listener)
        {
            this.Odv = odv;
            // AdditionalStopInfo must already exist here, because it is dereferenced without a
            // check.
            Odv.AdditionalStopInfo.RelationKeys.Clear();
            this._dateString = dateString;
            this._priceLevel = priceLevel;
            this.HttpListener = listener;
            this.EFAResponseHandler = new StopZoneResponseHandler(Odv);
            this.EFAResponseHandler.Listener = this;
        }

        /// <summary>
        /// Builds
        /// base/XML_STOPZONE_REQUEST?name_szi=&lt;Id&gt;&amp;type_szi=any&amp;itdDate=&lt;date&gt;.
        /// It then adds &amp;pricelevel=&lt;level&gt; when a price level is given, then the
        /// profile's extra parameters, then an '&amp;' if one is missing, and finally the session
        /// id and counter.
        /// </summary>
        protected override string GenerateUrl()
        {
            string profileKey = ProfileManager.Instance.GetActiveEfaKey();
            string baseUrl = AppConfig.Instance.EfaConfigs[profileKey].StopZoneRequest_BaseUrl;
            // The profile's stop zone base URL is used when set; otherwise the profile's general
            // base URL is used.
            if (baseUrl == null) baseUrl = AppConfig.Instance.EfaConfigs[profileKey].BaseUrl;
            string result = baseUrl;
            if (!result.EndsWith('/')) result += '/';
            result += "XML_STOPZONE_REQUEST?";
            result += "name_szi=";
            result += Odv.Id;
            result += "&";
            result += "type_szi=any";
            result += "&";
            result += "itdDate=";
            result += _dateString;


            //Appending Pricelevel if provided
            if (_priceLevel != null)
            {
                result += "&";
                result += "pricelevel=";
                result += _priceLevel;
            }
            // add all additional parameters
            string additionalParameters = AppConfig.Instance.EfaConfigs[profileKey].StopZoneRequest_AdditionalParameters;
            if (additionalParameters != null)
            {
                result += "&";
                result += additionalParameters;
            }
            // and a trailing &
            if (!result.EndsWith("&")) result += "&";
            result += GlobalDataManager.Instance.SessionAppIdAndCounter;
            return result;
        }

        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject)
        {
            //nothing to do
        }

        public void OnParsingStarting()
        {
            //nothing to do
        }

        /// <summary>
        /// A request aborted or restarted after sending does not report its response.
        /// </summary>
        protected override void HandleResponse()
        {
            // do not handle response if the request has been canceled
            if (!IsActive) return;

            if (this.HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }

        /// <summary>
        /// A running request is aborted first, so only one request per instance is ever in flight.
        /// </summary>
        public void Start()
        {
            if (IsActive)
            {
                Abort();
            }
            Odv.AdditionalStopInfo.RelationKeys.Clear();
            Request();
        }

        public void Start(long delay)
        {
            if (IsActive)
            {
                Abort();
            }
            // These settings stay on the instance, so a later call to Start() without a delay
            // still carries them.
            IsNoCache = true;
            Delay = delay;
            Odv.AdditionalStopInfo.RelationKeys.Clear();
            Request();
        }
    }
}
