using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Rest;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IUserAdapter
    {
        OperationResult<string> GetCurrentUserId();
        OperationResult<NdUserInfo> GetCurrentUserInfo();
        /// <summary>Stores the signed-in user; null forgets the current one.</summary>
        void SaveCurrentUserData(NdUserInfo userInfo);
    }
}
