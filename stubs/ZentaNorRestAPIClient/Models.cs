// Small working replacement for the maker's REST client (not served by any registry): the models
// that callaTix reads and sends, as JSON.
using System;
using System.Collections.Generic;

namespace ZentaNorRestAPIClient.Models
{
    public class DocumentModel
    {
        public string EnvId { get; set; }
        public int DocNum { get; set; }
        public string DocId { get; set; }
        public StandardAttributes Attributes { get; set; }
        public DocumentStatus Status { get; set; }
        public DocumentVersions Versions { get; set; }
        public DocumentLocations Locations { get; set; }
        public DocumentAttachmentList DocumentAttachments { get; set; }

        public class StandardAttributes
        {
            public string Name { get; set; }
            public string Ext { get; set; }
            public string CreatedByGuid { get; set; }
            public DateTime Modified { get; set; }
            public DateTime Created { get; set; }
        }

        public class DocumentStatus
        {
            public bool Echo { get; set; }
            public bool ContentServerSupported { get; set; }
        }

        public class DocumentVersions
        {
            public int Official { get; set; }
            public IEnumerable<DocumentVersion> Versions { get; set; }
        }

        public class DocumentVersion
        {
            public int Number { get; set; }
            public DateTime Modified { get; set; }
            public string Label { get; set; }
            public string Ext { get; set; }
            public IEnumerable<VersionAttachment> Attachments { get; set; }
        }

        public class DocumentLocations
        {
            public IEnumerable<Location> Cabinets { get; set; }
            public IEnumerable<Location> Repositories { get; set; }
        }

        public class Location
        {
            public string Guid { get; set; }
        }

        public class DocumentAttachmentList
        {
            public IEnumerable<DocumentAttachment> Attachments { get; set; }
        }

        public class DocumentAttachment
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Ext { get; set; }
        }

        public class VersionAttachment : DocumentAttachment
        {
        }
    }

    public class NdDocumentInformation
    {
        public NdDocumentStat DocInfo { get; set; }
    }

    public class NdDocumentStat
    {
        public DateTime ModifiedDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string CreatedBy { get; set; }
    }

    public class DLPResponse
    {
        public bool RulePermitted { get; set; }
    }

    public class NdSessionValueInfo
    {
        public string sessionValue { get; set; }
        public DateTime eIdExp { get; set; }
    }
}
