/*
 * Proxy mode and, for Manual, the host and port that ProxyHelper applies.
 */
using ZentaNor.Login.Contracts.Enums;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IProxySettings
    {
        ProxyOptions ProxyOptionSetting { get; }
        string ProxyHost { get; }
        int ProxyPort { get; }
        void Reload();
    }
}
