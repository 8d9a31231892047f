/*
 * Runs callaTix's Nancy service in-process on a free loopback port, after pointing each Delegates
 * hook at this host's own properties so a test can swap a token, a login answer, a created time or
 * an open path without touching Delegates. xUnit builds one instance for the whole collection, so
 * all test classes share it, its Storage folder and the static Delegates. Client and OtherUser
 * send the same headers as users u1 and u2. Fetch adds a downloaded version to u1's list, and Post
 * sends form requests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using callaTix;
using callaTix.Models;
using Nancy.Hosting.Self;
using Serilog.Core;
using Xunit;
using ZentaNorRestAPIClient;

namespace ZentaNor.Tests.CallaTix
{
    /// <summary>
    /// Each test class's Collection attribute uses this name to get the fixture; xUnit runs the
    /// tests of one collection one at a time, so swaps of the static Delegates never overlap.
    /// </summary>
    [CollectionDefinition("callaTix")]
    public class CallaTixCollection : ICollectionFixture<CallaTixHost>
    {
    }

    /// <summary>
    /// Does the tray program's part for callaTix, as the example host does: the Delegates, then the
    /// self-host with callaTix's Bootstrapper, in front of the stand-in service.
    /// </summary>
    public sealed class CallaTixHost : IDisposable
    {
        public const string ListHost = "vault.zentanor.com";
        private readonly NancyHost host;

        public CallaTixHost()
        {
            Storage = StandIn.NewFolder();
            // The value is thrown away; only the getter runs.
            _ = StandIn.DataFolder;
            AccessToken = () => StandIn.AccessToken;
            // The lambda reads AccessToken at each call, so a test that reassigns the property
            // changes the token the service gets at once; LoginAnswer works the same way.
            Delegates.GetStoredAccessToken = () => AccessToken();
            Delegates.GetCurrentHost = () => StandIn.Host;
            Delegates.GetFileStorageLocation = () => Storage;
            Delegates.MileVioVersionInfo = () => "1.2.3";
            Delegates.LoggingLevel = new LoggingLevelSwitch();
            Delegates.ShowLoginForm = tryObtainToken => LoginAnswer(tryObtainToken);
            Delegates.ShowErrorMessage = Messages.Add;
            Delegates.ShowSingleErrorMessage = Messages.Add;
            // A path with an entry in Created reports that time; any other path falls back to its
            // last write time, so a test can make a file's created time older than its write time.
            Delegates.GetCreatedTime = path => Created.TryGetValue(path, out var time) ? time : File.GetLastWriteTimeUtc(path);
            Delegates.IsOpen = path => OpenFiles.Contains(path);

            // Port 0 makes the OS pick a free port; the listener is stopped at once and only the
            // number is reused for the Nancy host.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = new NancyHost(new Bootstrapper(), new Uri($"http://localhost:{port}/"));
            host.Start();
            Client = NewClient(port, "u1");
            OtherUser = NewClient(port, "u2");
        }

        public string Storage { get; }
        public HttpClient Client { get; }
        public HttpClient OtherUser { get; }
        public Func<string> AccessToken { get; set; }
        public Func<bool, string> LoginAnswer { get; set; } = tryObtainToken => null;
        public ConcurrentBag<string> Messages { get; } = new ConcurrentBag<string>();
        public ConcurrentDictionary<string, DateTime> Created { get; } = new ConcurrentDictionary<string, DateTime>();
        public HashSet<string> OpenFiles { get; } = new HashSet<string>();

        /// <summary>
        /// Same host and user u1 that Client sends in its headers.
        /// </summary>
        public LocalDocumentList List => LocalDocumentList.GetLocalDocumentList(ListHost, "u1");

        /// <summary>
        /// A new API on each read, using StandIn's token and host rather than the Access-Token
        /// header Client sends.
        /// </summary>
        public API Api => new API(StandIn.AccessToken, StandIn.Host, "1.2.3", Schema.https);

        /// <summary>Downloads a version into the local list, as the web app's download does.</summary>
        public async Task<LocalDocument> Fetch(string envId, int version = 1)
        {
            var names = OptionNames.ToNames(OptionalAttributes.StandardAttributes | OptionalAttributes.StatusAttributes
                                            | OptionalAttributes.Versions | OptionalAttributes.Locations);
            // Only document number 1 is ever fetched: the info id is envId plus "|1" and the
            // download asks for number 1 of the given version.
            var info = await Api.document.GetDocumentInfo(envId + "|1", names);
            var document = DocumentFunctions.CreateNewLocalDocument(List, envId, version, info, false);
            await Api.document.Download(document.Location, envId, 1, version, null, true);
            // Storing the entry under its key is what lets later requests and List.GetDocument
            // find it.
            List.Documents[LocalDocumentList.CreateDocumentKey(envId, 1, version)] = document;
            return document;
        }

        /// <summary>
        /// Takes the form values two at a time, with names at even indexes; integer division drops
        /// an odd trailing value. Example: ("doc", "X", "num", "1") gives Range(0, 2), so doc=X and
        /// num=1.
        /// </summary>
        public Task<HttpResponseMessage> Post(string path, params string[] form) =>
            Client.PostAsync(path, new FormUrlEncodedContent(Enumerable.Range(0, form.Length / 2)
                .Select(i => new KeyValuePair<string, string>(form[2 * i], form[2 * i + 1]))));

        public void Dispose()
        {
            host.Stop();
        }

        private static HttpClient NewClient(int port, string user)
        {
            var client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}/") };
            client.DefaultRequestHeaders.Add("User", user);
            client.DefaultRequestHeaders.Add("Api-Host", "https://" + ListHost);
            client.DefaultRequestHeaders.Add("Access-Token", "web-app-token");
            return client;
        }
    }
}
