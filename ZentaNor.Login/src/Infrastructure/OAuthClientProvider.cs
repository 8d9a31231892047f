/*
 * Builds an HttpClient aimed at the HTTPS root of a host, with the given authorization header and
 * this library's user agent on every request it sends. The host comes from the argument, or from
 * the current host settings when the argument is null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using ZentaNor.Login.Contracts.Interfaces;

namespace ZentaNor.Login.Infrastructure
{
    public class OAuthClientProvider : IOAuthClientProvider
    {
        private readonly IHostSettingsProvider hostSettingsProvider;
        private readonly IUserAgentProvider userAgentProvider;

        public OAuthClientProvider(IHostSettingsProvider hostSettingsProvider, IUserAgentProvider userAgentProvider)
        {
            this.hostSettingsProvider = hostSettingsProvider;
            this.userAgentProvider = userAgentProvider;
        }

        public HttpClient GetClient(AuthenticationHeaderValue authorization, string host = null)
        {
            var client = new HttpClient { BaseAddress = new Uri($"https://{host ?? hostSettingsProvider.GetCurrentSettings().Name}/") };
            client.DefaultRequestHeaders.Authorization = authorization;
            // Passing false keeps the operating system description out of the user-agent text.
            client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgentProvider.GetUserAgentString(false));
            return client;
        }
    }
}
