using System;
using Microsoft.EntityFrameworkCore;
using torbeRia.Models;

namespace torbeRia.BusinessLogic.Infrastructure.Interfaces
{
    /// <summary>The program's database, one unit of work per instance.</summary>
    public interface IMileVioStorage : IDisposable
    {
        DbSet<AuthenticatedUserInfo> AuthenticatedUserInfo { get; }
        DbSet<MileVioUserInfo> MileVioUserInfos { get; }
        int SaveChanges();
    }
}
