/*
 * Fetches a remote app configuration over HTTP GET, stores the raw bytes in
 * cache/last_remote_config.xml, and parses them into a new RemoteAppConfig through
 * RemoteConfigResponseHandler. Start triggers the base class's Request. When the response arrives,
 * HandleResponse saves it and then parses it, and ParseResponse notifies the listener and records
 * an app-start engagement tag.
 */
using Com.Evletro.Common.Http;
using Com.Evletro.Common.UserEngagement;
using Com.Evletro.Common.Util.Storage;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util.Config
{
    public class RemoteConfigRequest : HttpGetRequest
    {
        public class RemoteAppConfig : AppConfig
        {
            public RemoteAppConfig() : base() { }
        }

        private AppConfig _remoteConfig;

        private string _url;

        public RemoteConfigRequest(string url, IHttpListener listener)
        {
            HttpListener = listener;

			_url = url;
        }

        public AppConfig RemoteConfig
        {
            get
            {
                return _remoteConfig;
            }
            set
            {
                _remoteConfig = value;
            }
        }

        /// <summary>
        /// Responses are skipped when the request is no longer active or when the status is
        /// anything other than 200 or 0. The bytes are saved before parsing, so the cached copy is
        /// written even if parsing then throws.
        /// </summary>
        protected override void HandleResponse()
        {
            if (!IsActive)
                return;

            if (HttpStatusCode != 200 && HttpStatusCode != 0)
                return;

            byte[] responseDataArray = ReadStreamToArray(InputStream);

            SaveRemoteConfig(responseDataArray);

            ParseResponse(responseDataArray);
        }

        /// <summary>
        /// Each call replaces RemoteConfig with a fresh object, so values from an earlier parse do
        /// not carry over; the listener is notified only while the request is active.
        /// </summary>
        public void ParseResponse(byte[] response)
        {
            _remoteConfig = new RemoteAppConfig();
            RemoteConfigResponseHandler handler = new RemoteConfigResponseHandler(_remoteConfig);

            ParseXmlResponse(response, handler);

            if (IsActive && HttpListener != null)
			{
                HttpListener.OnResponseReceived(this);
			}

            UserEngagementManager.Instance.HitTag(UserEngagementTags.MAINPAGE_APP_STARTED);
        }

        /// <summary>
        /// Adds a User-Agent header only if none is set, so a header supplied by the caller is
        /// kept.
        /// </summary>
        protected override string GenerateUrl()
        {
            if (!this.AdditionalHeaderFields.ContainsKey("User-Agent"))
                this.AdditionalHeaderFields.Add("User-Agent", "App");

            return this._url;
        }

        /// <summary>
        /// Creates the cache folder if needed and overwrites the file after truncating it; the
        /// result is always true, and exceptions propagate to the caller.
        /// </summary>
        protected bool SaveRemoteConfig(byte[] content)
        {
            IFile appCacheFile = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
            appCacheFile.CreateFolders("cache");

            using (var s = appCacheFile.OpenFileForWrite("cache", "last_remote_config.xml"))
            {
                s.SetLength(0);
                s.Write(content, 0, content.Length);
                s.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                s.Dispose();
            }

            return true;
        }

        public void Start()
        {
            this.Request();
        }
    }
}
