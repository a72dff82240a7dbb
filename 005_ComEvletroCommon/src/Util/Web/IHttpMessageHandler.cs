using System.Net.Http;

namespace Com.Evletro.Common.Util.Web
{
    /// <summary>
    ///     This interface wraps the platform specific message handler (iOS/Android) for web requests.
    /// </summary>
    public interface IHttpMessageHandler
    {
        /// <summary>
        /// This gets the per-application, platform specific http message handler.
        /// Android: OkHttp3
        /// iOS: NSUrlSessiondlerMessageHandler
        /// </summary>
        /// <returns>Returns the per-application, platform specific http message handler.</returns>
        public HttpMessageHandler Get();
    }
}
