/*
 * Sends a request whose verb comes from RequestMethod and whose headers, body and content type
 * come from properties set before Request. Request starts RequestDelegate on a pool task. Each
 * attempt builds a fresh HttpRequestMessage, so per-call headers go on the message rather than the
 * client. The loop stops on success, a timeout or any exception, and the outcome reaches
 * ParseResponse and HandleResponse, or HandleError.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Http
{
    /// <summary>
    /// Request with a method chosen per call and headers given per call, for services behind
    /// HTTPS such as the ticket shop. Success, retries and failures follow the other verbs:
    /// only 200, 201 and 204 succeed, a timeout or exception ends the attempts.
    /// </summary>
    public abstract class HttpsRequest : HttpRequest
    {
        /// <summary>
        /// Each name becomes the HTTP verb through ToString, so it must read as a method name
        /// exactly as written, e.g. POST gives "POST".
        /// </summary>
        public enum RequestMethods
        {
            GET,
            POST,
            PUT,
            DELETE,
            HEAD
        }

        /// <summary>
        /// Created with the field, so it exists before any constructor runs; only cache control
        /// goes onto its default headers.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();

        public RequestMethods RequestMethod { get; set; } = RequestMethods.GET;

        /// <summary>
        /// Sent only for POST and PUT; null is sent as an empty body.
        /// </summary>
        public string PostData { get; set; }

        /// <summary>
        /// Parsed as a media type, e.g. "application/json". It replaces StringContent's default
        /// text/plain, and an unparsable value throws inside the attempt, ending it as Http4xx.
        /// </summary>
        public string ContentType { get; set; }

        protected Dictionary<string, string> RequestHeaders { get; set; }

        protected override bool IsNoCache
        {
            set
            {
                if (value)
                {
                    _httpClient.DefaultRequestHeaders.CacheControl = CacheControlHeaderValue.Parse("no-cache");
                }
            }
        }

        /// <summary>
        /// The in-flight send then throws TaskCanceledException, which RequestDelegate tells apart
        /// from a timeout by IsCanceled.
        /// </summary>
        public override void Abort()
        {
            base.Abort();
            _httpClient.CancelPendingRequests();
        }

        /// <summary>
        /// Runs RequestMethod with RequestHeaders, PostData and ContentType; results arrive through
        /// HandleResponse or HandleError.
        /// </summary>
        protected async override void Request()
        {
            // A new token source is made per call; a cancel that stops the task from starting is
            // swallowed.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            try
            {
                await Task.Run(new Action(RequestDelegate), _cancellationTokenSource.Token);
            }
            catch (TaskCanceledException) { }
        }

        private void RequestDelegate()
        {
            bool successful = false;
            IsActive = true;
            string url = "";

            INetworkInformation network = DependencyService.Get<INetworkInformation>();
            // A missing INetworkInformation service counts as having network.
            if (network != null && !network.HasInternetAccess())
            {
                EvletroHttpStatusCode = EvletroHttpStatus.NoNetworkAvailable;
            }
            else
            {
                // With MaxRetries 0 or less no attempt is made and HandleError follows unless
                // canceled. With MaxRetries 3 and three 500 answers, three sends are made, then
                // HandleError.
                for (int attempt = 0; attempt < MaxRetries && !successful; attempt++)
                {
                    if (IsCanceled())
                    {
                        return;
                    }
                    try
                    {
                        url = GenerateUrl();
                        EvletroLogger.i("HTTPS " + RequestMethod + ": " + url);
                        HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(RequestMethod.ToString()), url);
                        if (RequestHeaders != null)
                        {
                            foreach (KeyValuePair<string, string> header in RequestHeaders)
                            {
                                // TryAddWithoutValidation returns false instead of throwing for
                                // headers a request message does not take, such as Content-Type,
                                // so those are dropped.
                                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            }
                        }
                        // Added after RequestHeaders; a name in both collections carries both
                        // values.
                        foreach (KeyValuePair<string, string> header in AdditionalHeaderFields)
                        {
                            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                        // GET, DELETE and HEAD send no body.
                        if (RequestMethod == RequestMethods.POST || RequestMethod == RequestMethods.PUT)
                        {
                            message.Content = new StringContent(PostData ?? "");
                            if (ContentType != null)
                            {
                                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(ContentType);
                            }
                        }
                        // A positive override wins, otherwise CONNECTION_TIMEOUT; both are
                        // milliseconds.
                        _httpClient.Timeout = TimeSpan.FromMilliseconds(ConnectionTimeoutOverride > 0 ? ConnectionTimeoutOverride : CONNECTION_TIMEOUT);

                        HttpResponseMessage response = _httpClient.SendAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
                        LastServerContact = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                        {
                            AddResponseHeader(header.Key, header.Value);
                        }
                        HttpStatusCode = (int)response.StatusCode;
                        // A cancel after the status arrived leaves before the body is read.
                        if (IsCanceled())
                        {
                            return;
                        }
                        InputStream = response.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                        // Only 200, 201 and 204 succeed; any other status retries after 100 ms
                        // without setting EvletroHttpStatusCode.
                        successful = HttpStatusCode == 200 || HttpStatusCode == 201 || HttpStatusCode == 204;
                    }
                    catch (TaskCanceledException)
                    {
                        // A client timeout also arrives as TaskCanceledException, so IsCanceled
                        // decides between a silent exit and Timeout.
                        if (IsCanceled())
                        {
                            return;
                        }
                        EvletroHttpStatusCode = EvletroHttpStatus.Timeout;
                        break;
                    }
                    catch (Exception e)
                    {
                        EvletroLogger.e("unknown error occured. guessing http 4xx", e);
                        EvletroHttpStatusCode = EvletroHttpStatus.Http4xx;
                        break;
                    }
                    if (!successful)
                    {
                        Task.Delay(100).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                }
            }

            // One try covers both ParseResponse and HandleResponse, so a throw from either is
            // reported as ParsingError.
            if (successful)
            {
                try
                {
                    if (!IsCanceled())
                    {
                        ParseResponse();
                        HandleResponse();
                    }
                }
                catch (Exception e)
                {
                    EvletroLogger.w(e);
                    EvletroHttpStatusCode = EvletroHttpStatus.ParsingError;
                    if (!IsCanceled())
                    {
                        HandleError();
                    }
                }
            }
            else if (!IsCanceled())
            {
                HandleError();
            }
            IsActive = false;
        }
    }
}
