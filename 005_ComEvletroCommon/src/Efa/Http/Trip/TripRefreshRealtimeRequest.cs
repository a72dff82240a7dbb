/*
 * Sends a planned trip as JSON in the body of a POST and gathers the refreshed trip into a private
 * list, which the shared trip parser fills. The constructor gives a TripResponseHandler that list
 * and makes this request its listener. When parsing starts the list is emptied, and each parsed
 * trip goes on to the HTTP listener as a content update. HandleResponse reports completion only
 * while the request is active, and Start aborts a running call before issuing a new one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Trip
{
    using Trip = Com.Evletro.Common.Efa.Basic.Trip;

    /// <summary>
    /// Asks the journey planner for the current realtime state of a trip it planned
    /// (XML_TRIPREFRESH_REQUEST): the trip goes up as JSON (TripRefreshRealtimeJsonGenerator) and
    /// comes back in the trip answer format, legs in the same order. Trip is the refreshed trip;
    /// the shown trip until the answer is parsed.
    /// </summary>
    public class TripRefreshRealtimeRequest : HttpPostRequest, IEFAResponseListener
    {
        private readonly Trip _trip;
        private readonly List<Trip> _trips = new List<Trip>();

        public Trip Trip
        {
            // Until a trip is parsed, or when the answer held none, the list is empty and the trip
            // given to the constructor is returned; after a parse the first parsed trip wins.
            get { return _trips.FirstOrDefault() ?? _trip; }
        }

        public TripRefreshRealtimeRequest(Trip trip, IHttpListener listener)
        {
            _trip = trip;
            HttpListener = listener;
            EFAResponseHandler = new TripResponseHandler(_trips);
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {
            AppConfig.EfaConfig config = EfaConfig ?? ProfileManager.Instance.GetActiveEfa();
            string url = config.TripRequest_BaseUrl ?? config.BaseUrl;
            // Adds a trailing slash when it is missing, so the request name is appended as its own
            // path segment.
            if (!url.EndsWith("/")) url += "/";
            url += "XML_TRIPREFRESH_REQUEST?" + config.GetLanguageParameter(true);
            url += "coordOutputFormat=" + AppConfig.Instance.Map_Name;
            string custom = AppConfig.Instance.Request_Customizer.HandleCustomTripRefreshRealtimeParameters(AdditionalParameters);
            if (!string.IsNullOrEmpty(custom))
            {
                // Leading ampersands are trimmed so the joined query never holds a doubled
                // separator, e.g. "&a=1" is appended as "&a=1" rather than "&&a=1".
                url += "&" + custom.TrimStart('&');
            }
            url += "&" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return url;
        }

        protected override HttpContent GeneratePostData()
        {
            string json = TripRefreshRealtimeJsonGenerator.GenerateJsonFromTrip(_trip).ToString(Newtonsoft.Json.Formatting.None);
            return new StringContent(json, Encoding.UTF8, "application/json");
        }

        #region IEFAResponseListener
        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject)
        {
            HttpListener?.OnContentUpdate(this, newObject);
        }

        public void OnParsingStarting()
        {
            // Drops the trips of an earlier run, so Trip never mixes an old answer with the new
            // one.
            _trips.Clear();
        }
        #endregion

        protected override void HandleResponse()
        {
            // Once the request is no longer active, the listener is not told of this response.
            if (!IsActive) return;
            HttpListener?.OnResponseReceived(this);
        }

        public void Start()
        {
            if (IsActive)
            {
                Abort();
            }
            Request();
        }
    }
}
