using System;
using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync.Server.Database
{
	/// <summary>
	/// Data context variant that works with milestones and revision entity sets instead of plain
	/// revision numbers.
	/// </summary>
	public interface ISyncServerDataContext<TSyncItem> : IDisposable where TSyncItem : SyncItem
	{
		string GetServerId();

		// Get data needed for CanEditItem.
		SyncServerItemRevisionEntities GetCurrentRevision(string userId, string itemId);
		/// <summary>
		/// Used when a client submits a change against a particular earlier revision.
		/// </summary>
		SyncServerItemRevisionEntities GetSpecificRevision(string userId, string itemId, long revisionNumber);
		/// <summary>
		/// Gets the base revision at or below maxRevisionNumber that a patch is applied to.
		/// </summary>
		SyncServerItemRevisionEntities GetPatchRevision(string itemId, long maxRevisionNumber);

		bool CanCreateItem(string userId, TSyncItem item, out SyncError syncError);
		bool CanEditItem(string userId, TSyncItem item, SyncServerItemRevisionEntities entities, out SyncError syncError);

		/// <summary>
		/// The returned scope commits on Finish and must be disposed.
		/// </summary>
		ISyncServerRevisionScope<TSyncItem> StartNewRevision();

		// Used by GetLatestItems
		SyncServerLatestPermissions GetLatestPermissions(string userId, SyncMilestone milestone);
		/// <summary>
		/// Settings may limit how much is returned, so the result carries the milestone to continue
		/// from.
		/// </summary>
		SyncServerLatestItemEntities GetLatestItemEntities(SyncClientIds clientIds, SyncLatestItemsSettings settings, SyncMilestone milestone);

		// This is split up into CreateItemEntity PopulateItemEntity and SetEntity so that authentication can happen in between generation of the json and insertion of it into the structures.
		TSyncItem CreateSyncItemFromRevision(SyncServerItemRevisionEntities entities);
	}
}
