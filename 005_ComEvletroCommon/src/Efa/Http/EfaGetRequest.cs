using System;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http
{
    /// <summary>
    /// Base of the journey-planner GET requests whose answer goes through an EFA response
    /// handler: objects are handed to the listener as they are parsed, and the listener hears of
    /// the finished answer unless the request was aborted.
    /// </summary>
    public abstract class EfaGetRequest : HttpGetRequest, IEFAResponseListener
    {
        /// <summary>
        /// "{base}/{name}?{language}": the request-specific base URL when it is set, else the
        /// profile's base URL.
        /// </summary>
        protected string StartUrl(string specificBaseUrl, string name)
        {
            AppConfig.EfaConfig config = EfaConfig ?? ProfileManager.Instance.GetActiveEfa();
            string result = specificBaseUrl ?? config.BaseUrl;
            if (!result.EndsWith("/")) result += "/";
            return result + name + "?" + config.GetLanguageParameter(true);
        }

        protected AppConfig.EfaConfig ActiveEfa
        {
            get { return EfaConfig ?? ProfileManager.Instance.GetActiveEfa(); }
        }

        /// <summary>
        /// Adds the extra parameters (customizer text, additional parameters, configured text),
        /// then the time stamp and the session.
        /// </summary>
        protected string EndUrl(string url, string customParameters, string configuredParameters)
        {
            if (!string.IsNullOrEmpty(customParameters))
            {
                url += "&" + customParameters.TrimStart('&');
            }
            string additionalParameters = GenerateAdditionalParameterString();
            if (additionalParameters.Length > 0)
            {
                url += "&" + additionalParameters;
            }
            if (!string.IsNullOrEmpty(configuredParameters))
            {
                url += "&" + configuredParameters;
            }
            if (!url.EndsWith("&")) url += "&";
            url += "itdLPxx_timestamp=" + DateTime.Now.Ticks;
            url += "&" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return url;
        }

        #region IEFAResponseListener
        public virtual void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject)
        {
            HttpListener?.OnContentUpdate(this, newObject);
        }

        public virtual void OnParsingStarting()
        {
        }
        #endregion

        protected override void HandleResponse()
        {
            // do not handle response if the request has been canceled
            if (!IsActive) return;

            HttpListener?.OnResponseReceived(this);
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
