/*
 * Sends one rating for a report to the mobile community service as a JSON POST and reads back an
 * error code and message. Start checks that a rating and a base URL are present and that no call
 * is already active, then calls the base class Request. The overrides supply the pieces:
 * GenerateUrl gives the address, GeneratePostData gives the body and HandleResponse parses
 * InputStream. HandleResponse stores the result in Response and tells the listener only while
 * IsActive is still true.
 */
namespace Com.Evletro.Common.Efa.MobileCommunity.Http
{
    using System.IO;
    using System.Net.Http;
    using System.Text;
    using Com.Evletro.Common.Efa.MobileCommunity.Basic;
    using Com.Evletro.Common.Http;
    using Com.Evletro.Common.Profile;
    using Com.Evletro.Common.Util;
    using Newtonsoft.Json;

    // Create Rating
    // POST
    public class CreateRatingRequest : HttpPostRequest
    {
        /// <summary>
        /// CODE and ERROR are the reply keys, matched ignoring case. The other constants name the
        /// keys written into the request body.
        /// </summary>
        private const string CODE = "Code";
        private const string ERROR = "Error";
        public const string NOTE = "Note";
        private const string REPORT_ID = "ReportId";
        private const string USER_ID = "UserId";
        public const string VALUE = "Value";

        public Rating Rating { get; set; }
        public CreateRatingResponse Response { get; set; }

        /// <summary>
        /// Only stores the rating and listener. Nothing is sent until Start is called.
        /// </summary>
        public CreateRatingRequest(Rating rating, IHttpListener listener)
        {
            Rating = rating;
            HttpListener = listener;
        }

        protected override HttpContent GeneratePostData()
        {
            // Writes UserId from the profile, then ReportId from Rating.Id, then Value. For
            // example, Id 7, Value 4 and an empty Note give {"UserId":…,"ReportId":7,"Value":4}
            // with no Note key.
            StringBuilder jsonContent = new StringBuilder();

            using (JsonWriter writer = new JsonTextWriter(new StringWriter(jsonContent)))
            {
                writer.WriteStartObject();
                writer.WritePropertyName(USER_ID);
                writer.WriteValue(ProfileManager.Instance.GetMobileCommunityID());

                writer.WritePropertyName(REPORT_ID);
                writer.WriteValue(Rating.Id);

                writer.WritePropertyName(VALUE);
                writer.WriteValue(Rating.Value);

                // A null or empty note leaves the Note key out completely; it is not sent as null
                // or as "".
                if (Rating.Note != null && Rating.Note.Length > 0)
                {
                    writer.WritePropertyName(NOTE);
                    writer.WriteValue(Rating.Note);
                }
                writer.WriteEndObject();
            }

            // ToString runs after the using block, once the writer has been closed and everything
            // it wrote is in jsonContent.
            return new StringContent(jsonContent.ToString(), Encoding.UTF8, "application/json");
        }

        protected override void HandleResponse()
        {
            CreateRatingResponse response = new CreateRatingResponse();

            using (JsonReader reader = new JsonTextReader(new StreamReader(InputStream)))
            {
                // Every token is visited, so a Code or Error key at any depth is picked up, and
                // all other keys are passed over.
                while (reader.Read())
                {
                    if (reader.TokenType.Equals(JsonToken.PropertyName))
                    {
                        string propertyName = reader.Value.ToString();

                        if (CODE.Equals(propertyName, System.StringComparison.OrdinalIgnoreCase))
                        {
                            // ReadAsInt32 moves onto the value. A JSON null leaves ErrorCode at
                            // the response's default.
                            int? code = reader.ReadAsInt32();
                            if (code != null)
                            {
                                response.ErrorCode = (int)code;
                            }
                        }
                        else if (ERROR.Equals(propertyName, System.StringComparison.OrdinalIgnoreCase))
                        {
                            response.ErrorMessage = reader.ReadAsString();
                        }
                    }
                }
            }

            // When the request is no longer active, the parsed response is dropped: Response stays
            // unchanged and the listener is not called.
            if (IsActive)
            {
                Response = response;
                EvletroLogger.i("CreateRatingResponse: " + response.ToString());
                if (HttpListener != null)
                {
                    HttpListener.OnResponseReceived(this);
                }
            }
        }

        protected override string GenerateUrl()
        {
            // The URL is the configured base, then "/createRating?", then the session query text.
            return (AppConfig.Instance.MobileCommunity_BaseUrl + "/createRating?" + GlobalDataManager.Instance.SessionAppIdAndCounter);
        }

        public void Start()
        {
            // Returns early, with only a debug log, if no rating is set. A null base URL or an
            // active request also makes Start do nothing, without any log.
            if (Rating == null)
            {
                EvletroLogger.d("No rating set. cannot create.");
                return;
            }

            if (AppConfig.Instance.MobileCommunity_BaseUrl != null)
            {
                if (!IsActive)
                {
                    // IsNoCache is set right before Request, so each start asks for an uncached
                    // call.
                    IsNoCache = true;
                    this.Request();
                }
            }
        }
    }
}
