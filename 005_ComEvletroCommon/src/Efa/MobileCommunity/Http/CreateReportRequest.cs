/*
 * Sends one report, or several at once, to the mobile-community createReport endpoint and parses
 * the reply into a CreateReportResponse. Start checks the preconditions and calls Request on the
 * base class; GeneratePostData builds the JSON body and GenerateUrl the address. HandleResponse
 * fills Response and then tells the listener. The user id is read from the profile when the body
 * is built, not when the object is constructed, so an id stored between those two points is the
 * one sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Newtonsoft.Json;
namespace Com.Evletro.Common.Efa.MobileCommunity.Http
{
    public class CreateReportRequest : HttpPostRequest
    {

        private const string CODE = "Code";
        public const string CONTENT = "Content";
        public const string DATA = "Data";
        private const string ERROR = "Error";
        //ReferenceTypes
        public const string LINE = "Line";
        public const string NOTE = "Note";
        private const string REPORT_ID = "ReportId";
        public const string STOP = "Stop";
        public const string TYPE = "Type";
        private const string USER_ID = "UserId";

        /// <summary>
        /// Filled in GeneratePostData with the profile's mobile-community id, so it reflects the
        /// profile at the moment the body is built.
        /// </summary>
        private string _currentUserId;
        public CreateReportResponse Response { get; set; }

        /// <summary>
        /// The reports to send, filled only by the constructors; their count chooses the body shape
        /// and an empty list stops Start.
        /// </summary>
        private List<Report> _reportsToSend = new List<Report>();

        public CreateReportRequest(Report report, IHttpListener listener)
        {
            HttpListener = listener;
            _reportsToSend.Add(report);
        }

        public CreateReportRequest(List<Report> reports, IHttpListener listener)
        {
            HttpListener = listener;
            _reportsToSend.AddRange(reports);
        }

        protected override HttpContent GeneratePostData()
        {
            _currentUserId = ProfileManager.Instance.GetMobileCommunityID();
            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);
            // One report is sent flat as {"UserId", "Content", "Type", "References": [...]}, while
            // two or more are nested as {"UserId", "Reports": [{"Content", "Type", "References"},
            // ...]}, so the service must accept both shapes.
            if (_reportsToSend.Count == 1) //One Report
            {
                // Disposing the writer at the end of the using block closes the object, so
                // sb.ToString() below must come after the block to see complete JSON.
                using (JsonWriter writer = new JsonTextWriter(stringWriter))
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName(USER_ID);
                    writer.WriteValue(_currentUserId);

                    writer.WritePropertyName(CONTENT);
                    writer.WriteValue(_reportsToSend[0].Content);

                    writer.WritePropertyName(TYPE);
                    // Sends the enum member name as text, the same form the other handlers parse
                    // back with Enum.Parse.
                    writer.WriteValue(_reportsToSend[0].Type.ToString());

                    writer.WritePropertyName("References");
                    writer.WriteStartArray();
                    // Each reference becomes {"Type": ..., "Data": ...}; an empty ReferencesList
                    // still writes "References": [].
                    foreach (Reference r in _reportsToSend[0].ReferencesList)
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName(TYPE);
                        writer.WriteValue(r.Type);
                        writer.WritePropertyName(DATA);
                        writer.WriteValue(r.Data);
                        writer.WriteEndObject();
                    }

                    // WriteEnd closes the innermost open container, which here is the References
                    // array.
                    writer.WriteEnd(); //References
                    writer.WriteEndObject();
                }
            }
            else //multiple reports
            {
                using (JsonWriter writer = new JsonTextWriter(stringWriter))
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName(USER_ID);
                    writer.WriteValue(_currentUserId);

                    writer.WritePropertyName("Reports");
                    writer.WriteStartArray();

                    // Each report gets the same fields as the single-report body except UserId,
                    // which appears once at the top level.
                    foreach (Report report in _reportsToSend)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName(CONTENT);
                        writer.WriteValue(report.Content);

                        writer.WritePropertyName(TYPE);
                        writer.WriteValue(report.Type.ToString());

                        writer.WritePropertyName("References");
                        writer.WriteStartArray();
                        foreach (Reference r in report.ReferencesList)
                        {
                            writer.WriteStartObject();
                            writer.WritePropertyName(TYPE);
                            writer.WriteValue(r.Type);
                            writer.WritePropertyName(DATA);
                            writer.WriteValue(r.Data);
                            writer.WriteEndObject();
                        }

                        writer.WriteEnd(); //References

                        writer.WriteEndObject();
                    }
                    // Closes the Reports array; the following WriteEndObject closes the outer
                    // object.
                    writer.WriteEnd(); //Reports
                    writer.WriteEndObject(); //end of JSON object
                }
            }
            // The body is sent as UTF-8 JSON.
            return new StringContent(sb.ToString(), Encoding.UTF8, "application/json");
        }

        protected override void HandleResponse()
        {
            // Starts with ErrorCode -1, so a reply without a Code field is not mistaken for OK.
            CreateReportResponse crr = new CreateReportResponse();
            using (StreamReader reader = new StreamReader(InputStream))
            using (JsonReader responseReader = new JsonTextReader(reader))
            {
                // A flat scan: every property name at any depth is checked case-insensitively, so
                // ReportId, Code and Error are picked up wherever they appear in the reply.
                while (responseReader.Read())
                {
                    if (responseReader.TokenType.Equals(JsonToken.PropertyName))
                    {
                        string key = responseReader.Value.ToString();
                        if (REPORT_ID.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // ReadAsInt32 advances to the value token; a JSON null leaves the
                            // default ReportId of 0.
                            int? value = responseReader.ReadAsInt32();
                            if (value != null)
                                crr.ReportId = (int)value;
                        }
                        else if (CODE.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            int? value = responseReader.ReadAsInt32();
                            if (value != null)
                                crr.ErrorCode = (int)value;
                        }
                        else if (ERROR.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            crr.ErrorMessage = responseReader.ReadAsString();
                        }
                    }
                }
            }
            // If IsActive is false, the parsed result is dropped and the listener is not called.
            if (IsActive)
            {
                Response = crr;
                EvletroLogger.v("CreateReportResponse: " + crr.ToString());
                if (HttpListener != null)
                    HttpListener.OnResponseReceived(this);
            }
        }

        protected override string GenerateUrl()
        {
            // Joins the base URL and the path with exactly one slash, whether or not the
            // configured base already ends in one, then adds the session query parameters.
            String baseUrl = AppConfig.Instance.MobileCommunity_BaseUrl;
            if (baseUrl.EndsWith(@"/"))
                return baseUrl + "createReport" + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            else
                return baseUrl + @"/" + "createReport" + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }

        public void Start()
        {
            // With no reports nothing is sent and the listener is not informed; only a warning is
            // logged.
            if (_reportsToSend.Count == 0)
            {
                EvletroLogger.w("No reports given. Cannot create.");
                return;
            }
            // A configured base URL is required; without one the listener's OnAborted is called
            // immediately, without any request.
            if (!(AppConfig.Instance.MobileCommunity_BaseUrl == null)) //service url available
            {
                // A request already running is not restarted.
                if (IsActive)
                    return;
                // Set before Request so that the call uses it.
                IsNoCache = true;
                Request();
            }
            else
            {
                HttpListener.OnAborted(this);
            }
        }
    }
}
