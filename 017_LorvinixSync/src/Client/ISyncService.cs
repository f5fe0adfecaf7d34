/*
 * Client-side contract for talking to a sync server: connect, submit local items, fetch items
 * newer than given milestones, then disconnect, each step taking an IWorkState.
 */
using Sytato.Utility.Threading;
using System.Collections.Generic;

namespace Lorvinix.Sync.Client
{
	public interface ISyncService
	{
		string ServerId { get; }
		void Connect(IWorkState state);
		SyncSubmitResult<SyncItem> SubmitItems(IEnumerable<SyncItem> items, SyncSubmitItemsSettings settings, IWorkState state);
		SyncLatestItemsResult<SyncItem> GetLatestItems(SyncMilestones milestones, SyncLatestItemsSettings settings, IWorkState state);
		void Disconnect(IWorkState state);
	}
}
