/*
 * Sits in the HTTP pipeline and writes a debug log entry for each request and its response,
 * passing the call on to an inner handler in between. Both entries carry the same number from a
 * process-wide counter, so concurrent calls can be paired in the log. Bodies are buffered before
 * being read as text, and credential and cookie header values are masked.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

using System.Threading;
using System.Threading.Tasks;
using Com.Evletro.Common.Util.Web;

namespace Com.Evletro.Common.Util
{
    public class LoggingHttpHandler : DelegatingHandler
    {
        private readonly string Tag;

        /// <summary>
        /// Shared by every handler instance; the first id issued is 1.
        /// </summary>
        private static long _counter;

        public LoggingHttpHandler(string tag = null) : this(NativeHttpMessageHandler.Get(), tag)
        {
        }

        public LoggingHttpHandler(HttpMessageHandler innerHandler, string tag = null) : base(innerHandler)
        {
            if (tag != null)
            {
                // With tag 'api', entries begin '[api] Request: (5) ...'; with no tag the prefix
                // is empty.
                Tag = "[" + tag + "] ";
            }
            else
            {
                Tag = "";
            }
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var id = GetNextId();
            await LogRequest(id, request);
            // If the inner send throws, the exception propagates and no response entry is written.
            var response = await base.SendAsync(request, cancellationToken);
            await LogResponse(id, response);
            return response;
        }

        private async Task LogRequest(long id, HttpRequestMessage request)
        {
            var requestLog = string.Format("{0}Request: ({1}) {2} {3}{4}", Tag, id, request.Method, request.RequestUri,
                FormatHeaders(request.Headers));

            if (request.Content != null)
            {
                // Buffering keeps the body readable for the inner handler after this read.
                await request.Content.LoadIntoBufferAsync();
                var json = await request.Content.ReadAsStringAsync();
                requestLog += "\n" + json;
            }

            EvletroLogger.d(requestLog);
        }

        private async Task LogResponse(long id, HttpResponseMessage response)
        {
            // Writes the numeric code and then the enum name, for example '(5) 404 NotFound'.
            var responseLog = string.Format("{0}Response: ({1}) {2} {3}{4}", Tag, id, (int)response.StatusCode, response.StatusCode,
                FormatHeaders(response.Headers));

            if (response.Content != null)
            {
                await response.Content.LoadIntoBufferAsync();
                var json = await response.Content.ReadAsStringAsync();
                responseLog += "\n" + json;
            }

            EvletroLogger.d(responseLog);
        }

        private string FormatHeaders(HttpHeaders headers)
        {
            if (!headers.Any()) return "";
            // Only the message's own headers are listed; content headers such as Content-Type sit
            // on Content.Headers and are not included.
            var headersStr = string.Join(", ", headers.Select((k, v) => k.Key + ": " + (IsSensitiveHeader(k.Key) ? "***" : string.Join(",", k.Value))));
            return "\nHeaders: {" + headersStr + "}";
        }

        private static bool IsSensitiveHeader(string name)
        {
            return string.Equals(name, "Authorization", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Proxy-Authorization", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Cookie", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Set-Cookie", StringComparison.OrdinalIgnoreCase);
        }

        static long GetNextId()
        {
            // Atomic, so concurrent requests never share an id.
            return Interlocked.Increment(ref _counter);
        }
    }
}
