// Stand-in for the ZentaNor web service (a server that can't be had here): HTTPS on localhost, with
// documents, versions, check-out, DLP rules, session values, users and OAuth kept in data.json (and
// version contents under content/) in the data folder given at the start.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using ZentaNorRestAPIClient.Models;

namespace ZentaNorService
{
    public static class Program
    {
        /// <summary>ZentaNorService PORT DATA_FOLDER: serves until Enter is pressed or the input ends.</summary>
        public static void Main(string[] args)
        {
            using (var service = new Service(int.Parse(args[0]), args[1]))
            {
                service.Start();
                Console.WriteLine($"Serving https://localhost:{args[0]}/ from {args[1]}");
                if (Console.ReadLine() == null)
                {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
        }
    }

    public class Service : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFolder;
        private readonly Data data;

        public Service(int port, string dataFolder)
        {
            this.dataFolder = dataFolder;
            var file = Path.Combine(dataFolder, "data.json");
            data = File.Exists(file) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(file)) : new Data();
            listener.Prefixes.Add($"https://localhost:{port}/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose() => listener.Close();

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var segments = request.RawUrl.Split('?')[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            var path = string.Join("/", segments.Take(2));
            Reply reply;
            try
            {
                lock (data)
                {
                    reply = Route(request, path, segments);
                    File.WriteAllText(Path.Combine(dataFolder, "data.json"), JsonConvert.SerializeObject(data, Formatting.Indented));
                }
            }
            catch (Exception ex)
            {
                reply = Json(400, new { message = ex.Message });
            }

            var response = context.Response;
            response.StatusCode = reply.Status;
            if (reply.Location != null)
            {
                response.RedirectLocation = reply.Location;
            }

            response.ContentType = reply.ContentType;
            response.ContentLength64 = reply.Body.Length;
            response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            response.Close();
        }

        private Reply Route(HttpListenerRequest request, string path, string[] segments)
        {
            var query = request.QueryString;
            switch (request.HttpMethod + " " + path)
            {
                case "GET neWeb2/OAuth.aspx":
                    return SignIn(query);
                case "POST v1/OAuth":
                    return IssueTokens(request, ReadForm(request));
            }

            var user = UserOf(request);
            if (user == null)
            {
                return Json(401, new { message = "Invalid access token" });
            }

            var last = segments.Last();
            switch (request.HttpMethod + " " + path)
            {
                case "POST v2/OAuth":
                    var token = ReadForm(request)["token"];
                    data.Tokens.RemoveAll(t => t.Value == token);
                    return Json(200, new { });
                case "GET v1/User":
                    var id = segments.Length > 3 ? segments[2] : user.Id;
                    var found = data.Users.FirstOrDefault(u => u.Id == id);
                    return found == null ? Json(404, new { message = "Unknown user" }) : Json(200, found);
                case "GET v2/DLP":
                    var forbidden = data.DlpRules.Any(r => r.Rule == segments[2] && (r.Target == query["document"] || r.Target == query["repository"]));
                    return Json(200, new DLPResponse { RulePermitted = !forbidden });
                case "GET v2/Cabinet":
                    var session = data.Sessions.FirstOrDefault(s => s.EId == last);
                    return session == null ? Json(404, new { message = "Unknown eId" }) : Json(200, new NdSessionValueInfo { sessionValue = session.Value, eIdExp = session.Expires });
            }

            var document = FindDocument(segments.Length > 2 ? segments[2] : null);
            if (path != "v2/Document" || document == null)
            {
                return Json(404, new { message = "Not found" });
            }

            switch (request.HttpMethod + " " + last)
            {
                case "GET info":
                    return Json(200, document.ToModel((query["optional"] ?? string.Empty).Split(',')));
                case "PUT info":
                    var stat = JsonConvert.DeserializeObject<NdDocumentInformation>(ReadBody(request)).DocInfo;
                    document.Created = stat.CreatedDate;
                    document.CreatedBy = stat.CreatedBy;
                    document.Modified = stat.ModifiedDate;
                    return Json(200, new { });
                case "GET content":
                    var version = document.Version(int.Parse(query["ver"]));
                    var file = ContentFile(document, version?.Number ?? 0, query["attachment"]);
                    return version == null || !File.Exists(file)
                        ? Json(404, new { message = "No such version" })
                        : new Reply { Status = 200, ContentType = "application/octet-stream", Body = File.ReadAllBytes(file) };
                case "PUT content":
                    return PutContent(request, document);
                case "POST checkin":
                    document.CheckedOut = false;
                    return Json(200, new { });
            }

            return Json(404, new { message = "Not found" });
        }

        /// <summary>A new version gets the next number; otherwise the given version (or the official one) is replaced.</summary>
        private Reply PutContent(HttpListenerRequest request, Document document)
        {
            var query = request.QueryString;
            var modified = query["modified"] != null ? DateTime.Parse(query["modified"]).ToUniversalTime() : DateTime.UtcNow;
            var version = bool.Parse(query["newVer"]) ? null : document.Version(int.Parse(query["ver"]));
            if (version == null)
            {
                version = new Version { Number = document.Versions.Select(v => v.Number).DefaultIfEmpty(0).Max() + 1, Ext = document.Ext };
                version.Label = version.Number.ToString();
                document.Versions.Add(version);
                if (query["official"] == "Y" || document.Official == 0)
                {
                    document.Official = version.Number;
                }
            }

            version.Modified = modified;
            document.Modified = modified;
            using (var file = File.Create(ContentFile(document, version.Number, null)))
            {
                request.InputStream.CopyTo(file);
            }

            return bool.Parse(query["newVer"])
                ? Json(200, new { newVer = version.Number })
                : Json(200, new { versions = document.Versions.Select(v => v.Number) });
        }

        private Reply SignIn(NameValueCollection query)
        {
            if (!data.Clients.Any(c => c.Id == query["client_id"]) || query["redirect_uri"] == null)
            {
                return Json(400, new { error = "invalid_request" });
            }

            var code = new Grant
            {
                Value = NewSecret(), Kind = "code", User = data.SignInUser, Client = query["client_id"],
                RedirectUri = query["redirect_uri"], Challenge = query["code_challenge"], Expires = DateTime.UtcNow.AddMinutes(5)
            };
            data.Tokens.Add(code);
            var separator = code.RedirectUri.Contains("?") ? "&" : "?";
            return new Reply
            {
                Status = 302, ContentType = "text/plain", Body = new byte[0],
                Location = $"{code.RedirectUri}{separator}code={code.Value}&state={HttpUtility.UrlEncode(query["state"])}"
            };
        }

        /// <summary>The token endpoint: a code (with its PKCE verifier if it had a challenge) or a refresh token, for the client named by Basic credentials or the form.</summary>
        private Reply IssueTokens(HttpListenerRequest request, NameValueCollection form)
        {
            string clientId = form["client_id"], secret = form["client_secret"];
            var basic = request.Headers["Authorization"];
            if (basic != null && basic.StartsWith("Basic "))
            {
                var pair = Encoding.ASCII.GetString(Convert.FromBase64String(basic.Substring(6))).Split(new[] { ':' }, 2);
                clientId = pair[0];
                secret = pair.Length > 1 ? pair[1] : null;
            }

            if (!data.Clients.Any(c => c.Id == clientId && c.Secret == secret))
            {
                return Json(401, new { error = "invalid_client" });
            }

            Grant grant;
            if (form["grant_type"] == "authorization_code")
            {
                grant = Valid("code", form["code"]);
                if (grant == null || grant.RedirectUri != form["redirect_uri"]
                    || (grant.Challenge != null && grant.Challenge != Challenge(form["code_verifier"] ?? string.Empty)))
                {
                    return Json(400, new { error = "invalid_grant" });
                }
            }
            else
            {
                grant = Valid("refresh", form["refresh_token"]);
            }

            if (grant == null || grant.Client != clientId)
            {
                return Json(400, new { error = "invalid_grant" });
            }

            data.Tokens.Remove(grant);
            var access = new Grant { Value = NewSecret(), Kind = "access", User = grant.User, Client = clientId, Expires = DateTime.UtcNow.AddHours(1) };
            var refresh = new Grant { Value = NewSecret(), Kind = "refresh", User = grant.User, Client = clientId, Expires = DateTime.UtcNow.AddDays(30) };
            data.Tokens.Add(access);
            data.Tokens.Add(refresh);
            return Json(200, new { access_token = access.Value, refresh_token = refresh.Value, expires_in = 3600, token_type = "bearer" });
        }

        private User UserOf(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? string.Empty;
            var grant = header.StartsWith("Bearer ") ? Valid("access", header.Substring(7)) : null;
            return grant == null ? null : data.Users.FirstOrDefault(u => u.Id == grant.User);
        }

        private Grant Valid(string kind, string value) =>
            data.Tokens.FirstOrDefault(t => t.Kind == kind && t.Value == value && t.Expires > DateTime.UtcNow);

        private Document FindDocument(string id)
        {
            var parts = (id ?? string.Empty).Split('|');
            return data.Documents.FirstOrDefault(d => d.EnvId == parts[0] && (parts.Length == 1 || d.DocNum.ToString() == parts[1]));
        }

        private string ContentFile(Document document, int version, string attachment)
        {
            var folder = Directory.CreateDirectory(Path.Combine(dataFolder, "content")).FullName;
            var name = string.Join("_", document.EnvId, document.DocNum, version, attachment);
            return Path.Combine(folder, string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ':' ? '_' : c)));
        }

        private static string Challenge(string verifier)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        private static string NewSecret() => Guid.NewGuid().ToString("N");

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream))
            {
                return reader.ReadToEnd();
            }
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request) => HttpUtility.ParseQueryString(ReadBody(request));

        private static Reply Json(int status, object body) =>
            new Reply { Status = status, ContentType = "application/json", Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)) };

        private class Reply
        {
            public int Status;
            public string ContentType;
            public byte[] Body;
            public string Location;
        }
    }
}
