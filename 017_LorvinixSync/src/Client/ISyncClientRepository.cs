using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using Sytato.Utility.Threading;
using Newtonsoft.Json;

namespace Lorvinix.Sync.Client
{
	/// <summary>
	/// Local store of sync items and milestones that the sync process reads from and writes results
	/// into.
	/// </summary>
	public interface ISyncClientRepository
	{
		string ClientId { get; }
		string ServerId { get; }
		string SyncItemName { get; }

		// Note that the behavior of this event is unspecified when there are multiple changes to the same sync item.
		// It's probably best to send one ItemModified event per transaction.
		event EventHandler ItemModified;

		// Allows the repository implementation to do some stuff to indicate to the outside world
		// that a sync is in progress.
		void BeginSync();

		// Retrieve the latest set of modified items that haven't yet been synced. Return in dependency order.
		ReadOnlyCollection<SyncItem> GatherModifiedItems(SyncOptions options, IWorkState state);

		/// <summary>
		/// Applies the server's response to an upload, updating item states and recording results
		/// in syncResult.
		/// </summary>
		void IntegrateSubmitResult(SyncSubmitResult<SyncItem> result, SyncClientSyncResult syncResult, IWorkState state);

		SyncMilestones GetLastKnownMilestones();

		// NOTE: milestone may be null which should cause the repository to reset in preparation for getting a full download.
		// NOTE: milestone may indicate a larger revision than anything the client has seen! This happens when:
		// - first sync on a new client goes to a server that's already used by other clients.
		// - server has been restored to an earlier time (perhaps due to a migration).
		void IntegrateLatestPermissions(IEnumerable<SyncPermission> permissions, SyncMilestone? milestone, SyncClientSyncResult syncResult, IWorkState state);

		// Response semantics depend on whether we have already downloaded the entire set of items or not:
		// - If we haven't downloaded everything, the items are presumed to be in dependency order and can/should be integrated
		//   as we see them.
		// - If we have downloaded everything, this set of items is presumed to be a full representation of the server's
		//   state. The items should be integrated in any order, but the client should delete any local items that are not included
		//   in these items. This can only be used for syncs from a server release prior to 9.15 where this class did not exist.
		void IntegrateLatestItems(IEnumerable<SyncItem> items, SyncMilestone? milestone, SyncClientSyncResult syncResult, IWorkState state);

		/// <summary>
		/// Ids of items still only partly present; the options decide whether items in
		/// DownloadError are included.
		/// </summary>
		ReadOnlyCollection<string> GetItemsNeedingDownload(SyncOptions options);
		void EndSync();

		// This method is provided so that a client repository isn't tied to a particular server (e.g. for emulating multiple servers)
		// The client code may choose to call ISyncClientStore.Initialize().
		// It is acceptable for a repository to store a limited number of different client Ids. Once the limit is hit, the repository may
		// respond by removing a particular client Id and resetting all sync state. Preference for deletion should be to delete whatever
		// user data it has for the serverId alongside the smallest modification time (time maintained by client, not server) among serverIds.
		void ResetServerId(string serverId);

		/// <summary>
		/// Ids of items currently known to match the server.
		/// </summary>
		ReadOnlyCollection<string> GetSyncedItemIds();
		SyncItem GetSyncItem(string id);

		/// <summary>
		/// Null when the repository has no state for the id.
		/// </summary>
		SyncClientItemState? GetSyncItemState(string id);
		/// <summary>
		/// Marks the item so that it is fetched again, as DeleteItemsNeedingDownload does for
		/// partial items.
		/// </summary>
		void RepairSyncItem(string id);

		// True if the repository supports partial sync items, including the SyncItemsToPatch performance optimization.
		bool SupportsPatching();

		// Trivial status support
		int CountSyncItemState(SyncClientItemState state);

		// When items are downloaded partially, it may not be possible to combine them still to perform
		// the needed correction. In this case, we need to remove the item from the data store and mark
		// it as needing to be downloaded entirely.
		void DeleteItemsNeedingDownload(IEnumerable<string> itemIds);

		// Server revisions are opaque strings that the server returns to the client to allow the client to effectively
		// receive a recent just-received information about another client's changes.
		// For Rev 1 and Rev 2, each client stored its SyncSubmitResult (ResponseState) in this structure and the client
		// would echo that optaque string back to the server to receive the recent changes. This was problematic
		// because the sequence of sync operations could cause this string to not contain correct information
		// and the server rightly ignored it. For Rev 3, the servers have been updated so the string CH contains the latest
		// known milestone for the client which eliminates any need to track the submit result on the client at all.
		// For a Rev 5+ client reading a Rev 3 string, the content will be invalid JSON which will trigger a very robust
		// migration that sets all milestones to zero.
		// To facilitate testing that we don't depend on the contents for Rev 1 and 2, read the contents and check that it
		// EITHER contains valid JSON OR the valid JSON is appropriate for the client revision.
		string GetServerRevision();
		/// <summary>
		/// The stored value is opaque and is saved as given, with no parsing.
		/// </summary>
		void SetServerRevision(string revision);
	}
}
