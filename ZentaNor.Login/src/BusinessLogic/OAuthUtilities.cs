using System;
using System.Reactive.Subjects;
using System.Web;
using ZentaNor.Authorization.PKCE.Models.PkceRequestModels;
using ZentaNor.Login.Contracts.Exceptions;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Messages;
using ZentaNor.Login.Contracts.Models.Rest;
using ZentaNor.Login.Helpers;

namespace ZentaNor.Login.BusinessLogic
{
    /// <summary>
    /// Utilities that could be used to login in ZentaNor or get current user's information
    /// </summary>
    public class OAuthUtilities : IOAuthUtilities
    {
        private const string CODE_PARAM_NAME = "code";
        private const string VALID_REDIRECT_URI = "https://localhost/";
        /// <summary>
        /// The format slots are {0} host, {1} client id, {2} the escaped redirect URI, {3} the
        /// optional whr fragment (empty or "&amp;whr=..."), and {4} the state.
        /// </summary>
        private const string OAUTH_URI = "https://{0}/neWeb2/OAuth.aspx?ie7warn=N&client_id={1}&scope=full&response_type=code&redirect_uri={2}{3}&state={4}&forceND2=Y";
        private const string LOGOUT_URI = "https://{0}/neWeb2/mobile/logout.aspx";
        private const string LOGIN_ABSOLUTE_PATH = "/neWeb2/mobile/login.aspx";
        private const string WHR_PARAMETER = "&whr={0}";
        /// <summary>
        /// The browser flow's ClientOptions use this custom-scheme callback, while the OAuthUri and
        /// the code exchange use VALID_REDIRECT_URI. The code exchange must send the same redirect
        /// URI that the authorization request used.
        /// </summary>
        private const string DEFAULT_BROWSER_REDIRECT_URI = "milevio://OAuthCallback";

        private const string OAUTH_ENDPOINT_FORMAT = "https://{0}/v1/OAuth";

        private const string SCOPE = "full";

        private readonly IHostSettingsProvider hostSettingsProvider;
        private readonly IOAuthLocker oAuthLocker;
        private readonly IUserAgentProvider userAgentProvider;
        private readonly IAuthenticationStorageAdapter authenticationStorageAdapter;
        private readonly IExceptionLogger exceptionLogger;
        private readonly IEventStream globalEvents;
        private readonly ILoginSettings loginSettings;
        private readonly IOAuth oAuth;

        public OAuthUtilities(IHostSettingsProvider hostSettingsProvider, ILoginSettings loginSettings, IOAuth oAuth, IAuthenticationStorageAdapter authenticationStorageAdapter, IExceptionLogger exceptionLogger, IEventStream globalEvents, IOAuthLocker oAuthLocker, IUserAgentProvider userAgentProvider)
        {
            this.hostSettingsProvider = hostSettingsProvider;
            this.loginSettings = loginSettings;
            this.oAuth = oAuth;
            this.authenticationStorageAdapter = authenticationStorageAdapter;
            this.exceptionLogger = exceptionLogger;
            this.globalEvents = globalEvents;
            this.oAuthLocker = oAuthLocker;
            this.userAgentProvider = userAgentProvider;
        }

        /// <summary>
        /// Provides an object that describes all necessary data needed for oAuth authentication
        /// </summary>
        /// <param name="clientId">id of client application that works with ZentaNor. If you want not to use the default client id. By default Default_Client_Id will be used</param>
        /// <param name="clientSecret">secret of client application that works with ZentaNor. If you want not to use the default client secret. By default Default_Client_Secret will be used</param>
        /// <returns><see cref="AuthenticationConfiguration"/></returns>
        public AuthenticationConfiguration GetAuthenticationConfiguration(string clientId = null, string clientSecret = null)
        {
            HostInfo hostSettings = hostSettingsProvider.GetCurrentSettings();
            string whrValue = loginSettings.LoginRepoID;
            // The whr parameter is appended only when a LoginRepoID is set, so the URI never
            // carries an empty "&whr=".
            string whr = !string.IsNullOrEmpty(whrValue) ? string.Format(WHR_PARAMETER, whrValue) : string.Empty;
            // A new GUID is made on every call, so the caller must keep StateValue from this same
            // configuration to check the callback.
            string state = Guid.NewGuid().ToString();

            // Host defaults replace both values when either one is missing, so a caller's id is
            // never paired with the default secret.
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
            {
                clientId = hostSettings.ClientId;
                clientSecret = hostSettings.ClientSecret;
            }

            return new AuthenticationConfiguration
            {
                OAuthUri = new Uri(string.Format(OAUTH_URI, hostSettings.Name, clientId, Uri.EscapeDataString(VALID_REDIRECT_URI), whr, state)),
                LogoutUri = new Uri(string.Format(LOGOUT_URI, hostSettings.Name)),
                LoginAbsolutePath = LOGIN_ABSOLUTE_PATH,
                ValidRedirectUriString = VALID_REDIRECT_URI,
                StateValue = state,
                ClientOptions = new ClientOptions
                {
                    AuthorizationHost = hostSettings.Name,
                    ClientId = clientId,
                    ClientSecret = clientSecret,
                    RedirectUri = DEFAULT_BROWSER_REDIRECT_URI,
                    Scope = SCOPE,
                    ProviderInformation = new ProviderInformation
                    {
                        OAuthEndpoint = string.Format(OAUTH_ENDPOINT_FORMAT, hostSettings.Name),
                        UserAgent = userAgentProvider.GetUserAgentString(true)
                    }
                }
            };
        }

