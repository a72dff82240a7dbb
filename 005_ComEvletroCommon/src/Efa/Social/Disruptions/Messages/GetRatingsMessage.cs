/*
 * Builds the JSON body for asking for a report's ratings and turns the JSON reply into a
 * GetRatingsResponse. createJson writes an indented object holding UserId and ReportId.
 * parseResponse steps through the reply token by token. It collects one Rating per object in the
 * Ratings array and also picks up Code and Error wherever they appear. All key matches compare the
 * upper-case forms, so the case of the keys does not matter.
 */
namespace Com.Evletro.Common.Efa.Social.Disruptions.Messages
{
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Basic;
    using Com.Evletro.Common.Efa.MobileCommunity.Basic;
    using Newtonsoft.Json;

    public class GetRatingsMessage
    {
        private const string TAG = "GetRatingsMessage";

        private const string USER_ID = "UserId";

        private const string REPORT_ID = "ReportId";

        public const string CODE = "Code";
        public const string CREATOR = "Creator";
        public const string CREATOR_NAME = "CreatorName";
        public const string ERROR = "Error";
        public const string ID = "Id";
        public const string NOTE = "Note";
        public const string RATINGS = "Ratings";
        public const string VALUE = "Value";

        /// <summary>
        /// For example, createJson(12, "abc") returns an indented object {"UserId": "abc",
        /// "ReportId": 12} spread over several lines. The caller gets the StringBuilder itself, not
        /// a string.
        /// </summary>
        public static StringBuilder createJson(int reportId, string userId)
        {
            StringBuilder jsonContent = new StringBuilder();

            using (JsonWriter writer = new JsonTextWriter(new StringWriter(jsonContent)))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartObject();
                writer.WritePropertyName(USER_ID);
                writer.WriteValue(userId);
                writer.WritePropertyName(REPORT_ID);
                writer.WriteValue(reportId);
                writer.WriteEndObject();
            }

            return jsonContent;
        }

        /// <summary>
        /// Example: {"Ratings":[{"Id":1,"Value":"2.5"}],"Code":3} gives one Rating with Id 1 and
        /// Value 2.5, an ErrorCode of 3 and a null ErrorMessage.
        /// </summary>
        public static GetRatingsResponse parseResponse(Stream input)
        {
            GetRatingsResponse response = new GetRatingsResponse();
            // Declared outside the loops. Each array element gets a new instance before it is
            // filled.
            Rating rating = null;

            using (JsonReader reader = new JsonTextReader(new StreamReader(input)))
            {
                while (reader.Read())
                {
                    if (reader.TokenType.Equals(JsonToken.PropertyName))
                    {
                        string propertyName = reader.Value.ToString();

                        if (RATINGS.ToUpper().Equals(propertyName.ToUpper()))
                        {
                            //Reading Array start
                            reader.Read();
                            // If Ratings is not an array, the while loop below starts on some
                            // other token and adds no ratings.
                            if (reader.TokenType.Equals(JsonToken.StartArray))
                            {
                                reader.Read();
                            }
                            // Each pass handles one array element. The loop ends when the token
                            // after an element is not StartObject, for example EndArray.
                            while (reader.TokenType.Equals(JsonToken.StartObject))
                            {
                                rating = new Rating();
                                // The ReadAs… calls move the reader onto the value. The Read at
                                // the bottom then moves to the next key, or to the closing
                                // EndObject.
                                while (!reader.TokenType.Equals(JsonToken.EndObject))
                                {
                                    if (reader.TokenType.Equals(JsonToken.PropertyName))
                                    {
                                        propertyName = reader.Value.ToString();

                                        if (ID.ToUpper().Equals(propertyName.ToUpper()))
                                        {
                                            // A null Id leaves the rating's Id at its default.
                                            int? id = reader.ReadAsInt32();
                                            if (id != null)
                                            {
                                                rating.Id = (int)id;
                                            }
                                        }
                                        else if (NOTE.ToUpper().Equals(propertyName.ToUpper()))
                                        {
                                            rating.Note = reader.ReadAsString();
                                        }
                                        else if (VALUE.ToUpper().Equals(propertyName.ToUpper()))
                                        {
                                            // This throws when Value is missing or cannot be
                                            // parsed. The parse uses the invariant culture.
                                            rating.Value = float.Parse(reader.ReadAsString(), CultureInfo.InvariantCulture);
                                        }
                                        else if(CREATOR.ToUpper().Equals(propertyName.ToUpper()))
                                        {
                                            // bool.Parse accepts "true" or "false" in any letter
                                            // case. It throws on null or any other text, and that
                                            // stops the whole parse.
                                            rating.Creator = bool.Parse(reader.ReadAsString());
                                        }
                                        else if(CREATOR_NAME.ToUpper().Equals(propertyName.ToUpper()))
                                        {
                                            rating.CreatorName = reader.ReadAsString();
                                        }
                                    }
                                    reader.Read();
                                }
                                // Moves past the element's EndObject, onto the next element or the
                                // end of the array. The rating is added only after its whole
                                // object has been read.
                                reader.Read();
                                response.RatingList.Add(rating);
                            }
                        }
                        else if (CODE.ToUpper().Equals(propertyName.ToUpper()))
                        {
                            // A null Code leaves ErrorCode at 0.
                            int? code = reader.ReadAsInt32();
                            if (code != null)
                            {
                                response.ErrorCode = (int)code;
                            }
                        }
                        else if (ERROR.ToUpper().Equals(propertyName.ToUpper()))
                        {
                            response.ErrorMessage = reader.ReadAsString();
                        }
                    }
                }
            }

            return response;
        }
    }
}
