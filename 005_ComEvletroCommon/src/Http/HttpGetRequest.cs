/*
 * Fixes the verb of HttpClientRequest to GET; subclasses supply the URL and response handling, and
 * no body is sent.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Com.Evletro.Common.Http
{
    public abstract class HttpGetRequest : HttpClientRequest
    {
        public HttpGetRequest() : base()
        {
        }

        public HttpGetRequest(Dictionary<string, List<string>> parameters, bool isEfaRequest) : base(parameters, isEfaRequest)
        {
        }

        protected override HttpMethod Method => HttpMethod.Get;
    }
}
