/*
 * Sets the process-wide default proxy that WebRequest-based calls use, from the IProxySettings
 * resolved in the container.
 */
using System.Net;
using SimpleInjector;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    public static class ProxyHelper
    {
        /// <summary>The process's web proxy, from the proxy settings: the system's, none, or the host and port given.</summary>
        public static void SetProxyForProcess(Container container)
        {
            var settings = container.GetInstance<IProxySettings>();
            switch (settings.ProxyOptionSetting)
            {
                case ProxyOptions.None:
                    // Null means requests go out with no proxy.
                    WebRequest.DefaultWebProxy = null;
                    break;
                case ProxyOptions.Manual:
                    WebRequest.DefaultWebProxy = new WebProxy(settings.ProxyHost, settings.ProxyPort);
                    break;
                default:
                    // Automatic, and any value not listed above, falls back to the system's proxy
                    // settings.
                    WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                    break;
            }
        }
    }
}
