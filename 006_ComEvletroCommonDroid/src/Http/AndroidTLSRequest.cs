/*
 * Sends HTTPS requests through Java's HttpsURLConnection and exposes the outcome as properties for
 * the caller to read. Request first clears the previous outcome through Reset. It then sets the
 * method, timeout and headers, writes any POST body, and copies the response headers, status code
 * and a body stream. Callers set RequestMethod, ContentType, PostData and AdditionalHeaderFields
 * before calling Request, and read HttpStatusCode, InputStream, ConnectionHeaders and
 * EvletroHttpStatusCode after it returns. TLSSocketFactoryAndroid4 is a separate socket factory:
 * it builds a TLS context from a given trust manager factory and passes every socket it creates
 * through EnableTLSOnSocket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Javax.Net.Ssl;

namespace Com.Evletro.Common.Droid.Http
{
    /// <summary>
    /// One HTTPS request per Request call. Status, headers and stream are reset first and read
    /// afterwards. Errors are not thrown; they are reported through EvletroHttpStatusCode.
    /// </summary>
    public class AndroidTLSRequest : ITLSRequest
    {
        /// <summary>
        /// Abort sets this flag, and Reset clears it at the start of each Request.
        /// </summary>
        private bool _isAborting;

        public Dictionary<String, String> AdditionalHeaderFields
        {
            get; set;
        }

        public Boolean IsNoCache
        {
            get; set;
        }

        public Dictionary<string, string> ConnectionHeaders
        {
            get; private set;
        }

        public int HttpStatusCode
        {
            get; private set;
        }

        public Stream InputStream
        {
            get; private set;
        }

        public long LastServerContact
        {
            // Counts milliseconds since DateTime's year-one epoch in local time, not Unix time. At
            // 10,000 ticks per millisecond, dividing the tick count gives whole milliseconds. The
            // value is refreshed on reset, before sending, after the status arrives, and when a
            // success stream is opened.
            get; private set;
        } = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

        public EvletroHttpStatus EvletroHttpStatusCode
        {
            get; private set;
        }

        public HttpsRequest.RequestMethods RequestMethod
        {
            get; set;
        }

        public String PostData
        {
            get; set;
        }

        public String ContentType
        {
            get; set;
        }

        /// <summary>
        /// Only records the request in _isAborting. It does not close or disconnect the connection.
        /// </summary>
        public void Abort()
        {
            _isAborting = true;
        }

        public void Request(String urlString)
        {
            Reset();
            try
            {
                // OpenConnection only creates the connection object. No network traffic happens
                // until the output stream, the headers or the response code are first accessed
                // below.
                HttpsURLConnection conn = (HttpsURLConnection)new Java.Net.URL(urlString).OpenConnection();
                // HttpURLConnection uses GET by default, so only HEAD and POST need to be set
                // explicitly.
                if (RequestMethod == HttpsRequest.RequestMethods.HEAD)
                {
                    conn.RequestMethod = "HEAD";
                }
                else if (RequestMethod == HttpsRequest.RequestMethods.POST)
                {
                    conn.RequestMethod = "POST";
                    conn.SetRequestProperty("Content-Type", ContentType);
                }
                // Only the connect timeout is set here. The read timeout keeps the connection's
                // default.
                conn.ConnectTimeout = HttpRequest.CONNECTION_TIMEOUT;
                if (AdditionalHeaderFields != null)
                {
                    foreach (var kv in AdditionalHeaderFields)
                    {
                        conn.SetRequestProperty(kv.Key, kv.Value);
                    }
                }
                // Stamped just before the first network traffic, so it marks the moment the
                // request is sent.
                LastServerContact = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (RequestMethod == HttpsRequest.RequestMethods.POST)
                {

                    // Accessing OutputStream starts the connection. The body is PostData encoded
                    // as UTF-8, and a null PostData makes GetBytes throw, which is reported as
                    // InternalClientError.
                    var outStream = conn.OutputStream;
                    var reqBody = System.Text.Encoding.UTF8.GetBytes(PostData);
                    outStream.Write(reqBody, 0, reqBody.Length);
                    outStream.Flush();
                    outStream.Close();
                }

                // Reset set this to null, so each request starts with a fresh dictionary.
                if (ConnectionHeaders == null)
                {
                    ConnectionHeaders = new Dictionary<string, string>();
                }

                // Reading HeaderFields waits for the response, so the headers come from the
                // server's reply.
                if (conn.HeaderFields != null)
                {
                    foreach (var headerKey in conn.HeaderFields.Keys)
                    {
                        // Java's header map lists the HTTP status line under a null key, and this
                        // check skips it.
                        if (headerKey != null)
                        {
                            // Removing first avoids a duplicate-key exception. GetHeaderField
                            // returns the last value of a repeated header, so each header name
                            // keeps a single value.
                            if (ConnectionHeaders.ContainsKey(headerKey))
                            {
                                ConnectionHeaders.Remove(headerKey);
                            }
                            ConnectionHeaders.Add(headerKey, conn.GetHeaderField(headerKey));
                        }
                    }
                }

                // The status code is converted to a plain int, for example 404.
                // EvletroHttpStatusCode stays NotDefined whenever a response arrives; only the
                // catch blocks change it.
                HttpStatusCode = (int)conn.ResponseCode;
                LastServerContact = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                // Only 200 counts as success. A 201 or 304 reply takes the error branch.
                if (HttpStatusCode == (int)System.Net.HttpStatusCode.OK)
                {
                    InputStream = conn.InputStream;
                    LastServerContact = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                }
                else
                {
                    // ErrorStream can be null when the server sent no error body, so callers must
                    // check InputStream before reading it.
                    InputStream = conn.ErrorStream;
                }
            }
            catch (Java.Net.MalformedURLException e)
            {
                // A malformed URL is a client-side error and is logged.
                EvletroHttpStatusCode = EvletroHttpStatus.InternalClientError;
                EvletroLogger.e(e);
            }
            catch (Java.Net.SocketTimeoutException)
            {
                // A timed-out connect is reported as NoNetworkAvailable and is not logged.
                EvletroHttpStatusCode = EvletroHttpStatus.NoNetworkAvailable;
            }
            catch (Java.Net.SocketException se)
            {
                // Other socket failures, such as a refused connection, are reported as Timeout and
                // are logged.
                EvletroHttpStatusCode = EvletroHttpStatus.Timeout;
                EvletroLogger.e(se);
            }
            catch (Java.Net.UnknownHostException)
            {
                // A failed host name lookup is also reported as Timeout, without logging.
                EvletroHttpStatusCode = EvletroHttpStatus.Timeout;
            }
            catch (IOException ie)
            {
                // Any remaining I/O failure, including errors while reading headers or the status,
                // is reported as InternalClientError.
                EvletroHttpStatusCode = EvletroHttpStatus.InternalClientError;
                EvletroLogger.e(ie);
            }
            catch (Exception e)
            {
                // Catches everything else, such as a failed cast or a null PostData, so Request
                // itself never throws.
                EvletroHttpStatusCode = EvletroHttpStatus.InternalClientError;
                EvletroLogger.e(e);
            }
        }

        /// <summary>
        /// Restores the state of a request that has not run yet. The previous request's stream and
        /// headers are dropped, not closed.
        /// </summary>
        private void Reset()
        {
            _isAborting = false;
            EvletroHttpStatusCode = EvletroHttpStatus.NotDefined;
            HttpStatusCode = 0;
            InputStream = null;
            LastServerContact = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            ConnectionHeaders = null;
        }
    }

    /// <summary>
    /// Delegates to a TLS context's socket factory and limits every SSL socket it creates to TLS
    /// 1.2.
    /// </summary>
    public class TLSSocketFactoryAndroid4 : SSLSocketFactory
    {
        SSLSocketFactory _internalSSLSocketFactory;

        public TLSSocketFactoryAndroid4(TrustManagerFactory tmf)
        {
            var sslcontext = SSLContext.GetInstance("TLS");
            // Passing null key managers means no client certificate is offered. Passing a null
            // random source makes the context use its default.
            sslcontext.Init(null, tmf.GetTrustManagers(), null);
            _internalSSLSocketFactory = sslcontext.SocketFactory;
        }

        public override string[] GetDefaultCipherSuites()
        {
            return _internalSSLSocketFactory.GetDefaultCipherSuites();
        }

        public override string[] GetSupportedCipherSuites()
        {
            return _internalSSLSocketFactory.GetSupportedCipherSuites();
        }

        /// <summary>
        /// This overload layers TLS over an already connected socket.
        /// </summary>
        public override Java.Net.Socket CreateSocket(Java.Net.Socket s, string host, int port, bool autoClose)
        {
            return EnableTLSOnSocket(_internalSSLSocketFactory.CreateSocket(s, host, port, autoClose));
        }

        public override Java.Net.Socket CreateSocket(string host, int port)
        {
            return EnableTLSOnSocket(_internalSSLSocketFactory.CreateSocket(host, port));
        }

        public override Java.Net.Socket CreateSocket(string host, int port, Java.Net.InetAddress localHost, int localPort)
        {
            return EnableTLSOnSocket(_internalSSLSocketFactory.CreateSocket(host, port, localHost, localPort));
        }

        public override Java.Net.Socket CreateSocket(Java.Net.InetAddress host, int port)
        {
            return EnableTLSOnSocket(_internalSSLSocketFactory.CreateSocket(host, port));
        }

        public override Java.Net.Socket CreateSocket(Java.Net.InetAddress address, int port, Java.Net.InetAddress localAddress, int localPort)
        {
            return EnableTLSOnSocket(_internalSSLSocketFactory.CreateSocket(address, port, localAddress, localPort));
        }

        /// <summary>
        /// Sockets that are null or are not SSL sockets pass through unchanged. An SSL socket is
        /// left with TLSv1.2 as its only enabled protocol.
        /// </summary>
        private Java.Net.Socket EnableTLSOnSocket(Java.Net.Socket socket)
        {
            if (socket != null && socket is SSLSocket)
            {
                ((SSLSocket)socket).SetEnabledProtocols(new string[] { "TLSv1.2" });
            }
            return socket;
        }
    }
}
