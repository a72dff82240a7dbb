/*
 * Fixes the verb of HttpClientRequest to DELETE; subclasses supply the URL and response handling,
 * and no body is sent by default.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Com.Evletro.Common.Http
{
    public abstract class HttpDeleteRequest : HttpClientRequest
    {
        public HttpDeleteRequest() : base()
        {
        }

        public HttpDeleteRequest(Dictionary<string, List<string>> parameters, bool isEfaRequest) : base(parameters, isEfaRequest)
        {
        }

        protected override HttpMethod Method => HttpMethod.Delete;
    }
}
