using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Threading;
using Lorvinix.Sync.Patch;

namespace Lorvinix.Sync.Client.Database
{
    /// <summary>
    /// Acts as the interface between the Sync client API and the client's
    /// database.
    /// </summary>
    public abstract class DatabaseSyncClientRepository<TSyncItem> : SyncClientRepository<TSyncItem>
        where TSyncItem : SyncItem
    {
        #region SyncClientRepository overrides

        /// <inheritdoc />
        protected sealed override string GetClientIdCore()
        {
            // Each Core method opens its own connection and calls no other method that opens one,
            // as OpenConnection requires.
            using (OpenConnection())
            {
                var databaseId = GetDatabaseId();
                Log.Debug("Got database ID: {0}", databaseId);
                return databaseId;
            }
        }

        /// <inheritdoc />
        protected override string GetServerIdCore()
        {
            using (OpenConnection())
            {
                var serverId = GetServerId();
                Log.Debug("Got server ID: {0}", serverId);
                return serverId;
            }
        }

        /// <inheritdoc />
        protected override void BeginSyncCore()
        {
        }

        /// <inheritdoc />
        protected sealed override ReadOnlyCollection<TSyncItem> GatherModifiedItemsCore(SyncOptions options, IWorkState state)
        {
            PreGatherModifiedItems(options, state);
            // Cancelling returns an empty collection rather than a partial one.
            if (state.Canceled)
                return ListUtility.CreateReadOnlyCollection<TSyncItem>();

            var retryErrors = options.HasFlag(SyncOptions.RetryErrors);
            var modifiedItems = new List<ModifiedItem>();
            using (OpenConnection())
            using (BeginTransaction())
            {
                // Normal runs collect both Modified and PendingSync items, so items left pending
                // by an interrupted earlier sync are sent again. A retry run collects only
                // SubmitError items.
                var itemIds =
                    !retryErrors
                    ? GetItemIdsWithState(SyncClientItemState.Modified).Concat(GetItemIdsWithState(SyncClientItemState.PendingSync)).ToReadOnlyCollection()
                    : GetItemIdsWithState(SyncClientItemState.SubmitError);

                var supportsPatching = SupportsPatching();
                foreach (var itemId in itemIds)
                {
                    // Returning here disposes the transaction without a commit, so no item is left
                    // in PendingSync.
                    if (state.Canceled)
                        return ListUtility.CreateReadOnlyCollection<TSyncItem>();

                    var item = ReadItem(itemId);
                    var modifiedItem = new ModifiedItem {
                        Item = item,
                    };
                    // Patches are never built on a retry run, so items that failed to submit are
                    // always sent whole.
                    if (supportsPatching && !retryErrors)
                    {
                        var itemForPatching = item as IPatchableSyncItem;
                        if (itemForPatching != null && itemForPatching.ShouldCreatePatch())
                        {
                            var itemToPatch = ReadItemToPatch(itemId, null);
                            if (itemToPatch != null)
                                modifiedItem.ItemToPatch = itemToPatch;
                        }
                    }
                    modifiedItems.Add(modifiedItem);

                    // Each gathered item is marked PendingSync inside the same transaction that
                    // read it. If the transaction never commits, the items keep their previous
                    // state.
                    SetItemState(itemId, SyncClientItemState.PendingSync);
                }

                CommitTransaction();
            }

            var items = new List<TSyncItem>(modifiedItems.Count);
            foreach (var itemInformation in modifiedItems)
            {
                var item = itemInformation.Item;
                if (itemInformation.ItemToPatch != null)
                {
                    if (state.Canceled)
                        return ListUtility.CreateReadOnlyCollection<TSyncItem>();

                    // The patch is built after the transaction has committed, so the connection is
                    // not held open while the diff is computed. A null patch means the full item
                    // is sent instead.
                    var patch = (TSyncItem)((IPatchableSyncItem)itemInformation.Item).CreatePatchFrom(itemInformation.ItemToPatch);
                    if (patch != null)
                        item = patch;
                }
                items.Add(item);
            }

            var result = items.AsReadOnly();

            // The hook may replace the list, so the result is materialized again.
            result = PostGatherModifiedItems(options, result, state).ToReadOnlyCollection();
            if (state.Canceled)
                return ListUtility.CreateReadOnlyCollection<TSyncItem>();

            return result;
        }

        /// <inheritdoc />
        protected sealed override void IntegrateSubmitResultCore(SyncSubmitResult<TSyncItem> result, SyncClientSyncResult syncResult, IWorkState state)
        {
            var changes = new List<SyncItemChange>();
            var newRevisionNumbers = new List<SyncItemIdAndRevisionNumber>();
            var supportsPatching = SupportsPatching();
            using (OpenConnection())
            using (BeginTransaction())
            {
                PreIntegrateSubmitResult(result, state);

                // Only items still PendingSync take the result; an item edited since it was
                // gathered is Modified again and goes up on the next sync.
                foreach (var itemId in result.SuccessfulItemIds.EmptyIfNull())
                {
                    if (GetItemState(itemId) == SyncClientItemState.PendingSync)
                    {
                        if (IsItemDeleted(itemId))
                        {
                            DeleteItem(itemId);
                        }
                        else
                        {
                            DoSetItemRevisionNumber(itemId, result.NewRevisionNumber, newRevisionNumbers);
                            SetItemState(itemId, SyncClientItemState.Synced);
                            if (supportsPatching)
                                UpdateItemToPatch(ReadItem(itemId));
                        }
                    }
                    ++syncResult.UploadSuccessCount;
                }

                foreach (var error in result.Errors.EmptyIfNull())
                {
                    var itemId = error.SubmittedItemId;
                    var itemState = itemId == null ? null : GetItemState(itemId);
                    if (itemState != null && error.ErrorCode == SyncErrorCode.NoPermission)
                    {
                        DoLosePermission(itemId, itemState, changes, syncResult);
                        continue;
                    }

                    if (error.ErrorCode != SyncErrorCode.PendingSubmit)
                    {
                        if (itemState == SyncClientItemState.PendingSync)
                            SetItemState(itemId, SyncClientItemState.SubmitError);
                        ++syncResult.UploadErrorCount;
                    }
                }

                foreach (var conflict in result.Conflicts.EmptyIfNull())
                {
                    var itemId = conflict.SubmittedItemId;
                    if (GetItemState(itemId) != SyncClientItemState.PendingSync)
                        continue;

                    if (conflict.Recommendation == SyncConflictResolution.OverwriteClientItem && conflict.ConflictingItem != null)
                    {
                        var conflictingItem = ApplyAnyConflictItemPatch(conflict.ConflictingItem);
                        if (conflictingItem != null)
                        {
                            DoUpdateItem(conflictingItem, SyncClientItemState.Synced, changes);
                            ++syncResult.UploadSuccessCount;
                            continue;
                        }
                    }
                    else if (conflict.Recommendation == SyncConflictResolution.OverwriteServerItem)
                    {
                        // resubmitted against the server's revision, or as a new item when the server has none
                        SetItemRevisionNumber(itemId, conflict.ConflictingItem == null ? null : conflict.ConflictingItem.RevisionNumber);
                        SetItemState(itemId, SyncClientItemState.Modified);
                        ++syncResult.UploadConflictCount;
                        continue;
                    }
                    else if (conflict.Recommendation == SyncConflictResolution.MergeItems && conflict.RecommendedItem != null)
                    {
                        var recommendedItem = ApplyAnyConflictItemPatch(conflict.RecommendedItem);
                        if (recommendedItem != null)
                        {
                            UpdateItem(recommendedItem, SyncClientItemState.Modified);
                            ++syncResult.UploadConflictCount;
                            continue;
                        }
                    }

                    SetItemState(itemId, SyncClientItemState.SubmitError);
                    ++syncResult.UploadErrorCount;
                }

                CommitTransaction();
            }

            PostIntegrateSubmitResult(state);
            ReportNewRevisionNumbers(newRevisionNumbers);
            if (changes.Count != 0)
                DoReportChangedItems(changes.AsReadOnly());
        }

        /// <inheritdoc />
        protected sealed override SyncMilestones GetLastKnownMilestonesCore()
        {
            using (OpenConnection())
            {
                return new SyncMilestones {
                    PermissionMilestone = GetLastKnownPermissionMilestone(),
                    ItemMilestone = GetLastKnownItemMilestone(),
                };
            }
        }

        /// <inheritdoc />
        protected sealed override void IntegrateLatestPermissionsCore(IEnumerable<SyncPermission> permissions, SyncMilestone? milestone, SyncClientSyncResult syncResult, IWorkState state)
        {
            // The permissions are materialized once, because they are enumerated twice: once for
            // the lost-access IDs and once for the loop.
            var newPermissions = permissions.ToReadOnlyCollection();
            var missingItemIds = newPermissions.Where(x => x.HasAccess == false).Select(x => x.Id).ToList();
            // Changing and changed reports are sent only when some access was lost. Gained
            // permissions create NeedsDownload stubs, which carry no data to report.
            var reportChangedItems = missingItemIds.Count != 0;
            if (reportChangedItems)
                ReportChangingItems(missingItemIds.AsReadOnly());

            var changes = new List<SyncItemChange>();
            using (OpenConnection())
            using (BeginTransaction())
            {
                foreach (var permission in newPermissions)
                {
                    var itemId = permission.Id;
                    var itemState = GetItemState(itemId);

                    // HasAccess is a nullable flag, and a null value changes nothing. The
                    // permission is also not counted in either total.
                    if (permission.HasAccess == false)
                    {
                        DoLosePermission(itemId, itemState, changes, syncResult);
                    }
                    else if (permission.HasAccess.GetValueOrDefault())
                    {
                        if (itemState != null)
                        {
                            Log.Debug("Gained permission to item we already have: {0}", itemId);
                        }
                        else
                        {
                            Log.Info("Gained permission to item; creating stub: {0}", itemId);
                            CreateItem(itemId, SyncClientItemState.NeedsDownload);
                        }

                        ++syncResult.GainedPermissionCount;
                    }
                }
                // A null milestone leaves the stored permission milestone unchanged.
                if (milestone != null) {
                    SetLastKnownPermissionMilestone(milestone);
                }
                CommitTransaction();
            }

            // Changes are reported only after the commit, so listeners never see uncommitted data.
            if (reportChangedItems)
                DoReportChangedItems(changes.AsReadOnly());
        }

        /// <inheritdoc />
        protected sealed override void IntegrateLatestItemsCore(IEnumerable<SyncItem> items, SyncMilestone? milestone, SyncClientSyncResult syncResult, IWorkState state)
        {
            var receivedItems = items.ToReadOnlyCollection();
            var itemIds = receivedItems.Select(x => x.Id).ToList();
            // An empty download still commits the milestone, but no change reports are sent.
            var reportChangedItems = itemIds.Count != 0;
            if (reportChangedItems)
                ReportChangingItems(itemIds.AsReadOnly());

            var itemList = new List<TSyncItem>(receivedItems.Count);
            var supportsPatching = SupportsPatching();
            using (OpenConnection())
            using (BeginTransaction())
            {
                foreach (var item in receivedItems)
                {
                    // Returning here disposes the transaction scope without a commit, so none of
                    // this batch's state changes are kept.
                    if (state.Canceled)
                        return;

                    var itemId = item.Id;
                    var typedItem = item as TSyncItem;
                    if (typedItem != null)
                    {
                        var patchedItem = typedItem as IPatchableSyncItem;
                        if (supportsPatching && patchedItem != null && patchedItem.IsPatch())
                        {
                            // Clearing typedItem here means the item is added to the list only if
                            // the patch below applies cleanly.
                            typedItem = null;
                            var revisionNumberToPatch = patchedItem.GetPatchedRevisionNumber();
                            if (revisionNumberToPatch != null)
                            {
                                var itemToPatch = ReadItemToPatch(itemId, revisionNumberToPatch);
                                if (itemToPatch != null)
                                {
                                    try
                                    {
                                        typedItem = (TSyncItem)patchedItem.ApplyPatchTo(itemToPatch);
                                    }
                                    catch (Sytato.Utility.Json.JsonPatchException e)
                                    {
                                        Log.Error("Patch failed: " + e.Message);
                                        Log.Error("Patchable item: " + patchedItem);
                                        Log.Error("Item to patch: " + itemToPatch);
                                    }
                                }
                            }
                            if (typedItem != null)
                            {
                                itemList.Add(typedItem);
                            }
                            else
                            {
                                Log.Warn("Could not process patch for existing item: {0}", itemId);
                                // When a patch cannot be applied, the item is queued for a full
                                // download. A SubmitError state is kept so a failed local
                                // submission is not hidden by the download request.
                                var existingState = GetItemState(itemId);
                                if (existingState == null)
                                {
                                    CreateItem(itemId, SyncClientItemState.NeedsDownload);
                                } else if (existingState != SyncClientItemState.SubmitError)
                                {
                                    SetItemState(itemId, SyncClientItemState.NeedsDownload);
                                }
                                ++syncResult.DownloadNeededCount;
                            }
                            // A patch is handled fully in the branch above, so it must not reach
                            // the unconditional Add below.
                            continue;
                        }
                        itemList.Add(typedItem);
                    }
                    else
                    {
                        Log.Error("Unsupported item: {0}", itemId);
                        // Items of an unexpected type are recorded as DownloadError so a retry run
                        // can fetch them again.
                        if (GetItemState(itemId) != null)
                        {
                            SetItemState(itemId, SyncClientItemState.DownloadError);
                        }
                        else
                        {
                            CreateItem(itemId, SyncClientItemState.DownloadError);
                        }
                        ++syncResult.DownloadErrorCount;
                    }
                }

                CommitTransaction();
            }

            // This hook runs between the two transactions, with no connection open. Cancelling
            // here leaves the first transaction's state changes committed but writes no item data.
            PreIntegrateLatestItems(itemList.AsReadOnly(), state);
            if (state.Canceled)
                return;

            var changes = new List<SyncItemChange>();
            // The item data is written in a second, separate transaction. Each item's state and
            // revision are read again here, because the hook above runs outside any transaction.
            using (OpenConnection())
            using (BeginTransaction())
            {
                foreach (var item in itemList)
                {
                    var itemId = item.Id;
                    var itemState = GetItemState(itemId);
                    var itemRevisionNumber = GetItemRevisionNumber(itemId);
                    if (itemState != null)
                    {
                        // Only items in Synced, DownloadError or NeedsDownload state may take a
                        // download. Any other state means the item has local changes not yet
                        // accepted by the server, so the local copy wins and the download is
                        // counted as a success without being written.
                        if (itemState != SyncClientItemState.Synced &&
                            itemState != SyncClientItemState.DownloadError &&
                            itemState != SyncClientItemState.NeedsDownload)
                        {
                            Log.Debug("Concurrent update; ignoring download: {0}", itemId);
                            ++syncResult.DownloadSuccessCount;
                            continue;
                        }

                        // A missing revision, or one older than the stored revision, is treated as
                        // a download error. For example, a stored revision of 7 and an incoming
                        // revision of 5 marks the item DownloadError, and the database copy is
                        // left alone.
                        if (item.RevisionNumber == null || item.RevisionNumber < itemRevisionNumber)
                        {
                            Log.Error("Download error for existing item: {0}", itemId);
                            SetItemState(itemId, SyncClientItemState.DownloadError);
                            ++syncResult.DownloadErrorCount;
                            continue;
                        }

                        // The item has been updated, so update the database
                        Log.Debug("Item updated, so updating database: {0}", itemId);
                        DoUpdateItem(item, SyncClientItemState.Synced, changes);
                        ++syncResult.DownloadSuccessCount;
                    }
                    else if (!item.IsDeleted)
                    {
                        // The item has no revision number or a negative one (a download error)
                        if (item.RevisionNumber == null || item.RevisionNumber < 0)
                        {
                            Log.Error("Download error for new item: {0}", itemId);
                            CreateItem(itemId, SyncClientItemState.DownloadError);
                            ++syncResult.DownloadErrorCount;
                            continue;
                        }

                        // The item is new to our database, so write it
                        Log.Debug("Adding new item to database: {0}", itemId);
                        // A None stub is created first because DoUpdateItem expects a row to
                        // exist. The stub then becomes Synced inside the same transaction.
                        CreateItem(itemId, SyncClientItemState.None);
                        DoUpdateItem(item, SyncClientItemState.Synced, changes);
                        ++syncResult.DownloadSuccessCount;
                    }
                    else
                    {
                        // the item has been deleted by another client
                        Log.Debug("Deleted item isn't in our database, so we do nothing: {0}", itemId);
                        ++syncResult.DownloadSuccessCount;
                    }
                }
                // The milestone advances only in the transaction that writes the items. A rollback
                // therefore makes the next sync request the same range again.
                if (milestone != null) {
                    SetLastKnownItemMilestone(milestone);
                }
                CommitTransaction();
            }

            PostIntegrateLatestItems(state);

            if (reportChangedItems)
                DoReportChangedItems(changes.AsReadOnly());
        }

        /// <inheritdoc />
        protected sealed override ReadOnlyCollection<string> GetItemsNeedingDownloadCore(SyncOptions options)
        {
            var retryErrors = options.HasFlag(SyncOptions.RetryErrors);
            ReadOnlyCollection<string> itemIdsNeedingDownload;
            using (OpenConnection())
            {
                itemIdsNeedingDownload = GetItemIdsWithState(SyncClientItemState.NeedsDownload);
                if (retryErrors) {
                    var errors = GetItemIdsWithState(SyncClientItemState.DownloadError);
                    if (errors.Count != 0) {
                        // Error items are appended only for a retry run, after the NeedsDownload
                        // items.
                        itemIdsNeedingDownload = itemIdsNeedingDownload.Concat(errors).ToList().AsReadOnly();
                    }
                }
            }
            return itemIdsNeedingDownload;
        }

        /// <inheritdoc />
        protected override void EndSyncCore()
        {
        }

        /// <inheritdoc />
        protected override void ResetServerIdCore(string serverId)
        {
            using (OpenConnection())
            using (BeginTransaction())
            {
                var oldServerId = GetServerId();
                // Everything is reset only when the server ID differs. When the ID matches,
                // nothing is committed and the transaction scope is simply disposed.
                if (oldServerId != serverId) {
                    Log.Info(
                        "Old server ID '{0}' doesn't match new server ID '{1}'; resetting the database.",
                        oldServerId, serverId);
                    // Clearing both milestones forces the next sync to fetch all permissions and
                    // items from the new server.
                    ResetAllItemsForNewServer();
                    SetLastKnownPermissionMilestone(null);
                    SetLastKnownItemMilestone(null);
                    SetServerId(serverId);
                    CommitTransaction();
                }
            }
        }

        /// <inheritdoc />
        protected override ReadOnlyCollection<string> GetSyncedItemIdsCore()
        {
            ReadOnlyCollection<string> result;
            using (OpenConnection())
            {
                result = GetItemIdsWithState(SyncClientItemState.Synced);
            }
            return result;
        }

        /// <inheritdoc />
        protected override TSyncItem GetSyncItemCore(string id)
        {
            TSyncItem result;
            using (OpenConnection())
            {
                result = ReadItem(id);
            }
            return result;
        }

        /// <inheritdoc />
        protected override SyncClientItemState? GetSyncItemStateCore(string id)
        {
            SyncClientItemState? result;
            using (OpenConnection())
            {
                result = GetItemState(id);
            }
            return result;
        }

        /// <inheritdoc />
        protected override void RepairSyncItemCore(string id)
        {
            using (OpenConnection())
            using (BeginTransaction())
            {
                // An existing item is marked SubmitError so it is re-sent on a retry run. A
                // missing item gets a DownloadError stub so it is fetched on a retry run.
                if (GetItemState(id) != null)
                {
                    Log.Error("Repair item: {0}", id);
                    SetItemState(id, SyncClientItemState.SubmitError);
                }
                else
                {
                    Log.Error("Repair missing item: {0}", id);
                    CreateItem(id, SyncClientItemState.DownloadError);
                }
                CommitTransaction();
            }
        }

        /// <inheritdoc />
        protected override bool SupportsPatchingCore()
        {
            // Patching is off unless a subclass overrides this. When it is off, the patch paths
            // above are skipped.
            return false;
        }

        /// <inheritdoc />
        protected override int CountSyncItemStateCore(SyncClientItemState state)
        {
            int result;
            using (OpenConnection())
            {
                result = GetItemIdsWithState(state).Count;
            }
            return result;
        }

        /// <inheritdoc />
        protected override void DeleteItemsNeedingDownloadCore(IEnumerable<string> itemIds)
        {
            using (OpenConnection())
            using (BeginTransaction())
            {
                foreach (var itemId in itemIds) {
                    var state = GetItemState(itemId);
                    // Only items waiting on a download, or whose download failed, are considered.
                    // Items holding local data are skipped.
                    if (state != SyncClientItemState.NeedsDownload && state != SyncClientItemState.DownloadError) {
                        continue;
                    }
                    // An item is removed only when it is also marked deleted, so an unfetched item
                    // that was not deleted stays queued.
                    if (IsItemDeleted(itemId)) {
                        Log.Warn("Deleting item needing download: {0}", itemId);
                        DeleteItem(itemId);
                    } else {
                        Log.Error("Not deleting item marked needing download because it is not marked as deleted: {0}", itemId);
                    }
                }
                CommitTransaction();
            }
        }
        #endregion

        #region SyncSystemRepository overrides

        /// <inheritdoc />
        protected sealed override string GetServerRevisionCore()
        {
            string result;
            using (OpenConnection())
            {
                result = ReadServerRevision();
            }
            return result;
        }

        /// <inheritdoc />
        protected sealed override void SetServerRevisionCore(string revision)
        {
            using (OpenConnection())
            {
                WriteServerRevision(revision);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Applies an item to the database and records the resulting change. The item's row must
        /// already exist.
        /// </summary>
        private void DoUpdateItem(TSyncItem item, SyncClientItemState state, ICollection<SyncItemChange> changes)
        {
            var itemId = item.Id;
            var isDeleted = IsItemDeleted(itemId);
            var itemIsDeleted = item.IsDeleted;
            var isSynced = state == SyncClientItemState.Synced;

            var preUpdateOrDeleteInfo = PreUpdateOrDeleteInfo(itemId);

            // An incoming delete for a synced item removes the row. Otherwise a deleted flag on
            // either side is stored through UpdateItem.
            if (itemIsDeleted || isDeleted)
            {
                if (itemIsDeleted && isSynced)
                {
                    DeleteItem(itemId);
                }
                else
                {
                    UpdateItem(item, state);
                }

                // A change is reported only when the deleted flag actually flips: Delete when the
                // incoming item is deleted, Undelete when the stored copy was.
                if (isDeleted != itemIsDeleted)
                {
                    var changeKind = itemIsDeleted ? SyncItemChangeKind.Delete : SyncItemChangeKind.Undelete;
                    var changeHint = CreateHintForChange(preUpdateOrDeleteInfo, item, state, changeKind);
                    changes.Add(new SyncItemChange(itemId, changeKind, changeHint));
                }
            }
            else
            {
                UpdateItem(item, state);
                var hint = CreateHintForChange(preUpdateOrDeleteInfo, item, state, SyncItemChangeKind.Update);
                changes.Add(new SyncItemChange(itemId, SyncItemChangeKind.Update, hint));
            }

            // The patch base is refreshed only for live synced items, so later patches are diffed
            // against the server's version.
            if (isSynced && !itemIsDeleted && SupportsPatching())
            {
                UpdateItemToPatch(item);
            }
        }

        private void DoLosePermission(string itemId, SyncClientItemState? itemState, ICollection<SyncItemChange> changes, SyncClientSyncResult syncResult)
        {
            // A row is removed only if it exists. The Delete change is reported only when the
            // stored item was not already marked deleted, so no deletion is reported twice.
            if (itemState != null)
            {
                Log.Info("Lost permission to item; deleting from database: {0}", itemId);
                var isDeleted = IsItemDeleted(itemId);
                DeleteItem(itemId);
                if (!isDeleted) {
                    changes.Add(new SyncItemChange(itemId, SyncItemChangeKind.Delete));
                }
            }
            else
            {
                Log.Debug("Lost permission to item we don't have: {0}", itemId);
            }

            // Lost permissions are counted even for items this client never had.
            ++syncResult.LostPermissionCount;
        }

        /// <summary>
        /// Both overloads are called so that listeners using either detailed changes or plain IDs
        /// are notified.
        /// </summary>
        private void DoReportChangedItems(ReadOnlyCollection<SyncItemChange> changes)
        {
            ReportChangedItems(changes);
            ReportChangedItems(changes.Select(x => x.ItemId).ToReadOnlyCollection());
        }

        /// <summary>
        /// Stores the revision and records it in the list, for a later report of new revision
        /// numbers.
        /// </summary>
        private void DoSetItemRevisionNumber(string itemId, long? newRevisionNumber, ICollection<SyncItemIdAndRevisionNumber> newRevisionNumbers)
        {
            SetItemRevisionNumber(itemId, newRevisionNumber);
            newRevisionNumbers.Add(new SyncItemIdAndRevisionNumber {
                ItemId = itemId,
                RevisionNumber = newRevisionNumber,
            });
        }

        /// <summary>Patches an incoming item with the server item and sets the revision number.</summary>
        /// <returns>Null if the incoming item is no longer a patch.</returns>
        private TSyncItem ApplyAnyConflictItemPatch(TSyncItem item)
        {
            // A conflict patch is applied to the current local item, not to the committed patch
            // base.
            var patchedItem = item as IPatchableSyncItem;
            if (patchedItem != null && patchedItem.IsPatch())
            {
                var itemToPatch = ReadItem(item.Id);
                try
                {
                    return (TSyncItem)patchedItem.ApplyPatchTo(itemToPatch);
                }
                catch (Sytato.Utility.Json.JsonPatchException e)
                {
                    Log.Error("Patch failed: " + e.Message);
                    Log.Error("Patchable item: " + patchedItem);
                    Log.Error("Item to patch: " + itemToPatch);
                    return null;
                }
            }

            return item;
        }

        #endregion

        #region Protected methods

        /// <summary>Opens a connection to the database.</summary>
        /// <remarks>
        /// This can be called multiple times and will return a new connection
        /// object every time, but avoid nested calls to <see cref="OpenConnection"/>
        /// unless the class overrides it and caches the connection. You will see
        /// in this class and its subclasses that the methods that call <see
        /// cref="OpenConnection"/> do not call any methods that also call <see
        /// cref="OpenConnection"/>.
        /// <para/>
        /// If an active transaction was previously started on the connection
        /// (via <see cref="BeginTransaction()"/>) and was not committed or
        /// rolled back, it should probably be rolled back.
        /// </remarks>
        protected abstract Scope OpenConnection();

        /// <summary>
        /// Begins a transaction on the connection returned by <see
        /// cref="OpenConnection"/>.
        /// </summary>
        /// <remarks>
        /// The scope returned by <see cref="OpenConnection"/> is expected to
        /// also be open when this method is called, and it is expected that the
        /// returned scope will not be disposed until after <see
        /// cref="CommitTransaction"/> is called.
        /// </remarks>
        protected abstract Scope BeginTransaction();

        /// <summary>
        /// Commits the transaction started with <see cref="BeginTransaction"/>.
        /// </summary>
        /// <remarks>
        /// The scope returned by <see cref="OpenConnection"/> is expected to
        /// also be open when this method is called, but not after it returns.
        /// </remarks>
        protected abstract void CommitTransaction();

        /// <summary>
        /// Reads the database ID stored in the database, generating and storing
        /// a new one if it doesn't yet exist.
        /// </summary>
        /// <remarks>
        /// Called when <see cref="DatabaseSyncSystemRepository.GetClientId(bool)"/>
        /// is first called, and again after <see cref="DatabaseSyncSystemRepository.ResetClientId(bool)"/>.
        /// </remarks>
        protected abstract string GetDatabaseId();

        /// <summary>
        /// Reads the last known server ID stored in the database.
        /// </summary>
        protected abstract string GetServerId();

        /// <summary>
        /// Replaces the previously known server ID with the given server ID.
        /// </summary>
        protected abstract void SetServerId(string serverId);

        /// <summary>
        /// Reads the last known permission milestone stored in the database.
        /// </summary>
        protected abstract SyncMilestone? GetLastKnownPermissionMilestone();

        /// <summary>
        /// Sets the permission milestone stored in the database.
        /// </summary>
        protected abstract void SetLastKnownPermissionMilestone(SyncMilestone? milestone);

        /// <summary>
        /// Reads the last known item milestone stored in the database.
        /// </summary>
        protected abstract SyncMilestone? GetLastKnownItemMilestone();

        /// <summary>
        /// Sets the item milestone stored in the database.
        /// </summary>
        protected abstract void SetLastKnownItemMilestone(SyncMilestone? milestone);

        /// <summary>
        /// Reads the server revision last stored in the database, or null if
        /// none were stored.
        /// </summary>
        protected abstract string ReadServerRevision();

        /// <summary>
        /// Writes the given server revision to the database, or clears the stored server
        /// revision if null.
        /// </summary>
        protected abstract void WriteServerRevision(string revision);

        /// <summary>
        /// Returns the IDs of the items matching the given state.
        /// </summary>
        protected abstract ReadOnlyCollection<string> GetItemIdsWithState(SyncClientItemState itemState);

        /// <summary>
        /// Returns the state of the item matching the given ID.
        /// </summary>
        /// <returns>Null if no item exists with the given ID.</returns>
        protected abstract SyncClientItemState? GetItemState(string itemId);

        /// <summary>
        /// Modifies the state on the item in the database.
        /// </summary>
        protected abstract void SetItemState(string itemId, SyncClientItemState itemState);

        /// <summary>
        /// Gets the revision number of a client item matching the given ID.
        /// </summary>
        /// <remarks>
        /// Errors develop negative revision numbers.
        /// </remarks>
        /// <returns>Null if no item exists with the given ID.</returns>
        protected abstract long? GetItemRevisionNumber(string itemId);

        /// <summary>
        /// Sets the revision number of a client item matching the given ID.
        /// </summary>
        /// <remarks>
        /// Errors develop negative revision numbers.
        /// </remarks>
        protected abstract void SetItemRevisionNumber(string itemId, long? revisionNumber);

        /// <summary>
        /// Returns whether an outgoing client item matching the given ID is marked as deleted.
        /// </summary>
        protected abstract bool IsItemDeleted(string itemId);

        /// <summary>
        /// Adds a stub of a client item with the given ID and item state.
        /// </summary>
        protected abstract void CreateItem(string itemId,
            SyncClientItemState itemState);

        /// <summary>
        /// Returns the client item matching the given ID from the database.
        /// </summary>
        protected abstract TSyncItem ReadItem(string itemId);

        /// <summary>
        /// Modifies the client item in the database.
        /// </summary>
        protected abstract void UpdateItem(TSyncItem item, SyncClientItemState itemState);

        /// <summary>Deletes the client data for the item matching the given ID from the database.</summary>
        protected abstract void DeleteItem(string itemId);

        /// <summary>
        /// Deletes client data for all cached items and sets all item states
        /// to <see cref="SyncClientItemState.NeedsDownload"/>.
        /// </summary>
        protected abstract void ResetAllItemsForNewServer();

        /// <summary>
        /// Invoked before updating an item with new information from the server,
        /// or before deleting an item because it was deleted on the server.
        /// </summary>
        /// <param name="itemId">The ID string of the incoming item.</param>
        /// <returns>State that will be passed to <see cref="CreateHintForChange"/>.</returns>
        protected virtual object PreUpdateOrDeleteInfo(string itemId)
        {
            // The default supplies no state, so CreateHintForChange receives null.
            return null;
        }

        /// <summary>
        /// Invoked when an API client is notified about an update or deletion to an item.
        /// </summary>
        /// <param name="preUpdateOrDeleteInfo">The result of a call to <see cref="PreUpdateOrDeleteInfo"/>.</param>
        /// <param name="item">The updated version of the item (null if item was deleted).</param>
        /// <param name="itemState">The new item state.</param>
        /// <param name="changeType">The change that was applied to the item.</param>
        /// <returns>
        /// Information that can be used to figure out what changed;
        /// call <see cref="SyncItemChange.GetHintAsKey{TKey}"/> or <see cref="SyncItemChange.GetHintAsValue{T}"/>
        /// to retrieve this value.
        /// </returns>
        protected virtual object CreateHintForChange(object preUpdateOrDeleteInfo, TSyncItem item, SyncClientItemState itemState, SyncItemChangeKind changeType)
        {
            return null;
        }

        /// <summary>
        /// Returns the committed version of an item whose data is synchronized with the
        /// server (has the given revision number), or null if no item exists
        /// or if the revision number is null.
        /// </summary>
        protected virtual TSyncItem ReadItemToPatch(string itemId, long? revisionNumber)
        {
            // The default returns null, which makes callers send or request full items.
            return null;
        }

        /// <summary>
        /// Updates the committed version of an item to reflect the most recent version that
        /// was synced with the server.
        /// </summary>
        protected virtual void UpdateItemToPatch(TSyncItem item)
        {
        }

        /// <summary>
        /// Invoked before a sync results are integrated, but while the current thread is
        /// in a transaction.
        /// </summary>
        protected virtual void PreIntegrateSubmitResult(SyncSubmitResult<TSyncItem> result, IWorkState state)
        {
        }

        /// <summary>
        /// Invoked after the sync is integrated, if there is no failure or cancellation,
        /// and the current thread has exited its transaction.
        /// </summary>
        protected virtual void PostIntegrateSubmitResult(IWorkState state)
        {
        }

        /// <summary>
        /// Invoked before latest items are integrated, while the current thread is
        /// not in a transaction.
        /// </summary>
        protected virtual void PreIntegrateLatestItems(ReadOnlyCollection<TSyncItem> items, IWorkState state)
        {
        }

        /// <summary>
        /// Invoked after latest items are integrated, if there is no failure or cancellation,
        /// and the current thread has exited its transaction.
        /// </summary>
        protected virtual void PostIntegrateLatestItems(IWorkState state)
        {
        }

        /// <summary>
        /// Invoked before opening the connection in <see cref="GatherModifiedItemsCore"/>.
        /// </summary>
        protected virtual void PreGatherModifiedItems(SyncOptions options, IWorkState state)
        {
        }

        /// <summary>
        /// Invoked after the transaction was committed in <see cref="GatherModifiedItemsCore"/>
        /// </summary>
        /// <param name="options">The options indicating how to retrieve the modified items.</param>
        /// <param name="items">The modified items.</param>
        /// <param name="state">The state of the work.</param>
        /// <returns>The collection of modified items to return.</returns>
        protected virtual IEnumerable<TSyncItem> PostGatherModifiedItems(SyncOptions options, ReadOnlyCollection<TSyncItem> items, IWorkState state)
        {
            return items;
        }

        /// <summary>
        /// Invoked prior to changes to client items during issuing a sync where <see cref="ChangedBeforeAndAfter"/>
        /// event is supported.
        /// </summary>
        /// <param name="changingItemIds">The changing item IDs.</param>
        protected virtual void ReportChangingItems(ReadOnlyCollection<string> changingItemIds)
        {
        }

        /// <summary>
        /// Invoked after changes to client items during committing a sync where <see cref="ChangedBeforeAndAfter"/>
        /// event is supported.
        /// </summary>
        /// <param name="changedItemIds">The changed item IDs.</param>
        protected virtual void ReportChangedItems(ReadOnlyCollection<string> changedItemIds)
        {
        }

        /// <summary>
        /// Invoked after changes to client items during committing a sync where <see cref="Changed"/>
        /// event is supported.
        /// </summary>
        protected virtual void ReportChangedItems(ReadOnlyCollection<SyncItemChange> changes)
        {
        }

        /// <summary>
        /// Called when API client should report on the new revision numbers for the given item.
        /// </summary>
        protected virtual void ReportNewRevisionNumbers(IEnumerable<SyncItemIdAndRevisionNumber> newRevisionNumbers)
        {
        }

        #endregion

        private static readonly Logger Log = LogManager.GetLogger("DatabaseSyncClientRepository");

        /// <summary>
        /// Keeps a gathered item together with its patch base until the patch is built outside the
        /// transaction.
        /// </summary>
        private sealed class ModifiedItem
        {
            public TSyncItem Item { get; set; }

            public TSyncItem ItemToPatch { get; set; }
        }
    }
}
