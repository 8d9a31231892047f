namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IAuthenticationAdapter
    {
        /// <summary>Revokes the stored access and refresh tokens at the host; failures are logged.</summary>
        void TryRevokeAccessAndRefreshToken(string clientId, string clientSecret, string host);
    }
}
