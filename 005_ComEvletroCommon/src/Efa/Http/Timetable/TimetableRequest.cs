using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Timetable
{
    /// <summary>
    /// Asks for the timetable (PDF) of a line at a stop (XML_TTB_REQUEST). The answer names where
    /// to download it (TimetableLink); a cookie the server sets comes along (Cookie), to be sent
    /// with the download.
    /// </summary>
    public class TimetableRequest : EfaGetRequest
    {
        public Line Line { get; set; }

        public string StopID { get; set; }

        public string TimetableLink
        {
            get { return ((TimetableResponseHandler)EFAResponseHandler).FileURL; }
        }

        /// <summary>
        /// The cookies of the answer, or null when it set none.
        /// </summary>
        public IEnumerable<string> Cookie
        {
            get { return HasResponseHeader("set-cookie") ? GetResponseHeader("set-cookie") : null; }
        }

        public TimetableRequest(IHttpListener listener)
        {
            HttpListener = listener;
            EFAResponseHandler = new TimetableResponseHandler();
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {
            string url = StartUrl(null, "XML_TTB_REQUEST");
            url += "line=" + URLEncoder.Encode(Line.EfaLineID, ActiveEfa.URLEncoding);
            url += "&stopID=" + StopID;
            return EndUrl(url, null, null);
        }
    }
}
