/*
 * Sign-in configuration, token exchange, user lookup and revocation, returned as plain values
 * rather than OperationResult.
 */
using System;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Rest;

namespace ZentaNor.Login.Contracts.Interfaces
{
    /// <summary>What the sign-in windows and the program call of OAuthUtilities.</summary>
    public interface IOAuthUtilities
    {
        AuthenticationConfiguration GetAuthenticationConfiguration(string clientId = null, string clientSecret = null);
        /// <summary>
        /// Takes the code from the redirect URI's query; LoginFormViewModel treats a null result as
        /// a failed sign-in.
        /// </summary>
        NdRefreshTokenResponse ObtainAccessToken(Uri redirectUri);
        NdUserInfo GetUserInfo(string accessToken);
        ActualTokensInfo GetActualTokens();
        NdRevokeTokenResponse RevokeToken(string accessToken, string tokenToRevoke, bool isRefreshToken, string host);
    }
}
