/*
 * Builds the User-Agent string, with or without the platform part.
 */
namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IUserAgentProvider
    {
        string GetUserAgentString(bool withPlatform);
    }
}
