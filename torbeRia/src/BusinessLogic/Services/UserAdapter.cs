/*
 * Exposes the signed-in user held by the injected protected saver as operation results, and writes
 * or clears that user. GetCurrentUserId builds on GetCurrentUserInfo, so both report Failure
 * exactly when the saver returns no user.
 */
using torbeRia.BusinessLogic.Infrastructure.Interfaces;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Rest;

namespace torbeRia.BusinessLogic.Services
{
    /// <summary>The signed-in user, as ProtectedSaver keeps it.</summary>
    public class UserAdapter : IUserAdapter
    {
        private readonly IProtectedSaver protectedSaver;

        public UserAdapter(IProtectedSaver protectedSaver)
        {
            this.protectedSaver = protectedSaver;
        }

        public OperationResult<string> GetCurrentUserId()
        {
            var userInfo = GetCurrentUserInfo();
            // Result?.Id yields a null id on failure, so callers must check Status before using
            // the id.
            return new OperationResult<string> { Status = userInfo.Status, Result = userInfo.Result?.Id };
        }

        public OperationResult<NdUserInfo> GetCurrentUserInfo()
        {
            var userInfo = protectedSaver.GetUserInfo();
            return new OperationResult<NdUserInfo>
            {
                Status = userInfo == null ? OperationStatus.Failure : OperationStatus.Success,
                StatusMessage = userInfo == null ? "No user is signed in" : null,
                Result = userInfo
            };
        }

        public void SaveCurrentUserData(NdUserInfo userInfo)
        {
            // A null user clears the stored user through ResetCurrentUserInfo instead of being
            // passed to SaveUserInfo.
            if (userInfo == null)
            {
                protectedSaver.ResetCurrentUserInfo();
            }
            else
            {
                protectedSaver.SaveUserInfo(userInfo);
            }
        }
    }
}
