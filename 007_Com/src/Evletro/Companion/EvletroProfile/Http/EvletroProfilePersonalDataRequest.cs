/*
 * Builds the URL and the Authorization header from AppConfig and the token, reads the JSON reply,
 * and reports to the listener given in the constructor, normally EvletroProfileManager. The
 * listener gets OnResponseReceived or OnAborted and reads Profile during that callback.
 */
using System;
using System.IO;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evletro.Companion.EvletroProfile.Http
{
    /// <summary>
    /// Fetches personal data with the token and wraps it with that token into a new EvletroProfile.
    /// </summary>
    public class EvletroProfilePersonalDataRequest : HttpGetRequest
    {
        private AccessToken _token;


        public EvletroProfile Profile { get; private set; }

        public EvletroProfilePersonalDataRequest(AccessToken token, IHttpListener listener) : base()
        {
            _token = token;
            HttpListener = listener;
        }

        protected override String GenerateUrl()
        {

            String url = AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_BaseUrl;
            // Adds a slash only when one is missing: "base" and "base/" both become "base/" before
            // the resource name.
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            AddAuthorizationHeader(new System.Net.Http.Headers.AuthenticationHeaderValue(_token.TokenType, _token.Token));

            url += AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_PersonalData_Resource;

            // The session app id and counter form the whole query string.
            url += "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;

            return url;
        }

        public void Start()
        {
            if (IsActive)
            {
                // Restarting an active request cancels the earlier run first.
                Abort();
            }
            IsNoCache = true;
            Request();
        }

        protected override void HandleResponse()
        {


            // An aborted request delivers nothing to the listener.
            if (!IsActive)
            {
                return;
            }

            StreamReader reader = new StreamReader(InputStream);
            String response = reader.ReadToEnd();
            reader.Dispose();

            JObject o = JObject.Parse(response);

            try
            {
                JArray valueObject = (JArray)o["value"];
                // An empty array leaves Profile null but is still reported as a response. Only the
                // first element is used, so with two entries the second is ignored.
                if (valueObject.Count > 0)
                {
                    JObject data = (JObject)valueObject[0];

                    Profile = new EvletroProfile
                    {
                        AccessToken = _token,
                        PersonalData = JsonConvert.DeserializeObject<EvletroPersonalData>(data.ToString())
                    };
                }

                if (IsActive && HttpListener != null)
                {
                    HttpListener.OnResponseReceived(this);
                }
            }
            catch (Exception e)
            {
                // A missing "value", or one that isn't an array, throws above and is logged here,
                // then reported as OnAborted.
                EvletroLogger.e(e);
                if (IsActive && HttpListener != null)
                {
                    HttpListener.OnAborted(this);
                }
            }
        }
    }
}
