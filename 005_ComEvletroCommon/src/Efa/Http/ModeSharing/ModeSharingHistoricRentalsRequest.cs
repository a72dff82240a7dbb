/*
 * Fetches past rentals for one operator by posting {"operatorID": ...} to the HistoricRentals
 * endpoint under the inherited _baseUrl, with the authorization header added during URL building.
 * The "bookings" array of the reply becomes the HistoricRentals list through the inherited
 * ParseSharingRentalObject. Success and failure are reported through the inherited RequestFinished
 * and RequestFailed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Http;
using Newtonsoft.Json.Linq;
using Com.Evletro.Common.Util;
using Newtonsoft.Json;
using Com.Evletro.Common.Util.Helpers;
using System.Net.Http;

namespace Com.Evletro.Common.Efa.Http.ModeSharing {
  public class ModeSharingHistoricRentalsRequest: ModeSharingRentalPostRequest {

    /// <summary>
    /// Null until a reply with a "bookings" array arrives. If the array is missing or not an array,
    /// the old value stays and success is still reported.
    /// </summary>
    public List<SharingRental> HistoricRentals { get; set; }

    public ModeSharingHistoricRentalsRequest(String operatorID,ModeSharingAccessTokenRequest.TokenParameters accessToken) {
      _operatorID = operatorID;
      _tokenParameters = accessToken;
    }
    protected override HttpContent GeneratePostData() {
      //Create JSON Object with all Rental Informations
      JObject _jsonRequest = new JObject();
      _jsonRequest.Add("operatorID",_operatorID);

      return new StringContent(_jsonRequest.ToString(),Encoding.UTF8,"application/json");
    }

    protected override String GenerateUrl() {
      // Authorization is attached here, as a side effect of building the URL.
      this.AddAuthorizationHeader();

      String url = _baseUrl;
      // With or without a trailing slash on the base, the result is base + "/HistoricRentals?" +
      // session app id and counter.
      if (!url.EndsWith("/")) url += "/";
      url += "HistoricRentals";
      url = url + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
      return url;
    }

    protected override void HandleResponse() {
      //Parse the response
      long start = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
      StreamReader reader = new StreamReader(this.InputStream);
      String response = reader.ReadToEnd();
      reader.Dispose();

      try {
        JObject _rootJsonObject = JObject.Parse(response);
        // CheckForSystemMessage runs on the parsed root before the bookings are read. Anything it
        // throws is caught below and reported as a Parser error.
        this.CheckForSystemMessage(_rootJsonObject);

        if(_rootJsonObject["bookings"] != null && _rootJsonObject["bookings"] is JArray) {
          JArray bookingsJsonArray = (JArray)_rootJsonObject["bookings"];
          this.HistoricRentals = new List<SharingRental>();

          // A non-object element fails the cast. Entries added before it remain in
          // HistoricRentals, and a Parser error is reported.
          foreach (JObject _jsonRentalObject in bookingsJsonArray) {
            SharingRental _sharingRental = this.ParseSharingRentalObject(_jsonRentalObject);
            this.HistoricRentals.Add(_sharingRental);
          }
        }
      } catch(Exception e) {
        EvletroLogger.e("ModeSharingHistoricRentalsRequest: " + e);
        RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
        return;
      }

      EvletroLogger.v("ModeSharingHistoricRentalsRequest parsing took " + ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - start) + "ms");
      RequestFinished();
    }
  }
}
