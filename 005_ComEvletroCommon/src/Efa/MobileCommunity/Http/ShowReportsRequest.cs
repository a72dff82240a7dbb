/*
 * Asks the showReports endpoint for the reports visible to the current user and parses the reply
 * into a ShowReportsResponse list. GeneratePostData sends only the user id, and GenerateUrl picks
 * the report types through query parameters, including occupancy only when one of the occupancy
 * settings is on. HandleResponse walks the JSON token by token: it collects a Report for each
 * element of the Reports array, reads Code and Error wherever else they appear, and then notifies
 * the listener. A report whose type does not parse is dropped alone, while the rest of the list is
 * still read.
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
    public class ShowReportsRequest : HttpPostRequest
    {

        private const string AMOUNTOFRATINGS = "AmountRatings";
        private const string CODE = "Code";
        public const string CONTENT = "Content";
        public const string CREATOR = "Creator";
        public const string CREATOR_NAME = "CreatorName";
        public const string DATA = "Data";
        private const string ERROR = "Error";
        private const string ID = "Id";
        public const string LIABILITY = "Liability";
        private const string REFERENCES = "References";
        private const string REPORTS = "Reports";
        public const string TYPE = "Type";
        private const string USER_ID = "UserId";

        /// <summary>
        /// Set only in HandleResponse, and only while IsActive is true.
        /// </summary>
        public ShowReportsResponse Response { get; set; }

        public ShowReportsRequest(IHttpListener listener)
        {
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
                // The only field in the body is the profile's user id, read at the moment the body
                // is built.
                writer.WriteValue(ProfileManager.Instance.GetMobileCommunityID());

                writer.WriteEndObject();
            }
            return new StringContent(sb.ToString(), Encoding.UTF8, "application/json");
        }

        protected override void HandleResponse()
        {
            // Starts with ErrorCode -1, so a reply without a Code field is not mistaken for OK.
            ShowReportsResponse zlsr = new ShowReportsResponse();
            Report report = null;
            // Shared by all references: each one gets a new instance before it is filled and
            // added.
            Reference reference = null;
            using (StreamReader reader = new StreamReader(InputStream))
            using (JsonReader responseReader = new JsonTextReader(reader))
            {
                while (responseReader.Read())
                {
                    if (responseReader.TokenType.Equals(JsonToken.PropertyName))
                    {
                        string key = responseReader.Value.ToString();
                        if (REPORTS.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // Moves onto the StartArray token of Reports; the loop below expects
                            // to start from there.
                            responseReader.Read();
                            while (!responseReader.TokenType.Equals(JsonToken.EndArray))
                            {
                                // A new report is created for each element; the first pass starts
                                // on the StartArray token, later passes start on the StartObject
                                // token of the next element.
                                report = new Report();
                                // Stops at the end of the current report object, or at the end of
                                // the array when no object follows. For "Reports": [] the loop
                                // goes StartArray, then EndArray, and the break below ends the
                                // list with no report added.
                                while (!responseReader.TokenType.Equals(JsonToken.EndObject) &&
                                       !responseReader.TokenType.Equals(JsonToken.EndArray))
                                {
                                    // Once report has been set to null by an unknown type, its
                                    // later properties go to the Skip branch below instead of
                                    // being parsed.
                                    if (responseReader.TokenType.Equals(JsonToken.PropertyName) && report != null)
                                    {
                                        key = responseReader.Value.ToString();
                                        if (ID.Equals(key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // ReadAsInt32 moves to the value; a JSON null leaves
                                            // Id at its default.
                                            int? value = responseReader.ReadAsInt32();
                                            if (value != null)
                                                report.Id = (int)value;
                                        }
                                        else if (CONTENT.Equals(key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            report.Content = responseReader.ReadAsString();
                                        }
                                        else if (TYPE.Equals(key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Upper-cased before parsing, so "occupancy" maps to
                                            // the member OCCUPANCY.
                                            string value = responseReader.ReadAsString().ToUpperInvariant();
                                            try
                                            {
                                                report.Type = (ReportType)Enum.Parse(typeof(ReportType), value);
                                            }
                                            catch (Exception)
                                            {
                                                // Marks this report as dropped; the properties read
                                                // before Type went onto an object that is not kept.
                                                report = null;
                                            }
                                        }
                                        else if (AMOUNTOFRATINGS.Equals(key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Cast straight to int, unlike Id and Code, which are
                                            // checked for null.
                                            report.AmountOfRatings = (int)responseReader.ReadAsInt32();
                                        }
                                        else if (LIABILITY.Equals(key, StringComparison.OrdinalIgnoreCase))

                                        {
                                            // Parsed with the invariant culture, so "0.75" gives
                                            // 0.75f whatever the device language.
                                            report.Liability = float.Parse(responseReader.ReadAsString(), CultureInfo.InvariantCulture);
                                        }
                                        else if (CREATOR.Equals(key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // bool.Parse accepts "true" or "false" in any letter
                                            // case.
                                            report.Creator = bool.Parse(responseReader.ReadAsString());
                                        }
                                        else if (REFERENCES.Equals(key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Accepts either an array or a non-array value such as
                                            // null: only after StartArray does the next Read move
                                            // to the first reference or to the array end.
                                            responseReader.Read(); // start of references list, or null
                                            if (responseReader.TokenType.Equals(JsonToken.StartArray))
                                                responseReader.Read(); // first reference object or end of list
                                            // Loops while the token is a reference object; it
                                            // stops on EndArray or, for "References": null, at
                                            // once, and the Read at the end of the report loop
                                            // then moves past that token.
                                            while (responseReader.TokenType.Equals(JsonToken.StartObject))
                                            {
                                                reference = new Reference();
                                                // Walks one reference object; ReadAsString consumes
                                                // each value, so each Read lands on the next
                                                // property name or the end of the object.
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

                                                // Moves onto the next reference object or the end of
                                                // the References array.
                                                responseReader.Read(); // close of reference object

                                                report.ReferencesList.Add(reference);
                                            }
                                        }
                                    }
                                    else if (responseReader.TokenType.Equals(JsonToken.PropertyName))
                                        responseReader.Skip(); // whole value of a skipped property
                                    // Advances to the next property, or to the end of the report
                                    // object.
                                    responseReader.Read();
                                }

                                // Reached only when the array held no further object.
                                if (responseReader.TokenType.Equals(JsonToken.EndArray))
                                    break; // close reports

                                // Moves onto the next element's StartObject, or onto EndArray,
                                // which ends the outer loop.
                                responseReader.Read(); // close of report
                                                       // object
                                if (report != null)
                                    zlsr.ReportList.Add(report);
                            }
                        }
                        else if (CODE.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            int? value = responseReader.ReadAsInt32();
                            if (value != null)
                                zlsr.ErrorCode = (int)value;
                        }
                        else if (ERROR.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            zlsr.ErrorMessage = responseReader.ReadAsString();
                        }
                    }
                }
            }
            // If IsActive is false, the parsed result is dropped and the listener is not called.
            if (IsActive)
            {
                Response = zlsr;
                EvletroLogger.v("ShowReportsResponse: " + zlsr.ToString());
                if (HttpListener != null)
                    HttpListener.OnResponseReceived(this);
            }
        }

        protected override string GenerateUrl()
        {
            // Joins the base URL and showReports with exactly one slash whatever the base ends
            // with.
            string url = AppConfig.Instance.MobileCommunity_BaseUrl;
            if (url.EndsWith(@"/"))
            {
                url += "showReports" + "?";
            }
            else
            {
                url += @"/" + "showReports" + "?";
            }

            // Each report type becomes a repeated type parameter; INFRASTRUCTURE and DISRUPTION
            // are always requested.
            url += "&type=INFRASTRUCTURE";

            url += "&type=DISRUPTION";

            // Occupancy reports are requested only when either occupancy display setting is on.
            if (AppConfig.Instance.MobileCommunity_ShowOccupancyInDepartures || AppConfig.Instance.MobileCommunity_ShowOccupancyInTripDetails)
            {
                url += "&type=OCCUPANCY";
            }

            // Adds a separator between the last type parameter and the session parameters; with no
            // occupancy the result is base/showReports?&type=INFRASTRUCTURE&type=DISRUPTION&
            // followed by the session parameters.
            if (!url.EndsWith(@"&"))
                url += @"&";

            url += GlobalDataManager.Instance.SessionAppIdAndCounter;
            return url;
        }

        public void Start()
        {
            // Without a base URL nothing is sent and the listener is not informed; a request
            // already running is not restarted.
            if (!(AppConfig.Instance.MobileCommunity_BaseUrl == null)) //service url available
            {
                if (IsActive)
                    return;
                IsNoCache = true;
                Request();
            }
        }
    }
}
