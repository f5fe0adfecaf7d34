/*
 * Pairs a sequence of item revision entity groups with a sync milestone.
 */
using System.Collections.Generic;

namespace Lorvinix.Sync.Server.Database
{
	public sealed class SyncServerLatestItemEntities
	{
		public IEnumerable<SyncServerItemRevisionEntities> Entities { get; set; }
		public SyncMilestone Milestone { get; set; }
	}
}
