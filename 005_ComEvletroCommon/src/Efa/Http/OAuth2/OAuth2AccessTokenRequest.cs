/*
 * Implements OAuth2 token calls and the Token model they return. OAuth2AccessTokenRequest
 * exchanges an authorization code in one of two ways: through the event-driven HttpPostRequest
 * pipeline (Start, then OnRequestFinished or OnRequestFailed), or directly with Run, which awaits
 * an HttpClient post. OAuth2TokenRefreshRequest has only a Run path, which sends a refresh token.
 * Both post form-encoded bodies built by their nested data classes and deserialize the JSON reply
 * into Token. Token takes its expiry from the access token's "exp" claim when the token is treated
 * as a JWT, and otherwise from expires_in or expires_at.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.OAuth2 {
  
  public class OAuth2AccessTokenRequest : Com.Evletro.Common.Http.HttpPostRequest {
    private readonly string _tokenUrl;
    private readonly AccessTokenRequestFormData _formData;
    /// <summary>
    /// Set only after a reply deserializes, then handed to listeners inside TokenEventArgs.
    /// </summary>
    private Token _token;

    public event EventHandler<TokenEventArgs> OnRequestFinished;
    public event EventHandler OnRequestFailed;

    protected void RequestFinished() {
      OnRequestFinished?.Invoke(this, new TokenEventArgs(_token));
    }

    protected void RequestFailed() {
      OnRequestFailed?.Invoke(this, new EventArgs());
    }


    public OAuth2AccessTokenRequest(string tokenUrl, AccessTokenRequestFormData formData) {
      _tokenUrl = tokenUrl;
      _formData = formData;
    }
    protected override HttpContent GeneratePostData() {
      return _formData.ToHttpContent();
    }

    protected override String GenerateUrl() {
      return _tokenUrl;
    }

    /// <summary>
    /// Only a deserialization exception raises OnRequestFailed. JSON that parses but lacks fields
    /// still succeeds, with those Token properties left null.
    /// </summary>
    protected override void HandleResponse() {
      //parse the results
      long start = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
      StreamReader reader = new StreamReader(this.InputStream);
      String response = reader.ReadToEnd();
      reader.Dispose();

      EvletroLogger.d($"OAuth2AccessToken Response received, length: {response.Length}");

      try {
        var token = JsonConvert.DeserializeObject<Token>(response);
        _token = token;
      } catch (Exception e) {
        EvletroLogger.e("OAuth2AccessTokenRequest: " + e);
        RequestFailed();
        return;
      }

      EvletroLogger.v("OAuth2AccessTokenRequest parsing took " + ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - start) + "ms");

      RequestFinished();
    }


    public void Start() {
      if (this.IsActive) {
        this.Abort();
      }

      this.IsNoCache = true;
      this.Request();
    }

    /// <summary>
    /// Bypasses the event pipeline and reuses GenerateUrl and GeneratePostData. A non-success
    /// status makes EnsureSuccessStatusCode throw HttpRequestException to the awaiting caller
    /// instead of raising OnRequestFailed.
    /// </summary>
    public async System.Threading.Tasks.Task<Token> Run() {
      using (HttpClient httpClient = new HttpClient(new LoggingHttpHandler(null))) {
        httpClient.DefaultRequestHeaders.Add("User-Agent", "App");

        // Finally get the response
        var response = await httpClient.PostAsync(GenerateUrl(), GeneratePostData());
        response.EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<Token>(await response.Content.ReadAsStringAsync());
      }
    }

    public class AccessTokenRequestFormData {
      /// <summary>
      /// Defaults to the authorization-code grant; callers may override it.
      /// </summary>
      public string GrantType { get; set; } = "authorization_code";

      public string Code { get; set; }

      public string ClientId { get; set; }

      public string ClientSecret { get; set; }

      public string RedirectUri { get; set; }

      public string Provider { get; set; }

      public string Scope { get; set; }

      /// <summary>
      /// client_id, client_secret, grant_type and code are always written. redirect_uri is left out
      /// when null or empty, but scope and provider are left out only when null, so an empty Scope
      /// still sends "&amp;scope=".
      /// </summary>
      public HttpContent ToHttpContent() {
        var data = "client_id=" + System.Web.HttpUtility.UrlEncode(this.ClientId);
        data += "&client_secret=" + System.Web.HttpUtility.UrlEncode(this.ClientSecret);
        data += "&grant_type=" + System.Web.HttpUtility.UrlEncode(this.GrantType);
        if(!String.IsNullOrEmpty(RedirectUri))
          data += "&redirect_uri=" + System.Web.HttpUtility.UrlEncode(this.RedirectUri);
        data += "&code=" + System.Web.HttpUtility.UrlEncode(this.Code);
        if(this.Scope != null)
          data += "&scope=" + System.Web.HttpUtility.UrlEncode(this.Scope);
        if (this.Provider != null)
          data += "&provider=" + System.Web.HttpUtility.UrlEncode(this.Provider);

        return new StringContent(
            data, Encoding.UTF8,
            "application/x-www-form-urlencoded"
            );
      }
    }
  }
  /// <summary>
  /// Refreshes a token by posting the Payload form to the token URL and returning the new Token; no
  /// event-based variant exists.
  /// </summary>
  public class OAuth2TokenRefreshRequest {
    
    private readonly string _tokenUrl;
    private readonly Payload _formData;

    public OAuth2TokenRefreshRequest(string tokenUrl, Payload formData) {
      _tokenUrl = tokenUrl;
      _formData = formData;
    }

    /// <summary>
    /// A non-success status throws from EnsureSuccessStatusCode. Otherwise the body is deserialized
    /// into a fresh Token.
    /// </summary>
    public async System.Threading.Tasks.Task<Token> Run() {
      using (HttpClient httpClient = new HttpClient(new LoggingHttpHandler(null))) {
        httpClient.DefaultRequestHeaders.Add("User-Agent", "App");

        // Finally get the response
        var response = await httpClient.PostAsync(_tokenUrl, _formData.ToHttpContent());
        response.EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<Token>(await response.Content.ReadAsStringAsync());
      }
    }

    public class Payload {
      /// <summary>
      /// Defaults to refresh_token, so only ClientID, ClientSecret and RefreshToken normally need
      /// setting.
      /// </summary>
      public string GrantType { get; set; } = "refresh_token";
      public string ClientID { get; set; }
      public string ClientSecret { get; set; }
      public string RefreshToken { get; set; }

      public HttpContent ToHttpContent() {
        var data = "client_id=" + System.Web.HttpUtility.UrlEncode(this.ClientID);
        data += "&client_secret=" + System.Web.HttpUtility.UrlEncode(this.ClientSecret);
        data += "&grant_type=" + System.Web.HttpUtility.UrlEncode(this.GrantType);
        data += "&refresh_token=" + System.Web.HttpUtility.UrlEncode(this.RefreshToken);

        return new StringContent(
            data, Encoding.UTF8,
            "application/x-www-form-urlencoded");
      }
    }
  }

  public class Token {
    private long _expiresTimestamp;

    [JsonProperty("access_token")]
    public string AccessToken { get; set; }

    [JsonProperty("token_type")]
    public string TokenType { get; set; }

    [JsonProperty("id_token")]
    public string IDToken { get; set; }

    [JsonProperty("refresh_token")]
    public string RefreshToken { get; set; }

    /// <summary>
    /// The setter treats its value as seconds and stores an absolute timestamp, so 3600 becomes
    /// DateTimeHelper.Now() + 3,600,000. The getter returns ExpiresTimestamp minus
    /// DateTimeHelper.Now() without rescaling; ExpiresInSeconds divides that by 1000.
    /// </summary>
    [JsonProperty("expires_in")]
    public long ExpiresIn {
      get {
        return ExpiresTimestamp - DateTimeHelper.Now();
      }
      set {
        this._expiresTimestamp = DateTimeHelper.Now() + value*1000;
      }
    }

    public long ExpiresInSeconds {
      get {
        return ExpiresIn / 1000;
      }
    }

    /// <summary>
    /// expires_in and expires_at both write _expiresTimestamp, so when a reply carries both, the
    /// one deserialized last wins.
    /// </summary>
    [JsonProperty("expires_at")]
    public long ExpiresTimestamp {
      // For an access token treated as a JWT, the decoded "exp" claim takes precedence over any
      // stored value.
      get {
        long? jwtTimestamp = GetExpiresTimestampFromJWT();
        if (jwtTimestamp != null) return jwtTimestamp.Value;
        return _expiresTimestamp;
      }
      set {
        this._expiresTimestamp = value;
      }
    }

    /// <summary>
    /// The decision rests only on the "ey" prefix of the access token.
    /// </summary>
    private bool IsJWT {
      get {
        return AccessToken.StartsWith("ey");
      }
    }

    private long? GetExpiresTimestampFromJWT() {

      if (!IsJWT) return null;

      // The claims are the second dot-separated segment of the token.
      string payload = AccessToken.Split('.')[1];
      // For example, a 10-character segment gets (4 - 10 % 4) % 4 = 2 padding characters, and a
      // 12-character one gets 0.
      payload += new string('=', (4 - payload.Length % 4) % 4); //enough '=' to get multiple of 4 in total length
      var json = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));

      long? unixSeconds = json.Value<long>("exp");
      if (unixSeconds != null) {
        // The Unix seconds are converted to local time and returned as that DateTime's ticks
        // expressed in milliseconds.
        return DateTimeOffset.FromUnixTimeSeconds(unixSeconds.Value).LocalDateTime.Ticks / TimeSpan.TicksPerMillisecond;
      }

      return null;
    }

    /// <summary>
    /// Returns null when there is no access token, when it is not treated as a JWT, or when the
    /// claims have no "sub". Otherwise it returns the claim's string form.
    /// </summary>
    public String GetSubjectIdFromJWT() {
      if (AccessToken == null) {
        return null;
      }

      if(!IsJWT) {
        return null;
      }

      string payload = AccessToken.Split('.')[1];
      payload += new string('=', (4 - payload.Length % 4) % 4); //enough '=' to get multiple of 4 in total length
      var json = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
      
      var subId = json["sub"];

      if(subId != null) {
        return subId.ToString();
      }
      return null;
    }
  }

  /// <summary>
  /// Carries the parsed Token to OnRequestFinished subscribers.
  /// </summary>
  public class TokenEventArgs: EventArgs {
    public readonly Token Token;

    public TokenEventArgs(Token token) {
      this.Token = token;
    }
  }

}
