using System.Collections.Generic;
using Sytato.Utility.Threading;

namespace Lorvinix.Sync.Client
{
	/// <summary>
	/// Calls to an <see cref="ISyncService"/> that are never cancelled.
	/// </summary>
	public static class SyncServiceUtility
	{
		/// <summary>
		/// Connects with a work state that is never cancelled.
		/// </summary>
		public static void Connect(this ISyncService syncService)
		{
			syncService.Connect(WorkState.None);
		}

		/// <summary>
		/// Disconnects with a work state that is never cancelled.
		/// </summary>
		public static void Disconnect(this ISyncService syncService)
		{
			syncService.Disconnect(WorkState.None);
		}

		/// <summary>
		/// Submits items with a work state that is never cancelled.
		/// </summary>
		public static SyncSubmitResult<SyncItem> SubmitItems(this ISyncService syncService, IEnumerable<SyncItem> items, SyncSubmitItemsSettings settings)
		{
			return syncService.SubmitItems(items, settings, WorkState.None);
		}

		/// <summary>
		/// Gets the latest items with a work state that is never cancelled.
		/// </summary>
		public static SyncLatestItemsResult<SyncItem> GetLatestItems(this ISyncService syncService, SyncMilestones milestones, SyncLatestItemsSettings settings)
		{
			return syncService.GetLatestItems(milestones, settings, WorkState.None);
		}
	}
}
