/*
 * Two token types with expiry times, whose validity checks treat a token as expired five minutes
 * early.
 */
using System;

namespace LanraVel.Common.Model.Common
{
    public class TokenResponse
    {
        public TokenResponse()
        {
        }

        public TokenResponse(string accessToken, DateTimeOffset expiration)
        {
            AccessToken = accessToken;
            Expiration = expiration;
        }

        public string AccessToken { get; set; }
        public DateTimeOffset Expiration { get; set; }


        public bool IsValid()
        {
            if (string.IsNullOrEmpty(AccessToken))
            {
                return false;
            }

            // A token expiring in ten minutes is valid, but one expiring in four is not. Offsets
            // are compared as instants, so time zones do not matter.
            return DateTimeOffset.Now.AddMinutes(5) < Expiration;
        }
    }

    public class InfKubaToken
    {
        public InfKubaToken(string token, DateTime expiration)
        {
            Token = token;
            Expiration = expiration;
        }
        public string Token { get; set; }
        public DateTime Expiration { get; set; }
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Token))
            {
                return false;
            }

            // DateTime comparison ignores Kind, so Expiration is compared as if it were in local
            // time.
            return DateTime.Now.AddMinutes(5) < Expiration;
        }
    }
}
