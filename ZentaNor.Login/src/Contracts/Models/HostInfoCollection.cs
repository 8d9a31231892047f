using System.Collections.Generic;

namespace ZentaNor.Login.Contracts.Models
{
    /// <summary>The hosts of the settings, stored as XML (ArrayOfHostInfo).</summary>
    public class HostInfoCollection : List<HostInfo>
    {
    }
}
