/*
 * Checks that a copy whose rule forbids download stays on disk while IsOpen reports it open, and
 * is uploaded, checked in and removed from disk and from the list once it is no longer open.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ZentaNor.Tests.CallaTix
{
    [Collection("callaTix")]
    public class DlpManagerTests
    {
        private readonly CallaTixHost host;

        public DlpManagerTests(CallaTixHost host)
        {
            this.host = host;
        }

        [Fact]
        public async Task Open_OfADocumentWhoseRuleForbidsDownload_TracksIt_ThenUploadsChecksInAndDeletesItOnceClosed()
        {
            var document = await host.Fetch("ZN:!.3020");
            // Created keeps the download time and the write time is pushed a minute ahead, so the
            // copy reads as edited since it was created.
            host.Created[document.Location] = File.GetLastWriteTimeUtc(document.Location);
            File.WriteAllText(document.Location, "changed while open");
            File.SetLastWriteTimeUtc(document.Location, DateTime.UtcNow.AddMinutes(1));

            await host.Post("document/open", "doc", "ZN:!.3020", "num", "1", "ver", "1", "openMode", "0");
            host.OpenFiles.Add(document.Location);
            // Eight seconds while the path counts as open; the file must still be there then.
            await Task.Delay(8000);
            var whileOpen = File.Exists(document.Location);
            host.OpenFiles.Remove(document.Location);
            // Polls up to 40 times at 500 ms, 20 seconds in all, for the file to go.
            for (var i = 0; i < 40 && File.Exists(document.Location); i++)
            {
                await Task.Delay(500);
            }

            Assert.True(document.DLPProhibited);
            Assert.True(whileOpen);
            Assert.False(File.Exists(document.Location));
            Assert.Null(host.List.GetDocument("ZN:!.3020", 1, 1));
            Assert.Equal("changed while open", Encoding.UTF8.GetString(StandIn.Content("ZN:!.3020", 1)));
            Assert.False(StandIn.Read().Documents.Single(d => d.EnvId == "ZN:!.3020").CheckedOut);
        }
    }
}
