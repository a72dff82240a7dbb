/*
 * Requests the tariff regions for a relation, network, date and optional start and destination
 * zones, and delivers the parsed GISTariffRegion list to an IHttpListener. The constructor gives
 * its own region list to a TariffScopeResponseHandler and registers as that handler's listener.
 * OnParsingStarting clears the list and OnNewObjectParsed forwards each parsed object.
 * HandleResponse copies the start net into every region before notifying the listener.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Common.Efa.Http.Tariff
{
    public class TariffScopeRequest : HttpGetRequest, IEFAResponseListener
    {

        private string _relationID;
        private long _departureTimeStamp;

        private string _net; // start net

        private string _startZone;
        private string _destZone;

        private List<GISTariffRegion> _tariffRegions = new List<GISTariffRegion>();

        public List<GISTariffRegion> TariffRegions { get { return _tariffRegions; } }



        public TariffScopeRequest(String relationID, String net, IHttpListener listener, long departureTimeStamp = -1, String startZone = null, String destZone = null)
        {

            _relationID = relationID;

            _net = net;

            if (departureTimeStamp == -1)
            {
                // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds counted from
                // DateTime's year 1, not from the Unix epoch.
                _departureTimeStamp = DateTime.Now.Ticks / 10000;
            }
            else
            {
                _departureTimeStamp = departureTimeStamp;
            }


            _startZone = startZone;
            _destZone = destZone;
            HttpListener = listener;
            EFAResponseHandler = new TariffScopeResponseHandler(_tariffRegions);
            EFAResponseHandler.Listener = this;
        }


        protected override string GenerateUrl()
        {


            String key = ProfileManager.Instance.GetActiveEfaKey();
            // Unlike the product instance request, only BaseUrl is used here, and a null value
            // would throw at EndsWith.
            String baseUrl = AppConfig.Instance.EfaConfigs[key].BaseUrl;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            string sb = baseUrl;
            sb += "XML_TARIFFSCOPE_REQUEST?";

            // A relationID that is null, empty or "0" is left out of the query entirely.
            if (!string.IsNullOrEmpty(_relationID) && !"0".Equals(_relationID))
            {
                sb += "relationID=";
                sb += _relationID;
                sb += "&";

            }
            if (_net != null)
            {
                sb += "net=";
                sb += _net;
                sb += "&";
            }

            // Null zones are omitted, but an empty string still produces an empty startRegion= or
            // destRegion= parameter.
            if (_startZone != null)
            {
                sb += "startRegion=";
                sb += _startZone;
                sb += "&";
            }

            if (_destZone != null)
            {
                sb += "destRegion=";
                sb += _destZone;
                sb += "&";
            }
            // Example: relation "12", net "n1" and no zones give
            // "XML_TARIFFSCOPE_REQUEST?relationID=12&net=n1&date=" followed by the converted date,
            // "&", and the session suffix.
            sb += "date=";
            sb += Convert.ToString(DateTimeHelper.GetDateAsInt(_departureTimeStamp));
            sb += "&";

            if (!sb.EndsWith("&"))
                sb += "&";
            sb += GlobalDataManager.Instance.SessionAppIdAndCounter;
            return sb;
        }

        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject)
        {
            if (HttpListener != null)
            {
                HttpListener.OnContentUpdate(this, newObject);
            }

        }

        public void OnParsingStarting()
        {
            _tariffRegions.Clear();
        }

        protected override void HandleResponse()
        {
            // Net is set on every region before the IsActive check, so the regions carry it even
            // when no listener is notified.
            foreach (var region in _tariffRegions)
            {
                region.Net = _net;
            }
            if (!IsActive)
            {
                return;
            }

            if (HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }

        }

        public void Start()
        {
            if (IsActive){
                Abort();
            }
            Request();
        }


    }
}