        /// <summary>
        /// Obtains OAuth tokens and user's id from callback url
        /// </summary>
        /// <param name="redirectUri">Redirected url with OAuth code as a query param</param>
        /// <param name="clientId">id of client application that works with ZentaNor.</param>
        /// <param name="clientSecret">secret of client application that works with ZentaNor.</param>
        /// <returns><see cref="NdRefreshTokenResponse"/></returns>
        public NdRefreshTokenResponse ObtainAccessToken(Uri redirectUri, string clientId, string clientSecret)
        {
            string code = HttpUtility.ParseQueryString(redirectUri.Query).Get(CODE_PARAM_NAME);

            // A callback without a code, such as a denial, returns null without any request being
            // sent.
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            // The redirect URI must equal the one embedded in OAuthUri, or the server can reject
            // the code. A failed exchange yields the null Result.
            return oAuth.ObtainTokensByCode(code, VALID_REDIRECT_URI, clientId, clientSecret).Result;
        }

        /// <summary>
        /// Obtains OAuth tokens and user's id from callback url
        /// </summary>
        /// <param name="redirectUri">Redirected url with OAuth code as a query param</param>
        /// <returns><see cref="NdRefreshTokenResponse"/></returns>
        public NdRefreshTokenResponse ObtainAccessToken(Uri redirectUri)
        {
            HostInfo hostSettings = hostSettingsProvider.GetCurrentSettings();
            return ObtainAccessToken(redirectUri, hostSettings.ClientId, hostSettings.ClientSecret);
        }

        /// <summary>
        /// Receives OAuth tokens from the callback uri and gets current user information
        /// </summary>
        /// <param name="redirectUri">Redirected uri with OAuth code as a query parm</param>
        /// <param name="clientId">id of client application that works with ZentaNor.</param>
        /// <param name="clientSecret">secret of client application that works with ZentaNor.</param>
        /// <returns><see cref="NdUserInfo"/></returns>
        public NdUserInfo GetUserInfo(Uri redirectUri, string clientId, string clientSecret)
        {
            // The code check is repeated so that GetUserInfo returns null early, before anything
            // is resolved.
            string code = HttpUtility.ParseQueryString(redirectUri.Query).Get(CODE_PARAM_NAME);

            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            var tokens = ObtainAccessToken(redirectUri, clientId, clientSecret);

            if (tokens == null)
            {
                return null;
            }

            // A null userId requests the profile of the access token's own user.
            return oAuth.GetUserInfo(null, tokens.AccessToken).ToResult();
        }

        /// <summary>
        /// Gets current user information
        /// </summary>
        /// <param name="accessToken">current access token</param>
        /// <returns><see cref="NdUserInfo"/></returns>
        public NdUserInfo GetUserInfo(string accessToken)
        {
            NdUserInfo userInfo = null;

            if (!string.IsNullOrEmpty(accessToken))
            {
                userInfo = oAuth.GetUserInfo(null, accessToken).ToResult();
            }

            return userInfo;
        }

        /// <summary>
        /// Retrieves new <see cref="NdRefreshTokenResponse"/> with refreshToken and accesstoken by pasted refreshToken
        /// </summary>
        /// <param name="refreshToken">refreshToken for obtaining new tokens</param>
        /// <param name="clientId">id of client application that works with ZentaNor.</param>/// 
        /// <param name="clientSecret">secret of client application that works with ZentaNor.</param>/// 
        /// <returns><see cref="NdRefreshTokenResponse"/></returns>
        public NdRefreshTokenResponse ObtainTokenByRefreshToken(string refreshToken, string clientId, string clientSecret)
        {
            NdRefreshTokenResponse response = null;

            if (!string.IsNullOrEmpty(refreshToken))
            {
                response = oAuth.ObtainTokensByRefreshToken(refreshToken, clientId, clientSecret).Result;
            }

            return response;
        }

