/*
 * Base for HTTP requests: subclasses supply Request and GenerateUrl, while this class keeps
 * per-request state such as status codes, lower-cased response headers, the response InputStream
 * and query parameters. Parameters collected with AddAdditionalParamenter are flattened into a
 * query string by GenerateAdditionalParameterString. When an EFAResponseHandler is attached,
 * ParseResponse hands it the InputStream, and EFAErrors and EFAMessages read through to it. Abort
 * clears IsActive and cancels the token source, which IsCanceled then reports; HandleError maps
 * the raw status to an EvletroHttpStatus and notifies the HttpListener.
 */
using System;
using System.Collections.Generic;
using HttpClient = System.Net.Http.HttpClient;
using HttpClientHandler = System.Net.Http.HttpClientHandler;
using HttpContent = System.Net.Http.HttpContent;
using Stream = System.IO.Stream;
using HttpResponseMessage = System.Net.Http.HttpResponseMessage;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.Http;
using Com.Evletro.Common.Extensions;
using System.IO;
using System.Threading;
using System.Linq;
using System.Net;
using System.Text;

namespace Com.Evletro.Common.Http
{
    public abstract class HttpRequest
    {
        protected int _retries = 0;

        public AppConfig.EfaConfig EfaConfig { get; set; }

        /// <summary>
        /// Milliseconds derived from DateTime.Now ticks (10,000 ticks per millisecond), taken when
        /// the instance is created and changed only through the protected LastServerContact setter.
        /// </summary>
        private long _lastServerContact = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

        public int ConnectionTimeoutOverride { get; set; }

        /// <summary>
        /// Public, static and writable, so any change applies to every request.
        /// </summary>
        public static int CONNECTION_TIMEOUT = 30000;

        private int _maxRetries = 3;

        protected CancellationTokenSource _cancellationTokenSource;

        public Dictionary<string, string> AdditionalHeaderFields { get; protected set; } = new Dictionary<string, string>();

        public System.IO.Stream InputStream { get; protected set; }

        /// <summary>
        /// Null when no EFAResponseHandler is attached; otherwise read from the handler on each
        /// access, as EFAMessages is.
        /// </summary>
        public ErrorContainer EFAErrors
        {
            get
            {
                if (EFAResponseHandler != null)
                {
                    return EFAResponseHandler.EFAErrors;
                }

                return null;
            }
        }

        public MessageContainer EFAMessages
        {
            get
            {
                if (EFAResponseHandler != null)
                {
                    return EFAResponseHandler.EFAMessages;
                }

                return null;
            }
        }

        public AbstractEFAResponseHandler EFAResponseHandler { get; set; }

        /// <summary>
        /// AddResponseHeader stores keys lower-cased and HasResponseHeader and GetResponseHeader
        /// lower-case their argument, so header lookups ignore case.
        /// </summary>
        private Dictionary<string, IEnumerable<string>> ResponseHeaders { get; set; } = new Dictionary<string, IEnumerable<string>>();

        public bool RequiresEFASession { get; set; }

        public Dictionary<string, List<string>> BackupAdditionalParameters { get; set; } = new Dictionary<string, List<string>>();

        public Dictionary<string, List<string>> AdditionalParameters { get; set; } = new Dictionary<string, List<string>>();

        public long LastServerContact
        {
            get { return _lastServerContact; }
            protected set { _lastServerContact = value; }
        }

        protected int MaxRetries
        {
            get
            {
                return _maxRetries;
            }
            set
            {
                _maxRetries = value;
            }
        }

        public int HttpStatusCode { get; set; }

        public EvletroHttpStatus EvletroHttpStatusCode { get; set; }

        public bool IsActive { get; protected set; }

        public HttpRequest()
        {
            // Starts as NotDefined so HandleError knows to derive the status from HttpStatusCode.
            EvletroHttpStatusCode = EvletroHttpStatus.NotDefined;
        }

        public IHttpListener HttpListener { get; set; }

        protected long Delay { get; set; }

        protected abstract bool IsNoCache { set; }

