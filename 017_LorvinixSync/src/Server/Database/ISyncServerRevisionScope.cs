using System;
using System.Diagnostics.Contracts;

namespace Lorvinix.Sync.Server.Database
{
	/// <summary>
	/// Same lifetime rules as the simple scope, taking item entities rather than simple entities.
	/// </summary>
	public interface ISyncServerRevisionScope<TSyncItem> : IDisposable where TSyncItem : SyncItem
	{
		// Indicates whether the scope must be aborted (normally due to too much time having elapsed).
		bool IsExpired { get; }

		// Note that this would take a SyncServerItemEntity if we had the concept of appending revisions to an existing sync item.
		void AddRevision(ISyncServerItemEntity itemEntity, TSyncItem syncItem, SyncClientIds clientIds);

		/// <summary>
		/// Commits all revisions added since StartNewRevision.
		/// </summary>
		SyncServerRevisionResult Finish();
	}
}
