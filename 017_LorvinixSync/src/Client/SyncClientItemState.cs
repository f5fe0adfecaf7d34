using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync.Client
{
	/// <summary>
	/// Defines the possible states of a SyncItem the client stores locally. Not all SyncItems the client knows
	/// about may actually be present. The possible states are:
	/// 
	/// "Modified": The item was modified since the last complete sync and neither uploading nor downloading the item.
	/// "PendingSync": Reserved for use by the SyncClientStore to indicate that a sync is in progress. Once the SyncClientStore
	/// has updated the state of items involved in the sync, it must not delete any items that are "PendingSync." Any other
	/// state may result in item deletion.
	/// "Synced": The client and server versions of the item match.
	/// "SubmitError": There was an error syncing the item with the server. It will not be synced again until explicitly
	/// retried or downloaded again from the server.
	/// "NeedsDownload": The item is only partially retrieved. It must be downloaded in its entirety. If DownloadInProgress
	/// is false, it has never been downloaded. NOTE: This should be tri-state: Not present, InProgress, Error
	/// "DownloadError": There was an error downloading the item. It will not be downloaded again until explicitly retried.
	/// </summary>
	public enum SyncClientItemState
	{
		/// <summary>
		/// None is the default value and is not one of the states described above.
		/// </summary>
		None,
		Modified,
		/// <summary>
		/// Items in this state must not be deleted once the store has updated states for the sync.
		/// </summary>
		PendingSync,
		Synced,
		SubmitError,
		/// <summary>
		/// The item is not synced again until retried explicitly or downloaded again.
		/// </summary>
		NeedsDownload,
		/// <summary>
		/// Only a partial copy exists; the whole item must be downloaded.
		/// </summary>
		DownloadError
	}
}
