using Com.Evletro.Common.Http;

namespace Com.Evletro.Companion
{
    /// <summary>
    /// Names the trip page gives to the request states it tells apart.
    /// </summary>
    public static class NetworkEvletroHttpStatusCode
    {
        public const EvletroHttpStatus NO_CONNECTION = EvletroHttpStatus.NoNetworkAvailable;

        public const EvletroHttpStatus HTTP_INVALID_CONTENT = EvletroHttpStatus.ParsingError;

        public const EvletroHttpStatus HTTP_4XX = EvletroHttpStatus.Http4xx;

        public const EvletroHttpStatus HTTP_5XX = EvletroHttpStatus.Http5xx;

        /// <summary>
        /// Stops the server could not resolve; the error brings its own assistant parameters.
        /// </summary>
        public const EvletroHttpStatus HTTP_UNANTICIPATED_CONTENT = EvletroHttpStatus.OdvCorrupt;

        /// <summary>
        /// The server refused the requested date.
        /// </summary>
        public const EvletroHttpStatus HTTP_UNPARSABLE_CONTENT = EvletroHttpStatus.InvalidDate;
    }
}
