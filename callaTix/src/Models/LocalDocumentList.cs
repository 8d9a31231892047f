/*
 * Keeps one document list for each host and user pair in a static concurrent dictionary. The
 * static constructor loads it from a JSON file in the file storage location, and Save writes the
 * whole dictionary back. Each list maps string keys, built from document id, number and version,
 * from attachment ids, or from a plain file path, to LocalDocument entries. Static helpers clean
 * file and directory names, and GetFileLocation combines them to build a document's path under
 * storage/host/user. Changes persist only when Save is called.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Text;

namespace callaTix.Models
{
    public class LocalDocumentList
    {
        private const string CONFIG_FILE_NAME = "mileviolocaldocumentlist.json";
        /// <summary>
        /// Loaded once per process and shared by all callers; the in-memory state reaches disk only
        /// through Save.
        /// </summary>
        private static readonly ConcurrentDictionary<string, LocalDocumentList> LOCAL_DOCUMENT_LISTS;
        /// <summary>
        /// Serializes Save's file writes.
        /// </summary>
        private static object thisLock = new Object();

        static LocalDocumentList()
        {
            string configFilePath = Path.Combine(Delegates.GetFileStorageLocation(), CONFIG_FILE_NAME);
            if (File.Exists(configFilePath))
            {
                // With no parameterless constructor, Json.NET rebuilds each stored list through
                // the public constructor, whose parameters match Host and User, so the host check
                // runs again on load.
                LOCAL_DOCUMENT_LISTS = JsonConvert.DeserializeObject<ConcurrentDictionary<string, LocalDocumentList>>(File.ReadAllText(configFilePath, Encoding.UTF8));
            }
            else
            {
                LOCAL_DOCUMENT_LISTS = new ConcurrentDictionary<string, LocalDocumentList>();
            }
        }

        public static string CreateLocalDocumentListKey(string host, string user)
        {
            // For example, host a.zentanor.com and user user1 give the key a.zentanor.com|user1.
            return host + "|" + user;
        }

        public static LocalDocumentList GetLocalDocumentList(string host, string user)
        {
            var key = CreateLocalDocumentListKey(host, user);
            // The check and TryAdd are separate steps. If two callers race, TryAdd keeps the first
            // list and both read that one back. The constructor can throw for a bad host before
            // anything is added.
            if (!LOCAL_DOCUMENT_LISTS.ContainsKey(key))
            {
                LOCAL_DOCUMENT_LISTS.TryAdd(key, new LocalDocumentList(host, user));
            }
            return LOCAL_DOCUMENT_LISTS[key];
        }

        public static void SetLocalDocumentList(string host, string user, LocalDocumentList ldl)
        {
            var key = CreateLocalDocumentListKey(host, user);
            // Replaces any list already stored for the pair.
            LOCAL_DOCUMENT_LISTS[key] = ldl;
            return;
        }

        public static ConcurrentDictionary<string, LocalDocumentList> getAllLists()
        {
            // Returns the live dictionary, not a copy.
            return LOCAL_DOCUMENT_LISTS;
        }

        public string Host { get; private set; }
        public string User { get; private set; }
        public readonly ConcurrentDictionary<string, LocalDocument> Documents;

        public LocalDocumentList(string host, string user)
        {
            User = user;
            // The host must be one of the domains or end in a dot and one of them.
            var dottedHost = "." + host;
            // The leading dot enforces a domain boundary. myzentanor.com becomes .myzentanor.com,
            // which does not end with .zentanor.com and is rejected, while zentanor.com itself
            // passes.
            if (dottedHost.EndsWith(".zentanor.com", StringComparison.InvariantCultureIgnoreCase) || dottedHost.EndsWith(".netvoyage.com", StringComparison.InvariantCultureIgnoreCase) ||
                dottedHost.EndsWith(".zentanor.us", StringComparison.InvariantCultureIgnoreCase))
            {
                Host = host;
                Documents = new ConcurrentDictionary<string, LocalDocument>();
            }
            else
            {
                throw new ArgumentException("Invalid host");
            }
        }

        public static string CreateDocumentKey(string doc, int docNum, int verNum)
        {
            // Example: doc a/b|c with 5 and 2 becomes a:b|c, is cut at the first pipe to a:b, and
            // yields a:b|5|2.
            doc = doc.Replace('/', ':');
            var index = doc.IndexOf('|');
            if (index > -1)
            {
                doc = doc.Substring(0, index);
            }
            return string.Format("{0}|{1}|{2}", doc, docNum, verNum);
        }

        public static string CreateDocumentKey(string filepath)
        {
            return filepath;
        }

        /// <summary>
        /// Unlike document keys, everything from the first slash on is dropped. For example, doc
        /// a/b|c with 5, 2 and attachment att gives a/att|5|2.
        /// </summary>
        public static string CreateAttachmentKey(string doc, int docNum, int verNum, string attachmentId)
        {
            var index = doc.IndexOf('|');
            if (index > -1)
            {
                doc = doc.Substring(0, index);
            }
            index = doc.IndexOf('/');
            if (index > -1)
            {
                doc = doc.Substring(0, index);
            }
            return string.Format("{0}/{1}|{2}|{3}", doc, attachmentId, docNum, verNum);
        }

        public LocalDocument GetDocument(string doc, int docNum, int verNum, string attachmentId = null)
        {
            // A null attachmentId selects the document key; either path returns null when nothing
            // is stored.
            if (attachmentId != null)
            {
                if (Documents.TryGetValue(CreateAttachmentKey(doc, docNum, verNum, attachmentId), out LocalDocument ld))
                    return ld;
                else
                    return null;
            }
            else
            {
                if (Documents.TryGetValue(CreateDocumentKey(doc, docNum, verNum), out LocalDocument ld))
                    return ld;
                else
                    return null;
            }
        }

        public LocalDocument GetDocument(string location)
        {
            // An exact key match comes first, such as a key from CreateDocumentKey(filepath).
            // Otherwise every entry is scanned for a case-insensitive match on Location.
            if (Documents.ContainsKey(location))
                return Documents[location];
            else
                return Documents.Values.FirstOrDefault((doc) => string.Equals(doc.Location, location, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Writes every list for every host and user. A failure is only logged, so callers cannot
        /// tell that it did not persist.
        /// </summary>
        public static void Save()
        {
            string configFilePath = Path.Combine(Delegates.GetFileStorageLocation(), CONFIG_FILE_NAME);
            lock (thisLock)
            {
                try
                {
                    File.WriteAllText(configFilePath, JsonConvert.SerializeObject(LOCAL_DOCUMENT_LISTS), Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error saving local document list.");
                }
            }
        }

        public static string FixFileName(string name, string extension)
        {
            // Drops invalid file-name characters from both parts. For example, a/b with pdf gives
            // ab.pdf.
            var sb = new StringBuilder(name.Length + 1 + extension.Length);
            var invalidChars = Path.GetInvalidFileNameChars();
            foreach (var ch in name)
            {
                if (!invalidChars.Contains(ch))
                {
                    sb.Append(ch);
                }
            }
            sb.Append('.');
            foreach (var ch in extension)
            {
                if (!invalidChars.Contains(ch))
                {
                    sb.Append(ch);
                }
            }
            var result = sb.ToString();
            var lastPeriodOffset = result.LastIndexOf('.');
            // Rejects results shorter than three characters and an extension that filtered to
            // nothing. An empty extension leaves a trailing period, as in ab., and name empty with
            // extension x gives .x of length 2.
            if (sb.Length < 3 || lastPeriodOffset < 0 || lastPeriodOffset >= result.Length - 1)
            {
                throw new ArgumentException("Name or extension only contained invalid characters");
            }
            return result;
        }

        /// <summary>
        /// Removes only characters invalid in paths; separators and .. survive, which is why
        /// GetFileLocation checks the results with IsSubdirectoryOf.
        /// </summary>
        public static string CleanDirectoryPath(string name)
        {
            var sb = new StringBuilder(name.Length);
            var invalidChars = Path.GetInvalidPathChars();
            foreach (var ch in name)
            {
                if (!invalidChars.Contains(ch))
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// True only for a strict subdirectory. Each path is resolved to full form, with empty
        /// meaning the current directory, and ends with a separator so /data/ab is not counted
        /// under /data/a. Equal paths return false.
        /// </summary>
        private static bool IsSubdirectoryOf(string parent, string child)
        {
            var fullParent = Path.GetFullPath(string.IsNullOrEmpty(parent) ? "." : parent)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullChild = Path.GetFullPath(string.IsNullOrEmpty(child) ? "." : child)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullChild.Length > fullParent.Length && fullChild.StartsWith(fullParent, StringComparison.OrdinalIgnoreCase);
        }

        public string GetFileLocation(Models.LocalDocument localDoc)
        {
            // A stored Location takes precedence over the computed path.
            if (!string.IsNullOrWhiteSpace(localDoc.Location))
            {
                return localDoc.Location;
            }

            var storageLocation = Delegates.GetFileStorageLocation();
            var hostDirectory = Path.Combine(storageLocation, CleanDirectoryPath(Host));
            var directory = Path.Combine(hostDirectory, CleanDirectoryPath(User));
            // Rejects a host or user that resolves outside its parent or to the parent itself. An
            // empty user, for instance, makes directory equal hostDirectory.
            if (!IsSubdirectoryOf(storageLocation, hostDirectory) || !IsSubdirectoryOf(hostDirectory, directory))
            {
                throw new ArgumentException("Invalid host or user");
            }
            // CreateDirectory does nothing when the directory already exists.
            Directory.CreateDirectory(directory);

            var docName = localDoc.Info.Attributes.Name;


            // If the full path exceeds 235 characters, there will be problems, so shorten it (attempting to preserve as much as possible).
            if (directory.Length + localDoc.Info.Attributes.Name.Length + 1 + localDoc.Version.ToString().Length + 1 +
                localDoc.Info.DocId.Length + localDoc.Info.Attributes.Ext.Length > 235)
            {
                // Example: with a directory of 200 characters, version 3, a DocId of 10 characters
                // and an extension of 4, the name is cut to 235 - (200 + 1 + 1 + 10 + 4 + 5) = 14
                // characters.
                docName = docName.Substring(0, 235 - (directory.Length + localDoc.Version.ToString().Length + 1 + localDoc.Info.DocId.Length + localDoc.Info.Attributes.Ext.Length + 5));
            }

            int versionNumber = localDoc.Version;
            // Version 0 means the official version for a document. An attachment with version 0
            // returns early, with no version label.
            if (versionNumber == 0 && !localDoc.IsAttachment)
            {
                versionNumber = localDoc.Info.Versions.Official;
            }
            else if (localDoc.IsAttachment && versionNumber == 0)
            {
                return Path.Combine(directory, FixFileName(docName + " " + localDoc.Info.DocId, localDoc.Info.Attributes.Ext));
            }
            var ver = localDoc.Info.Versions.Versions.ToList().Find(v => v.Number == versionNumber);
            // For example, name Report, DocId D1, version label 2 and extension docx give Report
            // D1 v2.docx; the extension comes from the matched version, not from Attributes.
            return Path.Combine(directory, FixFileName(docName + " " + localDoc.Info.DocId + " v" + ver.Label, ver.Ext));
        }
    }
}
