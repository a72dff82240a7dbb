/*
 * Returns the platform's HTTP handler when a DependencyService implementation is registered.
 * Otherwise it returns a new HttpClientHandler that decompresses gzip and deflate responses.
 */
using System.Net;
using System.Net.Http;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util.Web
{
    public static class NativeHttpMessageHandler
    {
        public static HttpMessageHandler Get()
        {
            var handler = DependencyService.Get<IHttpMessageHandler>();
            if (handler != null)
                return handler.Get();

            var messageHandler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };

            return messageHandler;
        }
    }
}
