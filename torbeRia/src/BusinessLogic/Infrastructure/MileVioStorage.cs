/*
 * An Entity Framework Core context over a SQLite file at the given path, with sets for
 * AuthenticatedUserInfo and MileVioUserInfos. Each instance is one unit of work, and OnConfiguring
 * builds its connection string when it is first used.
 */
using Microsoft.EntityFrameworkCore;
using torbeRia.BusinessLogic.Infrastructure.Interfaces;
using torbeRia.Models;

namespace torbeRia.BusinessLogic.Infrastructure
{
    /// <summary>The program's SQLite database (mileVio.db) in the file storage folder.</summary>
    public class MileVioStorage : DbContext, IMileVioStorage
    {
        private readonly string databasePath;

        public MileVioStorage(string databasePath)
        {
            this.databasePath = databasePath;
        }

        public DbSet<AuthenticatedUserInfo> AuthenticatedUserInfo { get; set; }
        public DbSet<MileVioUserInfo> MileVioUserInfos { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
            optionsBuilder.UseSqlite("Data Source=" + databasePath);
    }
}
