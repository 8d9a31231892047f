using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models.Rest;

namespace torbeRia.BusinessLogic.Infrastructure.Interfaces
{
    /// <summary>The sign-in tokens (as IAuthenticationStorageAdapter) and the signed-in user.</summary>
    public interface IProtectedSaver : IAuthenticationStorageAdapter
    {
        void SaveUserInfo(NdUserInfo userInfo);
        NdUserInfo GetUserInfo();
        void ResetCurrentUserInfo();
    }
}
