/*
 * Loads every park object. CoordResponseHandler fills _odvs and passes each parsed place to the
 * listener as it arrives. The listener hears that the full answer is in only while the request is
 * still active. ParkObjectUrls.Build assembles the URL both for this request and for
 * ParkObjectRequest.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Coord;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.ParkObject
{
    /// <summary>
    /// Loads all park objects (park and ride, bike and ride, car parks) with their free spaces
    /// from the journey planner (XML_PARKOBJ_REQUEST). The answer has the places format of the
    /// coordinate search, /efa/ci/pis/pi.
    /// </summary>
    public class MultiParkObjectRequest : HttpGetRequest, IEFAResponseListener
    {
        private readonly List<Odv> _odvs = new List<Odv>();

        public List<Odv> Odvs
        {
            get { return _odvs; }
        }

        public MultiParkObjectRequest(IHttpListener listener)
        {
            HttpListener = listener;
            EFAResponseHandler = new CoordResponseHandler(_odvs);
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {
            AppConfig.EfaConfig config = EfaConfig ?? ProfileManager.Instance.GetActiveEfa();
            // The empty selection makes Build skip the selection part, so no place filter is sent.
            return ParkObjectUrls.Build(config, "", GenerateAdditionalParameterString());
        }

        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject)
        {
            HttpListener?.OnContentUpdate(this, newObject);
        }

        public void OnParsingStarting()
        {
            // The list is emptied at each parse start, so a repeated Start does not mix old and
            // new places.
            _odvs.Clear();
        }

        protected override void HandleResponse()
        {
            // An aborted request stays silent, so a request replaced by a newer Start does not
            // report back.
            if (!IsActive) return;
            HttpListener?.OnResponseReceived(this);
        }

        public void Start()
        {
            // Any running request is aborted before sending again, and no-cache is set so that a
            // fresh answer is fetched.
            if (IsActive)
            {
                Abort();
            }
            IsNoCache = true;
            Request();
        }
    }

    /// <summary>
    /// Builds the URLs of the park object requests.
    /// </summary>
    public static class ParkObjectUrls
    {
        public static string Build(AppConfig.EfaConfig config, string selection, string additionalParameters)
        {
            // The parts come in this order: the base URL with one trailing slash, the service name
            // and "?", the language parameter, the coordinate format, then the selection and the
            // extra parameters. The last two each get a leading "&" only when they are non-empty.
            string result = config.BaseUrl;
            if (!result.EndsWith("/")) result += "/";
            result += "XML_PARKOBJ_REQUEST?";
            result += config.GetLanguageParameter(true);
            result += "coordOutputFormat=" + AppConfig.Instance.Map_Name;
            if (!string.IsNullOrEmpty(selection))
            {
                result += "&" + selection;
            }
            if (!string.IsNullOrEmpty(additionalParameters))
            {
                result += "&" + additionalParameters;
            }
            // DateTime.Now.Ticks makes each built URL differ from the last.
            result += "&itdLPxx_timestamp=" + DateTime.Now.Ticks;
            result += "&" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return result;
        }
    }
}
