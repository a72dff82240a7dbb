/*
 * Builds and runs the backend line finder GET request and collects the lines it returns.
 * GenerateUrl puts together the endpoint from the active profile's backend config, adds fixed
 * merge and hide flags, customizer output, extra parameters and the session counter, and ends each
 * part with "&". LineFinderResponseHandler parses the response and reports back through the
 * listener interface. OnParsingStarting empties the collected list, HandleResponse appends the
 * handler's lines to it, and single parsed objects are forwarded to the HTTP listener as content
 * updates.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Util;

using Com.Evletro.Common.Efa.Basic;

using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;

namespace Com.Evletro.Common.Efa.Http.LineFinder
{
    public class LineFinderRequest : HttpGetRequest, IEFAResponseListener
    {
        /// <summary>
        /// This list is filled from the handler's lines and handed out as it is by Lines.
        /// </summary>
        private readonly List<Line> _linesArray = new List<Line>();
        public List<Line> Lines
        {
            get
            {
                // The lock covers only the read of the reference, and callers get the live list,
                // so they will see later Clear and AddRange calls.
                lock (_linesArray)
                {
                    return _linesArray;
                }
            }
        }

        public LineFinderRequest(IHttpListener listener)
        {
            HttpListener = listener;
            EFAResponseHandler = new LineFinderResponseHandler();
            EFAResponseHandler.Listener = this;
        }

        protected override String GenerateUrl()
        {
            String key = ProfileManager.Instance.GetActiveEfaKey();

            String baseUrl = AppConfig.Instance.EfaConfigs[key].LineFinderRequest_BaseUrl;
            // When no line finder address is configured, the profile's general base address is
            // used instead.
            if (baseUrl == null)
                baseUrl = AppConfig.Instance.EfaConfigs[key].BaseUrl;

            if (!baseUrl.EndsWith("/")) baseUrl += "/";
            baseUrl += "XML_LINEFINDER_REQUEST?";

            // The mergeSup flag is controlled by the stop finder setting of the same profile
            // config.
            if (AppConfig.Instance.EfaConfigs[key].StopFinderRequest_IncludeMergeSupParameter)
            {
                baseUrl += "mergeSup=1";
                baseUrl += "&";
            }
            baseUrl += "mergeDir=1";
            baseUrl += "&";
            baseUrl += "mergeProj=1";
            baseUrl += "&";
            baseUrl += "hideBannerInfo=1";
            baseUrl += "&";
            baseUrl += "hideGeneralInfo=1";
            baseUrl += "&";

            String custom = AppConfig.Instance.Request_Customizer.HandleCustomLineFinderParameters(AdditionalParameters);
            if (custom != null && custom.Length > 0)
            {
                baseUrl += custom;
                baseUrl += "&";
            }

            String additionalParam = GenerateAdditionalParameterString();
            if (additionalParam != null && additionalParam.Length > 0)
            {
                baseUrl += additionalParam;
                baseUrl += "&";
            }

            String additionalParameters = AppConfig.Instance.EfaConfigs[key].LineFinderRequest_AdditionalParameters;
            if (additionalParameters != null)
                baseUrl += additionalParameters;

            // The configured extra parameters may or may not end in "&", so one is added here when
            // needed before the session part.
            if (!baseUrl.EndsWith("&")) baseUrl += "&";
            
            baseUrl += GlobalDataManager.Instance.SessionAppIdAndCounter;

            return baseUrl;
        }

        /// <summary>
        /// Each object the handler reports while parsing goes straight to the listener as a content
        /// update.
        /// </summary>
        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, Object newObject)
        {
            if (HttpListener != null)
            {
                HttpListener.OnContentUpdate(this, newObject);
            }
        }

        public void OnParsingStarting()
        {
            _linesArray.Clear();
        }

        protected override void HandleResponse()
        {
            // The lines are copied even when the request is no longer active, but the listener is
            // told only while it is active.
            _linesArray.AddRange(((LineFinderResponseHandler)EFAResponseHandler).Lines);
            if (IsActive == false) return;
            if (HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }

        public void Start()
        {
            // A request that is still running is aborted first, so only the newest call reports
            // back.
            if (IsActive) Abort();
            IsNoCache = true;
            Request();
        }
    }
}
