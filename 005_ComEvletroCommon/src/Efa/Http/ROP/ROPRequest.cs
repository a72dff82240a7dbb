using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.GeoObject;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.ROP
{
    /// <summary>
    /// Searches lines by the typed text (XML_ROP_REQUEST) for the line search; LinesArray holds
    /// the lines found, one per direction unless MergeDir asks for one per line.
    /// </summary>
    public class ROPRequest : EfaGetRequest
    {
        private readonly string _searchText;
        private readonly List<Line> _lines = new List<Line>();

        public List<Line> LinesArray
        {
            get { return _lines; }
        }

        /// <summary>
        /// What the search is for (e.g. "Push" for line subscriptions); sent along as given.
        /// </summary>
        public string Purpose { get; set; }

        /// <summary>
        /// Both directions of a line as one result.
        /// </summary>
        public bool MergeDir { get; set; }

        public ROPRequest(string searchText, IHttpListener listener)
        {
            _searchText = searchText ?? "";
            HttpListener = listener;
            EFAResponseHandler = new LinesResponseHandler(_lines);
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {
            string url = StartUrl(ActiveEfa.ServingLinesRequest_BaseUrl, "XML_ROP_REQUEST");
            url += "lineName=" + URLEncoder.Encode(_searchText, ActiveEfa.URLEncoding);
            if (MergeDir)
            {
                url += "&mergeDir=1";
            }
            if (!string.IsNullOrEmpty(Purpose))
            {
                url += "&purpose=" + Purpose;
            }
            return EndUrl(url, null, null);
        }

        public override void OnParsingStarting()
        {
            _lines.Clear();
        }
    }
}
