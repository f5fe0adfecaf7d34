/*
 * Converts between sync items and stored server rows. Items are built from live entities through a
 * caller-supplied factory, or from archived rows whose compressed JSON body is decoded. Archives
 * are built from items, with the body written by CreateCompressedJsonFromSyncItem. That body
 * leaves out id, revision number and modified date, so every reader restores those fields from the
 * row's own columns.
 */
using System;
using System.Diagnostics.Contracts;
using Sytato.Utility.Json;

namespace Lorvinix.Sync.Server.Database
{
	public static class SyncServerArchiveUtility
	{
		public static TSyncItem CreateSyncItemFromEntity<TSyncItem, TEntity>(TEntity entity, Func<TEntity, TSyncItem> createSyncItem)
			where TSyncItem : SyncItem, new()
			where TEntity : class, ISimpleSyncServerEntity
		{
			if (entity == null)
				throw new ArgumentNullException("entity");
			var syncItem = createSyncItem(entity);
			if (syncItem == null)
				throw new InvalidOperationException("createSyncItem cannot return a null sync item");
			// The factory builds only the payload; identity, revision, date and deleted fields
			// always come from the entity and overwrite whatever the factory set.
			syncItem.Id = entity.GetSyncItemId();
			syncItem.RevisionNumber = entity.RevisionNumber;
			syncItem.ModifiedDate = entity.ModifiedDate;
			syncItem.IsDeleted = entity.IsDeleted;
			return syncItem;
		}

		/// <summary>
		/// A null CompressedJson yields a blank TSyncItem, so a row with no body still produces an
		/// item carrying the row's id, revision, date and deleted flag.
		/// </summary>
		public static TSyncItem CreateSyncItemFromArchive<TSyncItem>(ISyncServerArchivedEntity archivedEntity)
			where TSyncItem : SyncItem, new()
		{
			var syncItem = archivedEntity.CompressedJson == null ? new TSyncItem() : JsonUtility.FromCompressedJson<TSyncItem>(archivedEntity.CompressedJson);
			syncItem.Id = archivedEntity.SyncId;
			syncItem.RevisionNumber = archivedEntity.RevisionNumber;
			syncItem.ModifiedDate = archivedEntity.ModifiedDate;
			syncItem.IsDeleted = archivedEntity.IsDeleted;
			return syncItem;
		}

		/// <summary>
		/// The stored revision is the revisionNumber argument, not the item's own. ModifiedDate
		/// must have a value because .Value is read, and UserId must parse as an int. For a
		/// value-type archive the default struct is filled in instead of calling new().
		/// </summary>
		public static TSyncServerArchivedEntity CreateArchiveFromSyncItem<TSyncServerArchivedEntity>(SyncItem syncItem, long revisionNumber, SyncClientIds clientIds)
			where TSyncServerArchivedEntity : ISyncServerArchivedEntity, new()
		{
			if (syncItem == null)
				throw new ArgumentNullException("syncItem");
			if (revisionNumber < 0)
				throw new ArgumentOutOfRangeException("revisionNumber");
			if (clientIds == null)
				throw new ArgumentNullException("clientIds");

			var archive = default(TSyncServerArchivedEntity) == null ? new TSyncServerArchivedEntity() : default(TSyncServerArchivedEntity);
			archive.SyncId = syncItem.Id;
			archive.UserId = int.Parse(clientIds.UserId);
			archive.ClientId = clientIds.ClientId;
			archive.ModifiedDate = syncItem.ModifiedDate.Value;
			archive.RevisionNumber = revisionNumber;
			archive.IsDeleted = syncItem.IsDeleted;
			archive.UploadDate = DateTime.UtcNow;
			archive.CompressedJson = CreateCompressedJsonFromSyncItem(syncItem);
			return archive;
		}

		public static byte[] CreateCompressedJsonFromSyncItem(SyncItem syncItem)
		{
			if (syncItem == null)
				throw new ArgumentNullException("syncItem");

			// the compressed JSON data doesn't need to store the SyncItem id, revision number,
			// or modified date, so use a clone with those set to null.
			var syncItemWithNullables = syncItem.Clone();
			syncItemWithNullables.Id = null;
			syncItemWithNullables.IsDeleted = syncItem.IsDeleted;
			syncItemWithNullables.ModifiedDate = null;
			syncItemWithNullables.RevisionNumber = null;
			return JsonUtility.ToCompressedJson(syncItemWithNullables);
		}
	}
}
