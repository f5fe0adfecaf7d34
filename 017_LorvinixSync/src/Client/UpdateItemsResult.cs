/*
 * Holds what an item update returns: conflicting items, the new revision number if any, and
 * errors.
 */
using System.Collections.Generic;
using Lorvinix.Sync;

namespace Lorvinix.Sync.Client
{
	public class UpdateItemsResult
	{
		public IEnumerable<SyncConflict<SyncItem>> Conflicts { get; set; }
		public long? NewRevisionNumber { get; set; }
		public IEnumerable<SyncError> Errors { get; set; }
	}
}
