using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces.ContentFormatters;
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Rest;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IOAuth
    {
        OperationResult<NdRefreshTokenResponse> ObtainTokensByCode(string code, string redirectUrl, string ndAppId, string ndAppSecret);
        OperationResult<NdRefreshTokenResponse> ObtainTokensByRefreshToken(string refreshToken, string ndAppId, string ndAppSecret);
        OperationResult<NdRevokeTokenResponse> RevokeToken(string accessToken, string token, TokenTypeHint hint, string host = null);
        OperationResult<NdUserInfo> GetUserInfo(string userId, string accessToken);
    }

    /// <summary>What the sign-in windows and the program call of OAuthUtilities.</summary>
    public interface IOAuthUtilities
    {
        AuthenticationConfiguration GetAuthenticationConfiguration(string clientId = null, string clientSecret = null);
        NdRefreshTokenResponse ObtainAccessToken(Uri redirectUri);
        NdUserInfo GetUserInfo(string accessToken);
        ActualTokensInfo GetActualTokens();
        NdRevokeTokenResponse RevokeToken(string accessToken, string tokenToRevoke, bool isRefreshToken, string host);
    }

    public interface IHostSettingsProvider
    {
        HostInfo GetCurrentSettings();
        IList<HostInfo> HostSettings { get; }
    }

    public interface IHostSettings
    {
        string Host { get; set; }
        bool ShowInternalHosts { get; }
        void Save();
    }

    public interface ILoginSettings
    {
        /// <summary>The repository that the sign-in page signs in with (whr), if any.</summary>
        string LoginRepoID { get; }
        AuthorizationMethod AuthorizationMethod { get; }
    }

    public interface IBaseSettings
    {
        object FakeProperty { get; }
        void Reload();
    }

    public interface IProxySettings
    {
        ProxyOptions ProxyOptionSetting { get; }
        string ProxyHost { get; }
        int ProxyPort { get; }
        void Reload();
    }

    public interface IAuthenticationStorageAdapter
    {
        string GetAccessToken();
        string GetRefreshToken();
        DateTime GetAccessTokenExpirationDate();
        void SaveTokens(NdRefreshTokenResponse accessTokens);
    }

    public interface IAuthenticationAdapter
    {
        /// <summary>Revokes the stored access and refresh tokens at the host; failures are logged.</summary>
        void TryRevokeAccessAndRefreshToken(string clientId, string clientSecret, string host);
    }

    public interface IUserAdapter
    {
        OperationResult<string> GetCurrentUserId();
        OperationResult<NdUserInfo> GetCurrentUserInfo();
        /// <summary>Stores the signed-in user; null forgets the current one.</summary>
        void SaveCurrentUserData(NdUserInfo userInfo);
    }

    public interface IWaiter
    {
        /// <summary>Keeps the calling thread's windows working until the condition holds or the wait is released.</summary>
        void ForOpenedWindowResult(Func<bool> condition);
    }

    public interface IReleaseWaiterHelper
    {
        /// <summary>Ends the current waits of the IWaiter.</summary>
        void ReleaseWaiter();
    }

    public interface IAppDisplayVersionProvider
    {
        string GetAppDisplayVersion();
    }

    public interface IExceptionLogger
    {
        void Log(Exception exception);
        /// <summary>Runs the action, logging what it throws.</summary>
        void Process(Action action);
    }

    /// <summary>The program's messages: what is pushed reaches every subscriber of its type.</summary>
    public interface IEventStream
    {
        void Push<T>(T message);
        IObservable<T> Of<T>();
    }

    public interface IOAuthLocker
    {
        T ExecuteLocked<T>(string key, Func<T> function);
    }

    public interface IUserAgentProvider
    {
        string GetUserAgentString(bool withPlatform);
    }

    public interface IOAuthClientProvider
    {
        /// <summary>A client for https://{host, or the current host}/ that sends the given Authorization header.</summary>
        HttpClient GetClient(AuthenticationHeaderValue authorization, string host = null);
    }

    public interface IControllerMetadata
    {
        ApiVersion ApiVersion { get; }
        string BaseUrlPart { get; }
    }
}

namespace ZentaNor.Login.Contracts.Interfaces.Request
{
    public interface IRequestBuilderFactory
    {
        IRequestBuilder Get();
    }

    public interface IRequestBuilder
    {
        IRequestBuilder SetInitialData(IControllerMetadata metadata);
        IRequestBuilder SetMethod(HttpMethod method);
        IRequestBuilder SetContentFormatter(IContentFormatter formatter);
        IRequestBuilder AddUriPart(string part);
        IRequestBuilder AddBodyParameter<T>(IEnumerable<IRequestParameter<T>> parameters);
        IRequestBuilder AddBodyParameter<T>(IRequestParameter<T> parameter);
        IRequest<T> Build<T>();
    }

    public interface IRequest<T>
    {
        OperationResult<T> Execute(HttpClient client);
    }
}

namespace ZentaNor.Login.Contracts.Interfaces.ContentFormatters
{
    public interface IContentFormatter
    {
        HttpContent Format(IEnumerable<IRequestParameter> parameters);
    }

    public interface IContentFormattersFactory
    {
        T GetSpecific<T>() where T : IContentFormatter;
    }
}

namespace ZentaNor.Login.Contracts.Interfaces.RequestParameters
{
    public interface IRequestParameter
    {
        string Name { get; }
        /// <summary>The value as the service expects it.</summary>
        string FormattedValue { get; }
    }

    public interface IRequestParameter<T> : IRequestParameter
    {
        T Value { get; }
    }
}
