/*
 * Asks the server for the current state of one shared vehicle and turns the reply into a
 * VehicleState. The request body names only the vehicle and its operator. HandleResponse builds a
 * SharingState from the vehicle, status and type in the reply's "state" object, stores it, and
 * passes it to SetVehicleState. SetVehicleState first confirms the reply is about the requested
 * vehicle, then maps the server's status string onto the enum, using Fallback for anything it
 * cannot place.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using static Com.Evletro.Common.Efa.Basic.Odv;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.ModeSharing
{
  public class ModeSharingStateRequest : ModeSharingRentalPostRequest
  {
    private String _vehicleID;

    /// <summary>
    /// This stays at its default, Fallback, if the reply has no "state" object, because
    /// SetVehicleState is then never called.
    /// </summary>
    public VehicleState State { get; set; }

    public SharingState SharingState { get; set; }

    public ModeSharingStateRequest(String operatorID, String vehicleID,
      ModeSharingAccessTokenRequest.TokenParameters tokenParameters)
    {
      _operatorID = operatorID;
      _vehicleID = vehicleID;
      _tokenParameters = tokenParameters;
    }

    protected override HttpContent GeneratePostData()
    {
      JObject vehicle = new JObject();
      vehicle.Add("id", _vehicleID);
      vehicle.Add("operatorId", _operatorID);

      JObject vehicleObj = new JObject();
      vehicleObj.Add("vehicle", vehicle);

      return new StringContent(vehicleObj.ToString(), Encoding.UTF8, "application/json");
    }

    protected override string GenerateUrl()
    {
      // Adds the authorization header while building the URL. The endpoint ends in "State",
      // followed by "?" and the session app-id-and-counter string.
      AddAuthorizationHeader();
      string url = _baseUrl;

      if (!url.EndsWith("/"))
          url += "/";
      url += "State";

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
        JObject stateResponse = JObject.Parse(content);
        this.CheckForSystemMessage(stateResponse);

        if (stateResponse["state"] != null)
        {
          JObject stateInfo = (JObject)stateResponse["state"];
          SharingState sharingState = new SharingState();

          if (stateInfo["vehicle"] != null)
          {
            JObject vehicleJson = (JObject)stateInfo["vehicle"];
            // Only the id, operator ID and operator name are read, and any missing key casts to a
            // null string.
            Vehicle vehicle = new Vehicle()
            {
              Id = (String)vehicleJson["id"],
              OperatorId = (String)vehicleJson["operatorId"],
              OperatorName = (String)vehicleJson["operatorName"],
            };

            sharingState.Vehicle = vehicle;
          }

          if (stateInfo["status"] != null)
          {
            sharingState.Status = (String)stateInfo["status"];
          }

          if (stateInfo["type"] != null)
          {
            sharingState.Type = (String)stateInfo["type"];
          }

          // SharingState keeps the raw server fields even when SetVehicleState below settles on
          // Fallback.
          SharingState = sharingState;
          SetVehicleState(sharingState);
        }
      }
      catch (Exception e)
      {
        EvletroLogger.e("ModeSharingBikeStateRequest: " + e);
        this.RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
        return;
      }

      long t2 = DateTime.Now.Ticks / 10000;
      EvletroLogger.v("ModeSharingBikeStateRequest parsing took " + (t2 - t1) + "ms");
      this.RequestFinished();
    }

    private void SetVehicleState(SharingState state)
    {
      // A reply about a different vehicle or operator, or one with no vehicle, becomes Fallback
      // and its status is not mapped.
      if (state == null || state.Vehicle == null || !state.Vehicle.OperatorId.Equals(_operatorID) ||
        !state.Vehicle.Id.Equals(_vehicleID))
      {
        State = VehicleState.Fallback;
        return;
      }

      // The comparisons are exact and case-sensitive, and a null status matches none of them. For
      // example, "ok_but_foreign_terms" gives Available, while "OK" or "expired" fall through to
      // Fallback.
      if ("ok".Equals(state.Status) || "ok_but_unknown_number".Equals(state.Status) ||
        "ok_but_foreign".Equals(state.Status) || "ok_but_foreign_terms".Equals(state.Status))
      {
        State = VehicleState.Available;
      }
      else if ("unknown".Equals(state.Status))
      {
        State = VehicleState.Unknown;
      }
      else if ("return".Equals(state.Status) || "return_but_unknown_number".Equals(state.Status) ||
        "not_available_over_night".Equals(state.Status))
      {
        State = VehicleState.Return;
      }
      else if ("locked".Equals(state.Status))
      {
        State = VehicleState.Locked;
      }
      else if ("limit".Equals(state.Status))
      {
        State = VehicleState.MaximumLimitReached;
      }
      else if ("occupied".Equals(state.Status))
      {
        State = VehicleState.Occupied;
      }
      else if ("recently_returned".Equals(state.Status))
      {
        State = VehicleState.RecentlyReturned;
      }
      else if ("low_credits".Equals(state.Status))
      {
        State = VehicleState.LowCredits;
      }
      else
      {
        State = VehicleState.Fallback;
      }
    }

    public enum VehicleState
    {
      Fallback,
      Unknown,
      Available,
      Return,
      Locked,
      MaximumLimitReached,
      Occupied,
      RecentlyReturned,
      LowCredits,
    };
  }

  public class SharingState
  {
    public Vehicle Vehicle { get; set; }

    public string Status { get; set; }

    public string Type { get; set; }
  }
}
