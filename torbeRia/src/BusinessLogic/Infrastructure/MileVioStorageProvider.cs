/*
 * Puts mileVio.db in the given folder. Once, in the constructor, it loads SQLite's native bundle
 * and creates the database and tables if they are missing. Each GetMileVioStorage then returns a
 * new context, which the caller disposes.
 */
using System.IO;
using torbeRia.BusinessLogic.Infrastructure.Interfaces;

namespace torbeRia.BusinessLogic.Infrastructure
{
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
