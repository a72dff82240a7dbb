using System.Net.Http;
using System.Collections.Generic;

namespace Com.Evletro.Common.Http
{
    /// <summary>
    /// A PUT over the transport that GET, POST and DELETE share (HttpClientRequest).
    /// </summary>
    public abstract class HttpPutRequest : HttpClientRequest
    {
        public HttpPutRequest() : base()
        {
        }

        /// <summary>
        /// The isEfaRequest flag is not used here; only the parameters are stored.
        /// </summary>
        public HttpPutRequest(Dictionary<string, List<string>> parameters, bool isEfaRequest) : base(parameters, isEfaRequest)
        {
        }

        protected override HttpMethod Method => HttpMethod.Put;

        /// <summary>
        /// An empty body is sent when the subclass supplies none.
        /// </summary>
        protected override HttpContent GenerateContent()
        {
            return GeneratePutData() ?? new StringContent("");
        }

        protected abstract HttpContent GeneratePutData();
    }
}
