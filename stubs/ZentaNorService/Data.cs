// Stand-in for the ZentaNor web service (a server that can't be had here): what data.json holds.
using System;
using System.Collections.Generic;
using System.Linq;
using ZentaNorRestAPIClient.Models;

namespace ZentaNorService
{
    public class Data
    {
        /// <summary>The user that the sign-in page signs in.</summary>
        public string SignInUser { get; set; }
        public List<Client> Clients { get; set; } = new List<Client>();
        public List<User> Users { get; set; } = new List<User>();
        /// <summary>Codes, access and refresh tokens.</summary>
        public List<Grant> Tokens { get; set; } = new List<Grant>();
        public List<Document> Documents { get; set; } = new List<Document>();
        /// <summary>Each forbids its rule for a document (by DocId) or a repository (by id).</summary>
        public List<DlpRule> DlpRules { get; set; } = new List<DlpRule>();
        public List<Session> Sessions { get; set; } = new List<Session>();
    }

    public class Client
    {
        public string Id { get; set; }
        public string Secret { get; set; }
    }

    public class User
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Organization { get; set; }
    }

    public class Grant
    {
        public string Value { get; set; }
        /// <summary>code, access or refresh</summary>
        public string Kind { get; set; }
        public string User { get; set; }
        public string Client { get; set; }
        public DateTime Expires { get; set; }
        public string RedirectUri { get; set; }
        public string Challenge { get; set; }
    }

    public class DlpRule
    {
        public string Rule { get; set; }
        public string Target { get; set; }
    }

    public class Session
    {
        public string EId { get; set; }
        public string Value { get; set; }
        public DateTime Expires { get; set; }
    }

    public class Version
    {
        public int Number { get; set; }
        public string Label { get; set; }
        public string Ext { get; set; }
        public DateTime Modified { get; set; }
    }

    public class Document
    {
        public string EnvId { get; set; }
        public int DocNum { get; set; }
        public string DocId { get; set; }
        public string Name { get; set; }
        public string Ext { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public int Official { get; set; }
        public bool Echo { get; set; }
        public bool ContentServerSupported { get; set; }
        public bool CheckedOut { get; set; }
        public string Repository { get; set; }
        public string Cabinet { get; set; }
        public List<Version> Versions { get; set; } = new List<Version>();
        public List<DocumentModel.DocumentAttachment> Attachments { get; set; } = new List<DocumentModel.DocumentAttachment>();

        /// <summary>Version 0 or below names the official version.</summary>
        public Version Version(int number) => Versions.FirstOrDefault(v => v.Number == (number > 0 ? number : Official));

        /// <summary>The document as the REST client reads it, with the optional groups asked for.</summary>
        public DocumentModel ToModel(ICollection<string> optional) => new DocumentModel
        {
            EnvId = EnvId,
            DocNum = DocNum,
            DocId = DocId,
            Attributes = optional.Contains("StandardAttributes")
                ? new DocumentModel.StandardAttributes { Name = Name, Ext = Ext, CreatedByGuid = CreatedBy, Created = Created, Modified = Modified }
                : null,
            Status = optional.Contains("StatusAttributes")
                ? new DocumentModel.DocumentStatus { Echo = Echo, ContentServerSupported = ContentServerSupported }
                : null,
            Versions = optional.Contains("Versions")
                ? new DocumentModel.DocumentVersions
                {
                    Official = Official,
                    Versions = Versions.Select(v => new DocumentModel.DocumentVersion { Number = v.Number, Label = v.Label, Ext = v.Ext, Modified = v.Modified, Attachments = new List<DocumentModel.VersionAttachment>() }).ToList()
                }
                : null,
            Locations = optional.Contains("Locations")
                ? new DocumentModel.DocumentLocations
                {
                    Repositories = new[] { new DocumentModel.Location { Guid = Repository } },
                    Cabinets = new[] { new DocumentModel.Location { Guid = Cabinet } }
                }
                : null,
            DocumentAttachments = optional.Contains("DocAttachments") ? new DocumentModel.DocumentAttachmentList { Attachments = Attachments } : null
        };
    }
}
