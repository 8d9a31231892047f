/*
 * Resolves which host entry the login code uses. The constructor keeps the visible host list,
 * filtered by the internal-host flag. GetCurrentSettings matches the configured host name against
 * that list and, failing that, falls back to the entry with the lowest OrderNumber. A separate
 * renviDex list is searched by name only.
 */
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;
using System.Collections.Generic;
using System.Linq;

namespace torbeRia.BusinessLogic.Infrastructure
{   
    public class HostSettingsProvider : IHostSettingsProvider
    {
        private readonly IHostSettings hostSettings;

        public HostSettingsProvider(IHostSettings hostSettings, IProxySettings proxySettings,
            HostInfoCollection hostInfoCollection, HostInfoCollection renviDexHostInfoCollection)
        {
            this.hostSettings = hostSettings;
            this.ProxySettings = proxySettings;
            // Internal hosts are dropped unless ShowInternalHosts is set. The renviDex list is
            // kept unfiltered.
            this.HostSettings = hostSettings.ShowInternalHosts ?
                hostInfoCollection.ToList() : hostInfoCollection.Where(i => i.IsInternal == false).ToList();
            this.RenviDexHostSettings = renviDexHostInfoCollection;
        }

        public HostInfo GetCurrentSettings()
        {
            // A configured name that is absent from the filtered list, including an internal host
            // the constructor hid, counts as invalid and takes the fallback. With an empty list
            // the result is null.
            if (!ValidHostValue(hostSettings.Host))
            {
                return this.HostSettings.OrderBy(k => k.OrderNumber).FirstOrDefault();
            }
            return this.GetHostInfoName(hostSettings.Host);
        }

        public HostInfo GetRenviDexSettingsByName(string name)
        {
            // Returns null when no renviDex host has that name.
            return this.RenviDexHostSettings.Where(k => k.Name == name).FirstOrDefault();
        }

        private HostInfo GetHostInfoName(string name)
        {
            // When names are duplicated, the first entry in list order wins.
            return this.HostSettings.Where(k => k.Name == name).FirstOrDefault();
        }

        private bool ValidHostValue(string serverName)
        {
            return this.HostSettings.Any(k => k.Name == serverName);
        }

        public IList<HostInfo> HostSettings { get; set; }
        public IProxySettings ProxySettings { get; set; }
        public HostInfoCollection RenviDexHostSettings { get; set; }
    }
}
