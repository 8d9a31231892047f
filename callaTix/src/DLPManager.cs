/*
 * Checks documents against two DLP rules on background tasks and, when either rule is not
 * permitted, marks the document prohibited and tracks it until its local file is closed. Once the
 * file is closed it uploads unsaved edits, checks the document in unless it is read-only, and
 * hands it to the RemoveDLPDocument delegate. Tracked documents sit in a concurrent dictionary
 * that a 5 second timer polls. InitDLPManager must run first, since it creates that dictionary and
 * the timer. A tick that finds the list empty stops the timer, and adding a document restarts it,
 * with _timerLock and _timerIsRunning keeping the two in step.
 */
using callaTix.Models;
using ZentaNorRestAPIClient;
using ZentaNorRestAPIClient.Models;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace callaTix
{
    public static class DLPManager 
    {
        private static System.Timers.Timer _timer;
        private static LocalDocumentList _localDocumentList;
        /// <summary>
        /// Overwritten by every StartTrackingDocumentState call; each timer tick passes these
        /// latest values to every closed document it handles.
        /// </summary>
        private static API _api;

        /// <summary>
        /// Written under _timerLock everywhere except the first set in InitDLPManager, so it stays
        /// in step with the timer's real state.
        /// </summary>
        private static bool _timerIsRunning;
        private static readonly object _timerLock = new object();
        /// <summary>
        /// Keyed by CreateDocumentKey(EnvId, DocNum, Version). A document is added 2 s after
        /// tracking starts and is removed when a tick finds it closed.
        /// </summary>
        private static ConcurrentDictionary<string, LocalDocument> _trackingList { get; set; }
       
        public static DeleteDLPDocument RemoveDLPDocument { get; set;}
        public delegate bool DeleteDLPDocument(LocalDocument doc, LocalDocumentList localDocumentList);

        /// <summary>
        /// Each step runs only while its field is still null, so later calls keep the first
        /// delegate, list and timer. Nothing else creates _trackingList or _timer, which
        /// StartTrackingDocumentState and the tick both use.
        /// </summary>
        public static void InitDLPManager(DeleteDLPDocument delegateMethod)
        {
            if (RemoveDLPDocument == null) {
                RemoveDLPDocument = delegateMethod;
            };

            if (_trackingList == null) { 
                _trackingList = new ConcurrentDictionary<string, LocalDocument>();
            };
          
            if (_timer == null) {
                _timer = new System.Timers.Timer();
                _timer.Interval = 5000; //5 seconds
                _timer.Elapsed += AnalyzeDocumentsState;
                // The timer starts at once; if nothing is tracked yet, the first tick stops it
                // again.
                _timer.Enabled = true;
                _timerIsRunning = true;
            };
        }

        /// <summary>
        /// Returns without waiting; CheckDLPRules catches and logs its own exceptions on the
        /// background task.
        /// </summary>
        public static void StartTrackingChangesIfNeeded(LocalDocument doc, LocalDocumentList localDocList, API api) {
            
            Task task = new Task(() =>{ 
                CheckDLPRules(doc, localDocList, api); 
            }); 
            task.Start();
        }

        private static void CheckDLPRules(LocalDocument doc, LocalDocumentList localDocList, API api)
        {
            string docEnvId = doc.Info.DocId;
            string repId = doc.Info.Locations?.Repositories?.FirstOrDefault()?.Guid;

            // A document without a DocId cannot be checked, so it is never tracked.
            if (string.IsNullOrEmpty(docEnvId))
            {
                return;
            }

            try
            {
                if (string.IsNullOrEmpty(repId))
                {
                    Log.Debug("DLP Manager found missed repository ID, will make a call to get it");
                    // The lookup id is "DocId|DocNum", e.g. "abc|42", and the Locations attribute
                    // is what supplies the repository Guid.
                    var optionalAttrList = OptionNames
                        .ToNames(OptionalAttributes.StandardAttributes | OptionalAttributes.StatusAttributes | OptionalAttributes.Versions | OptionalAttributes.Locations);
                    var locations = api.document.GetDocumentInfo(string.Format("{0}|{1}", doc.Info.DocId, doc.Info.DocNum), optionalAttrList).Result.Locations;
                    repId = locations?.Repositories?.FirstOrDefault()?.Guid;
                }

                // .Result blocks this background task until each answer arrives; a failed call
                // surfaces as an AggregateException and is caught below.
                DLPResponse downloadRule = api.dlp.CheckDLPRule(docEnvId, repId, "06b5b170-603d-41d1-8f44-f785731ed0b7").Result;
                DLPResponse contentEchoRule = api.dlp.CheckDLPRule(docEnvId, repId, "e8fe4bef-6408-4048-a108-b2ffd7464908").Result;

                bool downloadAllowed = downloadRule.RulePermitted;
                bool contentEchoAllowed = contentEchoRule.RulePermitted;

                // Either prohibition is enough: a document whose download is permitted but whose
                // echo is not is still tracked.
                if (!downloadAllowed || !contentEchoAllowed)
                {
                    Log.Debug("{document} DLPManager detected as dlp download or dlp echoing prohibited and start tricking it", doc.Location);
                    StartTrackingDocumentState(doc, localDocList, api);
                    
                    // HandleClosedDocument skips documents whose flag is false, so this flag is
                    // what lets a tracked document be removed once it is closed.
                    doc.DLPProhibited = true;
                    LocalDocumentList.Save();
                }
            }
            catch (Exception ex)
            {
                Log.Error("DLPManager failed to check rules, exeption:" + ex.ToString());
            }
                    

        }

   
        /// <summary>
        /// Records the API and list for the timer, rejects a key that is already tracked, and adds
        /// the document on a thread-pool task. The duplicate check runs before the delay, so when
        /// two calls arrive within 2 s both pass it and TryAdd keeps only the first.
        /// </summary>
        private static void StartTrackingDocumentState(LocalDocument doc, LocalDocumentList localDocList, API api) 
        {
            _api = api;
            _localDocumentList = localDocList;

            var key = LocalDocumentList.CreateDocumentKey(doc.EnvId, doc.DocNum, doc.Version);
            if (_trackingList.ContainsKey(key))
            {
                Log.Error("Document is already tracking by DLPManager");
                return;
            }

            //add doc after delay, need some time for remove thread to set unssaved changes
            Log.Debug("Adding document before delay - key:", key);
            Task.Run(() =>
            {
                Thread.Sleep(2000);

                Log.Debug("Adding document now - key:", key);
                // Under the lock a tick can't stop the timer between the add and the check.
                lock (_timerLock)
                {
                    _trackingList.TryAdd(key, doc);

                    // Covers the case where a tick found the list empty and stopped the timer
                    // before this add.
                    if (!_timerIsRunning){
                        Log.Debug("DLPManager started timer");
                        _timer.Start();
                        _timerIsRunning = true;
                    }
                }
            });   
        }

        /// <summary>
        /// Sends the local file back as the same version (newVersion is false), with the echo flag
        /// taken from ContentServerSupported or false when Status is null. Returns false on any
        /// exception and true otherwise.
        /// </summary>
        private static async Task<bool> HandleUnsavedChanges(LocalDocument doc, API api) 
        {
            var echo = doc.Info.Status?.ContentServerSupported ?? false;
            var newVersion = false;
            
            // A file that can't be opened fails the upload too.
            try
            {
                using (FileStream stream = new FileStream(doc.Location, FileMode.Open, FileAccess.Read))
                {
                    await api.document.PutDocument(stream, doc.EnvId, doc.Version, newVersion, null, echo);
                    Log.Debug("DLPManager uploaded unsaved changes to the web");               
                }
            }
            catch (Exception er)
            {
                Log.Debug("DLPManager failed to upload changes before deleting in document: {document}", doc.Location);
                Log.Debug(er.ToString());
                return false;
            }
            return true;

        }

        /// <summary>
        /// Timer tick. System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can
        /// overlap, and only the caller whose TryRemove succeeds handles a document.
        /// HandleClosedDocument is async void, so the tick does not wait for it.
        /// </summary>
        private static void AnalyzeDocumentsState(Object source, ElapsedEventArgs e) 
        {
            lock (_timerLock)
            {
                if (_trackingList.Count == 0) {
                    _timer.Stop();
                    _timerIsRunning = false;
                    Log.Debug("DLPManager stoped timer, there is no documents to track");
                    return;
                }
            }

            // A snapshot of the current entries; documents added during the loop wait for the next
            // tick.
            var trackingListCopy = new ConcurrentDictionary<string, LocalDocument>();

            foreach (KeyValuePair<string, LocalDocument> item in _trackingList)
            {
                trackingListCopy.TryAdd(item.Key, item.Value);
            }

            foreach (KeyValuePair<string, LocalDocument> item in trackingListCopy)
            {
                LocalDocument doc = item.Value;
                // FileIsOpen returns false for a missing file, so a deleted file counts as closed
                // and leaves tracking here.
                var isOpen = DocumentFunctions.FileIsOpen(doc.Location);

                // A closed document leaves the list while it is handled, so no later tick handles it
                // again meanwhile.
                if (!isOpen && _trackingList.TryRemove(item.Key, out doc)){
                    
                    HandleClosedDocument(doc, _api, _localDocumentList);
                }
            }
        }

        /// <summary>
        /// Runs three steps in order: upload, check-in, delete. The caller has already removed the
        /// document's key, so each early return ends its tracking unless it is tracked again.
        /// </summary>
        private async static void HandleClosedDocument(LocalDocument document, API api, LocalDocumentList localDocList)
        {   
            Log.Debug("DLPManager successfully detected document close {document} ", document.Location);

            if (!File.Exists(document.Location) || document.DLPProhibited == false)
            {
                Log.Debug("DLPManager started delete wrong file, timer will be disposed");
                return;
            }

            var isSuccessUpload = true;
            //1 - make upload unsaved changes before delete file from echo folder, we need it to not lose changes if we proceed to make echo
            if (DocumentFunctions.NeedsUpload(document))
            {
                Log.Debug("DLPManager found unsaved changes to upload in document: {document} ", document.Location);
                isSuccessUpload = await HandleUnsavedChanges(document, api);
            }

            // The key was removed by the tick, so the duplicate check passes and the document
            // comes back after the 2 s delay, to be tried again when next found closed.
            if (!isSuccessUpload)
            {
                Log.Debug("DLPManager failed to upload changes and skiped delete of DLP file: {document} ", document.Location);
                StartTrackingDocumentState(document, localDocList, api);
                return;
            }

            // Read-only copies skip check-in; a failed check-in is only logged and deletion still
            // goes ahead.
            if (!document.ReadOnly)
            {
                try
                {
                    //2 - check in first
                    await api.document.CheckInDocument(document.EnvId);
                    Log.Debug("DLPManager checked in document before deleting from echo folder");
                }

                catch (Exception er)
                {
                    Log.Debug("DLPManager failed to checkin in document before deleting from echo folder");
                    Log.Debug(er.ToString());
                    
                }
            }
            
            //3- delete document from echo folder
            RemoveDLPDocument(document, localDocList);
            // The tick already removed this key; removing it again drops any entry re-added for
            // the same key while this handler was awaiting.
            var key = LocalDocumentList.CreateDocumentKey(document.EnvId, document.DocNum, document.Version);
            _trackingList.TryRemove(key, out _);
      
        }
    }
}
