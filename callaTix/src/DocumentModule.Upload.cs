/*
 * Handles a document upload request: it reads the form fields, finds or creates the local record
 * for the document, streams the local file to the server, then refreshes and saves the stored
 * document information. Upload looks the document up in LocalDocList, or calls
 * NewDocumentAssociation when a location is given and no entry exists; both paths persist the list
 * through LocalDocumentList.Save. The entries are keyed by doc, num and ver, so when the server
 * reports a new version, the entry is re-keyed and the file moved. The move happens only after the
 * using block has closed the upload stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callaTix.Models;
using Nancy;
using Newtonsoft.Json;
using ZentaNorRestAPIClient.Models;
using Serilog;

namespace callaTix
{
    public sealed partial class DocumentModule : NancyModule
    {
        /// <summary>
        /// Returns an anonymous object with success, plus newVer and newver on success; exceptions
        /// from the upload itself are logged and rethrown rather than turned into a failure result.
        /// </summary>
        private async Task<object> Upload(object args)
        {
            Log.Debug("Document Upload call was received");

            var doc = ((string)Request.Form.doc).Trim();

            var num = 0;
            // Missing or unparseable form values fall back to defaults: num becomes 1, ver becomes
            // -1 and newver becomes false; for example ver "abc" gives -1.
            if (!int.TryParse((Request.Form.num), out num))
            {
                num = 1;
            }

            var ver = 0;
            if (!int.TryParse((Request.Form.ver), out ver))
            {
                ver = -1;
            }
            bool newver;
            if (!bool.TryParse((Request.Form.newver), out newver))
            {
                newver = false;
            }

            var location = (string)(Request.Form.location);
            var description = (string)(Request.Form.description);
            var verName = (string)(Request.Form.verName);
            var official = (string)(Request.Form.official);
            bool allocatesubversion;
            if (!bool.TryParse((Request.Form.allocatesubversion), out allocatesubversion))
            {
                allocatesubversion = false;
            }


            //check if file is already in list
            var localDoc = LocalDocList.GetDocument(doc, num, ver);
            // The upload is skipped only when no new version is requested and NeedsUpload reports
            // the existing local copy unchanged; the caller then gets back the version it sent.
            if (!newver && localDoc != null)
            {
                if (!DocumentFunctions.NeedsUpload(localDoc))
                {
                    Log.Debug("No changes to upload for file: {file}", localDoc.Location);
                    return new { success = true, newVer = ver, newver };
                }
            }
            // An existing local copy is checked for a prohibited extension before anything is
            // sent.
            if (localDoc != null && HelperFunctions.EndsInProhibitedExtension(localDoc.Location))
            {
                Log.Error("Attempted to upload bad file type.  File {location}", localDoc.Location);
                return new { success = false };
            }

            // A supplied location is only used when no local entry exists yet; its extension is
            // checked before the file is associated and the entry is flagged as newly uploaded.
            if (location != null && localDoc == null)
            {
                if (HelperFunctions.EndsInProhibitedExtension(location))
                {
                    Log.Error("Attempted to upload bad file type.  File {location}", location);
                    return new { success = false };
                }

                localDoc = await NewDocumentAssociation(localDoc, location, doc, num, ver);
                localDoc.NewDocumentUploaded = true;
            }
            // Reached when there is neither a local entry nor a location, so there is no file to
            // read.
            if (localDoc == null)
            {
                Log.Error("Attempted to upload {doc}, which has no local copy and no location.", doc);
                return new { success = false };
            }

            localDoc.DocNum = num;
            // The environment id uses ':' where the request used '/', so "a/b" becomes "a:b".
            localDoc.EnvId = doc.Replace('/', ':');

            // When a new version is requested, the stored Version is left as it was.
            if (!newver)
            {
                localDoc.Version = ver;
            }
            var unexpectedNew = false;
            Dictionary<string, object> resp;

            using (var stream = new FileStream(localDoc.Location, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    // The echo flag starts from the cached status and is replaced by the server's
                    // value when the conflict check below runs.
                    var echo = (localDoc.Info.Status?.ContentServerSupported ?? false);
                    var uploadId = localDoc.EnvId;
                    // The document number is appended only if the id has no '|' yet; for example
                    // EnvId "a:b" with DocNum 2 gives "a:b|2".
                    if (!uploadId.Contains("|"))
                    {
                        uploadId = uploadId + "|" + localDoc.DocNum;
                    }

                    // An existing local copy is compared with the server: if the server's Modified
                    // time for version ver differs from the cached one, the upload becomes a new
                    // version and unexpectedNew is set. SingleOrDefault expects at most one
                    // version with that number.
                    if (!newver && string.IsNullOrWhiteSpace(location))
                    {
                        //check that the version on the server was not modified since the local copy was taken.
                        var attributes = OptionNames.ToNames(OptionalAttributes.StatusAttributes | OptionalAttributes.Versions);
                        var serverInfo = await Api.document.GetDocumentInfo($"{doc}|{num}", attributes);
                        echo = serverInfo.Status.ContentServerSupported;
                        var serverVersion = serverInfo.Versions.Versions.SingleOrDefault(verNum => verNum.Number == ver);
                        var localVersion = localDoc.Info.Versions.Versions.SingleOrDefault(verNum => verNum.Number == ver);

                        if (!(serverVersion.Modified.Equals(localVersion.Modified)))
                        {
                            newver = true;
                            unexpectedNew = true;
                        }
                    }

                    var options = new NameValueCollection();
                    if (!string.IsNullOrWhiteSpace(description))
                    {
                        options.Add("version_description", description);
                    }

                    if (!string.IsNullOrWhiteSpace(official))
                    {
                        // Only the exact strings "true" and "false" are mapped to "Y" and "N"; any
                        // other non-blank value adds no option.
                        if (official.Equals("true"))
                        {
                            options.Add("official", "Y");
                        }
                        else if (official.Equals("false"))
                        {
                            options.Add("official", "N");
                        }
                    }

                    // addToRecent is sent only for uploads of an existing local copy, not for a
                    // newly associated location.
                    if (string.IsNullOrWhiteSpace(location))
                    {
                        options.Add("addToRecent", "true");
                    }

                    if (!string.IsNullOrWhiteSpace(verName))
                    {
                        options.Add("verName", verName);
                    }

                    // Always sent; bool.ToString yields "True" or "False".
                    options.Add("allocatesubversion", allocatesubversion.ToString());


                    if (!string.IsNullOrWhiteSpace(location))
                    {
                        // A newly associated file passes its own last write time, in the "u"
                        // universal sortable format.
                        options.Add("modified", File.GetLastWriteTimeUtc(location).ToString("u"));
                    }

                    resp = await Api.document.PutDocument(stream, uploadId, ver, newver, options, echo);

                    // After the upload, the document info is fetched again, adding attachment
                    // attributes for attachments and EchoAllowed when the global echo flag is set
                    // and no location was given.
                    var names = OptionNames.ToNames(OptionalAttributes.StandardAttributes
                           | OptionalAttributes.StatusAttributes
                           | OptionalAttributes.Versions
                           | OptionalAttributes.Locations).ToList();

                    if (localDoc.IsAttachment)
                    {
                        names = names.Concat(OptionNames.ToNames(OptionalAttributes.AllowAttachmentCount
                                                                | OptionalAttributes.DocAttachments)).ToList();
                    }

                    if (HelperFunctions.echo && string.IsNullOrWhiteSpace(location))
                    {
                        names = names.Concat(OptionNames.ToNames(OptionalAttributes.EchoAllowed)).ToList();
                    }

                    var info = await Api.document.GetDocumentInfo($"{doc}|{num}", names);

                    if (!string.IsNullOrWhiteSpace(location))
                    {
                        // Pushes the file's modification time and the creator fields from the
                        // server info. A failure here is only logged and does not fail the upload.
                        try
                        {
                            var modDate = File.GetLastWriteTime(location);
                            var docInfoUpdate = new NdDocumentInformation
                            {
                                DocInfo = new NdDocumentStat
                                {
                                    ModifiedDate = modDate.ToUniversalTime(),
                                    ModifiedBy = info.Attributes.CreatedByGuid,
                                    CreatedBy = info.Attributes.CreatedByGuid,
                                    CreatedDate = info.Attributes.Created
                                }
                            };
                            await Api.document.PutCreModInfo(uploadId, docInfoUpdate);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "PutCreModInfo call failed.");

                        }
                    }






                    // The fresh server info replaces the cached one and is saved before the
                    // version handling below.
                    localDoc.Info = info;
                    LocalDocumentList.Save();
                    Log.Debug("Upload complete, List saved");
                }
                catch (Exception e)
                {
                    // For a newly associated location, the entry added by NewDocumentAssociation
                    // is removed so that a failed upload leaves no record of it; the list is
                    // saved, then the exception is rethrown.
                    if (!string.IsNullOrWhiteSpace(location))
                    {
                        LocalDocList.Documents.TryRemove(LocalDocumentList.CreateDocumentKey(doc, num, ver), out _);
                    }
                    LocalDocumentList.Save();

                    Log.Error(e, $"PutDocument call failed for {localDoc.Location}.");
                    throw;
                }
            }

            // After a server-side change forced a new version, Download is called for the original
            // version ver with the local file's location.
            if (unexpectedNew)
            {
                await Api.document.Download(localDoc.Location, doc, num, ver, null, true);
            }


            // When the response carries newVer, the entry is re-keyed from ver to the new number
            // and the file is moved. oldLocation is read before Version changes, and Location is
            // cleared before the destination path is computed.
            if (resp.TryGetValue("newVer", out object newVer))
            {
                // A newVer value that does not parse as an integer falls through to the failure
                // result.
                if (int.TryParse(newVer.ToString(), out var newVerNum))
                {
                    var oldLocation = Path.GetFullPath(LocalDocList.GetFileLocation(localDoc));

                    localDoc.Version = newVerNum;
                    LocalDocList.Documents.TryRemove(
                        LocalDocumentList.CreateDocumentKey(doc, num, ver), out _);
                    LocalDocList.Documents.TryAdd(
                        LocalDocumentList.CreateDocumentKey(doc, num, newVerNum),
                        localDoc);

                    localDoc.Location = null;

                    File.Move(oldLocation, LocalDocList.GetFileLocation(localDoc));
                    localDoc.Location = LocalDocList.GetFileLocation(localDoc);

                    LocalDocumentList.Save();

                    Log.Debug("Document Upload call succeeded for {document} to version {version}", localDoc.Info.Attributes.Name, newVerNum);

                    return new { success = true, newVer = newVerNum, newver };

                }
            }
            else if (resp.TryGetValue("versions", out newVer))
            {
                // A response with versions but no newVer keeps the version number that was sent.
                Log.Debug("Document Upload call succeeded for {document} to version {version}", localDoc.Info.Attributes.Name, ver);

                return new { success = true, newVer = ver, newver };
            }

            // Reached when the response has neither key, even though the file was sent and the
            // list was already saved.
            Log.Error("Document Upload call returned false");

            return new { success = false };
        }

        /// <summary>
        /// The file at <paramref name="location"/> becomes the local copy of the named document and
        /// is entered in the local list under the document's key.
        /// </summary>
        private async Task<LocalDocument> NewDocumentAssociation(LocalDocument localDoc, string location, string doc, int num, int ver)
        {
            // Builds a fresh record from the server's info for doc|num; the localDoc argument is
            // replaced by this new object.
            var names = OptionNames.ToNames(OptionalAttributes.StandardAttributes | OptionalAttributes.StatusAttributes
                                            | OptionalAttributes.Versions | OptionalAttributes.Locations);
            localDoc = new LocalDocument
            {
                Info = await Api.document.GetDocumentInfo($"{doc}|{num}", names),
                Version = ver,
                Location = location
            };

            // The indexer replaces any existing entry under the same key. The list is saved at
            // once, so the entry is persisted before the upload runs.
            LocalDocList.Documents[LocalDocumentList.CreateDocumentKey(doc, num, ver)] = localDoc;
            LocalDocumentList.Save();
            return localDoc;
        }
    }
}
