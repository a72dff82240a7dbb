/*
 * Holds the settings for a login flow as plain settable strings: endpoint addresses, request
 * values such as state, nonce and scope, and client credentials. The shown code only stores them
 * and applies no checks or defaults.
 */
namespace Com.Evletro.Common.ModeSharing
{
    public class ModeSharingLoginConfig
    {
        public string LoginBaseUrl { get; set; }
        public string LoginRequestTokenBaseUrl { get; set; }
        public string LoginUserInfoBaseUrl { get; set; }
        public string LoginSuccessfullBaseUrl { get; set; }
        public string LoginRegisterUrl { get; set; }
        public string LoginState { get; set; }
        public string LoginNonce { get; set; }
        public string LoginClientSecret { get; set; }
        public string LoginClientID { get; set; }
        public string LoginScope { get; set; }
        public string LoginRedirectCallback { get; set; }
    }
}
