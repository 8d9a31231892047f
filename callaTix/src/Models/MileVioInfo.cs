/*
 * Carries one version string, serialized by Json.NET as mileVioVersion.
 */
using Newtonsoft.Json;

namespace callaTix.Models
{
    public class MileVioInfo
    {
        [JsonProperty]
        public string mileVioVersion { get; set; }
    }
}
