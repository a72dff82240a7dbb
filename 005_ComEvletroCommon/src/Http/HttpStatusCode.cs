namespace Com.Evletro.Common.Http
{
    /// <summary>
    /// Names for request outcomes that callers retry on.
    /// </summary>
    public static class HttpStatusCode
    {
        /// <summary>
        /// The server did not answer in time.
        /// </summary>
        public static EvletroHttpStatus FAILED_TIMEOUT => EvletroHttpStatus.Timeout;
    }
}
