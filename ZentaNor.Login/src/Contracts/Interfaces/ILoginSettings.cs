using ZentaNor.Login.Contracts.Enums;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface ILoginSettings
    {
        /// <summary>The repository that the sign-in page signs in with (whr), if any.</summary>
        string LoginRepoID { get; }
        AuthorizationMethod AuthorizationMethod { get; }
    }
}
