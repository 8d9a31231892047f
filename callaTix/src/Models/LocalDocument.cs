/*
 * A locally held copy of a document, serialized with Json.NET inside a LocalDocumentList. Its
 * identity comes from the wrapped DocumentModel in Info, which EnvId, DocNum and CabinetId read
 * through with fallbacks when Info is null. The other fields record local state such as the stored
 * path, the version and the open time.
 */
using ZentaNorRestAPIClient;
using ZentaNorRestAPIClient.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
namespace callaTix.Models
{
    public class LocalDocument
    {
        /// <summary>
        /// With no Info the getter returns null and the setter does nothing.
        /// </summary>
        public string EnvId { get { return Info?.EnvId; } set { if (Info != null) { Info.EnvId = value; } } }

        /// <summary>
        /// Returns -1 when Info is null.
        /// </summary>
        public int DocNum { get { return Info != null ? Info.DocNum : -1; } set { if (Info != null) { Info.DocNum = value; } } }

        public string CabinetId
        {
            get
            {
                // The first cabinet's Guid, or null if any link in the chain is missing or there
                // are no cabinets.
                return Info?.Locations?.Cabinets?.FirstOrDefault()?.Guid;
            }
        }

        /// <summary>
        /// Non-nullable bool and int values are never null, so these are always serialized; only
        /// Location and Opened are left out when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool DLPProhibited { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool Echoed { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsAttachment { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// GetFileLocation treats 0 as meaning the official version for documents, and as no
        /// version at all for attachments.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Version { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Location { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Opened { get; set; }

        /// <summary>
        /// Always serialized, even when null.
        /// </summary>
        [JsonProperty]
        public DocumentModel Info { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool NewDocumentUploaded { get; set; }
    }
}
