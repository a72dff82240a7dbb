/*
 * Fetches the rentals currently active for one operator. It posts {"operatorID": ...} as JSON to
 * the ActiveRentals endpoint under the _baseUrl inherited from ModeSharingRentalPostRequest, and
 * adds the authorization header while the URL is built. Each entry of the reply's "bookings" array
 * is turned into a SharingRental by the inherited ParseSharingRentalObject and stored in
 * ActiveRentals. The inherited RequestFinished or RequestFailed then reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.ModeSharing.Basics;
using Newtonsoft.Json.Linq;
using Com.Evletro.Common.Util;
using System.Net.Http;

namespace Com.Evletro.Common.Efa.Http.ModeSharing  {
  public class ModeSharingActiveRentalsRequest: ModeSharingRentalPostRequest {

    /// <summary>
    /// Stays null until a reply with a "bookings" array arrives. A reply without one leaves the
    /// list as it was and still reports success.
    /// </summary>
    public List<SharingRental> ActiveRentals { get; set; }

    public ModeSharingActiveRentalsRequest(String operatorID,ModeSharingAccessTokenRequest.TokenParameters tokenParameters) {
      _operatorID = operatorID;
      _tokenParameters = tokenParameters;
    }

    protected override HttpContent GeneratePostData() {
      //Create JSON Object with all Rental Informations
      JObject _jsonRequest = new JObject();
      _jsonRequest.Add("operatorID",_operatorID);

      return new StringContent(_jsonRequest.ToString(),Encoding.UTF8,"application/json");
    }

    protected override String GenerateUrl() {
      // The header is added as a side effect of building the URL.
      this.AddAuthorizationHeader();

      String url = _baseUrl;
      // A slash is appended only when missing, so a base of "api" or "api/" both become
      // "api/ActiveRentals?" followed by the session app id and counter.
      if (!url.EndsWith("/")) url += "/";
      url += "ActiveRentals";
      url = url + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
      return url;
    }

    protected override void HandleResponse() {
      base.HandleResponse();

      //Parse the response
      long start = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
      StreamReader reader = new StreamReader(this.InputStream);
      String response = reader.ReadToEnd();
      reader.Dispose();

      try {

        JObject _rootJsonObject = JObject.Parse(response);
        this.CheckForSystemMessage(_rootJsonObject);

        if (_rootJsonObject["bookings"] != null && _rootJsonObject["bookings"] is JArray) {
          JArray bookingsJsonArray = (JArray)_rootJsonObject["bookings"];
          this.ActiveRentals = new List<SharingRental>();

          // Each element is cast to JObject. A non-object entry throws, so a Parser error is
          // reported while ActiveRentals keeps the entries added before it.
          foreach (JObject _jsonRentalObject in bookingsJsonArray) {
            SharingRental _sharingRental = this.ParseSharingRentalObject(_jsonRentalObject);
            ActiveRentals.Add(_sharingRental);
          }
        }
      } catch(Exception e) {
        EvletroLogger.e("ModeSharingActiveRentalsRequest: " + e);
        RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
        return;
      }

      EvletroLogger.v("ModeSharingActiveRentalsRequest parsing took " + ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - start) + "ms");
      RequestFinished();
    }

  }
}
