/*
 * Runs the OAuth client and OAuthUtilities end to end against the local service: obtaining tokens
 * by code and by refresh token, reading user info, revoking tokens, building the authentication
 * configuration and keeping stored tokens current. Each test gets its own LoginParts, so tokens
 * and subscriptions are not shared. Most tests start from SignedIn, which follows the sign-in page
 * to its redirect and trades the code for tokens.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Web;
using Xunit;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Messages;
using ZentaNor.Login.Helpers;
using ZentaNor.Login.Infrastructure.Extensions;

namespace ZentaNor.Tests.Login
{
    public class OAuthTests
    {
        private readonly LoginParts login = new LoginParts();

        [Fact]
        public void ObtainTokensByCode_GivesTokensForTheCodeOfTheSignInPage()
        {
            var configuration = login.Utilities.GetAuthenticationConfiguration();
            var redirect = LoginParts.SignIn(configuration.OAuthUri);

            var tokens = login.OAuth.ObtainTokensByCode(LoginParts.Code(redirect), configuration.ValidRedirectUriString, LoginParts.ClientId, LoginParts.ClientSecret);
            // The same code is traded a second time; the service answers 400, so a code works only
            // once.
            var again = login.OAuth.ObtainTokensByCode(LoginParts.Code(redirect), configuration.ValidRedirectUriString, LoginParts.ClientId, LoginParts.ClientSecret);

            Assert.Equal(configuration.StateValue, HttpUtility.ParseQueryString(redirect.Query)["state"]);
            Assert.True(tokens.IsSuccessful);
            Assert.False(string.IsNullOrEmpty(tokens.Result.AccessToken));
            Assert.Equal(3600, tokens.Result.ExpiresIn);
            Assert.False(again.IsSuccessful);
            Assert.StartsWith("400", again.StatusMessage);
        }

        [Fact]
        public void ObtainTokensByRefreshToken_RenewsTheTokens_AndFailsWithoutARequestWhenThereIsNone()
        {
            var first = login.SignedIn();

            // The renewed refresh token is then offered with a wrong secret, which gets 401. An
            // empty refresh token fails before any request is made, with the message "No refresh
            // token".
            var renewed = login.OAuth.ObtainTokensByRefreshToken(first.RefreshToken, LoginParts.ClientId, LoginParts.ClientSecret);
            var wrongClient = login.OAuth.ObtainTokensByRefreshToken(renewed.Result.RefreshToken, LoginParts.ClientId, "wrong");
            var none = login.OAuth.ObtainTokensByRefreshToken("", LoginParts.ClientId, LoginParts.ClientSecret);

            Assert.True(renewed.IsSuccessful);
            Assert.NotEqual(first.AccessToken, renewed.Result.AccessToken);
            Assert.StartsWith("401", wrongClient.StatusMessage);
            Assert.Equal(OperationStatus.Failure, none.Status);
            Assert.Equal("No refresh token", none.StatusMessage);
        }

        [Fact]
        public void GetUserInfo_ReadsTheOwnProfileOrAUserById_AndRevokeTokenEndsTheToken()
        {
            var tokens = login.SignedIn();

            // A null user id reads the caller's own profile. After RevokeToken, the same access
            // token yields no result, and ToResult gives null.
            var own = login.OAuth.GetUserInfo(null, tokens.AccessToken);
            var byId = login.OAuth.GetUserInfo("u1", tokens.AccessToken);
            var revoked = login.OAuth.RevokeToken(tokens.AccessToken, tokens.AccessToken, TokenTypeHint.AccessToken, StandIn.Host);
            var afterRevoke = login.OAuth.GetUserInfo(null, tokens.AccessToken);

            Assert.Equal("Ada Lovelace", own.Result.DisplayName);
            Assert.Equal("ada@example.com", byId.Result.Email);
            Assert.True(revoked.IsSuccessful, revoked.StatusMessage);
            Assert.False(afterRevoke.HasResult);
            Assert.Null(afterRevoke.ToResult());
        }

        [Fact]
        public void GetAuthenticationConfiguration_AddsWhrOnlyForALoginRepo_AndTakesACallersClientOnlyAsAPair()
        {
            // Without a login repo there is no whr parameter, and a client id with a null secret
            // does not replace the host's client. Once LoginRepoID is set and a full pair is
            // given, whr is appended and the caller's client is used.
            var plain = login.Utilities.GetAuthenticationConfiguration("other", null);
            login.LoginRepoID = "repo-9";
            var withRepo = login.Utilities.GetAuthenticationConfiguration("other", "other-secret");

            Assert.DoesNotContain("whr=", plain.OAuthUri.Query);
            Assert.Contains("client_id=" + LoginParts.ClientId, plain.OAuthUri.Query);
            Assert.Equal(LoginParts.ClientSecret, plain.ClientOptions.ClientSecret);
            Assert.Contains("&whr=repo-9", withRepo.OAuthUri.Query);
            Assert.Equal("other", withRepo.ClientOptions.ClientId);
            Assert.Equal($"https://{StandIn.Host}/v1/OAuth", withRepo.ClientOptions.ProviderInformation.OAuthEndpoint);
            // Each configuration carries its own state value.
            Assert.NotEqual(plain.StateValue, withRepo.StateValue);
        }

        [Fact]
        public void ObtainAccessToken_AndGetUserInfo_GiveNullForARedirectWithoutCode()
        {
            var denied = new Uri("https://localhost/?error=access_denied");

            // A redirect with an error and no code gives null from both ObtainAccessToken and
            // GetUserInfo, as does a null access token.
            Assert.Null(login.Utilities.ObtainAccessToken(denied));
            Assert.Null(login.Utilities.GetUserInfo(denied, LoginParts.ClientId, LoginParts.ClientSecret));
            Assert.Null(login.Utilities.GetUserInfo((string)null));
            Assert.Equal("u1", login.Utilities.GetUserInfo(LoginParts.SignIn(login.Utilities.GetAuthenticationConfiguration().OAuthUri),
                LoginParts.ClientId, LoginParts.ClientSecret).Id);
        }

        [Fact]
        public void GetActualTokens_RefreshesOnlyAnExpiredToken_AndStoresTokensOnlyWhenTheRefreshSucceeds()
        {
            // Traced: fresh stored tokens are returned as they are. Setting ExpiresIn to 0 on that
            // same stored object makes the next call refresh and return a new access token. A
            // stored pair with an unknown refresh token fails to refresh, leaves Stored as it was
            // and returns the old access token.
            var signedIn = login.Stored = login.SignedIn();
            var kept = login.Utilities.GetActualTokens();
            signedIn.ExpiresIn = 0;
            var renewed = login.Utilities.GetActualTokens();
            var stale = new ZentaNor.Login.Contracts.Models.Rest.NdRefreshTokenResponse { AccessToken = "old", RefreshToken = "unknown" };
            login.Stored = stale;
            var failed = login.Utilities.GetActualTokens();

            Assert.Equal(signedIn.AccessToken, kept.AccessToken);
            Assert.NotEqual(signedIn.AccessToken, renewed.AccessToken);
            Assert.Equal("u1", login.Utilities.GetUserInfo(renewed.AccessToken).Id);
            Assert.Same(stale, login.Stored);
            Assert.Equal("old", failed.AccessToken);
        }

        [Fact]
        public void GetActualTokens_WithUnreadableTokens_PushesALogoutForTheClient_AndAThirdPartyClientOverridesTheHosts()
        {
            var logouts = new List<LogoutMessage>();
            login.Events.Of<LogoutMessage>().Subscribe(logouts.Add);
            // Storage that throws on read makes GetActualTokens rethrow, and it pushes one
            // LogoutMessage carrying the host's ClientId.
            login.ReadFailure = new CryptographicException("other user");
            Assert.Throws<CryptographicException>(() => login.Utilities.GetActualTokens());
            login.ReadFailure = null;
            login.Stored = login.SignedIn();
            login.Stored.ExpiresIn = 0;
            // With a third-party client set in CallContext, the refresh leaves Stored as the same
            // object. The context data is cleared afterwards so other tests see no such client.
            CallContext.SetData("3dPartyClientId", new ClientContext { ClientId = "third-party", ClientSecret = "x" });
            var before = login.Stored;

            login.Utilities.GetActualTokens();

            Assert.Equal(LoginParts.ClientId, Assert.Single(logouts).ClientId);
            Assert.Same(before, login.Stored);
            CallContext.SetData("3dPartyClientId", null);
        }

        [Fact]
        public void RevokeToken_NeedsBothTokens()
        {
            var tokens = login.SignedIn();

            // A null access token gives null without revoking. With both tokens, revocation
            // happens, after which the refresh token can no longer be traded.
            Assert.Null(login.Utilities.RevokeToken(null, tokens.RefreshToken, true, StandIn.Host));
            Assert.NotNull(login.Utilities.RevokeToken(tokens.AccessToken, tokens.RefreshToken, true, StandIn.Host));
            Assert.Null(login.Utilities.ObtainTokenByRefreshToken(tokens.RefreshToken, LoginParts.ClientId, LoginParts.ClientSecret));
        }

        [Fact]
        public void SubscribeAsyncWithErrorHandling_LogsWhatTheHandlersThrow_AndTheSourceError()
        {
            var source = new Subject<int>();
            var errors = new List<Exception>();
            // Each handler exception is logged and the subscription keeps receiving values. The
            // source error is both logged and handed once to the error callback.
            source.SubscribeAsyncWithErrorHandling(value => throw new InvalidOperationException("next " + value), errors.Add, login.Logger);

            source.OnNext(1);
            source.OnNext(2);
            source.OnError(new TimeoutException());

            Assert.Equal(new[] { "next 1", "next 2" }, new[] { login.Logger.Logged[0].Message, login.Logger.Logged[1].Message });
            Assert.IsType<TimeoutException>(login.Logger.Logged[2]);
            Assert.IsType<TimeoutException>(Assert.Single(errors));
        }
    }
}