        protected void AddResponseHeader(string key, IEnumerable<string> value)
        {
            ResponseHeaders.AddOrReplace(key.ToLower(), value);
        }

        public bool HasResponseHeader(string header)
        {
            return ResponseHeaders.ContainsKey(header.ToLower());
        }

        public IEnumerable<string> GetResponseHeader(string header)
        {
            // Returns null rather than throwing when the header was never added.
            if (!HasResponseHeader(header))
            {
                return null;
            }

            return ResponseHeaders[header.ToLower()];
        }

        protected virtual void HandleError()
        {
            // A status already set elsewhere is kept; only NotDefined is mapped from
            // HttpStatusCode.
            if (EvletroHttpStatusCode == EvletroHttpStatus.NotDefined)
            {
                // Example: 302 gives Http201_3xx, 404 gives Http4xx and 503 gives Http5xx, while
                // exactly 200 or anything below it, such as 0, falls to InternalClientError.
                if (HttpStatusCode > 200 && HttpStatusCode < 400)
                {
                    EvletroHttpStatusCode = EvletroHttpStatus.Http201_3xx;
                }
                else if (HttpStatusCode >= 400 && HttpStatusCode < 500)
                {
                    EvletroHttpStatusCode = EvletroHttpStatus.Http4xx;
                }
                else if (HttpStatusCode >= 500)
                {
                    EvletroHttpStatusCode = EvletroHttpStatus.Http5xx;
                }
                else
                {
                    EvletroHttpStatusCode = EvletroHttpStatus.InternalClientError;
                }
            }

            // The listener is told after the status is set, so it can read EvletroHttpStatusCode.
            if (HttpListener != null)
            {
                HttpListener.OnAborted(this);
            }
        }

        protected virtual void HandleResponse() { }

        protected void ParseResponse()
        {
            if (EFAResponseHandler != null)
            {
                long startTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                // PrepareParsing runs before each parse; the parse time is measured in
                // milliseconds and logged verbosely with the handler name.
                EFAResponseHandler.PrepareParsing();

                EFAResponseHandler.ParseResponse(this.InputStream);

                long duration = ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - startTime);

                EvletroLogger.v(EFAResponseHandler.Name + ": Request parsing took " + duration.ToString() + "ms.");
            }
        }

        protected abstract void Request();

        protected bool IsCanceled()
        {
            // True when Abort has cleared IsActive, or when a token source exists and cancellation
            // was requested; a request that never set IsActive also counts as canceled.
            return !IsActive || (_cancellationTokenSource != null && _cancellationTokenSource.IsCancellationRequested);
        }

        public static byte[] ReadStreamToArray(Stream input)
        {
            // Copies in 40 KB chunks until Read returns 0; on IOException it logs and returns
            // null, so callers must check for null.
            byte[] buffer = new byte[40 * 1024];
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }

