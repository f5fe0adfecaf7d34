/*
 * Pairs a sequence of simple server entities with a sync milestone.
 */
using System.Collections.Generic;
using Sytato.Utility;

namespace Lorvinix.Sync.Server.Database
{
	public class SimpleSyncServerEntities
	{
		public IEnumerable<ISimpleSyncServerEntity> Entities { get; set; }
		public SyncMilestone Milestone { get; set; }
	}
}
