/*
 * Handles a request to open a downloaded document or attachment from the local document list. Open
 * builds a lookup key from the form fields and rejects entries that have no file location or a
 * prohibited extension. If the file is not already open, it sets the file's attributes from
 * openMode, records the open time, saves the list and launches the file. It then hands
 * DeleteDLPDocument to DLPManager as its delete callback and starts change tracking.
 */
namespace callaTix
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using Nancy;
	using callaTix.Models;
	using ZentaNorRestAPIClient;
	using Newtonsoft.Json;
	using Serilog;
	using Formatting = Newtonsoft.Json.Formatting;

	public sealed partial class DocumentModule : NancyModule
	{
		/// <summary>
		/// Opens a downloaded document.
		/// </summary>
		private object Open(object arg)
		{
			Log.Debug("Document Open call was received");

			// int.Parse throws when num is missing or not numeric.
			string docID = ((string)Request.Form.doc).Trim();
			string attachmentId = (string)Request.Form.attachmentId;
			int num = int.Parse(Request.Form.num);

			int openMode = Request.Form.openMode; // 1 = read only, anything else = read/write

			string key;
			// Without an attachment id, ver is required. With one, a missing ver becomes 0, so
			// attachment "a1" with no ver gets the key (docID, num, 0, "a1").
			if (string.IsNullOrWhiteSpace(attachmentId) == true)
			{
				int version = int.Parse(Request.Form.ver);
				key = LocalDocumentList.CreateDocumentKey(docID, num, version);
			}
			else
			{
				attachmentId = attachmentId.Trim();

				int version;
				if (Request.Form.ver == null)
				{
					version = 0;
				}
				else
				{
					version = int.Parse(Request.Form.ver);
				}

				key = LocalDocumentList.CreateAttachmentKey(docID, num, version, attachmentId);
			}

			LocalDocument document;
			if (LocalDocList.Documents.TryGetValue(key, out document) == false)
			{
				Log.Error("Document is not in the local document list");
				throw new ArgumentException("Document not in list");
			}

			// A listed entry with a blank location throws, while a prohibited extension returns
			// success=false instead.
			if (string.IsNullOrWhiteSpace(document.Location) == true)
			{
				Log.Error("Document is not downloaded, but is in local document list");
				throw new ArgumentException("Document not downloaded");
			}
			else if (HelperFunctions.EndsInProhibitedExtension(document.Location) == true)
			{
				Log.Error("Attempted to Open file with bad extension, file {location}", document.Location);
				return new { success = false };
			}

			// If the file is already open, the launch is skipped but the DLP tracking below still
			// runs.
			if (Delegates.IsOpen(document.Location) == false)
			{
				try
				{
					ProcessStartInfo startInfo = new ProcessStartInfo();

					startInfo.FileName = document.Location;
					startInfo.Verb = "";

					// SetAttributes replaces all existing attributes: openMode 1 sets ReadOnly and
					// any other value sets Normal.
					if(openMode == 1)
					{
						document.ReadOnly = true;

						File.SetAttributes(document.Location, FileAttributes.ReadOnly);
					}
					else
					{
						document.ReadOnly = false;

						File.SetAttributes(document.Location, FileAttributes.Normal);
					}
					// We assume the set attribute will work because otherwise the open will fail.

					// Log the open time.
					document.Opened = DateTime.UtcNow;
					// The open time is saved before launching, so it persists even if
					// Process.Start throws.
					LocalDocumentList.Save();

					Process.Start(startInfo);
				}
				catch(Exception e)
				{
					// Failures are shown and logged but not rethrown, so the method still returns
					// success=true.
					Delegates.ShowErrorMessage(e.Message);

					Log.Error("Unable to open document {location} with exception: {exception}\nStackTrace: {stack}",
							  document.Location, e.Message, e.StackTrace);
				}
			}

			// Initialize the DLPManager
			DLPManager.InitDLPManager(DeleteDLPDocument);

			// Start tracking changes to the document if needed.
			DLPManager.StartTrackingChangesIfNeeded(document, LocalDocList, Api);
			Log.Debug("Document Open call succeeded");
			return new { success = true };
		}

		/// <summary>
		/// Any exception from DeleteDocument is turned into a false result.
		/// </summary>
		private bool DeleteDLPDocument(LocalDocument document, LocalDocumentList localDocList)
		{
			dynamic key = new
			{
				document.DocNum,
				document.Version,
			};

			try
			{
				return DeleteDocument(localDocList, document, document.EnvId, key);
			}
			catch
			{
				return false;
			}
		}
	}
}
