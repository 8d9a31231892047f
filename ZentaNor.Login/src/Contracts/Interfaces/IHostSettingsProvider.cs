/*
 * All known hosts, each a HostInfo with client id and secret, and the current one.
 */
using System.Collections.Generic;
using ZentaNor.Login.Contracts.Models;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IHostSettingsProvider
    {
        HostInfo GetCurrentSettings();
        IList<HostInfo> HostSettings { get; }
    }
}
