/*
 * Stateless helpers for local document copies: deciding whether a file is open, building
 * LocalDocument records, picking attachment metadata, checking extensions, rendering a cover sheet
 * to HTML, stripping invalid path characters and deciding whether a local copy holds edits to
 * upload. Host behaviour comes through the Delegates properties, which must already be assigned.
 */
using Microsoft.Win32;
using callaTix.Models;
using ZentaNorRestAPIClient.Models;
using static ZentaNorRestAPIClient.Models.DocumentModel;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Nd = ZentaNorRestAPIClient.Models;

namespace callaTix
{
    class DocumentFunctions
    {
        /// <summary>
        /// A missing file is reported as closed without calling the delegate; an IOException from
        /// it counts as open, and any other exception propagates.
        /// </summary>
        internal static bool FileIsOpen(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            try
            {
               return Delegates.IsOpen(fileName);
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// New copies start read-only and not echoed. Location is computed last, from a record
        /// whose other fields are already set.
        /// </summary>
        internal static LocalDocument CreateNewLocalDocument(LocalDocumentList LocalDocList, string doc, int ver, Nd.DocumentModel info, bool isAttachment)
        {

            var localInfo = new LocalDocument
            {
                Version = ver,
                Info = info,
                EnvId = doc
            };


            localInfo.ReadOnly = true;
            localInfo.Echoed = false;
            localInfo.IsAttachment = isAttachment;
            localInfo.Location = LocalDocList.GetFileLocation(localInfo);

            return localInfo;
        }

        /// <summary>
        /// Version 0 reads the document-level attachments; any other number reads the attachments
        /// of the version with that Number. A match replaces info with a new model holding only
        /// name, extension and ids: doc "env1" with attachment "7" gives EnvId "env1/7" and DocId
        /// "&lt;DocId&gt; 7". Returns null when nothing matches.
        /// </summary>
        internal static Nd.DocumentModel SetAttachmentInfo(Nd.DocumentModel info, string doc,
                                                           int num, int ver, string attachmentId)
        {
            IEnumerable<DocumentAttachment> attachments = new List<DocumentAttachment>();

            if (ver == 0)
            {
                attachments = info.DocumentAttachments.Attachments;
            }
            else
            {
                // Empty fallback, so a version number that isn't found matches nothing and yields
                // null.
                attachments = new List<VersionAttachment>();
                foreach (var v in info.Versions.Versions)
                {
                    if (v.Number == ver)
                    {
                        attachments = v.Attachments;
                        break;
                    }
                }
            }

            string name = null;
            foreach (DocumentAttachment attachment in attachments)
                if (attachment.Id.Equals(attachmentId))
                {
                    Nd.DocumentModel att = new Nd.DocumentModel();
                    name = attachment.Name;
                    att.Attributes = new Nd.DocumentModel.StandardAttributes();
                    att.Attributes.Name = attachment.Name;
                    att.Attributes.Ext = attachment.Ext;
                    att.EnvId = doc + "/" + attachmentId;
                    att.DocId = info.DocId + " " + attachmentId;
                    att.DocNum = num;
                    info = att;
                    break;
                }


            // Reached when no id matched, and also when the matched attachment has a blank name.
            if (string.IsNullOrWhiteSpace(name))
            {
                Log.Error("Attempted to download attachment with bad id.");
                return null;
            }

            return info;
        }

        /// <summary>
        /// The dot is added before the check, so "exe" is tested as ".exe".
        /// </summary>
        internal static bool ValidFileExtension(string extension, string doc)
        {
            // Ignore prohibited types
            if (HelperFunctions.EndsInProhibitedExtension("." + extension))
            {
                Log.Error("Attempted to download {doc} with bad extension {extension}.", doc, extension);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Parses the XML data, loads cover.xslt from the host's /neWeb2/templates/ path, and
        /// writes the HTML to &lt;storage&gt;\&lt;host&gt;\&lt;user&gt;\cover&lt;hash&gt;.html,
        /// where hash is envUrl.GetHashCode(), e.g. "cover-12345.html". The base href points at the
        /// XSLT URL so relative links resolve against the server. File.Open does not create the
        /// folder, so it must already exist; exceptions propagate after the finally block closes
        /// the stream.
        /// </summary>
        internal static string FormatCoverSheet(string coverSheetData, string hostName, string username, string envUrl)
        {
            string coverSheetFilename = null;
            System.IO.FileStream cwFs = null;

            try
            {
                XPathDocument coverDocument = new XPathDocument(XmlReader.Create(new StringReader(coverSheetData),
                                                                new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }));
                XslCompiledTransform coverTransformInstance = new XslCompiledTransform();
                string xslUrl = "http://" + hostName + "/neWeb2/templates/cover.xslt";
                coverTransformInstance.Load(xslUrl);

                string localPath = Path.Combine(Delegates.GetFileStorageLocation(), CleanDirectoryPath(hostName), CleanDirectoryPath(username));
                coverSheetFilename = string.Format("{0}cover{1}.html",
                                                      localPath + "\\", envUrl.GetHashCode());

                cwFs = System.IO.File.Open(coverSheetFilename,
                                           System.IO.FileMode.Create,
                                           System.IO.FileAccess.Write,
                                           System.IO.FileShare.None);

                TextWriter cw = new StreamWriter(cwFs);
                cw.WriteLine("<!DOCTYPE html>\r\n" +
                             "<html><head><base href=\"{0}\"/></head>", xslUrl);
                cw.WriteLine("<body>");
                coverTransformInstance.Transform(coverDocument, null, cw);
                cw.WriteLine("</body></html>");

                // The writer buffers text, so it is flushed before the stream closes; setting cwFs
                // to null stops the finally block from closing it twice.
                cw.Flush();
                cwFs.Close();
                cwFs = null;
            }
            finally
            {
                if (cwFs != null)
                {
                    cwFs.Close();
                }
            }
            return coverSheetFilename;
        }

        /// <summary>
        /// Removes only characters in GetInvalidPathChars; separators such as '\' and '/' are valid
        /// path characters and are kept. A null name throws.
        /// </summary>
        internal static string CleanDirectoryPath(string name)
        {
            StringBuilder sbNewName = new StringBuilder(name.Length);
            char[] checkChars = Path.GetInvalidPathChars();
            foreach (char c in name)
            {
                if (!checkChars.Contains(c))
                {
                    sbNewName.Append(c);
                }
            }
            return sbNewName.ToString();
        }

        /// <summary>
        /// A copy counts as changed when its created and last-write times differ and the write time
        /// is later than the server's Modified. Example: created 10:00:00, written 10:05:30, server
        /// modified 09:59:00 gives true.
        /// </summary>
        internal static bool NeedsUpload(LocalDocument doc)
        {
            try
            {
                DateTime fileWriteTime = File.GetLastWriteTimeUtc(doc.Location);
                DateTime createdTime = Delegates.GetCreatedTime(doc.Location);

                DateTime serverModified = doc.Info.Attributes.Modified;
                bool changed = false;
                //dates will differ if the user modified the downloaded file

                string fileWriteTimeText = fileWriteTime.ToString("yyyy-MM-dd HH:mm:ss");

                // Formatting to whole seconds makes sub-second gaps count as equal: 10:00:00.2 and
                // 10:00:00.9 both read "10:00:00".
                if (!createdTime.ToString("yyyy-MM-dd HH:mm:ss").Equals(fileWriteTimeText))
                {
                    if (fileWriteTime > serverModified)
                    {
                        changed = true;
                    }
                }

                return changed;
            }
            catch (Exception e)
            {
                // Unknown counts as changed, so the copy is uploaded before it is ever deleted.
                Log.Error("Failed to determine if file needs upload. Exeption:" + e.ToString());
                return true;
            }
            
        }
    }
}
