/*
 * Exposes the application's display version for an about view; the version is not stored here but
 * fetched from the injected provider on every read of AppDisplayVersion.
 */
using System.Runtime.CompilerServices;
using ZentaNor.Login.Contracts.Interfaces;
using torbeRia.Properties;

namespace torbeRia.Models.ViewsModels
{
    public class AboutViewModel
    {
        private readonly IAppDisplayVersionProvider appDisplayVersionProvider;

        public AboutViewModel(IAppDisplayVersionProvider appDisplayVersionProvider)
        {
            this.appDisplayVersionProvider = appDisplayVersionProvider;
        }

        public string AppDisplayVersion => appDisplayVersionProvider.GetAppDisplayVersion();
    }
}
