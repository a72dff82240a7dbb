using System;
using System.Collections.Generic;
using System.Globalization;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Efa.Http.Coord
{
    /// <summary>
    /// Request that calls the coordinate search (XML_COORD_REQUEST): places of the filtered types
    /// around a point, inside a bounding box, or the sharing vehicle with a foreign key. Each
    /// place is handed to the listener as it arrives; FoundMatches holds all of them afterwards.
    /// </summary>
    public class CoordRequest : HttpGetRequest, IEFAResponseListener
    {
        /// <summary>
        /// One type filter; its parameters are numbered in the order the filters were added.
        /// </summary>
        private class Filter
        {
            public string Type;
            public string DrawClasses;
            public string Hierarchy;
            public string ComplexQuery;
            public string SimpleQuery;
        }

        private readonly Odv _center;
        private readonly int _radius;
        private readonly bool _hasBoundingBox;
        private readonly List<Filter> _filters = new List<Filter>();
        private readonly List<Odv> _foundMatches = new List<Odv>();

        public List<Odv> FoundMatches
        {
            get { return _foundMatches; }
        }

        public Rectangle BoundingBox { get; private set; }

        public string MapName { get; private set; } = AppConfig.Instance.Map_Name;

        public string ForeignKey { get; private set; }

        /// <summary>
        /// Most places the server returns; 0 leaves it to the server.
        /// </summary>
        public int MaxObjectNum { get; set; }

        /// <summary>
        /// Places within radius metres around the point.
        /// </summary>
        public CoordRequest(Odv center, int radius, IHttpListener listener) : this(listener)
        {
            _center = center;
            _radius = radius;
        }

        /// <summary>
        /// Places inside the rectangle, given in the map system mapName.
        /// </summary>
        public CoordRequest(Rectangle boundingBox, string mapName, IHttpListener listener) : this(listener)
        {
            BoundingBox = boundingBox;
            MapName = mapName;
            _hasBoundingBox = true;
        }

        /// <summary>
        /// The sharing vehicle or station with this foreign key, with its details.
        /// </summary>
        public CoordRequest(string foreignKey, IHttpListener listener) : this(listener)
        {
            ForeignKey = foreignKey;
            AddAdditionalParamenter("vehSM", "ID");
            AddAdditionalParamenter("vehDetail", "1");
            AddAdditionalParamenter("vehAvail", "1");
            AddAdditionalParamenter("SharingRefId", foreignKey);
        }

        /// <summary>
        /// Only what the additional parameters ask for, e.g. a parking macro.
        /// </summary>
        public CoordRequest(IHttpListener listener)
        {
            HttpListener = listener;
            EFAResponseHandler = new CoordResponseHandler(_foundMatches);
            EFAResponseHandler.Listener = this;
        }

        public void AddFilter(string type, string drawClasses = null, string hierarchy = null, string complexQuery = null, string simpleQuery = null)
        {
            _filters.Add(new Filter { Type = type, DrawClasses = drawClasses, Hierarchy = hierarchy, ComplexQuery = complexQuery, SimpleQuery = simpleQuery });
        }

        /// <summary>
        /// Restricts the filters of the type to the POI hierarchy keys (colon separated).
        /// </summary>
        public void AddHierarchy(string type, string hierarchyKeys)
        {
            foreach (Filter filter in _filters)
            {
                if (filter.Type.Equals(type))
                {
                    filter.Hierarchy = hierarchyKeys;
                }
            }
        }

        protected override string GenerateUrl()
        {
            AppConfig.EfaConfig config = EfaConfig ?? ProfileManager.Instance.GetActiveEfa();
            string result = config.BaseUrl;
            if (!result.EndsWith("/")) result += "/";
            result += "XML_COORD_REQUEST?";
            result += config.GetLanguageParameter(true);
            result += "coordOutputFormat=" + AppConfig.Instance.Map_Name;

            if (_center != null)
            {
                result += "&coord=" + ToText(_center.CoordX) + ":" + ToText(_center.CoordY) + ":" + _center.MapName;
            }
            else if (_hasBoundingBox)
            {
                result += "&boundingBox=";
                result += "&boundingBoxLU=" + ToText(BoundingBox.Left) + ":" + ToText(BoundingBox.Top) + ":" + MapName;
                result += "&boundingBoxRL=" + ToText(BoundingBox.Right) + ":" + ToText(BoundingBox.Bottom) + ":" + MapName;
            }

            if (_filters.Count > 0)
            {
                result += "&inclFilter=1";
            }
            for (int i = 0; i < _filters.Count; i++)
            {
                Filter filter = _filters[i];
                string n = (i + 1).ToString();
                result += "&type_" + n + "=" + filter.Type;
                if (_center != null)
                {
                    result += "&radius_" + n + "=" + _radius;
                }
                if (!string.IsNullOrEmpty(filter.DrawClasses))
                {
                    result += "&inclDrawClasses_" + n + "=" + filter.DrawClasses;
                }
                if (!string.IsNullOrEmpty(filter.Hierarchy))
                {
                    result += "&inclPOIH_" + n + "=" + filter.Hierarchy;
                }
                if (!string.IsNullOrEmpty(filter.ComplexQuery))
                {
                    result += "&complexQuery_" + n + "=" + filter.ComplexQuery;
                }
                if (!string.IsNullOrEmpty(filter.SimpleQuery))
                {
                    result += "&simpleQuery_" + n + "=" + filter.SimpleQuery;
                }
            }
            if (MaxObjectNum > 0)
            {
                result += "&max=" + MaxObjectNum;
            }

            string additionalParameters = GenerateAdditionalParameterString();
            if (additionalParameters.Length > 0)
            {
                result += "&" + additionalParameters;
            }
            result += "&itdLPxx_timestamp=" + DateTime.Now.Ticks;
            result += "&" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return result;
        }

        private static string ToText(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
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
            _foundMatches.Clear();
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
