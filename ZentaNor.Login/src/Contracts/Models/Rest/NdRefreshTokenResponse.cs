/*
 * Token response read from JSON with snake_case names; DefaultBrowserLoginFormViewModel also fills
 * it from PKCE tokens.
 */
using Newtonsoft.Json;

namespace ZentaNor.Login.Contracts.Models.Rest
{
    public class NdRefreshTokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>Seconds until the access token expires.</summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
