// Small working replacement for the maker's REST client (not served by any registry): the command
// groups that callaTix calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ZentaNorRestAPIClient.Models;

namespace ZentaNorRestAPIClient.Commands
{
    public class DocumentCommands
    {
        private readonly API api;

        internal DocumentCommands(API api)
        {
            this.api = api;
        }

        /// <param name="id">"envId|docNum"</param>
        /// <param name="optAttrNames">The optional attribute groups to include.</param>
        public Task<DocumentModel> GetDocumentInfo(string id, ICollection<string> optAttrNames) =>
            api.Send<DocumentModel>("GET", $"Document/{Escape(id)}/info?optional={Escape(string.Join(",", optAttrNames ?? new string[0]))}");

        /// <summary>Replaces version <paramref name="ver"/>, or adds a version when newVer is set.</summary>
        public async Task<Dictionary<string, object>> PutDocument(Stream content, string id, int ver, bool newVer, NameValueCollection options, bool echo)
        {
            var query = $"ver={ver}&newVer={newVer}&echo={echo}";
            if (options != null)
            {
                query += string.Concat(options.AllKeys.Select(key => $"&{Escape(key)}={Escape(options[key])}"));
            }

            var body = new MemoryStream();
            await content.CopyToAsync(body);
            var answer = await api.Send("PUT", $"Document/{Escape(id)}/content?{query}", body.ToArray(), "application/octet-stream");
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(System.Text.Encoding.UTF8.GetString(answer));
        }

        public Task PutCreModInfo(string id, NdDocumentInformation information) =>
            api.Send<object>("PUT", $"Document/{Escape(id)}/info", information);

        /// <summary>Writes the content of a version (or of an attachment of it) to <paramref name="path"/>.</summary>
        public async Task Download(string path, string doc, int num, int ver, string attachmentId, bool overwrite)
        {
            if (!overwrite && File.Exists(path))
            {
                throw new IOException(path + " exists");
            }

            var query = $"ver={ver}" + (attachmentId == null ? string.Empty : "&attachment=" + Escape(attachmentId));
            File.WriteAllBytes(path, await api.Send("GET", $"Document/{Escape(doc + "|" + num)}/content?{query}"));
        }

        public Task CheckInDocument(string envId) => api.Send<object>("POST", $"Document/{Escape(envId)}/checkin");

        internal static string Escape(string value) => Uri.EscapeDataString(value ?? string.Empty);
    }

    public class DlpCommands
    {
        private readonly API api;

        internal DlpCommands(API api)
        {
            this.api = api;
        }

        public Task<DLPResponse> CheckDLPRule(string docEnvId, string repoGuid, string ruleGuid) =>
            api.Send<DLPResponse>("GET", $"DLP/{DocumentCommands.Escape(ruleGuid)}?document={DocumentCommands.Escape(docEnvId)}&repository={DocumentCommands.Escape(repoGuid)}");
    }

    public class CabinetCommands
    {
        private readonly API api;

        internal CabinetCommands(API api)
        {
            this.api = api;
        }

        public Task<NdSessionValueInfo> GetMileVioSessionValue(string eId) =>
            api.Send<NdSessionValueInfo>("GET", $"Cabinet/session/{DocumentCommands.Escape(eId)}");
    }
}
