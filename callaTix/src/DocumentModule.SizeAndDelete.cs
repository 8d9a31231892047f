/*
 * Serves two document requests for the module: the on-disk size of a listed document, and deleting
 * a document. Delete looks the document up in the local list, then either marks it echoed or
 * removes its file and list entry, saving the list either way. A failed lookup raises
 * ArgumentException in both.
 */
namespace callaTix
{
  using Nancy;
  using Nancy.IO;
  using callaTix.Models;
  using Newtonsoft.Json.Linq;
  using Serilog;
  using System;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;

  public sealed partial class DocumentModule : NancyModule
  {
    private object Size(dynamic args)
    {
      Log.Debug("Document Size call was made");

      // The lookup uses the trimmed id with num and ver exactly as passed; unlike Delete, no
      // defaults are filled in.
      LocalDocument doc = LocalDocList.GetDocument(((string)args.doc).Trim(), args.num, args.ver);

      if (doc == null)
      {
        Log.Error("Document is not in the local document list");
        throw new ArgumentException("Document not in local document list");
      }

      // Reading Length throws if no file exists at Location.
      FileInfo fileInfo = new FileInfo(doc.Location);

      Log.Debug("Document DocumentOpened call succeeded");

      return new
      {
        Length = fileInfo.Length
      };

    }

    private object Delete(dynamic args)
    {
      Log.Debug("Document Delete call was received");

      string id = ((string)args.doc).Trim();

      // Only for attachment requests, a missing ver becomes 0 and a missing num becomes 1 before
      // the lookup.
      if (!string.IsNullOrWhiteSpace((string)args.attachmentId))
      {
        args.ver = args.ver ?? 0;
        args.num = args.num ?? 1;
      }

      LocalDocument doc = LocalDocList.GetDocument(id, args.num, args.ver, args.attachmentId);

      if (doc == null)
      {
        Log.Error("Document is not in the local document list");
        throw new ArgumentException("Document not in local document list");
      }

      // When echoing applies, the file stays on disk and is only flagged, yet the caller still
      // gets Deleted = true.
      if (!doc.IsAttachment && HelperFunctions.echo && doc.Info.Status != null && doc.Info.Status.Echo && !doc.DLPProhibited)
      {
        Log.Debug("Echoing is enabled for {doc}.", doc.Location);

        doc.Echoed = true;
        LocalDocumentList.Save();

        return new
        {
          Deleted = true
        };
      }

      return new
      {
        Deleted = (bool)DeleteDocument(LocalDocList, doc, id, args)
      };
    }

    private bool DeleteDocument(LocalDocumentList localDocList, LocalDocument doc, string docEnv, dynamic args)
    {
      try
      {
        File.SetAttributes(doc.Location, FileAttributes.Normal);

        File.Delete(doc.Location);

        return DeleteDocumentFromLocalList(localDocList, doc, docEnv, args);
      }
      catch (Exception ex)
      {
        // An access failure on an already uploaded document still counts as success: the entry is
        // dropped and the user is told in the background. Other failures are rethrown.
        if (ex is UnauthorizedAccessException && doc.NewDocumentUploaded)
        {
          // If the file had already been uploaded then Windows is probably locking the file because it is still open in the client
          Log.Error(ex, doc.Info.Attributes.Name + " was not deleted with IOException exception.");

          DeleteDocumentFromLocalList(localDocList, doc, docEnv, args);

          _ = Task.Run(() => Delegates.ShowSingleErrorMessage("Your files were uploaded successfully, but ZentaNor does not have permission to remove the original local copy"));

          return true;
        }

        Log.Error(ex, doc.Info.Attributes.Name + " was not deleted.");
        throw;
      }
    }

    /// <summary>
    /// Drops the document's entry from the local list and saves the list; false when it was not
    /// in the list.
    /// </summary>
    private bool DeleteDocumentFromLocalList(LocalDocumentList localDocList, LocalDocument doc, string docEnv, dynamic args)
    {
      var removed = false;
      // ToList takes a snapshot so removals don't change the sequence being enumerated; every key
      // mapped to this instance is removed.
      foreach (var entry in localDocList.Documents.Where(entry => entry.Value == doc).ToList())
      {
        removed |= localDocList.Documents.TryRemove(entry.Key, out _);
      }

      // The list is saved even when nothing was removed.
      LocalDocumentList.Save();
      return removed;
    }
  }
}
