/*
 * Implements a sync server repository on a data context opened and disposed separately for each
 * operation. Submitting checks the server id and then applies any incoming patch to each item. It
 * checks permissions, compares the item with the stored revision, and sends mismatches to an
 * overridable conflict resolver. All accepted items are written together in one revision scope.
 * Fetching reads permissions and item revisions past the client's milestones, sorts them,
 * optionally turns full items into patches, and cuts the batch by count and serialized size,
 * moving the item milestone back to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Json;
using Lorvinix.Sync.Patch;
using Newtonsoft.Json.Linq;

namespace Lorvinix.Sync.Server.Database
{
	public abstract class DatabaseSyncServerRepository<TSyncItem> : SyncServerRepository<TSyncItem>
		where TSyncItem : SyncItem
	{
		/// <summary>
		/// Caps how many items one GetLatestItemsCore call returns; TakeLatestItems applies this
		/// cap before the byte limit.
		/// </summary>
		const int c_maxItemCountPerDownload = 100;
		/// <summary>
		/// TakeLatestItems stops after the item whose running serialized size first reaches this
		/// total, so a batch can go over it by up to one item.
		/// </summary>
		const int c_targetByteCountPerDownload = 250000; // approx 250KB data per call

		protected DatabaseSyncServerRepository()
		{ }

		#region Protected Methods

		/// <summary>
		/// Called once per operation; the caller's using block disposes the returned context when
		/// the operation ends.
		/// </summary>
		protected abstract ISyncServerDataContext<TSyncItem> CreateDataContext(SyncServerDataContextPurpose purpose);

		/// <summary>
		/// Patches are produced only when this returns true and the client's settings also allow
		/// patching; the conflict path and the latest-items path both check it.
		/// </summary>
		protected virtual bool ShouldCreatePatches()
		{
			return false;
		}

		/// <summary>
		/// Passed to SyncServerUtility.ResolveConflict as the resolution callback for each
		/// conflict, with the caller's clientIds captured so an override can decide per client.
		/// </summary>
		protected abstract bool TryResolveConflictCore(SyncClientIds clientIds, SyncConflict<TSyncItem> conflict);

		#endregion

		#region SyncServerRepository

		protected override string GetServerIdCore()
		{
			using(var context = this.CreateDataContext(SyncServerDataContextPurpose.GetServerId))
			{
				return context.GetServerId();
			}
		}

		/// <summary>
		/// Works in two passes inside one context. The first pass patches each item, checks
		/// permissions and compares it with the current revision, collecting accepted items,
		/// conflicts and errors. The second runs only if something was accepted and writes
		/// everything in one revision scope. Finish then supplies the successful ids and the new
		/// revision number. Empty lists become null in the result.
		/// </summary>
		protected override SyncSubmitResult<TSyncItem> SubmitItemsCore(SyncClientIds clientIds, IEnumerable<TSyncItem> items, SyncSubmitItemsSettings settings)
		{
			settings = settings ?? new SyncSubmitItemsSettings();

			var serverId = clientIds.ServerId;
			var clientId = clientIds.ClientId;
			var userId = clientIds.UserId;

			var successfulItemIds = new List<String>();
			var conflicts = new List<SyncConflict<TSyncItem>>();
			var errors = new List<SyncError>();

			Int64? newRevisionNumber = null;

			using(var context = this.CreateDataContext(SyncServerDataContextPurpose.SubmitItems))
			{
				// A mismatched server id rejects the whole batch before any item is read or
				// written.
				if(context.GetServerId() != serverId)
					return this.CreateSubmitResultForWrongServerId(items);

				var itemsToSubmit = new List<ItemToSubmit>();
				// Ordinal id order makes processing and write order deterministic, whatever order
				// the client sent the items in.
				foreach(var submittedItem in items.OrderBy(x => x.Id, StringComparer.Ordinal))
				{
					var item = default(TSyncItem);
					var errorMessage = default(String);
					var debugDetails = default(JObject);
					try
					{
						// A patch that names no base revision, or one the store can't find, comes
						// back as null instead of throwing and is reported below as
						// unableToApplyPatch with no message.
						item = this.ApplyPatchIfAny(context, userId, submittedItem);
					}
					catch(JsonPatchException e)
					{
						errorMessage = e.Message;

						var patchUnableToApplyException = e as SyncItemPatchException;
						if(patchUnableToApplyException != null)
						{
							debugDetails = new JObject();
							debugDetails["originalItem"] = JsonUtility.ToJToken(patchUnableToApplyException.OriginalSyncItem);
							debugDetails["patchItem"] = JsonUtility.ToJToken(patchUnableToApplyException.PatchableSyncItem);
						}
					}

					if(item == null)
					{
						errors.Add(new SyncError {
							ErrorCode = "unableToApplyPatch",
							SubmittedItemId = submittedItem.Id,
							ErrorMessage = errorMessage,
							DebugDetails = debugDetails
						});
						continue;
					}

					var itemId = item.Id;
					try
					{
						var existingRevision = context.GetCurrentRevision(clientIds.UserId, itemId);

						// Permission checks run only when the request has a user id: edits are
						// checked against the existing revision, creations when none exists. A
						// denied item records the context's error, tagged with the item id, and is
						// neither written nor treated as a conflict.
						if(userId != null && existingRevision != null && !context.CanEditItem(userId, item, existingRevision, out var error))
						{
							error.SubmittedItemId = item.Id;
							errors.Add(error);
							continue;
						}
						else if(userId != null && existingRevision == null && !context.CanCreateItem(userId, item, out var error2))
						{
							error2.SubmittedItemId = item.Id;
							errors.Add(error2);
							continue;
						}

						var itemToSubmit = default(TSyncItem);

						var isRequiredRevisionNumberSet = false;
						// An item is accepted when its revision is -999, which also keeps it out
						// of the conflict path. It is also accepted when it is new (nothing stored
						// and no revision sent) or its revision equals the current one. A final
						// case accepts it when the current revision came from this client and the
						// submitted date is not older. Example: stored rev 7 from client A; A
						// sends rev 5 with a newer date and is accepted, while client B sending
						// rev 5 gets a conflict.
						if(item.RevisionNumber == -999)
						{
							itemToSubmit = item;
							isRequiredRevisionNumberSet = true;
						}
						else if(existingRevision == null && item.RevisionNumber == null)
						{
							itemToSubmit = item;
						}
						else if(existingRevision != null)
						{
							if(item.RevisionNumber == existingRevision.Revision.RevisionNumber)
							{
								itemToSubmit = item;
							}
							else if(clientId == existingRevision.Revision.ClientId)
							{
								// Lifted >= is false when either date is null, so a missing date
								// on either side sends the item to the conflict path.
								if(item.ModifiedDate >= existingRevision.Revision.ModifiedDate)
								{
									itemToSubmit = item;
								}
							}
						}

						if(!isRequiredRevisionNumberSet && itemToSubmit == null)
						{
							var conflictingServerItem = default(TSyncItem);
							// The conflict carries the current server version and, when the client
							// named a base revision that still exists, that base as OriginalItem;
							// either can be null.
							if(existingRevision != null)
								conflictingServerItem = CreateSyncItemFromRevision(context, existingRevision, item.Id);

							var originalServerItem = default(TSyncItem);
							var originalServerRevision = item.RevisionNumber != null ? context.GetSpecificRevision(clientIds.UserId, itemId, item.RevisionNumber.Value) : null;
							if(originalServerRevision != null)
								originalServerItem = CreateSyncItemFromRevision(context, originalServerRevision, item.Id);

							var conflict = new SyncConflict<TSyncItem>
							{
								SubmittedItemId = item.Id,
								SubmittedItem = item,
								ConflictingItem = conflictingServerItem,
								OriginalItem = originalServerItem,
							};

							// Only an OverwriteServerItem recommendation turns the conflict into a
							// write; every other outcome is returned to the client as a conflict.
							SyncServerUtility.ResolveConflict(conflict, c => this.TryResolveConflictCore(clientIds, c));

							if(conflict.Recommendation == SyncConflictResolution.OverwriteServerItem)
							{
								itemToSubmit = item;
							}
							else
							{
								// Create a patch from the conflict item that is as small as possible
								if(settings.CanPatch && this.ShouldCreatePatches())
								{
									// Each conflict version is replaced by a patch relative to the
									// submitted item; values that are already patches or aren't
									// patchable stay as they are.
									conflict.OriginalItem = this.CreateConflictItemPatch(conflict.OriginalItem, item);
									conflict.SubmittedItem = this.CreateConflictItemPatch(conflict.SubmittedItem, item);
									conflict.ConflictingItem = this.CreateConflictItemPatch(conflict.ConflictingItem, item);
									conflict.RecommendedItem = this.CreateConflictItemPatch(conflict.RecommendedItem, item);
								}

								conflicts.Add(conflict);
							}
						}

						if(itemToSubmit != null)
						{
							// ItemEntity is the stored entity when the item already exists and
							// null for a creation; AddRevision receives both.
							itemsToSubmit.Add(new ItemToSubmit {
								Item = itemToSubmit,
								ItemEntity = existingRevision != null ? existingRevision.Item : null,
							});
						}
					}
					catch(SyncItemException e)
					{
						// An exception without its own SyncError gets one built from its message,
						// so each failing item still yields an error entry.
						errors.Add(e.SyncError ?? new SyncError { SubmittedItemId = item.Id, ErrorMessage = e.Message });
						continue;
					}
				}

				if(itemsToSubmit.Count > 0)
				{
					// All accepted items go through one scope, and Finish reports a single new
					// revision number for the batch.
					using(var scope = context.StartNewRevision())
					{
						foreach(var itemToSubmit in itemsToSubmit)
						{
							try
							{
								scope.AddRevision(itemToSubmit.ItemEntity, itemToSubmit.Item, clientIds);
							}
							catch(SyncItemException e)
							{
								errors.Add(e.SyncError ?? new SyncError { SubmittedItemId = itemToSubmit.Item.Id, ErrorMessage = e.Message });
								continue;
							}

							// Once the scope reports expiry, the remaining items are not added and
							// get no error entry here, but Finish still runs for those already
							// added.
							if(scope.IsExpired)
								break;
						}

						var result = scope.Finish();
						newRevisionNumber = result.NewRevisionNumber;

						if(result.SuccessfulItemIds != null)
							successfulItemIds.AddRange(result.SuccessfulItemIds);
					}
				}
			}

			return new SyncSubmitResult<TSyncItem> {
				SuccessfulItemIds = successfulItemIds.NullIfEmpty(),
				Conflicts = conflicts.NullIfEmpty(),
				Errors = errors.NullIfEmpty(),
				NewRevisionNumber = newRevisionNumber
			};
		}

		/// <summary>
		/// Reads permissions (only when there is a user id) and item revisions past the client's
		/// milestones; each read also returns the milestone for the next call. Items are then
		/// sorted, optionally patched and truncated.
		/// </summary>
		protected override SyncLatestItemsResult<TSyncItem> GetLatestItemsCore(SyncClientIds clientIds, SyncMilestones milestones, SyncLatestItemsSettings settings)
		{
			var result = new SyncLatestItemsResult<TSyncItem>();

			milestones = milestones ?? new SyncMilestones();
			settings = settings ?? new SyncLatestItemsSettings();

			var serverId = clientIds.ServerId;
			var userId = clientIds.UserId;

			using(var context = this.CreateDataContext(SyncServerDataContextPurpose.GetLatestItems))
			{
				// A wrong server id yields an empty result with null milestones rather than an
				// error.
				if(context.GetServerId() != serverId)
					return result;

				var permissionMilestone = milestones.PermissionMilestone ?? default(SyncMilestone);

				var permissionResult = userId != null ? context.GetLatestPermissions(userId, permissionMilestone) : null;
				var permissions = permissionResult != null ? permissionResult.Permissions : null;
				var permissionNextGteMilestone = permissionResult != null ? permissionResult.Milestone : default(SyncMilestone);

				var itemMilestone = milestones.ItemMilestone ?? default(SyncMilestone);

				var itemResult = context.GetLatestItemEntities(clientIds, settings, itemMilestone);

				var itemEntities = itemResult != null ? itemResult.Entities : null;
				var itemNextGteMilestone = itemResult != null ? itemResult.Milestone : default(SyncMilestone);

				var shouldNotPatch = default(HashSet<String>);
				// Patching applies only to incremental requests (milestone revision above zero)
				// where both client and repository allow it. Otherwise shouldNotPatch stays null
				// and the selection below leaves every item whole, and requested ids are never
				// patched either way.
				if(itemMilestone.RevisionNumber > 0 && settings.CanPatch && this.ShouldCreatePatches())
				{
					// never patch items from which the previous state was requested
					var requestedItemIds = settings.RequestedItemIds.EmptyIfNull();
					shouldNotPatch = new HashSet<String>(requestedItemIds);
				}

				// Sorting by revision number and then ordinal id gives the deterministic order
				// that truncation and the replacement milestone below depend on.
				var sortedPermissions = (permissions != null ? permissions.OrderBy(x => x.RevisionNumber).ThenBy(x => x.Id, StringComparer.Ordinal).ToList() : null);
				var latestPermissions = (sortedPermissions != null ? sortedPermissions.AsReadOnly() : null);

				var sortedItemEntities = (itemEntities != null ? itemEntities.Select(x => new { Record = x, RevisionNumber = x.Revision.RevisionNumber, SyncItemId = x.Item.GetSyncItemId() }).OrderBy(x => x.RevisionNumber).ThenBy(x => x.SyncItemId, StringComparer.Ordinal).ToList() : null);
				// Lazy: items are built and patched only as TakeLatestItems pulls them, so items
				// past the cut-off are never created from their revisions.
				var latestItems = (sortedItemEntities != null ? sortedItemEntities.Select(x => CreateSyncItemFromRevision(context, x.Record, x.SyncItemId)).Select(x => shouldNotPatch == null || shouldNotPatch.Contains(x.Id) ? x : this.CreatePatchIfPossible(context, x, itemMilestone)) : null);

				var truncatedLatestItems = (latestItems != null ? TakeLatestItems(latestItems).ToList() : null);
				// When fewer items are returned than were read, the milestone moves to the last
				// returned item so the next call resumes after it; it is only ever lowered.
				// Example: 150 entities, 100 returned, milestone taken from the 100th.
				if(truncatedLatestItems != null && truncatedLatestItems.Count != sortedItemEntities.Count)
				{
					// truncated, update item milestone to be the last item we'll return
					var newItemMilestone = SyncMilestone.FromSyncItem(truncatedLatestItems[truncatedLatestItems.Count - 1]);
					if(newItemMilestone < itemNextGteMilestone)
						itemNextGteMilestone = newItemMilestone;
				}

				result.Items = (truncatedLatestItems != null ? truncatedLatestItems.AsReadOnly().NullIfEmpty() : null);
				// A default milestone means none and is reported as null.
				result.ItemMilestone = itemNextGteMilestone != default(SyncMilestone) ? (SyncMilestone?)itemNextGteMilestone : null;

				result.Permissions = latestPermissions.NullIfEmpty();
				result.PermissionMilestone = permissionNextGteMilestone != default(SyncMilestone) ? (SyncMilestone?)permissionNextGteMilestone : null;
			}

			return result;
		}

		/// <summary>
		/// A non-patch item is returned unchanged; a patch is applied to the stored revision it
		/// names, read in the user's scope. It returns null when no revision is named or found. A
		/// failure while applying surfaces as JsonPatchException, which SubmitItemsCore catches.
		/// </summary>
		protected virtual TSyncItem ApplyPatchIfAny(ISyncServerDataContext<TSyncItem> context, String userId, TSyncItem item)
		{
			var patchableItem = item as IPatchableSyncItem;
			if(patchableItem == null || !patchableItem.IsPatch())
				return item;

			var patchedRevisionNumber = patchableItem.GetPatchedRevisionNumber();
			if(patchedRevisionNumber == null)
				return null;

			var patchedRecord = context.GetSpecificRevision(userId, item.Id, patchedRevisionNumber.Value);
			if(patchedRecord == null)
				return null;

			var patchedItem = CreateSyncItemFromRevision(context, patchedRecord, item.Id);

			var patchedSyncItem = patchableItem.ApplyPatchTo(patchedItem);

			return (TSyncItem) patchedSyncItem;
		}

		#endregion

		#region Private Methods

		TSyncItem CreatePatchIfPossible(ISyncServerDataContext<TSyncItem> context, TSyncItem item, SyncMilestone itemMilestone)
		{
			// The patch base is one below the milestone revision, or the milestone revision itself
			// when the item id sorts at or before the milestone's item id. Example: milestone rev
			// 10 with id "m": item "k" patches from 10, item "p" from 9.
			var patchFromRevisionNumber = itemMilestone.RevisionNumber.GetValueOrDefault() - 1;
			if(string.CompareOrdinal(item.Id, itemMilestone.ItemId) <= 0)
				patchFromRevisionNumber++;

			var patchableItem = item as IPatchableSyncItem;
			if(patchableItem == null || patchableItem.IsPatch())
				return item;

			// item is a full item, try to find its previous version and create a patch
			var patchRecord = context.GetPatchRevision(item.Id, patchFromRevisionNumber);
			// Without a stored base revision the full item is sent.
			if(patchRecord == null)
				return item;

			var patchItem = CreateSyncItemFromRevision(context, patchRecord, item.Id);

			var patch = patchableItem.CreatePatchFrom(patchItem);
			// A null patch from CreatePatchFrom falls back to the full item.
			return (TSyncItem) (patch ?? item);
		}

		/// <summary>
		/// Same fallback rules as CreatePatchIfPossible, but the base is the client's submitted
		/// item instead of a stored revision.
		/// </summary>
		TSyncItem CreateConflictItemPatch(TSyncItem conflictItem, TSyncItem submittedItem)
		{
			var patchableItem = conflictItem as IPatchableSyncItem;
			if(patchableItem == null || patchableItem.IsPatch())
				return conflictItem;

			var patch = patchableItem.CreatePatchFrom((SyncItem) submittedItem);
			return (TSyncItem) (patch ?? conflictItem);
		}

		/// <summary>
		/// Overwrites the four sync fields from the revision record and the given id, so these
		/// always reflect the stored revision regardless of what the context built.
		/// </summary>
		static TSyncItem CreateSyncItemFromRevision(ISyncServerDataContext<TSyncItem> context, SyncServerItemRevisionEntities record, String itemId)
		{
			var item = context.CreateSyncItemFromRevision(record);

			item.Id = itemId;
			item.RevisionNumber = record.Revision.RevisionNumber;
			item.IsDeleted = record.Revision.IsDeleted;
			item.ModifiedDate = record.Revision.ModifiedDate;

			return item;
		}

		/// <summary>
		/// Carries an accepted item and its stored entity (null for new items) from the checking
		/// pass to the write pass.
		/// </summary>
		class ItemToSubmit
		{
			public TSyncItem Item { get; set; }
			public ISyncServerItemEntity ItemEntity { get; set; }
		}

		/// <summary>
		/// Yields at most 100 items and stops right after the one that brings the running JSON byte
		/// count to 250000 or more, which is still returned. Example: sizes 200000 then 60000 means
		/// both are returned and a third is never read.
		/// </summary>
		static IEnumerable<TSyncItem> TakeLatestItems(IEnumerable<TSyncItem> items)
		{
			var byteCount = 0;

			foreach(var item in items.Take(c_maxItemCountPerDownload))
			{
				yield return item;

				byteCount += JsonUtility.ToJsonByteCount(item);
				if(byteCount >= c_targetByteCountPerDownload)
					yield break;
			}
		}

		#endregion
	}
}
