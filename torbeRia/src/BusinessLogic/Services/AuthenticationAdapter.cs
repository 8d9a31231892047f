/*
 * Revokes the stored sign-in tokens at a given host through the OAuth utilities. It reads them
 * from the storage adapter, which the program's container binds to the protected saver. Both
 * revocations run inside the exception logger's Process.
 */
using ZentaNor.Login.Contracts.Interfaces;

namespace torbeRia.BusinessLogic.Services
{
    public class AuthenticationAdapter : IAuthenticationAdapter
    {
        private readonly IOAuthUtilities oAuthUtilities;
        private readonly IAuthenticationStorageAdapter authenticationStorageAdapter;
        private readonly IExceptionLogger exceptionLogger;

        public AuthenticationAdapter(IOAuthUtilities oAuthUtilities, IAuthenticationStorageAdapter authenticationStorageAdapter, IExceptionLogger exceptionLogger)
        {
            this.oAuthUtilities = oAuthUtilities;
            this.authenticationStorageAdapter = authenticationStorageAdapter;
            this.exceptionLogger = exceptionLogger;
        }

        /// <summary>The refresh token goes first, while the access token still authenticates the call.</summary>
        public void TryRevokeAccessAndRefreshToken(string clientId, string clientSecret, string host)
        {
            exceptionLogger.Process(() =>
            {
                // The access token is read once, so both calls send the same one, even after the
                // refresh token has been revoked.
                var accessToken = authenticationStorageAdapter.GetAccessToken();
                oAuthUtilities.RevokeToken(accessToken, authenticationStorageAdapter.GetRefreshToken(), true, host);
                oAuthUtilities.RevokeToken(accessToken, accessToken, false, host);
            });
        }
    }
}
