using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.GeoObject;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.StopSeq
{
    /// <summary>
    /// Loads the stops and route of one run of a line (XML_STOPSEQCOORD_REQUEST), named by its
    /// trip code and the planned departure at a stop, e.g. to show one departure on the map.
    /// </summary>
    public class StopSeqCoordRequest : EfaGetRequest
    {
        private readonly List<Line> _lines = new List<Line>();

        public Line Line { get; private set; }

        public string TripCode { get; private set; }

        public string StopId { get; private set; }

        /// <summary>
        /// Planned departure at the stop, in milliseconds on the tick scale.
        /// </summary>
        public long PlannedDepartureTime { get; private set; }

        /// <summary>
        /// The run as answered, with its LineStopSequence; null until the answer holds one.
        /// </summary>
        public Line ResultLine
        {
            get { return _lines.FirstOrDefault(); }
        }

        public StopSeqCoordRequest(IHttpListener listener, Line line, string tripCode, string stopId, long plannedDepartureTime)
        {
            Line = line;
            TripCode = tripCode;
            StopId = stopId;
            PlannedDepartureTime = plannedDepartureTime;
            HttpListener = listener;
            EFAResponseHandler = new LinesResponseHandler(_lines);
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {
            string url = StartUrl(null, "XML_STOPSEQCOORD_REQUEST");
            url += "line=" + URLEncoder.Encode(Line.EfaLineID, ActiveEfa.URLEncoding);
            url += "&tripCode=" + TripCode;
            if (!string.IsNullOrEmpty(StopId))
            {
                url += "&stop=" + StopId;
            }
            if (PlannedDepartureTime > 0)
            {
                DateTime time = new DateTime(PlannedDepartureTime * TimeSpan.TicksPerMillisecond);
                url += "&itdDate=" + time.ToString("yyyyMMdd");
                url += "&itdTime=" + time.ToString("HHmm");
            }
            url += "&coordOutputFormat=" + AppConfig.Instance.Map_Name;
            return EndUrl(url, AppConfig.Instance.Request_Customizer.HandleCustomStopSeqCoordParameters(AdditionalParameters), null);
        }

        public override void OnParsingStarting()
        {
            _lines.Clear();
        }
    }
}
