using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync.Server.Database
{
	/// <summary>
	/// Per-request server data access with plain revision numbers in place of milestones; dispose
	/// it to release the underlying store.
	/// </summary>
	public interface ISimpleSyncServerDataContext<TSyncItem> : IDisposable where TSyncItem : SyncItem
	{
		string GetServerId();

		// Get data needed for CanEditItem.
		ISimpleSyncServerEntity GetCurrentRevision(string userId, string itemId);

		/// <summary>
		/// Reads one exact revision of an item for the given user.
		/// </summary>
		TSyncItem GetSyncItem(string itemId, long revisionNumber, string userId);
		/// <summary>
		/// Reads the latest revision up to maxRevisionNumber, which is the base a patch is applied
		/// to.
		/// </summary>
		TSyncItem GetSyncItemForPatching(string itemId, long maxRevisionNumber, string userId);

		/// <summary>
		/// On false, syncError gives the reason to return to the client.
		/// </summary>
		bool CanCreateItem(string userId, TSyncItem item, out SyncError syncError);
		bool CanEditItem(string userId, TSyncItem item, ISimpleSyncServerEntity entity, out SyncError syncError);

		/// <summary>
		/// Every revision added in one scope is committed together when it finishes.
		/// </summary>
		ISimpleSyncServerRevisionScope<TSyncItem> StartNewRevision(SyncClientIds clientIds);

		// Used by GetLatestItems
		IEnumerable<ISimpleSyncServerEntity> GetItemEntities(SyncClientIds clientIds, IEnumerable<string> itemIds);

		/// <summary>
		/// currentRevisionNumber becomes the earliest revision for the next call.
		/// </summary>
		IEnumerable<SyncPermission> GetLatestPermissions(
			SyncClientIds clientIds,
			long earliestRevisionNumber,
			out long currentRevisionNumber);

		IEnumerable<ISimpleSyncServerEntity> GetLatestItemEntities(
			SyncClientIds clientIds,
			long earliestRevisionNumber,
			out long currentRevisionNumber);

		// This is split up into CreateItemEntity PopulateItemEntity and SetEntity so that authentication can happen in between generation of the json and insertion of it into the structures.
		TSyncItem CreateSyncItemFromRevision(ISimpleSyncServerEntity entities);
	}
}
