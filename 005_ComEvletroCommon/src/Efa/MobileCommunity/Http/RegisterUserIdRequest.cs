/*
 * Registers a newly generated mobile-community user id with the service and, once the service
 * accepts it, stores that id in the profile. GeneratePostData creates the id and keeps it in
 * _currentUserId, so HandleResponse saves exactly the id that was sent. If the reply says the id
 * already exists, Start is called again, and a new body with a new id is built the next time
 * GeneratePostData runs.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Social;
using Com.Evletro.Common.Util;
using Newtonsoft.Json;
namespace Com.Evletro.Common.Efa.MobileCommunity.Http
{
    public class RegisterUserIdRequest : HttpPostRequest
    {

        private const string CODE = "Code";
        private const string ERROR = "Error";
        private const string USER_ID = "UserId";

        /// <summary>
        /// The id that was last sent; it is written to the profile only after the service replies
        /// OK.
        /// </summary>
        private string _currentUserId;

        public RegisterUserIdRequest(IHttpListener listener)
        {
            HttpListener = listener;
        }

        protected override HttpContent GeneratePostData()
        {
            // A fresh id is generated each time the body is built, which is what lets the retry in
            // HandleResponse offer a different id.
            _currentUserId = SocialUtils.GenerateUserId();
            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);
            using (JsonWriter writer = new JsonTextWriter(stringWriter))
            {
                writer.WriteStartObject();
                writer.WritePropertyName(USER_ID);
                writer.WriteValue(_currentUserId);
                writer.WriteEndObject();
            }
            return new StringContent(sb.ToString(), Encoding.UTF8, "application/json");
        }

        protected override void HandleResponse()
        {
            // Starts with ErrorCode -1, so a reply without a Code field takes neither branch
            // below.
            RegisterUserIdResponse rr = new RegisterUserIdResponse();
            using (StreamReader reader = new StreamReader(InputStream))
            using (JsonReader responseReader = new JsonTextReader(reader))
            {
                while (responseReader.Read())
                {
                    if (responseReader.TokenType.Equals(JsonToken.PropertyName))
                    {
                        string key = responseReader.Value.ToString();
                        if (CODE.Equals(key, System.StringComparison.OrdinalIgnoreCase))
                        {
                            int? value = responseReader.ReadAsInt32();
                            if (value != null)
                                rr.ErrorCode = (int)value;
                        }
                        else if (ERROR.Equals(key, System.StringComparison.OrdinalIgnoreCase))
                        {
                            rr.ErrorMessage = responseReader.ReadAsString();
                        }
                    }
                }
            }
            // Logged before the IsActive check, so replies to inactive requests are still logged.
            EvletroLogger.v("RegisterUserIdResponse: " + rr.ToString());
            if (IsActive)
            {
                // On OK the id is stored and the listener is notified; on USER_ID_ALREADY_EXISTS a
                // new registration is started and the listener hears nothing yet; any other code
                // stores nothing and notifies no one.
                if (rr.ErrorCode == MCResponse.OK)
                {
                    ProfileManager.Instance.SetMobileCommunityID(_currentUserId);
                    if (HttpListener != null)
                        HttpListener.OnResponseReceived(this);
                }
                else if (rr.ErrorCode == MCResponse.USER_ID_ALREADY_EXISTS)
                {
                    // Retries until a different code arrives; each attempt sends a newly generated
                    // id.
                    Start();
                }
            }
        }

        protected override void HandleError()
        {
            // The base handling runs first, then the failure is logged as an error.
            base.HandleError();
            EvletroLogger.e("RegisterUserIdRequest failed");
        }

        protected override string GenerateUrl()
        {
            // Always puts a slash between the base URL and the path.
            return AppConfig.Instance.MobileCommunity_BaseUrl + "/registerUserId" + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }

        public void Start()
        {
            // Without a base URL nothing is sent; unlike the other requests here, there is no
            // IsActive guard, so Start always calls Request once the base URL is set.
            if (!(AppConfig.Instance.MobileCommunity_BaseUrl == null))
            {
                IsNoCache = true;
                Request();
            }
        }
    }
}
