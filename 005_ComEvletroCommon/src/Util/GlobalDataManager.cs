namespace Com.Evletro.Common.Util
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Com.Evletro.Common.Efa.Basic;
    using Com.Evletro.Common.Efa.Http.LineFinder;
    using Com.Evletro.Common.Efa.Http.Point;
    using Com.Evletro.Common.Extensions;
    using Com.Evletro.Common.Http;
    using Com.Evletro.Common.Profile;
    using Xamarin.Forms;

    /// <summary>
    /// App-wide holder for runtime values, the session id, the current Odv and the loaded line
    /// network.
    /// </summary>
    public class GlobalDataManager : IHttpListener
    {
        /// <summary>
        /// Created lazily and without a lock, so the first access from two threads at once could
        /// create two instances.
        /// </summary>
        private static GlobalDataManager _instance;

        /// <summary>
        /// Every access to this dictionary locks on the dictionary itself, while the session id
        /// uses _lockObject.
        /// </summary>
        private Dictionary<string, object> _globalValues = new Dictionary<string, object>();
        private Odv _currentOdv;
        private LineFinderRequest _lineFinderRequest;
        private object _lockObject = new object();
        private string _sessionAppIdAndCounter;
        private readonly Random _random = new Random();

        public const string KEY_INTERACTIVE_NETWORKPLAN_POINTS = "InteractiveNetworkplanPoints";
        public event EventHandler OnLinesLoaded;
        public ResourceDictionary ApplicationResources { get; set; }
        public HashSet<Line> Lines { get; private set; }
        private int SubnetCounter { get; set; }

        /// <summary>
        /// A private constructor keeps Instance as the only way to get an object.
        /// </summary>
        private GlobalDataManager()
        {
        }

        public Odv CurrentOdv
        {
            get
            {
                return _currentOdv;
            }
            set
            {
                _currentOdv = value;
            }
        }

        /// <summary>
        /// this methods returns the app-session id with the current counter
        /// when there is none it is generated new, cached and returned
        /// </summary>
        /// <returns> app-session id with the current counter</returns>
        public string SessionAppIdAndCounter
        {
            get
            {
                lock (_lockObject)
                {
                    if (string.IsNullOrEmpty(_sessionAppIdAndCounter))
                    {
                        // The first read generates and caches the id, and every later read returns
                        // the same string until the process restarts.
                        return GenerateNewAppSessionIdWithCounter(16);
                    }
                    else
                    {
                        return _sessionAppIdAndCounter;
                    }
                }
            }
        }

        public int SessionCounter
        {
            get;
            set;
        }

        /// <summary>
        /// Generates a new app-session id based on characters and numbers and saves/caches it
        /// </summary>
        /// <param name="size">the count of characters in the app-session-id</param>
        /// <param name="lowerCase">whether it will use lower case or upper case characters</param>
        private string GenerateNewAppSessionIdWithCounter(int size, bool lowerCase = false)
        {
            StringBuilder builder = new StringBuilder(size);
            char offset = lowerCase ? 'a' : 'A';
            for (int i = 0; i < size; i++)
            {
                // Random.Next takes an exclusive upper bound, so offset + 26 gives the letters A
                // to Z, or a to z.
                var @char = (char)_random.Next(offset, offset + 26);
                builder.Append(@char);
            }

            // The stored counter is loaded before the increment so numbering continues across app
            // starts.
            if (ProfileManager.Instance.HasAppSetting("SessionCounter"))
            {
                // int.Parse throws if the stored setting is not a number.
                SessionCounter = int.Parse((string)ProfileManager.Instance.GetAppSetting("SessionCounter"));
            }

            _sessionAppIdAndCounter = lowerCase ? builder.ToString().ToLower() : builder.ToString();

            // Each newly generated id raises the persisted counter by one; for example, a stored
            // "4" produces ":5" and saves "5".
            SessionCounter += 1;

            ProfileManager.Instance.AddAppSetting("SessionCounter", SessionCounter.ToString());

            // The result looks like "itdLPxx_appSession=ABCDEFGHIJKLMNOP:5": 16 letters, a colon
            // and the counter.
            _sessionAppIdAndCounter = "itdLPxx_appSession="+_sessionAppIdAndCounter + ":" + SessionCounter.ToString();
            return _sessionAppIdAndCounter;
        }

        /// <summary>
        /// Singleton instance of the application`s global data manager.
        /// </summary>
        public static GlobalDataManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GlobalDataManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns the application`s global value corresponding with the given key.
        /// Beware that this will be only available at runtime.
        /// </summary>
        /// <param name="key">the key</param>
        /// <returns>the value</returns>
        public object GetGlobalValue(string key)
        {
            lock (_globalValues)
            {
                object value = null;
                if (key != null)
                {
                    _globalValues.TryGetValue(key, out value);
                }

                return value;
            }
        }

        /// <summary>
        /// Returns the application`s global value corresponding with the given key. If no value exists,
        /// the given default value will be applied instead.
        /// Beware that this will be only available at runtime.
        /// </summary>
        /// <param name="key">the key</param>
        /// <param name="defaultValue">the value to be used, if no value exists for the given key</param>
        /// <returns></returns>
        public object GetGlobalValue(string key, string defaultValue)
        {
            if (key == null)
            {
                return null;
            }

            lock (_globalValues)
            {
                object value = null;
                _globalValues.TryGetValue(key, out value);
                // Only a stored null falls back to the default; a key that exists with a non-null
                // value always wins.
                return value != null ? value : defaultValue;
            }
        }

        /// <summary>
        /// Returns boolean, if a global value exists or not.
        /// Beware that this will be only available at runtime.
        /// </summary>
        /// <param name="key">the key</param>
        /// <returns>whether the particular value exists</returns>
        public bool HasGlobalValue(string key)
        {
            lock (_globalValues)
            {
                if (key == null)
                {
                    return false;
                }

                return _globalValues.ContainsKey(key);
            }
        }

        /// <summary>
        /// This method saves the application`s global value corresponding with the given key. If an old
        /// value already exists, this value will be overwritten.
        /// Beware that this will be only available at runtime.
        /// If this happens from a manager or another background object, you may get an exception
        /// "A Collection was modified".
        /// When dealing with a background process that does this write from a non-UI thread (timer),
        /// use "SaveAndOverwriteGlobalValueOnMainThread" instead.
        /// </summary>
        /// <param name="key">the key</param>
        /// <param name="value">the value</param>
        public void SaveAndOverwriteGlobalValue(string key, object value)
        {
            lock (_globalValues)
            {
                if (key != null)
                {
                    _globalValues.AddOrReplace(key, value);
                }
            }
        }

        /// <summary>
        /// Removes value and key from the global values.
        /// </summary>
        /// <param name="key"></param>
        public void RemoveGlobalValue(string key)
        {
            lock (_globalValues)
            {
                if (key != null && _globalValues.ContainsKey(key))
                {
                    _globalValues.Remove(key);
                }
            }
        }

        /// <summary>
        /// Loads the line network in an async manner.
        /// </summary>
        public void LoadLines()
        {
            // Once Lines is set, later calls only raise OnLinesLoaded and never reload.
            if (Lines == null)
            {
                _lineFinderRequest = new LineFinderRequest(this);
                if (AppConfig.Instance.Disruption_Subnetworks != null)
                {
                    // The first subnetwork, index 0, is requested now, so the counter already
                    // points to the next one.
                    SubnetCounter = 1;
                    _lineFinderRequest.AddAdditionalParamenter("lineListSubnetwork", AppConfig.Instance.Disruption_Subnetworks[0]);
                }

                _lineFinderRequest.Start();
            }
            else
            {
                this.OnLinesLoaded?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// HTTP request was aborted.
        /// </summary>
        /// <param name="request">the request</param>
        public void OnAborted(HttpRequest request)
        {
            // Clearing the request makes a later response for it fail the reference check, so
            // Lines stays unchanged.
            if (request == _lineFinderRequest)
            {
                _lineFinderRequest = null;
            }
        }

        /// <summary>
        /// Called when a HTTP response like e.g. images/content was requested in the queued requests
        /// </summary>
        /// <param name="request">the request</param>
        /// <param name="newObject">the new requested object</param>
        public void OnContentUpdate(HttpRequest request, object newObject)
        {
        }

        /// <summary>
        /// HTTP response was received.
        /// </summary>
        /// <param name="request">the request</param>
        public void OnResponseReceived(HttpRequest request)
        {
            // Only the coordinates and map name of the first match are copied into _currentOdv,
            // which must already be set.
            if (request is StopFinderRequest)
            {
                StopFinderRequest sf = (StopFinderRequest)request;
                if (sf.PossibleMatches.Count > 0)
                {
                    Odv newOdv = sf.PossibleMatches[0];
                    _currentOdv.CoordX = newOdv.CoordX;
                    _currentOdv.CoordY = newOdv.CoordY;
                    _currentOdv.MapName = newOdv.MapName;
                }
            }
            else if (request == _lineFinderRequest)
            {
                // Lines are de-duplicated with the config's comparison and hashed by Name, or by
                // Number when Name is null; both can't be null.
                var newLines = new HashSet<Line>(new Util.Basic.LambdaEqualityComparer<Line>((a, b) => AppConfig.Instance.AreDisrutpionLinesEqual(a, b), a => (a.Name ?? a.Number).GetHashCode()));

                // This request's lines are added to those already loaded, so each subnetwork
                // response extends Lines.
                if (Lines != null)
                {
                    newLines.UnionWith(Lines);
                }

                newLines.UnionWith(_lineFinderRequest.Lines);
                if (Lines == null)
                {
                    this.Lines = new HashSet<Line>();
                }

                Lines = newLines;

                // Subnetworks load one after another: each response starts the request for the
                // next index until the list is used up.
                if (AppConfig.Instance.Disruption_Subnetworks != null && AppConfig.Instance.Disruption_Subnetworks.Count > SubnetCounter)
                {
                    _lineFinderRequest = new LineFinderRequest(this);
                    _lineFinderRequest.AddAdditionalParamenter("lineListSubnetwork", AppConfig.Instance.Disruption_Subnetworks[SubnetCounter]);
                    _lineFinderRequest.Start();
                    SubnetCounter++;
                }
                else
                {
                    // OnLinesLoaded fires only after the last subnetwork, or after the single
                    // request when no subnetworks are configured.
                    this._lineFinderRequest = null;

                    EvletroLogger.i("GlobalDataManager - Lines loaded: " + Lines.Count);

                    if (this.OnLinesLoaded != null)
                    {
                        this.OnLinesLoaded(this, new EventArgs());
                    }
                }
            }
        }
    }
}