        /// <summary>
        /// Returns an accessToken and refreshToken. If an AccessToken was expired and RefreshToken wasn't, will retieve new tokens by refresh token
        /// </summary>
        /// <returns></returns>
        public ActualTokensInfo GetActualTokens()
        {
            // The third-party client context, when one is present, overrides the host's client id
            // and secret for the refresh.
            var clientContext = (ClientContext)CallContext.GetData("3dPartyClientId");

            HostInfo hostSettings = hostSettingsProvider.GetCurrentSettings();

            // The result and the client id are ignored here. The tokens are always read back from
            // storage, so on failure the previously stored values are returned.
            ObtainNewAccessToken(hostSettings, clientContext, out _);

            return new ActualTokensInfo
            {
                AccessToken = authenticationStorageAdapter.GetAccessToken(), 
                RefreshToken = authenticationStorageAdapter.GetRefreshToken(), 
                ExpirationDate = authenticationStorageAdapter.GetAccessTokenExpirationDate()
            };
        }

        /// <summary>
        /// Executes request for OAuth tokens if they were not updated lately and logs a <see cref="NdException"/> on failed execution if it's necessary
        /// </summary>
        private OperationResult ObtainNewAccessToken(HostInfo hostSettings, ClientContext clientContext, out string clientId)
        {
            string clientSecret;

            if (clientContext == null)
            {
                clientId = hostSettings.ClientId;
                clientSecret = hostSettings.ClientSecret;
            }
            else
            {
                clientId = clientContext.ClientId;
                clientSecret = clientContext.ClientSecret;
            }

            try
            {
                // The out parameter cannot be captured in a lambda, so it is copied into a local
                // first.
                string clientIdForFunction = clientId;
                // The refresh runs under a per-client-id lock, and the stored tokens are read
                // inside it, so a concurrent call for the same client sees the tokens the first
                // one saved.
                return oAuthLocker.ExecuteLocked(clientId,
                    () =>
                    {
                        // An access token that hasn't expired is kept, and no request is sent.
                        if (authenticationStorageAdapter.GetAccessTokenExpirationDate() > DateTime.Now)
                        {
                            return new OperationResult<NdRefreshTokenResponse> { Status = Contracts.Enums.OperationStatus.Success };
                        }

                        string refreshToken = authenticationStorageAdapter.GetRefreshToken();
                        OperationResult<NdRefreshTokenResponse> response = oAuth.ObtainTokensByRefreshToken(refreshToken, clientIdForFunction, clientSecret);

                        if (response.IsSuccessful)
                        {
                            // Tokens are stored only on success, so a failed refresh leaves the
                            // stored tokens as they were.
                            authenticationStorageAdapter.SaveTokens(response.Result);
                        }

                        return response;
                    });
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                globalEvents.Push(new LogoutMessage(null) {ClientId = clientId});
            }
            catch (NdException ex)
            {
                exceptionLogger.Log(ex);
            }
            catch (Exception ex)
            {
                exceptionLogger.Log(ex);
            }

            return new OperationResult {Status = Contracts.Enums.OperationStatus.Failure};
        }

        public NdRevokeTokenResponse RevokeToken(string accessToken, string tokenToRevoke, bool isRefreshToken, string host)
        {
            // Both tokens are required, because the access token authenticates the revoke call.
            // Otherwise null is returned without a request.
            if (!string.IsNullOrEmpty(tokenToRevoke) && !string.IsNullOrEmpty(accessToken))
            {
                return oAuth.RevokeToken(accessToken, tokenToRevoke, isRefreshToken ? Contracts.Enums.TokenTypeHint.RefreshToken : Contracts.Enums.TokenTypeHint.AccessToken, host).Result;
            }

            return null;
        }

        /// <summary>
        /// Gets current user information
        /// </summary>
        /// <param name="accessToken">current access token</param>
        /// <param name="clientId">id of client application that works with ZentaNor.</param>
        /// <param name="clientSecret">secret of client application that works with ZentaNor.</param>
        public NdUserInfo GetUserInfo(string accessToken, string clientId, string clientSecret)
        {
            NdUserInfo userInfo = null;

            if (!string.IsNullOrEmpty(accessToken))
            {
                userInfo = oAuth.GetUserInfo(null, accessToken).ToResult();
            }

            return userInfo;
        }
    }
}
