/*
 * Drives the local document service over HTTP the way the web app does: size and delete by URL
 * path, open and upload as form posts, plus the header checks and the CORS preflight. Many tests
 * first call host.Fetch so the document is already in u1's list, then judge the outcome from the
 * JSON answer, the files on disk, host.List and StandIn's stored content. No two tests share an
 * envId, so no two share a list entry. Each test that changes a shared hook or
 * HelperFunctions.echo restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using callaTix;
using callaTix.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZentaNor.Tests.CallaTix
{
    /// <summary>The four requests of the local document service, sent over HTTP as the web app sends them.</summary>
    [Collection("callaTix")]
    public class DocumentServiceTests
    {
        private readonly CallaTixHost host;

        public DocumentServiceTests(CallaTixHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Parses the whole body as one JSON object; JObject.Parse throws on a body that isn't one.
        /// </summary>
        private static async Task<JObject> Json(HttpResponseMessage response) => JObject.Parse(await response.Content.ReadAsStringAsync());

        /// <summary>
        /// Ids such as ZN:!.3001 are percent-encoded so each travels as a single path segment.
        /// </summary>
        private static string Escaped(string envId) => Uri.EscapeDataString(envId);

        [Fact]
        public async Task Size_AnswersTheLengthOfTheLocalCopy_AndBadRequestForAnUnknownDocument()
        {
            var document = await host.Fetch("ZN:!.3001");

            // The path reads document/{envId}/{number}/{version}/size; version 7 was never
            // fetched.
            var known = await host.Client.GetAsync($"document/{Escaped("ZN:!.3001")}/1/1/size");
            var unknown = await host.Client.GetAsync($"document/{Escaped("ZN:!.3001")}/1/7/size");
            // OtherUser asks as u2, which gets BadRequest for the entry u1 fetched.
            var otherUser = await host.OtherUser.GetAsync($"document/{Escaped("ZN:!.3001")}/1/1/size");

            Assert.Equal(new FileInfo(document.Location).Length, (long)(await Json(known))["Length"]);
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Equal("Document not in local document list", (string)(await Json(unknown))["message"]);
            Assert.Equal(HttpStatusCode.BadRequest, otherUser.StatusCode);
        }

        [Fact]
        public async Task Delete_RemovesTheFileAndTheEntry_OrKeepsAnEchoedCopyWhenEchoIsOn()
        {
            var plain = await host.Fetch("ZN:!.3002");
            var echoed = await host.Fetch("ZN:!.3003");

            var deleted = await host.Client.DeleteAsync($"document/{Escaped("ZN:!.3002")}/1/1");
            // HelperFunctions.echo is static and shared with every test, so it is on only around
            // the second delete and goes back off in finally, even if the assertion throws.
            HelperFunctions.echo = true;
            try
            {
                var kept = await host.Client.DeleteAsync($"document/{Escaped("ZN:!.3003")}/1/1");
                // With echo on the answer still says Deleted, yet the file and the entry stay,
                // flagged Echoed and written to mileviolocaldocumentlist.json in Storage.
                Assert.True((bool)(await Json(kept))["Deleted"]);
            }
            finally
            {
                HelperFunctions.echo = false;
            }

            Assert.True((bool)(await Json(deleted))["Deleted"]);
            Assert.False(File.Exists(plain.Location));
            Assert.Null(host.List.GetDocument("ZN:!.3002", 1, 1));
            Assert.True(File.Exists(echoed.Location));
            Assert.True(host.List.GetDocument("ZN:!.3003", 1, 1).Echoed);
            Assert.Contains("\"Echoed\":true", File.ReadAllText(Path.Combine(host.Storage, "mileviolocaldocumentlist.json")));
        }

        [Fact]
        public async Task Delete_OfALockedFile_DropsItFromTheListOnlyOnceItWasUploaded()
        {
            // One case with NewDocumentUploaded set and one without, each on its own document.
            foreach (var (envId, uploaded) in new[] { ("ZN:!.3004", true), ("ZN:!.3005", false) })
            {
                var document = await host.Fetch(envId);
                File.Delete(document.Location);
                // A folder in the file's place can't be deleted as a file: the same error as a locked file.
                Directory.CreateDirectory(document.Location);
                // Fetch returns the object the list holds, so the flag is set on the listed entry
                // itself.
                document.NewDocumentUploaded = uploaded;

                var response = await host.Client.DeleteAsync($"document/{Escaped(envId)}/1/1");

                // When the file can't be deleted, an uploaded copy answers 200 and leaves the
                // list, while one not uploaded answers 500 and stays listed.
                Assert.Equal(uploaded ? HttpStatusCode.OK : HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Equal(uploaded, host.List.GetDocument(envId, 1, 1) == null);
            }
        }

        [Fact]
        public async Task Open_SetsReadOnlyOrReadWrite_AndSavesTheOpenTime()
        {
            var document = await host.Fetch("ZN:!.3006");

            // openMode 1 asks for read-only and 2 for read-write; the attributes are read between
            // the two requests, so both states are checked on one file.
            var readOnly = await host.Post("document/open", "doc", "ZN:!.3006", "num", "1", "ver", "1", "openMode", "1");
            var readOnlyAttributes = File.GetAttributes(document.Location);
            var readWrite = await host.Post("document/open", "doc", "ZN:!.3006", "num", "1", "ver", "1", "openMode", "2");

            Assert.True((bool)(await Json(readOnly))["success"]);
            Assert.True((bool)(await Json(readWrite))["success"]);
            Assert.True(readOnlyAttributes.HasFlag(FileAttributes.ReadOnly));
            Assert.False(File.GetAttributes(document.Location).HasFlag(FileAttributes.ReadOnly));
            // The entry follows the last open: ReadOnly is false and an Opened time is set, which
            // also reaches the saved list file.
            Assert.False(document.ReadOnly);
            Assert.NotNull(document.Opened);
            Assert.Contains("\"Opened\"", File.ReadAllText(Path.Combine(host.Storage, "mileviolocaldocumentlist.json")));
        }

        [Fact]
        public async Task Open_RefusesProhibitedFiles_AndAnswersBadRequestWhenNotDownloaded()
        {
            var prohibited = await host.Fetch("ZN:!.3007");
            // Only the entry's Location gets the .exe extension; the file on disk keeps its name,
            // and the answer is still a refusal.
            prohibited.Location = Path.ChangeExtension(prohibited.Location, ".exe");
            var notDownloaded = await host.Fetch("ZN:!.3008");
            // A listed entry with a null Location answers "Document not downloaded".
            notDownloaded.Location = null;

            var refused = await host.Post("document/open", "doc", "ZN:!.3007", "num", "1", "ver", "1", "openMode", "1");
            var missing = await host.Post("document/open", "doc", "ZN:!.3008", "num", "1", "ver", "1", "openMode", "1");
            // Version 9 of the same id has no entry; the message differs from the size route's
            // "Document not in local document list".
            var unknown = await host.Post("document/open", "doc", "ZN:!.3008", "num", "1", "ver", "9", "openMode", "1");

            Assert.False((bool)(await Json(refused))["success"]);
            Assert.Equal("Document not downloaded", (string)(await Json(missing))["message"]);
            Assert.Equal("Document not in list", (string)(await Json(unknown))["message"]);
        }

        [Fact]
        public async Task Upload_WithoutChanges_SucceedsWithoutUploading()
        {
            await host.Fetch("ZN:!.3009");

            // With no Created entry the created time equals the write time, so the answer keeps
            // version 1 and the server still holds its own text.
            var response = await host.Post("document/upload", "doc", "ZN:!.3009", "num", "1", "ver", "1");

            Assert.Equal(1, (int)(await Json(response))["newVer"]);
            Assert.Equal("server v1 of ZN:!.3009", Encoding.UTF8.GetString(StandIn.Content("ZN:!.3009", 1)));
        }

        [Fact]
        public async Task Upload_OfAChangedCopy_ReplacesTheSameVersion()
        {
            var document = await Changed("ZN:!.3010", "edited");

            // Without newver, the edit overwrites version 1 on the server, and the entry keeps its
            // key and its file path.
            var response = await host.Post("document/upload", "doc", "ZN:!.3010", "num", "1", "ver", "1");

            Assert.True((bool)(await Json(response))["success"]);
            Assert.Equal(1, (int)(await Json(response))["newVer"]);
            Assert.Equal("edited", Encoding.UTF8.GetString(StandIn.Content("ZN:!.3010", 1)));
            Assert.Equal(document.Location, host.List.GetDocument("ZN:!.3010", 1, 1).Location);
        }

        [Fact]
        public async Task Upload_AsNewVersion_MovesTheListKeyAndTheFileToIt()
        {
            var document = await Changed("ZN:!.3011", "second");
            var oldLocation = document.Location;

            // newver=true makes version 2: the same entry object moves from key 1/1 to 1/2, the
            // old file goes, and the copy is renamed for v2 with the edited text.
            var response = await host.Post("document/upload", "doc", "ZN:!.3011", "num", "1", "ver", "1", "newver", "true");

            Assert.Equal(2, (int)(await Json(response))["newVer"]);
            Assert.Equal("second", Encoding.UTF8.GetString(StandIn.Content("ZN:!.3011", 2)));
            Assert.Null(host.List.GetDocument("ZN:!.3011", 1, 1));
            Assert.Same(document, host.List.GetDocument("ZN:!.3011", 1, 2));
            Assert.False(File.Exists(oldLocation));
            Assert.EndsWith("Doc 3011 4823-3011 v2.txt", document.Location);
            Assert.Equal("second", File.ReadAllText(document.Location));
        }

        [Fact]
        public async Task Upload_FromALocation_MakesThatFileTheLocalCopy()
        {
            var location = Path.Combine(StandIn.NewFolder(), "mine.txt");
            File.WriteAllText(location, "from disk");

            // This envId was never fetched; giving a location makes that file the listed copy,
            // marked uploaded and carrying the document's info, whose name is "Doc 3012".
            var response = await host.Post("document/upload", "doc", "ZN:!.3012", "num", "1", "ver", "1", "location", location);

            Assert.True((bool)(await Json(response))["success"]);
            Assert.Equal("from disk", Encoding.UTF8.GetString(StandIn.Content("ZN:!.3012", 1)));
            var document = host.List.GetDocument("ZN:!.3012", 1, 1);
            Assert.Equal(location, document.Location);
            Assert.True(document.NewDocumentUploaded);
            Assert.Equal("Doc 3012", document.Info.Attributes.Name);
        }

        [Fact]
        public async Task Upload_RefusesAProhibitedFileFromALocation()
        {
            var location = Path.Combine(StandIn.NewFolder(), "tool.exe");
            File.WriteAllText(location, "binary");

            // A .exe location is refused and no entry is created.
            var response = await host.Post("document/upload", "doc", "ZN:!.3013", "num", "1", "ver", "1", "location", location);

            Assert.False((bool)(await Json(response))["success"]);
            Assert.Null(host.List.GetDocument("ZN:!.3013", 1, 1));
        }

        [Fact]
        public async Task Upload_AfterTheServerVersionChanged_AddsANewVersionAndDownloadsTheCopyAgain()
        {
            var document = await Changed("ZN:!.3014", "mine");
            using (var other = new MemoryStream(Encoding.UTF8.GetBytes("theirs")))
            {
                // Writes "theirs" straight to version 1 through the API, so the server copy
                // changes after the local copy was fetched.
                await host.Api.document.PutDocument(other, "ZN:!.3014|1", 1, false, null, false);
            }

            var response = await host.Post("document/upload", "doc", "ZN:!.3014", "num", "1", "ver", "1");

            var answer = await Json(response);
            // The request asked for no new version, yet the answer reports version 2 with newver
            // set; version 2 holds the edit, and the local file now holds the server's text.
            Assert.Equal(2, (int)answer["newVer"]);
            Assert.True((bool)answer["newver"]);
            Assert.Equal("mine", Encoding.UTF8.GetString(StandIn.Content("ZN:!.3014", 2)));
            Assert.Equal("theirs", File.ReadAllText(document.Location));
        }

        [Fact]
        public async Task Upload_WithAStaleToken_AsksTheLoginHookOnceAndRetries()
        {
            var asked = 0;
            // Both hooks read these properties, so the service first gets "stale" and the login
            // hook then returns the good token; finally puts both back for the next test.
            host.AccessToken = () => "stale";
            host.LoginAnswer = tryObtainToken => { asked++; return StandIn.AccessToken; };
            var location = Path.Combine(StandIn.NewFolder(), "late.txt");
            File.WriteAllText(location, "late");
            try
            {
                var response = await host.Post("document/upload", "doc", "ZN:!.3015", "num", "1", "ver", "1", "location", location);
                Assert.True((bool)(await Json(response))["success"]);
            }
            finally
            {
                host.AccessToken = () => StandIn.AccessToken;
                host.LoginAnswer = tryObtainToken => null;
            }

            // Exactly one prompt: the stale token fails once and the token from the login hook
            // carries the retry.
            Assert.Equal(1, asked);
        }

        [Fact]
        public async Task Upload_WithARefusedTokenAndNoNewOne_AnswersUnauthorizedWithTheServiceBody()
        {
            var location = Path.Combine(StandIn.NewFolder(), "refused.txt");
            File.WriteAllText(location, "refused");
            // LoginAnswer keeps its default that returns null, so no new token comes and the
            // service's 401 is passed on.
            host.AccessToken = () => "stale";
            HttpResponseMessage response;
            try
            {
                response = await host.Post("document/upload", "doc", "ZN:!.3016", "num", "1", "ver", "1", "location", location);
            }
            finally
            {
                host.AccessToken = () => StandIn.AccessToken;
            }

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // The service's own error body is nested under "response" in the answer.
            Assert.Equal("Invalid access token", (string)(await Json(response))["response"]["message"]);
        }

        [Fact]
        public async Task Upload_WhileTheServiceCantBeReached_AnswersInternalServerError()
        {
            var location = Path.Combine(StandIn.NewFolder(), "unreached.txt");
            File.WriteAllText(location, "unreached");
            // The previous hook is saved and restored, since Delegates is static and shared with
            // every test.
            var restHost = Delegates.GetCurrentHost;
            // Port 1 on this machine, where nothing is expected to listen, so the upload can't
            // reach the service.
            Delegates.GetCurrentHost = () => "localhost:1";
            HttpResponseMessage response;
            try
            {
                response = await host.Post("document/upload", "doc", "ZN:!.3017", "num", "1", "ver", "1", "location", location);
            }
            finally
            {
                Delegates.GetCurrentHost = restHost;
            }

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Fact]
        public async Task Upload_OfAnUnknownDocument_AnswersTheServiceStatusWithItsBody()
        {
            var location = Path.Combine(StandIn.NewFolder(), "orphan.txt");
            File.WriteAllText(location, "orphan");

            // ZN:!.9999 is unknown to the service; its 404 status and its body come back as they
            // are.
            var response = await host.Post("document/upload", "doc", "ZN:!.9999", "num", "1", "ver", "1", "location", location);

            var answer = await Json(response);
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal("Not found", (string)answer["response"]["message"]);
        }

        [Fact]
        public async Task Headers_EachMissingOrBlankOneAnswersBadRequestWithItsReason()
        {
            var cases = new[]
            {
                (user: " ", apiHost: "https://vault.zentanor.com", token: "t", reason: "Invalid User header"),
                (user: "u1", apiHost: " ", token: "t", reason: "Invalid Api-Host header"),
                (user: "u1", apiHost: "https://vault.zentanor.com", token: " ", reason: "Invalid Access-Token header"),
                (user: "u1", apiHost: "https://vault.zentanor.com", token: null, reason: "Missing required headers"),
                (user: "u1", apiHost: "https://evil.example", token: "t", reason: "1.2.3")
            };
            foreach (var c in cases)
            {
                // A fresh HttpClient rather than host.Client, so only this case's headers are
                // sent; document x need not exist because the answer carries the header's reason.
                var request = new HttpRequestMessage(HttpMethod.Get, host.Client.BaseAddress + "document/x/1/1/size");
                request.Headers.Add("User", c.user);
                request.Headers.Add("Api-Host", c.apiHost);
                if (c.token != null)
                {
                    request.Headers.Add("Access-Token", c.token);
                }

                var response = await new HttpClient().SendAsync(request);

                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                // The reason travels in the status line's reason phrase, not in a JSON body.
                Assert.Equal(c.reason, response.ReasonPhrase);
            }
        }

        [Fact]
        public async Task Cors_AnswersThePreflightAndLetsTheOriginReadTheAnswer()
        {
            var preflight = new HttpRequestMessage(HttpMethod.Options, host.Client.BaseAddress + "document/open");
            // Sent as a browser sends a preflight for a cross-origin POST; the answer must echo
            // this origin and allow Access-Token and POST.
            preflight.Headers.Add("Origin", "https://app.zentanor.com");

            var response = await new HttpClient().SendAsync(preflight);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("https://app.zentanor.com", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Contains("Access-Token", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
            Assert.Contains("POST", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
        }

        /// <summary>A fetched copy edited after the server's last change.</summary>
        private async Task<LocalDocument> Changed(string envId, string content)
        {
            var document = await host.Fetch(envId);
            // The download time becomes the created time and the write time moves a minute ahead,
            // e.g. created at T and last written at now plus one minute, so the service sees an
            // edit.
            host.Created[document.Location] = File.GetLastWriteTimeUtc(document.Location);
            File.WriteAllText(document.Location, content);
            File.SetLastWriteTimeUtc(document.Location, DateTime.UtcNow.AddMinutes(1));
            return document;
        }
    }
}
