using System;
using System.Net.Http.Headers;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using static Com.Evletro.Common.Efa.Basic.Odv;

namespace Com.Evletro.Common.Efa.Http.ModeSharing
{
    /// <summary>
    /// Base of the rental requests to the sharing operator's booking service: posts JSON with the
    /// user's access token to BookingBaseUrl and reads the service's rental objects and system
    /// messages. A rental object is {"code", "lockCode", "startingTime", "endingTime" (date text
    /// yyyy-MM-ddTHH:mm:ss, or milliseconds on the app's tick scale), "isPaused",
    /// "origin"/"destination": {"id", "name", "coordinates": [x, y]},
    /// "vehicle": {"id", "operatorId", "operatorName"}, "costs": {"currency", "price"}}; a system
    /// message is {"systemMessage": {"type", "module", "code", "message"}}.
    /// </summary>
    public abstract class ModeSharingRentalPostRequest : HttpPostRequest
    {
        public class ModeSharingErrorArgs : EventArgs
        {
            public ModeSharingUtils.ModeSharingError Error { get; private set; }

            public ModeSharingErrorArgs(ModeSharingUtils.ModeSharingError error)
            {
                Error = error;
            }
        }

        protected string _baseUrl = AppConfig.Instance.ModeSharingBookingConfig?.BookingBaseUrl;
        protected string _operatorID;
        protected ModeSharingAccessTokenRequest.TokenParameters _tokenParameters;

        public event EventHandler OnRequestFinished;

        public event EventHandler<ModeSharingErrorArgs> OnRequestFailed;

        /// <summary>
        /// The service's last system message; null when it sent none.
        /// </summary>
        public SharingSystemMessage SystemMessage { get; private set; }

        protected void AddAuthorizationHeader()
        {
            if (_tokenParameters != null)
            {
                AddAuthorizationHeader(new AuthenticationHeaderValue(_tokenParameters.TokenType ?? "Bearer", _tokenParameters.AccessToken));
            }
        }

        protected void CheckForSystemMessage(JObject response)
        {
            if (response["systemMessage"] is JObject message)
            {
                SystemMessage = new SharingSystemMessage
                {
                    Type = Enum.TryParse((string)message["type"], true, out SharingSystemMessage.MessageType type) ? type : SharingSystemMessage.MessageType.Message,
                    Module = (string)message["module"],
                    Code = (string)message["code"],
                    Message = (string)message["message"]
                };
            }
        }

        /// <summary>
        /// The error a system message stands for: its code names a ModeSharingError (case and
        /// underscores ignored); any other code is Unknown.
        /// </summary>
        public ModeSharingErrorArgs CreateModeSharingErrorFromSystemMessage(SharingSystemMessage message)
        {
            string code = message?.Code?.Replace("_", "");
            foreach (ModeSharingUtils.ModeSharingError error in Enum.GetValues(typeof(ModeSharingUtils.ModeSharingError)))
            {
                if (error.ToString().Replace("_", "").Equals(code, StringComparison.OrdinalIgnoreCase))
                {
                    return new ModeSharingErrorArgs(error);
                }
            }
            return new ModeSharingErrorArgs(ModeSharingUtils.ModeSharingError.Unknown);
        }

        protected SharingRental ParseSharingRentalObject(JObject json)
        {
            SharingRental rental = new SharingRental
            {
                Code = (string)json["code"],
                LockCode = (string)json["lockCode"],
                StartingTime = ParseTime(json["startingTime"]),
                EndingTime = ParseTime(json["endingTime"]),
                IsPaused = (bool?)json["isPaused"] ?? (bool?)json["paused"] ?? false,
                Origin = ParseLocation(json["origin"] as JObject),
                Destination = ParseLocation(json["destination"] as JObject)
            };
            if (json["vehicle"] is JObject vehicle)
            {
                rental.Vehicle = new Vehicle
                {
                    Id = (string)vehicle["id"],
                    OperatorId = (string)vehicle["operatorId"],
                    OperatorName = (string)vehicle["operatorName"]
                };
            }
            if (json["costs"] is JObject costs)
            {
                rental.Costs = new SharingCosts { Currency = (string)costs["currency"], Price = (double?)costs["price"] ?? -1 };
            }
            return rental;
        }

        /// <summary>
        /// A time as milliseconds on the tick scale (as the app keeps times), from a number of
        /// milliseconds or a date text such as "2024-01-05T09:00:00"; 0 when there is none.
        /// </summary>
        private static long ParseTime(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return 0;
            }
            if (token.Type == JTokenType.Integer)
            {
                return (long)token;
            }
            if (token.Type == JTokenType.Date)
            {
                return ((DateTime)token).Ticks / TimeSpan.TicksPerMillisecond;
            }
            return DateTime.TryParse((string)token, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime time)
                ? time.Ticks / TimeSpan.TicksPerMillisecond : 0;
        }

        private static SharingLocation ParseLocation(JObject json)
        {
            if (json == null)
            {
                return null;
            }
            SharingLocation location = new SharingLocation { Id = (string)json["id"], Name = (string)json["name"] };
            if (json["coordinates"] is JArray coordinates && coordinates.Count >= 2)
            {
                location.Coordinates = new Util.Basic.Point((double)coordinates[0], (double)coordinates[1]);
            }
            return location;
        }

        protected void RequestFinished()
        {
            OnRequestFinished?.Invoke(this, EventArgs.Empty);
        }

        protected void RequestFailed(ModeSharingUtils.ModeSharingError error)
        {
            OnRequestFailed?.Invoke(this, new ModeSharingErrorArgs(error));
        }

        /// <summary>
        /// A failed request is reported as the service being unavailable, or as no network.
        /// </summary>
        protected override void HandleError()
        {
            base.HandleError();
            RequestFailed(EvletroHttpStatusCode == EvletroHttpStatus.NoNetworkAvailable ? ModeSharingUtils.ModeSharingError.NoNetwork : ModeSharingUtils.ModeSharingError.Server_Not_Available);
        }

        public void Start()
        {
            if (IsActive)
            {
                Abort();
            }
            IsNoCache = true;
            Request();
        }
    }
}
