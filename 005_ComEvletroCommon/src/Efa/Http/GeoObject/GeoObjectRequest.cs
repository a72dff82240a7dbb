using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.GeoObject
{
    /// <summary>
    /// Loads the stops and route of a line (XML_GEOOBJECT_REQUEST) for the stop sequence page:
    /// one Line per direction, each with its LineStopSequence; with oneDirectionOnly only the
    /// line's own direction.
    /// </summary>
    public class GeoObjectRequest : EfaGetRequest
    {
        private readonly Line _line;
        private readonly bool _oneDirectionOnly;
        private readonly List<Line> _lines = new List<Line>();

        public List<Line> Lines
        {
            get { return _lines; }
        }

        /// <summary>
        /// The server's kind of line id (lineReqType), e.g. what the line search or the journey
        /// planner hands over; null leaves it to the server.
        /// </summary>
        public string LineRequestType { get; set; }

        /// <summary>
        /// The day (and time) whose runs are shown; null means now.
        /// </summary>
        public DateTime? DateFilter { get; set; }

        public GeoObjectRequest(Line line, bool oneDirectionOnly, IHttpListener listener)
        {
            _line = line;
            _oneDirectionOnly = oneDirectionOnly;
            HttpListener = listener;
            EFAResponseHandler = new LinesResponseHandler(_lines);
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {
            string lineId = AppConfig.Instance.Request_Customizer.HandleCustomGeoObjLineID(_line) ?? _line.EfaLineID;
            string url = StartUrl(null, "XML_GEOOBJECT_REQUEST");
            url += "line=" + URLEncoder.Encode(lineId, ActiveEfa.URLEncoding);
            if (LineRequestType != null)
            {
                url += "&lineReqType=" + LineRequestType;
            }
            if (_oneDirectionOnly)
            {
                url += "&oneDirection=1";
            }
            if (DateFilter != null)
            {
                url += "&itdDate=" + DateFilter.Value.ToString("yyyyMMdd");
                url += "&itdTime=" + DateFilter.Value.ToString("HHmm");
            }
            url += "&coordOutputFormat=" + AppConfig.Instance.Map_Name;
            return EndUrl(url, null, null);
        }

        public override void OnParsingStarting()
        {
            _lines.Clear();
        }
    }
}
