/*
 * Where and how to sign in: the sign-in and logout addresses, the redirect prefix and the state
 * that LoginFormViewModel checks, and the PKCE client options.
 */
using System;
using ZentaNor.Authorization.PKCE.Models.PkceRequestModels;

namespace ZentaNor.Login.Contracts.Models
{
    public class AuthenticationConfiguration
    {
        public Uri OAuthUri { get; set; }
        public Uri LogoutUri { get; set; }
        public string LoginAbsolutePath { get; set; }
        public string ValidRedirectUriString { get; set; }
        public string StateValue { get; set; }
        public ClientOptions ClientOptions { get; set; }
    }
}
