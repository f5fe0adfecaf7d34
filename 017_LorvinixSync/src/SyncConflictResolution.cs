using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync
{
	/// <summary>
	/// Identifies different overall strategies for resolving differences between the client and server versions of an item during
	/// syncing. It's up to the SyncServerRepository to apply the strategy. Some resolution strategies may not be supported by
	/// all SyncServerRepositories.
	/// </summary>
	public enum SyncConflictResolution
	{
		/// <summary>
		/// Each value is a strategy the server repository applies; a repository may not support
		/// every one.
		/// </summary>
		MergeItems,
		OverwriteClientItem,
		OverwriteServerItem
	}
}
