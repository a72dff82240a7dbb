/*
 * Exchanges an authorization code for an access token by posting form data to a caller-given URL
 * and parsing the JSON reply into TokenParameters. Callers build it with the form data and URL,
 * subscribe to OnRequestFinished and OnRequestFailed, then call Start. Start sets the User-Agent
 * header, aborts any active run and issues the request. HandleResponse then raises
 * OnRequestFailed, or fills AccessTokenParameters and raises OnRequestFinished.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.Profile
{
	public class ProfileAccessTokenRequest : HttpPostRequest
	{
		public struct AccessTokenRequestFormData
		{
			public String Code { get; set; }
			public String ClientId { get; set; }
			public String ClientSecret { get; set; }
			public String RedirectUri { get; set; }
		}

		public class TokenParameters
		{
			public string AccessToken { get; set; }
			public string TokenType { get; set; }
			/// <summary>
			/// -1 is kept when the reply carries no expires_in.
			/// </summary>
			public long ExpiresTimestamp { get; set; } = -1;
			public string UserName { get; set; }
		}

		private AccessTokenRequestFormData _formData;
		private string _baseUrl;

		public TokenParameters AccessTokenParameters { get; set; }

		public event EventHandler OnRequestFinished;
		public event EventHandler<ProfileUtils.ProfileRequestsArgs> OnRequestFailed;

		protected void RequestFinished() => OnRequestFinished?.Invoke(this, new EventArgs());

		protected void RequestFailed(ProfileUtils.ProfileError error)
		{
			OnRequestFailed?.Invoke(this, new ProfileUtils.ProfileRequestsArgs(error));
		}


		public ProfileAccessTokenRequest(AccessTokenRequestFormData formData,
										String baseUrl)
		{
			this._formData = formData;
			this._baseUrl = baseUrl;
		}

		protected override HttpContent GeneratePostData()
		{
			// Builds the body by plain concatenation with a fixed grant_type of
			// authorization_code; the field values are inserted as they are, with no escaping by
			// this method.
			return new StringContent($"client_id={_formData.ClientId}" +
									$"&client_secret={_formData.ClientSecret}" +
									$"&grant_type=authorization_code" +
									$"&code={_formData.Code}" +
									$"&redirect_uri={_formData.RedirectUri}"
									, Encoding.UTF8, "application/x-www-form-urlencoded");
		}


		protected override string GenerateUrl()
		{
			return _baseUrl;
		}

		protected override void HandleResponse()
		{
			// Start time in milliseconds derived from DateTime ticks, used for the parsing
			// duration logged at the end.
			long milliStart = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

			// The whole body is read into one string before parsing, and the reader is disposed
			// right after.
			var rawResponse_m = new StreamReader(InputStream);
			String responseData = rawResponse_m.ReadToEnd();
			rawResponse_m.Dispose();

			try
			{
				var rootObject = JObject.Parse(responseData);
				if (rootObject["error"] != null)
				{
					string error = (string)rootObject["error"];
					// "invalid_grant" is reported as such; any other error is reported as a parser
					// error. Parsing stops here, so RequestFinished does not follow this failure.
					if ("invalid_grant".Equals(error))
					{
						this.RequestFailed(ProfileUtils.ProfileError.Token_Invalid_Grant);
					}
					else
					{
						this.RequestFailed(ProfileUtils.ProfileError.Parser);
					}
					return;
				}

				// Each field is set only when present in the reply; absent ones stay null, and
				// UserName is never set here.
				var accessTokenParameters = new TokenParameters();
				if (rootObject["access_token"] != null)
				{
					accessTokenParameters.AccessToken = (string)rootObject["access_token"];
				}
				if (rootObject["expires_in"] != null)
				{
					// Expiry is stored as an absolute time: expires_in multiplied by 1000 is added
					// to DateTimeHelper.Now(), so expires_in 3600 adds 3,600,000.
					accessTokenParameters.ExpiresTimestamp = DateTimeHelper.Now() + (long)rootObject["expires_in"] * 1000;
				}
				if (rootObject["token_type"] != null)
				{
					accessTokenParameters.TokenType = (string)rootObject["token_type"];
				}
				// The property is assigned only after every field is read, so a parse exception
				// leaves the previous value in place.
				this.AccessTokenParameters = accessTokenParameters;
			}
			catch (Exception e)
			{
				// Any exception from parsing or casting, malformed JSON included, is logged and
				// reported as a parser error, and RequestFinished is skipped.
				EvletroLogger.e("ModeSharingGetAccessTokenRequest: " + e);
				RequestFailed(ProfileUtils.ProfileError.Parser);
				return;
			}

			EvletroLogger.v("ModeSharingGetAccessTokenRequest parsing took " + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - milliStart).ToString() + "ms");

			RequestFinished();
		}

		public void Start()
		{
			RequestHeaders();

			// A request still in flight is aborted so that only the new one runs.
			if (IsActive)
			{
				Abort();
			}

			IsNoCache = true;
			Request();
		}

		private void RequestHeaders()
		{
			// Removing an existing User-Agent first keeps a single entry when Start is called
			// again on the same object.
			if (AdditionalHeaderFields.ContainsKey("User-Agent"))
			{
				AdditionalHeaderFields.Remove("User-Agent");
			}
			AdditionalHeaderFields.Add("User-Agent", "driverapp");
		}
	}
}
