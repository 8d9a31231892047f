/*
 * Pins down the rules behind the callaTix document list: how document, attachment and list keys
 * are formed, where a document's local file goes and how long its path may be, what Save writes,
 * and when NeedsUpload asks for an upload. The Document helper builds a docx entry with id 4823-1
 * and versions 1 and 2, where 2 is official.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using callaTix;
using callaTix.Models;
using Newtonsoft.Json;
using Xunit;
using ZentaNorRestAPIClient.Models;

namespace ZentaNor.Tests.CallaTix
{
    /// <summary>The rules the four requests rest on: keys, file names, saving the list and the change check.</summary>
    [Collection("callaTix")]
    public class RulesTests
    {
        private readonly CallaTixHost host;

        public RulesTests(CallaTixHost host)
        {
            this.host = host;
        }

        private static LocalDocument Document(string name, int version, bool attachment = false) => new LocalDocument
        {
            Version = version,
            IsAttachment = attachment,
            Info = new DocumentModel
            {
                DocId = "4823-1",
                Attributes = new DocumentModel.StandardAttributes { Name = name, Ext = "docx" },
                Versions = new DocumentModel.DocumentVersions
                {
                    Official = 2,
                    Versions = new[] { 1, 2 }.Select(n => new DocumentModel.DocumentVersion { Number = n, Label = n.ToString(), Ext = "docx" }).ToList()
                }
            }
        };

        [Fact]
        public void Keys_JoinDocumentNumberAndVersion_WithoutTheNumberPartOfTheId()
        {
            // Traced: "ZN/!.1|9" with 2 and 3 gives "ZN:!.1|2|3". The slash becomes a colon and
            // the "|9" tail is dropped before the document number and version are added.
            Assert.Equal("ZN:!.1|2|3", LocalDocumentList.CreateDocumentKey("ZN/!.1|9", 2, 3));
            // For an attachment, the part after the slash is replaced by the attachment id.
            Assert.Equal("ZN:!.1/att-1|2|0", LocalDocumentList.CreateAttachmentKey("ZN:!.1/old|9", 2, 0, "att-1"));
            Assert.Equal("vault.zentanor.com|u1", LocalDocumentList.CreateLocalDocumentListKey("vault.zentanor.com", "u1"));
            // Both hosts are refused; "vaultzentanor.com" shows that the domain text without its
            // leading dot is not enough.
            Assert.Throws<ArgumentException>(() => new LocalDocumentList("vault.example.com", "u1"));
            Assert.Throws<ArgumentException>(() => new LocalDocumentList("vaultzentanor.com", "u1"));
        }

        [Fact]
        public void FileLocation_IsNamedAfterTheDocumentAndVersion_UnderHostAndUser()
        {
            var folder = Path.Combine(host.Storage, "vault.zentanor.com", "u1");

            Assert.Equal(Path.Combine(folder, "Brief 4823-1 v1.docx"), host.List.GetFileLocation(Document("Brief", 1)));
            // Version 0 falls back to the official version, so the name ends in v2. An attachment
            // carries no version, and the NUL in "a\0b" is dropped.
            Assert.Equal(Path.Combine(folder, "Brief 4823-1 v2.docx"), host.List.GetFileLocation(Document("Brief", 0)));
            Assert.Equal(Path.Combine(folder, "Brief 4823-1.docx"), host.List.GetFileLocation(Document("Brief", 0, attachment: true)));
            Assert.Equal(Path.Combine(folder, "ab 4823-1 v1.docx"), host.List.GetFileLocation(Document("a\0b", 1)));
            // A user of ".." is refused with ArgumentException. So is a name that is left empty
            // after its invalid characters are dropped.
            Assert.Throws<ArgumentException>(() => new LocalDocumentList("vault.zentanor.com", "..").GetFileLocation(Document("Brief", 1)));
            Assert.Throws<ArgumentException>(() => LocalDocumentList.FixFileName("\0", "\0"));
        }

        [Fact]
        public void FileLocation_OfALongName_IsShortenedTo235Characters()
        {
            // A 300-character name is cut so the whole path stays within 235 characters, while the
            // id, version and extension at its end survive.
            var location = host.List.GetFileLocation(Document(new string('n', 300), 1));

            Assert.InRange(location.Length, 200, 235);
            Assert.EndsWith("n 4823-1 v1.docx", location);
        }

        [Fact]
        public void List_SavedToTheStorageFolder_LoadsAgainWithItsDocuments()
        {
            host.List.Documents["ZN:!.save|1|1"] = Document("Saved", 1);

            // Save is static; the file it writes holds a dictionary of lists keyed as host|user.
            LocalDocumentList.Save();
            var loaded = JsonConvert.DeserializeObject<ConcurrentDictionary<string, LocalDocumentList>>(
                File.ReadAllText(Path.Combine(host.Storage, "mileviolocaldocumentlist.json")));

            var list = loaded["vault.zentanor.com|u1"];
            Assert.Equal("u1", list.User);
            Assert.Equal("Saved", list.Documents["ZN:!.save|1|1"].Info.Attributes.Name);
        }

        [Fact]
        public void NeedsUpload_OnlyWhenWrittenSinceCreatedAndAfterTheServerChange_OrWhenThatCantBeTold()
        {
            var document = Document("Change", 1);
            document.Location = Path.Combine(StandIn.NewFolder(), "change.docx");
            File.WriteAllText(document.Location, "x");
            var written = DateTime.UtcNow.AddHours(-1);
            File.SetLastWriteTimeUtc(document.Location, written);

            // host.Created gives the file's creation time; with it equal to the write time, the
            // file counts as untouched.
            host.Created[document.Location] = written;
            document.Info.Attributes.Modified = written.AddHours(-1);
            var untouched = DocumentFunctions.NeedsUpload(document);
            // Now the file was created two hours before the write and the server changed one hour
            // before it, so the local edit is newer than both and an upload is needed. Once the
            // server change moves to an hour after the write, no upload is needed.
            host.Created[document.Location] = written.AddHours(-2);
            var edited = DocumentFunctions.NeedsUpload(document);
            document.Info.Attributes.Modified = written.AddHours(1);
            var olderThanServer = DocumentFunctions.NeedsUpload(document);
            // A missing file gives false, while unknown server attributes give true because the
            // comparison cannot be made.
            document.Location = document.Location + ".gone";
            var missing = DocumentFunctions.NeedsUpload(document);
            document.Info.Attributes = null;
            var unknown = DocumentFunctions.NeedsUpload(document);

            Assert.False(untouched);
            Assert.True(edited);
            Assert.False(olderThanServer);
            Assert.False(missing);
            Assert.True(unknown);
        }

        [Fact]
        public void ProhibitedExtensions_AreFoundWhateverTheirCase()
        {
            Assert.True(HelperFunctions.EndsInProhibitedExtension(@"C:\tmp\setup.EXE"));
            Assert.False(HelperFunctions.EndsInProhibitedExtension("/tmp/brief.docx"));
            Assert.False(DocumentFunctions.ValidFileExtension("bat", "ZN:!.1"));
        }
    }
}
