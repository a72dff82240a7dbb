/*
 * Sends one HTTP request on a thread-pool task and reports the outcome through ParseResponse and
 * HandleResponse, or through HandleError. Request starts RequestDelegate, which waits Delay,
 * checks the network and then loops over attempts. Each attempt builds the URL and body afresh,
 * sends synchronously, and records the headers, status and body stream. A 200, 201 or 204 ends the
 * loop; other statuses retry after 100 ms until MaxRetries; a timeout or other exception stops at
 * once. Subclasses supply Method and optionally GenerateContent, and the HttpClient keeps its
 * default headers for every later send of this instance.
 */
using System.Net.Http.Headers;
using Com.Evletro.Common.Util;
using System.Net.Http;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Http
{
    /// <summary>
    /// The transport shared by the GET, POST, PUT and DELETE requests: the verb and the body come
    /// from the subclass.
    /// </summary>
    public abstract class HttpClientRequest : HttpRequest
    {
        /// <summary>
        /// One client per instance; whatever lands in its DefaultRequestHeaders (cache control,
        /// authorization, additional fields) goes out with every send it makes, retries included.
        /// </summary>
        private HttpClient _httpClient;

        private HttpClientHandler _httpClientHandler;

        protected override bool IsNoCache
        {
            set
            {
                if (value)
                {
                    // Sets Cache-Control no-cache on the shared default headers, so every later
                    // request from this client carries it; setting false removes nothing.
                    _httpClient.DefaultRequestHeaders.CacheControl = CacheControlHeaderValue.Parse("no-cache");
                }
            }
        }

        /// <summary>
        /// The handler is created first because the client is built on top of it.
        /// </summary>
        public HttpClientRequest() : base()
        {
            _httpClientHandler = new HttpClientHandler();
            _httpClient = new HttpClient(_httpClientHandler);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the client exists before AdditionalParameters
        /// is set.
        /// </summary>
        public HttpClientRequest(Dictionary<string, List<string>> parameters, bool isEfaRequest) : this()
        {
            AdditionalParameters = parameters;
        }

        /// <summary>
        /// Placed on the client's default headers, so it is sent with every later request and retry
        /// of this instance until replaced.
        /// </summary>
        public void AddAuthorizationHeader(AuthenticationHeaderValue authenticationHeaderValue)
        {
            _httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
        }

        /// <summary>
        /// CancelPendingRequests makes an in-flight SendAsync throw TaskCanceledException in
        /// RequestDelegate, and the catch there uses IsCanceled to tell this from a timeout.
        /// </summary>
        public override void Abort()
        {
            base.Abort();

            if (_httpClient != null)
            {
                _httpClient.CancelPendingRequests();
            }
        }

        /// <summary>
        /// async void, so callers cannot await the result. A fresh CancellationTokenSource is made
        /// per call, and a cancellation that stops the task from starting is swallowed.
        /// </summary>
        protected async override void Request()
        {
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            try
            {
                await Task.Run(new Action(RequestDelegate), _cancellationTokenSource.Token);
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Runs entirely on the pool thread and blocks on each async call with
        /// GetAwaiter().GetResult().
        /// </summary>
        private void RequestDelegate()
        {
            bool successful = false;

            // Attempt counter. The do-while sends at least once even when MaxRetries is 0 or less.
            int retr = 0;

            IsActive = true;

            // Start of the latest attempt in milliseconds (ticks / TicksPerMillisecond, 10,000
            // ticks per ms), used for the duration log.
            long lastTime = 0;

            string url = "";

            HttpContent data = null;

            // Blocks for Delay milliseconds before anything else, including the network check.
            if (Delay > 0)
            {
                Task.Delay(Convert.ToInt32(Delay)).ConfigureAwait(false).GetAwaiter().GetResult();
            }

            // Without network no attempt is made: successful stays false and HandleError runs
            // below with NoNetworkAvailable, unless the request is canceled.
            if (!DependencyService.Get<INetworkInformation>().HasInternetAccess())
            {
                EvletroHttpStatusCode = EvletroHttpStatus.NoNetworkAvailable;
            }
            else
            {
                do
                {
                    // A cancel seen between attempts leaves without calling HandleResponse or
                    // HandleError.
                    if (IsCanceled())
                    {
                        return;
                    }

                    try
                    {
                        // The URL and body are rebuilt on every attempt, so GenerateUrl and
                        // GenerateContent run once per attempt.
                        url = GenerateUrl();

                        data = GenerateContent();

                        EvletroLogger.i("HTTP " + Method + ": " + url);

                        if (data != null)
                        {
                            EvletroLogger.i("Data: " + data.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult());
                        }

                        lastTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                        HttpResponseMessage response = null;

                        // The override wins when positive, e.g. 5000 gives 5 s; 0 or less keeps
                        // CONNECTION_TIMEOUT. Both are milliseconds.
                        int timeout = HttpRequest.CONNECTION_TIMEOUT;

                        if (ConnectionTimeoutOverride > 0)
                        {
                            timeout = ConnectionTimeoutOverride;
                        }

                        _httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);

                        // These go onto the client's default headers rather than onto the message,
                        // so they stay on the client.
                        if (AdditionalHeaderFields != null)
                        {
                            foreach (KeyValuePair<string, string> keyValue in AdditionalHeaderFields)
                            {
                                _httpClient.DefaultRequestHeaders.Add(keyValue.Key, keyValue.Value);
                            }
                        }

                        // The verb comes from Method and the body from GenerateContent.
                        response = _httpClient.SendAsync(new HttpRequestMessage(Method, url) { Content = data }).ConfigureAwait(false).GetAwaiter().GetResult();

                        // Local time in milliseconds counted from DateTime.MinValue, refreshed
                        // again after the status and on success.
                        LastServerContact = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                        foreach (KeyValuePair<string, IEnumerable<string>> valuePair in response.Headers)
                        {
                            AddResponseHeader(valuePair.Key, valuePair.Value);
                        }

                        HttpStatusCode = (int)response.StatusCode;

                        LastServerContact = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                        // A cancel after the response arrived leaves before the body is read.
                        if (IsCanceled())
                        {
                            return;
                        }

                        EvletroLogger.i("Http Response code: " + HttpStatusCode.ToString());

                        // The body stream is opened whatever the status and is disposed at the end
                        // of RequestDelegate.
                        InputStream = response.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                        // Only these three count as success. Any other status, e.g. 404 or 500,
                        // keeps successful false, so the loop tries again without setting
                        // EvletroHttpStatusCode.
                        if (HttpStatusCode == 200 || HttpStatusCode == 201 || HttpStatusCode == 204)
                        {
                            LastServerContact = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                            successful = true;
                        }
                    }
                    catch (TaskCanceledException tce)
                    {
                        // A client timeout surfaces as TaskCanceledException; when IsCanceled is
                        // false it is treated as a timeout and ends the retries.
                        if (!IsCanceled())
                        {
                            EvletroLogger.w("HTTP " + Method + " TaskCanceledException. Timeout probable: " + tce.ToString());
                            EvletroHttpStatusCode = EvletroHttpStatus.Timeout;
                            break;
                        }
                        else
                        {
                            EvletroLogger.d("HTTP " + Method + " TaskCanceledException. Manual cancellation probable.");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any other exception ends the retries as well, reported as Http4xx.
                        EvletroLogger.e("unknown error occured. guessing http 4xx", e);
                        EvletroHttpStatusCode = EvletroHttpStatus.Http4xx;
                        break;
                    }

                    retr++;

                    if (!successful)
                    {
                        // The 100 ms pause also follows the last failed attempt.
                        Task.Delay(100).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                }
                while (successful == false && retr < MaxRetries);
            }

            // The nested try blocks pick the status: a throw from HandleResponse gives
            // InternalClientError, and a throw from ParseResponse gives ParsingError.
            if (successful)
            {
                try
                {
                    if (!IsCanceled())
                    {
                        // Measures only the last attempt, since lastTime is reset on each try.
                        EvletroLogger.v("HTTP " + Method + " request " + url + " took " + ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - lastTime).ToString() + "ms");

                        ParseResponse();

                        try
                        {
                            HandleResponse();
                        }
                        catch (Exception e)
                        {
                            EvletroLogger.e(e);
                            EvletroHttpStatusCode = EvletroHttpStatus.InternalClientError;
                            if (!IsCanceled())
                            {
                                // If HandleError itself throws here, the outer catch sets
                                // ParsingError and calls HandleError a second time.
                                HandleError();
                            }
                        }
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
                // The status is whatever was set above: NoNetworkAvailable, Timeout or Http4xx, or
                // unchanged after repeated non-success statuses.
                HandleError();
            }

            IsActive = false;

            try
            {
                if (InputStream != null)
                {
                    InputStream.Flush();
                    // Errors while flushing or disposing the body are ignored.
                    InputStream.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        protected abstract HttpMethod Method { get; }

        /// <summary>
        /// The body of the request; none by default.
        /// </summary>
        protected virtual HttpContent GenerateContent()
        {
            // GET and DELETE send no body; POST overrides this.
            return null;
        }
    }
}
