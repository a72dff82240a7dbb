using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.ServingLines
{
    /// <summary>
    /// Loads the lines that serve a stop (XML_SERVINGLINES_REQUEST in stop mode), e.g. for the
    /// departure line filter; ServingLines holds them once the answer is parsed.
    /// </summary>
    public class ServingLinesRequest : EfaGetRequest
    {
        private readonly Odv _stop;

        public List<Line> ServingLines
        {
            get { return ((ServingLinesResponseHandler)EFAResponseHandler).ServingLines; }
        }

        public ServingLinesRequest(Odv stop, IHttpListener listener)
        {
            _stop = stop;
            HttpListener = listener;
            EFAResponseHandler = new ServingLinesResponseHandler();
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {
            string url = StartUrl(ActiveEfa.ServingLinesRequest_BaseUrl, "XML_SERVINGLINES_REQUEST");
            url += "mode=odv&" + _stop.GetParameterString("sl");
            return EndUrl(url, AppConfig.Instance.Request_Customizer.HandleCustomServingLinesParameters(AdditionalParameters),
                ActiveEfa.ServingLinesRequest_AdditionalParameters);
        }
    }
}
