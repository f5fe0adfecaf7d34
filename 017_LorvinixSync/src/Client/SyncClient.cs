using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Json;
using Sytato.Utility.Logging;
using Sytato.Utility.Threading;
using Lorvinix.UserEvents.Manager;

namespace Lorvinix.Sync.Client
{
    /// <summary>
    /// A full-featured sync client.
    /// </summary>
    public sealed class SyncClient
    {
        private static readonly Logger Log = LogManager.GetLogger("SyncClient");
        private const int c_maxUploadLoopCount = 10;
        private const int c_maxItemsPerSubmit = 100;
        private const int c_maxBytesPerSubmit = 250000;
        private readonly ISyncClientRepository m_repository;
        private readonly ISyncService m_service;
        private readonly bool m_canPatch;
        private readonly TimeSpan? m_syncUploadDelay;
        private readonly int? m_maxItemsPerSubmit;
        private readonly UserEventManager m_userEventManager;
        private readonly string m_userEventName;
        private readonly List<SyncMilestone> m_uploadedItemMilestones;
        private readonly object m_syncStageLock;
        private SyncStage m_syncStage;
        private bool m_beganSync;
        private bool m_isConnected;
        private EventHandler m_syncUploadRequested;
        private EventHandler m_syncDownloadRequested;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncClient"/> class.
        /// </summary>
        /// <param name="repository">The repository of sync items that are to be synchronized.</param>
        /// <param name="service">The remote service with whom to synchronize.</param>
        public SyncClient(ISyncClientRepository repository, ISyncService service)
            : this(repository, service, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncClient"/> class.
        /// </summary>
        /// <param name="repository">The repository of sync items that are to be synchronized.</param>
        /// <param name="service">The remote service with whom to synchronize.</param>
        /// <param name="settings">The sync client settings.</param>
        public SyncClient(ISyncClientRepository repository, ISyncService service, SyncClientSettings settings)
        {
            m_repository = repository;
            m_service = service;
            m_canPatch = repository.SupportsPatching();
            m_uploadedItemMilestones = new List<SyncMilestone>();
            m_syncStageLock = new object();

            if (settings != null)
            {
                m_syncUploadDelay = settings.SyncUploadDelay;
                m_maxItemsPerSubmit = settings.MaxItemsPerSubmit;
                m_userEventManager = settings.UserEventManager;
                m_userEventName = settings.UserEventName;
            }
        }

        /// <summary>
        /// Gets the upload delay for this <see cref="SyncClient"/>.
        /// </summary>
        public TimeSpan? SyncUploadDelay { get { return m_syncUploadDelay; } }

        /// <summary>
        /// Occurs when sync upload is requested.
        /// </summary>
        /// <remarks>Upon subscribing, the event is started; upon unsubscribing, the event is stopped.</remarks>
        public event EventHandler SyncUploadRequested
        {
            // The repository handler is attached only when the first subscriber is added and
            // detached when the last one leaves, so modifications are watched only while someone
            // is listening.
            add
            {
                if (m_syncUploadRequested == null)
                    m_repository.ItemModified += RepositoryOnItemModified;
                m_syncUploadRequested += value;
            }

            remove
            {
                m_syncUploadRequested -= value;
                if (m_syncUploadRequested == null)
                    m_repository.ItemModified -= RepositoryOnItemModified;
            }
        }

        /// <summary>
        /// Occurs when sync download is requested.
        /// </summary>
        /// <remarks>Upon subscribing, the event is started; upon unsubscribing, the event is stopped.</remarks>
        public event EventHandler SyncDownloadRequested
        {
            add
            {
                // Notifications are watched only when both a manager and an event name were
                // configured. The same test guards detaching, so add and remove always stay
                // paired.
                if (m_syncDownloadRequested == null &&
                    m_userEventManager != null && !string.IsNullOrEmpty(m_userEventName))
                {
                    m_userEventManager.Updated += UserEventManagerOnUpdated;
                }
                m_syncDownloadRequested += value;
            }

            remove
            {
                m_syncDownloadRequested -= value;
                if (m_syncDownloadRequested == null &&
                    m_userEventManager != null && !string.IsNullOrEmpty(m_userEventName))
                {
                    m_userEventManager.Updated -= UserEventManagerOnUpdated;
                }
            }
        }

        /// <summary>
        /// Synchronizes this <see cref="SyncClient"/>.
        /// </summary>
        /// <param name="purpose">The sync purpose.</param>
        /// <param name="state">A <see cref="IWorkState"/> object that can be used to cancel the operation.</param>
        /// <returns>A <see cref="SyncClientSyncResult"/> object.</returns>
        public SyncClientSyncResult Sync(SyncPurpose purpose, IWorkState state)
        {
            var stopwatch = Stopwatch.StartNew();
            SyncClientSyncResult result;

            while (true)
            {
                // These flags tell the finally block which cleanup to run. They are reset on every
                // pass because a server-ID restart loops back here.
                m_beganSync = false;
                m_isConnected = false;

                lock (m_syncStageLock)
                {
                    // Only one sync can run at a time. The stage is set under the lock so that a
                    // change notification arriving during startup sees AboutToSync and is
                    // suppressed.
                    if (m_syncStage != SyncStage.NotSyncing)
                        throw new InvalidOperationException("SyncClient is already syncing.");

                    m_syncStage = SyncStage.AboutToSync;
                }

                result = new SyncClientSyncResult();

                try
                {
                    Log.Debug("Starting sync.");

                    m_repository.BeginSync();
                    m_beganSync = true;

                    var retryErrors = SyncPurposeUtility.ShouldRetryErrors(purpose);
                    if (!retryErrors)
                    {
                        // When errors are not retried, the items already in error are counted up
                        // front so the result still reports them.
                        result.UploadErrorCount = m_repository.CountSyncItemState(SyncClientItemState.SubmitError);
                        result.DownloadErrorCount = m_repository.CountSyncItemState(SyncClientItemState.DownloadError);
                    }

                    var canPatch = m_canPatch;
                    if (canPatch)
                    {
                        // It's possible that we're not supposed to be patching yet, because our fresh
                        // database is still waiting to get its first batch of items, which we really
                        // want to download as a full payload, rather than make the server calculate a mediocre
                        // patch. So only mark ourselves as "can patch" if we have a last known item milestone. This will be
                        // reset once the first page of items is received.
                        var lastKnownMilestones = m_repository.GetLastKnownMilestones();
                        // A fresh store has no item milestone or a revision number of zero, so
                        // patching is turned off for downloads until the first full page of items
                        // has been integrated.
                        if (lastKnownMilestones == null || lastKnownMilestones.ItemMilestone.GetValueOrDefault().RevisionNumber.GetValueOrDefault() == 0)
                            canPatch = false;
                    }

                    var downloadedEntireModel = false;
                    var uploadLoopCount = 0;
                    var restartSync = false;
                    var canceled = false;

                    do
                    {
                        // The stage moves from AboutToSync to Syncing here. After this point, item
                        // modifications made during the sync raise upload requests again.
                        lock (m_syncStageLock)
                            m_syncStage = SyncStage.Syncing;

                        ReadOnlyCollection<SyncItem> modifiedItems = null;
                        var uploadSettings = new SyncSubmitItemsSettings();
                        if (!downloadedEntireModel)
                        {
                            if (retryErrors)
                                modifiedItems = m_repository.GatherModifiedItems(SyncOptions.RetryErrors, state);
                        }

                        // Retry-gathered items are uploaded first. Only when that gather comes
                        // back empty does the client gather the normal modified set and mark the
                        // model as fully gathered.
                        if (modifiedItems != null && modifiedItems.Count > 0)
                        {
                            // If we tried to retry previous errors, we'll never want to
                            // upload a patch because it's almost certainly stale.
                            uploadSettings.CanPatch = false;
                        }
                        else
                        {
                            downloadedEntireModel = true;
                            modifiedItems = m_repository.GatherModifiedItems(SyncOptions.None, state);
                            // For the normal gather this uses the repository's patch support, not
                            // the local canPatch. The local value is cleared on a fresh store and
                            // only affects downloads.
                            uploadSettings.CanPatch = m_canPatch;
                        }

                        if (Log.IsDebugEnabled)
                            Log.Debug("Gathered modified items: [{0}]", StringUtility.Join(modifiedItems.ToStrings(), ", "));

                        if (state.Canceled)
                        {
                            canceled = true;
                            break;
                        }

                        // upload any created/modified/deleted items, conflict items with server, repeat
                        var repeat = false;
                        if (modifiedItems.Count > 0)
                        {
                            var batchTracker = new BatchTracker<SyncItem>()
                            {
                                MaxCountPerBatch = m_maxItemsPerSubmit ?? c_maxItemsPerSubmit,
                                MaxSizePerBatch = c_maxBytesPerSubmit,
                                ItemSizeGetter = x => x.ToJsonByteCount(),
                            };

                            foreach (var chunk in modifiedItems.EnumerateBatches(batchTracker.StartsNewBatch))
                            {
                                // Connection happens lazily, on the first chunk, so a sync with
                                // nothing to upload does not connect until it downloads.
                                if (!TryConnectToServer(state))
                                {
                                    restartSync = true;
                                    break;
                                }

                                SyncSubmitResult<SyncItem> submitResult;
                                using (LogUtility.TimedInfo(Log, "Submitting {0} of {1} items.", chunk.Count, modifiedItems.Count))
                                    submitResult = m_service.SubmitItems(chunk, uploadSettings, state);
                                Log.Debug("Integrating submit result: {0}", submitResult);

                                m_repository.IntegrateSubmitResult(submitResult, result, state);

                                // Milestones are kept for each uploaded item so the download
                                // request can report them. They are dropped once the last known
                                // item milestone reaches them.
                                if (submitResult.SuccessfulItemIds.EmptyIfNull().Any())
                                    m_uploadedItemMilestones.AddRange(submitResult.SuccessfulItemIds.Select(id => SyncMilestone.FromRevisionNumberAndItemId(submitResult.NewRevisionNumber, id)));

                                var successCount = submitResult.SuccessfulItemIds.EmptyIfNull().Count();
                                var conflictCount = submitResult.Conflicts.EmptyIfNull().Count();
                                var errorCount = submitResult.Errors.EmptyIfNull().Count();

                                Log.Info("Integrated {0} successes, {1} conflicts, and {2} errors.", successCount, conflictCount, errorCount);

                                if (state.Canceled)
                                {
                                    canceled = true;
                                    break;
                                }

                                // The server did not account for every item in the chunk. Example:
                                // a chunk of 100 that returns 60 successes, 5 conflicts and 30
                                // errors totals 95, so the whole gather-and-upload pass runs
                                // again.
                                if (successCount + conflictCount + errorCount != chunk.Count)
                                {
                                    // Didn't process all of them; we'll need to upload again.
                                    Log.Warn("Server processed {0} of {1} items; uploading again.", successCount + conflictCount + errorCount, chunk.Count);
                                    repeat = true;
                                }
                                else if (conflictCount > 0 && !repeat)
                                {
                                    // Only want to upload again once.
                                    Log.Info("Server processed one or more conflicts; uploading again.");
                                    repeat = true;
                                }
                                else if (!downloadedEntireModel)
                                {
                                    // Never uploaded everything; try again.
                                    downloadedEntireModel = true;
                                    repeat = true;
                                }
                            }
                        }

                        // Once more than one pass is needed, the loop stops after
                        // c_maxUploadLoopCount passes (ten) even if the server keeps asking for
                        // repeats. Downloading still goes ahead after that.
                        if (restartSync || canceled || !repeat)
                            break;

                        uploadLoopCount++;
                    }
                    while (uploadLoopCount != c_maxUploadLoopCount);

                    // A changed server ID reset the repository inside TryConnectToServer.
                    // Continuing leaves the try block, so the finally disconnects and ends the
                    // repository sync, and then the whole sync starts again from the top.
                    if (restartSync)
                        continue;
                    if (canceled)
                        break;

                    if (uploadLoopCount == c_maxUploadLoopCount)
                        Log.Warn("Uploaded items {0} times.", uploadLoopCount);

                    var itemIdsNeedingDownload = m_repository.GetItemsNeedingDownload(retryErrors ? SyncOptions.RetryErrors : 0).ToSet();
                    if (itemIdsNeedingDownload.Count > 0)
                        Log.Info("Items needing download: [{0}]", StringUtility.Join(itemIdsNeedingDownload, ", "));

                    if (!state.Canceled)
                    {
                        // Download rest.
                        string newServerRevision = null;
                        var saveServerRevision = false;
                        var skipDownload = false;

                        // UserEventManager could be null, not initialized, or have issues updating with server.
                        if (m_userEventManager != null && !string.IsNullOrEmpty(m_userEventName) &&
                            (m_userEventManager.LastUpdateSucceeded == true || m_userEventManager.LastUpdateSucceeded == null))
                        {
                            // Get the latest event revision UE was able to retrieve from the server.
                            var ueServerRevision = m_repository.GetServerRevision();

                            // Get the current event revision in the user event.
                            var eventRevision = m_userEventManager.GetEventRevision(m_userEventName);
                            // With no event revision, the literal "initial" is compared and
                            // stored, so an unset revision still matches on the next sync.
                            newServerRevision = eventRevision == null
                                ? "initial"
                                : eventRevision.Value.ToLowerNoDashString();

                            // If the revisions match, then we know that the UE is up to date with the server.
                            if (ueServerRevision == newServerRevision)
                            {
                                // User Event is up-to-date, so if the user isn't forcing a pull document and
                                // nothing was uploaded to the server, skip downloading anything.
                                skipDownload = (!SyncPurposeUtility.ShouldDownload(purpose) || itemIdsNeedingDownload.Count == 0) &&
                                    (purpose != SyncPurpose.Shutdown || m_uploadedItemMilestones.Count == 0) &&
                                    purpose != SyncPurpose.Refresh;
                            }
                            else
                            {
                                // The notification revision moved, so it is saved once the
                                // download loop catches up. A save after a partial download would
                                // hide changes that are still unseen.
                                saveServerRevision = true;
                            }
                        }
                        else if (!SyncPurposeUtility.ShouldDownload(purpose) && m_uploadedItemMilestones.Count == 0)
                        {
                            // Even if we don't have a user event manager, if the user forced a pulldown - e.g. during a refresh -
                            // then continue to connect to the server so we can see if there are any items that need downloading.
                            skipDownload = true;
                        }

                        if (!skipDownload)
                        {
                            // If this connect changes the server ID, continue restarts the outer
                            // loop, just as a failed connect during upload does.
                            if (!TryConnectToServer(state))
                                continue;

                            var itemIdsDownloaded = new HashSet<string>();
                            var lastKnownMilestones = m_repository.GetLastKnownMilestones() ?? new SyncMilestones();
                            Log.Debug("Got last known milestones: {0}", lastKnownMilestones);

                            if (!state.Canceled)
                            {
                                var repeat = false;
                                var caughtUp = false;
                                do
                                {
                                    // Request from last revision to latest, while reporting which items we still need.
                                    var downloadSettings = new SyncLatestItemsSettings()
                                    {
                                        RequestedItemIds = itemIdsNeedingDownload.NullIfEmpty(),
                                        UploadedItemIds = m_uploadedItemMilestones.Select(x => x.ItemId),
                                        CanPatch = canPatch,
                                    };

                                    SyncLatestItemsResult<SyncItem> latestItemsResult;
                                    using (LogUtility.TimedDebug(Log, "Getting latest items", lastKnownMilestones))
                                        latestItemsResult = m_service.GetLatestItems(lastKnownMilestones, downloadSettings, state);

                                    if (Log.IsDebugEnabled)
                                        Log.Debug("Got latest items: {0}", latestItemsResult.ToString().Truncate(10000));

                                    var permissions = latestItemsResult.Permissions.EmptyIfNull().ToList();
                                    var items = latestItemsResult.Items.EmptyIfNull().ToList();

                                    if (state.Canceled)
                                        break;

                                    Log.Debug("Integrating latest permissions.");
                                    m_repository.IntegrateLatestPermissions(permissions, latestItemsResult.PermissionMilestone, result, state);
                                    if (permissions.Count > 0)
                                        Log.Info("Integrated {0} new permissions.", permissions.Count);

                                    if (state.Canceled)
                                        break;

                                    // Merge to local model.
                                    Log.Debug("Integrating latest items.");
                                    m_repository.IntegrateLatestItems(items, latestItemsResult.ItemMilestone, result, state);
                                    if (items.Count > 0)
                                        Log.Info("Integrated {0} new items.", items.Count);
                                    if (state.Canceled)
                                        break;

                                    // Record last known milestones, and remove uploaded item IDs for which we got an upload milestone.
                                    var newLastKnownMilestones = m_repository.GetLastKnownMilestones() ?? new SyncMilestones();
                                    // The loop repeats while either milestone advances. When both
                                    // stay the same, the server has nothing newer past them.
                                    repeat = newLastKnownMilestones.ItemMilestone != lastKnownMilestones.ItemMilestone || newLastKnownMilestones.PermissionMilestone != lastKnownMilestones.PermissionMilestone;
                                    Log.Info("{0} last known milestones: {1}", repeat ? "New" : "Unchanged", newLastKnownMilestones);

                                    if (m_uploadedItemMilestones.Count > 0)
                                        m_uploadedItemMilestones.RemoveWhere(x => x <= newLastKnownMilestones.ItemMilestone);

                                    if (permissions.Count == 0 && items.Count == 0)
                                    {
                                        // Nothing new to process.
                                        if (itemIdsNeedingDownload.Count == 0)
                                        {
                                            caughtUp = true;
                                            break;
                                        }

                                        // It's possible that we were prematurely told about a changed item because the
                                        // server was in the middle of a modification and hadn't generated the changes view yet.
                                        // In this case, none of our previous criteria handled it correctly, so try again
                                        // a little while longer.
                                        m_repository.DeleteItemsNeedingDownload(itemIdsNeedingDownload);

                                        // But note that there's no need to "repeat" since this isn't an error;
                                        // it's not like we have an item we didn't handle.
                                        caughtUp = true;
                                        break;
                                    }
                                    else
                                    {
                                        // If we downloaded items that we needed, remember that.
                                        if (itemIdsNeedingDownload.Count > 0)
                                        {
                                            foreach (var item in items)
                                            {
                                                if (itemIdsNeedingDownload.Contains(item.Id))
                                                    itemIdsDownloaded.Add(item.Id);
                                            }
                                        }

                                        // Re-evaluate items needing download.
                                        var newItemIdsNeedingDownload = m_repository.GetItemsNeedingDownload(retryErrors ? SyncOptions.RetryErrors : 0).ToSet();
                                        if (newItemIdsNeedingDownload.Count > 0)
                                            Log.Info("Items now needing download: [{0}]", StringUtility.Join(newItemIdsNeedingDownload, ", "));
                                        // IDs already downloaded in this sync are excluded, so an
                                        // item that is still marked pending after integration does
                                        // not count as missing progress.
                                        newItemIdsNeedingDownload.ExceptWith(itemIdsDownloaded);

                                        // Data was returned but the milestones and the pending set
                                        // did not change. Without this exit the loop would request
                                        // the same page forever.
                                        if (lastKnownMilestones.ItemMilestone == newLastKnownMilestones.ItemMilestone &&
                                            lastKnownMilestones.PermissionMilestone == newLastKnownMilestones.PermissionMilestone &&
                                            newItemIdsNeedingDownload.SetEquals(itemIdsNeedingDownload))
                                        {
                                            Log.Error("Items and/or permissions were downloaded, but no progress was made.");
                                            Log.Error("Latest items: {0}", latestItemsResult.ToString().Truncate(10000));
                                            result.DownloadErrorCount++;

                                            // Don't update the server's revision value so the next sync performs a full sync.
                                            saveServerRevision = false;
                                            caughtUp = true;
                                            break;
                                        }

                                        itemIdsNeedingDownload = newItemIdsNeedingDownload;
                                        lastKnownMilestones = newLastKnownMilestones;
                                    }
                                }
                                while (!state.Canceled);

                                // The revision is saved only after a full catch-up. A cancelled or
                                // stalled download leaves it alone so the next sync downloads
                                // again.
                                if (caughtUp && saveServerRevision)
                                    m_repository.SetServerRevision(newServerRevision);
                            }
                        }
                    }

                    // Reaching this point means the sync finished or was cancelled. Only a
                    // restart, by continue, runs the outer loop again.
                    break;
                }
                finally
                {
                    // The service is disconnected before the repository sync ends, and the stage
                    // is reset last. This way a new Sync call cannot start while cleanup is still
                    // running.
                    if (m_isConnected)
                    {
                        m_isConnected = false;
                        m_service.Disconnect(state);
                    }

                    if (m_beganSync)
                    {
                        m_beganSync = false;
                        m_repository.EndSync();
                    }

                    lock (m_syncStageLock)
                        m_syncStage = SyncStage.NotSyncing;

                    Log.Debug("Done syncing.");
                }
            }

            stopwatch.Stop();
            result.ElapsedTime = stopwatch.Elapsed;

            return result;
        }

        /// <summary>
        /// Detects mismatches.
        /// </summary>
        /// <param name="state">The work state the test may use to cancel the operation.</param>
        /// <param name="mismatchBehavior">The mismatch behavior.</param>
        /// <param name="mismatchReporter">The mismatch reporter.</param>
        /// <returns><b>true</b> if significant mismatches detected; otherwise, <b>false</b>.</returns>
        public bool DetectMismatches(IWorkState state, SyncMismatchBehavior mismatchBehavior, ISyncMismatchReporter mismatchReporter)
        {
            var isMismatched = false;
            var isRepairing = mismatchBehavior == SyncMismatchBehavior.Repair;
            var extendedReporter = m_repository as ISyncSupportsExtendedMismatchReporting;

            // This begins as every locally synced ID. IDs are removed as they are seen on the
            // server, so whatever remains exists only locally.
            var localItemIdsMissingFromServer = m_repository.GetSyncedItemIds().ToSet();

            SyncMilestone? previousItemMilestone = null;
            while (true)
            {
                if (state.Canceled)
                    break;

                // Server items are paged by passing the last item of the previous page as the
                // milestone. A null first milestone starts from the beginning, and an empty page
                // ends the scan.
                var latestItemsResult = m_service.GetLatestItems(new SyncMilestones { ItemMilestone = previousItemMilestone }, null, state);
                var serverItems = latestItemsResult.Items.EmptyIfNull().ToList();
                if (serverItems.Count == 0 || state.Canceled)
                    break;

                // Deleted server items are skipped, so a local item whose server copy is deleted
                // stays in the local-only set and is reported there.
                foreach (var serverItem in serverItems.Where(x => !x.IsDeleted))
                {
                    var isFragmentMismatched = false;

                    var localItem = m_repository.GetSyncItem(serverItem.Id);
                    if (localItemIdsMissingFromServer.Remove(serverItem.Id))
                    {
                        var localState = m_repository.GetSyncItemState(serverItem.Id);
                        // Only items in the Synced state are compared. An item changed locally
                        // since gathering would differ legitimately.
                        if (localState == SyncClientItemState.Synced)
                        {
                            if (!serverItem.IsEquivalentTo(localItem))
                            {
                                mismatchReporter.OnMismatch(localItem.ToString(), serverItem.ToString());
                                isFragmentMismatched = true;
                            }

                            if (extendedReporter != null)
                            {
                                using (mismatchReporter.BeginScopedReporting(localItem.ToString()))
                                {
                                    if (extendedReporter.DetectExtendedMismatches(state, localItem, serverItem, mismatchBehavior, mismatchReporter))
                                        isFragmentMismatched = true;
                                }
                            }
                        }
                        else
                        {
                            Log.Debug("Sync item modified while detecting mismatches: " + serverItem.Id);
                        }
                    }
                    else if (localItem == null)
                    {
                        mismatchReporter.OnMismatch(null, serverItem.ToString());
                        isFragmentMismatched = true;
                    }

                    if (isFragmentMismatched)
                    {
                        isMismatched = true;
                        if (isRepairing)
                            m_repository.RepairSyncItem(serverItem.Id);
                    }
                }

                previousItemMilestone = SyncMilestone.FromSyncItem(serverItems.Last());
            }

            foreach (var id in localItemIdsMissingFromServer)
            {
                if (isRepairing)
                    m_repository.RepairSyncItem(id);
                // In repair mode, the item is fetched for reporting only after RepairSyncItem has
                // run.
                mismatchReporter.OnMismatch(m_repository.GetSyncItem(id).ToString(), null);
                isMismatched = true;
            }

            return isMismatched;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return StringUtility.FormatInvariant("Repository = ({0}), Service = ({1})", m_repository, m_service);
        }

        /// <summary>
        /// Gets a short name for debugging purposes.
        /// </summary>
        public string ShortName { get { return m_repository.SyncItemName; } }

        private bool TryConnectToServer(IWorkState state)
        {
            // A connection already made during this sync is reused. The server-ID check runs only
            // on the first connect.
            if (m_isConnected)
                return true;

            Log.Debug("Connecting to service.");
            m_service.Connect(state);
            m_isConnected = true;

            var serverId = m_service.ServerId;
            // A different server ID means local milestones are no longer valid against this
            // server. The repository is reset and false tells the caller to restart the sync.
            if (serverId != m_repository.ServerId)
            {
                Log.Info("Detected new server ID; resetting: {0}", serverId);
                m_repository.ResetServerId(serverId);
                return false;
            }

            Log.Debug("Connected with server ID: {0}", serverId);
            return true;
        }

        private void RepositoryOnItemModified(object sender, EventArgs e)
        {
            RaiseSyncUploadRequested();
        }

        private void UserEventManagerOnUpdated(object sender, GenericEventArgs<UserEventManagerUpdate> e)
        {
            // Only updates that name this client's event trigger a download request. A null
            // changed-events list is treated as empty.
            if (e.Value.ChangedEvents.EmptyIfNull().Contains(m_userEventName))
                RaiseSyncDownloadRequested();
        }

        private void RaiseSyncUploadRequested()
        {
            bool stopped;
            // Requests are dropped while a sync is starting. Changes made in that window are
            // picked up by the gather that follows.
            lock (m_syncStageLock)
                stopped = m_syncStage == SyncStage.AboutToSync;
            if (!stopped)
            {
                Log.Debug("Raising SyncRequested.");
                m_syncUploadRequested.Raise(this);
            }
        }

        private void RaiseSyncDownloadRequested()
        {
            bool stopped;
            lock (m_syncStageLock)
                stopped = m_syncStage == SyncStage.AboutToSync;
            if (!stopped)
            {
                Log.Debug("Raising SyncRequested.");
                m_syncDownloadRequested.Raise(this);
            }
        }

        /// <summary>
        /// AboutToSync covers the time from claiming the sync until the upload loop starts, and it
        /// is the only stage that suppresses requests.
        /// </summary>
        enum SyncStage
        {
            NotSyncing,
            AboutToSync,
            Syncing,
        }
    }
}
