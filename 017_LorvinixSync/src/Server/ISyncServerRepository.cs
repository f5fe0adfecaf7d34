/*
 * Server-side sync contract that accepts submitted items and returns items newer than given
 * milestones, each call carrying the client's identifiers.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace Lorvinix.Sync.Server
{
	public interface ISyncServerRepository
	{
		string ServerId { get; }

		string ServerName { get; }

		SyncSubmitResult<SyncItem> SubmitItems(SyncClientIds clientIds, IEnumerable<SyncItem> items, SyncSubmitItemsSettings settings);

		SyncLatestItemsResult<SyncItem> GetLatestItems(
			SyncClientIds clientIds,
			SyncMilestones milestones,
			SyncLatestItemsSettings settings);
	}
}
