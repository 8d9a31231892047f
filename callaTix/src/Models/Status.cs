/*
 * A plain Json.NET data object whose properties are all serialized under their own names: a
 * renviDex flag and its extension list, an echo flag with retention count and location, a useMapi
 * flag, and the version string.
 */
using System.Collections.Generic;
namespace callaTix.Models
{
    using Newtonsoft.Json;

    public class Status
    {
        [JsonProperty]
        public bool renviDex { get; set; }

        [JsonProperty]
        public IEnumerable<string> renviDexExtensions { get; set; }

        [JsonProperty]
        public bool echo { get; set; }

        [JsonProperty]
        public int echoRetention { get; set; }

        [JsonProperty]
        public string echoLocation { get; set; }

        [JsonProperty]
        public bool useMapi { get; set; }

        [JsonProperty]
        public string mileVioVersion { get; set; }
    }
}
