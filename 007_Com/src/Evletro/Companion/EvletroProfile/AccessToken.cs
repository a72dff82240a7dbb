/*
 * Holds a token, its type, refresh token and lifetime, and joins type and token into one header
 * string.
 */
using System;
using Newtonsoft.Json;

namespace Evletro.Companion.EvletroProfile
{
    public class AccessToken
    {


        public String Token { get; set; }
        public String TokenType { get; set; }

        public String RefreshToken { get; set; }

        public long ExpiresIn { get; set; }

        public AccessToken()
        {

        }


        public String GetAuthorizationHeaderString()
        {

            // E.g. type "Bearer" and token "abc" give "Bearer abc".
            return TokenType + " " + Token;
        }


    }
}
