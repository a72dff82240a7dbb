/*
 * Fixes the verb to POST and takes the body from GeneratePostData, which every subclass must
 * implement.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Com.Evletro.Common.Http
{
    public abstract class HttpPostRequest : HttpClientRequest
    {
        public HttpPostRequest() : base()
        {
        }

        public HttpPostRequest(Dictionary<string, List<string>> parameters, bool isEfaRequest) : base(parameters, isEfaRequest)
        {
        }

        protected override HttpMethod Method => HttpMethod.Post;

        /// <summary>
        /// An empty body is sent when the subclass supplies none.
        /// </summary>
        protected override HttpContent GenerateContent()
        {
            return GeneratePostData() ?? new StringContent("");
        }

        /// <summary>
        /// Returning null here still sends a body: an empty StringContent.
        /// </summary>
        protected abstract HttpContent GeneratePostData();
    }
}
