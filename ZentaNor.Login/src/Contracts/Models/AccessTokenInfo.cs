/*
 * An access token and its expiry, which may be unknown (null).
 */
using System;

namespace ZentaNor.Login.Contracts.Models
{
    public class AccessTokenInfo
    {
        public string AccessToken { get; set; }
        public DateTime? AccessTokenExpirationDate { get; set; }
    }
}
