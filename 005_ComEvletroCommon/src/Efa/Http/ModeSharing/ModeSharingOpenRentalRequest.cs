/*
 * Builds and parses the "Open" call for a shared vehicle rental. The constructor stores the
 * operator, vehicle and rental code. GeneratePostData and GenerateUrl turn these into a JSON body
 * and an endpoint URL, and HandleResponse reads the reply into Rental. IsRentalOpenedSuccessfully
 * only means something after HandleResponse has run, because it checks that the returned rental
 * names the same operator and vehicle that were requested.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.ModeSharing
{
  public class ModeSharingOpenRentalRequest : ModeSharingRentalPostRequest
  {
    private String _vehicleID;

    private string _rentalCode;

    public SharingRental Rental { get; set; }

    public bool IsRentalOpenedSuccessfully
    {
      // This is recomputed on each read. It is false while Rental is still null, for example
      // before a response or when the reply had no "rental" key.
      get { return ValidateRental(Rental); }
    }

    public ModeSharingOpenRentalRequest(String operatorID, String vehicleID, string rentalCode,
      ModeSharingAccessTokenRequest.TokenParameters tokenParameters)
    {
      _operatorID = operatorID;
      _vehicleID = vehicleID;
      _rentalCode = rentalCode;
      _tokenParameters = tokenParameters;
    }

    protected override HttpContent GeneratePostData()
    {
      // Produces a body shaped like {"vehicle":{"id":..,"operatorId":..},"rentalCode":..}, sent as
      // UTF-8 JSON.
      JObject vehicle = new JObject();
      vehicle.Add("id", _vehicleID);
      vehicle.Add("operatorId", _operatorID);

      JObject vehicle_rentalCode = new JObject();
      vehicle_rentalCode.Add("vehicle", vehicle);
      vehicle_rentalCode.Add("rentalCode", _rentalCode);

      return new StringContent(vehicle_rentalCode.ToString(), Encoding.UTF8, "application/json");
    }

    protected override string GenerateUrl()
    {
      // The authorization header is added here as a side effect, so it happens whenever the URL is
      // built.
      AddAuthorizationHeader();
      string url = _baseUrl;

      // The slash check prevents a double slash, so a base ending in "rental/" and one ending in
      // "rental" both become "rental/Open".
      if (!url.EndsWith("/"))
          url += "/";
      url += "Open";

      url = url + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;

      return url;
    }

    protected override void HandleResponse()
    {
      long t1 = DateTime.Now.Ticks / 10000;
      StreamReader reader = new StreamReader(InputStream);
      string content = reader.ReadToEnd();
      reader.Dispose();

      try
      {
        JObject vehicleState = JObject.Parse(content);
        this.CheckForSystemMessage(vehicleState);

        if (vehicleState["rental"] != null)
        {
          JObject rental = (JObject)vehicleState["rental"];
          Rental = ParseSharingRentalObject(rental);
        }
      }
      catch (Exception e)
      {
        // Any parse or cast error lands here and reports a Parser failure, and RequestFinished is
        // not called on this path.
        EvletroLogger.e("ModeSharingOpenRentalRequest: " + e);
        this.RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
        return;
      }

      long t2 = DateTime.Now.Ticks / 10000;
      EvletroLogger.v("ModeSharingOpenRentalRequest parsing took " + (t2 - t1) + "ms");
      this.RequestFinished();
    }

    private bool ValidateRental(SharingRental rental)
    {
      if (rental == null || rental.Vehicle == null)
          return false;

      return rental.Vehicle.OperatorId.Equals(_operatorID) && rental.Vehicle.Id.Equals(_vehicleID);
    }
  }
}
