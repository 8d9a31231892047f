using System.IO;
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

    public class MileVioStorageProvider : IMileVioStorageProvider
    {
        private readonly string databasePath;

        public MileVioStorageProvider(string storageFolder)
        {
            databasePath = Path.Combine(storageFolder, "mileVio.db");
            SQLitePCL.Batteries_V2.Init();
            using (var storage = new MileVioStorage(databasePath))
            {
                storage.Database.EnsureCreated();
            }
        }

        public IMileVioStorage GetMileVioStorage() => new MileVioStorage(databasePath);
    }
}
