// Stand-in for the maker's PKCE sign-in library (not served by any registry): the options that
// ZentaNor.Login's OAuthUtilities fills in.
namespace ZentaNor.Authorization.PKCE.Models.PkceRequestModels
{
    public class ClientOptions
    {
        public string AuthorizationHost { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string RedirectUri { get; set; }
        public string Scope { get; set; }
        public ProviderInformation ProviderInformation { get; set; }
    }

    public class ProviderInformation
    {
        /// <summary>The token endpoint.</summary>
        public string OAuthEndpoint { get; set; }
        public string UserAgent { get; set; }
    }
}
