/*
 * Keeps login state for the session. The access token and its expiry live only in the in-memory
 * accessTokenInfo. The refresh token, encrypted through refreshTokenCryptographer, and the user
 * records are written to storage obtained from mileVioStorageProvider. Each storage method opens
 * its own context, works on it and disposes it, so no context is shared between calls. The current
 * user is kept as an AuthenticatedUserInfo row keyed by CURRENT_USER that holds a user Id, and
 * GetUserInfo follows that Id into MileVioUserInfos.
 */
using ZentaNor.Login.BusinessLogic;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Rest;
using torbeRia.BusinessLogic.Infrastructure.Interfaces;
using torbeRia.Models;
using ZentaNor.Login.Infrastructure.Extensions;
using System;

namespace torbeRia.BusinessLogic
{
    public class ProtectedSaver : IProtectedSaver
    {
        private readonly IMileVioStorageProvider mileVioStorageProvider;
        private readonly BaseCryptographer refreshTokenCryptographer;
        private readonly IExceptionLogger exceptionLogger;
        private const string VERSION = "Version";
        private const string ID = "Id";
        /// <summary>
        /// Minutes added to every computed expiry; the negative value makes a token count as
        /// expired two minutes before the server's lifetime ends.
        /// </summary>
        private const int EXPIRATION_DATE_CORRECTION = -2;
        private volatile AccessTokenInfo accessTokenInfo;

        public ProtectedSaver(IMileVioStorageProvider mileVioStorageProvider, BaseCryptographer refreshTokenCryptographer, IExceptionLogger exceptionLogger)
        {
            this.mileVioStorageProvider = mileVioStorageProvider;
            this.refreshTokenCryptographer = refreshTokenCryptographer;
            this.exceptionLogger = exceptionLogger;

            accessTokenInfo = new AccessTokenInfo();
        }

        public string GetAccessToken()
        {
            return accessTokenInfo?.AccessToken;
        }

        public DateTime GetAccessTokenExpirationDate()
        {
            // When no expiry is stored, as before SaveTokens or after SaveTokens(null), the result
            // lies two minutes in the past, so the token reads as already expired.
            return accessTokenInfo?.AccessTokenExpirationDate ?? DateTime.Now.AddMinutes(EXPIRATION_DATE_CORRECTION);
        }

        public string GetRefreshToken()
        {
            using (var dbContext = mileVioStorageProvider.GetMileVioStorage())
            {
                var refreshTokenEntity = dbContext.AuthenticatedUserInfo.Find(AuthenticatedUserInfo.REFRESH_TOKEN);
                // Only a non-blank stored value is decrypted; a missing row gives null and a blank
                // value is returned as stored.
                return !string.IsNullOrWhiteSpace(refreshTokenEntity?.Value)
                    ? refreshTokenCryptographer.Decrypt(refreshTokenEntity.Value)
                    : refreshTokenEntity?.Value;
            }
        }

        public void SaveTokens(NdRefreshTokenResponse accessTokens)
        {
            // The refresh token is persisted before the in-memory access token changes, so a
            // failing storage write leaves the previous access token and expiry in place.
            SaveRefreshTokenToStorage(accessTokens?.RefreshToken);
            accessTokenInfo.AccessToken = accessTokens?.AccessToken;
            accessTokenInfo.AccessTokenExpirationDate = CalculateTokenExpirationDate(accessTokens);
        }

        public void SaveUserInfo(NdUserInfo userInfo)
        {
            if (userInfo == null)
            {
                throw new NullReferenceException("User info cannot be null");
            }
            SaveUserInfoToStorage(userInfo);
        }

        public NdUserInfo GetUserInfo()
        {
            return ToNdUserInfo(GetMileVioUserInfoFromStorage());
        }

        public void ResetCurrentUserInfo()
        {
            using (var dbContext = mileVioStorageProvider.GetMileVioStorage())
            {
                // Only the pointer to the current user is cleared and the MileVioUserInfos record
                // stays; a missing or blank pointer means nothing is written.
                var mileVioUserIdEntity = dbContext.AuthenticatedUserInfo.Find(AuthenticatedUserInfo.CURRENT_USER);
                if (string.IsNullOrWhiteSpace(mileVioUserIdEntity?.Value))
                {
                    return;
                }

                mileVioUserIdEntity.Value = null;
                dbContext.SaveChanges();
            }

        }

        #region Implementation

