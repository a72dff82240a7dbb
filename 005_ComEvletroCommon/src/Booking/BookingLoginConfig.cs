/*
 * Holds the settings for a booking login flow and builds the full login address from them. Each of
 * the five endpoint URLs keeps a locally assigned value. Its getter returns a global remote-config
 * entry instead whenever the debug flag for remote test URLs is present and converts to true.
 * LoginURLWithParameter reads LoginBaseUrl through that same switch, then appends the request
 * values that are set.
 */
using System;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Booking
{
    /*
     *  Central config class to have configurable booking login parameters. The endpoint urls can be overridden by global parameters after remote config file loaded.
     */
	public class BookingLoginConfig
	{
        #region Booking Login configuration        
        /// <summary>
        /// These are the values assigned through the setters, and the getters return them while the
        /// remote test URL switch is off.
        /// </summary>
        private string _loginBaseUrl;
        private string _loginRequestTokenBaseUrl;
        private string _loginUserInfoBaseUrl;
        private string _loginSuccessfullBaseUrl;
        private string _loginRegisterUrl;


        /// <summary>
        /// This is a plain public field, unlike the auto-properties below, and it is appended as
        /// response_type only when it is not null or empty.
        /// </summary>
        public string LoginResponseType;

        public string LoginBaseUrl
        {
            get
            {
                // Both checks are needed: the flag must exist, and its value must convert to true
                // through Convert.ToBoolean. A missing key skips the conversion, while a string
                // value that is not "True" or "False" makes Convert.ToBoolean throw.
                if (GlobalDataManager.Instance.HasGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)
            && Convert.ToBoolean(GlobalDataManager.Instance.GetGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)))
                {
                    // The local field is passed as the second argument to GetGlobalValue, and the
                    // result is cast to string.
                    return (string)GlobalDataManager.Instance.GetGlobalValue(
                        Keys.RemoteConfig.LoginBaseUrl, _loginBaseUrl);
                }
                return _loginBaseUrl;
            }
            set
            {
                _loginBaseUrl = value;
            }
        } 

        public string LoginRequestTokenBaseUrl
        {
            get
            {
                // The same flag check repeats in each URL getter, so the flag is read on every
                // access and a change applies without rebuilding this object.
                if (GlobalDataManager.Instance.HasGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)
            && Convert.ToBoolean(GlobalDataManager.Instance.GetGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)))
                {
                    return (string)GlobalDataManager.Instance.GetGlobalValue(
                        Keys.RemoteConfig.LoginRequestTokenBaseUrl, _loginRequestTokenBaseUrl);
                }
                return _loginRequestTokenBaseUrl;
            }
            set
            {
                _loginRequestTokenBaseUrl = value;
            }
        }

        public string LoginUserInfoBaseUrl
        {
            get
            {
                if (GlobalDataManager.Instance.HasGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)
            && Convert.ToBoolean(GlobalDataManager.Instance.GetGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)))
                {
                    return (string)GlobalDataManager.Instance.GetGlobalValue(
                        Keys.RemoteConfig.LoginUserInfoBaseUrl, _loginUserInfoBaseUrl);
                }
                return _loginUserInfoBaseUrl;
            }
            set
            {
                _loginUserInfoBaseUrl = value;
            }
        }

        public string LoginSuccessfullBaseUrl
        {
            get
            {
                if (GlobalDataManager.Instance.HasGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)
            && Convert.ToBoolean(GlobalDataManager.Instance.GetGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)))
                {
                    return (string)GlobalDataManager.Instance.GetGlobalValue(
                        Keys.RemoteConfig.LoginSuccessfullBaseUrl, _loginSuccessfullBaseUrl);
                }
                return _loginSuccessfullBaseUrl;
            }
            set
            {
                _loginSuccessfullBaseUrl = value;
            }
        }

        public string LoginRegisterUrl
        {
            get
            {
                if (GlobalDataManager.Instance.HasGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)
            && Convert.ToBoolean(GlobalDataManager.Instance.GetGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)))
                {
                    return (string)GlobalDataManager.Instance.GetGlobalValue(
                        Keys.RemoteConfig.LoginRegisterUrl, _loginRegisterUrl);
                }
                return _loginRegisterUrl;
            }
            set
            {
                _loginRegisterUrl = value;
            }
        }
        /// <summary>
        /// The parameter names these map to follow OAuth/OpenID Connect. Each value is appended
        /// exactly as stored, with no escaping in this class.
        /// </summary>
        public string LoginState { get; set; }
        public string LoginNonce { get; set; }
        public string LoginClientSecret { get; set; }
        public string LoginClientID { get; set; }
        public string LoginScope { get; set; }
        public string LoginRedirectCallback { get; set; }

        public string LoginURLWithParameter
        {
            get
            {
                // Each non-empty value is appended as "&name=value" in a fixed order. For example,
                // base "B" with client ID "c1" and scope "s" gives "B&client_id=c1&scope=s".
                string url = LoginBaseUrl;
                if (!string.IsNullOrEmpty(LoginClientID))
                {
                    url += "&client_id="+LoginClientID;
                }
                if (!string.IsNullOrEmpty(LoginScope))
                {
                    url += "&scope=" + LoginScope;
                }
                if (!string.IsNullOrEmpty(LoginResponseType))
                {
                    url += "&response_type=" + LoginResponseType;
                }
                if (!string.IsNullOrEmpty(LoginRedirectCallback))
                {
                    url += "&redirect_uri=" + LoginRedirectCallback;
                }
                if (!string.IsNullOrEmpty(LoginState))
                {
                    url += "&state=" + LoginState;
                }
                if (!string.IsNullOrEmpty(LoginNonce))
                {
                    url += "&nonce=" + LoginNonce;
                }

                // With a null base URL and no parameters this returns null. With parameters, C#
                // concatenation treats the null as empty, so the result begins with "&".
                return url;
            }
        }

        #endregion
        
        
    }
}
