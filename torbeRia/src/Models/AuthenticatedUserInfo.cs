/*
 * Key-value record whose [Key] string names the entry; the constants are key names for the current
 * user and the refresh token.
 */
using System.ComponentModel.DataAnnotations;

namespace torbeRia.Models
{
    public class AuthenticatedUserInfo
    {
        public const string CURRENT_USER = "CurrentUserId";
        public const string REFRESH_TOKEN = "RefreshToken";

        [Key] public string Key { get; set; }
        public string Value { get; set; }
    }
}