                    return ms.ToArray();
                }
            }
            catch (IOException e)
            {
                EvletroLogger.e(e);
            }

            return null;
        }

        public object Tag { get; set; }

        public void AddAdditionalParamenter(string key, string para)
        {
            // The new value goes after the existing ones; Union drops duplicates, so adding a
            // value already present leaves the list unchanged.
            if (AdditionalParameters.ContainsKey(key))
            {
                List<string> newparas = new List<string>();

                AdditionalParameters.TryGetValue(key, out newparas);

                List<string> paras = (newparas).Union(new List<string>() { para }).ToList();

                // Remove then Add replaces the stored list with the merged copy.
                AdditionalParameters.Remove(key);

                AdditionalParameters.Add(key, paras);
            }
            else
            {
                AdditionalParameters.Add(key, new List<string>() { para });
            }
        }

        protected void AddAdditionalParamenter(string key, List<string> paras)
        {
            // Unlike the string overload, the new values come first here, followed by existing
            // ones not already among them.
            if (AdditionalParameters.ContainsKey(key))
            {
                List<string> newparas = new List<string>();

                AdditionalParameters.TryGetValue(key, out newparas);

                List<string> newlist = paras.Union(newparas).ToList();

                AdditionalParameters.Remove(key);

                AdditionalParameters.Add(key, newlist);
            }
            else
            {
                // The caller's list object itself is stored, so later changes to it show up in the
                // parameters.
                AdditionalParameters.Add(key, paras);
            }
        }

        internal void AddOrReplaceAdditionalParamenter(string key, string value)
        {
            // Removing first leaves the key with just this one value instead of a merge.
            AdditionalParameters.Remove(key);

            AddAdditionalParamenter(key, value);
        }

        protected string GenerateAdditionalParameterString()
        {
            string additionalParameters = "";

            if (this.AdditionalParameters != null)
            {
                var enumerator = this.AdditionalParameters.GetEnumerator();

                bool isFirstElement = true;
                while (enumerator.MoveNext())
                {
                    string tKey = enumerator.Current.Key;
                    // Only the first value decides the filters below; a null or empty list counts
                    // as an empty string.
                    string tValue = enumerator.Current.Value?.Count > 0 ? enumerator.Current.Value[0] : "";

                    // Keys with these prefixes are left out entirely when their first value is
                    // "0".
                    if (tKey.StartsWith("exclMOT_") && tValue.Equals("0")) continue;
                    if (tKey.StartsWith("trITDepMOTvalue101") && tValue.Equals("0")) continue;
                    if (tKey.StartsWith("trITArrMOTvalue101") && tValue.Equals("0")) continue;
                    if (tKey.StartsWith("realDesc") && tValue.Equals("0")) continue;

                    // The separator goes before every included key except the first, so skipped
                    // keys leave no stray ampersand.
                    if (!isFirstElement)
                    {
                        additionalParameters += "&";
                    }
                    else
                    {
                        isFirstElement = false;
                    }

                    KeyValuePair<string, List<string>> keyValue = enumerator.Current;
                    // Each value becomes its own key=value pair, appended as given without URL
                    // encoding. Example: key a with values 1 and 2, then b with 3, yields
                    // a=1&a=2&b=3.
                    foreach (string strVal in keyValue.Value)
                    {
                        additionalParameters = additionalParameters + enumerator.Current.Key + "=" + strVal;
                        if (enumerator.Current.Value.IndexOf(strVal) < enumerator.Current.Value.Count() - 1)
                        {
                            additionalParameters = additionalParameters + "&";
                        }
                    }
                }
            }

            return additionalParameters;
        }

        protected abstract string GenerateUrl();

        public virtual void Abort()
        {
            // IsActive is cleared first so IsCanceled reports true even when no token source was
            // created.
            IsActive = false;

            if (_cancellationTokenSource != null)
            {
                if (_cancellationTokenSource.Token.CanBeCanceled)
                {
                    _cancellationTokenSource.Cancel();
                }
            }

            if (EFAResponseHandler != null)
            {
                // The attached handler is aborted as well.
                EFAResponseHandler.Abort();
            }

            EvletroLogger.v("HttpRequest aborted");
        }

        /// <summary>
        /// Returns the Response of the Http Request as string.
        /// </summary>
        /// <returns>The respond as string.</returns>
        public string GetResponseAsString()
        {
            System.IO.Stream stream = this.InputStream;

            if (stream != null)
            {

                StringBuilder responseBuilder = new StringBuilder();

                // Lines are appended without separators, so line breaks in the body are not kept.
                using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        responseBuilder.Append(line);
                    }
                }

                // Position is reset only when the stream reports that it can seek.
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }

                return responseBuilder.ToString();
            }

            // An absent stream yields an empty string, not null.
            return "";
        }

        public static void ParseXmlResponse(Byte[] response, AbstractEFAResponseHandler handler)
        {
            try
            {
                // The byte array is wrapped in a new MemoryStream; any exception is logged and
                // then rethrown to the caller.
                handler.ParseResponse(new MemoryStream(response));
            }
            catch (Exception e)
            {
                EvletroLogger.e(e);
                throw e;
            }
        }
    }
}
