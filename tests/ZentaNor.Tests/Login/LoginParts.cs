/*
 * Wires the sign-in library together against the local service at StandIn.Host, with this one
 * object serving as host settings, login settings and token storage. OAuth is built first because
 * OAuthUtilities takes it. The tests drive the sign-in page through SignIn and Code, and set what
 * token storage returns through Stored and ReadFailure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using ZentaNor.Login.BusinessLogic;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Rest;
using ZentaNor.Login.Infrastructure;
using ZentaNor.Login.Infrastructure.ContentFormatters;
using ZentaNor.Login.Infrastructure.Request;

namespace ZentaNor.Tests.Login
{
    /// <summary>The sign-in library joined as the program joins it, against the stand-in service.</summary>
    public class LoginParts : IHostSettingsProvider, ILoginSettings, IAuthenticationStorageAdapter
    {
        public const string ClientId = "CLIENT_ID_PLACEHOLDER";
        public const string ClientSecret = "CLIENT_SECRET_PLACEHOLDER";

        public LoginParts()
        {
            // Reading DataFolder starts the service once through its Lazy, before any request is
            // built.
            _ = StandIn.DataFolder;
            OAuth = new OAuth(new RequestBuilderFactory(), new OAuthClientProvider(this, new UserAgentProvider()), new ContentFormattersFactory());
            Utilities = new OAuthUtilities(this, this, OAuth, this, Logger, Events, new OAuthLocker(), new UserAgentProvider());
        }

        public OAuth OAuth { get; }
        public OAuthUtilities Utilities { get; }
        public EventStream Events { get; } = new EventStream();
        public RecordingLogger Logger { get; } = new RecordingLogger();

        public HostInfo GetCurrentSettings() => HostSettings[0];
        /// <summary>
        /// This single host entry is what GetCurrentSettings returns.
        /// </summary>
        public IList<HostInfo> HostSettings { get; } = new List<HostInfo> { new HostInfo { Name = StandIn.Host, ClientId = ClientId, ClientSecret = ClientSecret } };
        public string LoginRepoID { get; set; }
        public AuthorizationMethod AuthorizationMethod => AuthorizationMethod.Embedded;

        public NdRefreshTokenResponse Stored { get; set; }
        public Exception ReadFailure { get; set; }
        public string GetAccessToken() => Stored?.AccessToken;
        /// <summary>
        /// A set ReadFailure is thrown as if the stored tokens could not be read.
        /// </summary>
        public string GetRefreshToken() => ReadFailure != null ? throw ReadFailure : Stored?.RefreshToken;
        /// <summary>
        /// Expiry is recomputed from the current time on every call, so setting ExpiresIn to 0
        /// makes the stored token count as expired at once.
        /// </summary>
        public DateTime GetAccessTokenExpirationDate() => DateTime.Now.AddSeconds(Stored?.ExpiresIn ?? 0);
        public void SaveTokens(NdRefreshTokenResponse accessTokens) => Stored = accessTokens;

        /// <summary>The stand-in's sign-in page, answered as a browser would follow it: the redirect it sends.</summary>
        public static Uri SignIn(Uri page)
        {
            // Redirects are not followed, so the service's answer to the sign-in page is read as
            // it is, with the code in its Location.
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            using (var response = browser.GetAsync(page).Result)
            {
                return response.Headers.Location;
            }
        }

        public static string Code(Uri redirect) => HttpUtility.ParseQueryString(redirect.Query)["code"];

        /// <summary>Fresh tokens for the sign-in user, got through the sign-in page and the code.</summary>
        public NdRefreshTokenResponse SignedIn() =>
            Utilities.ObtainAccessToken(SignIn(Utilities.GetAuthenticationConfiguration().OAuthUri));
    }

    public class RecordingLogger : IExceptionLogger
    {
        public List<Exception> Logged { get; } = new List<Exception>();

        public void Log(Exception exception) => Logged.Add(exception);

        /// <summary>
        /// Runs the action and logs, rather than rethrows, whatever it throws.
        /// </summary>
        public void Process(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }
    }
}
