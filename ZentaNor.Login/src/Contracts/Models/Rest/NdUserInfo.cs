/*
 * A user's id, display name, email and organization, as GetUserInfo returns them.
 */
namespace ZentaNor.Login.Contracts.Models.Rest
{
    public class NdUserInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Organization { get; set; }
    }
}
