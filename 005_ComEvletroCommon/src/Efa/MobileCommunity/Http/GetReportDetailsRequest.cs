/*
 * Fetches the details of one report by id from the getReportDetails endpoint and turns the JSON
 * reply into a GetReportDetailsResponse. The constructor stores the id, Start checks it and the
 * base URL, GeneratePostData sends the user id with it, and HandleResponse parses and then
 * notifies the listener. The reply does not have to repeat the id: the parsed report takes
 * ReportId from this request.
 */
using System;
using System.Globalization;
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
    public class GetReportDetailsRequest : HttpPostRequest
    {

        private const string AMOUNTOFRATINGS = "AmountRatings";
        private const string CODE = "Code";
        public const string CONTENT = "Content";
        public const string CREATOR = "Creator";
        public const string CREATOR_NAME = "CreatorName";
        public const string DATA = "Data";
        private const string ERROR = "Error";
        public const string LIABILITY = "Liability";
        private const string REFERENCES = "References";
        private const string REPORT_ID = "ReportId";
        private const string REPORTS = "Reports";
        public const string TYPE = "Type";
        private const string USER_ID = "UserId";

        /// <summary>
        /// Must be greater than 0 for Start to send anything.
        /// </summary>
        public int ReportId { get; set; }
        /// <summary>
        /// Set only in HandleResponse, and only while IsActive is true.
        /// </summary>
        public GetReportDetailsResponse Response { get; private set; }

        public GetReportDetailsRequest(int reportId, IHttpListener listener)
        {
            ReportId = reportId;
            HttpListener = listener;
        }

        protected override HttpContent GeneratePostData()
        {
            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);
            using (JsonWriter writer = new JsonTextWriter(stringWriter))
            {
                writer.WriteStartObject();

                writer.WritePropertyName(USER_ID);
                // The profile's user id is read when the body is built and sent with the numeric
                // report id, for example {"UserId": ..., "ReportId": 42}.
                writer.WriteValue(ProfileManager.Instance.GetMobileCommunityID());

                writer.WritePropertyName(REPORT_ID);
                writer.WriteValue(ReportId);

                writer.WriteEndObject();
            }
            return new StringContent(sb.ToString(), Encoding.UTF8, "application/json");
        }

        protected override void HandleResponse()
        {
            // Starts with ErrorCode -1, so the report check below does not treat a reply without a
            // Code field as REPORT_ID_NOT_EXIST.
            GetReportDetailsResponse grdr = new GetReportDetailsResponse();
            using (StreamReader reader = new StreamReader(InputStream))
            using (JsonReader responseReader = new JsonTextReader(reader))
            {
                // One report is filled from the whole reply; Id comes from the request because the
                // parser reads no id field.
                Report report = new Report();
                report.Id = ReportId;
                bool discarded = false;
                // Property names at any depth are matched case-insensitively; the References
                // branch below reads its own nested Type and Data keys, so those keys do not reach
                // the report's Type branch.
                while (responseReader.Read())
                {
                    if (responseReader.TokenType.Equals(JsonToken.PropertyName))
                    {
                        string key = responseReader.Value.ToString();
                        if (CODE.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            int? value = responseReader.ReadAsInt32();
                            if (value != null)
                                grdr.ErrorCode = (int)value;
                        }
                        else if (ERROR.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            grdr.ErrorMessage = responseReader.ReadAsString();
                        }
                        else if (CONTENT.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            report.Content = responseReader.ReadAsString();
                        }
                        else if (TYPE.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // The text is upper-cased before the enum is parsed, so a reply value
                            // of "disruption" maps to the member DISRUPTION.
                            string value = responseReader.ReadAsString().ToUpperInvariant();
                            try
                            {
                                report.Type = (ReportType)Enum.Parse(typeof(ReportType), value);
                            }
                            catch (Exception)
                            {
                                // An unknown type discards the whole report. Fields that arrive
                                // after this point are still read but not exposed.
                                discarded = true;
                            }
                        }
                        else if (AMOUNTOFRATINGS.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // Cast straight to int, unlike Code, which is checked for null.
                            report.AmountOfRatings = (int)responseReader.ReadAsInt32();
                        }
                        else if (LIABILITY.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // Parsed with the invariant culture, so "0.75" gives 0.75f on any
                            // device language.
                            report.Liability = float.Parse(responseReader.ReadAsString(), CultureInfo.InvariantCulture);
                        }
                        else if (CREATOR.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // bool.Parse accepts "true" or "false" in any letter case.
                            report.Creator = bool.Parse(responseReader.ReadAsString());
                        }
                        else if (REFERENCES.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // The first Read reaches the array start; the second reaches the first
                            // reference object, or the array end for [].
                            responseReader.Read(); // start of array
                            responseReader.Read();
                            while (!responseReader.TokenType.Equals(JsonToken.EndArray))
                            {
                                Reference reference = new Reference();
                                // Walks the reference object one token at a time until its end;
                                // ReadAsString consumes each value, so the Read below lands on the
                                // next property name or the end of the object.
                                while (!responseReader.TokenType.Equals(JsonToken.EndObject))
                                {
                                    if (responseReader.TokenType.Equals(JsonToken.PropertyName))
                                    {
                                        key = responseReader.Value.ToString();

                                        if (TYPE.Equals(key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            reference.Type = responseReader.ReadAsString();
                                        }
                                        else if (DATA.Equals(key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            reference.Data = responseReader.ReadAsString();
                                        }
                                    }
                                    responseReader.Read();
                                }

                                // Steps past the end of the object onto the next reference or the
                                // end of the array, which ends the outer loop.
                                responseReader.Read(); // close of
                                                        // reference object

                                report.ReferencesList.Add(reference);
                            }
                        }
                    }
                }
                // A report is exposed unless the reply said REPORT_ID_NOT_EXIST or its type was
                // unknown; with any other code the report is still attached, with whatever fields
                // were read.
                if (grdr.ErrorCode != MCResponse.REPORT_ID_NOT_EXIST && !discarded)
                    grdr.Report = report;
            }
            // If IsActive is false, the parsed result is dropped and the listener is not called.
            if (IsActive)
            {
                Response = grdr;
                EvletroLogger.v("GetReportDetailsResponse: " + grdr.ToString());
                if (HttpListener != null)
                    HttpListener.OnResponseReceived(this);
            }
        }

        protected override string GenerateUrl()
        {
            // Always puts a slash between the base URL and the path, then appends the session
            // query parameters.
            return AppConfig.Instance.MobileCommunity_BaseUrl + "/getReportDetails" + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }

        public void Start()
        {
            // If the id is not positive or no base URL is set, nothing is sent and the listener is
            // not informed; a request already running is not restarted.
            if (ReportId > 0 && !(AppConfig.Instance.MobileCommunity_BaseUrl == null))
            {
                if (IsActive)
                    return;
                IsNoCache = true;
                Request();
            }
        }
    }
}
