/*
 * Exchanges an authorization code for an access token by posting a form-encoded body and turning
 * the JSON reply into TokenParameters. Callers build it with AccessTokenReuqestFormData, subscribe
 * to OnRequestFinished and OnRequestFailed, then call Start. The inherited HttpPostRequest
 * machinery takes the address from GenerateUrl, the body from GeneratePostData, and passes the
 * reply to HandleResponse. On success AccessTokenParameters holds the parsed token before
 * OnRequestFinished fires. On failure the property keeps its old value and OnRequestFailed carries
 * a ModeSharingError.
 */
using System.Net.Http;
using System;
using System.IO;
using Com.Evletro.Common.Util;
using System.Web;
using Newtonsoft.Json.Linq;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ModeSharing;

namespace Com.Evletro.Common.Efa.Http.ModeSharing {

  public class ModeSharingAccessTokenRequest: Com.Evletro.Common.Http.HttpPostRequest {
    /// <summary>
    /// The form values are a struct, so they are copied in at construction and read only when the
    /// body is built.
    /// </summary>
    private AccessTokenReuqestFormData _formData;
    public TokenParameters AccessTokenParameters { get; set; }

    public event EventHandler OnRequestFinished;
    public event EventHandler<ModeSharingRentalPostRequest.ModeSharingErrorArgs> OnRequestFailed;

    protected void RequestFinished() {
      OnRequestFinished?.Invoke(this,new EventArgs());
    }

    protected void RequestFailed(ModeSharingUtils.ModeSharingError error) {
      OnRequestFailed?.Invoke(this, new ModeSharingRentalPostRequest.ModeSharingErrorArgs(error));
    }

    public ModeSharingAccessTokenRequest(AccessTokenReuqestFormData formData) {
      _formData = formData;
    }

    /// <summary>
    /// Each field is URL-encoded separately and joined in a fixed order: grant type, code, redirect
    /// URI, client id, client secret. grant_type is always authorization_code.
    /// </summary>
    protected override HttpContent GeneratePostData() {
      String _requestBody = "grant_type=authorization_code";
      _requestBody = _requestBody + "&code=" + HttpUtility.UrlEncode(_formData.Code);
      _requestBody = _requestBody + "&redirect_uri=" + HttpUtility.UrlEncode(_formData.RedirectUri);
      _requestBody = _requestBody + "&client_id=" + HttpUtility.UrlEncode(_formData.ClientId);
      _requestBody = _requestBody + "&client_secret=" + HttpUtility.UrlEncode(_formData.ClientSecret);

      return new StringContent(_requestBody,System.Text.Encoding.UTF8,"application/x-www-form-urlencoded");
    }

    /// <summary>
    /// Without a ModeSharingBookingConfig the result is only the query string: "?" followed by the
    /// session app id and counter, with no base URL in front.
    /// </summary>
    protected override String GenerateUrl() {
      if(AppConfig.Instance.ModeSharingBookingConfig == null) {
        return "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
      } else {
        return AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginRequestTokenBaseUrl + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
      }

    }

    protected override void HandleResponse() {
      //parse the results
      long start = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
      StreamReader reader = new StreamReader(this.InputStream);
      String response = reader.ReadToEnd();
      reader.Dispose();


      try {
        JObject _jsonResponse = JObject.Parse(response);
        // Only "invalid_grant" is reported as its own error. Any other "error" value is reported
        // as a generic failure.
        if (_jsonResponse["error"] != null) {
          String _error = (String)_jsonResponse["error"];
          if ("invalid_grant".Equals(_error)) {
            RequestFailed(ModeSharingUtils.ModeSharingError.Token_Invalid_Grant);
            return;
          }
          RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
          return;
        }
        // Every field is optional. A reply with no "error" and no "access_token" still counts as
        // success, with AccessToken left null and ExpiresTimestamp left at -1.
        TokenParameters _accessTokenParameters = new TokenParameters();
        if (_jsonResponse["access_token"] != null) {
          _accessTokenParameters.AccessToken = (String)_jsonResponse["access_token"];
        }
        if (_jsonResponse["expires_in"] != null) {
          // expires_in is read as seconds and scaled by 1000. For example, 3600 adds 3,600,000 to
          // DateTimeHelper.Now() to give an absolute expiry.
          _accessTokenParameters.ExpiresTimestamp = DateTimeHelper.Now() + (long)_jsonResponse["expires_in"]*1000;
        }
        if (_jsonResponse["token_type"] != null) {
          _accessTokenParameters.TokenType = (String)_jsonResponse["token_type"];
        }

        this.AccessTokenParameters = _accessTokenParameters;
      } catch(Exception e) {
        EvletroLogger.e("ModeSharingGetAccessTokenRequest: " + e);
        RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
        return;
      }

      EvletroLogger.v("ModeSharingGetAccessTokenRequest parsing took " + ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - start) + "ms");

      RequestFinished();
    }

    /// <summary>
    /// Any request still in flight on this instance is aborted before the new one is issued.
    /// IsNoCache is set on every start.
    /// </summary>
    public void Start() {
      if (this.IsActive) {
        this.Abort();
      }

      this.IsNoCache = true;
      this.Request();
    }

    public struct AccessTokenReuqestFormData {


      public String Code { get; set; }
      public String ClientId { get; set; }
      public String ClientSecret { get; set; }

      public String RedirectUri { get; set; }
    }
    public class TokenParameters {

      public String AccessToken { get; set; }
      public String TokenType { get; set; }
      public String UserName { get; set; }
      /// <summary>
      /// -1 stays in place when the reply had no expires_in.
      /// </summary>
      public long ExpiresTimestamp { get; set; } = -1;
    }
  }
}
