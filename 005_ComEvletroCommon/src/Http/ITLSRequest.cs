using System.Collections.Generic;

namespace Com.Evletro.Common.Http
{
    /**
     * Interface describing a TLS http request.
     */
    public interface ITLSRequest
    {
        /// <summary>
        /// Extra headers sent with the request.
        /// </summary>
        Dictionary<string, string> AdditionalHeaderFields { get; set; }
        bool IsNoCache { get; set; }

        /// <summary>
        /// Time of the last successful server contact.
        /// </summary>
        long LastServerContact { get; }
        Dictionary<string, string> ConnectionHeaders { get; }

        int HttpStatusCode { get; }

        System.IO.Stream InputStream { get; }

        /** Returns the EvletroHttpStatus for the previously performed Request. */
        EvletroHttpStatus EvletroHttpStatusCode { get; }

        HttpsRequest.RequestMethods RequestMethod { get; set; }

        string PostData { get; set; }

        string ContentType { get; set; }

        /**
         * Aborts the current request.
         **/
        void Abort();

        /// <summary>
        /// Uses RequestMethod, PostData and ContentType, so set those first.
        /// </summary>
        void Request(string urlString);
    }
}
