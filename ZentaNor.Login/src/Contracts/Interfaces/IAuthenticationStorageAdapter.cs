/*
 * Reads and writes the stored access and refresh tokens and the access token's expiration date.
 */
using System;
using ZentaNor.Login.Contracts.Models.Rest;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IAuthenticationStorageAdapter
    {
        string GetAccessToken();
        string GetRefreshToken();
        DateTime GetAccessTokenExpirationDate();
        void SaveTokens(NdRefreshTokenResponse accessTokens);
    }
}