        private void SaveRefreshTokenToStorage(string refreshToken)
        {
            using (var dbContext = mileVioStorageProvider.GetMileVioStorage())
            {
                var refreshTokenEntity = dbContext.AuthenticatedUserInfo.Find(AuthenticatedUserInfo.REFRESH_TOKEN);
                if (refreshTokenEntity == null)
                {
                    refreshTokenEntity = new Models.AuthenticatedUserInfo
                    {
                        Key = AuthenticatedUserInfo.REFRESH_TOKEN,
                    };
                    dbContext.AuthenticatedUserInfo.Add(refreshTokenEntity);
                }
                // The stored value is produced by refreshTokenCryptographer.Encrypt through
                // NullCheck, the counterpart of the Decrypt in GetRefreshToken.
                refreshTokenEntity.Value = refreshToken.NullCheck(c=> refreshTokenCryptographer.Encrypt(c));

                dbContext.SaveChanges();
            }
        }

        private static DateTime? CalculateTokenExpirationDate(NdRefreshTokenResponse accessTokens)
        {
            if (accessTokens == null)
            {
                return null;
            }
            // Example: an ExpiresIn of 3600 seconds gives now plus 60 minutes minus 2, so the
            // token reads as expired 58 minutes from now.
            return DateTime.Now.AddSeconds(accessTokens.ExpiresIn).AddMinutes(EXPIRATION_DATE_CORRECTION);
        }

        private void SaveUserInfoToStorage(NdUserInfo userInfo)
        {
            using (var dbContext = mileVioStorageProvider.GetMileVioStorage())
            {
                // Both changes are staged on one context and committed by the single SaveChanges
                // below, so the user record and the current-user pointer are saved together.
                AddOrUpdateUserInfo(userInfo, dbContext);
                SaveCurrentlyLoggedInUser(userInfo, dbContext);
                dbContext.SaveChanges();
            }
        }

        private static void AddOrUpdateUserInfo(NdUserInfo userInfo, IMileVioStorage mileVioStorage)
        {
            var mileVioStorageUserInfo = mileVioStorage.MileVioUserInfos.Find(userInfo.Id); //Check if user already exists
            if (mileVioStorageUserInfo == null)
            {
                mileVioStorageUserInfo = new MileVioUserInfo
                {
                    Id = userInfo.Id,
                };
                mileVioStorage.MileVioUserInfos.Add(mileVioStorageUserInfo); //Add user
            }
            // Name, Email and Organization are overwritten on every save, so a later login
            // refreshes an existing record; Id is set only when the record is created.
            mileVioStorageUserInfo.Name = userInfo.DisplayName;
            mileVioStorageUserInfo.Email = userInfo.Email;
            mileVioStorageUserInfo.Organization = userInfo.Organization;

        }

        private static void SaveCurrentlyLoggedInUser(NdUserInfo loggedInUserInfo, IMileVioStorage mileVioStorage)
        {
            var currentlyLoggedInUserInfo =
                mileVioStorage.AuthenticatedUserInfo.Find(AuthenticatedUserInfo.CURRENT_USER);

            if (currentlyLoggedInUserInfo == null)
            {
                currentlyLoggedInUserInfo =
                    new Models.AuthenticatedUserInfo { Key = AuthenticatedUserInfo.CURRENT_USER };
                mileVioStorage.AuthenticatedUserInfo.Add(currentlyLoggedInUserInfo);
            }

            // The pointer holds the user Id, which GetMileVioUserInfoFromStorage later uses as the
            // key into MileVioUserInfos.
            currentlyLoggedInUserInfo.Value = loggedInUserInfo.Id;
        }

        private Models.MileVioUserInfo GetMileVioUserInfoFromStorage()
        {
            using (var dbContext = mileVioStorageProvider.GetMileVioStorage())
            {
                var currentlyLoggedInUserId = GetCurrentlyLoggedInUserId(dbContext);
                // A blank or missing pointer returns null without querying the user table, and an
                // Id whose user row no longer exists also gives null from Find.
                return string.IsNullOrWhiteSpace(currentlyLoggedInUserId) ? null : dbContext.MileVioUserInfos.Find(currentlyLoggedInUserId);
            }
        }

        private static NdUserInfo ToNdUserInfo(Models.MileVioUserInfo mileVioUserInfo)
        {
            // A null record maps to null, so GetUserInfo returns null when no current user is
            // stored.
            if (mileVioUserInfo == null)
            {
                return null;
            }
            return new NdUserInfo()
            {
                Id = mileVioUserInfo.Id,
                DisplayName = mileVioUserInfo.Name,
                Email = mileVioUserInfo.Email,
                Organization = mileVioUserInfo.Organization,
            };
        }

        private static string GetCurrentlyLoggedInUserId(IMileVioStorage mileVioStorage)
        {
            return mileVioStorage.AuthenticatedUserInfo.Find(AuthenticatedUserInfo.CURRENT_USER)?.Value;
        }

        #endregion
    }
}
