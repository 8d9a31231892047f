/*
 * Calls callaTix helpers directly, outside the request pipeline: AES round trips, Sentry event
 * sending, the per-eId session value cache and the mapping between OptionalAttributes flags and
 * names. The Sentry and session tests use the shared collection host for its storage folder and
 * its signed-in API client.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using callaTix;
using callaTix.Helpers;
using callaTix.Infrastructure;
using Sentry;
using Xunit;
using ZentaNorRestAPIClient;
using ZentaNorRestAPIClient.Models;

namespace ZentaNor.Tests.CallaTix
{
    /// <summary>callaTix's helpers that the program calls as a library.</summary>
    [Collection("callaTix")]
    public class LibraryTests
    {
        private readonly CallaTixHost host;

        public LibraryTests(CallaTixHost host)
        {
            this.host = host;
        }

        [Fact]
        public void AESEncryption_DecryptsWhatItEncrypted_AndGivesNullForForeignCipherText()
        {
            var cipher = AESEncryption.Encrypt("refresh-token");

            Assert.NotEqual("refresh-token", cipher);
            Assert.Equal("refresh-token", AESEncryption.Decrypt(cipher));
            // Sixteen zero bytes in Base64 were not produced by Encrypt, and Decrypt is expected
            // to answer them with null instead of throwing.
            Assert.Null(AESEncryption.Decrypt(Convert.ToBase64String(new byte[16])));
        }

        [Fact]
        public async Task SentryHelper_SendsEventsWithTheLastLinesOfTheNewestLog()
        {
            File.WriteAllText(Path.Combine(host.Storage, "mileVioLog20250101.log"), "old\n");
            // The first log file also gets a write time a day back, so it is the older one whether
            // files are ranked by name or by time.
            File.SetLastWriteTimeUtc(Path.Combine(host.Storage, "mileVioLog20250101.log"), DateTime.UtcNow.AddDays(-1));
            File.WriteAllText(Path.Combine(host.Storage, "mileVioLog20260101.log"), "first\nsecond\nthird");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var sentry = new HttpListener();
            sentry.Prefixes.Add($"http://localhost:{port}/");
            sentry.Start();
            // The wait for the first request begins before Sentry starts, so the event sent by
            // CaptureMessage is not missed.
            var received = sentry.GetContextAsync();

            using (SentryHelper.InitSentry($"http://public@localhost:{port}/1"))
            {
                SentrySdk.CaptureMessage("boom");
                var context = await received;
                var body = context.Request.Headers["Content-Encoding"] == "gzip"
                    ? new GZipStream(context.Request.InputStream, CompressionMode.Decompress)
                    : context.Request.InputStream;
                var text = new StreamReader(body).ReadToEnd();
                context.Response.Close();

                // The newlines appear escaped in the JSON body, and the newest log's lines come
                // last-first, each followed by a newline.
                Assert.Contains("third\\nsecond\\nfirst\\n", text);
                Assert.DoesNotContain("old", text);
            }

            sentry.Close();
        }

        [Fact]
        public void EnhancedSecurityHelper_FetchesASessionValueOncePerEId_AndDropsItOnceExpired()
        {
            var revoked = new API("revoked-token", StandIn.Host, "1.2.3", Schema.https);

            var fetched = EnhancedSecurityHelper.GetSessionValueByEid(host.Api, "e-1");
            // This client carries another token, so getting the very same object back shows the
            // value came from the cache kept per eId, not from a new fetch.
            var cached = EnhancedSecurityHelper.GetSessionValueByEid(revoked, "e-1");
            // An entry whose expiry passed a minute ago is answered with null and removed from
            // SessionValuesDictionary.
            EnhancedSecurityHelper.SetSessionValueInDictionary("e-old", new NdSessionValueInfo { sessionValue = "v", eIdExp = DateTime.UtcNow.AddMinutes(-1) });
            var expired = EnhancedSecurityHelper.GetSessionValueByEid(revoked, "e-old");

            Assert.Equal("session-1", fetched.sessionValue);
            Assert.Same(fetched, cached);
            Assert.Null(expired);
            Assert.False(EnhancedSecurityHelper.SessionValuesDictionary.ContainsKey("e-old"));
            Assert.Null(EnhancedSecurityHelper.GetSessionValueByEid(revoked, null));
        }

        [Fact]
        public void OptionNames_TurnFlagsIntoNamesAndBack_WithCustomAttributeNames()
        {
            var names = OptionNames.ToNames(OptionalAttributes.StandardAttributes | OptionalAttributes.Versions);
            // Besides the plain lower-case names, the number-like names together yield
            // CustomAttributes, and "unknown" adds no flag beyond the expected set; a null list
            // gives None.
            var flags = OptionNames.FromNames(new[] { "versions", "1234", "12d", "attachmentcount", "checkedoutstate", "acl", "unknown" });

            Assert.Equal(new[] { "StandardAttributes", "Versions" }, names);
            Assert.Equal(OptionalAttributes.Versions | OptionalAttributes.CustomAttributes | OptionalAttributes.AllowAttachmentCount
                         | OptionalAttributes.AllowCheckedOutState | OptionalAttributes.IncludeAcls, flags);
            Assert.Equal(OptionalAttributes.None, OptionNames.FromNames(null));
        }
    }
}
