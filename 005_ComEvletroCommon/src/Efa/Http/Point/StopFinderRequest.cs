using System;
using System.Collections.Generic;
using System.Globalization;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Point
{
    /// <summary>
    /// Request that calls the stop finder (XML_STOPFINDER_REQUEST): by free text, or by a
    /// coordinate to find what lies there. Each parsed point is handed to the listener as it
    /// arrives; PossibleMatches holds all of them afterwards.
    /// </summary>
    public class StopFinderRequest : HttpGetRequest, IEFAResponseListener
    {
        private readonly string _searchText;
        private readonly string _searchType;
        private readonly List<Odv> _possibleMatches = new List<Odv>();

        public List<Odv> PossibleMatches
        {
            get { return _possibleMatches; }
        }

        /// <summary>
        /// Searches the stop finder for the text, e.g. "name place".
        /// </summary>
        public StopFinderRequest(string searchText, IHttpListener listener)
        {
            _searchText = searchText;
            _searchType = "any";
            Init(listener);
        }

        /// <summary>
        /// Searches what lies at the coordinate given in the map system mapName. With
        /// coordinateOnly the answer is the point at the coordinate itself (e.g. an address)
        /// rather than stops named like it.
        /// </summary>
        public StopFinderRequest(double x, double y, string mapName, bool coordinateOnly, IHttpListener listener)
        {
            _searchText = "coord:" + x.ToString(CultureInfo.InvariantCulture) + ":" + y.ToString(CultureInfo.InvariantCulture) + ":" + mapName + ":";
            _searchType = coordinateOnly ? "coord" : "any";
            Init(listener);
        }

        private void Init(IHttpListener listener)
        {
            HttpListener = listener;
            EFAResponseHandler = new StopFinderResponseHandler(_possibleMatches);
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {
            AppConfig.EfaConfig config = EfaConfig ?? ProfileManager.Instance.GetActiveEfa();
            string result = config.StopFinderRequest_BaseUrl ?? config.BaseUrl;
            if (!result.EndsWith("/")) result += "/";
            result += "XML_STOPFINDER_REQUEST?";
            result += config.GetLanguageParameter(true);
            result += "name_sf=" + URLEncoder.Encode(_searchText, config.URLEncoding);
            result += "&type_sf=" + _searchType;
            result += "&coordOutputFormat=" + AppConfig.Instance.Map_Name;
            if (config.StopFinderRequest_IncludeMergeSupParameter)
            {
                result += "&mergeSup=1";
            }
            string additionalParameters = GenerateAdditionalParameterString();
            if (additionalParameters.Length > 0)
            {
                result += "&" + additionalParameters;
            }
            if (config.StopFinderRequest_AdditionalParameters != null)
            {
                result += "&" + config.StopFinderRequest_AdditionalParameters;
            }
            if (!result.EndsWith("&")) result += "&";
            result += "itdLPxx_timestamp=" + DateTime.Now.Ticks;
            result += "&" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return result;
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
