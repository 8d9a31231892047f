/*
 * Hands out the program's database storage, which the caller disposes after use.
 */
namespace torbeRia.BusinessLogic.Infrastructure.Interfaces
{
    public interface IMileVioStorageProvider
    {
        IMileVioStorage GetMileVioStorage();
    }
}
