/*
 * Keeps a server's sync data in memory as two append-only lists, item records and
 * access-permission entries, both guarded by one lock. Revision numbers come from list counts:
 * each permission entry takes the next position, and every item accepted in one submit batch
 * shares the next record count. GetLatestItemsCore takes the latest revision of each item and
 * filters it by user access, uploaded IDs, milestones and deletions. SubmitItemsCore applies
 * patches, checks access, accepts an item or builds a conflict, and then appends the accepted
 * items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lorvinix.Sync.Patch;
using Sytato.Utility;
using Sytato.Utility.Json;

namespace Lorvinix.Sync.Server.InMemory
{
	public class InMemorySyncServerRepository<TSyncItem> : SyncServerRepository<TSyncItem>
		where TSyncItem : SyncItem
	{
		/// <summary>
		/// A random GUID per instance; any request that names another server ID gets an empty or
		/// wrong-server result.
		/// </summary>
		readonly string m_serverId;
		readonly string m_serverName;
		readonly object m_lock;
		/// <summary>
		/// Records are never removed, so one item ID repeats across revisions and the latest one
		/// has the highest RevisionNumber.
		/// </summary>
		readonly List<Record> m_records;
		/// <summary>
		/// The last entry for a user and item wins, and its RevisionNumber is its one-based
		/// position in the list.
		/// </summary>
		readonly List<Permission> m_permissions;

		class Record
		{
			public TSyncItem Item { get; set; }
			public string ClientId { get; set; }
			public string UserId { get; set; }
		}

		class Permission
		{
			public string UserId { get; set; }
			public string ItemId { get; set; }
			/// <summary>
			/// Null means no explicit rule, so UserHasAccess falls back to ownership of the item.
			/// </summary>
			public bool? HasAccess { get; set; }
			public long RevisionNumber { get; set; }
		}

		public InMemorySyncServerRepository()
		{
			m_serverId = Guid.NewGuid().ToString();
			m_serverName = "InMemoryServer";
			m_lock = new object();
			m_records = new List<Record>();
			m_permissions = new List<Permission>();
		}

		#region Overrides of SyncServerRepository<TSyncItem>

		public bool? GetAccessPermission(string userId, string itemId)
		{
			lock (m_lock)
			{
				// LastOrDefault gives the newest entry's value, or null when the pair has no
				// entry.
				return m_permissions.Where(x => x.UserId == userId && x.ItemId == itemId).Select(x => x.HasAccess).LastOrDefault();
			}
		}

		public void SetAccessPermission(string userId, string itemId, bool? hasAccess)
		{
			lock (m_lock)
			{
				// Entries get revisions 1, 2, 3 in the order they are added.
				m_permissions.Add(new Permission {UserId = userId, ItemId = itemId, HasAccess = hasAccess, RevisionNumber = m_permissions.Count + 1});
			}
		}

		protected override string GetServerIdCore()
		{
			return m_serverId;
		}

		protected override string GetServerNameCore()
		{
			return m_serverName;
		}

		protected sealed override SyncLatestItemsResult<TSyncItem> GetLatestItemsCore(SyncClientIds clientIds, SyncMilestones milestones, SyncLatestItemsSettings settings)
		{
			SyncLatestItemsResult<TSyncItem> result = new SyncLatestItemsResult<TSyncItem>();
			// With no milestones, the item milestone checks below are skipped and every current
			// item is a candidate.
			milestones = milestones ?? new SyncMilestones();

			ReadOnlyCollection<string> requestedItemIds = settings?.RequestedItemIds?.ToReadOnlyCollection();
			ReadOnlyCollection<string> uploadedItemIds = settings?.UploadedItemIds?.ToReadOnlyCollection();

			string clientServerId = clientIds.ServerId;
			string deviceId = clientIds.ClientId;
			string userId = clientIds.UserId;

			lock (m_lock)
			{
				if (clientServerId != null && clientServerId != m_serverId)
					return result;

				IEnumerable<SyncPermission> syncPermissions = null;

				if (userId != null)
				{
					// Keeps the user's entries after the client's permission milestone and reduces
					// them to the newest per item; the query runs at the ToList below, still
					// inside the lock.
					syncPermissions = m_permissions.Where(permission => permission.UserId == userId)
						.Where(permission =>
						{
							SyncMilestone permissionMilestone = SyncMilestone.FromRevisionNumberAndItemId(permission.RevisionNumber, permission.ItemId);
							return !(permissionMilestone <= milestones.PermissionMilestone);
						})
						.GroupBy(permission => permission.ItemId)
						.Select(group => group.OrderByDescending(permission => permission.RevisionNumber).First())
						.Select(permission => new SyncPermission {Id = permission.ItemId, RevisionNumber = permission.RevisionNumber, HasAccess = permission.HasAccess});
				}

				// Reduces the records to the highest revision of each item ID.
				IEnumerable<Record> records = m_records.GroupBy(record => record.Item.Id).Select(group => group.OrderByDescending(rec => rec.Item.RevisionNumber).First());

				if (userId != null)
					records = records.Where(record => UserHasAccess(userId, record.Item.Id));

				if (deviceId != null && uploadedItemIds != null && uploadedItemIds.Any())
					records = records.Where(record => record.ClientId != deviceId || !uploadedItemIds.Contains(record.Item.Id));

				IEnumerable<TSyncItem> items = records.Select(record => record.Item);

				if (milestones.ItemMilestone != null)
				{
					SyncMilestone latestItemRevision = milestones.ItemMilestone.Value;

					if (requestedItemIds != null && requestedItemIds.Any())
						items = items.Where(item => SyncMilestone.FromSyncItem(item) > latestItemRevision || requestedItemIds.Contains(item.Id));
					else
						items = items.Where(item => SyncMilestone.FromSyncItem(item) > latestItemRevision);
				}

				// A deleted item is sent only to a client that may have seen a live version of it.
				items = items.Where(item => !item.IsDeleted || !IsClientIgnorantOfDeletedItem(deviceId, milestones.ItemMilestone, item));

				// Sorted by revision and then by ordinal ID; ToList evaluates the query inside the
				// lock.
				items = items.OrderBy(item => item.RevisionNumber).ThenBy(item => item.Id, StringComparer.Ordinal).ToList().AsReadOnly();

				result.Permissions = syncPermissions?.ToList().NullIfEmpty();
				// With 3 permission entries, the returned milestone is built from revision 4.
				result.PermissionMilestone = SyncMilestone.FromRevisionNumberAndItemId(m_permissions.Count + 1, null);
				result.Items = items.NullIfEmpty();
				// Built from the record count plus one, the same value the next submit batch takes
				// as its revision.
				result.ItemMilestone = SyncMilestone.FromRevisionNumberAndItemId(m_records.Count + 1, null);
				return result;
			}
		}

		protected override SyncSubmitResult<TSyncItem> SubmitItemsCore(SyncClientIds clientIds, IEnumerable<TSyncItem> items, SyncSubmitItemsSettings settings)
		{
			lock (m_lock)
			{
				if (clientIds.ServerId != null && clientIds.ServerId != m_serverId)
					return CreateSubmitResultForWrongServerId(items);

				var successfulItemIds = new List<string>();
				var errors = new List<SyncError>();
				var conflicts = new List<SyncConflict<TSyncItem>>();
				var accepted = new List<TSyncItem>();
				// Ordinal ID order gives the same processing order for the same input.
				foreach (TSyncItem submitted in items.OrderBy(x => x.Id, StringComparer.Ordinal))
				{
					TSyncItem item = ApplyPatchIfAny(submitted);
					if (item == null)
					{
						errors.Add(new SyncError { SubmittedItemId = submitted.Id, ErrorCode = SyncErrorCode.UnableToApplyPatch });
						continue;
					}

					// The current server version and, on the next line, the client that stored
					// that exact instance.
					TSyncItem existing = m_records.Where(x => x.Item.Id == item.Id).OrderByDescending(x => x.Item.RevisionNumber).Select(x => x.Item).FirstOrDefault();
					string existingClientId = m_records.Where(x => x.Item == existing).Select(x => x.ClientId).FirstOrDefault();

					// An existing item needs explicit or owner access; a new item is refused only
					// by an explicit false.
					if (clientIds.UserId != null && (existing != null ? !UserHasAccess(clientIds.UserId, item.Id) : GetAccessPermission(clientIds.UserId, item.Id) == false))
					{
						errors.Add(new SyncError { SubmittedItemId = item.Id, ErrorCode = SyncErrorCode.NoPermission });
						continue;
					}

					long? revision = item.RevisionNumber;
					// Accepted when the revision is -999, when a new item has no revision, when
					// the revision matches the latest one, or when the same client resubmits with
					// a ModifiedDate no older than the stored one.
					if (revision == -999 ||
						(existing == null && revision == null) ||
						(existing != null && revision == existing.RevisionNumber) ||
						(existing != null && clientIds.ClientId == existingClientId && item.ModifiedDate >= existing.ModifiedDate))
					{
						accepted.Add(item);
						continue;
					}

					// Clones keep the stored records unchanged while the conflict is resolved.
					var conflict = new SyncConflict<TSyncItem>
					{
						SubmittedItemId = item.Id,
						SubmittedItem = item,
						OriginalItem = revision == null ? null : m_records.Where(x => x.Item.Id == item.Id && x.Item.RevisionNumber == revision).Select(x => (TSyncItem) x.Item.Clone()).FirstOrDefault(),
						ConflictingItem = existing == null ? null : (TSyncItem) existing.Clone(),
					};
					SyncServerUtility.ResolveConflict(conflict);
					if (conflict.Recommendation == SyncConflictResolution.OverwriteServerItem)
						accepted.Add(item);
					else
						conflicts.Add(conflict);
				}

				long? newRevisionNumber = null;
				if (accepted.Count != 0)
				{
					// Every item in the batch shares one revision; from an empty store, two
					// accepted items both get 1, and the next batch gets 3.
					newRevisionNumber = m_records.Count + 1;
					foreach (TSyncItem item in accepted)
					{
						// Stores a clone, so the caller's object keeps its old revision and later
						// changes to it cannot reach the store.
						var newItem = (TSyncItem) item.Clone();
						newItem.RevisionNumber = newRevisionNumber;
						m_records.Add(new Record { Item = newItem, ClientId = clientIds.ClientId, UserId = clientIds.UserId });
						successfulItemIds.Add(item.Id);
					}
				}

				return new SyncSubmitResult<TSyncItem>
				{
					NewRevisionNumber = newRevisionNumber,
					SuccessfulItemIds = successfulItemIds.AsReadOnly().NullIfEmpty(),
					Errors = errors.AsReadOnly().NullIfEmpty(),
					Conflicts = conflicts.AsReadOnly().NullIfEmpty(),
				};
			}
		}

		/// <summary>
		/// A patch applied to the stored revision it was made against; null if that revision is not stored or the
		/// patch can't be applied. Items that are not patches are returned unchanged.
		/// </summary>
		private TSyncItem ApplyPatchIfAny(TSyncItem item)
		{
			var patchableItem = item as IPatchableSyncItem;
			if (patchableItem == null || !patchableItem.IsPatch())
				return item;

			long? originalRevisionNumber = patchableItem.GetPatchedRevisionNumber();
			// Patches a clone of the base revision, so the stored record is not changed.
			TSyncItem originalItem = m_records.Where(x => x.Item.Id == item.Id && x.Item.RevisionNumber == originalRevisionNumber).Select(x => (TSyncItem) x.Item.Clone()).FirstOrDefault();
			try
			{
				return originalItem == null ? null : (TSyncItem) patchableItem.ApplyPatchTo(originalItem);
			}
			catch (JsonPatchException)
			{
				return null;
			}
		}

		private bool UserHasAccess(string userId, string itemId)
		{
			bool? hasAccess = m_permissions.Where(x => x.UserId == userId && x.ItemId == itemId).Select(x => x.HasAccess).LastOrDefault();
			// Without an explicit entry, the user of the first stored record for the item, its
			// creator, has access; both callers pass only IDs that have records.
			return hasAccess ?? m_records.First(x => x.Item.Id == itemId).UserId == userId;
		}

		/// <summary>
		/// Returns false when the client has seen a live version, either the latest one at or
		/// before its milestone or one it stored itself after that milestone.
		/// </summary>
		private bool IsClientIgnorantOfDeletedItem(string clientId, SyncMilestone? milestone, TSyncItem deletedItem)
		{
			if (milestone != null)
			{
				// The newest version at or before the client's milestone; if that version is not
				// deleted, the client saw it live.
				TSyncItem oldItem = m_records.Select(record => record.Item).Where(item => item.Id == deletedItem.Id && SyncMilestone.FromSyncItem(item) <= milestone).OrderByDescending(item => item.RevisionNumber).FirstOrDefault();
				if (oldItem != null && !oldItem.IsDeleted)
					return false;
			}
			if (clientId != null)
			{
				// With a null milestone the lifted comparison is false, so every record from this
				// client counts.
				TSyncItem oldItem = m_records.Where(record => record.Item.Id == deletedItem.Id && record.ClientId == clientId && !(SyncMilestone.FromSyncItem(record.Item) <= milestone)).Select(record => record.Item).OrderByDescending(item => item.RevisionNumber).FirstOrDefault();
				if (oldItem != null && !oldItem.IsDeleted)
					return false;
			}
			return true;
		}
		#endregion
	}
}
