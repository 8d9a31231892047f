using System;
using Microsoft.EntityFrameworkCore;
using SimpleInjector;
using torbeRia.Models;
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

    public interface IMileVioStorageProvider
    {
        IMileVioStorage GetMileVioStorage();
    }

    /// <summary>The program's database, one unit of work per instance.</summary>
    public interface IMileVioStorage : IDisposable
    {
        DbSet<AuthenticatedUserInfo> AuthenticatedUserInfo { get; }
        DbSet<MileVioUserInfo> MileVioUserInfos { get; }
        int SaveChanges();
    }

    /// <summary>The program's container, for the view models that ask it for their windows' view models.</summary>
    public interface IContainer
    {
        Container Get();
    }
}
