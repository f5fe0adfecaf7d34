using System;
using System.Diagnostics.Contracts;

namespace Lorvinix.Sync.Server.Database
{
	/// <summary>
	/// Abandon the scope when IsExpired is true instead of calling Finish.
	/// </summary>
	public interface ISimpleSyncServerRevisionScope<TSyncItem> : IDisposable where TSyncItem : SyncItem
	{
		// Indicates whether the scope must be aborted (normally due to too much time having elapsed).
		bool IsExpired { get; }

		// Note that this would take a SyncServerItemEntity if we had the concept of appending revisions to an existing sync item.
		void AddRevision(ISimpleSyncServerEntity itemEntity, TSyncItem syncItem, SyncClientIds clientIds);

		/// <summary>
		/// Commits the added revisions and returns their outcome.
		/// </summary>
		SyncServerRevisionResult Finish();
	}
}
