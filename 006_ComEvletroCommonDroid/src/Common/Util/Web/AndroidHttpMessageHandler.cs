/*
 * Returns a new AndroidClientHandler on each call, built on the platform HTTP stack, which
 * decompresses gzip and deflate responses automatically.
 */
using System.Net;
using System.Net.Http;
using Com.Evletro.Common.Util.Web;
using Xamarin.Android.Net;
using Forms =Xamarin.Forms.Forms;

namespace Com.Evletro.Common.Droid.Common.Util.Web
{
    public class AndroidHttpMessageHandler : IHttpMessageHandler
    {
        public HttpMessageHandler Get()
        {
            var handler = new AndroidClientHandler();
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            return handler;
        }
    }   
}
