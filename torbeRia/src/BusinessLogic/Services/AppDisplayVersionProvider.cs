/*
 * Builds the shown version from the localized version wording, a space and the assembly version.
 */
using torbeRia.Properties;
using ZentaNor.Login.Contracts.Interfaces;

namespace torbeRia.BusinessLogic.Services
{
    public class AppDisplayVersionProvider : IAppDisplayVersionProvider
    {
        public string GetAppDisplayVersion() => $"{Resources.VersionWording} {typeof(AppDisplayVersionProvider).Assembly.GetName().Version}";
    }
}
