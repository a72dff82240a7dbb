/*
 * Does the same job as the pause request, but for resuming a rental. It posts the operator ID and
 * rental code to the "UnpauseRent" endpoint and reads the "code" and "unpause" fields of the
 * reply's "unpauseRental" object into a private struct. IsRentalUnpausedSuccessfully compares them
 * with the rental code sent. Until a response has been handled, or if the reply lacks
 * "unpauseRental", that property returns false.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.ModeSharing
{
  public class ModeSharingUnpauseRentalRequest : ModeSharingRentalPostRequest
  {
    /// <summary>
    /// This is held as a mutable struct field so its members can be assigned directly. Its defaults
    /// are Code null and IsUnPaused false.
    /// </summary>
    private UnPauseRentalResponseParameters _unPauseRentalResponseParameters;

    String _rentalCode;

    public struct UnPauseRentalResponseParameters
    {
      public string Code { get; set; }

      public bool IsUnPaused { get; set; }
    }

    public bool IsRentalUnpausedSuccessfully
    {
      get { return ValidateUnPauseRentalResponse(_unPauseRentalResponseParameters); }
    }

    public ModeSharingUnpauseRentalRequest(String operatorID, string rentalCode,
      ModeSharingAccessTokenRequest.TokenParameters tokenParameters)
    {
      _operatorID = operatorID;
      _rentalCode = rentalCode;
      _tokenParameters = tokenParameters;
    }

    protected override HttpContent GeneratePostData()
    {
      // The body is shaped like {"operatorId":..,"rentalCode":..} and, unlike the open and state
      // requests, has no vehicle object.
      JObject operatorID_rentalCode = new JObject();
      operatorID_rentalCode.Add("operatorId", _operatorID);
      operatorID_rentalCode.Add("rentalCode", _rentalCode);

      return new StringContent(operatorID_rentalCode.ToString(), Encoding.UTF8, "application/json");
    }

    protected override string GenerateUrl()
    {
      AddAuthorizationHeader();
      string url = _baseUrl;

      if (!url.EndsWith("/"))
          url += "/";
      url += "UnpauseRent";

      url = url + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;

      return url;
    }

    protected override void HandleResponse()
    {
      // Dividing ticks by 10000 converts 100 ns units to milliseconds for the parse-time log line.
      long t1 = DateTime.Now.Ticks / 10000;
      StreamReader reader = new StreamReader(InputStream);
      string content = reader.ReadToEnd();
      reader.Dispose();

      try
      {
        JObject unPauseRentalResponseWrapper = JObject.Parse(content);
        // This runs before any field is read. An exception from it or from the casts below ends in
        // a Parser failure, and RequestFinished is skipped.
        this.CheckForSystemMessage(unPauseRentalResponseWrapper);

        if (unPauseRentalResponseWrapper["unpauseRental"] != null)
        {
          JObject unpauseRentalResponse = (JObject)unPauseRentalResponseWrapper["unpauseRental"];

          if (unpauseRentalResponse["code"] != null)
          {
            _unPauseRentalResponseParameters.Code = (String)unpauseRentalResponse["code"];
          }

          if (unpauseRentalResponse["unpause"] != null)
          {
            _unPauseRentalResponseParameters.IsUnPaused = (Boolean)unpauseRentalResponse["unpause"];
          }
        }
      }
      catch (Exception e)
      {
        EvletroLogger.e("ModeSharingUnPauseRentalRequest: " + e);
        this.RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
        return;
      }

      long t2 = DateTime.Now.Ticks / 10000;
      EvletroLogger.v("ModeSharingUnPauseRentalRequest parsing took " + (t2 - t1) + "ms");
      this.RequestFinished();
    }

    private bool ValidateUnPauseRentalResponse(UnPauseRentalResponseParameters pauseRentalParameters)
    {
      // Returns true only when the reply echoes the same rental code and "unpause" is true. For
      // example, sending "R7" and getting back "R7" with unpause false gives false.
      return pauseRentalParameters.Code != null && pauseRentalParameters.Code.Equals(_rentalCode) &&
        pauseRentalParameters.IsUnPaused;
    }
  }
}
