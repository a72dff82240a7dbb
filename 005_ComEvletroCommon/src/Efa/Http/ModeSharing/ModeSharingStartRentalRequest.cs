/*
 * Starts a rental by posting the vehicle and operator. Building the URL also sets the
 * authorization header. The JSON answer is read for a system message and a rental object, and then
 * either the finished event or the failed event fires.
 */
using System;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.ModeSharing
{
    /// <summary>
    /// Posts the vehicle and operator to the "Rent" endpoint to start a rental. When the server
    /// refuses, Rental stays null and SystemMessage says why.
    /// </summary>
    public class ModeSharingStartRentalRequest : ModeSharingRentalPostRequest
    {
        private readonly string _vehicleID;

        public SharingRental Rental { get; private set; }

        public ModeSharingStartRentalRequest(string operatorID, string vehicleID, ModeSharingAccessTokenRequest.TokenParameters tokenParameters)
        {
            _operatorID = operatorID;
            _vehicleID = vehicleID;
            _tokenParameters = tokenParameters;
        }

        protected override HttpContent GeneratePostData()
        {
            // The body is {"vehicle": {"id": vehicle id, "operatorId": operator id}}.
            JObject body = new JObject
            {
                { "vehicle", new JObject { { "id", _vehicleID }, { "operatorId", _operatorID } } }
            };
            return new StringContent(body.ToString(), Encoding.UTF8, "application/json");
        }

        protected override string GenerateUrl()
        {
            // The header is added while the URL is built; with no token parameters, no header is
            // set.
            AddAuthorizationHeader();
            string url = _baseUrl;
            if (!url.EndsWith("/"))
                url += "/";
            // A base of ".../booking" and a base of ".../booking/" both give ".../booking/Rent?",
            // followed by the session id and counter.
            return url + "Rent?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }

        protected override void HandleResponse()
        {
            try
            {
                JObject response = JObject.Parse(GetResponseAsString());
                // This is read first, so a refusal's message is kept even when no rental follows.
                CheckForSystemMessage(response);
                if (response["rental"] is JObject rental)
                {
                    Rental = ParseSharingRentalObject(rental);
                }
            }
            catch (Exception e)
            {
                EvletroLogger.e("ModeSharingStartRentalRequest: " + e);
                // Any parse error is reported as Parser, and the return means OnRequestFinished
                // does not fire.
                RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
                return;
            }
            // This is also reached when the answer holds no rental, so listeners must check Rental
            // for null.
            RequestFinished();
        }
    }
}
