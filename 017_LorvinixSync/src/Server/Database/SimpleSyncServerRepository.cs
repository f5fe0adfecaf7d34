/*
 * Implements submitting and downloading sync items on top of a data context that a subclass
 * creates fresh for each call and that is disposed when the call ends. A submit checks the server
 * id, applies any patches, runs permission, validation and conflict checks in ordinal id order,
 * and then writes the accepted items inside one revision scope. A download gathers permissions and
 * items past the client's milestones, filters and de-duplicates them, and returns a page limited
 * by item count and byte size, optionally as patches. The next milestone is derived from the last
 * item returned. Subclasses supply CreateDataContext and TryResolveConflictCore, and may override
 * ShouldCreatePatches and ValidateItemForSubmit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvinix.Sync.Patch;
using Lorvinix.UserEvents.Manager;
using Newtonsoft.Json.Linq;
using Sytato.Utility;
using Sytato.Utility.Json;

using EnumerableUtility = Sytato.Utility.EnumerableUtility;

using System.Diagnostics.Contracts;

namespace Lorvinix.Sync.Server.Database
{
    public abstract class SimpleSyncServerRepository<TSyncItem> : SyncServerRepository<TSyncItem>
        where TSyncItem : SyncItem, new()
    {
        #region Constants

        const int c_maxItemCountPerDownload = 100;
        /// <summary>
        /// TakeLatestItems checks this after yielding each item, so a page can exceed it by the
        /// size of its last item. With 200,000-byte items, the total is 200,000 after the first
        /// item and 450,000 after the second, so two items are returned.
        /// </summary>
        const int c_targetByteCountPerDownload = 250 * 1000;

        #endregion

        #region Methods

        protected abstract ISimpleSyncServerDataContext<TSyncItem> CreateDataContext(
            SyncServerDataContextPurpose purpose);

        /// <summary>
        /// Patches are built for conflicts and downloads only when this returns true and the
        /// client's settings also set CanPatch.
        /// </summary>
        protected virtual bool ShouldCreatePatches()
        {
            return false;
        }

        protected override string GetServerIdCore()
        {
            using (var context = CreateDataContext(SyncServerDataContextPurpose.GetServerId))
                return context.GetServerId();
        }

        /// <summary>
        /// Holds an item that passed every check together with its current server entity (null for
        /// a new item), so that all writes can happen later in one revision.
        /// </summary>
        sealed class ItemToSubmit
        {
            public TSyncItem Item { get; set; }
            public ISimpleSyncServerEntity ItemEntity { get; set; }
        }

        protected override SyncSubmitResult<TSyncItem> SubmitItemsCore(SyncClientIds clientIds,
            IEnumerable<TSyncItem> items, SyncSubmitItemsSettings settings)
        {
            var serverId = clientIds.ServerId;
            var clientId = clientIds.ClientId;
            var userId = clientIds.UserId;

            var successfulItemIds = new List<string>();
            var conflicts = new List<SyncConflict<TSyncItem>>();
            var errors = new List<SyncError>();
            long? newRevisionNumber = null;

            using (var context = CreateDataContext(SyncServerDataContextPurpose.SubmitItems))
            {
                // On a server id mismatch, the result comes from
                // CreateSubmitResultForWrongServerId and no revision is opened.
                if (context.GetServerId() != serverId)
                {
                    return CreateSubmitResultForWrongServerId(items);
                }

                var itemsToSubmit = new List<ItemToSubmit>();

                // Ordinal ordering by Id fixes the order in which items are checked and later
                // written.
                foreach (var item in items.OrderBy(x => x.Id, StringComparer.Ordinal))
                {
                    var resultItem = default(TSyncItem);
                    var patchException = default(string);
                    var debugDetails = default(JObject);

                    try
                    {
                        resultItem = ApplyPatchIfAny(context, userId, item);
                    }
                    catch (JsonPatchException e)
                    {
                        patchException = e.Message;
                        // Only this exception subtype carries the original and patch items, which
                        // are attached as debug details.
                        var patchableSyncItem = e as SyncItemPatchException;
                        if (patchableSyncItem != null)
                        {
                            debugDetails = new JObject();
                            debugDetails["originalItem"] = JsonUtility.ToJToken(patchableSyncItem.OriginalSyncItem);
                            debugDetails["patchItem"] = JsonUtility.ToJToken(patchableSyncItem.PatchableSyncItem);
                        }
                    }

                    // A null result means the patch's base revision was missing or applying it
                    // threw. ErrorMessage stays null in the first case.
                    if (resultItem == null)
                    {
                        errors.Add(
                            new SyncError
                                {
                                    ErrorCode = "unableToApplyPatch",
                                    SubmittedItemId = item.Id,
                                    ErrorMessage = patchException,
                                    DebugDetails = debugDetails
                                });
                        continue;
                    }

                    var id = resultItem.Id;

                    try
                    {
                        // A null record means the item does not yet exist on the server.
                        var existingRecord = context.GetCurrentRevision(userId, id);

                        #region Permissions

                        // Permission checks run only when a user id is present: the edit check for
                        // existing items and the create check for new ones. The context reports a
                        // failure through an out error, which is tagged with the item id.
                        if (userId != null && existingRecord != null && !context.CanEditItem(
                            userId, resultItem, existingRecord, out var dataError))
                        {
                            dataError.SubmittedItemId = resultItem.Id;
                            errors.Add(dataError);
                            continue;
                        }

                        if (userId != null && existingRecord == null && !context.CanCreateItem(
                            userId, resultItem, out var dataError2))
                        {
                            dataError2.SubmittedItemId = resultItem.Id;
                            errors.Add(dataError2);
                            continue;
                        }

                        #endregion

                        #region Submit Validation

                        // The default implementation accepts every item.
                        if (!ValidateItemForSubmit(
                            resultItem, clientIds, out var dataError3))
                        {
                            dataError3.SubmittedItemId = resultItem.Id;
                            errors.Add(dataError3);
                            continue;
                        }

                        #endregion

                        #region Conflict Resolution

                        var resultRecord = default(TSyncItem);

                        // This is the revision the client based its edit on, and it is null for an
                        // item the client created.
                        var revision = resultItem.RevisionNumber;

                        // Force overwrite
                        if (revision == -999 && revision != null)
                        {
                            // A revision of -999 wins whether or not a record exists and whichever
                            // client wrote it, because this test comes first.
                            resultRecord = resultItem;
                        }

                            // New Item
                        else if (existingRecord == null && revision == null)
                        {
                            // A null revision for an id the server already holds does not match
                            // here, and falls through to the same-client check or to a conflict.
                            resultRecord = resultItem;
                        }

                            // Item was updated since last sync
                        else if (existingRecord != null && revision == existingRecord.RevisionNumber)
                        {
                            // The client's base revision equals the server's current one, so
                            // nobody else has changed the item since.
                            resultRecord = resultItem;
                        }

                            // Item was updated on same client. Just overwrite.
                        else if (existingRecord != null && clientId == existingRecord.ClientId &&
                                 resultItem.ModifiedDate >= existingRecord.ModifiedDate)
                        {
                            // The same client may overwrite a stale revision if its ModifiedDate
                            // is not older. For example, with a base of 5 and the server at 7,
                            // both written by this client, a later ModifiedDate is accepted.
                            resultRecord = resultItem;
                        }
                        else
                        {
                            // Item was updated since last sync and there's a conflict

                            var conflictingItem = default(TSyncItem);
                            // In this branch a record can still be missing, for a non-null
                            // revision with no current entity, and then ConflictingItem stays
                            // null.
                            if (existingRecord != null)
                            {
                                conflictingItem = CreateSyncItemFromRevision(context, existingRecord, id);
                            }

                            var originalItem = default(TSyncItem);
                            if (revision != null)
                            {
                                // This is the version the client started from, which is needed to
                                // compare both sides of the conflict.
                                originalItem = context.GetSyncItem(id, revision.Value, userId);
                            }

                            var conflict = new SyncConflict<TSyncItem>
                                               {
                                                   SubmittedItemId = resultItem.Id,
                                                   SubmittedItem = resultItem,
                                                   OriginalItem = originalItem,
                                                   ConflictingItem = conflictingItem
                                               };

                            // The subclass hook TryResolveConflictCore is passed in as the
                            // resolver, and the outcome is read back from conflict.Recommendation.
                            SyncServerUtility.ResolveConflict(conflict, c => TryResolveConflictCore(clientIds, c));

                            // OverwriteServerItem writes the submitted item as though there were
                            // no conflict. Any other outcome reports the conflict and writes
                            // nothing for this item.
                            if (conflict.Recommendation == SyncConflictResolution.OverwriteServerItem)
                            {
                                resultRecord = resultItem;
                            }
                            else
                            {
                                // Each side of the conflict is replaced by a patch against the
                                // submitted item. CreateConflictItemPatch returns its input
                                // unchanged when that is null, not patchable or already a patch,
                                // or when no patch can be produced.
                                if (settings.CanPatch && ShouldCreatePatches())
                                {
                                    conflict.OriginalItem = CreateConflictItemPatch(conflict.OriginalItem, resultItem);
                                    conflict.SubmittedItem = CreateConflictItemPatch(conflict.SubmittedItem, resultItem);
                                    conflict.ConflictingItem = CreateConflictItemPatch(conflict.ConflictingItem,
                                        resultItem);

                                    conflict.RecommendedItem = CreateConflictItemPatch(
                                        conflict.RecommendedItem, resultItem);
                                }

                                conflicts.Add(conflict);
                            }
                        }

                        #endregion

                        // This is null only when a conflict was reported without an overwrite.
                        if (resultRecord != null)
                        {
                            itemsToSubmit.Add(
                                new ItemToSubmit
                                    {
                                        Item = resultRecord,
                                        ItemEntity = existingRecord,
                                    });
                        }
                    }
                    catch (SyncItemException e)
                    {
                        // A SyncItemException raised during the checks becomes an error for this
                        // item, using the exception's own SyncError when it has one, and
                        // processing continues with the next item.
                        errors.Add(
                            e.SyncError
                            ?? new SyncError
                                   {
                                       SubmittedItemId = resultItem.Id,
                                       ErrorMessage = e.Message
                                   });
                    }
                }

                // A revision is opened only when at least one item was accepted. Otherwise
                // NewRevisionNumber stays null.
                if (itemsToSubmit.Count > 0)
                {
                    using (var scope = context.StartNewRevision(clientIds))
                    {
                        foreach (var i in itemsToSubmit)
                        {
                            try
                            {
                                // A failure writing one item is recorded as an error and does not
                                // stop the remaining writes.
                                scope.AddRevision(i.ItemEntity, i.Item, clientIds);
                            }
                            catch (SyncItemException e)
                            {
                                errors.Add(
                                    e.SyncError
                                    ?? new SyncError
                                           {
                                               SubmittedItemId = i.Item.Id,
                                               ErrorMessage = e.Message
                                           });
                            }

                            // Once the scope reports expiry, the items still left are not written
                            // and receive no error entry.
                            if (scope.IsExpired)
                                break;
                        }

                        // The ids that succeeded and the new revision number come from the scope,
                        // not from itemsToSubmit.
                        var result = scope.Finish();
                        newRevisionNumber = result.NewRevisionNumber;
                        if (result.SuccessfulItemIds != null)
                        {
                            successfulItemIds.AddRange(result.SuccessfulItemIds);
                        }
                    }
                }
            }

            // Empty lists are returned as null.
            return new SyncSubmitResult<TSyncItem>
                       {
                           SuccessfulItemIds = successfulItemIds.NullIfEmpty(),
                           Conflicts = conflicts.NullIfEmpty(),
                           Errors = errors.NullIfEmpty(),
                           NewRevisionNumber = newRevisionNumber
                       };
        }

        protected override SyncLatestItemsResult<TSyncItem> GetLatestItemsCore(
            SyncClientIds clientIds, SyncMilestones milestones, SyncLatestItemsSettings settings)
        {
            var result = new SyncLatestItemsResult<TSyncItem>();
            // Null milestones and settings fall back to defaults, so a first sync may pass
            // neither.
            milestones = milestones ?? new SyncMilestones();
            settings = settings ?? new SyncLatestItemsSettings();

            var requestedItemIds = (settings.RequestedItemIds.EmptyIfNull()).ToList();
            // The uploaded ids are held as a set for the per-entity lookup below.
            var uploadedItemIds = settings.UploadedItemIds.EmptyIfNull().ToSet<string>();

            var serverId = clientIds.ServerId;
            var clientId = clientIds.ClientId;

            var permissions = default(IEnumerable<SyncPermission>);
            var permissionsRevisionNumber = 0L;
            var permissionMilestone = default(SyncMilestone);
            var newPermissionMilestone = default(SyncMilestone);

            var itemEntities = default(IEnumerable<ISimpleSyncServerEntity>);
            var itemRevisionNumber = 0L;
            var itemMilestone = default(SyncMilestone);
            var newItemMilestone = default(SyncMilestone);

            using (var context = CreateDataContext(SyncServerDataContextPurpose.GetLatestItems))
            {
                // A wrong server id yields an empty result with no items, permissions or
                // milestones.
                if (context.GetServerId() != serverId)
                {
                    return result;
                }

                #region permissions

                // A missing milestone becomes the default, which reads from revision 0 via the ??
                // 0L below.
                permissionMilestone = milestones.PermissionMilestone ?? default(SyncMilestone);

                permissions = context.GetLatestPermissions(
                    clientIds, permissionMilestone.RevisionNumber ?? 0L, out permissionsRevisionNumber).EmptyIfNull();

                // The next permission milestone is one past the revision the context reported,
                // with no item id. A reported revision of 41 gives 42.
                newPermissionMilestone = SyncMilestone.FromRevisionNumberAndItemId(permissionsRevisionNumber + 1, null);

                // An item id in the milestone marks a page that was cut short, so only entries
                // that compare greater than the (revision, id) milestone are kept.
                if (permissionMilestone.ItemId != null)
                {
                    permissions = permissions.Where(
                        x => SyncMilestone.FromRevisionNumberAndItemId(x.RevisionNumber, x.Id) > permissionMilestone);
                }

                #endregion

                #region items

                itemMilestone = milestones.ItemMilestone ?? default(SyncMilestone);

                // itemMilestone.RevisionNumber is inclusive (i.e. starts from), and newItemMilestone.RevisionNumber is exclusive (i.e. up to, but not including).
                itemEntities = context.GetLatestItemEntities(
                    clientIds, itemMilestone.RevisionNumber ?? 0L, out itemRevisionNumber);
                // For example, an itemRevisionNumber of 57 gives a next milestone of 58, which the
                // following call reads from.
                newItemMilestone = SyncMilestone.FromRevisionNumberAndItemId(itemRevisionNumber + 1, null);

                // exclude items at or before the milestone
                if (itemMilestone.ItemId != null)
                {
                    itemEntities = itemEntities.Where(
                        x => SyncMilestone.FromRevisionNumberAndItemId(x.RevisionNumber, x.GetSyncItemId())
                             > itemMilestone);
                }

                // exclude just-uploaded items from results
                if (clientId != null && uploadedItemIds.Count > 0)
                {
                    // Only entities whose stored ClientId matches this client are skipped. The
                    // same id written by another client is still returned.
                    itemEntities = itemEntities.Where(
                        x => !(clientId == x.ClientId && uploadedItemIds.Contains(x.GetSyncItemId())));
                }

                // include requested items in results
                if (requestedItemIds.Count > 0)
                {
                    // Requested items are added whatever the milestone, and any duplicate ids are
                    // removed by DistinctBy below.
                    itemEntities = itemEntities.Concat(context.GetItemEntities(clientIds, requestedItemIds));
                }

                var shouldNotPatch = default(HashSet<string>);

                // Patching happens only on an incremental sync (a null or zero revision fails this
                // test), when the client allows it and the subclass opts in. The set lists ids
                // sent in full, and while it stays null no item is patched.
                if (itemMilestone.RevisionNumber > 0
                    && settings.CanPatch && ShouldCreatePatches())
                {
                    shouldNotPatch = new HashSet<string>(requestedItemIds);
                }

                // Entries are reduced to one per sync id and sorted by revision and then by
                // ordinal id, so a cut page can resume from the (revision, id) of its last item.
                var transformedItems =
                    itemEntities
                        .Select(x => new {Record = x, RevisionNumber = x.RevisionNumber, SyncItemId = x.GetSyncItemId()})
                        .DistinctBy(x => x.SyncItemId)
                        .OrderBy(x => x.RevisionNumber)
                        .ThenBy(x => x.SyncItemId, StringComparer.Ordinal)
                        .ToList();

                // The Select is lazy, so items past the page limit in TakeLatestItems are never
                // built or patched.
                var items = transformedItems.Select(
                    x =>
                        {
                            var item = CreateSyncItemFromRevision(context, x.Record, x.SyncItemId);

                            // Deleted items lose their content unless full tombstones were
                            // requested, and they are never patched.
                            if (item.IsDeleted && !settings.IncludeFullTombstones)
                            {
                                item.ClearContent();
                            }
                            else if (shouldNotPatch != null && !shouldNotPatch.Contains(item.Id))
                            {
                                item = CreatePatchIfPossible(context, item, itemMilestone, clientIds.UserId);
                            }

                            return item;
                        });

                var latestItems = TakeLatestItems(items).ToList();
                // Counts differ only when the page was cut. A non-empty list always yields at
                // least one item, so latestItems has a last element. For example, with 150 items
                // and 100 returned, the last at (30, "k"), the next call keeps only items after
                // (30, "k"), and LastCompletedRevisionNumber is carried forward.
                if (latestItems.Count != transformedItems.Count)
                {
                    var lastItem = latestItems[latestItems.Count - 1];
                    var newMilestone = SyncMilestone.Create(
                        lastItem.RevisionNumber, lastItem.Id, itemMilestone.LastCompletedRevisionNumber);

                    if (newMilestone < newItemMilestone)
                        newItemMilestone = newMilestone;
                }

                result.Items = latestItems.AsReadOnly().NullIfEmpty();

                // The item milestone never moves backward from the one the client sent.
                if (newItemMilestone < itemMilestone)
                    newItemMilestone = itemMilestone;

                #endregion

                // Permissions are sorted by revision and then by ordinal id, in the same way as
                // items.
                var finalPermissions = permissions
                    .OrderBy(x => x.RevisionNumber)
                    .ThenBy(x => x.Id, StringComparer.Ordinal)
                    .ToList();

                // A default milestone is reported as null.
                result.ItemMilestone = newItemMilestone == default(SyncMilestone) ? (SyncMilestone?) null : newItemMilestone;

                result.Permissions = finalPermissions.AsReadOnly().NullIfEmpty();
                result.PermissionMilestone = newPermissionMilestone == default(SyncMilestone)
                                                 ? (SyncMilestone?) null
                                                 : newPermissionMilestone;
            }

            return result;
        }

        /// <summary>
        /// This is the subclass hook called during submit. A false return must set syncError,
        /// because the caller assigns its SubmittedItemId.
        /// </summary>
        protected virtual bool ValidateItemForSubmit(
            TSyncItem item, SyncClientIds clientIds, out SyncError syncError)
        {
            syncError = null;
            return true;
        }

        /// <summary>
        /// A non-patch item is returned unchanged. A patch is applied to its base revision, and a
        /// missing base number or base item returns null, which the submit reports as
        /// unableToApplyPatch.
        /// </summary>
        protected virtual TSyncItem ApplyPatchIfAny(
            ISimpleSyncServerDataContext<TSyncItem> context, string userId, TSyncItem item)
        {
            var patchableItem = item as IPatchableSyncItem;
            if (patchableItem == null || !patchableItem.IsPatch())
            {
                return item;
            }

            var originalRevisionNumber = patchableItem.GetPatchedRevisionNumber();

            if (originalRevisionNumber == null)
            {
                return null;
            }

            var originalItem = context.GetSyncItem(item.Id, originalRevisionNumber.Value, userId);

            if (originalItem == null)
            {
                return null;
            }

            var newItem = patchableItem.ApplyPatchTo(originalItem);

            return (TSyncItem) newItem;
        }

        /// <summary>
        /// Returns a patch against the revision the client last completed, or the full item when
        /// there is no such revision, the item cannot be patched, the base is missing, or no patch
        /// is produced.
        /// </summary>
        static TSyncItem CreatePatchIfPossible(
            ISimpleSyncServerDataContext<TSyncItem> context, TSyncItem item, SyncMilestone itemMilestone,
            string userId)
        {
            if (itemMilestone.LastCompletedRevisionNumber == null)
            {
                return item;
            }

            // check last successful
            var checkRevisionNumber = itemMilestone.LastCompletedRevisionNumber.Value - 1;

            // the item has not been patched for the last successful revision
            if (String.CompareOrdinal(item.Id, itemMilestone.ItemId) <= 0)
                checkRevisionNumber++;

            var patchableItem = item as IPatchableSyncItem;
            if (patchableItem == null || patchableItem.IsPatch())
            {
                return item;
            }

            var originalItem = context.GetSyncItemForPatching(
                item.Id, checkRevisionNumber, userId);

            if (originalItem == null)
                return item;

            var patchedItem = patchableItem.CreatePatchFrom(originalItem);
            item = (TSyncItem) (patchedItem ?? (object) item);

            return item;
        }

        /// <summary>
        /// A null conflict item fails the cast and is returned as null, which covers a missing
        /// original or conflicting item.
        /// </summary>
        static TSyncItem CreateConflictItemPatch(TSyncItem conflictItem, TSyncItem submittedItem)
        {
            var patchableItem = conflictItem as IPatchableSyncItem;
            if (patchableItem == null || patchableItem.IsPatch())
            {
                return conflictItem;
            }

            var patch = (TSyncItem) patchableItem.CreatePatchFrom(submittedItem);
            return patch ?? conflictItem;
        }

        /// <summary>
        /// Called through SyncServerUtility.ResolveConflict for each conflict during submit.
        /// </summary>
        protected abstract bool TryResolveConflictCore(SyncClientIds clientIds, SyncConflict<TSyncItem> conflict);

        /// <summary>
        /// Id, revision, deletion flag and modified date are overwritten from the record and the
        /// supplied id, whatever the context put in the item.
        /// </summary>
        static TSyncItem CreateSyncItemFromRevision(
            ISimpleSyncServerDataContext<TSyncItem> context, ISimpleSyncServerEntity record, string itemId)
        {
            var item = context.CreateSyncItemFromRevision(record);

            item.Id = itemId;
            item.RevisionNumber = record.RevisionNumber;
            item.IsDeleted = record.IsDeleted;
            item.ModifiedDate = record.ModifiedDate;

            return item;
        }

        /// <summary>
        /// Lazily takes up to c_maxItemCountPerDownload items and stops once the running JSON byte
        /// count reaches c_targetByteCountPerDownload. Because bytes are counted after each yield,
        /// a non-empty input always yields at least one item.
        /// </summary>
        static IEnumerable<TSyncItem> TakeLatestItems(IEnumerable<TSyncItem> items)
        {
            var byteCount = 0;
            foreach (var item in items.Take(c_maxItemCountPerDownload))
            {
                yield return item;

                byteCount += JsonUtility.ToJsonByteCount(item);
                if (byteCount >= c_targetByteCountPerDownload)
                    break;
            }
        }

        #endregion
    }
}
