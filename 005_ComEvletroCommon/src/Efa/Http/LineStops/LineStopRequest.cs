/*
 * Requests the stops of one line from the backend and lets LineStopResponseHandler fill a Line
 * with that line's details. Start creates a new Line and a handler bound to it for every run, so
 * each response fills its own object. HandleResponse only notifies the listener, because the data
 * is already in Line.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.LineStops
{
    public class LineStopRequest : HttpGetRequest
    {
        /// <summary>
        /// Filled by the handler during parsing, so it is complete only once the listener has been
        /// notified.
        /// </summary>
        public Line Line { get; set; }

        private String LineID { get; set; }

        public LineStopRequest(String lineID, IHttpListener listener)
        {
            LineID = lineID;
            HttpListener = listener;
        }

        protected override String GenerateUrl()
        {
            String key = ProfileManager.Instance.GetActiveEfaKey();
            String baseUrl = AppConfig.Instance.EfaConfigs[key].BaseUrl;
            if (!baseUrl.EndsWith("/")) baseUrl += "/";
            baseUrl += "XML_LINESTOP_REQUEST?";
            baseUrl += "line=" + LineID;
            baseUrl += "&";
            baseUrl += "stopReqType=TTB";
            // Spaces in the line id are encoded as "%20", because the id is put into the URL
            // without any other escaping.
            baseUrl = baseUrl.Replace(" ", "%20");
            if (!baseUrl.EndsWith("&")) baseUrl += "&";
            
            baseUrl += GlobalDataManager.Instance.SessionAppIdAndCounter;
            
            return baseUrl;
        }

        /// <summary>
        /// A new Line is created on each start, so a caller holding the old one keeps the earlier
        /// result.
        /// </summary>
        public void Start()
        {
            Line = new Line();
            EFAResponseHandler = new LineStopResponseHandler(Line);
            if (IsActive) Abort();
            IsNoCache = true;
            Request();
        }

        protected override void HandleResponse()
        {
            if (IsActive == false) return;
            if (HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }
    }
}
