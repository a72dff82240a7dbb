/*
 * Sends the "PauseRent" call for a rental and reads back whether the server paused it. The
 * operator ID and rental code go into a flat JSON body, and the URL is the base URL plus the
 * session query string. HandleResponse copies the "code" and "pause" fields of the reply's
 * "pauseRental" object into a private struct. IsRentalPausedSuccessfully then checks that struct
 * against the rental code this request sent.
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
  public class ModeSharingPauseRentalRequest : ModeSharingRentalPostRequest
  {
    /// <summary>
    /// This is a struct-typed field, so HandleResponse can set its members in place. Its default
    /// has Code null and IsPaused false.
    /// </summary>
    private PauseRentalResponseParameters _pauseRentalResponseParameters;

    String _rentalCode;

    public struct PauseRentalResponseParameters
    {
      public string Code { get; set; }

      public bool IsPaused { get; set; }
    }

    public bool IsRentalPausedSuccessfully
    {
      get { return ValidatePauseRentalResponse(_pauseRentalResponseParameters); }
    }

    public ModeSharingPauseRentalRequest(String operatorID, string rentalCode,
      ModeSharingAccessTokenRequest.TokenParameters tokenParameters)
    {
      _operatorID = operatorID;
      _rentalCode = rentalCode;
      _tokenParameters = tokenParameters;
    }

    protected override HttpContent GeneratePostData()
    {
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
      url += "PauseRent";

      url = url + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;

      return url;
    }

    protected override void HandleResponse()
    {
      // Ticks are 100 ns units, so dividing by 10000 yields milliseconds; a difference of
      // 4,200,000 ticks logs as 420 ms.
      long t1 = DateTime.Now.Ticks / 10000;
      StreamReader reader = new StreamReader(InputStream);
      string content = reader.ReadToEnd();
      reader.Dispose();

      try
      {
        JObject pauseRentalResponseWrapper = JObject.Parse(content);
        this.CheckForSystemMessage(pauseRentalResponseWrapper);

        if (pauseRentalResponseWrapper["pauseRental"] != null)
        {
          JObject pauseRentalResponse = (JObject)pauseRentalResponseWrapper["pauseRental"];

          // Each key is copied only when present, so a missing key leaves the earlier value, which
          // starts as null or false.
          if (pauseRentalResponse["code"] != null)
          {
            _pauseRentalResponseParameters.Code = (String)pauseRentalResponse["code"];
          }

          if (pauseRentalResponse["pause"] != null)
          {
            // A "pause" value that cannot convert to a boolean throws here and is reported as a
            // Parser failure.
            _pauseRentalResponseParameters.IsPaused = (Boolean)pauseRentalResponse["pause"];
          }
        }
      }
      catch (Exception e)
      {
        EvletroLogger.e("ModeSharingPauseRentalRequest: " + e);
        this.RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
        return;
      }

      long t2 = DateTime.Now.Ticks / 10000;
      EvletroLogger.v("ModeSharingPauseRentalRequest parsing took " + (t2 - t1) + "ms");
      this.RequestFinished();
    }

    private bool ValidatePauseRentalResponse(PauseRentalResponseParameters pauseRentalParameters)
    {
      // For example, a sent code "R1" with reply code "R1" and pause true gives true. Reply code
      // "R2", or pause false, gives false.
      return pauseRentalParameters.Code != null && pauseRentalParameters.Code.Equals(_rentalCode) &&
        pauseRentalParameters.IsPaused;
    }
  }
}
