/*
 * Keeps a client-side sync cache in memory as a list of records, each pairing an item with its
 * sync state, and guards the list with one lock object. Local edits enter through CreateOrEditItem
 * as Modified. A sync round starts with BeginSyncCore. It then gathers records to upload and marks
 * them PendingSync, and the submit result moves those records on to Synced, SubmitError, Modified
 * or removal. Permissions and downloaded items are integrated next, and EndSyncCore closes the
 * round. Items pass through Clone on the way in and on the way out, and milestones, server id and
 * server revision are kept alongside the records.
 */
using Sytato.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility.Threading;
using Lorvinix.Sync.Client;

namespace Lorvinix.Sync.Client.InMemory
{
    /// <summary>
    /// Repository whose whole state lives in process memory, so nothing survives the instance.
    /// </summary>
    public class InMemorySyncClientRepository<TSyncItem> : SyncClientRepository<TSyncItem>
        where TSyncItem : SyncItem, new()
    {
        /// <summary>
        /// One cached entry: the stored copy of an item plus where it stands in the upload and
        /// download cycle.
        /// </summary>
        class Record
        {
            public TSyncItem Item { get; set; }

            public SyncClientItemState State { get; set; }
        }

        /// <summary>
        /// The client id is a fresh GUID in "N" format, 32 hex digits with no dashes, so each new
        /// instance presents itself as a new client.
        /// </summary>
        public InMemorySyncClientRepository(string serverId)
            : base()
        {
            m_lock = new object();
            m_serverId = serverId;
            m_clientId = Guid.NewGuid().ToString("N");
            m_records = new List<Record>();
        }

        /// <summary>
        /// Stores a clone of the item as a local change and raises the modified event, including
        /// when the item ends up being dropped. An item that was never uploaded and is now deleted
        /// is removed outright. An existing item keeps its stored revision number and becomes
        /// Modified. A new, deleted item is ignored.
        /// </summary>
        public void CreateOrEditItem(TSyncItem item)
        {
            // Only a null Id is rejected; any string, including an empty one, is accepted as a
            // key.
            if (item.Id == null)
            {
                throw new ArgumentException("Item needs Id.", "item");
            }

            // Cloning before storing means later changes the caller makes to its own instance do
            // not reach the cache.
            var newItem = (TSyncItem)item.Clone();

            lock (m_lock)
            {
                // Every path that adds a record first checks that no record has the Id, so at most
                // one matches; a duplicate would make SingleOrDefault throw.
                var record = m_records.SingleOrDefault(x => x.Item.Id == newItem.Id);
                if (record != null)
                {
                    // A null revision marks an item the server has never confirmed;
                    // ResetServerIdCore also nulls revisions, so after a reset a local delete just
                    // removes the record.
                    if (record.Item.RevisionNumber == null && newItem.IsDeleted)
                    {
                        // The item was never uploaded. Just remove it.
                        m_records.Remove(record);
                    }
                    else
                    {
                        // The item already exists on the server, mark it as changed.
                        newItem.RevisionNumber = record.Item.RevisionNumber;
                        // If the record was PendingSync, switching it to Modified keeps
                        // MarkSyncedItems from marking it Synced, so this newer edit is uploaded
                        // in the next round.
                        record.Item = newItem;
                        record.State = SyncClientItemState.Modified;
                    }
                }
                else
                {
                    if (!newItem.IsDeleted) // Don't bother adding items that are both new to us and deleted.
                    {
                        // The item is new, clear its revision number and add it.
                        newItem.RevisionNumber = null;

                        // A new item starts with no revision, so the server will treat it as never
                        // uploaded.
                        m_records.Add(new Record
                        {
                            Item = newItem,
                            State = SyncClientItemState.Modified
                        });
                    }
                }
            }

            // Raised after the lock is released.
            base.RaiseItemModified();
        }

        /// <summary>
        /// Returns a read-only snapshot of clones of every record, whatever its state, including
        /// placeholder deleted items waiting for download.
        /// </summary>
        public IEnumerable<TSyncItem> GetItems()
        {
            lock (m_lock)
            {
                return m_records.Select(x => (TSyncItem)x.Item.Clone()).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Derived classes may override this to further process items before they are uploaded
        /// because they are duplicates of other items.
        /// </summary>
        /// <param name="item">The duplicate item about to be uploaded.</param>
        protected virtual void TransformDuplicatedItem(TSyncItem item)
        {
            // Does nothing by default.
        }

        protected override string GetClientIdCore()
        {
            return m_clientId;
        }

        protected override string GetServerIdCore()
        {
            return m_serverId;
        }

        /// <summary>
        /// The flag only prevents nested rounds; EndSyncCore clears it.
        /// </summary>
        protected override void BeginSyncCore()
        {
            if (m_isSyncing)
            {
                throw new InvalidOperationException("BeginSync was called again without an intervening EndSync.");
            }

            m_isSyncing = true;
        }

        /// <summary>
        /// By default this picks Modified records plus PendingSync records left by an earlier
        /// gather that got no result. With RetryErrors it picks only SubmitError records. Each
        /// picked record becomes PendingSync, which is the state the submit-result handlers require
        /// before they change a record.
        /// </summary>
        protected override ReadOnlyCollection<TSyncItem> GatherModifiedItemsCore(SyncOptions options, IWorkState state)
        {
            bool retryErrors = options.HasFlag(SyncOptions.RetryErrors);
            var syncClientItemStates = retryErrors
                ? new[] { SyncClientItemState.SubmitError }
                : new[] { SyncClientItemState.Modified, SyncClientItemState.PendingSync };

            var items = new List<TSyncItem>();
            lock (m_lock)
            {
                foreach (var record in m_records.Where(record => syncClientItemStates.Contains(record.State)))
                {
                    // Remember to clone it, because someone else might modify
                    items.Add((TSyncItem)(record.Item.Clone()));

                    // Changed inside the same lock as the clone, so an edit made after this point
                    // turns the record back to Modified.
                    record.State = SyncClientItemState.PendingSync;
                }
            }

            return items.AsReadOnly();
        }

        /// <summary>
        /// Handles successes first, then errors, then conflicts, taking the lock per item rather
        /// than across the whole result.
        /// </summary>
        protected override void IntegrateSubmitResultCore(SyncSubmitResult<TSyncItem> result, SyncClientSyncResult syncResult, IWorkState state)
        {
            var successfulItemIds = result.SuccessfulItemIds.EmptyIfNull();
            // When the server sends no revision, successful items are stamped with revision 0.
            long newRevisionNumber = result.NewRevisionNumber ?? 0;

            MarkSyncedItems(successfulItemIds, newRevisionNumber, syncResult);

            var errors = result.Errors.EmptyIfNull();
            RecordSubmitErrors(errors, syncResult);

            var conflicts = result.Conflicts.EmptyIfNull();
            ResolveConflicts(conflicts, syncResult);
        }

        /// <summary>
        /// Every Id counts toward UploadSuccessCount, even when no record matches or the record is
        /// no longer PendingSync. A record edited during the round is left Modified.
        /// </summary>
        private void MarkSyncedItems(IEnumerable<string> itemIds, long newRevisionNumber, SyncClientSyncResult syncResult)
        {
            foreach (var itemId in itemIds)
            {
                lock (m_lock)
                {
                    var record = m_records.SingleOrDefault(x => x.Item.Id == itemId);
                    if (record != null && record.State == SyncClientItemState.PendingSync)
                    {
                        // A successfully submitted deletion has nothing left to track, so the
                        // record is dropped.
                        if (record.Item.IsDeleted)
                        {
                            // Items that were just submitted and are now deleted, we can just remove.

                            m_records.Remove(record);
                        }
                        else
                        {
                            record.Item.RevisionNumber = newRevisionNumber;
                            record.State = SyncClientItemState.Synced;
                        }
                    }
                }

                syncResult.UploadSuccessCount++;
            }
        }

        /// <summary>
        /// Records errors in the repository.
        /// </summary>
        private void RecordSubmitErrors(IEnumerable<SyncError> errors, SyncClientSyncResult syncResult)
        {
            // For example, "noPermission" on a known item removes it and counts a lost permission.
            // "pendingSubmit" changes nothing and counts nothing, so the record stays PendingSync
            // and the next default gather picks it up again. Any other code turns a PendingSync
            // record into SubmitError and counts an upload error, even when no record exists.
            foreach (var error in errors)
            {
                lock (m_lock)
                {
                    var itemId = error.SubmittedItemId;
                    var record = m_records.SingleOrDefault(x => x.Item.Id == itemId);

                    // A "noPermission" error with no matching record falls through and is counted
                    // as an ordinary upload error.
                    if (record != null && error.ErrorCode == "noPermission")
                    {
                        // It fails because we no longer have access rights, not
                        // just because it's invalid.
                        DoLosePermission(itemId, record.State, syncResult);
                        continue;
                    }

                    if (error.ErrorCode != "pendingSubmit")
                    {
                        if (record != null)
                        {
                            if (record.State == SyncClientItemState.PendingSync)
                            {
                                record.State = SyncClientItemState.SubmitError;
                            }
                        }

                        syncResult.UploadErrorCount += 1;
                    }
                }
            }
        }

        /// <summary>
        /// <paramref name="itemState"/> should be passed <c>null</c> when an item's
        /// permission is newly granted.
        /// </summary>
        private void DoLosePermission(string itemId, SyncClientItemState? itemState, SyncClientSyncResult syncResult)
        {
            if (itemState != null)
            {
                m_records.Remove(m_records.SingleOrDefault(x => x.Item.Id == itemId));
            }

            ++syncResult.LostPermissionCount;
        }

        /// <summary>
        /// Only records still PendingSync are touched; conflicts for other records are skipped
        /// without being counted.
        /// </summary>
        private void ResolveConflicts(IEnumerable<SyncConflict<TSyncItem>> conflicts, SyncClientSyncResult syncResult)
        {
            foreach (var conflict in conflicts)
            {
                lock (m_lock)
                {
                    var record = m_records.SingleOrDefault(x => x.Item.Id == conflict.SubmittedItemId);
                    if (record != null && record.State == SyncClientItemState.PendingSync)
                    {
                        if (conflict.Recommendation == SyncConflictResolution.OverwriteClientItem)
                        {
                            // Overwriting needs the server's copy, so a missing conflicting item
                            // fails here instead of storing null.
                            Verify.IsNotNull(conflict.ConflictingItem);

                            // The server copy replaces the local one and counts as an upload
                            // success, not a conflict.
                            record.Item = (TSyncItem)conflict.ConflictingItem.Clone();
                            record.State = SyncClientItemState.Synced;
                            syncResult.UploadSuccessCount += 1;
                            continue;
                        }

                        if (conflict.Recommendation == SyncConflictResolution.OverwriteServerItem)
                        {
                            // Taking the server's revision and returning to Modified means the
                            // next gather resends the local item over the server's copy. A missing
                            // conflicting item leaves a null revision, which makes the item look
                            // never uploaded.
                            record.Item.RevisionNumber = conflict.ConflictingItem == null ? null : conflict.ConflictingItem.RevisionNumber;
                            record.State = SyncClientItemState.Modified;
                            syncResult.UploadConflictCount += 1;
                            continue;
                        }

                        // A MergeItems without a recommended item, and any other
                        // recommendation, falls through to SubmitError.
                        if (conflict.Recommendation == SyncConflictResolution.MergeItems
                            && conflict.RecommendedItem != null)
                        {
                            // The merged item becomes the local copy and is uploaded in the next
                            // round.
                            record.Item = (TSyncItem)conflict.RecommendedItem.Clone();
                            record.State = SyncClientItemState.Modified;
                            syncResult.UploadConflictCount += 1;
                            continue;
                        }

                        // Any recommendation not handled above lands here, as does a merge with no
                        // recommended item.
                        record.State = SyncClientItemState.SubmitError;
                        syncResult.UploadErrorCount += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns both milestones read under the lock; either may be null before the first
        /// integration sets it.
        /// </summary>
        protected override SyncMilestones GetLastKnownMilestonesCore()
        {
            lock (m_lock)
            {
                return new SyncMilestones
                {
                    PermissionMilestone = m_lastPermissionMilestone,
                    ItemMilestone = m_lastItemMilestone
                };
            }
        }

        /// <summary>
        /// A null HasAccess leaves the cache unchanged in both branches. HasAccess false removes a
        /// known record in any state, including unsent local edits. HasAccess true for an unknown
        /// Id adds a deleted placeholder marked NeedsDownload, which GetItemsNeedingDownloadCore
        /// then reports.
        /// </summary>
        protected override void IntegrateLatestPermissionsCore(IEnumerable<SyncPermission> permissions, SyncMilestone? milestone,
            SyncClientSyncResult syncResult, IWorkState state)
        {
            foreach (var permission in permissions)
            {
                lock (m_lock)
                {
                    var record = m_records.SingleOrDefault(x => x.Item.Id == permission.Id);
                    if (record != null)
                    {
                        if (!(permission.HasAccess ?? true)) // Don't lose permission if the new permission is unknown
                        {
                            m_records.Remove(record);
                            syncResult.LostPermissionCount += 1;
                        }
                    }
                    else
                    {
                        if (permission.HasAccess ?? false) // Don't gain permission if the new permission is unknown
                        {
                            m_records.Add(new Record
                            {
                                Item = new TSyncItem { Id = permission.Id, IsDeleted = true }, // For now, just an empty item
                                State = SyncClientItemState.NeedsDownload
                            });
                            syncResult.GainedPermissionCount += 1;
                        }
                    }
                }
            }

            // The milestone is stored only after every permission is applied, and a null milestone
            // keeps the previous one.
            if (milestone != null)
            {
                lock (m_lock)
                {
                    m_lastPermissionMilestone = milestone;
                }
            }
        }

        /// <summary>
        /// Records that are Modified, PendingSync or SubmitError are left alone, so local changes
        /// are not overwritten and nothing is counted for them.
        /// </summary>
        protected override void IntegrateLatestItemsCore(IEnumerable<SyncItem> items, SyncMilestone? milestone,
            SyncClientSyncResult syncResult, IWorkState state)
        {
            foreach (var item in items)
            {
                // Null when the incoming item is not a TSyncItem; that case is handled as a
                // download error below.
                var newItem = item as TSyncItem;

                lock (m_lock)
                {
                    var record = m_records.SingleOrDefault(x => x.Item.Id == item.Id);
                    if (record != null)
                    {
                        // Placeholders and earlier failures first become Synced so the check below
                        // accepts the download.
                        if (record.State == SyncClientItemState.NeedsDownload || record.State == SyncClientItemState.DownloadError)
                        {
                            record.State = SyncClientItemState.Synced;
                        }

                        if (record.State == SyncClientItemState.Synced)
                        {
                            // For example, a local revision 7 with an incoming revision 5 becomes
                            // DownloadError, while incoming revision 9 replaces the item. If
                            // either revision is null, the lifted < comparison is false, so the
                            // item is not treated as older.
                            if (newItem == null || (item.RevisionNumber < record.Item.RevisionNumber))
                            {
                                // We want to download an item but don't have it in our local
                                // cache, some error must have occured, remember this so we can
                                // try downloading again
                                record.State = SyncClientItemState.DownloadError;

                                ++syncResult.DownloadErrorCount;
                            }
                            else if (item.IsDeleted)
                            {
                                m_records.Remove(record);
                                ++syncResult.DownloadSuccessCount;
                            }
                            else
                            {
                                record.Item = (TSyncItem)newItem.Clone();
                                ++syncResult.DownloadSuccessCount;
                            }
                        }
                    }
                    else if (newItem != null)
                    {
                        // An unknown item is added as Synced as it arrives, including when it is
                        // marked deleted.
                        m_records.Add(new Record
                        {
                            Item = (TSyncItem)newItem.Clone(),
                            State = SyncClientItemState.Synced
                        });
                        ++syncResult.DownloadSuccessCount;
                    }
                    else
                    {
                        // An unknown item that is not a TSyncItem is kept as a deleted placeholder
                        // with the server's revision in DownloadError, so a retry can request it
                        // again.
                        var errorItem = new TSyncItem
                            {
                                Id = item.Id,
                                RevisionNumber = item.RevisionNumber,
                                IsDeleted = true
                            };
                        m_records.Add(new Record
                        {
                            Item = errorItem,
                            State = SyncClientItemState.DownloadError
                        });
                        ++syncResult.DownloadErrorCount;
                    }
                }
            }

            if (milestone != null)
            {
                lock (m_lock)
                {
                    m_lastItemMilestone = milestone;
                }
            }
        }

        /// <summary>
        /// RetryErrors adds DownloadError records to the NeedsDownload ones; the Ids are collected
        /// under the lock.
        /// </summary>
        protected override ReadOnlyCollection<string> GetItemsNeedingDownloadCore(SyncOptions options)
        {
            bool retryErrors = options.HasFlag(SyncOptions.RetryErrors);
            lock (m_lock)
            {
                if (retryErrors)
                {
                    return m_records
                        .Where(x => x.State == SyncClientItemState.NeedsDownload || x.State == SyncClientItemState.DownloadError)
                        .Select(x => x.Item.Id)
                        .ToReadOnlyCollection();
                }

                return m_records
                    .Where(x => x.State == SyncClientItemState.NeedsDownload)
                    .Select(x => x.Item.Id)
                    .ToReadOnlyCollection();
            }
        }

        /// <summary>
        /// Pairs with BeginSyncCore; calling it twice in a row throws.
        /// </summary>
        protected override void EndSyncCore()
        {
            if (!m_isSyncing)
            {
                throw new InvalidOperationException("EndSync was called without first calling BeginSync.");
            }

            m_isSyncing = false;
        }

        /// <summary>
        /// A different server id resets every record to Modified with no revision, placeholders
        /// included, so the next gather uploads everything as new. Passing the current id does
        /// nothing.
        /// </summary>
        protected override void ResetServerIdCore(string serverId)
        {
            if (m_serverId != serverId)
            {
                lock (m_lock)
                {
                    // Change the client-state of everything in our cache so that it will
                    // get resynced again
                    foreach (var record in m_records)
                    {
                        record.State = SyncClientItemState.Modified;
                        record.Item.RevisionNumber = null;
                    }
                }

                m_serverId = serverId;
            }
        }

        /// <summary>
        /// Only Synced records are listed; pending, errored and placeholder records are left out.
        /// </summary>
        protected override ReadOnlyCollection<string> GetSyncedItemIdsCore()
        {
            lock (m_lock)
            {
                return m_records
                    .Where(record => record.State == SyncClientItemState.Synced)
                    .Select(record => record.Item.Id)
                    .ToReadOnlyCollection();
            }
        }

        /// <summary>
        /// Returns a clone, or null when no record has the Id.
        /// </summary>
        protected override TSyncItem GetSyncItemCore(string id)
        {
            lock (m_lock)
            {
                return m_records
                    .Where(record => record.Item.Id == id)
                    .Select(record => (TSyncItem)record.Item.Clone())
                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// Null means no record exists, which is distinct from any real state.
        /// </summary>
        protected override SyncClientItemState? GetSyncItemStateCore(string id)
        {
            lock (m_lock)
            {
                return m_records
                    .Where(record => record.Item.Id == id)
                    .Select(record => (SyncClientItemState?)record.State)
                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// A known item goes back to Modified so the next gather uploads it again. An unknown Id
        /// gets a deleted placeholder in NeedsDownload, so it is fetched again.
        /// </summary>
        protected override void RepairSyncItemCore(string id)
        {
            lock (m_lock)
            {
                var record = m_records.SingleOrDefault(x => x.Item.Id == id);
                if (record != null)
                {
                    record.State = SyncClientItemState.Modified;
                }
                else
                {
                    // Add the item (delete) for it to be refreshed.
                    var item = new TSyncItem { Id = id, IsDeleted = true };
                    m_records.Add(new Record
                    {
                        Item = item,
                        State = SyncClientItemState.NeedsDownload,
                    });
                }
            }
        }

        protected override bool SupportsPatchingCore()
        {
            return false;
        }

        /// <summary>
        /// Counts under the lock, so the number reflects one consistent moment.
        /// </summary>
        protected override int CountSyncItemStateCore(SyncClientItemState state)
        {
            lock (m_lock)
            {
                return m_records.Count(record => record.State == state);
            }
        }

        /// <summary>
        /// Removes only records that are both deleted and waiting for download, such as
        /// placeholders. Unknown Ids, and records with real content, stay as they are.
        /// </summary>
        protected override void DeleteItemsNeedingDownloadCore(IEnumerable<string> itemIds)
        {
            lock (m_lock)
            {
                foreach (var itemId in itemIds)
                {
                    var record = m_records.SingleOrDefault(x => x.Item.Id == itemId);
                    if (record != null)
                    {
                        if (record.Item.IsDeleted)
                        {
                            if (record.State == SyncClientItemState.NeedsDownload || record.State == SyncClientItemState.DownloadError)
                            {
                                // If the item is already deleted, remove it.
                                m_records.Remove(record);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read and written under the lock; the value is stored as given, with no checks.
        /// </summary>
        protected override string GetServerRevisionCore()
        {
            lock (m_lock)
            {
                return m_serverRevision;
            }
        }

        protected override void SetServerRevisionCore(string revision)
        {
            lock (m_lock)
            {
                m_serverRevision = revision;
            }
        }

        /// <summary>
        /// Replaced only by ResetServerIdCore.
        /// </summary>
        private string m_serverId;
        private readonly string m_clientId;
        /// <summary>
        /// Holds at most one record per item Id; every read and write goes through m_lock.
        /// </summary>
        private readonly List<Record> m_records;
        /// <summary>
        /// Stays null until an integration passes a non-null milestone.
        /// </summary>
        private SyncMilestone? m_lastPermissionMilestone;
        private SyncMilestone? m_lastItemMilestone;
        private string m_serverRevision;

        /// <summary>
        /// Guards the records, the milestones and the server revision; m_serverId is written
        /// outside it.
        /// </summary>
        private readonly object m_lock;
        /// <summary>
        /// Set by BeginSyncCore and cleared by EndSyncCore, without taking the lock.
        /// </summary>
        private bool m_isSyncing;
    }
}
