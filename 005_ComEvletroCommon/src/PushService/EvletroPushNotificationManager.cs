/*
 * Base class for a push-notification client that subclasses drive through protected methods. It
 * keeps two pieces of state, each persisted as DataContract XML under one profile folder: the
 * device's registration profile and the set of lines the user picked. It also talks to an HTTP
 * backend whose base URL comes from the active EFA profile. Registering posts device data and
 * stores the numeric device ID from the server in the profile, and saving the profile persists it
 * and publishes that ID as a global value. Subscribe, unsubscribe and update then need the saved
 * profile's device ID in their URLs. Every network call blocks the calling thread and reports
 * failure as false.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms;

namespace Com.Evletro.Common.PushService
{
    public abstract class EvletroPushNotificationManager
    {
        /**
        * FILENAMES
        */
        private const String PUSH_SERVICE_PROFILEFOLDER = "profile/pushservice";

        private const String PUSH_SERVICE_SELECTEDLINES_FILENAME = "selectedlines.xml";

        private const String PUSH_SERVICE_SELECTEDPROFILE_FILENAME = "pushnotification_profile.xml";

        /**
         * URIS
         */
        public const String URL_DELETE = "Push/Device/Delete";

        public const String URL_REGISTRATION = "Push/Device/Register";

        public const String URL_UPDATE_STATUS = "Push/Device/Update/";

        public const String URL_DEVICE_ID_CHECK = "Push/Device/Id";

        public const String URL_SUBSCRIBE_SERVICES = "Push/MessageBus/Subscribe/Service/";

        public const String URL_UNSUBSCRIBE_SERVICES = "Push/MessageBus/Unsubscribe/Service/";

        /// <summary>
        /// Read once in the constructor; each request builder calls EndsWith on it, so it must be
        /// non-null when any network method runs.
        /// </summary>
        private String _baseUrl = null;

        /// <summary>
        /// Cache of the stored profile, filled by LoadCurrentPushNotificationProfile or
        /// SaveOrUpdateCurrentPushNotificationProfile; once set, loading never rereads the file.
        /// </summary>
        private EvletroPushNotificationProfile _currentPushProfile = null;

        /// <summary>
        /// Null until LoadSelectedLines runs; every return path of that method leaves it non-null.
        /// </summary>
        protected HashSet<Line> SelectedLines { get; set; }

        protected EvletroPushNotificationManager()
        {
            try
            {
                _baseUrl = ProfileManager.Instance.GetActiveEfa().EvletroPushNotification_BaseUrl;
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error while EvletroPushNotificationManager initialisation", e);
                _baseUrl = ProfileManager.Instance.GetActiveEfa().EvletroPushNotification_BaseUrl;
            }
        }

        /// <summary>
        /// Drops selected lines that are missing from the global line list, and does nothing while
        /// that list is null. Lines load synchronously first so the lock below has an object. The
        /// removal runs on the thread pool, so this method returns before it finishes, and the
        /// removal is serialized only against code that locks the same set.
        /// </summary>
        protected void CleanUpSelectedLines()
        {
            //filter and delete unnecessary lines in selectedLines
            if (GlobalDataManager.Instance.Lines != null)
            {
                if (SelectedLines == null)
                {
                    LoadSelectedLines();
                }

                Task.Run(() =>
                {
                    lock (SelectedLines)
                    {
                        // Each selected line is removed when the global collection's Contains
                        // reports it absent, so Line's equality decides which entries survive.
                        SelectedLines.RemoveWhere(line => (GlobalDataManager.Instance.Lines.Contains(line) == false));
                    }
                });
            }
        }

        /// <summary>
        /// Sends a GET built from the base URL, the delete path and the device ID. Only HTTP 200
        /// returns true; the response body is only logged.
        /// </summary>
        protected Boolean DeletePushNotificationProfile(EvletroPushNotificationProfile pushProfile)
        {
            EvletroLogger.i("Deleting EvletroPushNotificationProfile");

            String deleteUrl = _baseUrl;
            if (!deleteUrl.EndsWith("/"))
            {
                deleteUrl = deleteUrl + "/";
            }
            deleteUrl = deleteUrl + URL_DELETE + pushProfile.DeviceId;

            // GETRequest returns null on any exception, so this null check also covers timeouts
            // and network errors.
            HttpResponseMessage response = GETRequest(deleteUrl);
            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                String answer = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                EvletroLogger.i("Response=" + answer);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the cached profile if present. Otherwise it reads the XML file: an unopenable
        /// file gives null without logging, a zero-length file gives null, and a successful read
        /// fills the cache.
        /// </summary>
        protected EvletroPushNotificationProfile LoadCurrentPushNotificationProfile()
        {
            if (_currentPushProfile != null)
            {
                return _currentPushProfile;
            }

            try
            {
                global::Com.Evletro.Common.Util.Storage.IFile file = DependencyService.Get<global::Com.Evletro.Common.Util.Storage.IFile>(DependencyFetchTarget.NewInstance);
                file.CreateFolders(PUSH_SERVICE_PROFILEFOLDER);

                Stream fileStream = null;
                try
                {
                    fileStream = file.OpenFileForRead(PUSH_SERVICE_PROFILEFOLDER, PUSH_SERVICE_SELECTEDPROFILE_FILENAME);
                }
                catch (Exception)
                {
                    return null;
                }

                // A zero-length file skips deserialization, so the cache stays null and the method
                // returns null instead of throwing.
                if (fileStream.Length > 0)
                {
                    // Max quotas lift the reader's size limits, so large XML documents are not
                    // rejected.
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileStream, XmlDictionaryReaderQuotas.Max);
                    // Root name and namespace must match those used when saving; changing either
                    // makes files already on disk unreadable.
                    DataContractSerializer ser = new DataContractSerializer(
                        typeof(EvletroPushNotificationProfile),
                        "EvletroPushNotificationProfile",
                        typeof(EvletroPushNotificationProfile).Namespace);

                    _currentPushProfile = (EvletroPushNotificationProfile)ser.ReadObject(reader, true);
                    reader.Dispose();
                }
                fileStream.Dispose();

                if (_currentPushProfile != null)
                {
                    // Publishes the device ID under the "PushServiceDeviceID" global key, the same
                    // key the save path writes.
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("PushServiceDeviceID", _currentPushProfile.DeviceId);
                }

                return _currentPushProfile;
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error while loading selected lines for push service");
                EvletroLogger.e(e);
            }
            return null;
        }

        /// <summary>
        /// Returns true when the lines are already loaded, when the file cannot be opened (treated
        /// as no selection) and when reading succeeds. It returns false only when a later step
        /// throws, and even then the set is left as an empty set.
        /// </summary>
        protected Boolean LoadSelectedLines()
        {
            if (SelectedLines != null)
            {
                return true;
            }

            try
            {
                global::Com.Evletro.Common.Util.Storage.IFile file = DependencyService.Get<global::Com.Evletro.Common.Util.Storage.IFile>(DependencyFetchTarget.NewInstance);
                file.CreateFolders(PUSH_SERVICE_PROFILEFOLDER);

                Stream fileStream = null;
                try
                {
                    fileStream = file.OpenFileForRead(PUSH_SERVICE_PROFILEFOLDER, PUSH_SERVICE_SELECTEDLINES_FILENAME);
                }
                catch (Exception)
                {
                    if (SelectedLines == null)
                    {
                        SelectedLines = new HashSet<Line>();
                    }
                    return true;
                }

                if (fileStream.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileStream, XmlDictionaryReaderQuotas.Max);
                    // The "SelectedLines" root name must match the one SaveSelectedLines writes.
                    DataContractSerializer ser = new DataContractSerializer(
                        typeof(HashSet<Line>),
                        "SelectedLines",
                        typeof(HashSet<Line>).Namespace);

                    SelectedLines = (HashSet<Line>)ser.ReadObject(reader, true);
                    reader.Dispose();
                }
                fileStream.Dispose();

                if (SelectedLines == null)
                {
                    SelectedLines = new HashSet<Line>();
                }

                return true;
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error while loading selected lines for push service");
                EvletroLogger.e(e);
            }

            if (SelectedLines == null)
            {
                SelectedLines = new HashSet<Line>();
            }

            return false;
        }

        /// <summary>
        /// Fire-and-forget: the result and any exception are not observed, so SelectedLines may
        /// still be null when this returns.
        /// </summary>
        protected void LoadSelectedLinesAsync()
        {
            Task.Run(() => LoadSelectedLines());
        }

        /// <summary>
        /// Builds a fresh client with a fixed "app" user agent and a JSON Accept header. It blocks
        /// until the response arrives and returns null on any exception. A non-success status still
        /// returns the response, so callers check StatusCode themselves.
        /// </summary>
        private HttpResponseMessage GETRequest(String url)
        {
            HttpClient client = new HttpClient(new HttpClientHandler() { });
            client.DefaultRequestHeaders.UserAgent.Clear();
            client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(new ProductHeaderValue("app")));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                // ConfigureAwait(false) keeps the continuation off the captured context, which
                // avoids the usual deadlock when blocking on the result from the UI thread.
                return client.GetAsync(url).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (TaskCanceledException)
            {
                // A TaskCanceledException from GetAsync is what HttpClient throws when its timeout
                // elapses.
                EvletroLogger.e("HttpRequest TaskCanceledException. Timeout probable.");
            }
            catch (Exception e)
            {
                EvletroLogger.e("HttpRequest Some exception!");
                EvletroLogger.e(e);
            }

            return null;
        }

        /// <summary>
        /// Same setup and error handling as GETRequest, but posts the given content.
        /// </summary>
        private HttpResponseMessage POSTRequest(String url, HttpContent postData)
        {
            HttpClient client = new HttpClient(new HttpClientHandler() { });
            client.DefaultRequestHeaders.UserAgent.Clear();
            client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(new ProductHeaderValue("app")));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                return client.PostAsync(url, postData).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (TaskCanceledException)
            {
                EvletroLogger.e("HttpRequest TaskCanceledException. Timeout probable.");
            }
            catch (Exception e)
            {
                EvletroLogger.e("HttpRequest Some exception!");
                EvletroLogger.e(e);
            }

            return null;
        }

        /// <summary>
        /// Posts the profile's OsType, Token and Active values as a JSON object to the registration
        /// path. Success needs HTTP 200 and a body that parses as a positive integer. On success
        /// the raw body becomes pushProfile.DeviceId, but nothing is saved;
        /// SaveOrUpdateCurrentPushNotificationProfile has to be called for that.
        /// </summary>
        protected bool RegisterForPushNotification(EvletroPushNotificationProfile pushProfile)
        {
            EvletroLogger.i("Registering for EvletroPushNotification");

            String registrationUrl = _baseUrl;
            if (!registrationUrl.EndsWith("/"))
            {
                registrationUrl = registrationUrl + "/";
            }
            registrationUrl += URL_REGISTRATION;

            StringBuilder strBuilder = new StringBuilder();
            // The JSON writer writes into strBuilder through this StringWriter, so the finished
            // text is read from strBuilder after the using block.
            StringWriter stringwriter = new StringWriter(strBuilder);
            using (JsonWriter writer = new JsonTextWriter(stringwriter))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("OsType");
                writer.WriteValue(pushProfile.OsType);

                writer.WritePropertyName("Token");
                writer.WriteValue(pushProfile.DeviceToken);

                writer.WritePropertyName("Active");
                writer.WriteValue(pushProfile.IsActive);

                writer.WriteEndObject();

                // Flushes before strBuilder is read, so all written JSON is in the builder.
                stringwriter.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                stringwriter.Dispose();
            }

            EvletroLogger.i(strBuilder.ToString());

            StringContent httpContent = new StringContent(strBuilder.ToString(), Encoding.UTF8, "application/json");

            HttpResponseMessage response = POSTRequest(registrationUrl, httpContent);
            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                String answer = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                EvletroLogger.i("DeviceID=" + answer);
                int deviceId = 0;
                // A non-numeric body ends as 0 and fails the check below. For example, "42" sets
                // DeviceId to "42" and returns true, while "0" or "error" returns false and leaves
                // the profile unchanged.
                if (!Int32.TryParse(answer, out deviceId))
                {
                    deviceId = 0;
                }

                if (deviceId > 0)
                {
                    pushProfile.DeviceId = answer;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false for null. Otherwise it writes the profile file, and only after a
        /// successful write does it update the cache and publish the device ID globally; an
        /// exception leaves the cache as it was.
        /// </summary>
        protected bool SaveOrUpdateCurrentPushNotificationProfile(EvletroPushNotificationProfile profile)
        {
            if (profile == null)
            {
                return false;
            }

            try
            {
                global::Com.Evletro.Common.Util.Storage.IFile file = DependencyService.Get<global::Com.Evletro.Common.Util.Storage.IFile>(DependencyFetchTarget.NewInstance);
                file.CreateFolders(PUSH_SERVICE_PROFILEFOLDER);
                file.CreateFile(PUSH_SERVICE_PROFILEFOLDER, PUSH_SERVICE_SELECTEDPROFILE_FILENAME, true);

                using (Stream fileStream = file.OpenFileForWrite(PUSH_SERVICE_PROFILEFOLDER, PUSH_SERVICE_SELECTEDPROFILE_FILENAME))
                {
                    // Truncating first keeps a shorter new document from leaving the tail of the
                    // old file behind it.
                    fileStream.SetLength(0);
                    DataContractSerializer ser = new DataContractSerializer(
                        typeof(EvletroPushNotificationProfile),
                        "EvletroPushNotificationProfile",
                        typeof(EvletroPushNotificationProfile).Namespace);
                    ser.WriteObject(fileStream, profile);
                    fileStream.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                }

                _currentPushProfile = profile;

                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("PushServiceDeviceID", _currentPushProfile.DeviceId);

                return true;
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error while saving current for push service");
                EvletroLogger.e(e);
            }
            return false;
        }

        /// <summary>
        /// Serializes the current SelectedLines under the "SelectedLines" root into the
        /// selected-lines file; any failure is logged and returns false.
        /// </summary>
        protected bool SaveSelectedLines()
        {
            try
            {
                global::Com.Evletro.Common.Util.Storage.IFile file = DependencyService.Get<global::Com.Evletro.Common.Util.Storage.IFile>(DependencyFetchTarget.NewInstance);
                file.CreateFolders(PUSH_SERVICE_PROFILEFOLDER);
                file.CreateFile(PUSH_SERVICE_PROFILEFOLDER, PUSH_SERVICE_SELECTEDLINES_FILENAME, true);
                
                using (Stream fileStream = file.OpenFileForWrite(PUSH_SERVICE_PROFILEFOLDER, PUSH_SERVICE_SELECTEDLINES_FILENAME))
                {
                    DataContractSerializer ser = new DataContractSerializer(
                        typeof(HashSet<Line>),
                        "SelectedLines",
                        typeof(HashSet<Line>).Namespace);
                    ser.WriteObject(fileStream, SelectedLines);
                    fileStream.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                }

                return true;
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error while saving selected lines for push service");
                EvletroLogger.e(e);
            }

            return false;
        }

        /// <summary>
        /// Fire-and-forget save; the caller cannot tell whether it succeeded.
        /// </summary>
        protected void SaveSelectedLinesAsync()
        {
            Task.Run(() => SaveSelectedLines());
        }

        /// <summary>
        /// Returns true for a null or empty set without any request, and false when no stored
        /// profile or device ID exists. Otherwise it posts a JSON array of one string per line to
        /// the subscribe path for this device ID, and succeeds only on HTTP 200.
        /// </summary>
        protected Boolean SubscribeLines(HashSet<Line> linesToSubscribe)
        {
            EvletroLogger.i("Subscribing Lines");
            if (linesToSubscribe == null || linesToSubscribe.Count == 0)
            {
                EvletroLogger.i("There is nothing to subscribe.");
                return true;
            }

            EvletroPushNotificationProfile profile = LoadCurrentPushNotificationProfile();
            if (profile == null || profile.DeviceId == null)
            {
                EvletroLogger.i("There is no profile or deviceid available.");
                return false;
            }

            String subscribeUrl = _baseUrl;
            if (!subscribeUrl.EndsWith("/"))
            {
                subscribeUrl += "/";
            }
            subscribeUrl = subscribeUrl + URL_SUBSCRIBE_SERVICES + profile.DeviceId;
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("[");
            int counter = 0;
            foreach (Line line in linesToSubscribe)
            {
                strBuilder.Append("\"");
                // Each entry is Net, a colon, then Branch and Id with nothing between them; for
                // example Net "n", Branch "B" and Id "7" give "n:B7".
                strBuilder.Append(line.Net + ":" + line.Branch + line.Id);
                strBuilder.Append("\"");
                // The counter places a comma after every element but the last, so three lines give
                // ["a","b","c"].
                if (counter != linesToSubscribe.Count - 1)
                {
                    strBuilder.Append(",");
                }

                counter++;
            }
            strBuilder.Append("]");

            EvletroLogger.i(strBuilder.ToString());

            StringContent httpContent = new StringContent(strBuilder.ToString(), Encoding.UTF8, "application/json");

            HttpResponseMessage response = POSTRequest(subscribeUrl, httpContent);
            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                String answer = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                EvletroLogger.i("Subscribed=" + answer);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors SubscribeLines, with the same empty-set, profile and entry-format rules, but
        /// posts to the unsubscribe path.
        /// </summary>
        protected bool UnsubscribeLines(HashSet<Line> linesToUnsubscribe)
        {
            EvletroLogger.i("Unsubscribing Lines");
            if (linesToUnsubscribe == null || linesToUnsubscribe.Count == 0)
            {
                EvletroLogger.i("There is nothing to unsubscribe.");
                return true;
            }

            EvletroPushNotificationProfile profile = LoadCurrentPushNotificationProfile();
            if (profile == null || profile.DeviceId == null)
            {
                EvletroLogger.i("There is no profile or deviceid available.");
                return false;
            }

            String subscribeUrl = _baseUrl;
            if (!subscribeUrl.EndsWith("/"))
            {
                subscribeUrl += "/";
            }
            subscribeUrl = subscribeUrl + URL_UNSUBSCRIBE_SERVICES + profile.DeviceId;
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("[");
            int counter = 0;
            foreach (Line line in linesToUnsubscribe)
            {
                strBuilder.Append("\"");
                strBuilder.Append(line.Net + ":" + line.Branch + line.Id);
                strBuilder.Append("\"");
                if (counter != linesToUnsubscribe.Count - 1)
                {
                    strBuilder.Append(",");
                }

                counter++;
            }
            strBuilder.Append("]");

            EvletroLogger.i(strBuilder.ToString());

            StringContent httpContent = new StringContent(strBuilder.ToString(), Encoding.UTF8, "application/json");

            HttpResponseMessage response = POSTRequest(subscribeUrl, httpContent);
            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                String answer = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                EvletroLogger.i("Unsubscribed=" + answer);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs a profile with a device ID. It posts the same OsType, Token and Active JSON as
        /// registration to the update path for that device. It returns true only on HTTP 200 with a
        /// body that Boolean.TryParse reads as true, case-insensitively; "false", a non-boolean
        /// body or any other status gives false.
        /// </summary>
        protected bool UpdateRegistrationForPushNotification(EvletroPushNotificationProfile updatedProfile)
        {
            EvletroLogger.i("Updating EvletroPushNotification profile...");

            if (updatedProfile == null || updatedProfile.DeviceId == null)
            {
                EvletroLogger.i("...but there is no profile or deviceId available.");
                return false;
            }

            EvletroLogger.i("..for deviceId=" + updatedProfile.DeviceId);

            String updateUrl = _baseUrl;
            if (!updateUrl.EndsWith("/"))
            {
                updateUrl = updateUrl + "/";
            }
            updateUrl = updateUrl + URL_UPDATE_STATUS + updatedProfile.DeviceId;

            StringBuilder strBuilder = new StringBuilder();
            StringWriter stringwriter = new StringWriter(strBuilder);
            using (JsonWriter writer = new JsonTextWriter(stringwriter))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("OsType");
                writer.WriteValue(updatedProfile.OsType);

                writer.WritePropertyName("Token");
                writer.WriteValue(updatedProfile.DeviceToken);

                writer.WritePropertyName("Active");
                writer.WriteValue(updatedProfile.IsActive);

                writer.WriteEndObject();

                stringwriter.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                stringwriter.Dispose();
            }

            EvletroLogger.i(strBuilder.ToString());

            StringContent httpContent = new StringContent(strBuilder.ToString(), Encoding.UTF8, "application/json");

            HttpResponseMessage response = POSTRequest(updateUrl, httpContent);
            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                String answer = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                EvletroLogger.i("Success=" + answer);
                bool update = false;
                if (Boolean.TryParse(answer, out update))
                {
                    if (update)
                    {
                        return true;
                    }
                }
            }

            EvletroLogger.i("EvletroPushNotification profile update unsuccessful");
            return false;
        }
    }

    /// <summary>
    /// Device registration data persisted by the manager as XML; DeviceId stays null until a
    /// registration succeeds.
    /// </summary>
    [DataContract]
    public class EvletroPushNotificationProfile
    {
        private string _deviceId;
        private string _deviceToken = "";
        private bool _isActive = true;
        /// <summary>
        /// Default OS type sent in the register and update bodies unless a caller overwrites it.
        /// </summary>
        private string _osType = "1024";
        private string _osVersion = "";

        /// <summary>
        /// DataContractSerializer does not run constructors or field initializers, so this
        /// reapplies the defaults before the XML values are read in; members missing from the file
        /// keep these values, and _deviceId stays null.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            //Set default values
            _deviceToken = "";
            _isActive = true;
            _osType = "1024";
            _osVersion = "";
        }

        [DataMember]
        public string DeviceId
        {
            get
            {
                return _deviceId;
            }
            set
            {
                _deviceId = value;
            }
        }

        [DataMember]
        public string DeviceToken
        {
            get
            {
                return _deviceToken;
            }
            set
            {
                _deviceToken = value;
            }
        }

        [DataMember]
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
            }
        }

        [DataMember]
        public string OsType
        {
            get
            {
                return _osType;
            }
            set
            {
                _osType = value;
            }
        }

        [DataMember]
        public string OsVersion
        {
            get
            {
                return _osVersion;
            }
            set
            {
                _osVersion = value;
            }
        }

        /// <summary>
        /// Lists every field, the device token included.
        /// </summary>
        public override string ToString()
        {
            return "(DeviceID=" + _deviceId + ", Token=" + _deviceToken + ", OsType=" + _osType +
                ", OsVersion=" + _osVersion + ", Active=" + _isActive.ToString() + ")";
        }
    }
}
