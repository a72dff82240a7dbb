using Com.Evletro.Common.Http;

namespace Com.Evletro.Common.Commands
{
    /// <summary>
    /// Names for the request outcomes (EvletroHttpStatus) that pages react to when a request
    /// fails.
    /// </summary>
    public static class EvletroHttpStatusCode
    {
        /// <summary>
        /// The device has no network.
        /// </summary>
        public static EvletroHttpStatus NETWORK_ERROR => EvletroHttpStatus.NoNetworkAvailable;

        /// <summary>
        /// The server did not answer in time.
        /// </summary>
        public static EvletroHttpStatus NO_CONNECTION_TO_SERVER => EvletroHttpStatus.Timeout;

        public static EvletroHttpStatus PARSE_ERROR => EvletroHttpStatus.ParsingError;

        public static EvletroHttpStatus DATE_IN_PAST => EvletroHttpStatus.InvalidDate;

        /// <summary>
        /// The server answered without the expected content (2xx other than 200, or 3xx).
        /// </summary>
        public static EvletroHttpStatus NO_CONTENT => EvletroHttpStatus.Http201_3xx;

        public static EvletroHttpStatus HTTP_4XX => EvletroHttpStatus.Http4xx;

        public static EvletroHttpStatus HTTP_4xx => EvletroHttpStatus.Http4xx;

        public static EvletroHttpStatus HTTP_5XX => EvletroHttpStatus.Http5xx;

        public static EvletroHttpStatus HTTP_5xx => EvletroHttpStatus.Http5xx;
    }
}
