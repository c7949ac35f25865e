/*
 * Builds a queue of page changes by comparing a downloaded price update checklist with the pages
 * in the local database, then applies that queue by deleting, downloading, storing, archiving and
 * keyword-indexing documents. LoadPendingUpdatePages() starts a CheckList load, and its OnLoaded
 * callback logs the result and calls LoadPendingUpdatePages(checklist), which fills and sorts
 * SyncLogItems and raises OnPendingUpdateLoaded. Run is started through UpdateBackgroundWorker and
 * walks that list. For each item it calls RunNext, which downloads the document and passes the
 * bytes to RunPage. Progress goes both to the worker and to this class's own events, and each
 * stage is written to SyncEventLog. The load and the run both switch the thread culture to
 * CultureManagement.DefaultCultureInfo and put it back when they end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using System.Globalization;

using obdaLor.Model.Common;
using obdaLor.Model.DataAccess;
using obdaLor.Model.DataAccess.SqlCeData.Database;
using obdaLor.Model.DataAccess.SqlCeData.Database.SyncLog;
using obdaLor.Model.DataAccess.SqlCeData.Database.Documents;
using static obdaLor.Model.Documents.xpsPage;
using obdaLor.Model.Documents;

using static obdaLor.Model.Common.Helpers;

namespace obdaLor.Model.Sync
{
    public class Synchronize : NotificationEntity
    {

        #region Enum
        /// <summary>
        /// Run state of a single queue item, carried in RunEventArgs.Status. Run sets only Running
        /// and UserAborted.
        /// </summary>
        public enum Status
        {
            Empty,
            Running,
            Completed,
            Error,
            UserAborted
        }
        #endregion

        #region Event Handlers
        public delegate void PendingUpdateLoadedEventHandler();
        public event PendingUpdateLoadedEventHandler OnPendingUpdateLoaded;
        private void RaiseOnPendingUpdateLoaded()
        {
                // The delegate is copied to a local before the null check, so a handler that
                // unsubscribes on another thread between the check and the call cannot leave a
                // null to invoke. The other Raise methods follow the same pattern.
                PendingUpdateLoadedEventHandler handler = OnPendingUpdateLoaded;
                if (handler != null) { handler(); }
        }

        /// <summary>
        /// Payload of the begin and end events. For the end event raised by RunExit, Result holds
        /// the run's summary message as a string.
        /// </summary>
        public class UpdateEventArgs
        {
            public Object Result { get; set; }
        }
        public delegate void OnBeginRunUpdateEventHandler(UpdateEventArgs e);
        public event OnBeginRunUpdateEventHandler OnBeginRunUpdate;
        private void RaiseOnBeginRunUpdate(UpdateEventArgs args)
        {
            OnBeginRunUpdateEventHandler handler = OnBeginRunUpdate;
            if (handler != null) { handler(args); }
        }

        /// <summary>
        /// Per-item progress payload. Counter is the 1-based position of the item among Count
        /// queued items. Result is set to false only when the run is aborted and otherwise stays
        /// null.
        /// </summary>
        public class UpdateProgressEventArgs
        {
            public int Count { get; set; }
            public int Counter { get; set; }
            public Object Result { get; set; }
            public SyncLogItem Item { get; set; }
        }
        public delegate void OnProgressRunUpdateEventHandler(UpdateProgressEventArgs e);
        public event OnProgressRunUpdateEventHandler OnProgressRunUpdate;
        private void RaiseOnProgressRunUpdate(UpdateProgressEventArgs args)
        {
            OnProgressRunUpdateEventHandler handler = OnProgressRunUpdate;
            if (handler != null) { handler(args); }
        }

        public delegate void OnEndRunUpdateEventHandler(UpdateEventArgs e);
        public event OnEndRunUpdateEventHandler OnEndRunUpdate;
        private void RaiseOnEndRunUpdate(UpdateEventArgs args)
        {
            OnEndRunUpdateEventHandler handler = OnEndRunUpdate;
            if (handler != null) { handler(args); }
        }
        #endregion

        /// <summary>
        /// Replaced by a new CheckList on every parameterless LoadPendingUpdatePages call, so it
        /// always refers to the most recent load.
        /// </summary>
        public CheckList UpdateChecklist;

        #region Pending Update Methods
        public void LoadPendingUpdatePages()
        {
            // The proxy is copied and the handler is attached before Load, so a load that finishes
            // at once still goes through the proxy and still reaches OnCheckListLoaded.
            UpdateChecklist = new CheckList(_dataCore.eService, _dataCore.ePriceRegion);
            UpdateChecklist.Proxy = this.Proxy;
            UpdateChecklist.OnLoaded += new CheckList.LoadedEventHandler(OnCheckListLoaded);
            UpdateChecklist.Load();
        }

        private void OnCheckListLoaded()
        {
            // Without a connection the checklist result is neither logged nor compared, and the
            // pending-update event tells it as the error.
            if (!InternetCS.IsConnectedToInternet())
            {
                // Returning here leaves SyncLogItems as it was, so listeners may still see the
                // queue from an earlier load together with this error.
                LastError = new WebException(string.Format("Price update checklist did not load because {0} is not connected to the internet.", NetworkBrowser.FullComputerName()));
                SyncEventLog.WriteUpdateInfo(_dataCore.eService, _dataCore.ePriceRegion, LastError.Message);
                RaiseOnPendingUpdateLoaded();
                return;
            }

            // A checklist error is only logged. The comparison below still runs with whatever
            // Pages the checklist holds, and an empty list ends at the zero-page check.
            if (UpdateChecklist.LastError != null)
            {
                SyncEventLog.WriteUpdateError(_dataCore.eService, _dataCore.ePriceRegion, "Price update checklist failed to load.", UpdateChecklist.LastError);
            }
            else
            {
                string msg = string.Format("Price update checklist downloaded from {0}.", UpdateChecklist.Uri) + Environment.NewLine;
                msg += string.Format("Checklist Ver: {0}.", UpdateChecklist.Version) + Environment.NewLine;
                msg += string.Format("Checklist Date: {0}.", UpdateChecklist.Date) + Environment.NewLine;
                msg += string.Format("Checklist Size: {0} documents.", UpdateChecklist.Documents);
                SyncEventLog.WriteUpdateInfo(_dataCore.eService, _dataCore.ePriceRegion, msg);
            }
            LoadPendingUpdatePages(UpdateChecklist);
        }

        private CultureInfo savedCulture;
        /// <summary>
        /// Rebuilds SyncLogItems from scratch in four passes. First, local pages whose stored
        /// document is empty are queued as LocalPageEmpty. Next, local pages absent from the
        /// checklist are queued as Delete. Then checklist pages already held locally get the flag
        /// chosen by ApplySyncRules. Finally, checklist pages not held locally are queued as Add.
        /// Errors are caught, stored in LastError and logged. The finally block always restores the
        /// culture, sorts the list and raises OnPendingUpdateLoaded, even after the early return.
        /// </summary>
        public void LoadPendingUpdatePages(CheckList checklist)
        {
            try
            {
                // The culture is switched to the default one for the date comparisons and
                // formatting below, then restored in finally. savedCulture is a field shared with
                // Run, so the two must not overlap on one instance.
                savedCulture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = CultureManagement.DefaultCultureInfo;
                
                SyncLogItems.Clear();

                List<PageItem> remoteContentPages = checklist.Pages;


                // if no remote pages were found. The finally block tells the listeners.
                if (remoteContentPages.Count == 0)
                {
                    // Returning before the delete pass means an empty checklist never queues
                    // Delete items, so local pages are not removed because nothing came back.
                    return;
                }

                // Get all local pages
                List<DocumentItem> localContentPages = _dataCore.Database.Pages();

                // Load the pages which are emply on this system, need to be updated anyway.
                List<string> EmptyPages = _dataCore.EmptyPagesDocumentBytes();
                foreach (string emptyPageNumber in EmptyPages)
                {
                    // The probe DocumentItem carries only Number. A match therefore depends on
                    // DocumentItem's own equality, and unlike the later passes the number is not
                    // trimmed or upper-cased here.
                    int localContentIndex = localContentPages.IndexOf(new DocumentItem() { Number = emptyPageNumber });

                    if (localContentIndex != -1)
                    {
                        DocumentItem localContentPage = localContentPages[localContentIndex];
                        // No PageItem is set on this item. RunNext reads the full page from the
                        // database when the item is processed.
                        SyncLogItem item = new SyncLogItem()
                        {
                            FileDate = localContentPage.FileDate,
                            Flag = SyncLogItem.SyncLogItemFlag.LocalPageEmpty,
                            ID = localContentPage.ID,
                            MailingDate = localContentPage.MailingDate,
                            MailingNumber = localContentPage.MailingNumber,
                            PageComment = localContentPage.Comment,
                            PageDate = localContentPage.Date,
                            EffectiveDate = localContentPage.EffectiveDate,
                            PageNumber = localContentPage.Number,
                            PageTitle = localContentPage.Title,
                            ReplacementDate = localContentPage.ReplacementDate,
                            Section = localContentPage.Section,
                            Source = SyncLogItem.SyncLogItemSource.WebChecklist,
                            SyncDate = DateTime.Now
                        };
                        // The list is checked before adding because one page can qualify in more
                        // than one pass. Whether two items count as duplicates depends on
                        // SyncLogItem's equality.
                        if (!SyncLogItems.Contains(item))
                        {
                            SyncLogItems.Add(item);
                        }
                    }
                }


                // Let's find out pahes those needs to be deleted.
                foreach (DocumentItem localContentPage in localContentPages)
                {
                    try
                    {
                        // The comparison ignores surrounding spaces and letter case, so a local "
                        // a12 " matches a remote "A12". A null number throws inside this try, and
                        // the catch then skips that page, so it is not queued for deletion.
                        if (remoteContentPages.FindIndex(page => page.Page.Trim().ToUpper() == localContentPage.Number.Trim().ToUpper()) < 0)
                        {
                            SyncLogItem item = new SyncLogItem()
                            {
                                FileDate = localContentPage.FileDate,
                                Flag = SyncLogItem.SyncLogItemFlag.Delete,
                                ID = localContentPage.ID,
                                MailingDate = localContentPage.MailingDate,
                                MailingNumber = localContentPage.MailingNumber,
                                PageComment = localContentPage.Comment,
                                PageDate = localContentPage.Date,
                                EffectiveDate = localContentPage.EffectiveDate,
                                PageNumber = localContentPage.Number,
                                PageTitle = localContentPage.Title,
                                ReplacementDate = localContentPage.ReplacementDate,
                                Section = localContentPage.Section,
                                Source = SyncLogItem.SyncLogItemSource.WebChecklist,
                                SyncDate = DateTime.Now
                            };
                            if (!SyncLogItems.Contains(item))
                            {
                                SyncLogItems.Add(item);
                            }
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }

                // Let's find out pahes those are newly added and needs to be inserted into database or needs to be updated into database.
                foreach (PageItem remotePageItem in remoteContentPages)
                {
                    // Uses the same trimmed, upper-cased comparison as the delete pass, so each
                    // remote page is treated either as an existing page or as a new one, never
                    // both.
                    int localContentIndex = localContentPages.FindIndex(p => p.Number.Trim().ToUpper() == remotePageItem.Page.Trim().ToUpper());
                    if (localContentIndex > -1)
                    {
                        DocumentItem localContentPage = localContentPages[localContentIndex];
                        // NoChange pages are left out of the queue entirely. Queued items copy
                        // their fields from the remote page and keep it in PageItem, which RunNext
                        // and RunPage later fill and store.
                        SyncLogItem.SyncLogItemFlag flag = ApplySyncRules(localContentPage, remotePageItem);
                        if (flag != SyncLogItem.SyncLogItemFlag.NoChange)
                        {
                            SyncLogItem item = new SyncLogItem()
                            {
                                FileDate = remotePageItem.FileDate,
                                Flag = flag,
                                ID = remotePageItem.ID,
                                MailingDate = remotePageItem.MailingDate,
                                MailingNumber = remotePageItem.Mailing,
                                PageComment = remotePageItem.Comment,
                                PageDate = remotePageItem.Date,
                                EffectiveDate = remotePageItem.EffectiveDate,
                                PageNumber = remotePageItem.Page,
                                PageTitle = remotePageItem.Title,
                                ReplacementDate = remotePageItem.ReplacementDate,
                                Section = remotePageItem.Section,
                                Source = SyncLogItem.SyncLogItemSource.WebChecklist,
                                SyncDate = DateTime.Now,
                                PageItem = remotePageItem
                            };
                            if (!SyncLogItems.Contains(item)) { SyncLogItems.Add(item); }
                        }
                    }
                    else // This page item does not exists in our database. We just need to mark it as new
                    {
                        SyncLogItem item = new SyncLogItem() {
                                FileDate = remotePageItem.FileDate,
                                Flag = SyncLogItem.SyncLogItemFlag.Add,
                                ID = remotePageItem.ID,
                                MailingDate = remotePageItem.MailingDate,
                                MailingNumber = remotePageItem.Mailing,
                                PageComment = remotePageItem.Comment,
                                PageDate = remotePageItem.Date,
                                EffectiveDate = remotePageItem.EffectiveDate,
                                PageNumber = remotePageItem.Page,
                                PageTitle = remotePageItem.Title,
                                ReplacementDate = remotePageItem.ReplacementDate,
                                Section = remotePageItem.Section,
                                Source = SyncLogItem.SyncLogItemSource.WebChecklist,
                                SyncDate = DateTime.Now,
                                PageItem = remotePageItem 
                            };
                        if (!SyncLogItems.Contains(item))
                        {
                            SyncLogItems.Add(item);
                        }
                    }
                }
                // SyncLogItems.Count includes LocalPageEmpty, Delete, changed and new items.
                if (SyncLogItems.Count > 0)
                {
                    SyncEventLog.WriteUpdateInfo(_dataCore.eService, _dataCore.ePriceRegion, string.Format("Price update checklist loaded. {0} documents ready for updating.", SyncLogItems.Count));
                }
                else
                {
                    SyncEventLog.WriteUpdateInfo(_dataCore.eService, _dataCore.ePriceRegion, "Price update checklist was loaded. No database updates required.");
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
                SyncEventLog.WriteUpdateError(_dataCore.eService, _dataCore.ePriceRegion, "Price update checklist failed to load.", LastError);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = savedCulture;
                // Sorting happens in finally, so the order Run processes items in comes from
                // SyncLogItem's comparison, even when loading stopped early or failed.
                SyncLogItems.Sort();
                RaiseOnPendingUpdateLoaded();
            }
        }
        #endregion

        #region Run Methods

        /// <summary>
        /// Applied to each new CheckList and to the WebClient created at the start of each Run.
        /// Changing it during a run does not affect that run's downloads.
        /// </summary>
        public WebProxy Proxy { get; set; }

        /// <summary>
        /// Per-item state shared with RunNext and RunPage. RunPage is public but reads runItem, so
        /// it needs Run to have set the current item first.
        /// </summary>
        int runItemIndex;
        int runItemCount;
        SyncLogItem runItem;
        /// <summary>
        /// Processes SyncLogItems in order. The item count is fixed before the loop. Cancellation
        /// is checked only between items, so a download in progress runs to the end. Each item ends
        /// Completed, Ignored, Failed or Error. After the loop the pages cache is cleared, a
        /// summary is logged, a final progress event reports Counter equal to Count, and RunExit
        /// restores the culture and raises the end event.
        /// </summary>
        public void Run()
        {
            SyncEventLog.WriteUpdateInfo(_dataCore.eService, _dataCore.ePriceRegion, string.Format("Price update started. {0} documents in queue.", SyncLogItems.Count));

            RaiseOnBeginRunUpdate(new UpdateEventArgs());

            // A new WebClient is created on every run. RunNext uses this field, so RunNext only
            // works once Run has set it.
            _webClient = new WebClient();
            if (Proxy != null)
            {
                _webClient.Proxy = Proxy;
            }
            savedCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureManagement.DefaultCultureInfo;
            RemoteFileManager remoteFileManager = new RemoteFileManager(_dataCore.eService, _dataCore.ePriceRegion);

            // items is the same list as SyncLogItems, not a copy. runItemCount freezes its length,
            // and the loop indexes SyncLogItems directly.
            List<SyncLogItem> items = SyncLogItems;
            runItemCount = items.Count;
            

            // An empty queue ends at once: RunExit restores the culture and tells the end.
            if (runItemCount == 0) { this.RunExit("Price update completed. No documents in queue."); return; }

            // _progressCounter is post-incremented once for each item reached, including an
            // aborted item, so after the loop _progressCounter - 1 is the number of items visited.
            // For example, cancelling while the third of ten items is being prepared reports ten
            // pending and three counted.
            _progressCounter = 1;
            _progressCount = items.Count;

            int errorCounter = 0;
            bool aborted = false;
            for (int i = 0; i < runItemCount; i++)
            {
                RunEventArgs args = new RunEventArgs();
                try
                {
                    runItemIndex = i;
                    runItem = SyncLogItems[runItemIndex];

                    args.Count = _progressCount;
                    args.Counter = _progressCounter++;
                    args.Item = runItem;

                    args.Status = Status.Running;
                    if (UpdateBackgroundWorker.CancellationPending)
                    {
                        args.Status = Status.UserAborted;
                    }

                    // Marks the item reached as an aborted Error so listeners see why it stopped.
                    if (args.Status == Status.UserAborted)
                    {
                        aborted = true;
                        args.Item.UpdateResult = SyncLogItem.SyncLogItemUpdateResult.Error;
                        args.Item.UpdateException = new Exception("Update aborted.");
                        UpdateBackgroundWorker.ReportProgress(ProgressPercentCompleted, args);
                        // call our progress event
                        RaiseOnProgressRunUpdate(new UpdateProgressEventArgs() { Count = args.Count, Counter = args.Counter, Item = args.Item, Result = false });
                        // The item's progress is told here, not again in finally, and the end is told
                        // once, by RunExit after the loop.
                        break;
                    }

                    bool ret;
                    // Items already Completed or Ignored from an earlier run on the same list are
                    // counted as done without downloading again, so a second Run only repeats
                    // items that did not succeed.
                    if (runItem.UpdateResult == SyncLogItem.SyncLogItemUpdateResult.Completed || runItem.UpdateResult == SyncLogItem.SyncLogItemUpdateResult.Ignored) { ret = true; }
                    else { ret = RunNext(); }
                    if (ret)
                    {
                        args.Item.UpdateResult = SyncLogItem.SyncLogItemUpdateResult.Completed;
                        _dataCore.LastUpdate = DateTime.Now;
                    }
                    else
                    {
                        int retryCount;
                        // Only a WebException leads to retries. This includes the exception
                        // RunNext throws for an empty download. With the first attempt and retries
                        // 1 to 4, a page gets up to five attempts. A success during a retry marks
                        // the item Ignored rather than Completed.
                        if (args.Item.UpdateException is WebException)
                        {
                            for (retryCount = 1; retryCount < 5; retryCount++)
                            {
                                ret = RunNext();
                                if (ret)
                                {
                                    args.Item.UpdateException = null;
                                    args.Item.UpdateResult = SyncLogItem.SyncLogItemUpdateResult.Ignored;
                                    break;
                                }
                            }
                            // retryCount reaches 5 only when the loop ran to the end without a
                            // success. A break leaves it at 4 or below, so a page saved on a retry
                            // is not marked Failed.
                            if (retryCount == 5) { args.Item.UpdateResult = SyncLogItem.SyncLogItemUpdateResult.Failed; }
                            
                        }
                        else
                        {
                            args.Item.UpdateResult = SyncLogItem.SyncLogItemUpdateResult.Error;
                        }
                    }
                }
                catch
                {
                    // RunNext and RunPage catch their own exceptions and record them on the item.
                    // This counter therefore counts only exceptions raised elsewhere in the try,
                    // such as by progress or event handlers, not items that ended in Error or
                    // Failed.
                    errorCounter++;
                }
                finally
                {
                    // The finally block reports progress for every item that was not aborted,
                    // including items whose handling threw.
                    if (!aborted)
                    {
                        UpdateBackgroundWorker.ReportProgress(ProgressPercentCompleted, args);
                        RaiseOnProgressRunUpdate(new UpdateProgressEventArgs() { Count = args.Count, Counter = args.Counter, Item = args.Item });
                    }

                    if (args.Exception != null)
                    {
                        RaiseOnEndRunUpdate(new UpdateEventArgs() { Result = args.Exception });
                    }
                }
            }
            // Cleared once after the loop has changed the database.
            _dataCore.PagesCache.Clear();

            string msg = (aborted ? "Price update aborted." : "Price update completed.") + Environment.NewLine;
            msg += string.Format("Documents pending: {0}", _progressCount) + Environment.NewLine;
            msg += string.Format("Documents updated: {0}", _progressCounter - 1) + Environment.NewLine;
            msg += string.Format("Errors: {0}", errorCounter) + Environment.NewLine;
            SyncEventLog.WriteUpdateInfo(_dataCore.eService, _dataCore.ePriceRegion, msg);
            // Reports Counter equal to Count so a progress display reaches its end even when the
            // run was aborted.
            RaiseOnProgressRunUpdate(new UpdateProgressEventArgs() { Count = _progressCount, Counter = _progressCount });
            this.RunExit(msg);
            
        }
        public delegate void RunNextPageDelegate();

        WebClient _webClient;
        
        /// <summary>
        /// Runs one attempt for the current runItem and returns true on success. Failures are
        /// stored in runItem.UpdateException instead of being thrown. Resetting the exception and
        /// result at the start lets each retry from Run begin clean. Delete items and items whose
        /// empty local page no longer exists finish without a download. Every other flag downloads
        /// the document and passes the bytes to RunPage.
        /// </summary>
        bool RunNext()
        {
            try
            {
                runItem.UpdateException = null;
                runItem.UpdateResult = SyncLogItem.SyncLogItemUpdateResult.Empty;

                // Succeeds without touching the database or the network.
                if (runItem.Flag == SyncLogItem.SyncLogItemFlag.NoChange)
                {
                    return true;
                }
                else if (runItem.Flag == SyncLogItem.SyncLogItemFlag.Delete)
                {
                    // get the existing page item
                    PageItem currentPageItem = _dataCore.Database.GetPageItem(runItem.PageNumber);

                    // get the existing archive (and mailing number) page item
                    PageItem currentArchivePageItem = _dataCore.Database.GetArchivePageItem(runItem.PageNumber);

                    // check if the existing page item is new (has a current date and mailing number) than the existing archive page item,
                    // or has no archive entry yet; if so, then insert db the page item to the archive
                    if (currentPageItem != null && (currentArchivePageItem == null || currentPageItem.FileDate > currentArchivePageItem.FileDate))
                    {
                        // The current page is archived before deletion only when it has no archive
                        // entry or its FileDate is later than the archived one's. This keeps the
                        // archive from gaining an older copy.
                        _dataCore.Database.InsertArchivePageItem(currentPageItem);
                    }

                    // Perform Page Item Delete.
                    _dataCore.Database.DeletePage(runItem.PageNumber);
                    // Keywords are removed together with the page so the search index does not
                    // point to a deleted page.
                    _dataCore.Database.DeleteKeywords(runItem.PageNumber);
                    return true;
                }
                else if (runItem.Flag == SyncLogItem.SyncLogItemFlag.LocalPageEmpty)
                {
                    // get the existing page item
                    PageItem currentPageItem = _dataCore.Database.GetPageItem(runItem.PageNumber);
                    if (currentPageItem != null)
                    {
                        // The queued item has no PageItem of its own, so the page read from the
                        // database supplies the object that is downloaded into and updated.
                        runItem.PageItem = currentPageItem;
                    }
                    else { return true; }
                }

                // The download address is rebuilt from the page number and section through the
                // RemoteFileManager created in the constructor, replacing any Uri the item already
                // had.
                runItem.PageItem.Uri = _remoteFileManager.PageUri(runItem.PageNumber, runItem.Section);

                byte[] docData = _webClient.DownloadData(runItem.PageItem.Uri);

                // The page data is invalid. We will not update it unless it is corrected.
                //
                if (docData.Length == 0)
                {
                    // Thrown as a WebException so that Run's retry loop also covers empty
                    // downloads.
                    throw new WebException("Remote document does not have any data in it.");
                }
                

                return RunPage(docData);
            }
            catch (WebException ex) {
                runItem.UpdateException = ex;
                return false; }
            catch (Exception ex)
            {
                runItem.UpdateException = ex;
                return false;
            }
            finally
            {
                // This clears the downloaded bytes after every attempt, successful or not, so the
                // queued items do not keep whole documents in memory. A Delete item has no PageItem.
                if (runItem.PageItem != null) { runItem.PageItem.DocData = new byte[0]; }
            }
        }

        /// <summary>
        /// Restores the culture and tells the end with the run's message.
        /// </summary>
        void RunExit(string message)
        {
            Thread.CurrentThread.CurrentCulture = savedCulture;
            // Run calls this on both of its exits, the empty queue and the end of the loop, so the
            // culture saved at the start of Run is restored each time.
            RaiseOnEndRunUpdate(new UpdateEventArgs() { Result = message });
        }

        /// <summary>
        /// Stores the downloaded bytes for runItem and rebuilds its keyword index, returning false
        /// when an insert or update reports failure or anything throws. The exception is kept on
        /// the item. An Add item is inserted directly. Any other item first loses its old keywords,
        /// then has the current database page archived if that page's mailing is not yet in the
        /// archive, and is then updated. Keyword indexing opens the bytes as a read-only package
        /// and inserts each trimmed phrase.
        /// </summary>
        public bool RunPage(byte[] docData)
        {
            try
            {
                // Its a new page.
                if (runItem.Flag == SyncLogItem.SyncLogItemFlag.Add)
                {
                    if (!_dataCore.Database.InsertPageItem(runItem.PageItem, docData))
                    {
                        return false;
                    }
                }
                else
                {
                    // Prepare page for update.
                    runItem.PageItem.DocData = docData;
                    // Old keywords are removed before the update so re-indexing below does not add
                    // a second copy of them.
                    _dataCore.Database.DeleteKeywords(runItem.PageItem.Page);

                    // get the existing page
                    PageItem currentPageItem = _dataCore.Database.GetPageItem(runItem.PageNumber);
                    if (currentPageItem != null)
                    {
                        // check the mailing number exists in the archive
                        Guid archiveId = _dataCore.Database.GetArchivePageMailingPageID(currentPageItem.Page, currentPageItem.Mailing);
                        // An empty Guid means no archive row exists for this page and mailing, so
                        // the version about to be overwritten is archived first. For example, a
                        // page on mailing 41 being replaced by mailing 42 is archived under 41
                        // once.
                        if (archiveId == Guid.Empty)
                        {
                            try
                            {
                                if (!_dataCore.Database.InsertArchivePageItem(currentPageItem))
                                {
                                    // An archive failure is recorded but does not stop the update.
                                    // RunPage can still return true, and Run then marks the item
                                    // Completed with this exception still attached.
                                    runItem.UpdateException = new Exception("Previous page was not archived.");
                                }
                            }
                            catch (Exception ex)
                            {
                                runItem.UpdateException = new Exception(string.Format("Previous page was not archived. {0}", ex.Message));
                            }
                        }

                    }

                    // Perform Page update.
                    if (!_dataCore.Database.UpdatePageItem(runItem.PageItem))
                    {
                        return false;
                    }
                }

                // Perform Keyword indexing
                MemoryStream ms = new MemoryStream(docData);
                try
                {
                    // The bytes are opened as a package in read-only mode, and the package and the
                    // stream are disposed in nested finally blocks, even when phrase extraction or
                    // a keyword insert throws.
                    Package package = Package.Open(ms, FileMode.Open, FileAccess.Read);
                    try
                    {
                        List<xpsPagePhrase> list = obdaLor.Model.Documents.Extensions.FixedPagePhrases(package, runItem.PageNumber);

                        foreach (xpsPagePhrase phrase in list)
                        {
                            _dataCore.Database.InsertKeyword(runItem.PageNumber, phrase.Content.Trim());
                        }
                    }
                    finally { if (package != null) { ((IDisposable)package).Dispose(); } }
                }
                finally { if (ms != null) { ms.Dispose(); } }
                return true;
            }
            catch (Exception ex)
            {
                runItem.UpdateException = ex;
                return false;
            }
        }
        
        /// <summary>
        /// Renders the page from args.Item.PageItem.DocData into bitmap bytes and stores them,
        /// inserting for Add items and updating for all others. It needs DocData to still hold the
        /// document, which RunNext empties after every attempt. Any failure is swallowed, leaving
        /// the image unchanged, and the page is closed in finally.
        /// </summary>
        void InsertPageBitmapImage(RunEventArgs args)
        {
            xpsPage page = null;
            try
            {
                page = new xpsPage(args.Item.PageNumber, args.Item.PageItem.DocData);
                byte[] bytes = page.BitmapImageBytes;
                args.Item.PageItem.ImageData = bytes;
                if (args.Item.Flag == SyncLogItem.SyncLogItemFlag.Add) { _dataCore.Database.InsertPageImage(args.Item.PageItem); }
                else { _dataCore.Database.UpdatePageImage(args.Item.PageItem); }
            }
            catch { return; }
            finally
            {
                if (page != null)
                    page.Close();

            }
        }
        private delegate void InsertPageBitmapImageDelegate(RunEventArgs args);

        /// <summary>
        /// Progress payload passed to UpdateBackgroundWorker.ReportProgress. Counter is the 1-based
        /// position of the item, and Item is the same SyncLogItem object Run is working on.
        /// </summary>
        public class RunEventArgs
        {
            public int Count { get; set; }
            public int Counter { get; set; }
            public Synchronize.Status Status { get; set; }
            public string Message { get; set; }
            public Exception Exception { get; set; }
            public SyncLogItem Item { get; set; }
        }

        #endregion


        /// <summary>
        /// Set by the connection check and by a failed comparison. Neither load path clears it
        /// first, so it can still hold an error from an earlier load.
        /// </summary>
        public Exception LastError { get; set; }

        public BackgroundWorker UpdateBackgroundWorker { get; set; }

        public Dispatcher AppDispatcher { get; set; }

        #region Class Constructors
        RemoteFileManager _remoteFileManager;
        public List<SyncLogItem> SyncLogItems = new List<SyncLogItem>();

        /// <summary>
        /// Writes to the Windows event log under the source name set in the constructor. Every load
        /// and run message goes through it.
        /// </summary>
        public EventLog SyncEventLog;

        DataCore _dataCore;

        /// <summary>
        /// Sets up the event log source, the RemoteFileManager that RunNext uses for download
        /// addresses, and a BackgroundWorker whose DoWork runs Run. Progress reporting and
        /// cancellation are enabled because Run calls ReportProgress and checks
        /// CancellationPending.
        /// </summary>
        public Synchronize(DataCore _dataCore)
        {
            SyncEventLog = new EventLog();
            SyncEventLog.Source = "welderia Price Update";

            this._dataCore = _dataCore;
            _remoteFileManager = new RemoteFileManager(_dataCore.eService, _dataCore.ePriceRegion);
            

            SyncLogItems = new List<SyncLogItem>();

            UpdateBackgroundWorker = new BackgroundWorker();
            UpdateBackgroundWorker.WorkerReportsProgress = true;
            UpdateBackgroundWorker.WorkerSupportsCancellation = true;
            UpdateBackgroundWorker.DoWork += new DoWorkEventHandler(RunWorkerDoWork);
        }

        public Synchronize(DataCore _dataCore, WebProxy _proxy) : this(_dataCore)
        {
            this.Proxy = _proxy;
        }
        #endregion

        /// <summary>
        /// Runs the whole update on the worker's thread. Events raised by Run therefore reach their
        /// handlers on that thread, not on the thread that started the worker.
        /// </summary>
        private void RunWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Run();
        }

        int _progressCounter;
        int _progressCount;
        private int ProgressPercentCompleted
        {
            // The ratio of items visited to total. For example, 3 of 12 gives 25 percent, assuming
            // Utils.Percent returns a 0 to 100 value. _progressCounter is already one ahead of the
            // items visited when progress is reported.
            get { return (int)Utils.Percent(_progressCounter - 1, _progressCount); }
        }

        /// <summary>
        /// Checks are made in a fixed order, and the first match wins. Only the calendar day of
        /// each date counts. A remote file from the same day as the local one, but a later hour, is
        /// not newer and falls through to the mailing check. If neither date is later, any
        /// difference in Version, in either direction, gives RemotePageVersionChanged. A remote
        /// page older by both dates with the same version gives NoChange.
        /// </summary>
        private SyncLogItem.SyncLogItemFlag ApplySyncRules(DocumentItem localDocumentItem, PageItem remotePageItem)
        {
            if (remotePageItem.FileDate.Date > localDocumentItem.FileDate.Date)
            {
                return SyncLogItem.SyncLogItemFlag.RemotePageNewer;
            }
            else
            {
                if (remotePageItem.MailingDate.Date > localDocumentItem.MailingDate.Date)
                {
                    return SyncLogItem.SyncLogItemFlag.RemotePageNewerMailing;
                }
                else
                {
                    if (remotePageItem.Version != localDocumentItem.Version)
                    {
                        return SyncLogItem.SyncLogItemFlag.RemotePageVersionChanged;
                    }
                }
            }
            return SyncLogItem.SyncLogItemFlag.NoChange;
        }
    }
}
