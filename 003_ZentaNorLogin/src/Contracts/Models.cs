using System;
using System.Collections.Generic;
using ZentaNor.Authorization.PKCE.Models.PkceRequestModels;
using ZentaNor.Login.Contracts.Enums;

namespace ZentaNor.Login.Contracts.Models
{
    public class OperationResult
    {
        public OperationStatus Status { get; set; }
        public string StatusMessage { get; set; }
        public bool IsSuccessful => Status == OperationStatus.Success;
    }

    public class OperationResult<T> : OperationResult
    {
        public T Result { get; set; }

        /// <summary>A successful result that carries a value.</summary>
        public bool HasResult => IsSuccessful && Result != null;

        public T ToResult() => ToResult(default(T));

        public T ToResult(T defaultValue) => HasResult ? Result : defaultValue;
    }

    /// <summary>A service host and the client the program signs in there with.</summary>
    public class HostInfo
    {
        public int OrderNumber { get; set; }
        public string Name { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public bool IsInternal { get; set; }
    }

    /// <summary>The hosts of the settings, stored as XML (ArrayOfHostInfo).</summary>
    public class HostInfoCollection : List<HostInfo>
    {
    }

    public class AuthenticationConfiguration
    {
        public Uri OAuthUri { get; set; }
        public Uri LogoutUri { get; set; }
        public string LoginAbsolutePath { get; set; }
        public string ValidRedirectUriString { get; set; }
        public string StateValue { get; set; }
        public ClientOptions ClientOptions { get; set; }
    }

    public class ActualTokensInfo
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpirationDate { get; set; }
    }

    /// <summary>A third-party client whose id and secret replace the host's.</summary>
    public class ClientContext
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    public class AccessTokenInfo
    {
        public string AccessToken { get; set; }
        public DateTime? AccessTokenExpirationDate { get; set; }
    }
}

namespace ZentaNor.Login.Contracts.Models.Rest
{
    using Newtonsoft.Json;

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

    public class NdRevokeTokenResponse
    {
    }

    public class NdUserInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Organization { get; set; }
    }
}

namespace ZentaNor.Login.Contracts.Models.Messages
{
    /// <summary>Signs the current user out.</summary>
    public class LogoutMessage
    {
        public LogoutMessage(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }

        /// <summary>The client whose tokens can no longer be read, when that is the cause.</summary>
        public string ClientId { get; set; }
    }

    public class ShowLoginMessage
    {
    }

    /// <summary>Asks the user before signing out.</summary>
    public class LogoutConfirmMessage
    {
    }

    public class SettingMessage
    {
    }

    public class AboutMessage
    {
    }
}

namespace ZentaNor.Login.Contracts.Exceptions
{
    public class NdException : Exception
    {
        public NdException(string message) : base(message)
        {
        }
    }
}
